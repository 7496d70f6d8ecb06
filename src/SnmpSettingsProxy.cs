/*
 * Reads SNMP settings held on the other end of the IPC connection by sending one request per
 * getter to the stub with the same id and decoding its reply. Each getter writes the same 9-byte
 * header (stub id, module id byte, function id), waits for the answer, asserts one arrived,
 * decodes it with the marshaller matching the stub's encoder, frees the buffer and keeps the proxy
 * alive until then. The reference count, finalizer and ReleaseReferences work together so the stub
 * learns, once, how many references to drop.
 */
using System;
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
namespace Ixvera.IFace.Peripheralsi
{
    class SnmpSettingsProxy : ISnmpSettings, IProxy
    {
        private bool mDisposed;
        public int StubId { get; private set; }
        private ConnectionHandler mConnectionHandler;
        /// <summary>
        /// Starts at 1 for the proxy's creation and is raised each time the proxy is handed out
        /// again. The total is sent in one remove-ref message.
        /// </summary>
        private int mReferenceCount = 1;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;
        internal SnmpSettingsProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            // Looked up once here and written into every request header.
            mModuleId = mConnectionHandler.GetModuleId("peripheralsi");
        }

        ~SnmpSettingsProxy()
        {
            try
            {
                // A release already done explicitly leaves mDisposed true, so the finalizer does
                // nothing. Exceptions are swallowed because one escaping a finalizer ends the
                // process.
                if (!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (Exception)
            {
            }
        }

        public void ReleaseReferences()
        {
            // Set first so the finalizer cannot send a second release.
            mDisposed = true;

            if (mConnectionHandler.IsConnected)
            {
                // 13 bytes is the 9-byte call header plus the int reference count.
                ByteStream data = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(data.Writer, (int)FunctionID.SNMPSETTINGS__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(data.Writer, mReferenceCount, mConnectionHandler);
                ByteStream returnData = mConnectionHandler.Send(data, true);
                mConnectionHandler.Free(returnData);
            }
            // Runs even when disconnected, so the proxy is dropped from the local table either
            // way.
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            // The lock keeps increments made on different threads from being lost.
            lock (this) mReferenceCount++;
        }
        public bool GetEnabled()
        {
            // No arguments follow the header, so 9 bytes is the whole request.
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.SNMPSETTINGS_GET_ENABLED, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            // A null reply means the connection dropped. There is no value to return, so this
            // asserts rather than returning a default.
            Dus.Assert(_returnData != null, "The connection was lost unexpectedly during method call but 'SnmpSettings.GetEnabled' has a return value or out params!");
            // The reply is read before Free, since the reader reads from that buffer.
            bool returnValue = BoolMarshaller.Decode(_returnData.Reader, mConnectionHandler);
            mConnectionHandler.Free(_returnData);
            // Without this, the proxy could be finalized during Send and release the stub
            // mid-call.
            GC.KeepAlive(this);
            return returnValue;
        }
        public bool GetJobMibEnabled()
        {
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            // Same pattern as GetEnabled; only the function id differs.
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.SNMPSETTINGS_GET_JOB_MIB_ENABLED, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            Dus.Assert(_returnData != null, "The connection was lost unexpectedly during method call but 'SnmpSettings.GetJobMibEnabled' has a return value or out params!");
            bool returnValue = BoolMarshaller.Decode(_returnData.Reader, mConnectionHandler);
            mConnectionHandler.Free(_returnData);
            GC.KeepAlive(this);
            return returnValue;
        }
        public bool GetV1V2cEnabled()
        {
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            // The stub answers this id with one encoded bool.
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.SNMPSETTINGS_GET_V1_V2C_ENABLED, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            Dus.Assert(_returnData != null, "The connection was lost unexpectedly during method call but 'SnmpSettings.GetV1V2cEnabled' has a return value or out params!");
            bool returnValue = BoolMarshaller.Decode(_returnData.Reader, mConnectionHandler);
            mConnectionHandler.Free(_returnData);
            GC.KeepAlive(this);
            return returnValue;
        }
        public bool GetV1V2cWriteAccessEnabled()
        {
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            // Each getter must send a function id that the stub's switch has a case for. Otherwise
            // the stub raises a fatal error and sends no reply buffer.
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.SNMPSETTINGS_GET_V1_V2C_WRITE_ACCESS_ENABLED, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            Dus.Assert(_returnData != null, "The connection was lost unexpectedly during method call but 'SnmpSettings.GetV1V2cWriteAccessEnabled' has a return value or out params!");
            bool returnValue = BoolMarshaller.Decode(_returnData.Reader, mConnectionHandler);
            mConnectionHandler.Free(_returnData);
            GC.KeepAlive(this);
            return returnValue;
        }
        public List<Community> GetV1V2cCommunities()
        {
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.SNMPSETTINGS_GET_V1_V2C_COMMUNITIES, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            // A null reply is asserted here as in the bool getters.
            Dus.Assert(_returnData != null, "The connection was lost unexpectedly during method call but 'SnmpSettings.GetV1V2cCommunities' has a return value or out params!");
            // Unlike the bool and string decoders, the list decoders are also given mBrokers,
            // matching the stub's encoder, which is given its brokers.
            List<Community> returnValue = CommunitiesMarshaller.Decode(_returnData.Reader, mConnectionHandler, mBrokers);
            mConnectionHandler.Free(_returnData);
            GC.KeepAlive(this);
            return returnValue;
        }
        public List<Authorisation> GetAuthorisations()
        {
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.SNMPSETTINGS_GET_AUTHORISATIONS, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            Dus.Assert(_returnData != null, "The connection was lost unexpectedly during method call but 'SnmpSettings.GetAuthorisations' has a return value or out params!");
            // Decoded with the same marshaller type the stub uses to encode, so sizes and field
            // order match.
            List<Authorisation> returnValue = AuthorisationsMarshaller.Decode(_returnData.Reader, mConnectionHandler, mBrokers);
            mConnectionHandler.Free(_returnData);
            GC.KeepAlive(this);
            return returnValue;
        }
        public string GetV3EngineId()
        {
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.SNMPSETTINGS_GET_V3_ENGINE_ID, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            Dus.Assert(_returnData != null, "The connection was lost unexpectedly during method call but 'SnmpSettings.GetV3EngineId' has a return value or out params!");
            // Decoded with StringMarshaller, matching the stub's StringMarshaller.Encode for this
            // function id.
            string returnValue = StringMarshaller.Decode(_returnData.Reader, mConnectionHandler);
            mConnectionHandler.Free(_returnData);
            GC.KeepAlive(this);
            return returnValue;
        }
        public bool GetIxveraMibEnabled()
        {
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            // Same bool-reply pattern as GetEnabled.
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.SNMPSETTINGS_GET_IXVERA_MIB_ENABLED, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            Dus.Assert(_returnData != null, "The connection was lost unexpectedly during method call but 'SnmpSettings.GetIxveraMibEnabled' has a return value or out params!");
            bool returnValue = BoolMarshaller.Decode(_returnData.Reader, mConnectionHandler);
            mConnectionHandler.Free(_returnData);
            GC.KeepAlive(this);
            return returnValue;
        }
        public bool GetCanonMibEnabled()
        {
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            // The reply must be decoded before the buffer is freed on the next line.
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.SNMPSETTINGS_GET_CANON_MIB_ENABLED, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            Dus.Assert(_returnData != null, "The connection was lost unexpectedly during method call but 'SnmpSettings.GetCanonMibEnabled' has a return value or out params!");
            bool returnValue = BoolMarshaller.Decode(_returnData.Reader, mConnectionHandler);
            mConnectionHandler.Free(_returnData);
            GC.KeepAlive(this);
            return returnValue;
        }
        public bool GetPpmPpgMibEnabled()
        {
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.SNMPSETTINGS_GET_PPM_PPG_MIB_ENABLED, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            // Same null-reply assertion as the other getters.
            Dus.Assert(_returnData != null, "The connection was lost unexpectedly during method call but 'SnmpSettings.GetPpmPpgMibEnabled' has a return value or out params!");
            bool returnValue = BoolMarshaller.Decode(_returnData.Reader, mConnectionHandler);
            mConnectionHandler.Free(_returnData);
            // Keeps the proxy alive through Free, the last use of the connection in this call.
            GC.KeepAlive(this);
            return returnValue;
        }
    }
}
