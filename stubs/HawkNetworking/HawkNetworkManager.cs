// Stand-in for HawkNetworking.HawkNetworkManager and HawkConnection (the game's networking library):
// one machine that is server, host and client at once, with one connection, its own. The manager
// hands out network ids, finds objects by id, spawns network prefabs, and runs the network start of
// the objects that have joined (see HawkNetworkBehaviour). DefaultInstance is made on first use and
// dropped on EngineLoop.ResetHooks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace HawkNetworking
{
    public sealed class HawkConnection
    {
        internal HawkConnection(bool isHost)
        {
            IsHost = isHost;
        }

        public bool IsHost { get; }

        public override string ToString() => IsHost ? "host" : "client";
    }

    public sealed class HawkNetworkManager
    {
        static HawkNetworkManager defaultInstance;

        readonly Dictionary<uint, HawkNetworkObject> objects = new Dictionary<uint, HawkNetworkObject>();
        readonly List<HawkNetworkObject> pending = new List<HawkNetworkObject>();
        readonly Dictionary<Guid, string> assetKeys = new Dictionary<Guid, string>();
        uint lastNetworkId;
        ulong timestep;

        static HawkNetworkManager()
        {
            EngineLoop.ResetHooks += () => defaultInstance = null;
        }

        public static HawkNetworkManager DefaultInstance => defaultInstance ??= new HawkNetworkManager();

        internal HawkConnection LocalConnection { get; } = new HawkConnection(true);

        public bool IsServer() => true;

        // Grows with every call, so a message stamped later is always newer.
        public ulong GetTimestep() => ++timestep;

        public HawkNetworkBehaviour FindNetworkBehaviour(uint networkId) =>
            objects.TryGetValue(networkId, out var networkObject) && networkObject ? networkObject.GetNetworkBehaviour() : null;

        public T FindNetworkBehaviour<T>(uint networkId) where T : HawkNetworkBehaviour =>
            objects.TryGetValue(networkId, out var networkObject) && networkObject ? networkObject.GetComponent<T>() : null;

        // The AssetReference of a network prefab registered with Addressables, or null.
        public object GetNetworkPrefab(Guid assetId)
        {
            string key = AssetKey(assetId);
            return Addressables.TryGetAsset(key, out _) ? new AssetReference(key) : null;
        }

        public HawkNetworkBehaviour InstantiateNetworkPrefab(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            var instance = UnityEngine.Object.Instantiate(prefab, position, rotation);
            NetworkSpawn(instance);
            return instance.GetComponent<HawkNetworkBehaviour>();
        }

        // Loaded through Addressables a frame later, like the real one; the instance joins no network.
        // The callback gets null when the key is unknown.
        public void InstantiateNonNetworkedPrefab(Guid assetId, Action<HawkNetworkBehaviour> callback, Vector3 position, Quaternion rotation)
        {
            string key = AssetKey(assetId);
            InstantiateNonNetworked(Addressables.InstantiateAsync(key, position, rotation), key, callback);
        }

        public void InstantiateNonNetworkedPrefab(AssetReference prefab, Action<HawkNetworkBehaviour> callback, Vector3 position, Quaternion rotation) =>
            InstantiateNonNetworked(Addressables.InstantiateAsync(prefab.RuntimeKey, position, rotation), prefab.AssetGUID, callback);

        void InstantiateNonNetworked(AsyncOperationHandle<GameObject> handle, string key, Action<HawkNetworkBehaviour> callback)
        {
            handle.Completed += done =>
            {
                var instance = done.Result;
                HawkNetworkBehaviour behaviour = null;
                if (instance)
                {
                    foreach (var networkObject in instance.GetComponentsInChildren<HawkNetworkObject>(true))
                    {
                        networkObject.nonNetworked = true;
                        pending.Remove(networkObject);
                    }

                    behaviour = instance.GetComponent<HawkNetworkBehaviour>();
                    if (behaviour)
                        behaviour.SetAssetId(key);
                }

                callback?.Invoke(behaviour);
            };
        }

        // Stand-in only, for spawners that instantiate themselves (NetworkPrefab through Addressables):
        // the network objects of the instance start at once. assetId stamps the root's behaviours.
        public void NetworkSpawn(GameObject instance, string assetId = null)
        {
            var joining = new List<HawkNetworkObject>();
            foreach (var behaviour in instance.GetComponentsInChildren<HawkNetworkBehaviour>(true))
            {
                if (assetId != null && behaviour.gameObject == instance)
                    behaviour.SetAssetId(assetId);
                joining.Add(HawkNetworkObject.Attach(behaviour));
            }

            foreach (var sub in instance.GetComponentsInChildren<HawkNetworkSubBehaviour>(true))
                joining.Add(HawkNetworkObject.Attach(sub));
            var batch = joining.Distinct().ToList();
            pending.RemoveAll(batch.Contains);
            StartNetwork(batch);
        }

        internal void AddPending(HawkNetworkObject networkObject)
        {
            if (!pending.Contains(networkObject))
                pending.Add(networkObject);
        }

        // The network start of every object that joined since the last one and is active; one that is
        // not (a prefab asset, or deactivated since it woke) waits until it is.
        internal void FlushPending()
        {
            pending.RemoveAll(networkObject => !networkObject);
            var batch = pending.Where(networkObject => networkObject.gameObject.activeInHierarchy).ToList();
            while (batch.Count > 0)
            {
                pending.RemoveAll(batch.Contains);
                StartNetwork(batch);
                batch = pending.Where(networkObject => networkObject && networkObject.gameObject.activeInHierarchy).ToList();
            }
        }

        // Ids first, then each member's RegisterRPCs, then NetworkStart, then NetworkPost, so every RPC
        // of the batch is registered before any NetworkStart sends one.
        void StartNetwork(List<HawkNetworkObject> batch)
        {
            var joining = new List<(HawkNetworkObject networkObject, INetworkMember member)>();
            foreach (var networkObject in batch)
            {
                if (!networkObject || networkObject.nonNetworked)
                    continue;
                if (networkObject.networkId == 0)
                {
                    networkObject.AssignNetworkId(this, ++lastNetworkId);
                    objects[lastNetworkId] = networkObject;
                }

                foreach (var member in networkObject.Joining())
                    joining.Add((networkObject, member));
            }

            foreach (var (networkObject, member) in joining)
                member.Join(networkObject);
            Run(joining, (networkObject, member) => member.RegisterRPCs(networkObject));
            Run(joining, (networkObject, member) => member.NetworkStart(networkObject));
            Run(joining, (networkObject, member) => member.NetworkPost(networkObject));
        }

        static void Run(List<(HawkNetworkObject networkObject, INetworkMember member)> joining, Action<HawkNetworkObject, INetworkMember> step)
        {
            foreach (var (networkObject, member) in joining)
            {
                if (!(UnityEngine.Object)member)
                    continue;
                try
                {
                    step(networkObject, member);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal void Unregister(HawkNetworkObject networkObject)
        {
            objects.Remove(networkObject.networkId);
            pending.Remove(networkObject);
        }

        // An asset key as a Guid: itself when it is one, else a Guid made from it, remembered so that
        // GetNetworkPrefab finds the key again.
        internal Guid AssetGuid(string key)
        {
            if (string.IsNullOrEmpty(key))
                return Guid.Empty;
            if (!Guid.TryParse(key, out var guid))
                guid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key)));
            assetKeys[guid] = key;
            return guid;
        }

        string AssetKey(Guid assetId)
        {
            if (assetKeys.TryGetValue(assetId, out var key))
                return key;
            string dashed = assetId.ToString("D");
            return Addressables.TryGetAsset(dashed, out _) ? dashed : assetId.ToString("N");
        }
    }
}
