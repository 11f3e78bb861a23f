/*
 * Lets the player step through screen resolutions that match the current refresh rate and toggle
 * fullscreen. Choices are staged in fields until ApplyChanges sets the screen and stores them in
 * PlayerPrefs.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VideoOptionsUIPanel : PixelCrushers.UIPanel
{
    private Resolution[] mResolutions;
    /// <summary>
    /// filteredList and mResStrings are filled together, so mCurrentRes indexes both.
    /// </summary>
    private List<Resolution> filteredList = new List<Resolution>();
    private int mCurrentRes;
    private List<string> mResStrings = new List<string>();
    private bool mFullScreen;

    [SerializeField] private Image fullScreenCheckMark;

    [SerializeField] private TMP_Text resolutionSettingText;

    protected override void Start()
    {
        base.Start();
        InitializeResolutions();
        mFullScreen = Screen.fullScreen;
        fullScreenCheckMark.enabled = mFullScreen;
    }

    private void InitializeResolutions()
    {
        mResolutions = Screen.resolutions;
        // Refresh rates are rounded before comparing, so 59.94 Hz and 60 Hz both match 60.
        double wantedRR = Mathf.Round((float)Screen.currentResolution.refreshRateRatio.value);

        for (int i = 0; i < mResolutions.Length; i++)
        {
            if (Mathf.Round((float)mResolutions[i].refreshRateRatio.value) == wantedRR)
            {
                filteredList.Add(mResolutions[i]);
                mResStrings.Add(mResolutions[i].width.ToString() + "x" + mResolutions[i].height.ToString());
                // Only width and height are compared. If nothing matches, mCurrentRes stays 0 and
                // the label keeps its old text.
                if (ResolutionEqual(Screen.currentResolution, mResolutions[i]))
                {
                    mCurrentRes = filteredList.Count - 1;
                    resolutionSettingText.text = mResStrings[mCurrentRes];
                    
                }
            }
                
        }
    }

    private bool ResolutionEqual(Resolution first, Resolution second)
    {
        return (first.width == second.width && first.height == second.height);
    }

    /// <summary>
    /// Stops at the last entry instead of wrapping.
    /// </summary>
    public void NextResolution()
    {
        mCurrentRes++;
        if (mCurrentRes == filteredList.Count)
        {
            mCurrentRes--;
        }
        resolutionSettingText.text = mResStrings[mCurrentRes];
    }

    /// <summary>
    /// Stops at the first entry instead of wrapping.
    /// </summary>
    public void PrevResolution()
    {
        mCurrentRes--;
        if (mCurrentRes == -1)
        {
            mCurrentRes++;
        }
        resolutionSettingText.text = mResStrings[mCurrentRes];
    }

    public void ToggleFullScreen()
    {
        mFullScreen = !mFullScreen;
        fullScreenCheckMark.enabled = mFullScreen;
    }

    public void ApplyChanges()
    {
        // Stored under ScreenWidth and ScreenHeight, with FullScreen as 1 or 0.
        PlayerPrefs.SetInt("ScreenWidth", filteredList[mCurrentRes].width);
        PlayerPrefs.SetInt("ScreenHeight", filteredList[mCurrentRes].height);

        PlayerPrefs.SetInt("FullScreen", mFullScreen ? 1 : 0);

        Screen.SetResolution(filteredList[mCurrentRes].width, filteredList[mCurrentRes].height, mFullScreen);
        Screen.fullScreen = mFullScreen;
    }

    private IEnumerator WaitRefreshCamera()
    {
        yield return null;
    }
}
