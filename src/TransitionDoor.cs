using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// A door to somewhere else. A local player who walks into its trigger goes through when every
/// isLocalPlayerAllowedThroughTrigger callback allows it (every player, when there is none); a
/// requested entry always goes through. Going through puts the player's character at the exit (a
/// new one, for a player who has none).
/// </summary>
public class TransitionDoor : MonoBehaviour
{
    [SerializeField]
    private Transform exitTransform;

    public readonly HawkFuncBool<PlayerController> isLocalPlayerAllowedThroughTrigger = new HawkFuncBool<PlayerController>();

    public void RequestEnter(List<PlayerController> controllers)
    {
        foreach (PlayerController controller in controllers)
        {
            RequestEnter(controller);
        }
    }

    public void RequestEnter(PlayerController controller)
    {
        PlayerCharacter character = controller ? controller.GetPlayerCharacter() : null;
        if (!character && controller && exitTransform)
        {
            // A player sent through without a character (beamed by a transporter) gets a new one there.
            UnitySingleton<GameInstance>.Instance.GetGamemode().SpawnPlayerCharacter(controller, null, null, false, spawned => spawned.SetPlayerPositionAndRotation(exitTransform.position, exitTransform.rotation, true));
            return;
        }

        if (!character || !exitTransform)
        {
            return;
        }

        character.SetPlayerPositionAndRotation(exitTransform.position, exitTransform.rotation, true);
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerCharacter character = other.GetComponentInParent<PlayerCharacter>();
        PlayerController controller = character ? character.GetPlayerController() : null;
        if (controller && controller.IsLocal() && isLocalPlayerAllowedThroughTrigger.Invoke(controller))
        {
            RequestEnter(controller);
        }
    }
}
