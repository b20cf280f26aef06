// Stand-in for HawkNetworking.HawkNetworkObject (the game's networking library): the network side of
// one networked GameObject, a component on it (added by its first HawkNetworkBehaviour when
// missing). It has a network id, the RPCs its behaviours register (ids in registration order) and
// sends them: the arguments are written to real bytes and, when the receivers include this machine,
// the handler is called at once with a reader over those bytes and the local peer as sender.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HawkNetworking
{
    public readonly struct HawkRPCInfo
    {
        public readonly HawkConnection sender;

        public HawkRPCInfo(HawkConnection sender)
        {
            this.sender = sender;
        }
    }

    public readonly struct HawkRPCValidateInfo
    {
        public readonly HawkConnection sender;

        public HawkRPCValidateInfo(HawkConnection sender)
        {
            this.sender = sender;
        }
    }

    public sealed class HawkNetworkObject : MonoBehaviour
    {
        public delegate void RPCCallback(HawkNetReader reader, HawkRPCInfo info);
        public delegate void RPCCallbackIn(HawkNetReader reader, in HawkRPCInfo info);

        public const RPCValidateMask ServerFull = RPCValidateMask.Server;
        public const RPCValidateMask CLIENT_MASK = RPCValidateMask.Server;

        public readonly HawkAction<HawkNetworkObject> onDestroy = new HawkAction<HawkNetworkObject>();

        sealed class Rpc
        {
            public string name;
            public Action<HawkNetReader, HawkRPCInfo> handler;
            public RPCValidateMask mask;
            public Func<HawkRPCValidateInfo, bool> validate;
        }

        readonly List<Rpc> rpcs = new List<Rpc>();
        readonly List<INetworkMember> members = new List<INetworkMember>();
        [NonSerialized] HawkNetworkManager manager;
        [NonSerialized] internal uint networkId;
        [NonSerialized] internal bool nonNetworked;

        public uint GetNetworkID() => networkId;

        public bool IsServer() => Manager.IsServer();

        public bool IsOwner() => GetOwner() == Manager.LocalConnection;

        // This machine owns every object.
        public HawkConnection GetOwner() => Manager.LocalConnection;

        // The object's main behaviour: the first HawkNetworkBehaviour on its GameObject.
        public HawkNetworkBehaviour GetNetworkBehaviour() => GetComponent<HawkNetworkBehaviour>();

        public void Destroy() => Destroy(gameObject);

        public void Destroy(float delay) => Destroy(gameObject, delay);

        public byte RegisterRPC(RPCCallback callback, RPCValidateMask validationMask = RPCValidateMask.NONE) =>
            Register(callback.Method.Name, (reader, info) => callback(reader, info), validationMask, null);

        public byte RegisterRPC(RPCCallback callback, Func<HawkRPCValidateInfo, bool> validate) =>
            Register(callback.Method.Name, (reader, info) => callback(reader, info), RPCValidateMask.NONE, validate);

        public byte RegisterRPC(RPCCallbackIn callback, RPCValidateMask validationMask = RPCValidateMask.NONE) =>
            Register(callback.Method.Name, (reader, info) => callback(reader, in info), validationMask, null);

        byte Register(string name, Action<HawkNetReader, HawkRPCInfo> handler, RPCValidateMask mask, Func<HawkRPCValidateInfo, bool> validate)
        {
            if (rpcs.Count > byte.MaxValue)
                throw new InvalidOperationException($"{name}: {this.name} has {rpcs.Count} RPCs registered, the most a byte id allows.");
            rpcs.Add(new Rpc { name = name, handler = handler, mask = mask, validate = validate });
            return (byte)(rpcs.Count - 1);
        }

        public void SendRPC(byte rpcId) => Send(rpcId, RPCRecievers.All, false, Array.Empty<object>());

        public void SendRPC(byte rpcId, RPCRecievers recievers, params object[] args) => Send(rpcId, recievers, false, args);

        // The flag (buffered in some files, allowSelfReceive or bReliable in others) also hands the
        // call to the sender, so this machine gets it whatever the receivers.
        public void SendRPC(byte rpcId, bool allowSelfReceive, RPCRecievers recievers, params object[] args) => Send(rpcId, recievers, allowSelfReceive, args);

        // SpaceShipVehicleCustomizeShop names both its arguments: bReliable:, bInUse:.
        public void SendRPC(byte rpcId, bool bReliable, RPCRecievers recievers, bool bInUse) => Send(rpcId, recievers, bReliable, new object[] { bInUse });

        // To one peer: this machine is the only one there is.
        public void SendRPC(byte rpcId, HawkConnection target, params object[] args) => Send(rpcId, target == Manager.LocalConnection ? RPCRecievers.Owner : RPCRecievers.Others, false, args);

        public void SendRPCUnreliable(byte rpcId) => Send(rpcId, RPCRecievers.All, false, Array.Empty<object>());

        public void SendRPCUnreliable(byte rpcId, RPCRecievers recievers, params object[] args) => Send(rpcId, recievers, false, args);

        // Nothing is kept for later: no peer joins this machine.
        public void ClearBuffered(byte rpcId)
        {
        }

        void Send(byte rpcId, RPCRecievers recievers, bool senderReceives, object[] args)
        {
            if (rpcId >= rpcs.Count)
            {
                Debug.LogError($"{name}: RPC {rpcId} is not registered (it has {rpcs.Count}).");
                return;
            }

            var writer = new HawkNetWriter();
            foreach (var arg in args ?? Array.Empty<object>())
                writer.WriteArgument(arg);
            byte[] bytes = writer.ToArray();

            if (!this || (!senderReceives && (recievers & (RPCRecievers.Server | RPCRecievers.Owner)) == 0))
                return;
            var rpc = rpcs[rpcId];
            var sender = Manager.LocalConnection;
            if (!Validate(rpc, sender))
            {
                Debug.LogWarning($"{name}: RPC {rpc.name} from {sender} failed validation and was dropped.");
                return;
            }

            try
            {
                rpc.handler(new HawkNetReader(bytes), new HawkRPCInfo(sender));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static bool Validate(Rpc rpc, HawkConnection sender)
        {
            if ((rpc.mask & RPCValidateMask.Server) != 0 && !sender.IsHost)
                return false;
            return rpc.validate == null || rpc.validate(new HawkRPCValidateInfo(sender));
        }

        HawkNetworkManager Manager => manager ?? HawkNetworkManager.DefaultInstance;

        // Finds or adds the network object of a behaviour and makes the behaviour one of its members.
        internal static HawkNetworkObject Attach(MonoBehaviour member)
        {
            var owner = OwnerOf(member);
            if (owner == null)
            {
                var host = member is HawkNetworkBehaviour ? member.gameObject : member.GetComponentInParent<HawkNetworkBehaviour>(true)?.gameObject ?? member.gameObject;
                owner = host.AddComponent<HawkNetworkObject>();
            }

            if (!owner.nonNetworked && !owner.members.Contains((INetworkMember)member))
            {
                owner.members.Add((INetworkMember)member);
                HawkNetworkManager.DefaultInstance.AddPending(owner);
                if (owner.started)
                    EngineLoop.Defer(HawkNetworkManager.DefaultInstance.FlushPending);
            }

            return owner;
        }

        static HawkNetworkObject OwnerOf(Component member) =>
            member is HawkNetworkBehaviour ? member.GetComponent<HawkNetworkObject>() : member.GetComponentInParent<HawkNetworkObject>(true);

        // The members that have not joined a network object yet, main behaviours first. Sub behaviours
        // below that never woke (inactive, or their Awake hidden) are found here; one that now has a
        // nearer network object (its own behaviour woke later) goes to that one.
        internal INetworkMember[] Joining()
        {
            foreach (var b in GetComponents<HawkNetworkBehaviour>())
                if (!members.Contains(b))
                    members.Add(b);
            foreach (var s in GetComponentsInChildren<HawkNetworkSubBehaviour>(true))
                if (!members.Contains(s) && OwnerOf(s) == this)
                    members.Add(s);
            members.RemoveAll(m => !(UnityEngine.Object)m || OwnerOf((Component)m) != this);
            return members.Where(m => !m.Joined).OrderBy(m => m is HawkNetworkBehaviour ? 0 : 1).ToArray();
        }

        internal void AssignNetworkId(HawkNetworkManager manager, uint networkId)
        {
            this.manager = manager;
            this.networkId = networkId;
        }

        void Start()
        {
            HawkNetworkManager.DefaultInstance.FlushPending();
        }

        void OnDestroy()
        {
            manager?.Unregister(this);
            onDestroy.Invoke(this);
        }
    }
}
