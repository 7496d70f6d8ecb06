/*
 * Converts an IPeripherals reference to and from a stub id on the wire. A client writes the id
 * held by its proxy and turns received ids into proxies. A server obtains a stub for a local
 * object and turns received ids back into the object that stub holds.
 */
using System.IO;

using Ixvera.Proglibs.Ipc2;


namespace Ixvera.IFace.Peripheralsi
{
    static public class PeripheralsMarshaller
    {
        public static int SizeOf(IPeripherals value)
        {
            // Fixed width whatever the value, because only an id is written.
            return FundamentalProperties.StubIdSize;
        }
        
        public static void Encode(BinaryWriter toSend, IPeripherals peripherals, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                // On a client the value must be a proxy; for any other object the as-cast gives
                // null and reading StubId throws.
                IProxy proxy = peripherals as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                IStub stub = ch.GetOrCreateStub(peripherals, typeof(IPeripherals), (key, id, handler) => brokers.Peripheralsi.MakePeripheralsStub(key, id, handler, brokers, peripherals));
                toSend.Write(stub.Id);
            }
        }
        
        public static IPeripherals Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IPeripherals peripherals = null;
            int stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                peripherals = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Peripheralsi.MakePeripheralsProxy(id, handler, brokers)) as IPeripherals;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                peripherals = brokers.Peripheralsi.GetPeripheralsInstance(stub);
            }
            return peripherals;
        }
    }
}
