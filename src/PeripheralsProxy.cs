/*
 * Client-side implementation of IPeripherals that turns each interface call into a request on its
 * connection. Each request starts with a 9-byte header of stub id, module id and function id,
 * followed by the encoded arguments. It is sent with Send(toSend, true), and the reply is decoded
 * where needed and then freed. The proxy also counts the references the client holds, and on
 * ReleaseReferences or finalization it tells the server stub to drop that many before removing
 * itself from the handler.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
using System;

namespace Ixvera.IFace.Peripheralsi
{
    class PeripheralsProxy : IPeripherals, IProxy
    {
        /// <summary>
        /// Set by ReleaseReferences so that the finalizer does not release a second time.
        /// </summary>
        bool mDisposed;
        public int StubId { get; }
        /// <summary>
        /// Starts at 1 for the reference that created the proxy; each IncreaseReferenceCount adds
        /// one, and the total is sent in a single REMOVE_REF message.
        /// </summary>
        int mReferenceCount = 1;

        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private readonly byte mModuleId;
        
        internal PeripheralsProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            // Looked up once per proxy and written into every request header.
            mModuleId = mConnectionHandler.GetModuleId("peripheralsi");
        }
        ~PeripheralsProxy()
        {
            // Exceptions are swallowed because an exception escaping a finalizer terminates the
            // process.
            try
            {
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch(Exception)
            {     
            }
        }
        
        public void ReleaseReferences()
        {
            mDisposed = true;
            
            // When the connection is down no message is sent, but the proxy is still removed from
            // the handler below.
            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes: a 9-byte header plus the 4-byte count.
                ByteStream toSend = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(toSend.Writer, (int)FunctionID.PERIPHERALS__REMOVE_REF, mConnectionHandler);
                // Example: a proxy whose count reached 3 sends 3, and the stub lowers its count by
                // 3 in one step.
                IntMarshaller.Encode(toSend.Writer, mReferenceCount, mConnectionHandler);
                ByteStream result = mConnectionHandler.Send(toSend, true);
                mConnectionHandler.Free(result);
            }
            mConnectionHandler.RemoveProxy(StubId);
        }
        
        public void IncreaseReferenceCount()
        {
            lock(this)
                ++mReferenceCount;
        }
        
        public ConnectionHandler GetConnectionHandler()
        {
            return mConnectionHandler;
        }
        
        public IServerSession RegisterClient(string name)
        {
            // Starts with the 9-byte header and adds the size of each argument, so the buffer is
            // allocated once at the right length.
            int sizeOf = 9;
            sizeOf += StringMarshaller.SizeOf(name);
            ByteStream toSend = mConnectionHandler.Allocate(sizeOf);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.PERIPHERALS_REGISTER_CLIENT, mConnectionHandler);
            StringMarshaller.Encode(toSend.Writer, name, mConnectionHandler);
            ByteStream result = mConnectionHandler.Send(toSend, true);
            // A null reply is treated as a lost connection, because the return value cannot be
            // decoded from it.
            Dus.Assert(result != null, "The connection was lost unexpectedly during method call but 'Peripherals.RegisterClient' has a return value or out params!");
            // The returned session arrives as a stub id and becomes a proxy sharing this
            // connection and brokers.
            IServerSession returnValue = ServerSessionMarshaller.Decode(result.Reader, mConnectionHandler, mBrokers);
            mConnectionHandler.Free(result);
            // Keeps this proxy reachable until the call has finished, so its finalizer cannot
            // release the server reference while the request is in flight.
            GC.KeepAlive(this);
            return returnValue;
        }
        
        public void RegisterSnmpSettings(string name, ISnmpSettings client)
        {
            int sizeOf = 9;
            sizeOf += StringMarshaller.SizeOf(name);
            sizeOf += SnmpSettingsMarshaller.SizeOf(client);
            ByteStream toSend = mConnectionHandler.Allocate(sizeOf);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.PERIPHERALS_REGISTER_SNMP_SETTINGS, mConnectionHandler);
            StringMarshaller.Encode(toSend.Writer, name, mConnectionHandler);
            // On a client the settings object must itself be a proxy, since the marshaller writes
            // its StubId.
            SnmpSettingsMarshaller.Encode(toSend.Writer, client, mConnectionHandler, mBrokers);
            ByteStream result = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(result);
            // Keeps the argument proxy reachable until the reply arrives, for the same reason as
            // GC.KeepAlive(this).
            GC.KeepAlive(client);
            GC.KeepAlive(this);
        }
        
        public void UnregisterSnmpSettings(ISnmpSettings client)
        {
            int sizeOf = 9;
            sizeOf += SnmpSettingsMarshaller.SizeOf(client);
            ByteStream toSend = mConnectionHandler.Allocate(sizeOf);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.PERIPHERALS_UNREGISTER_SNMP_SETTINGS, mConnectionHandler);
            SnmpSettingsMarshaller.Encode(toSend.Writer, client, mConnectionHandler, mBrokers);
            ByteStream result = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(result);
            GC.KeepAlive(client);
            GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Same request layout as RegisterSnmpSettings, with the WSD function id and marshaller.
        /// </summary>
        public void RegisterWsdSettings(string name, IWsdPrintSettings client)
        {
            int sizeOf = 9;
            sizeOf += StringMarshaller.SizeOf(name);
            sizeOf += WsdPrintSettingsMarshaller.SizeOf(client);
            ByteStream toSend = mConnectionHandler.Allocate(sizeOf);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.PERIPHERALS_REGISTER_WSD_SETTINGS, mConnectionHandler);
            StringMarshaller.Encode(toSend.Writer, name, mConnectionHandler);
            WsdPrintSettingsMarshaller.Encode(toSend.Writer, client, mConnectionHandler, mBrokers);
            ByteStream result = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(result);
            GC.KeepAlive(client);
            GC.KeepAlive(this);
        }
        
        public void UnregisterWsdSettings(IWsdPrintSettings client)
        {
            int sizeOf = 9;
            sizeOf += WsdPrintSettingsMarshaller.SizeOf(client);
            ByteStream toSend = mConnectionHandler.Allocate(sizeOf);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.PERIPHERALS_UNREGISTER_WSD_SETTINGS, mConnectionHandler);
            WsdPrintSettingsMarshaller.Encode(toSend.Writer, client, mConnectionHandler, mBrokers);
            ByteStream result = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(result);
            GC.KeepAlive(client);
            GC.KeepAlive(this);
        }
    }
}
