/*
 * Loads the TitleScreen scene as soon as this object starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BootStrapper : MonoBehaviour
{
    void Start()
    {
        SceneManager.LoadScene("TitleScreen");
    }
    
}
