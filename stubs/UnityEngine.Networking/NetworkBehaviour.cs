// Stand-in for Unity: UNet NetworkBehaviour on a listen host (SyncVar dirty bits, hook guard, (de)serialise virtuals, start callbacks on Spawn, ClientRpcs to the host's client).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public partial class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        NetworkIdentity identity => GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId => identity ? identity.netId : NetworkInstanceId.Invalid;
        public NetworkConnection connectionToClient => identity ? identity.connectionToClient : null;
        [field: NonSerialized] public uint syncVarDirtyBits { get; private set; }
        [field: NonSerialized] protected bool syncVarHookGuard { get; set; }

        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
            SetDirtyBit(dirtyBit);
            fieldValue = value;
        }
        public void SetDirtyBit(uint dirtyBit) => syncVarDirtyBits |= dirtyBit;
        public void ClearAllDirtyBits() => syncVarDirtyBits = 0;

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState) writer.WritePackedUInt32(0);
            return false;
        }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState) reader.ReadPackedUInt32();
        }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }

        /// <summary>
        /// This stub registers nothing, so no SyncList message handler can be found by its hash,
        /// whereas UNet records the delegate for dispatch.
        /// </summary>
        protected static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { }

        static readonly Dictionary<int, (Type invokeClass, CmdDelegate func)> rpcs = new Dictionary<int, (Type, CmdDelegate)>();
        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) => rpcs[cmdHash] = (invokeClass, func);

        // The host's own client receives the message's bytes: (short)size, (short)msgType, packed rpc hash, netId, arguments.
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!NetworkClient.active) return;
            var reader = new NetworkReader(writer.ToArray());
            reader.ReadInt16();
            reader.ReadInt16();
            var rpc = rpcs[(int)reader.ReadPackedUInt32()];
            if (NetworkServer.objects.TryGetValue(reader.ReadNetworkId(), out var id) && id)
                rpc.func((NetworkBehaviour)id.GetComponent(rpc.invokeClass), reader);
        }
    }
}
