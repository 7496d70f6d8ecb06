/*
 * Carries an IPeripheralsLightNotifications across the connection as one stub id, with the roles
 * reversed from ConsoleMarshaller: stubs for these objects are made on the non-server side. On the
 * server side, Encode expects a proxy and writes its StubId. On the non-server side, it writes the
 * id of a stub found or made for the local object. Decode turns an id into a proxy on the server
 * side, and back into the stub's instance on the non-server side.
 */
using Ixvera.Proglibs.Ipc2;
using System.IO;

namespace Ixvera.IFace.Peripheralsi
{
    public static class PeripheralsLightNotificationsMarshaller
    {
        public static int SizeOf(IPeripheralsLightNotifications value)
        {
            // The size is the same for any value, since only the id is written.
            return FundamentalProperties.StubIdSize;
        }


        public static void Encode(BinaryWriter toSend, IPeripheralsLightNotifications peripheralsLightNotifications, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                IProxy proxy = peripheralsLightNotifications as IProxy;
                toSend.Write(proxy.StubId);
                return;
            }
            
            IStub stub = ch.GetOrCreateStub(peripheralsLightNotifications, typeof(IPeripheralsLightNotifications), (key, id, handler) =>
            {
                return brokers.Peripheralsi.MakePeripheralsLightNotificationsStub(key, id, handler, brokers, peripheralsLightNotifications);
            });
            toSend.Write(stub.Id);
        }


        public static IPeripheralsLightNotifications Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IPeripheralsLightNotifications instance = null;
            int stubId = data.ReadInt32();
    
            if (ch.IsServer)
            {
                instance = ch.GetOrCreateProxy(stubId, (stubId_, handler) =>
                    {
                        return brokers.Peripheralsi.MakePeripheralsLightNotificationsProxy(stubId_, handler, brokers);
                    }) as IPeripheralsLightNotifications;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                instance = brokers.Peripheralsi.GetPeripheralsLightNotificationsInstance(stub);
            }

            return instance;
        }
    }
}
