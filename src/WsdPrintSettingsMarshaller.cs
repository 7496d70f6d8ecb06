/*
 * Passes an IWsdPrintSettings over the connection by reference: only an int stub id goes on the
 * wire, and each side maps that id to its own object. On the client, the real instance is
 * registered as a stub and its id is sent. The server turns that id into a proxy whose calls
 * travel back to the stub. In the other direction, the server sends a proxy's StubId so the client
 * can look up the original instance.
 */
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Peripheralsi
{
    public static class WsdPrintSettingsMarshaller
    {
        public static int SizeOf(IWsdPrintSettings value)
        {
            // The size is fixed whatever the value, because only the id is written.
            return FundamentalProperties.StubIdSize;
        }

        public static void Encode(System.IO.BinaryWriter toSend, IWsdPrintSettings wsdPrintSettings, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (ch.IsServer)
            {
                // On the server the value must be a proxy: any other object makes this cast yield
                // null, and the next line then throws.
                IProxy proxy = wsdPrintSettings as IProxy;
                toSend.Write(proxy.StubId);
            }
            else
            {
                // We need to check if the stub is already known. With GetOrCreateStub we can avoid some
                // boilerplate code that is repeated for every call of the send function.
                var stub = ch.GetOrCreateStub(wsdPrintSettings, typeof(IWsdPrintSettings), (key, id, handler) =>
                {
                    return brokers.Peripheralsi.MakeWsdPrintSettingsStub(key, id, handler, brokers, wsdPrintSettings);
                });

                // The client writes the id of the existing or newly made stub; Decode on the
                // server reads it back with ReadInt32.
                toSend.Write(stub.Id);
            }
        }

        public static IWsdPrintSettings Decode(System.IO.BinaryReader data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IWsdPrintSettings result = null;
            int stubId = data.ReadInt32();
            if (ch.IsServer)
            {
                result = ch.GetOrCreateProxy(stubId, (id, handler) =>
                {
                    return brokers.Peripheralsi.MakeWsdPrintSettingsProxy(id, handler, brokers);
                }) as IWsdPrintSettings;
            }
            else
            {
                // On the client, the id names a stub this side registered earlier, and the broker
                // returns the instance held behind it.
                IStub stub = ch.GetStub(stubId);
                result = brokers.Peripheralsi.GetWsdPrintSettingsInstance(stub);
            }
            return result;
        }
    }
}
