// Index of each volume slider, in the order of SFXManager.SFXType.
public enum SFXTypes
{
    /// <summary>
    /// The implicit values 0, 1 and 2 match SFXType's explicit ones.
    /// </summary>
    ui,
    environment,
    music
}
