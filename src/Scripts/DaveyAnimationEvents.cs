/*
 * Resolves where Davey's thrown axe lands, using the name given to SetAxeTarget. Davey always lets
 * go of the held object first. Then either a character's head splits or BeepBoop is hit.
 */
using UnityEngine;
using DG.Tweening;

public class DaveyAnimationEvents : MonoBehaviour
{
    [SerializeField] private EnvironmentDataController environmentDataController;
    private string axeTarget;

    public void SetAxeTarget(string targetName) {
        axeTarget = targetName;
    }

    /// <summary>
    /// If the target name is not one of the three handled here, only the held object is cleared.
    /// </summary>
    public void EmbedAxe() {
        NPCManager.Instance.GetNPC("Davey").ResetHeldObject();

        if (axeTarget == "Applegate") {
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            FindObjectOfType<Applegate_Wolf>().HeadSplit();
        }
        else if (axeTarget == "Janitor") {
            SFXManager.instance.PlayEnvironmentSFX("BasicHit");
            FindObjectOfType<Janitor>().HeadSplit();
        }
        else if (axeTarget == "BeepBoop") {
            GameObject.Find("BeepBoopClassroom").GetComponent<BeepBoopBehavior>().HitWithAxe();
            // Only the BeepBoop case releases the environment controller's wait.
            environmentDataController.RemoveWait();
        }
    }
}
