/*
 * Forwards a sleep-button notification over the IPC connection to the stub whose id this proxy
 * holds, and tells that stub how many references to drop when the proxy goes away. Each outgoing
 * message starts with the stub id, the module id byte and a function id. The finalizer and
 * ReleaseReferences share mDisposed, so the finalizer skips the release once it has been done.
 */
using System;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
namespace Ixvera.IFace.Peripheralsi
{
    class PrimarySleepButtonNotificationsProxy : IPrimarySleepButtonNotifications, IProxy
    {
        private bool mDisposed;
        public int StubId { get; private set; }
        private ConnectionHandler mConnectionHandler;
        /// <summary>
        /// Starts at 1 for the reference that created the proxy. ReleaseReferences sends the whole
        /// count, so the stub drops every reference in one message.
        /// </summary>
        private int mReferenceCount = 1;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;
        internal PrimarySleepButtonNotificationsProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("peripheralsi");
        }

        ~PrimarySleepButtonNotificationsProxy()
        {
            try
            {
                // Exceptions are swallowed here because an exception escaping a finalizer ends the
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
            // Set before anything is sent, so a later finalizer run does not send a second
            // release.
            mDisposed = true;

            if (mConnectionHandler.IsConnected)
            {
                // The 9 bytes used by calls (int stub id, module byte, int function id) plus one
                // int for the reference count make 13.
                ByteStream data = mConnectionHandler.Allocate(13);
                IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(data.Writer, (int)FunctionID.PRIMARYSLEEPBUTTONNOTIFICATIONS__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(data.Writer, mReferenceCount, mConnectionHandler);
                ByteStream returnData = mConnectionHandler.Send(data, true);
                mConnectionHandler.Free(returnData);
            }
            // Runs even when disconnected, so the local table stops mapping StubId to this proxy
            // either way.
            mConnectionHandler.RemoveProxy(StubId);
        }

        public void IncreaseReferenceCount()
        {
            lock (this) mReferenceCount++;
        }
        public void NotifySleepButtonPressed()
        {
            ByteStream _sendData = mConnectionHandler.Allocate(9);
            IntMarshaller.Encode(_sendData.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(_sendData.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(_sendData.Writer, (int)FunctionID.PRIMARYSLEEPBUTTONNOTIFICATIONS_NOTIFY_SLEEP_BUTTON_PRESSED, mConnectionHandler);
            ByteStream _returnData = mConnectionHandler.Send(_sendData, true);
            mConnectionHandler.Free(_returnData);
            // Keeps the proxy reachable until Send and Free return, so the finalizer cannot
            // release the stub while the call is in flight.
            GC.KeepAlive(this);
        }
    }
}
