/*
 * Shows a grid of 50 collectible creatures from the save data. Caught ones are drawn in white,
 * with an exclamation mark while they are still flagged new, and uncaught ones are black
 * silhouettes. CheckInitializePanel must run before the other methods, since it caches the save
 * data and the per-slot UI references they all index into. Selecting a slot fills the info text
 * from one of two text tables, keyed by the name IntToFieldName gives that slot. Clearing a new
 * flag marks the panel dirty, and Close writes the save only in that case.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PixelCrushers;

public class MonstermonCollectionPanel : UIPanel
{
    [SerializeField] private TextTable monstermonDescriptions, monstermonLocations;
    private bool initialized;
    [SerializeField] private Transform buttonsPanel;
    private Image[] mmImages;
    [SerializeField] private Transform exclamationsPanel;
    private TMP_Text[] exclamations;
    private SaveData saveData;
    [SerializeField] private TMP_Text infoText;
    private bool triggeredSave;
    /// <summary>
    /// Called each time the panel is shown. The child lookups run only once, but the dirty flag is
    /// cleared and all slots are redrawn on every call.
    /// </summary>
    public void CheckInitializePanel()
    {
        if (!initialized)
        {
            initialized = true;
            saveData = EnvironmentManager.Instance.GetSaveData();
            // Both arrays use slot indexes 0 to 49, so child i of each container must belong to
            // creature i, and each container needs at least 50 children.
            mmImages = new Image[50];
            exclamations = new TMP_Text[50];
            
            for (int i = 0; i < mmImages.Length; i++)
            {
                mmImages[i] = buttonsPanel.GetChild(i).Find("ButtonColor/ButtonBorder/Image").GetComponent<Image>();
                exclamations[i] = exclamationsPanel.GetChild(i).GetComponent<TMP_Text>();
                print(monstermonDescriptions.GetField(i+1).fieldName);
            }
        }

        triggeredSave = false;
        UpdatePanel();
    }

    public void SelectMonstermon(int monstermonIndex)
    {

        // The save arrays are indexed by the same slot number; a true entry in monstermon means
        // the creature is caught.
        if (saveData.monstermon[monstermonIndex])
        {
            // For a caught creature, the table field's name becomes a heading, followed by a
            // TextMeshPro <br> line break and then the field's text.
            infoText.text = monstermonDescriptions.GetField(IntToFieldName(monstermonIndex)).fieldName + "<br>"
             + monstermonDescriptions.GetFieldText(IntToFieldName(monstermonIndex));
            // Viewing a new entry once clears its flag and hides its mark. It also sets
            // triggeredSave so that Close persists the change.
            if (saveData.newMonstermon[monstermonIndex])
            {
                saveData.newMonstermon[monstermonIndex] = false;
                exclamations[monstermonIndex].enabled = false;
                triggeredSave = true;
            }
        }
        else
        {
            // For an uncaught creature, the location hint appears only after the LINDA unlock is
            // set. Until then the entry stays a row of question marks.
            if (saveData.unlocks[(int)UnlockablesManager.UNLOCKS.LINDA]) 
            {
                infoText.text = monstermonLocations.GetFieldText(IntToFieldName(monstermonIndex)) + "";
            }
            else
            {
                infoText.text = "?????";
            }
        }
    }

    /// <summary>
    /// Maps slots 0 to 49 to the field key used in both text tables. Any other index falls through
    /// to "None".
    /// </summary>
    private string IntToFieldName(int monstermonIndex)
    {
        switch (monstermonIndex)
        {
            case (0): return "Slurpolotl"; 
            case (1): return "Bung Deetle"; 
            case (2): return "Stoic Seagull"; 
            case (3): return "Bloaty"; 
            case (4): return "Disappointed Snake"; 
            case (5): return "Petty Piranha"; 
            case (6): return "Carnivorous Nimbus"; 
            case (7): return "Dumb Fish"; 
            case (8): return "Hard Boogar"; 
            case (9): return "Ultralodon";

            case (10): return "Birb"; 
            case (11): return "Suspicious Lion"; 
            case (12): return "Balloon Boar"; 
            case (13): return "Bullzerker"; 
            case (14): return "Man On Fire"; 
            case (15): return "Cigaretmon"; 
            case (16): return "Cyclops Duckling"; 
            case (17): return "Hearty Heart"; 
            case (18): return "Jawless Dog"; 
            case (19): return "Chair of Spikes"; 

            case (20): return "Frowny Frog"; 
            case (21): return "Mean Green Penguin"; 
            case (22): return "Tree Froggy"; 
            case (23): return "Thikorita"; 
            case (24): return "Shrewd Goblin"; 
            case (25): return "Literally Grass"; 
            case (26): return "Ohfaka Tornado"; 
            case (27): return "Monstrous Flytrap"; 
            case (28): return "Chill Stump"; 
            case (29): return "Mystical Tomato";

            case (30): return "Meatball"; 
            case (31): return "Tricerabottom"; 
            case (32): return "Brain Dragon"; 
            case (33): return "Sword Pig"; 
            case (34): return "Tough Bunny"; 
            case (35): return "Wonder Bird"; 
            case (36): return "Golden Dewdrop"; 
            case (37): return "Forbidden Book"; 
            case (38): return "Pot of Grease";
            case (39): return "Mr. Nice Guy";


            case (40): return "Egg Head"; 
            case (41): return "Snuggly Bear";
            case (42): return "Froyo Ghost"; 
            case (43): return "Dank Magician"; 
            case (44): return "Sock Spirit"; 
            case (45): return "Caterpillar Dog"; 
            case (46): return "Mysterious Package"; 
            case (47): return "Killer Eye";
            case (48): return "Mole Mole";
            case (49): return "Evil Thwarter";



        }

        return "None";
    }

    /// <summary>
    /// Writes the save only if a new flag was cleared since the last initialize. For example,
    /// opening the panel and browsing only entries already seen saves nothing.
    /// </summary>
    public override void Close()
    {
        base.Close();
        if (triggeredSave) { saveData.SaveGame(); }
    }
    public void UpdatePanel()
    {
        // Redraws all 50 slots from the save data. An exclamation mark shows only for a creature
        // that is both caught and still new.
        for (int i = 0; i < 50; i++)
        {
            if (saveData.monstermon[i])
            {
                mmImages[i].color = Color.white;
                exclamations[i].enabled = saveData.newMonstermon[i];
            }
            else
            {
                mmImages[i].color = Color.black;
                exclamations[i].enabled = false;
            }
        }
    }
}
