// Stand-in for Unity: UNet NetworkWriter/NetworkReader; a writer's bytes read back equal through a reader.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public partial class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() => w = new BinaryWriter(stream, Encoding.UTF8);
        public byte[] ToArray() { w.Flush(); return stream.ToArray(); }
        public void Write(byte value) => w.Write(value);
        public void Write(short value) => w.Write(value);
        public void Write(ushort value) => w.Write(value);
        public void Write(int value) => w.Write(value);
        public void Write(uint value) => w.Write(value);
        public void Write(bool value) => w.Write(value);
        public void Write(float value) => w.Write(value);
        public void Write(Vector2 value) { w.Write(value.x); w.Write(value.y); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        public void Write(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? "");
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }
        public void WritePackedUInt32(uint value)
        {
            // Values are written as 7-bit groups, low group first, with a high continuation bit
            // (300 gives 0xAC then 0x02), not in UNet's own packed format, so the bytes only read
            // back through this reader.
            do { byte b = (byte)(value & 0x7F); value >>= 7; w.Write((byte)(value != 0 ? b | 0x80 : b)); } while (value != 0);
        }
    }

    public partial class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] buffer) => r = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8);
        public byte ReadByte() => r.ReadByte();
        public short ReadInt16() => r.ReadInt16();
        public ushort ReadUInt16() => r.ReadUInt16();
        public int ReadInt32() => r.ReadInt32();
        public bool ReadBoolean() => r.ReadBoolean();
        public float ReadSingle() => r.ReadSingle();
        public Vector2 ReadVector2() => new Vector2(r.ReadSingle(), r.ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public string ReadString() => Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16()));
        public uint ReadPackedUInt32()
        {
            uint value = 0; int shift = 0; byte b;
            do { b = r.ReadByte(); value |= (uint)(b & 0x7F) << shift; shift += 7; } while ((b & 0x80) != 0);
            return value;
        }
    }
}
