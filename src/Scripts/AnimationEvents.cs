/*
 * Base receiver for animation events. isPlayer picks where each event goes: player events act
 * directly, while NPC events go to the NPCBehavior above this object. Subclasses override the
 * empty virtual hooks with each character's own reactions.
 */
using UnityEngine;
using DG.Tweening;

public class AnimationEvents : MonoBehaviour
{

    public bool isPlayer;

    public virtual void Kick() { }
    public virtual void SetKissExpression() { }
    public virtual void ResetExpression() { }

    public void PickUpItem() {
        if (!isPlayer) { GetComponentInParent<NPCBehavior>().CheckPickupItem(); }
    }
    public void OnCompletedPickup() {
        if (!isPlayer) { GetComponentInParent<NPCBehavior>().FinishPickUp(); }
    }
    public void TurnAround() {
        if (!isPlayer) { GetComponentInParent<NPCBehavior>().SetDirection(true); }
    }
    /// <summary>
    /// An NPC's sound plays only when its room is the one currently shown, so off-screen NPCs stay
    /// silent. A player sound always plays.
    /// </summary>
    public void PlaySfx(string sfxName) {
        if (isPlayer) {
            SFXManager.instance.PlayEnvironmentSFX(sfxName);
        }
        else if (transform.GetComponentInParent<NPCBehavior>().GetMyRoom() == EnvironmentManager.Instance.GetCurrentRoom())
        {
            SFXManager.instance.PlayEnvironmentSFX(sfxName);
        }
    }
    public void ShakeCamera(int preset) {
        NPCManager.Instance.ShakeCamera(preset);
    }
}
