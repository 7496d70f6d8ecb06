/*
 * Converts an ISnmpSettings reference into a stub id on the wire and back. On the server side the
 * value encoded must be a proxy, and decoding yields a proxy for the id. On the client side the
 * local object is registered as a stub, and an incoming id is resolved to that stub's instance.
 * Each side therefore handles its own kind of object for the same id.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
namespace Ixvera.IFace.Peripheralsi
{
    public static class SnmpSettingsMarshaller 
    {
        public static int SizeOf(ISnmpSettings value) 
        {
            // Only an id crosses the wire, so the size does not depend on the value.
            return FundamentalProperties.StubIdSize; // service side object
        }
        
        public static void Encode(BinaryWriter toSend, ISnmpSettings snmpSettings, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                // On the server side, Encode casts with as and writes the proxy's StubId.
                IProxy proxy = snmpSettings as IProxy;

                toSend.Write(proxy.StubId);
            }
            else
            {
                // The object itself is the key, and the factory is used only if no stub exists for
                // that key.
                IStub stub = ch.GetOrCreateStub(snmpSettings, typeof(ISnmpSettings), (key, id, handler) => brokers.Peripheralsi.MakeSnmpSettingsStub(key, id, handler, brokers, snmpSettings));
                toSend.Write(stub.Id);
            }
        }
        
        public static ISnmpSettings Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            ISnmpSettings instance = null;
            int stubId = data.ReadInt32();
            
            if (ch.IsServer)
            {
                instance =  ch.GetOrCreateProxy(stubId, (int id, ConnectionHandler handler) => brokers.Peripheralsi.MakeSnmpSettingsProxy(id, handler, brokers)) as ISnmpSettings;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                instance = brokers.Peripheralsi.GetSnmpSettingsInstance(stub);
            }
            
            return instance;
        }
    }
}
