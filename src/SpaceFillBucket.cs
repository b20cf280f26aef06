/*
 * Turns a matching networked object that enters the trigger into its filled version. When a solid
 * collider's parent DynamicObject has the same asset id as an entry's bucket prefab, the server
 * spawns that entry's filled prefab at the object's position and rotation. It then moves each hand
 * holding the old object onto the new one and destroys the old object. The trigger listener is
 * only attached in NetworkStart.
 */
using HawkNetworking;
using System.Collections.Generic;
using UnityEngine;

public class SpaceFillBucket : HawkNetworkBehaviour
{
    [SerializeField] private SpaceFillBucketData[] bucketDatas;
    [SerializeField] private ColliderTriggerEvent triggerEvent;

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        triggerEvent.onTriggerEnter.AddListener(OnColliderTriggerEnter);
    }

    private void OnColliderTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider)
    {
        // Trigger colliders are ignored, so only solid bodies can start a replacement.
        if (collider.isTrigger) return;

        DynamicObject dynamicObject = collider.GetComponentInParent<DynamicObject>();
        // A network object is required because Replace destroys the old object through it.
        if (dynamicObject && dynamicObject.gameObject.activeInHierarchy && dynamicObject.networkObject != null)
        {
            for (int i = 0; i < bucketDatas.Length; i++)
            {
                // Entries are checked in array order and only the first match is used, because the
                // loop returns right after it.
                if (bucketDatas[i].bucketPrefab && bucketDatas[i].bucketPrefab.GetAssetIdRaw() == dynamicObject.GetAssetIdRaw())
                {
                    Replace(i, dynamicObject);

                    return;
                }
            }
        }
    }

    private void Replace(int bucketDataIndex, DynamicObject dynamicObject)
    {
        if (bucketDatas == null || bucketDatas.Length == 0) return;
        if (bucketDataIndex >= bucketDatas.Length) return;
        // Clients also receive the trigger, but only the server spawns and destroys, so clients
        // return here.
        if (networkObject == null || !networkObject.IsServer()) return;

        if (bucketDatas[bucketDataIndex].bucketFilledPrefab)
        {
            HawkNetworkBehaviour hawkNetworkBehaviour = NetworkPrefab.SpawnNetworkPrefab(bucketDatas[bucketDataIndex].bucketFilledPrefab.gameObject, dynamicObject.transform.position, dynamicObject.transform.rotation);
            if (hawkNetworkBehaviour)
            {
                List<RagdollHandJoint> grabbers = dynamicObject.GetGrabbers();
                for (int i = grabbers.Count - 1; i >= 0; i--)
                {
                    RagdollHandJoint ragdollHandJoint = grabbers[i];
                    if (ragdollHandJoint)
                    {
                        // Each hand's grab point is read from the old object so the hand keeps the
                        // same offset on the new one.
                        Vector3 localPosition = ragdollHandJoint.GetCurrentLocalPositionToGrab();

                        ragdollHandJoint.ForceGrab(hawkNetworkBehaviour.gameObject, localPosition);
                    }
                }
            }

            if (dynamicObject)
            {
                dynamicObject.networkObject.Destroy();
            }
        }
    }
}
