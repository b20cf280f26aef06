/*
 * On impact, finds the non-trigger colliders within splashRadius of the projectile and, for each,
 * pushes its rigidbody, can knock out its ragdoll, and has the hit player's owning client show a
 * splat UI element. The static hash sets are cleared at each impact so a rigidbody is pushed, and
 * a player handled, only once even when several of its colliders overlap the sphere. A player
 * inside an enter/exit action is evacuated and knocked out. On the client, the UI is created only
 * for a local controller and a valid asset key.
 */
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

class AsteroidMonsterSpaceProjectile : SpaceProjectile
{
    [SerializeField]
    private float splashRadius = 1f;
    [SerializeField]
    private float attackForceMul;
    [SerializeField]
    private bool bKnockoutPlayerOnImpact;
    [SerializeField]
    private AssetReference splatUIPrefab;

    /// <summary>
    /// Shared by all instances and sized 20, so an impact touching more than 20 colliders only
    /// attacks the first 20 returned.
    /// </summary>
    private static Collider[] ColliderCache = new Collider[20];
    private static HashSet<PlayerController> ControllersCache = new HashSet<PlayerController>();
    private static HashSet<Rigidbody> RigidbodyCache = new HashSet<Rigidbody>();

    private byte RPC_CLIENT_SPLAT_PLAYER;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_SPLAT_PLAYER = networkObject.RegisterRPC(ClientSplatPlayer, RPCValidateMask.Server);
    }

    protected override void OnHitCollider(Collider collider, SpaceProjectileData syncData)
    {
        base.OnHitCollider(collider, syncData);

        ControllersCache.Clear();
        RigidbodyCache.Clear();

        int size = Physics.OverlapSphereNonAlloc(transform.position, splashRadius, ColliderCache, int.MaxValue, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < size; i++)
        {
            AttackCollider(ColliderCache[i], syncData);
        }
    }

    private void AttackCollider(Collider collider, SpaceProjectileData syncData)
    {
        // HashSet.Add returns false for a rigidbody already pushed in this impact, so a body with
        // three colliders in range gets one impulse of velocity times attackForceMul.
        if (collider.attachedRigidbody && RigidbodyCache.Add(collider.attachedRigidbody))
        {
            collider.attachedRigidbody.AddForce(syncData.velocity * attackForceMul, ForceMode.Impulse);
        }
        
        if (bKnockoutPlayerOnImpact)
        {
            var ragdollController = collider.GetComponentInParent<RagdollController>();
            if (ragdollController)
            {
                ragdollController.Knockout();
            }
        }

        var character = collider.GetComponentInParent<PlayerCharacter>();
        if (character)
        {
            var controller = character.GetPlayerController();
            if (controller && ControllersCache.Add(controller))
            {
                // The RPC goes only to the controller's owner, carrying its network ID for lookup.
                networkObject.SendRPC(RPC_CLIENT_SPLAT_PLAYER, controller.networkObject.GetOwner(), controller.networkObject.GetNetworkID());

                var interactor = controller.GetPlayerControllerInteractor();
                if (interactor && interactor.HasEnteredAction())
                {
                    var enterExitInteract = interactor.GetEnteredAction() as ActionEnterExitInteract;
                    if (enterExitInteract)
                    {
                        enterExitInteract.EvacuatePlayer(controller, false);
                        character.GetRagdollController()?.Knockout();
                    }
                }
            }
        }
    }

    private void ClientSplatPlayer(HawkNetReader reader, HawkRPCInfo info)
    {
        // Resolves the sent ID; controllers that are not local here are skipped.
        var controller = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
        if (controller && controller.IsLocal())
        {
            var playerUI = controller.GetPlayerControllerUI();
            if(playerUI && splatUIPrefab != null && splatUIPrefab.RuntimeKeyIsValid())
            {
                playerUI.CreateUIOnGameplayCanvas(splatUIPrefab, x =>
                {
                    if(x) x.Show();
                });
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, splashRadius);
    }
}
