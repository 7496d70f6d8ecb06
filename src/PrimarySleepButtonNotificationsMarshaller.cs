/*
 * Carries an IPrimarySleepButtonNotifications across the connection as one stub id, with stubs
 * made on the non-server side as for the light notifications. On the server side, Encode expects a
 * proxy and writes its StubId. On the non-server side, it writes the id of a stub found or made
 * for the local object. Decode turns an id of 5 into a proxy for stub 5 on the server side, or
 * into stub 5's own instance on the non-server side.
 */
using Ixvera.Proglibs.Ipc2;
using System.IO;

namespace Ixvera.IFace.Peripheralsi
{
    public static class PrimarySleepButtonNotificationsMarshaller
    {
        public static int SizeOf(IPrimarySleepButtonNotifications value)
        {
            // The size is the same for any value, since only the id is written.
            return FundamentalProperties.StubIdSize;
        }


        public static void Encode(BinaryWriter toSend, IPrimarySleepButtonNotifications primarySleepButtonNotifications, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                IProxy proxy = primarySleepButtonNotifications as IProxy;
                toSend.Write(proxy.StubId);
                return;
            }
            
            IStub stub = ch.GetOrCreateStub(primarySleepButtonNotifications, typeof(IPrimarySleepButtonNotifications), (key, id, handler) =>
            {
                return brokers.Peripheralsi.MakePrimarySleepButtonNotificationsStub(key, id, handler, brokers, primarySleepButtonNotifications);
            });
            toSend.Write(stub.Id);
        }


        public static IPrimarySleepButtonNotifications Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IPrimarySleepButtonNotifications instance = null;
            int stubId = data.ReadInt32();
    
            if (ch.IsServer)
            {
                instance = ch.GetOrCreateProxy(stubId, (stubId_, handler) =>
                    {
                        return brokers.Peripheralsi.MakePrimarySleepButtonNotificationsProxy(stubId_, handler, brokers);
                    }) as IPrimarySleepButtonNotifications;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                instance = brokers.Peripheralsi.GetPrimarySleepButtonNotificationsInstance(stub);
            }

            return instance;
        }
    }
}
