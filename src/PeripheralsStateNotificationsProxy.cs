/*
 * Forwards error-list changes from the server side to a listener behind a stub on the other side.
 * ErrorListChanged sends the stub id, the module byte, the function id and the encoded error list,
 * then frees the reply. References are counted locally and returned together by ReleaseReferences,
 * run directly or by the finalizer if it has not yet run. GC.KeepAlive keeps the finalizer from
 * firing during a send.
 */
using Ixvera.Proglibs.Ipc2;
using System;
using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{
    internal class PeripheralsStateNotificationsProxy : IPeripheralsStateNotifications, IProxy
    {
        public int StubId { get; }
        /// <summary>
        /// Marks the release as done, so the finalizer skips it.
        /// </summary>
        private bool mDisposed;
        /// <summary>
        /// Starts at 1; the whole total is sent in one remove-ref message.
        /// </summary>
        private int mReferenceCount = 1;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        private byte mModuleId;

        internal PeripheralsStateNotificationsProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("peripheralsi");
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~PeripheralsStateNotificationsProxy()
        {
            // Exceptions are dropped because one leaving a finalizer would end the process.
            try
            {
                if(!mDisposed)
                {
                    ReleaseReferences();
                }
            }
            catch (Exception)
            {
                // Suppress exceptions in the destructor
            }
        }

        public void ReleaseReferences()
        {
            // Set first, so the release is not attempted again.
            mDisposed = true;
            
            // When disconnected, only the local proxy entry is removed.
            if (mConnectionHandler.IsConnected)
            {
                // Header plus one int for the reference count.
                ByteStream data = mConnectionHandler.Allocate(FundamentalProperties.FunctionIdSize + FundamentalProperties.StubIdSize + FundamentalProperties.ModuleIdSize + sizeof(int));
                
                IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(data.Writer, (int)FunctionID.PERIPHERALSSTATENOTIFICATIONS__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(data.Writer, mReferenceCount, mConnectionHandler);
                
                ByteStream ret = mConnectionHandler.Send(data, true);
                mConnectionHandler.Free(ret);
            }

            mConnectionHandler.RemoveProxy(StubId);
        }


        public void IncreaseReferenceCount()
        {
            lock (this) 
            {
                mReferenceCount++;
            }
        }


        public void ErrorListChanged(List<Error> errors)
        {
            int sendSize = FundamentalProperties.FunctionIdSize + FundamentalProperties.StubIdSize + FundamentalProperties.ModuleIdSize;
            // The encoded error list adds its own size to the header.
            sendSize += ErrorListMarshaller.SizeOf(errors);
            ByteStream toSend = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.PERIPHERALSSTATENOTIFICATIONS_ERROR_LIST_CHANGED, mConnectionHandler);
            ErrorListMarshaller.Encode(toSend.Writer, errors, mConnectionHandler, mBrokers);

            ByteStream result = mConnectionHandler.Send(toSend, true);
            // Nothing is read from the reply, so it is freed without a check.
            mConnectionHandler.Free(result);
            // Keeps the proxy reachable until the send returns.
            GC.KeepAlive(this);
        }
    }
}
