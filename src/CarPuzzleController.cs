/*
 * Records which car the player moves as a digit (red 1, yellow 2, blue 3) and sets
 * CarPuzzle.RightCode once the first six digits are 1, 3, 2, 3, 2, 1. For example, red, blue,
 * yellow, blue, yellow, red solves it. Each move slides a car 0.4 right, holding an environment
 * wait until the slide ends. ResetPuzzle runs on environmentFadeEnd and restores the cars and Lua
 * counters.
 */
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class CarPuzzleController : MonoBehaviour
{
    [SerializeField] private VoidEventChannel environmentFadeEnd;
    [SerializeField] private EnvironmentDataController environmentDataController;
    [SerializeField] private Transform blueCar;
    [SerializeField] private Transform redCar;
    [SerializeField] private Transform yellowCar;

    private List<int> carCode;
    private List<int> correctCode;

    public CarPuzzleController()
    {
        carCode = new List<int>(); 
        correctCode = new List<int>() { 1, 3, 2, 3, 2, 1 };
    }

    private void OnEnable()
    {
        environmentFadeEnd.OnEventRaised += ResetPuzzle;
    }

    private void OnDisable()
    {
        environmentFadeEnd.OnEventRaised -= ResetPuzzle;
    }

    void ResetPuzzle()
    {
        // When no car has moved yet, nothing is reset: positions and Lua variables are left as
        // they are.
        if (carCode.Count > 0)
        {
            // Killing the in-flight tweens keeps a half-finished relative move from shifting a car
            // after its position is restored.
            blueCar.DOKill();
            redCar.DOKill();
            yellowCar.DOKill();
            carCode.Clear();

            blueCar.localPosition = new Vector3(-0.4f, 0.1f);
            redCar.localPosition = new Vector3(-0.4f, 0f);
            yellowCar.localPosition = new Vector3(-0.4f, -0.1f);

            DialogueLua.SetVariable("CarPuzzle.BlueMoves", 0);
            DialogueLua.SetVariable("CarPuzzle.YellowMoves", 0);
            DialogueLua.SetVariable("CarPuzzle.RedMoves", 0);
            DialogueLua.SetVariable("CarPuzzle.TotalMoves", 0);
            DialogueLua.SetVariable("CarPuzzle.RightCode", false);
        }
    }

    void MoveRed()
    {
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("StartCar");
        // SetRelative adds 0.4 to the current x, so moves stack: a third red move ends at -0.4 +
        // 1.2 = 0.8.
        redCar.DOLocalMoveX(0.4f, 0.5f).SetRelative(true).OnComplete(() =>
        {
            environmentDataController.RemoveWait();
        });
        carCode.Add(1);
        CheckCode();
    }

    void MoveYellow()
    {
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("StartCar");
        yellowCar.DOLocalMoveX(0.4f, 0.5f).SetRelative(true).OnComplete(() =>
        {
            environmentDataController.RemoveWait();
        });
        carCode.Add(2);
        CheckCode();
    }

    void MoveBlue()
    {
        environmentDataController.AddWait();
        SFXManager.instance.PlayEnvironmentSFX("StartCar");
        blueCar.DOLocalMoveX(0.4f, 0.5f).SetRelative(true).OnComplete(() =>
        {
            environmentDataController.RemoveWait();
        });
        carCode.Add(3);
        CheckCode();
    }

    void CheckCode()
    {
        // Only the first six entries are compared. Once those are wrong, further moves can't set
        // RightCode until ResetPuzzle clears the list.
        if (carCode.Count < 6)
        {
            return;
        }
        
        for (int i = 0; i < correctCode.Count; i++)
        {
            if (carCode[i] != correctCode[i])
            {
                return;
            }
        }

        DialogueLua.SetVariable("CarPuzzle.RightCode", true);
    }
}
