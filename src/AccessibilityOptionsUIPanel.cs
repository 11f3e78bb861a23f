/*
 * Loads two accessibility toggles, colorblind mode and text effects, from PlayerPrefs on Start,
 * flips them from UI callbacks, and writes them back when the panel closes. Toggling colorblind
 * shows its check mark and raises an event channel for other listeners. Toggling text effects sets
 * the wave and wiggle amplitudes directly. Selecting a box shows tooltip text looked up in a text
 * table.
 */
using Febucci.UI.Effects;
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AccessibilityOptionsUIPanel : UIPanel
{
    [SerializeField] WiggleBehavior wiggle;
    [SerializeField] WaveBehavior wave;
    [SerializeField] Image colorblindCheck;
    [SerializeField] Image textFXCheck;
    [SerializeField] TMP_Text toolTipText;
    [SerializeField] TextTable textTable;

    bool colorBlindEnabled;
    bool textFXEnabled;

    [SerializeField] VoidEventChannel enableColorBlind;

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();

        // The defaults differ when nothing is stored: colorblind starts off (0) and text effects
        // start on (1).
        colorBlindEnabled = PlayerPrefs.GetInt("ColorBlind", 0) == 1;
        textFXEnabled = PlayerPrefs.GetInt("TextFX", 1) == 1;

        colorblindCheck.enabled = colorBlindEnabled;
        textFXCheck.enabled = textFXEnabled;
    }

    public void ToggleColorBlind() 
    { 
        SFXManager.instance.PlayConfirm();
        colorBlindEnabled = !colorBlindEnabled;
        colorblindCheck.enabled = colorBlindEnabled;

        enableColorBlind.RaiseEvent();

    }

    public void ToggleTextFX() 
    { 
        textFXEnabled = !textFXEnabled;
        textFXCheck.enabled = textFXEnabled;
        SFXManager.instance.PlayConfirm();

        if (textFXEnabled)
        {
            wave.baseAmplitude = 0.5f;
            wiggle.baseAmplitude = 0.2f;
        }
        else 
        {
            wave.baseAmplitude = 0;
            wiggle.baseAmplitude = 0;
        }
    }

    public void OnSelectBox(string fieldName) 
    { 
        toolTipText.text = textTable.GetFieldText(fieldName);
    }

    public override void Close()
    {
        base.Close();

        // Preferences are written here, not in the toggle methods, so a change is kept only if
        // Close runs.
        if (colorBlindEnabled)
        {
            PlayerPrefs.SetInt("ColorBlind", 1);
        }
        else
        {
            PlayerPrefs.SetInt("ColorBlind", 0);
        }

        if (textFXEnabled)
        {
            PlayerPrefs.SetInt("TextFX", 1);
        }
        else
        {
            PlayerPrefs.SetInt("TextFX", 0);
        }
    }


}
