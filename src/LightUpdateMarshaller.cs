/*
 * Converts a LightUpdate to and from a binary stream by delegating to the Light and LightState
 * marshallers in a fixed order, name then state. There are no presence flags, so both members are
 * always written and always read back.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Peripheralsi
{
    public static class LightUpdateMarshaller
    {
        public static int SizeOf(LightUpdate value)
        {
            int size = 0;
            size += LightMarshaller.SizeOf(value.LightName);
            size += LightStateMarshaller.SizeOf(value.State);
            return size;
        }

        public static void Encode(System.IO.BinaryWriter toSend, LightUpdate item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            LightMarshaller.Encode(toSend, item.LightName, ch);
            LightStateMarshaller.Encode(toSend, item.State, ch);
        }

        public static LightUpdate Decode(System.IO.BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // Object initializer expressions run in source order, so the name is read before the
            // state, matching Encode.
            return new LightUpdate
            {
                LightName = LightMarshaller.Decode(data, ch),
                State = LightStateMarshaller.Decode(data, ch),
            };
        }
    }
}
