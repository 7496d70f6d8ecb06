/*
 * Converts IServerSession references to and from stub ids in the same way as the IPeripherals
 * marshaller. A session returned by the server's RegisterClient therefore reaches the client as a
 * proxy on the same connection, and a session proxy sent back arrives on the server as the
 * original object.
 */
using System.IO;

using Ixvera.Proglibs.Ipc2;


namespace Ixvera.IFace.Peripheralsi
{
    static public class ServerSessionMarshaller
    {
        public static int SizeOf(IServerSession value)
        {
            // Fixed width, because only the stub id is written, whatever the session.
            return FundamentalProperties.StubIdSize;
        }
        
        public static void Encode(BinaryWriter toSend, IServerSession serverSession, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                IProxy proxy = serverSession as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // The factory passed here builds a ServerSessionStub through the brokers, wrapping
                // the session object itself.
                IStub stub = ch.GetOrCreateStub(serverSession, typeof(IServerSession), (key, id, handler) => brokers.Peripheralsi.MakeServerSessionStub(key, id, handler, brokers, serverSession));
                toSend.Write(stub.Id);
            }
        }
        
        public static IServerSession Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IServerSession serverSession = null;
            int stubId = data.ReadInt32();
            if (!ch.IsServer)
            {
                serverSession = ch.GetOrCreateProxy(stubId, (id, handler) => brokers.Peripheralsi.MakeServerSessionProxy(id, handler, brokers)) as IServerSession;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                // The stub found for this id must be a ServerSessionStub, otherwise the accessor
                // throws.
                serverSession = brokers.Peripheralsi.GetServerSessionInstance(stub);
            }
            return serverSession;
        }
    }
}
