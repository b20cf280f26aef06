/*
 * Plays a one-shot FMOD sound on every peer once a bundle button system is complete, where the
 * system is found at runtime by GUID instead of by direct reference. Awake parses the GUID string.
 * OnEnable registers with GUIDComponentManager for when a component with that GUID is assigned,
 * and also binds one that is already present. Once bound, the server forwards completion as an RPC
 * to all, whether the system was already complete or raises onSystemComplete later, and
 * ClientComplete plays the sound. OnDisable unregisters both callbacks and clears the binding so a
 * later enable can bind again.
 */
using FMODUnity;
using HawkNetworking;
using UnityEngine;

public class SpaceTurtleEasterEggAllButton : HawkNetworkSubBehaviour
{
    byte RPC_CLIENT_COMPLETE;

    [SerializeField]
    string bundleButtonSystemGUIDStr;

    [SerializeField, EventRef]
    string oneshotOnceComplete;

    System.Guid bundleButtonSystemGUID;

    BundleButtonSystem buttonSystem;
    System.Action<BundleButtonSystem> onSystemComplete;
    System.Action<GUIDComponent> onBundleButtonSystemAssigned;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_COMPLETE = networkObject.RegisterRPC(ClientComplete, RPCValidateMask.Server);
    }

    void Awake()
    {
        // Stored once, so the same delegate instances that OnEnable and
        // OnBundleButtonSystemAssigned register are the ones OnDisable removes.
        onSystemComplete = OnSystemComplete;
        onBundleButtonSystemAssigned = OnBundleButtonSystemAssigned;
        System.Guid.TryParse(bundleButtonSystemGUIDStr, out bundleButtonSystemGUID);
    }

    private void OnEnable()
    {
        if (UnitySingleton<GUIDComponentManager>.Instance)
        {
            UnitySingleton<GUIDComponentManager>.GetRawInstance().AddAssignedCallback(bundleButtonSystemGUID, onBundleButtonSystemAssigned);
            GUIDComponent guidComponent = UnitySingleton<GUIDComponentManager>.GetRawInstance().GetFirstGUIDComponent(bundleButtonSystemGUID);
            if (guidComponent)
            {
                OnBundleButtonSystemAssigned(guidComponent);
            }
        }
    }

    private void OnDisable()
    {
        if (UnitySingleton<GUIDComponentManager>.InstanceExists)
        {
            UnitySingleton<GUIDComponentManager>.GetRawInstance().RemoveAssignedCallback(bundleButtonSystemGUID, onBundleButtonSystemAssigned);
        }

        if (buttonSystem)
        {
            buttonSystem.onSystemComplete -= onSystemComplete;
            buttonSystem = null;
        }
    }

    void OnSystemComplete(BundleButtonSystem buttonSystem)
    {
        if (networkObject != null && networkObject.IsServer())
        {
            networkObject.SendRPC(RPC_CLIENT_COMPLETE, RPCRecievers.All);
        }
    }

    void OnBundleButtonSystemAssigned(GUIDComponent component)
    {
        // Only the first assigned component is bound; later assignments for the same GUID are
        // ignored until OnDisable clears buttonSystem.
        if (buttonSystem)
        {
            return;
        }

        // The GUID component may carry no BundleButtonSystem, in which case buttonSystem stays
        // null and a later assignment can still bind.
        buttonSystem = component.GetComponent<BundleButtonSystem>();
        if (buttonSystem)
        {
            // Completion is checked before subscribing, so a system that is already complete sends
            // the RPC straight away.
            if (buttonSystem.IsSystemComplete())
            {
                OnSystemComplete(buttonSystem);
            }
            buttonSystem.onSystemComplete += onSystemComplete;
        }
    }

    void ClientComplete(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(oneshotOnceComplete))
        {
            // The sound plays at the world origin, not at this object's position.
            RuntimeManager.PlayOneShot(oneshotOnceComplete, Vector3.zero);
        }
    }
}
