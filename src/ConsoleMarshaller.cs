/*
 * Carries an IConsole across the connection as one stub id, so the object itself is never copied.
 * On the non-server side, Encode writes the id of the proxy being passed back; on the server side,
 * it writes the id of a stub found or made for the local object. Decode reverses this: an id of 7
 * becomes a proxy for stub 7 on the non-server side, or stub 7's own instance on the server side.
 */
using Ixvera.Proglibs.Ipc2;
using System.IO;

namespace Ixvera.IFace.Peripheralsi
{
    public static class ConsoleMarshaller
    {
        public static int SizeOf(IConsole value)
        {
            // Only the id is written, so the size is the same for any value.
            return FundamentalProperties.StubIdSize;
        }


        public static void Encode(BinaryWriter toSend, IConsole console, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (!ch.IsServer)
            {
                IProxy proxy = console as IProxy;
                toSend.Write(proxy.StubId);
                return;
            }
            
            IStub stub = ch.GetOrCreateStub(console, typeof(IConsole), (key, id, handler) =>
            {
                return brokers.Peripheralsi.MakeConsoleStub(key, id, handler, brokers, console);
            });
            toSend.Write(stub.Id);
        }


        public static IConsole Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IConsole instance = null;
            int stubId = data.ReadInt32();
    
            if (!ch.IsServer)
            {
                instance = ch.GetOrCreateProxy(stubId, (stubId_, handler) =>
                    {
                        return brokers.Peripheralsi.MakeConsoleProxy(stubId_, handler, brokers);
                    }) as IConsole;
            }
            else
            {
                IStub stub = ch.GetStub(stubId);
                instance = brokers.Peripheralsi.GetConsoleInstance(stub);
            }

            return instance;
        }
    }
}
