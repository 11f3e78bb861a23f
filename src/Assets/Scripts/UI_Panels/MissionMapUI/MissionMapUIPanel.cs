/*
 * Shows the details of the entry the player selects on the mission map. The first Open reads save
 * data and sets up every entry. After that, each entry's SendData calls UpdatePanel with its
 * MissionMapData. UpdatePanel fills the face and requirement icons, then picks one of three
 * states: completed (description and lit victory screen), requirements met (description, hidden
 * victory screen), or locked (a formatted list of the missing requirements).
 */
using PixelCrushers;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MissionMapUIPanel : UIPanel
{
    [SerializeField] private Image victoryScreen;

    [SerializeField] private TMP_Text victoryQuestionMark;

    [SerializeField] private Image[] faceIcons;

    [SerializeField] private MissionMapEntryBehavior[] entries;

    [SerializeField] private TMP_Text missionDescription;

    [SerializeField] private TMP_Text noneText;

    [SerializeField] private Image[] requirementImages;

    [SerializeField] private GameObject[] requirementObjects;

    private SaveData saveData;

    [SerializeField] private TextTable entryData;

    /// <summary>
    /// Entries are set up only on the first Open, so later opens keep the save data read then.
    /// </summary>
    private bool initialized = false;

    public override void Open()
    {
        base.Open();
        if (!initialized)
        {
            InitializeEntries();
            initialized = true;
        }
    }

    public void InitializeEntries()
    {
        // Save data is fetched once and cached for UpdatePanel and CheckRequirements.
        if (saveData == null)
        {
            saveData = EnvironmentManager.Instance.GetSaveData();
        }
        for (int i = 0; i < entries.Length; i++)
        {
            entries[i].InitializeEntry(saveData,entryData);
        }
    }
    public void UpdatePanel(MissionMapData data)
    {
        if (saveData == null)
        {
            // If UpdatePanel runs before any entry setup, a new SaveData built with 0 is used
            // instead of the environment's save.
            saveData = new SaveData(0);
        }
        SetFaces(data);
        SetRequirements(data);
        if (saveData.unlocks[data.CharacterKey])
        {
            missionDescription.text = entryData.GetFieldText(data.NPCName + "Description");
            victoryScreen.sprite = data.VictoryScreen;
            victoryScreen.color = Color.white;
            victoryQuestionMark.enabled = false;
            SetFaceDarken(false);
        }
        else
        {
            victoryScreen.color = Color.black;
            victoryQuestionMark.enabled = true;
            // Requirements are met but the mission is not complete: faces stay lit and the
            // description shows, while the victory screen stays black behind the question mark.
            if (CheckRequirements(data.Requirements))
            {
                SetFaceDarken(false);
                missionDescription.text = entryData.GetFieldText(data.NPCName + "Description");
                return;
            }
            SetFaceDarken(true);
            // Requirement values index the entries array directly, so entries must be ordered by
            // character key. A requirement's name is shown only if that entry is available,
            // otherwise "???".
            string[] requirementTitles = new string[data.Requirements.Length];
            for (int i = 0; i < requirementTitles.Length; i++)
            {
                if (entries[data.Requirements[i]].IsAvailable)
                {
                    requirementTitles[i] = entryData.GetFieldText(IntToNPCName(data.Requirements[i]) + "Title");
                }
                else
                {
                    requirementTitles[i] = "???";
                }
                

            }
            // The table field name carries the count, so two requirements read "Requirement2" and
            // fill {0} and {1}. The string array passes as the params object array, so each title
            // becomes a separate argument.
            missionDescription.text = string.Format(entryData.GetFieldText("Requirement" + requirementTitles.Length.ToString()),requirementTitles.Select(x => x.ToString()).ToArray());
        }

    }

    /// <summary>
    /// Maps character keys 0 to 8 to the text table prefixes; any other key yields "Error".
    /// </summary>
    private string IntToNPCName(int characterKey)
    {
        switch (characterKey)
        {
            case 0:
                return "Teacher";
            case 1:
                return "Carla";
            case 2:
                return "Janitor";
            case 3:
                return "Davey";
            case 4:
                return "Emmy";
            case 5:
                return "Felix";
            case 6:
                return "Alice";
            case 7:
                return "Nugget";
            case 8:
                return "Lily";
            default:
                return "Error";
        }
    }

    /// <summary>
    /// Same rule as the entry's check, but against the cached save data.
    /// </summary>
    private bool CheckRequirements(int[] requirements)
    {
        for (int i = 0; i < requirements.Length; i++)
        {
            if (!saveData.unlocks[requirements[i]])
            {
                return false;
            }
        }
        return true;
    }
    
    private void SetRequirements(MissionMapData data)
    {
        noneText.enabled = data.Requirements.Length == 0;
        // Slots past the data's requirement count are hidden; requirementImages and
        // RequirementSprites are indexed in step with requirementObjects.
        for (int i = 0; i < requirementObjects.Length; i++)
        {
            if (i < data.Requirements.Length)
            {
                requirementObjects[i].SetActive(true);
                requirementImages[i].sprite = data.RequirementSprites[i];
                if (saveData.unlocks[data.Requirements[i]])
                {
                    requirementImages[i].color = Color.white;
                }
                else
                {
                    requirementImages[i].color = Color.black;
                }
            }
            else
            {
                requirementObjects[i].SetActive(false);
            }
        }
    }
    /// <summary>
    /// Face slots past the data's face count are disabled rather than cleared.
    /// </summary>
    private void SetFaces(MissionMapData data)
    {
        for (int i = 0; i < faceIcons.Length; i++)
        {
            if (i < data.Faces.Length)
            {
                faceIcons[i].enabled = true;
                faceIcons[i].sprite = data.Faces[i];
            }
            else
            {
                faceIcons[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Colours every face icon, including disabled ones.
    /// </summary>
    private void SetFaceDarken(bool darken)
    {
        for (int i = 0;i < faceIcons.Length; i++)
        {
            if (darken)
            {
                faceIcons[i].color = Color.black;
            }
            else
            {
                faceIcons[i].color = Color.white;
            }
        }
    }
}
