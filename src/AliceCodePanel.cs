/*
 * Turns three-digit codes into rows of colored shapes, with letter labels for colorblind play.
 * Each digit picks a shape family by range (0-2 squares, 3-5 circles, otherwise triangles) and a
 * color (0, 3, 6 red; 1, 4, 7 green; anything else blue). The panel closes itself when the
 * environment's time period changes while it is open. OpenPage and ClosePage only fade a backdrop.
 */
using PixelCrushers;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AliceCodePanel : UIPanel
{
    [SerializeField] EnvironmentDataController environmentDataController;
    [SerializeField] Image faderPanel;
    [SerializeField] Image[] slideCodeSprites;
    [SerializeField] Image[] gunCodeSprites;

    [SerializeField] Sprite[] circles;
    [SerializeField] Sprite[] squares;
    [SerializeField] Sprite[] triangles;

    bool panelOpen;

    //codeblind
    [SerializeField] TMP_Text[] code1CB;
    [SerializeField] TMP_Text[] code2CB;

    [SerializeField] TextTable uiTable;

    protected override void OnEnable()
    {
        base.OnEnable();
        // This subscription is paired with the removal in OnDisable, so CheckClose only runs while
        // the panel is enabled.
        environmentDataController.timePeriodUpdated.OnEventRaised += CheckClose;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        environmentDataController.timePeriodUpdated.OnEventRaised -= CheckClose;
    }

    void CheckClose() 
    { 
        if(panelState == PanelState.Open)
        {
            Close();
        }
    }

    public void Decode(int code1, int code2)
    {
        GenerateCode(slideCodeSprites, code1, code1CB);
        GenerateCode(gunCodeSprites, code2, code2CB);
    }

    public void DecodeMM(int code)
    {
        GenerateCode(slideCodeSprites, code, code1CB);
    }

    public void OpenPage() 
    {
        faderPanel.DOFade(0.4f, 0.15f);
    }

    public void ClosePage()
    {
        faderPanel.DOFade(0f, 0.15f);
    }

    /// <summary>
    /// Splits the code into hundreds, tens and units: 472 gives 4, leaving 72, which gives 7,
    /// leaving 2. Codes above 999 put a value over 9 in the first slot. sprites and cbText need at
    /// least three entries.
    /// </summary>
    private void GenerateCode(Image[] sprites, int code, TMP_Text[] cbText) 
    { 
        int[] codeNum = new int[3];

        print("code numbers");
        codeNum[0] = code/100;
        print(codeNum[0]);
        code = code - (codeNum[0] * 100);

        codeNum[1] = code / 10;
        print(codeNum[1]);

        code = code - (codeNum[1] * 10);
        codeNum[2] = code;
        print(codeNum[2]);



        for (int i = 0; i < 3; i++)
        {
            GenerateSpriteFromInt(sprites[i], codeNum[i], cbText[i]);
        }

    }

    private void GenerateSpriteFromInt(Image image, int number, TMP_Text cbText)
    {
        image.sprite = GetRandomSpriteShape(number);

        image.color = GetColorForNumber(number, cbText);
    }

    private Color GetColorForNumber(int number, TMP_Text cbText)
    {
        // Digits 2, 5 and 8 and also 9 or any other value fall through to blue. Each branch also
        // writes the matching letter label for colorblind play.
        switch (number) 
        {
            case 0: case 3: case 6:
                cbText.text = uiTable.GetFieldText("R");
                return Color.red;
            case 1: case 4: case 7:
                cbText.text = uiTable.GetFieldText("G");
                return new Color(0.1f, 0.9f, 0f, 1f);
            default:
                cbText.text = uiTable.GetFieldText("B");
                return Color.blue;
        }
    }

    private Sprite GetRandomSpriteShape(int number)
    {
        if (number >= 0 && number < 3)
        {
            // Random.Range with int arguments excludes the upper bound, so only the first two
            // sprites of each family are ever picked.
            return squares[Random.Range(0, 2)];
        }
        else if (number >= 3 && number < 6)
        {
            return circles[Random.Range(0, 2)];
        }
        return triangles[Random.Range(0, 2)];
    }


}
