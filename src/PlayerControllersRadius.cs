/*
 * Collects the game's player controllers whose player transform lies within radius of this object,
 * optionally only local ones; HasControllers runs the same search and checks for any result.
 */
using UnityEngine;

/// <summary>
/// Finds the player controllers whose player is within a radius of this transform.
/// </summary>
public class PlayerControllersRadius : MonoBehaviour
{
    [SerializeField]
    private float radius = 10f;

    public GameInstance.PlayerList<PlayerController> GetPlayerControllers(bool localOnly = false)
    {
        GameInstance.PlayerList<PlayerController> controllers = new GameInstance.PlayerList<PlayerController>();
        foreach (PlayerController controller in UnitySingleton<GameInstance>.Instance.GetPlayerControllers())
        {
            if (!controller || (localOnly && !controller.IsLocal()))
            {
                continue;
            }

            Transform playerTransform = controller.GetPlayerTransform();
            // Squared lengths avoid a square root, and the edge counts as inside: with radius 10,
            // a player 6 along x and 8 along z gives 36+64=100, which is not over 100.
            if (playerTransform && (playerTransform.position - transform.position).sqrMagnitude <= radius * radius)
            {
                controllers.Add(controller);
            }
        }

        return controllers;
    }

    public bool HasControllers(bool localOnly = false)
    {
        return GetPlayerControllers(localOnly).Count > 0;
    }
}
