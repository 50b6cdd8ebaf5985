// Stand-in for Unity: UNet listen-host server/client state, identities, spawning and destroying network objects, attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static partial class NetworkServer
    {
        public static bool active { get; set; }
        public static bool localClientActive => active && NetworkClient.active;
        public static readonly Dictionary<NetworkInstanceId, NetworkIdentity> objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
        static uint nextNetId = 1;

        /// <summary>
        /// Spawning happens only on this host: OnStartServer runs at once, then OnStartClient if
        /// the local client is active, and unlike UNet no spawn message goes to remote clients.
        /// </summary>
        public static void Spawn(GameObject obj)
        {
            var id = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (!id) { Debug.LogError("SpawnObject " + (obj ? obj.name : "null") + " has no NetworkIdentity. Please add a NetworkIdentity to " + (obj ? obj.name : "null")); return; }
            if (!active) { Debug.LogError("SpawnObject for " + obj.name + ", NetworkServer is not active. Cannot spawn objects without an active server."); return; }
            if (!objects.TryGetValue(id.netId, out var cur) || cur != id) id.netId = new NetworkInstanceId(nextNetId++);
            objects[id.netId] = id;
            var behaviours = obj.GetComponents<NetworkBehaviour>();
            foreach (var b in behaviours) b.OnStartServer();
            if (NetworkClient.active) foreach (var b in behaviours) b.OnStartClient();
        }

        /// <summary>
        /// Unlike UNet, no destroy message goes to clients, and the GameObject is removed at once.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            if (!obj) return;
            var id = obj.GetComponent<NetworkIdentity>();
            if (id) objects.Remove(id.netId);
            Object.Destroy(obj);
        }

    }

    public static partial class NetworkClient
    {
        public static bool active { get; set; }
    }

    public sealed partial class NetworkIdentity : MonoBehaviour
    {
        [field: NonSerialized] public NetworkInstanceId netId { get; internal set; }
        [field: NonSerialized] public NetworkConnection connectionToClient { get; set; }
    }

    public partial class NetworkConnection
    {
    }

    public partial struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public NetworkInstanceId(uint value) => Value = value;
        public uint Value { get; }
        public static NetworkInstanceId Invalid => new NetworkInstanceId(uint.MaxValue);
        public bool Equals(NetworkInstanceId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId o && Equals(o);
        public override int GetHashCode() => (int)Value;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
        public override string ToString() => Value.ToString();
    }

    public static partial class NetworkCRC
    {
        public static readonly Dictionary<string, int> scripts = new Dictionary<string, int>();
        public static void RegisterBehaviour(string name, int channel) => scripts[name] = channel;
    }

    [AttributeUsage(AttributeTargets.Field)] public partial class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public partial class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public partial class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public partial class TargetRpcAttribute : Attribute { }
}
