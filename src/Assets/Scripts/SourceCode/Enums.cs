using Febucci.UI;
using UnityEngine;

/// <summary>
/// Empty component; the enums below are declared at file scope.
/// </summary>
public class Enums : MonoBehaviour
{
}

public enum Room
{
    None,
    Bedroom,
    Schoolyard,
    Hallway,
    Classroom,
    EmptyClassroom,
    Cafeteria,
    Library,
    Playground,
    Office,
    NurseOffice,
    Bathroom,
    Closet,
    Alcove,
    RoofLeft,
    RoofRight,
    Lab,
    Lab2,
    Lab3,
    NuggetCave
}

// The order matters: a period's checkpoint slot is (int)t - 1, and later periods have larger values.
public enum TimePeriod
{
    None,
    BedroomTime,
    SchoolyardTime,
    MorningTime,
    LunchTime,
    RecessTime,
    EndTime,
    NuggetTime,
    TrueEndTime
}

/// <summary>
/// None is 0, so an unset PlayerState field reads as None.
/// </summary>
public enum PlayerState
{
    None,
    Actionable,
    Dialogue,
    Paused,
    Transitioning,
    Dead
}
