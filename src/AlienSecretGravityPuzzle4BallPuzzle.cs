/*
 * On the server, hooks the puzzle ball's completion event during network setup and then starts the
 * puzzle. When the ball reports completion, the server passes the door object to
 * VanishComponent.VanishAndDestroy.
 */
using HawkNetworking;
using UnityEngine;

public class AlienSecretGravityPuzzle4BallPuzzle : HawkNetworkSubBehaviour
{
    [SerializeField]
    private AlienSecretGravityPuzzleBall puzzleBall = null;

    [SerializeField]
    private HawkNetworkBehaviour doorBehaviour = null;

    public override void NetworkPost(HawkNetworkObject networkObject)
    {
        base.NetworkPost(networkObject);

        if(networkObject.IsServer())
        {
            puzzleBall.onCompleted += PuzzleBall_OnCompleted;
            puzzleBall.ServerStartPuzzle();
        }
    }

    void PuzzleBall_OnCompleted(AlienSecretGravityPuzzleBall puzzleBall)
    {
        // If no door is assigned in the inspector, completion has no effect.
        if(networkObject.IsServer() && doorBehaviour)
        {
            VanishComponent.VanishAndDestroy(doorBehaviour.gameObject);   
        }
    }
}
