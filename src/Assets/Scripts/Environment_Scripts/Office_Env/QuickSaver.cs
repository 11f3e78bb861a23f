using UnityEngine;

public class QuickSaver : MonoBehaviour
{
    [SerializeField]
    private EnvironmentDataController environmentDataController;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
