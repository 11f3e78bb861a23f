/*
 * Fills one save-slot card from the save file with the given number. A used slot shows its day,
 * its Monstermon count out of 50 and which unlockables it holds. An empty slot shows the blank
 * card and writes its data back out. Unlocks are read by indexing the save's unlock array with the
 * UnlockablesManager.UNLOCKS values, so that enum and the array must line up.
 */
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIFile : MonoBehaviour
{
    [SerializeField]
    private TMP_Text wednesdayText;
    [SerializeField]
    private TMP_Text monstermonText;
    [SerializeField]
    private Image playbook;
    [SerializeField]
    private Image ventMap;
    [SerializeField]
    private Image mop;
    [SerializeField]
    private Image gatorNugget;
    [SerializeField]
    private Image whiteFlower;
    [SerializeField]
    private Image superCure;
    [SerializeField]
    private Image decoder;
    [SerializeField]
    private Image carRemote;
    [SerializeField]
    private GameObject linda;
    [SerializeField]
    private GameObject mmShine;
    [SerializeField]
    private GameObject emptyFile;
    [SerializeField]
    private GameObject usedFile;

    private SaveData mData;
    [SerializeField]
    private TextTable uiTable;

    public void LoadSaveFile(int file)
    {
        mData = SaveLoadFile.LoadGame(file);

        // Only cards for existing saves get their texts and icons set, and this method only ever
        // turns images white or activates objects; it never reverts them.
        if (!mData.newFile)
        {
            //load file
            emptyFile.SetActive(false);
            usedFile.SetActive(true);

            // The table's "Wednesday#" entry is used as a format string with the day as its first
            // argument, so day 3 passes 3.
            wednesdayText.text = string.Format(uiTable.GetFieldText("Wednesday#"), mData.Day);
            // The total is shown against a fixed 50, so 12 collected gives "12/50".
            monstermonText.text = mData.TotalMonstermon().ToString() + "/50";
            if (mData.endedTheWorld)
            {
                monstermonText.color = Color.yellow;
                mmShine.SetActive(true);
            }

            // Each held unlock brightens its icon to white; Linda is shown by activating an object
            // instead of recoloring.
            if (mData.unlocks[(int)UnlockablesManager.UNLOCKS.PLAYBOOK])
            {
                playbook.color = Color.white;
            }
            if (mData.unlocks[(int)UnlockablesManager.UNLOCKS.VENTMAP])
            {
                ventMap.color = Color.white;
            }
            if (mData.unlocks[(int)UnlockablesManager.UNLOCKS.MOP])
            {
                mop.color = Color.white;
            }
            if (mData.unlocks[(int)UnlockablesManager.UNLOCKS.GATORNUGGET])
            {
                gatorNugget.color = Color.white;
            }
            if (mData.unlocks[(int)UnlockablesManager.UNLOCKS.WHITEFLOWER])
            {
                whiteFlower.color = Color.white;
            }
            if (mData.unlocks[(int)UnlockablesManager.UNLOCKS.SUPERCURE])
            {
                superCure.color = Color.white;
            }
            if (mData.unlocks[(int)UnlockablesManager.UNLOCKS.DECODER])
            {
                decoder.color = Color.white;
            }
            if (mData.unlocks[(int)UnlockablesManager.UNLOCKS.CARREMOTE])
            {
                carRemote.color = Color.white;
            }
            if (mData.unlocks[(int)UnlockablesManager.UNLOCKS.LINDA])
            {
                linda.SetActive(true);
            }

        }
        else
        {
            usedFile.SetActive(false);
            emptyFile.SetActive(true);
            print("empty save found in " + file);
            // Saves the fresh data straight away, so an empty slot is written out the first time
            // its card is shown.
            mData.SaveGame();
        }
    }
}
