/*
 * Shows the current time period on a label. Whenever the environment controller raises its
 * time-period event, the period is mapped to a text table key and that text is displayed. The
 * label changes only on that event, not when the panel is enabled.
 */
using PixelCrushers.Wrappers;
using TMPro;
using UnityEngine;

public class TimePanel : MonoBehaviour
{
    [SerializeField] private EnvironmentDataController edc;
    [SerializeField] private TMP_Text text;
    [SerializeField] private TextTable textTable;

    void OnEnable()
    {
        edc.timePeriodUpdated.OnEventRaised += UpdateTimeText;
    }

    void OnDisable()
    {
        edc.timePeriodUpdated.OnEventRaised -= UpdateTimeText;
    }

    private void Awake()
    {
    }

    private void UpdateTimeText()
    {
        // Periods with no case here, such as TrueEndTime, leave the previous text in place.
        switch (edc.GetCurrentTime())
        {
            case TimePeriod.BedroomTime:
                text.text = textTable.GetFieldText("HomeTime");
                break;
            case TimePeriod.SchoolyardTime:
                text.text = textTable.GetFieldText("SchoolyardTime");
                break;
            case TimePeriod.MorningTime:
                text.text = textTable.GetFieldText("MorningTime");
                break;
            case TimePeriod.LunchTime:
                text.text = textTable.GetFieldText("LunchTime");
                break;
            case TimePeriod.RecessTime:
                text.text = textTable.GetFieldText("RecessTime");
                break;
            case TimePeriod.EndTime:
                text.text = textTable.GetFieldText("AfterSchool");
                break;
            case TimePeriod.NuggetTime:
                text.text = textTable.GetFieldText("Nugget Time");
                break;
        }
    }
}
