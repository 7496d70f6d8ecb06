// Replaces the maker's IPC runtime (Ipc2.CSharp): not to be had, so this small working replacement
// carries the messages of a connection over TCP.
using System;
using System.Buffers.Binary;
using System.IO;

namespace Ipc2.CSharp
{
    internal enum FrameKind : byte
    {
        Hello = 0,
        Welcome = 1,
        Refused = 2,
        Request = 3,
        Reply = 4,
    }

    /// <summary>
    /// A frame is a 4-byte length of what follows, the kind, a 4-byte call id and the payload.
    /// A reply carries the call id of its request.
    /// </summary>
    internal static class Frames
    {
        public static void Write(Stream stream, FrameKind kind, int callId, byte[] payload, int count)
        {
            var frame = new MemoryStream(9 + count);
            var writer = new BinaryWriter(frame);
            writer.Write(5 + count);
            writer.Write((byte)kind);
            writer.Write(callId);
            writer.Write(payload, 0, count);
            stream.Write(frame.GetBuffer(), 0, (int)frame.Length);
        }

        /// <summary>
        /// Returns false when the stream ends before a whole frame.
        /// </summary>
        public static bool Read(Stream stream, out FrameKind kind, out int callId, out byte[] payload)
        {
            kind = FrameKind.Hello;
            callId = 0;
            payload = null;
            byte[] header = new byte[4];
            if (stream.ReadAtLeast(header, 4, false) < 4)
            {
                return false;
            }
            byte[] frame = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
            if (frame.Length < 5 || stream.ReadAtLeast(frame, frame.Length, false) < frame.Length)
            {
                return false;
            }
            kind = (FrameKind)frame[0];
            callId = BinaryPrimitives.ReadInt32LittleEndian(frame.AsSpan(1));
            payload = frame[5..];
            return true;
        }
    }
}
