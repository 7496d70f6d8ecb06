/*
 * Stands in for an IWsdPrintSettings object that lives on the other side of the connection. Each
 * interface method builds a request of stub id, module id byte and function id, sends it, then
 * decodes the return value from the reply. The proxy counts its references starting at 1.
 * ReleaseReferences, called directly or from the finalizer, sends that count to the stub in one
 * REMOVE_REF message and removes the proxy from the connection handler. mDisposed makes the
 * finalizer skip a release that already happened, and GC.KeepAlive keeps each call from being cut
 * off by finalization.
 */
using System;

using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Peripheralsi
{
    internal class WsdPrintSettingsProxy : IWsdPrintSettings, IProxy
    {
        /// <summary>
        /// ctor: create a new proxy.
        /// </summary>
        /// <param name="stubId">The id the stub.</param>
        /// <param name="connectionHandler">The connection.</param>
        internal WsdPrintSettingsProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            // The module id is looked up once here and then sent as the single byte after the stub
            // id in every request.
            mModuleId = mConnectionHandler.GetModuleId("peripheralsi");
        }

        /// <summary>
        /// dtor: disconnect the proxy from its stub.
        /// </summary>
        ~WsdPrintSettingsProxy()
        {
            try
            {
                // Releases only if no explicit ReleaseReferences call came first, so the stub's
                // count is not lowered twice.
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (Exception)
            {
                // Never let an exception be thrown from the destructor.
            }
        }

        /// <summary>
        /// Sends one message that carries the whole count rather than one message per reference.
        /// For example, a proxy whose count reached 3 asks the stub to lower its count by 3.
        /// </summary>
        public void ReleaseReferences()
        {
            // Set before anything is sent, so a later finalizer run skips the release even if the
            // send below throws.
            mDisposed = true;

            // With the connection down nothing can be sent, but the proxy is still removed from
            // the handler below.
            if (mConnectionHandler.IsConnected)
            {
                // The 13 bytes are the 9-byte header (stub id, module byte, function id) plus the
                // 4-byte count.
                ByteStream data = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
                // The stub decodes the count that follows and lowers its own count by it.
                IntMarshaller.Encode(data.Writer, (int)FunctionID.WSDPRINTSETTINGS__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(data.Writer, mReferenceCount, mConnectionHandler);
                // This reply carries no data and is only freed.
                ByteStream reply = mConnectionHandler.Send(data, true);
                mConnectionHandler.Free(reply);
            }

            // Unregisters this proxy from the connection handler whether or not the message went
            // out.
            mConnectionHandler.RemoveProxy(StubId);
        }

        /// <summary>
        /// Increases the reference count on the proxy.
        /// </summary>
        public void IncreaseReferenceCount()
        {
            // The lock keeps concurrent increments from being lost. The count sent on release is
            // the initial 1 plus every increment.
            lock (this)
            {
                mReferenceCount += 1;
            }
        }
        /// <summary>
        /// member GetEnabled
        /// </summary>
        public bool GetEnabled()
        {
            // The 9 bytes are the 4-byte stub id, the module id byte and the 4-byte function id.
            // The stub's Receive starts reading at the module byte.
            ByteStream requestData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(requestData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(requestData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(requestData.Writer, (int)FunctionID.WSDPRINTSETTINGS_GET_ENABLED, mConnectionHandler);
            // The reply stream is null if the connection was lost during the call; the assert
            // reports this before any decoding is tried.
            ByteStream responseData = mConnectionHandler.Send(requestData, true);
            Dus.Assert(responseData != null, "The connection was lost unexpectedly during method call but 'WsdPrintSettings.GetEnabled' has a return value or out params!", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\peripheralsi.ifcodegen\\generated\\cs2\\peripheralsi\\csharp2\\src\\WsdPrintSettingsProxy.cs", 93, "GetEnabled");
            bool returnValue = BoolMarshaller.Decode(responseData.Reader, mConnectionHandler);
            // The reply stream goes back to the handler once the value has been read out of it.
            mConnectionHandler.Free(responseData);
            // Keeps this proxy reachable until the reply is handled, so the finalizer cannot
            // release the stub in the middle of a call.
            GC.KeepAlive(this);
            return returnValue;
        }
        /// <summary>
        /// member GetMetaDataVersion
        /// </summary>
        public int GetMetaDataVersion()
        {
            // Same 9-byte request layout as GetEnabled.
            ByteStream requestData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(requestData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(requestData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(requestData.Writer, (int)FunctionID.WSDPRINTSETTINGS_GET_META_DATA_VERSION, mConnectionHandler);
            ByteStream responseData = mConnectionHandler.Send(requestData, true);
            Dus.Assert(responseData != null, "The connection was lost unexpectedly during method call but 'WsdPrintSettings.GetMetaDataVersion' has a return value or out params!", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\peripheralsi.ifcodegen\\generated\\cs2\\peripheralsi\\csharp2\\src\\WsdPrintSettingsProxy.cs", 112, "GetMetaDataVersion");
            // The reply is decoded as an int, read before the stream is freed.
            int returnValue = IntMarshaller.Decode(responseData.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseData);
            GC.KeepAlive(this);
            return returnValue;
        }
        /// <summary>
        /// member GetEndPointReferenceAddress
        /// </summary>
        public string GetEndPointReferenceAddress()
        {
            // Same 9-byte request layout; the reply is a marshalled string.
            ByteStream requestData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(requestData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(requestData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(requestData.Writer, (int)FunctionID.WSDPRINTSETTINGS_GET_END_POINT_REFERENCE_ADDRESS, mConnectionHandler);
            ByteStream responseData = mConnectionHandler.Send(requestData, true);
            Dus.Assert(responseData != null, "The connection was lost unexpectedly during method call but 'WsdPrintSettings.GetEndPointReferenceAddress' has a return value or out params!", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\peripheralsi.ifcodegen\\generated\\cs2\\peripheralsi\\csharp2\\src\\WsdPrintSettingsProxy.cs", 131, "GetEndPointReferenceAddress");
            // The reply is decoded as a marshalled string before the stream is freed.
            string returnValue = StringMarshaller.Decode(responseData.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseData);
            GC.KeepAlive(this);
            return returnValue;
        }
        /// <summary>
        /// member GetXAddress
        /// </summary>
        public string GetXAddress()
        {
            // Same 9-byte request layout; the reply is a marshalled string.
            ByteStream requestData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(requestData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(requestData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(requestData.Writer, (int)FunctionID.WSDPRINTSETTINGS_GET_XADDRESS, mConnectionHandler);
            ByteStream responseData = mConnectionHandler.Send(requestData, true);
            Dus.Assert(responseData != null, "The connection was lost unexpectedly during method call but 'WsdPrintSettings.GetXAddress' has a return value or out params!", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\peripheralsi.ifcodegen\\generated\\cs2\\peripheralsi\\csharp2\\src\\WsdPrintSettingsProxy.cs", 150, "GetXAddress");
            // The same send, check, decode, free and keep-alive sequence as the other getters;
            // only the function id and the decoder differ.
            string returnValue = StringMarshaller.Decode(responseData.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseData);
            GC.KeepAlive(this);
            return returnValue;
        }
        /// <summary>
        /// member GetWsdInstanceId
        /// </summary>
        public int GetWsdInstanceId()
        {
            // Same 9-byte request layout; the reply is a 4-byte int.
            ByteStream requestData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(requestData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(requestData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(requestData.Writer, (int)FunctionID.WSDPRINTSETTINGS_GET_WSD_INSTANCE_ID, mConnectionHandler);
            ByteStream responseData = mConnectionHandler.Send(requestData, true);
            Dus.Assert(responseData != null, "The connection was lost unexpectedly during method call but 'WsdPrintSettings.GetWsdInstanceId' has a return value or out params!", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\peripheralsi.ifcodegen\\generated\\cs2\\peripheralsi\\csharp2\\src\\WsdPrintSettingsProxy.cs", 169, "GetWsdInstanceId");
            // The int reply is decoded, then the stream is freed and the proxy kept alive until
            // this point, as in GetMetaDataVersion.
            int returnValue = IntMarshaller.Decode(responseData.Reader, mConnectionHandler);
            mConnectionHandler.Free(responseData);
            GC.KeepAlive(this);
            return returnValue;
        }
        /// <summary>
        /// the reference count of this proxy.
        /// </summary>
        private int mReferenceCount = 1;

        /// <summary>
        /// the stubId of this proxy.
        /// </summary>
        public int StubId { get; }

        /// <summary>
        /// the disconnected state of this proxy.
        /// </summary>
        private bool mDisposed = false;

        /// <summary>
        /// the connection this instance belongs to.
        /// </summary>
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Sent after the stub id in every request; the stub reads it and ignores it.
        /// </summary>
        private byte mModuleId;

    }
}
