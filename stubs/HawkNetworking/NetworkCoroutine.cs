// Stand-in for HawkNetworking.NetworkCoroutine (the game's networking library): a host object for
// coroutines of things that are not MonoBehaviours, and the wait for a network object by id.
using System;
using System.Collections;
using UnityEngine;

namespace HawkNetworking
{
    public class NetworkCoroutine : MonoBehaviour
    {
        static NetworkCoroutine instance;

        public static NetworkCoroutine Instance
        {
            get
            {
                if (!instance)
                    instance = new GameObject(nameof(NetworkCoroutine)).AddComponent<NetworkCoroutine>();
                return instance;
            }
        }

        public static bool InstanceExists => instance;

        public static NetworkCoroutine GetRawInstance() => instance;

        // The one in the scene is the instance.
        void Awake()
        {
            if (!instance)
                instance = this;
        }

        /// <summary>The same for the object's main behaviour.</summary>
        public static IEnumerator WaitUntillNetworkObjectAvaliable(uint networkId, Action<HawkNetworkBehaviour> callback)
        {
            HawkNetworkBehaviour found;
            while (!(found = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour(networkId)))
                yield return null;
            callback?.Invoke(found);
        }

        /// <summary>Waits, a frame at a time, until a behaviour of type T has the network id, then hands it on.</summary>
        public static IEnumerator WaitUntillNetworkObjectAvaliable<T>(uint networkId, Action<T> callback) where T : HawkNetworkBehaviour
        {
            T found;
            while (!(found = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<T>(networkId)))
                yield return null;
            callback?.Invoke(found);
        }
    }
}
