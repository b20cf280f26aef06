// Stand-in for UnityEngine.AddressableAssets.Addressables (Addressables package): a key resolves to
// the asset the host registered with the stand-in-only Register; instantiations complete
// one frame later (after Update), an unknown key fails with an error logged. Instances made here
// are tracked, so ReleaseInstance destroys them. Registrations stay across EngineLoop.Reset;
// pending operations and tracked instances do not.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// Only instantiation and release are here; the package's LoadAssetAsync, Release of loaded
    /// assets and catalog loading are missing.
    /// </summary>
    public static class Addressables
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        static readonly Dictionary<GameObject, AddressableOperation> instances = new Dictionary<GameObject, AddressableOperation>(ReferenceEqualityComparer.Instance);

        static Addressables()
        {
            EngineLoop.ResetHooks += instances.Clear;
        }

        // Stand-in only: registers an asset under a key (an AssetReference's AssetGUID). A GameObject,
        // or a component's GameObject, becomes a prefab asset (isPrefabAsset), so only its clones live.
        public static void Register(string key, Object asset)
        {
            if (asset is Component c)
                c.gameObject.isPrefabAsset = true;
            else if (asset is GameObject go)
                go.isPrefabAsset = true;
            assets[key] = asset;
        }

        // Stand-in only: the asset registered under a key (a string or an AssetReference), for the other stand-ins.
        public static bool TryGetAsset(object key, out Object asset)
        {
            asset = null;
            var k = KeyOf(key);
            return k != null && assets.TryGetValue(k, out asset) && asset;
        }

        static string KeyOf(object key) => key is AssetReference r ? r.RuntimeKey?.ToString() : key?.ToString();

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true) =>
            Instantiate(key, trackHandle, prefab => parent != null ? Object.Instantiate(prefab, parent, instantiateInWorldSpace) : Object.Instantiate(prefab));

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null, bool trackHandle = true) =>
            Instantiate(key, trackHandle, prefab => Object.Instantiate(prefab, position, rotation, parent));

        static AsyncOperationHandle<GameObject> Instantiate(object key, bool track, Func<GameObject, GameObject> instantiate)
        {
            var k = KeyOf(key);
            var op = new AddressableOperation();
            op.Schedule(() =>
            {
                if (!Resolve(op, k, out var asset))
                    return;
                var prefab = asset as GameObject ?? (asset as Component)?.gameObject;
                if (prefab == null)
                {
                    Fail(op, $"Addressables: the asset under key {k} is not a GameObject.");
                    return;
                }

                GameObject instance;
                try
                {
                    instance = instantiate(prefab);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    op.Finish(null, AsyncOperationStatus.Failed);
                    return;
                }

                if (track)
                {
                    foreach (var dead in new List<GameObject>(instances.Keys))
                        if (!dead)
                            instances.Remove(dead);
                    instances[instance] = op;
                }

                op.Finish(instance, AsyncOperationStatus.Succeeded);
            });
            return new AsyncOperationHandle<GameObject>(op);
        }

        static bool Resolve(AddressableOperation op, string key, out Object asset)
        {
            if (key != null && assets.TryGetValue(key, out asset) && asset)
                return true;
            asset = null;
            Fail(op, "InvalidKeyException: No Location found for Key=" + key);
            return false;
        }

        static void Fail(AddressableOperation op, string message)
        {
            Debug.LogError(message);
            op.Finish(null, AsyncOperationStatus.Failed);
        }

        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null)
            {
                Debug.LogWarning("Addressables.ReleaseInstance() - trying to release null object.");
                return false;
            }

            if (!instances.TryGetValue(instance, out var op))
                return false;
            Release(op);
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle handle)
        {
            if (!handle.IsValid())
                return false;
            Release(handle.op);
            return true;
        }

        public static bool ReleaseInstance(AsyncOperationHandle<GameObject> handle) => ReleaseInstance((AsyncOperationHandle)handle);

        static void Release(AddressableOperation op)
        {
            op.Released = true;
            op.Cancel();
            if (op.Result is GameObject go && instances.TryGetValue(go, out var owner) && owner == op)
            {
                instances.Remove(go);
                Object.Destroy(go);
            }
        }
    }
}
