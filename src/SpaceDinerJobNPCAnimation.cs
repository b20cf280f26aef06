/*
 * Drives an NPC's Animator from animation data chosen on the server, and reacts to events raised
 * by the animation clips. The server picks a random ran-out-of-time variant and broadcasts the
 * data to all clients and to itself, and ClientSetAnimation writes its fields into Animator
 * parameters on every receiver. The clip events find the parent NPC and its spawned food. They
 * then attach, detach or shrink that food at the key transform whose key matches the event string,
 * or report that the NPC finished eating.
 */
using HawkNetworking;
using UnityEngine;
using UnityEngine.Events;

class SpaceDinerJobNPCAnimation : HawkNetworkSubBehaviour
{
    [SerializeField]
    private byte maxRanOutOfTimeAnimations = 2;

    /// <summary>
    /// ID returned by RegisterRPC; ServerSetAnimation uses it to reach ClientSetAnimation on each
    /// peer.
    /// </summary>
    private byte RPC_CLIENT_SET_ANIMATION;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private SpaceDinerJobNPCKeyTransform[] keyTransforms;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_SET_ANIMATION = networkObject.RegisterRPC(ClientSetAnimation, HawkNetworkObject.ServerFull);
    }

    internal void ServerSetAnimation(SpaceDinerJobNPCAnimationData animationData)
    {
        // Only the server rolls the random index, so every peer plays the same variant instead of
        // rolling its own.
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // Assign Random Values
        animationData.ranOutOfTimeIndex = (byte)Random.Range(0, maxRanOutOfTimeAnimations);

        // Including Server as a receiver makes the host run ClientSetAnimation too, so its
        // Animator is driven by the same path as the clients'.
        networkObject.SendRPC(RPC_CLIENT_SET_ANIMATION, true, RPCRecievers.AllClients | RPCRecievers.Server, animationData.SerializeNonAlloc());
    }

    /// <summary>
    /// The event's key string selects the key transform to attach the food to. The first matching
    /// key wins, and nothing happens if the NPC, its food, order data or a match is missing.
    /// </summary>
    private void AnimationEvent_GrabFood(string key)
    {
        var npc = GetComponentInParent<SpaceDinerJobNPC>();
        if (npc)
        {
            var orderData = npc.GetOrderData();
            var food = npc.GetSpawnedFood();
            if (food && orderData)
            {
                var foodScript = food.GetComponent<SpaceDinerJobFood>();
                if (foodScript)
                {
                    for (int i = 0; i < keyTransforms.Length; i++)
                    {
                        if (keyTransforms[i].key == key)
                        {
                            foodScript.AttachFood(keyTransforms[i], orderData);
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Mirrors AnimationEvent_GrabFood, with the same key lookup and the same early outs, but
    /// detaches the food.
    /// </summary>
    private void AnimationEvent_UngrabFood(string key)
    {
        var npc = GetComponentInParent<SpaceDinerJobNPC>();
        if (npc)
        {
            var orderData = npc.GetOrderData();
            var food = npc.GetSpawnedFood();
            if (food && orderData)
            {
                var foodScript = food.GetComponent<SpaceDinerJobFood>();
                if (foodScript)
                {
                    for (int i = 0; i < keyTransforms.Length; i++)
                    {
                        if (keyTransforms[i].key == key)
                        {
                            foodScript.DeattachFood(keyTransforms[i], orderData);
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Needs no key or order data, only the NPC's spawned food.
    /// </summary>
    private void AnimationEvent_ShrinkFood()
    {
        var npc = GetComponentInParent<SpaceDinerJobNPC>();
        if (npc)
        {
            var food = npc.GetSpawnedFood();
            if (food)
            {
                var foodScript = food.GetComponent<SpaceDinerJobFood>();
                if (foodScript)
                {
                    foodScript.ShrinkFood();
                }
            }
        }
    }
    /// <summary>
    /// Forwards to the NPC; SpaceDinerJobTable listens to the NPC's onFinishedEating to decide when
    /// to clear the table.
    /// </summary>
    private void AnimationEvent_FinishedEating()
    {
        var npc = GetComponentInParent<SpaceDinerJobNPC>();
        if (npc)
        {
            npc.OnFinishedEating();
        }
    }

    private void ClientSetAnimation(HawkNetReader reader, HawkRPCInfo info)
    {
        // Reads the payload produced by SerializeNonAlloc in ServerSetAnimation.
        var animationData = reader.ReadBytesAndSize().Deserialize<SpaceDinerJobNPCAnimationData>();
        if (animator)
        {
            animator.SetInteger("RanOutOfTimeIndex", animationData.ranOutOfTimeIndex);
            animator.SetBool("bRanOutOfTime", animationData.bRanOutOfTime);

            // The int and the bool are written on every message, so data sent for eating also
            // resets bRanOutOfTime. The trigger fires only when bEatFood is set.
            if (animationData.bEatFood)
            {
                animator.SetTrigger("tEatFood");
            }
        }
    }
}
