/*
 * On the server, catches ore that enters a trigger, carries it up to a target point, then credits
 * and removes it. Each ore with a network object goes into a set so it is handled once, and a
 * deliver sound plays on all peers at its position. A coroutine then releases any grabs, makes the
 * ore ungrabbable and kinematic, and moves it every physics step. While any ore is within
 * gettingCloseRadius vertically, a ref count keeps the processor animation running on clients. At
 * the target the ore is processed, onOreProcessed is raised, clients hide it, and it is destroyed
 * two seconds later.
 */
using HawkNetworking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class AsteroidMiningOreProcessor : HawkNetworkBehaviour
{
    byte RPC_CLIENT_SET_PROCESSING;
    byte RPC_CLIENT_DESTORYED_OBJECT;
    byte RPC_CLIENT_PLAY_DELIVER_SOUND;

    /// <summary>
    /// Raised on the server once per ore that reaches the target, after that ore's own processed
    /// RPC is sent.
    /// </summary>
    public Action<AsteroidMiningOre> onOreProcessed = null;

    [SerializeField]
    float gettingCloseRadius = 5f;

    [SerializeField]
    float objectMovementSpeed = 1f;

    [SerializeField]
    ColliderTriggerEvent triggerEvent = null;

    [SerializeField]
    Transform topTarget = null;

    [SerializeField]
    Animator processorAnimator = null;

    [SerializeField]
    [EventRef]
    string deliverSoundOneshot = "event:/Objects_Space/AsteroidMiningJob/Objects_Space_AsteroidMiningJob_MiningBeam_DeliverOre";

    //This is ref counted to play the processor animation.
    int gettingCloseRef = 0;

    /// <summary>
    /// Created on the first accepted ore. Nothing is ever removed from it, so a given object is
    /// processed at most once by this processor.
    /// </summary>
    HashSet<DynamicObject> processingObjects;

    WaitForFixedUpdate fixedUpdate;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_PROCESSING = networkObject.RegisterRPC(ClientSetProcessing, RPCValidateMask.Server);
        RPC_CLIENT_DESTORYED_OBJECT = networkObject.RegisterRPC(ClientDestroyedObject, RPCValidateMask.Server);
        RPC_CLIENT_PLAY_DELIVER_SOUND = networkObject.RegisterRPC(ClientPlayDeliverSound, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        // Trigger entries are only handled after network start, because the listener is added
        // here.
        triggerEvent.onTriggerEnter.AddListener(OnTriggerEventEnter);
    }

    void OnTriggerEventEnter(ColliderTriggerEvent triggerEvent, Collider collider)
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        //Try to get a dynamic object.
        DynamicObject dynamicObject = collider.GetComponentInParent<DynamicObject>();
        if (dynamicObject)
        {
            //Are we an ore?
            if (!dynamicObject.GetComponent<AsteroidMiningOre>())
                return;

            if (dynamicObject.networkObject == null)
                return;

            //Create hash set only if we got a dynamic object.
            if (processingObjects == null)
            {
                processingObjects = new HashSet<DynamicObject>();
            }

            //Is this already being processed?
            if (!processingObjects.Add(dynamicObject))
                return;

            networkObject.SendRPC(RPC_CLIENT_PLAY_DELIVER_SOUND, RPCRecievers.All, collider.transform.position);

            StartCoroutine(Processing(dynamicObject));
        }
    }

    IEnumerator Processing (DynamicObject dynamicObject)
    {
        if (fixedUpdate == null) //Create one only if needed, just in case it gets called.
        {
            fixedUpdate = new WaitForFixedUpdate();
        }

        dynamicObject.ForceUngrabAll();
        dynamicObject.gameObject.AddComponent<NonGrabbable>();

        Rigidbody rb = dynamicObject.GetRigidbody();

        if (rb)
        {
            // Making the body kinematic stops physics from moving it, so the coroutine drives it
            // with MovePosition.
            rb.isKinematic = true;

            bool bAtTarget = false;
            bool bCloseToTarget = false;
            Vector3 target = topTarget.position;

            while (!bAtTarget)
            {
                yield return fixedUpdate;

                if (rb)
                {
                    Vector3 position = rb.position;
                    // X and z each close a fraction of the remaining gap per step, while y moves
                    // at a fixed rate. With speed 1 and fixedDeltaTime 0.02, y moves 0.02 units
                    // and x and z close 2% of their gap each step.
                    float delta = Time.fixedDeltaTime * objectMovementSpeed;

                    position.x = Mathf.Lerp(position.x, target.x, delta);
                    position.y = Mathf.MoveTowards(position.y, target.y, delta);
                    position.z = Mathf.Lerp(position.z, target.z, delta);

                    rb.MovePosition(position);

                    //Is this object close to the target.
                    float yDistance = Mathf.Abs(position.y - target.y);

                    // Each object raises the ref count only once, and the matching decrease
                    // happens after the loop.
                    if (!bCloseToTarget && yDistance < gettingCloseRadius)
                    {
                        bCloseToTarget = true;
                        ServerGettingCloseIncreaseRef();
                    }

                    //Is this object completely processed.
                    if (yDistance < 0.1f)
                    {
                        AsteroidMiningOre ore = dynamicObject.GetComponent<AsteroidMiningOre>();
                        if (ore)
                        {
                            ServerOnOreProcessed(ore);
                        }

                        // This hides the ore on all peers now, while its network object is
                        // destroyed two seconds later.
                        networkObject.SendRPC(RPC_CLIENT_DESTORYED_OBJECT, RPCRecievers.All, dynamicObject.networkObject.GetNetworkID());

                        //Disable the mining ore object. This is not in DynamicObject because it gets pickup up and dropped multiple times.
                        dynamicObject.networkObject.Destroy(2f);
                        bAtTarget = true;
                    }
                }
                else
                {
                    // If the rigidbody is gone, the move ends without processing the ore.
                    bAtTarget = true;
                }
            }

            // This also runs when the rigidbody vanished mid-move, which keeps the ref count
            // balanced.
            if (bCloseToTarget)
            {
                ServerGettingCloseDecreaseRef();
            }
        }
    }

    void ServerOnOreProcessed(AsteroidMiningOre ore)
    {
        if (ore)
        {
            ore.ServerProcessOre();
        }

        onOreProcessed?.Invoke(ore);
    }

    void ServerGettingCloseIncreaseRef ()
    {
        // Only the step from 0 to 1 tells clients to start animating. Two ores getting close send
        // one start message and leave the count at 2.
        if (gettingCloseRef == 0)
        {
            networkObject.SendRPC(RPC_CLIENT_SET_PROCESSING, true, RPCRecievers.AllClients, true);
        }

        gettingCloseRef++;
    }

    void ServerGettingCloseDecreaseRef ()
    {
        gettingCloseRef--;

        // The stop message goes out only when the last close ore finishes.
        if (gettingCloseRef == 0)
        {
            networkObject.SendRPC(RPC_CLIENT_SET_PROCESSING, true, RPCRecievers.AllClients, false);
        }
    }

    void ClientPlayDeliverSound (HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(deliverSoundOneshot))
        {
            Vector3 point = reader.ReadVector3();

            RuntimeManager.PlayOneShot(deliverSoundOneshot, point);
        }
    }

    void ClientSetProcessing (HawkNetReader reader, HawkRPCInfo info)
    {
        bool processing = reader.ReadBoolean();

        if (processorAnimator)
        {
            processorAnimator.SetBool("bProcessing", processing);
        }
    }

    void ClientDestroyedObject (HawkNetReader reader, HawkRPCInfo info)
    {
        uint netID = reader.ReadUInt32();

        // The id is the one the server sent when the ore reached the target.
        HawkNetworkBehaviour behaviour = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour(netID);

        if (behaviour)
        {
            behaviour.gameObject.SetActive(false);
        }
    }

    void OnDrawGizmosSelected()
    {
        if (topTarget)
        {
            Gizmos.color = Color.red;
            // The sphere shows gettingCloseRadius around the target, though the processing check
            // compares only vertical distance.
            Gizmos.DrawWireSphere(topTarget.position, gettingCloseRadius);
        }
    }
}
