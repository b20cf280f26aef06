/*
 * Runs the cactus attack. When the trigger reports a player entering on the server, one coroutine
 * repeatedly tells all clients to play the attack clip. After each send it waits for the animation
 * to finish, and it loops while the trigger still holds players. AnimationEvent_Attack does work
 * only on the server: it knocks out each overlapping player and pushes their ragdoll parts away
 * from centerTransform.
 */
using HawkNetworking;
using System.Collections;
using UnityEngine;

public class SpacePlant_SpaceCactus : HawkNetworkSubBehaviour
{
    private byte RPC_CLIENT_ATTACK;

    [SerializeField] private float pushForce = 10.0f;

    [SerializeField] private Animation animation;
    [SerializeField] private AnimationClip clip;

    [SerializeField] private WobblyPlayerCharacterTriggerNonNetworked characterTrigger;
    [SerializeField] private Transform centerTransform;

    private Coroutine attackTillNoPlayersCoroutine;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_ATTACK = networkObject.RegisterRPC(ClientAttack, RPCValidateMask.Server);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        characterTrigger.onServerPlayerEnter += OnServerPlayerEnter;
    }

    private void AnimationEvent_Attack()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (!centerTransform)
        {
            // Falls back to the cactus's own transform as the push origin.
            centerTransform = transform;
        }

        if (characterTrigger)
        {
            var players = characterTrigger.GetOverlappingPlayers();
            foreach (var player in players)
            {
                player.GetRagdollController()?.Knockout();

                var playerBody = player.GetPlayerBody();
                foreach (var ragdollPart in playerBody.GetRagdollParts())
                {
                    var rb = ragdollPart.GetRigidbody();
                    if (rb)
                    {
                        Vector3 impactDir = (rb.position - centerTransform.position).normalized;
                        // Gives every part some lift. A flat direction (1, 0, 0) becomes (1, 0.5,
                        // 0) and is not renormalised, so its speed change is about 1.12 ×
                        // pushForce.
                        impactDir.y = Mathf.Max(impactDir.y, 0.5f);

                        // VelocityChange ignores mass, so light and heavy parts get the same speed
                        // change.
                        rb.AddForce(impactDir * pushForce, ForceMode.VelocityChange);
                    }
                }
            }
        }
    }

    private void OnServerPlayerEnter(PlayerCharacter playerCharacter)
    {
        // A second player entering during the loop does not start another coroutine.
        if (attackTillNoPlayersCoroutine == null)
        {
            attackTillNoPlayersCoroutine = StartCoroutine(AttackTillNoPlayers());
        }
    }

    private IEnumerator AttackTillNoPlayers()
    {
        // Built once and reused for every pass of the loop.
        var waitTillAnimationComplete = new WaitUntil(() => { return !animation.isPlaying; });
        do
        {
            networkObject.SendRPCUnreliable(RPC_CLIENT_ATTACK, RPCRecievers.AllClients);

            // Waits a frame so the clip started by the RPC is playing before isPlaying is checked;
            // otherwise the WaitUntil could pass at once.
            yield return null;

            yield return waitTillAnimationComplete;
        }
        while (characterTrigger.ContainsPlayers());

        // Clearing the handle lets the next player entry start a new attack loop.
        attackTillNoPlayersCoroutine = null;
    }

    private void ClientAttack(HawkNetReader reader, in HawkRPCInfo info)
    {
        if (animation && clip)
        {
            animation.Play(clip.name);
        }
    }
}
