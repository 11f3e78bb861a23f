using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/Data/Mission Map Entry")]
public class MissionMapData : ScriptableObject
{
    /*
     * Each entry corresponds to a map entry which comes from
     * a key in the dialogue system. Each entry has the name of the npc as they
     * are known in the global environment. Each entry has the image of the victory
     * screen itself. Each entry has a list of sprites head idle default states.
     * Each entry contains a list of sprites of the item the character wants.
     * A copy of their dialogue from map view.
     * A set of IDs of the items corresponding to the locations in the dialogue
     * manager.
     */
    [SerializeField] private int characterKey;
    [SerializeField] private string npcName;
    [SerializeField] private Sprite victoryScreen;
    [SerializeField] private Sprite[] faces;
    [SerializeField] private Sprite[] requirementSprites;
    [SerializeField] private int[] requirements;

    public string NPCName
    {
        get
        {
            return npcName;
        }
        // Setting this writes to the asset instance, and in the editor a change made during play
        // mode stays on the asset afterwards.
        set
        {
            npcName = value;
        }
    }

    public int CharacterKey
    {
        get
        {
            return characterKey;
        }
        set
        {
            characterKey = value;
        }
    }

    public Sprite VictoryScreen
    {
        get
        {
            return victoryScreen;
        }
    }
    /// <summary>
    /// These getters return the serialized arrays themselves, not copies, so changing an element
    /// alters the shared asset for everything that reads it.
    /// </summary>
    public Sprite[] Faces
    {
        get
        {
            return faces;
        }
    }
    public Sprite[] RequirementSprites
    {
        get
        {
            return requirementSprites;
        }
    }
    public int[] Requirements
    {
        get
        {
            return requirements;
        }
    }
}
