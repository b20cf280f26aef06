/*
 * Puts a drink robot's food out for pickup. The server spawns the food's prefab through
 * limitSpawner at objectHolder, pins it there with a FixedJoint, makes it ignore
 * foodIgnoreColliders and waits for its first grab. On that grab the joint is removed, the
 * collisions are restored, every peer gets the grabbed trigger and the hand's grab is applied
 * again. grabStat, fixedJoint and deliverColliders hold only the latest delivery, so each new
 * delivery replaces them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using HawkNetworking;

public class SpaceDinerJobDrinkRobotDeliver : HawkNetworkSubBehaviour
{
    [SerializeField] SpaceDinerJobDrinkRobotEndNode endNode = null;
    [SerializeField] Animator animator = null;

    [SerializeField] Transform objectHolder = null;
    [SerializeField] DynamicObjectLimitSpawner limitSpawner = null;
    [SerializeField] Collider[] foodIgnoreColliders;

    GrabStat grabStat;
    FixedJoint fixedJoint;

    List<Collider> deliverColliders;

    /// <summary>
    /// Raised on the server with each delivered item; the drink robot uses it to track items for
    /// clearing.
    /// </summary>
    public System.Action<DynamicObject> onServerItemSpawned;

    byte RPC_CLIENT_TRIGGER_DELIVER;
    byte RPC_CLIENT_TRIGGER_GRABBED_DELIVER;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_TRIGGER_DELIVER = networkObject.RegisterRPC(ClientTriggerDeliver, RPCValidateMask.Server);
        RPC_CLIENT_TRIGGER_GRABBED_DELIVER = networkObject.RegisterRPC(ClientTriggerGrabbed, RPCValidateMask.Server);
    }

    public void ServerDeliverFood(SpaceDinerJobDrinkRobotFood food)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (food && limitSpawner)
        {
            AssetReference foodPrefab = food.GetFoodPrefab();

            System.Action<DynamicObject> onSpawned = delegate (DynamicObject x)
            {
                if (x)
                {
                    if (onServerItemSpawned != null)
                    {
                        onServerItemSpawned(x);
                    }

                    Rigidbody rigidbody = x.transform.GetComponent<Rigidbody>();
                    if (rigidbody)
                    {
                        // The holder's FixedJoint is reused across deliveries; a kinematic holder
                        // is not moved by the joint, so the item stays held at a fixed point.
                        fixedJoint = objectHolder.gameObject.GetOrAddComponent<FixedJoint>();
                        if (fixedJoint)
                        {
                            fixedJoint.connectedBody = rigidbody;
                        }

                        Rigidbody objectRigidbody = objectHolder.gameObject.GetComponent<Rigidbody>();
                        if (objectRigidbody)
                        {
                            objectRigidbody.isKinematic = true;
                        }
                    }

                    if (deliverColliders == null)
                    {
                        deliverColliders = new List<Collider>();
                    }
                    // Cleared and refilled on each delivery, so OnGrabbedDeliveredItem restores
                    // collisions only for the latest item's colliders.
                    deliverColliders.Clear();
                    deliverColliders.AddRange(x.GetComponentsInChildren<Collider>());

                    if (foodIgnoreColliders != null)
                    {
                        foreach (var deliverCollider in deliverColliders)
                        {
                            foreach (var foodCollider in foodIgnoreColliders)
                            {
                                // Every pair of item collider and ignore collider is disabled; 3
                                // item colliders and 2 ignore colliders give 6 pairs, re-enabled
                                // pair by pair on grab.
                                Physics.IgnoreCollision(foodCollider, deliverCollider, true);
                            }
                        }
                    }

                    grabStat = x.gameObject.GetOrAddComponent<GrabStat>();
                    if (grabStat)
                    {
                        // The handler unsubscribes itself, so the release runs once per delivered
                        // item.
                        grabStat.onFirstGrab += OnGrabbedDeliveredItem;
                    }

                    x.gameObject.AddComponent<TurnOffKinematicWhenGrabbed>();

                    networkObject.SendRPC(RPC_CLIENT_TRIGGER_DELIVER, RPCRecievers.All);
                }
            };

            limitSpawner.ServerSpawn(foodPrefab, onSpawned, objectHolder.transform.position, objectHolder.transform.rotation, null, true, false, false, true);
        }
    }

    /// <summary>
    /// Called from the deliver animation; asks endNode to destroy its current food.
    /// </summary>
    private void AnimationEvent_AllowNext()
    {
        if (endNode)
        {
            endNode.DestoryCurrentFood();
        }
    }

    private void OnGrabbedDeliveredItem(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        if (grabStat)
        {
            // Unsubscribing keeps later grabs from running the release again.
            grabStat.onFirstGrab -= OnGrabbedDeliveredItem;
        }

        if (fixedJoint)
        {
            // Removing the joint frees the item to move with the hand.
            Destroy(fixedJoint);
        }

        if (foodIgnoreColliders != null)
        {
            foreach (var deliverCollider in deliverColliders)
            {
                foreach (var foodCollider in foodIgnoreColliders)
                {
                    Physics.IgnoreCollision(foodCollider, deliverCollider, false);
                }
            }
        }

        // Only ServerDeliverFood subscribes this handler, so clients get tItemGrabbed through this
        // RPC rather than from the handler itself.
        if (networkObject != null && networkObject.IsServer())
        {
            networkObject.SendRPC(RPC_CLIENT_TRIGGER_GRABBED_DELIVER, RPCRecievers.All);
        }

        // Re-applies the grab on whatever the hand is holding, now that the joint no longer holds
        // the item.
        handJoint.ForceGrab(handJoint.GetGrabbingObject());
    }

    private void ClientTriggerGrabbed(HawkNetReader reader, HawkRPCInfo info)
    {
        if (animator)
        {
            animator.SetTrigger("tItemGrabbed");
        }
    }

    private void ClientTriggerDeliver(HawkNetReader reader, HawkRPCInfo info)
    {
        if (animator)
        {
            animator.SetTrigger("tDeliver");
        }
    }
}
