/*
 * A robot on the production line that the server can swap for a spawned dynamic copy and later
 * show again. ServerSpawnDynamic spawns the addressable prefab at spawnTransform, then tells every
 * peer to hide this robot. Each peer waits until the replacement's network object exists locally
 * before deactivating, so the robot does not vanish before its copy appears. ServerShow
 * reactivates the robot and cancels any hide still pending.
 */
using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class SpaceRobotFactory_RobotPartProductionLineRobot : HawkNetworkSubBehaviour
{
	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		this.RPC_CLIENT_SET_ACTIVE = networkObject.RegisterRPC(new HawkNetworkObject.RPCCallback(this.ClientSetActive), RPCValidateMask.Server);
		this.RPC_CLIENT_SET_DEACTIVE_ONCE_REPLACEMENT_SPAWNED = networkObject.RegisterRPC(new HawkNetworkObject.RPCCallback(this.ClientSetDeactiveOnceReplacementSpawned), RPCValidateMask.Server);
	}

	public void ServerShow()
	{
		HawkNetworkObject hawkNetworkObject = this.networkObject;
		if (hawkNetworkObject == null || !hawkNetworkObject.IsServer())
		{
			return;
		}
		// The server's own active state decides whether the show RPC is needed.
		if (base.gameObject.activeInHierarchy)
		{
			return;
		}
		this.networkObject.SendRPC(this.RPC_CLIENT_SET_ACTIVE, RPCRecievers.All, Array.Empty<object>());
	}

	public void ServerSpawnDynamic()
	{
		HawkNetworkObject hawkNetworkObject = this.networkObject;
		if (hawkNetworkObject == null || !hawkNetworkObject.IsServer())
		{
			return;
		}
		// Nothing spawns without a valid prefab key and a spawn transform.
		if (this.dynamicPrefab != null && this.dynamicPrefab.RuntimeKeyIsValid() && this.spawnTransform)
		{
			NetworkPrefab.SpawnNetworkPrefab(this.dynamicPrefab, delegate(HawkNetworkBehaviour x)
			{
				if (x)
				{
					this.networkObject.SendRPC(this.RPC_CLIENT_SET_DEACTIVE_ONCE_REPLACEMENT_SPAWNED, RPCRecievers.All, new object[] { x.networkObject.GetNetworkID() });
				}
			}, new Vector3?(this.spawnTransform.position), new Quaternion?(this.spawnTransform.rotation), null, true, true, false, true);
		}
	}

	private void ClientSetActive(HawkNetReader reader, HawkRPCInfo info)
	{
		// A pending hide is cancelled, so a replacement that arrives late cannot deactivate a
		// robot that has just been shown.
		if (this.awaitingDynamicCoroutine != null)
		{
			base.StopCoroutine(this.awaitingDynamicCoroutine);
			this.awaitingDynamicCoroutine = null;
		}
		base.gameObject.SetActive(true);
	}

	private void ClientSetDeactiveOnceReplacementSpawned(HawkNetReader reader, HawkRPCInfo info)
	{
		if (this.awaitingDynamicCoroutine != null)
		{
			// Any earlier wait is stopped, so only the latest replacement controls hiding.
			base.StopCoroutine(this.awaitingDynamicCoroutine);
		}
		uint replacementId = reader.ReadUInt32();
		this.awaitingDynamicCoroutine = base.StartCoroutine(NetworkCoroutine.WaitUntillNetworkObjectAvaliable(replacementId, delegate(HawkNetworkBehaviour x)
		{
			base.gameObject.SetActive(false);
		}));
	}

	private byte RPC_CLIENT_SET_ACTIVE;

	private byte RPC_CLIENT_SET_DEACTIVE_ONCE_REPLACEMENT_SPAWNED;

	[SerializeField]
	private AssetReference dynamicPrefab;

	[SerializeField]
	private Transform spawnTransform;

	private Coroutine awaitingDynamicCoroutine;
}
