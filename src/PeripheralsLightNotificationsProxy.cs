/*
 * Forwards light-change notifications from the server side to a listener behind a stub on the
 * other side. LightsChanged sends the stub id, the module byte, the function id and the encoded
 * light list, then frees the reply. References are counted locally and returned together by
 * ReleaseReferences, run directly or by the finalizer if it has not yet run. GC.KeepAlive keeps
 * the finalizer from firing during a send.
 */
using Ixvera.Proglibs.Ipc2;
using System;
using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{
    internal class PeripheralsLightNotificationsProxy : IPeripheralsLightNotifications, IProxy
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

        internal PeripheralsLightNotificationsProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("peripheralsi");
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~PeripheralsLightNotificationsProxy()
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
                IntMarshaller.Encode(data.Writer, (int)FunctionID.PERIPHERALSLIGHTNOTIFICATIONS__REMOVE_REF, mConnectionHandler);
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


        public void LightsChanged(List<LightUpdate> lights)
        {
            int sendSize = FundamentalProperties.FunctionIdSize + FundamentalProperties.StubIdSize + FundamentalProperties.ModuleIdSize;
            // The encoded list adds its own size to the header.
            sendSize += LightUpdatesMarshaller.SizeOf(lights);
            ByteStream toSend = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.PERIPHERALSLIGHTNOTIFICATIONS_LIGHTS_CHANGED, mConnectionHandler);
            LightUpdatesMarshaller.Encode(toSend.Writer, lights, mConnectionHandler, mBrokers);

            ByteStream result = mConnectionHandler.Send(toSend, true);
            // Nothing is read from the reply, so it is freed without a check.
            mConnectionHandler.Free(result);
            // Keeps the proxy reachable until the send returns.
            GC.KeepAlive(this);
        }
    }
}
