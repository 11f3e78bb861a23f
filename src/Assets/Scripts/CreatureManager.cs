using UnityEngine;

public class CreatureManager : MonoBehaviour
{
    public FinalBirdBehavior bird;
    public FinalBunnyBehavior bunny;
    public FinalGooDogBehavior booboo;
    public GameObject birdOnChamber;
    public GameObject birdOnBooboo;

    public void SetAllCureFlares(bool x) {
        bunny.SetCureFlare(x);
        booboo.SetCureFlare(x);
    }
}
