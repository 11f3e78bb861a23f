/*
 * On Start and on each CheckVents call, if the "VentMap" item's Count field is exactly 1, sets all
 * six vent variables true and gives each vent sprite index 0.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class VentOpener : MonoBehaviour
{
    private string[] ventNames = { "Vent.Bathroom", "Vent.Classroom", "Vent.Cafeteria", "Vent.Library", "Vent.NurseOffice", "Vent.Closet" };

    [SerializeField]
    private InteractableObjectBehavior[] vents;

    private void Start()
    {
        CheckVents();
    }
    public void CheckVents()
    {
        if (DialogueLua.GetItemField("VentMap", "Count").asInt==1)
        {
            // vents is read with the same i, so it needs at least six entries in the same order as
            // ventNames.
            for(int i=0; i<ventNames.Length;i++)
            {
                DialogueLua.SetVariable(ventNames[i], true);
                vents[i].SetSprite(0);
            }
            
        }

    }
}
