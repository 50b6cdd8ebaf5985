// Stand-in for Unity: UNet SyncLists; list operations raise Callback on the host, HandleMsg applies an operation message on a client.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public abstract partial class SyncList<T> : IEnumerable<T>
    {
        public delegate void SyncListChanged(Operation op, int itemIndex);
        public enum Operation { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVE, OP_REMOVEAT, OP_SET, OP_DIRTY }

        protected readonly List<T> m_Objects = new List<T>();
        NetworkBehaviour m_Behaviour;
        public SyncListChanged Callback { get; set; }
        public int Count => m_Objects.Count;

        public abstract void SerializeItem(NetworkWriter writer, T item);
        public abstract T DeserializeItem(NetworkReader reader);

        /// <summary>
        /// The hash is ignored here, whereas UNet keeps it for SyncList messages.
        /// </summary>
        public void InitializeBehaviour(NetworkBehaviour beh, int cmdHash) => m_Behaviour = beh;

        // On the listen host the server-side change is seen by the local client at once.
        void Sent(Operation op, int index) { if (m_Behaviour != null && NetworkServer.localClientActive) Callback?.Invoke(op, index); }

        public T this[int i]
        {
            get => m_Objects[i];
            set { bool changed = !EqualityComparer<T>.Default.Equals(m_Objects[i], value); m_Objects[i] = value; if (changed) Sent(Operation.OP_SET, i); }
        }
        public void Add(T item) { m_Objects.Add(item); Sent(Operation.OP_ADD, m_Objects.Count - 1); }
        public void Clear() { m_Objects.Clear(); Sent(Operation.OP_CLEAR, 0); }
        public bool Remove(T item) { int i = m_Objects.IndexOf(item); if (i < 0) return false; m_Objects.RemoveAt(i); Sent(Operation.OP_REMOVE, i); return true; }
        public bool Contains(T item) => m_Objects.Contains(item);
        public IEnumerator<T> GetEnumerator() => m_Objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // The whole list as the weaver writes it: a ushort count, then each item.
        public static void WriteInstance(NetworkWriter writer, SyncList<T> items)
        {
            writer.Write((ushort)items.Count);
            foreach (var item in items) items.SerializeItem(writer, item);
        }
        public static void ReadReference(NetworkReader reader, SyncList<T> syncList)
        {
            int count = reader.ReadUInt16();
            syncList.m_Objects.Clear();
            for (int i = 0; i < count; i++) syncList.m_Objects.Add(syncList.DeserializeItem(reader));
        }

        // Message: (byte)op, packed index, item (none for clear/removeAt).
        public void HandleMsg(NetworkReader reader)
        {
            var op = (Operation)reader.ReadByte();
            int index = (int)reader.ReadPackedUInt32();
            switch (op)
            {
                case Operation.OP_ADD: m_Objects.Add(DeserializeItem(reader)); break;
                case Operation.OP_CLEAR: m_Objects.Clear(); break;
                case Operation.OP_INSERT: m_Objects.Insert(index, DeserializeItem(reader)); break;
                case Operation.OP_REMOVE: m_Objects.Remove(DeserializeItem(reader)); break;
                case Operation.OP_REMOVEAT: m_Objects.RemoveAt(index); break;
                default: m_Objects[index] = DeserializeItem(reader); break;
            }
            Callback?.Invoke(op, index);
        }
    }

    public abstract partial class SyncListStruct<T> : SyncList<T> where T : struct { }

    public sealed partial class SyncListString : SyncList<string>
    {
        public override void SerializeItem(NetworkWriter writer, string item) => writer.Write(item);
        public override string DeserializeItem(NetworkReader reader) => reader.ReadString();
    }
}
