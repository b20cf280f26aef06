using HawkNetworking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a one-time black hole cutscene when a player reaches a trigger, then sends players out and
/// unloads a scene. The server sends the start RPC to every client; each client crossfades its
/// animator once. On the server, a coroutine waits the animation length, respawns every player
/// still in the area and unloads the named special scene.
/// </summary>
public class SpaceMuseumMiniBlackHoleCutscene : HawkNetworkSubBehaviour
{
    protected byte RPC_CLIENT_START_ANIMATION;

    [SerializeField]
    Animator animator;
    [SerializeField]
    float animationDuration = 25f;
    [SerializeField]
    WobblyPlayerCharacterTrigger trigger;
    [SerializeField]
    WobblyPlayerCharacterTrigger area;
    [SerializeField]
    string sceneToUnload;

    bool bPlayedAnimation;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_START_ANIMATION = networkObject.RegisterRPC(ClientStartAnimation, RPCValidateMask.Server);
    }
    public override void NetworkPost(HawkNetworkObject networkObject)
    {
        base.NetworkPost(networkObject);

        // Players already inside when the object finishes network setup would raise no enter
        // event, so the first of them is handled here.
        if (trigger.ContainsPlayers())
            OnServerFirstPlayerEnter(trigger.GetOverlappingPlayers()[0]);

        trigger.onServerFirstPlayerEnter += OnServerFirstPlayerEnter;
    }

    void OnServerFirstPlayerEnter(PlayerCharacter playerCharacter)
    {
        // Only the server sends the start RPC; on clients this handler does nothing.
        if (networkObject != null && networkObject.IsServer())
        {
            networkObject.SendRPC(RPC_CLIENT_START_ANIMATION, RPCRecievers.All);
        }
    }
    void ClientStartAnimation(HawkNetReader reader, HawkRPCInfo info)
    {
        // The flag makes the animation and the server coroutine run once per instance even if the
        // RPC arrives again.
        if (bPlayedAnimation)
            return;
        bPlayedAnimation = true;

        if (animator)
            animator.CrossFadeInFixedTime("Active", 0.2f);

        if (networkObject.IsServer())
        {
            StartCoroutine(MoveAllOutsideRoutine());
        }
    }

    IEnumerator MoveAllOutsideRoutine()
    {
        yield return new WaitForSeconds(animationDuration);

        if (area)
        {
            List<PlayerCharacter> overlappingPlayers = area.GetOverlappingPlayers();
            // Walks the list from the end so the indices stay valid if a respawn removes the
            // player from the list during the loop.
            for (int i = overlappingPlayers.Count - 1; i >= 0; i--)
            {
                // A player without a controller is skipped; -1 is passed as the respawn argument.
                overlappingPlayers[i].GetPlayerController()?.ClientRequestRespawn(-1);
            }
        }

        // Runs after the respawns, whether or not an area was assigned.
        UnitySingleton<WorldManager>.Instance.UnloadSpecialScene(sceneToUnload);
    }
}
