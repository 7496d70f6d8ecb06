/*
 * Converts ConsoleAttributes to and from a binary stream for the IPC connection. Each of the nine
 * fields goes out in a fixed order as a one-byte presence flag written by
 * BinaryWriter.Write(bool). The IntMarshaller encoding of the value follows only when the flag is
 * true. SizeOf predicts the byte count of Encode's output, and Decode reads the same order back,
 * so all three must list the fields identically. A field added or moved in one method but not the
 * others shifts every later read.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Peripheralsi
{
    public static class ConsoleAttributesMarshaller
    {
        /// <summary>
        /// Counts one flag byte per field plus the encoded int size of each set field. With no
        /// field set the result is 9, one byte per flag. value must not be null.
        /// </summary>
        public static int SizeOf(ConsoleAttributes value)
        {
            int size = 0;
            size += 1 + (value.Brightness.HasValue ? IntMarshaller.SizeOf(value.Brightness.Value) : 0);
            size += 1 + (value.Contrast.HasValue ? IntMarshaller.SizeOf(value.Contrast.Value) : 0);
            size += 1 + (value.Sharpness.HasValue ? IntMarshaller.SizeOf(value.Sharpness.Value) : 0);
            size += 1 + (value.HorizontalPosition.HasValue ? IntMarshaller.SizeOf(value.HorizontalPosition.Value) : 0);
            size += 1 + (value.VerticalPosition.HasValue ? IntMarshaller.SizeOf(value.VerticalPosition.Value) : 0);
            size += 1 + (value.HorizontalSize.HasValue ? IntMarshaller.SizeOf(value.HorizontalSize.Value) : 0);
            size += 1 + (value.VerticalSize.HasValue ? IntMarshaller.SizeOf(value.VerticalSize.Value) : 0);
            size += 1 + (value.RefreshRate.HasValue ? IntMarshaller.SizeOf(value.RefreshRate.Value) : 0);
            size += 1 + (value.DebounceValue.HasValue ? IntMarshaller.SizeOf(value.DebounceValue.Value) : 0);
            return size;
        }

        /// <summary>
        /// The field order here matches SizeOf and Decode. A null item throws on the first property
        /// read.
        /// </summary>
        public static void Encode(System.IO.BinaryWriter toSend, ConsoleAttributes item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // The flag goes first so the reader knows whether an int follows.
            toSend.Write(item.Brightness.HasValue);
            if (item.Brightness.HasValue)
            {
                IntMarshaller.Encode(toSend, item.Brightness.Value, ch);
            }
            toSend.Write(item.Contrast.HasValue);
            if (item.Contrast.HasValue)
            {
                IntMarshaller.Encode(toSend, item.Contrast.Value, ch);
            }
            toSend.Write(item.Sharpness.HasValue);
            if (item.Sharpness.HasValue)
            {
                IntMarshaller.Encode(toSend, item.Sharpness.Value, ch);
            }
            toSend.Write(item.HorizontalPosition.HasValue);
            if (item.HorizontalPosition.HasValue)
            {
                IntMarshaller.Encode(toSend, item.HorizontalPosition.Value, ch);
            }
            toSend.Write(item.VerticalPosition.HasValue);
            if (item.VerticalPosition.HasValue)
            {
                IntMarshaller.Encode(toSend, item.VerticalPosition.Value, ch);
            }
            toSend.Write(item.HorizontalSize.HasValue);
            if (item.HorizontalSize.HasValue)
            {
                IntMarshaller.Encode(toSend, item.HorizontalSize.Value, ch);
            }
            toSend.Write(item.VerticalSize.HasValue);
            if (item.VerticalSize.HasValue)
            {
                IntMarshaller.Encode(toSend, item.VerticalSize.Value, ch);
            }
            toSend.Write(item.RefreshRate.HasValue);
            if (item.RefreshRate.HasValue)
            {
                IntMarshaller.Encode(toSend, item.RefreshRate.Value, ch);
            }
            toSend.Write(item.DebounceValue.HasValue);
            if (item.DebounceValue.HasValue)
            {
                IntMarshaller.Encode(toSend, item.DebounceValue.Value, ch);
            }
        }

        /// <summary>
        /// Starts from an instance with every field null and fills only the fields whose flag reads
        /// true, so an absent field stays unset rather than becoming 0. ReadBoolean throws
        /// EndOfStreamException if the stream ends before a flag.
        /// </summary>
        public static ConsoleAttributes Decode(System.IO.BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            var result = new ConsoleAttributes();
            if (data.ReadBoolean())
            {
                result.Brightness = IntMarshaller.Decode(data, ch);
            }
            if (data.ReadBoolean())
            {
                result.Contrast = IntMarshaller.Decode(data, ch);
            }
            if (data.ReadBoolean())
            {
                result.Sharpness = IntMarshaller.Decode(data, ch);
            }
            if (data.ReadBoolean())
            {
                result.HorizontalPosition = IntMarshaller.Decode(data, ch);
            }
            if (data.ReadBoolean())
            {
                result.VerticalPosition = IntMarshaller.Decode(data, ch);
            }
            if (data.ReadBoolean())
            {
                result.HorizontalSize = IntMarshaller.Decode(data, ch);
            }
            if (data.ReadBoolean())
            {
                result.VerticalSize = IntMarshaller.Decode(data, ch);
            }
            if (data.ReadBoolean())
            {
                result.RefreshRate = IntMarshaller.Decode(data, ch);
            }
            if (data.ReadBoolean())
            {
                result.DebounceValue = IntMarshaller.Decode(data, ch);
            }
            return result;
        }
    }
}
