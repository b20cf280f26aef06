// Stand-in for HawkNetworking.HawkNetworkBehaviour and HawkNetworkSubBehaviour (the game's networking
// library): the scripts of a networked GameObject. A HawkNetworkBehaviour is an object's main script,
// a sub behaviour hangs off the network object of its GameObject or the nearest one above.
// Lifecycle: on Awake each one joins its network object (adding it when missing); at the network
// start (the network object's Start, before the behaviours' own, or at once when the manager spawns
// the object) every member gets networkObject, then every member's RegisterRPCs runs, then every
// NetworkStart, then every NetworkPost.
using System;
using UnityEngine;

namespace HawkNetworking
{
    internal interface INetworkMember
    {
        bool Joined { get; }
        void Join(HawkNetworkObject networkObject);
        void RegisterRPCs(HawkNetworkObject networkObject);
        void NetworkStart(HawkNetworkObject networkObject);
        void NetworkPost(HawkNetworkObject networkObject);
    }

    public class HawkNetworkBehaviour : MonoBehaviour, INetworkMember
    {
        [NonSerialized]
        public HawkNetworkObject networkObject;

        public readonly HawkAction<HawkNetworkBehaviour> onDestroy = new HawkAction<HawkNetworkBehaviour>();
        public readonly HawkAction<HawkNetworkObject> networkPost = new HawkAction<HawkNetworkObject>();

        // The Addressables key (AssetGUID) of the prefab this object was made from.
        [SerializeField]
        private string assetId;

        public Guid GetAssetId() => HawkNetworkManager.DefaultInstance.AssetGuid(assetId);

        public string GetAssetIdRaw() => assetId ?? "";

        // Stand-in only: a spawn from an Addressables key stamps the key here.
        public void SetAssetId(string assetId)
        {
            this.assetId = assetId;
        }

        protected virtual void Awake()
        {
            HawkNetworkObject.Attach(this);
        }

        // Only if a subclass hid Awake: joins now.
        private void Start()
        {
            HawkNetworkObject.Attach(this);
            HawkNetworkManager.DefaultInstance.FlushPending();
        }

        protected virtual void OnDestroy()
        {
            onDestroy.Invoke(this);
        }

        protected virtual void RegisterRPCs(HawkNetworkObject networkObject)
        {
        }

        protected virtual void NetworkStart(HawkNetworkObject networkObject)
        {
        }

        protected virtual void NetworkPost(HawkNetworkObject networkObject)
        {
        }

        bool INetworkMember.Joined => networkObject != null;
        void INetworkMember.Join(HawkNetworkObject networkObject) => this.networkObject = networkObject;
        void INetworkMember.RegisterRPCs(HawkNetworkObject networkObject) => RegisterRPCs(networkObject);
        void INetworkMember.NetworkStart(HawkNetworkObject networkObject) => NetworkStart(networkObject);

        void INetworkMember.NetworkPost(HawkNetworkObject networkObject)
        {
            NetworkPost(networkObject);
            networkPost.Invoke(networkObject);
        }
    }

    public class HawkNetworkSubBehaviour : MonoBehaviour, INetworkMember
    {
        [NonSerialized]
        public HawkNetworkObject networkObject;

        public virtual void RegisterRPCs(HawkNetworkObject networkObject)
        {
        }

        public virtual void NetworkStart(HawkNetworkObject networkObject)
        {
        }

        public virtual void NetworkPost(HawkNetworkObject networkObject)
        {
        }

        // Subclasses declare their own Awake (and OnDestroy…) without override; the network object
        // also finds its sub behaviours at the network start.
        private void Awake()
        {
            HawkNetworkObject.Attach(this);
        }

        private void Start()
        {
            HawkNetworkObject.Attach(this);
            HawkNetworkManager.DefaultInstance.FlushPending();
        }

        bool INetworkMember.Joined => networkObject != null;
        void INetworkMember.Join(HawkNetworkObject networkObject) => this.networkObject = networkObject;
    }
}
