// Replaces the maker's IPC runtime (Ixvera.Proglibs.Ipc2): not to be had, so this small working
// replacement has only the members the interface code calls.
using System.IO;
using System.Text;

namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// Sizes of the call header every request starts with: stub id, module id, function id.
    /// </summary>
    public static class FundamentalProperties
    {
        public const int StubIdSize = 4;
        public const int ModuleIdSize = 1;
        public const int FunctionIdSize = 4;
    }

    /// <summary>
    /// The fundamental marshallers write little-endian through BinaryWriter; SizeOf is exactly
    /// what Encode writes.
    /// </summary>
    public static class IntMarshaller
    {
        public static int SizeOf(int value)
        {
            return 4;
        }

        public static void Encode(BinaryWriter toSend, int value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static int Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadInt32();
        }
    }

    public static class ByteMarshaller
    {
        public static void Encode(BinaryWriter toSend, byte value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static byte Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadByte();
        }
    }

    public static class BoolMarshaller
    {
        public static int SizeOf(bool value)
        {
            return 1;
        }

        public static void Encode(BinaryWriter toSend, bool value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static bool Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadBoolean();
        }
    }

    /// <summary>
    /// A 4-byte length, -1 for null, then the UTF-8 bytes.
    /// </summary>
    public static class StringMarshaller
    {
        public static int SizeOf(string value)
        {
            return 4 + (value == null ? 0 : Encoding.UTF8.GetByteCount(value));
        }

        public static void Encode(BinaryWriter toSend, string value, ConnectionHandler ch)
        {
            if (value == null)
            {
                toSend.Write(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            toSend.Write(bytes.Length);
            toSend.Write(bytes);
        }

        public static string Decode(BinaryReader data, ConnectionHandler ch)
        {
            int length = data.ReadInt32();
            return length < 0 ? null : Encoding.UTF8.GetString(data.ReadBytes(length));
        }
    }
}
