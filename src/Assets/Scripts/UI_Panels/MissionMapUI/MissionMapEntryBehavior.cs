/*
 * Represents one mission map entry, backed by a MissionMapData asset. It classifies itself as
 * complete, available or locked from the save data's unlock flags, and hands its data to the panel
 * when SendData is called.
 */
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class MissionMapEntryBehavior : MonoBehaviour
{
    [SerializeField] private TMP_Text titleText;

    [SerializeField] private Image itemIcon;

    [SerializeField] private MissionMapData missionMapData;

    private MissionMapUIPanel missionMapUIPanel;

    private bool isComplete = false;

    private bool isAvailable = false;

    public bool IsComplete { get { return isComplete; } }

    public bool IsAvailable { get { return isAvailable; } }

    private void Awake()
    {
        // Inactive objects are included because the panel may be hidden when this runs.
        missionMapUIPanel = FindAnyObjectByType<MissionMapUIPanel>(FindObjectsInactive.Include);
    }
    public void SendData()
    {
        missionMapUIPanel.UpdatePanel(missionMapData);
    }

    public void InitializeEntry(SaveData saveData, TextTable textTable)
    {
        // Completion is checked first, so an unlocked character shows as complete even if its
        // requirements are unmet.
        if (saveData.unlocks[missionMapData.CharacterKey])
        {
            SetComplete(textTable.GetFieldText(missionMapData.NPCName + "Title"));
        }
        else if (CheckRequirements(saveData,missionMapData.Requirements))
        {
            SetAvailable(textTable.GetFieldText(missionMapData.NPCName + "Title"));
        }
        else
        {
            SetLocked();
        }
    }
    /// <summary>
    /// A complete entry also counts as available, so the panel will show its title when it is
    /// listed as a requirement.
    /// </summary>
    public void SetComplete(string title)
    {
        titleText.text = title;
        itemIcon.color = Color.white;
        isComplete = true;
        isAvailable = true;
    }

    public void SetAvailable(string title)
    {
        titleText.text = title;
        itemIcon.color = Color.black;
        isAvailable = true;
    }
    /// <summary>
    /// Leaves both flags false and dims the first child's image to half grey at half alpha.
    /// </summary>
    public void SetLocked()
    {
        titleText.text = "?????????";
        itemIcon.color = Color.black;
        transform.GetChild(0).GetComponent<Image>().color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    /// <summary>
    /// An empty requirement list returns true; every listed character index must be unlocked.
    /// </summary>
    private bool CheckRequirements(SaveData saveData, int[] requirements)
    {
        for(int i = 0;i < requirements.Length;i++)
        {
            if(!saveData.unlocks[requirements[i]])
            {
                return false;
            }
        }
        return true;
    }
}
