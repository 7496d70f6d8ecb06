/*
 * Static entry points that register a local IPeripherals as the server and connect to it from a
 * client, both through one shared connector instance. Registration and connection use the same
 * service name and map path. Connecting sends a single CONNECT call, and its reply carries the
 * root proxy and the server's version string, which must equal the client's.
 */
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;


namespace Ixvera.IFace.Peripheralsi
{
    public class PeripheralsConnector : Connector
    {
        /// <summary>
        /// Shared by every static method, so register, unregister, connect and disconnect all act
        /// on the same connector state.
        /// </summary>
        static private PeripheralsConnector sInstance = new PeripheralsConnector();
        private const string CLIENT_VERSION = "6.2.0";
        
        static public void RegisterServer(IPeripherals instance)
        {
            RegisterServerUsingBrokers(instance, false, new InterfaceBrokers());
        }
        
        static public void RegisterServer(IPeripherals instance, bool allowRemote)
        {
            RegisterServerUsingBrokers(instance, allowRemote, new InterfaceBrokers());
        }
        
        static public void RegisterServerUsingBrokers(IPeripherals instance, IInterfaceBrokers brokers)
        {
            RegisterServerUsingBrokers(instance, false, brokers);
        }
        
        static public void RegisterServerUsingBrokers(IPeripherals instance, bool allowRemote, IInterfaceBrokers brokers)
        {
            sInstance.SetProtocolChksum("3262500EEC29318DE234B1A3BA549532");
            List<string> mapFilePaths = new List<string>();
            mapFilePaths.Add("peripheralsi");
            // The factory builds the root stub for instance through the given brokers, so a custom
            // broker also decides which stub answers incoming calls.
            sInstance.RegisterServerImpl("PERIPHERALSI", allowRemote, typeof(IPeripherals), instance,
                                         (key, id, ch) => brokers.Peripheralsi.MakePeripheralsStub(key, id, ch, brokers, instance), mapFilePaths);
        }
        
        static public void UnregisterServer()
        {
            sInstance.UnregisterServerImpl();
        }
        
        static public IPeripherals Connect()
        {
            return ConnectUsingBrokers(null, new InterfaceBrokers());
        }
        
        static public IPeripherals Connect(string host)
        {
            return ConnectUsingBrokers(host, new InterfaceBrokers());
        }
        
        static public IPeripherals ConnectUsingBrokers(IInterfaceBrokers brokers)
        {
            return ConnectUsingBrokers(null, brokers);
        }
        
        static public IPeripherals ConnectUsingBrokers(string host, IInterfaceBrokers brokers)
        {
            List<string> mapFilePaths = new List<string>();
            mapFilePaths.Add("peripheralsi");
            ConnectionHandler ch = sInstance.ConnectImpl("PERIPHERALSI", host, mapFilePaths);
            ByteStream toSend = ch.Allocate(9);
            // Header with stub id 0 and module id 0, then the CONNECT function id; the 9 allocated
            // bytes hold only these, because no arguments follow.
            IntMarshaller.Encode(toSend.Writer, 0, ch);
            ByteMarshaller.Encode(toSend.Writer, 0, ch);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.PERIPHERALS__CONNECT, ch);
            ByteStream result = ch.Send(toSend, true);
            IPeripherals connectorProxy = PeripheralsMarshaller.Decode(result.Reader, ch, brokers);
            string serverVersion = StringMarshaller.Decode(result.Reader, ch);
            ch.Free(result);
            // The reply is decoded and freed before this check, so a mismatch is reported after
            // the proxy exists; for example a server sending "6.1.0" fails against "6.2.0".
            Dus.Assert(serverVersion == CLIENT_VERSION, "Server version differs from client version (" + serverVersion + " != " + CLIENT_VERSION + ")"); 
            return connectorProxy;
        }
        
        static public void Disconnect(IPeripherals connectorProxy)
        {
            // Only proxies returned by Connect work here, because the value is cast to
            // PeripheralsProxy to reach its connection handler.
            sInstance.DisconnectImpl((connectorProxy as PeripheralsProxy).GetConnectionHandler());
        }
    }
}
