using DG.Tweening;
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AudioOptionsUIPanel : UIPanel
{
    [SerializeField] KGSlider[] sliders;

    public void UpdateSliderValue(int x) 
    {
        sliders[x].valueText.text = sliders[x].slider.value.ToString("p0");
        
        if (x == (int)SFXTypes.music) 
        {
            SFXManager.instance.SetMusicVolume(sliders[x].slider.value);
        }
        else if(x == (int)SFXTypes.environment)
        {
            SFXManager.instance.SetEnvironmentVolume(sliders[x].slider.value);
            SFXManager.instance.PlayEnvironmentSFX("PlantPop");
        }
        else if (x == (int)SFXTypes.ui)
        {
            SFXManager.instance.SetUIVolume(sliders[x].slider.value);
            SFXManager.instance.PlayButtonPop();
        }
    }

    public void SetValues() 
    {
        PlayerPrefs.SetFloat("MusicVolume", sliders[(int)SFXTypes.music].slider.value);
        PlayerPrefs.SetFloat("SFXVolume", sliders[(int)SFXTypes.environment].slider.value);
        PlayerPrefs.SetFloat("UIVolume", sliders[(int)SFXTypes.ui].slider.value);
    }

    public void SelectSlider(int x) 
    {
        SelectPanel(sliders[x].border, sliders[x].rect);
    }

    public void DeselectSlider(int x)
    {
        DeselectPanel(sliders[x].border, sliders[x].rect);
    }

    private void SelectPanel(Image border, RectTransform rect)
    {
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

    [System.Serializable]
    class KGSlider
    {
        public Slider slider;
        public TMP_Text valueText;
        public Image border;
        public RectTransform rect;
    }
}
