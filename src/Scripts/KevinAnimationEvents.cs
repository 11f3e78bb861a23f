/*
 * Routes Kevin's slash event to the target named in SetSlashTarget, which defaults to the player.
 * The player is covered by a cut effect with their sprites hidden, Nugget throws Kevin back and
 * releases the environment wait, and the principal's chains break.
 */
using UnityEngine;

public class KevinAnimationEvents : MonoBehaviour
{
    [SerializeField] private EnvironmentDataController environmentDataController;
    private string slashTarget = "Player";

    public void PlaySnore() {
        var roomState = EnvironmentManager.Instance.GetCurrentRoom();
    }

    public void SetSlashTarget(string target) {
        slashTarget = target;
    }

    public void SlashPlayer() {
        if (slashTarget == "Player") {
            // The cut effect is placed on the player before the player's sprites are hidden, so it
            // stands in for them.
            FindAnyObjectByType<KidCutBehavior>().PositionToPlayer();
            NPCManager.Instance.GetPlayerController().SetPlayerSpritesEnabled(false);
        }
        else if (slashTarget == "Nugget") {
            FindAnyObjectByType<Nugget>().FlingBackKevin();
            environmentDataController.RemoveWait();
        }
        else if (slashTarget == "Principal") {
            SFXManager.instance.PlayEnvironmentSFX("BreakChain");
            GameObject.Find("ChainParticles").GetComponent<ParticleSystem>().Play();
            FindAnyObjectByType<Principal>().HideChains();
        }
    }
}
