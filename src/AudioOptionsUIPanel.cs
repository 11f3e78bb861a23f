/*
 * Audio options panel with one slider per SFXTypes entry, indexed by that enum's integer value.
 * Moving a slider updates its percent label and applies the volume to SFXManager at once, playing
 * a sample sound for the environment and UI sliders. SetValues stores the three values in
 * PlayerPrefs, and InitValues reads them back from SFXManager. Selecting a slider turns its border
 * yellow and scales it up.
 */
using DG.Tweening;
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AudioOptionsUIPanel : UIPanel
{
    [SerializeField] KGSlider[] sliders;

    public void UpdateSliderValue(int sliderIndex) 
    {
        // The p0 format shows a 0-1 value as a whole percent, so 0.756 is displayed as about 76
        // percent.
        sliders[sliderIndex].valueText.text = sliders[sliderIndex].slider.value.ToString("p0");
        
        if (sliderIndex == (int)SFXTypes.music) 
        {
            SFXManager.instance.SetMusicVolume(sliders[sliderIndex].slider.value);
        }
        else if(sliderIndex == (int)SFXTypes.environment)
        {
            SFXManager.instance.SetEnvironmentVolume(sliders[sliderIndex].slider.value);
            SFXManager.instance.PlayEnvironmentSFX("PlantPop");
        }
        else if (sliderIndex == (int)SFXTypes.ui)
        {
            SFXManager.instance.SetUIVolume(sliders[sliderIndex].slider.value);
            SFXManager.instance.PlayButtonPop();
        }
    }

    public void SetValues() 
    {
        PlayerPrefs.SetFloat("MusicVolume", sliders[(int)SFXTypes.music].slider.value);
        PlayerPrefs.SetFloat("SFXVolume", sliders[(int)SFXTypes.environment].slider.value);
        PlayerPrefs.SetFloat("UIVolume", sliders[(int)SFXTypes.ui].slider.value);
    }

    public void SelectSlider(int sliderIndex) 
    {
        SelectPanel(sliders[sliderIndex].border, sliders[sliderIndex].rect);
    }

    public void DeselectSlider(int sliderIndex)
    {
        DeselectPanel(sliders[sliderIndex].border, sliders[sliderIndex].rect);
    }

    private void SelectPanel(Image border, RectTransform rect)
    {
        // Running tweens are killed first, so a quick select and deselect don't fight over the
        // same scale and color.
        border.DOKill();
        rect.DOKill();
        border.color = Color.yellow;

        SFXManager.instance.PlayButtonPop();
        rect.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.2f);
    }

    private void DeselectPanel(Image border, RectTransform rect)
    {
        border.DOKill();
        rect.DOKill();
        border.color = Color.black;
        rect.DOScale(new Vector3(1f, 1f, 1f), 0.2f);
    }

    public void InitValues() 
    { 
        sliders[(int)SFXTypes.music].slider.value = SFXManager.instance.GetMusicVolume();
        sliders[(int)SFXTypes.environment].slider.value = SFXManager.instance.GetEnvironmentVolume();
        sliders[(int)SFXTypes.ui].slider.value = SFXManager.instance.GetUIVolume();
    }

    /// <summary>
    /// Marked serializable so the inspector can fill in each slider's parts.
    /// </summary>
    [System.Serializable]
    class KGSlider
    {
        public Slider slider;
        public TMP_Text valueText;
        public Image border;
        public RectTransform rect;
    }
}
