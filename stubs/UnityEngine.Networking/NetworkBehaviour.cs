// Stand-in for Unity: UNet NetworkBehaviour on a listen host (SyncVar dirty bits, hook guard, (de)serialise virtuals, start callbacks on Spawn).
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

        protected static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { }
    }
}
