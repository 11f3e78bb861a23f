/*
 * Holds scene references to the final creatures and bird placements, and toggles the cure flares
 * on the bunny and goo dog together.
 */
using UnityEngine;

public class CreatureManager : MonoBehaviour
{
    public FinalBirdBehavior bird;
    public FinalBunnyBehavior bunny;
    public FinalGooDogBehavior booboo;
    public GameObject birdOnChamber;
    public GameObject birdOnBooboo;

    public void SetAllCureFlares(bool visible) {
        bunny.SetCureFlare(visible);
        booboo.SetCureFlare(visible);
    }
}
