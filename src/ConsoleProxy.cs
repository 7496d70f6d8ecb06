/*
 * Stands in for a console object on the other side of the connection, turning each IConsole call
 * into one request and waiting for its reply. Every request starts with the stub id, the module
 * byte and a function id, followed by any encoded arguments. Calls with a result decode it from
 * the reply, and the others only free the reply. References given to the proxy are counted and
 * handed back in one remove-ref message from ReleaseReferences, run directly or by the finalizer.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
using System;

namespace Ixvera.IFace.Peripheralsi
{
    /// <summary>
    /// Console service
    /// Provides methods for manging the consoles that can be attached to the controller
    /// </summary>
    internal class ConsoleProxy : IConsole, IProxy
    {
        /// <summary>
        /// Id of the stub on the other side that every request is addressed to.
        /// </summary>
        public int StubId { get; }
        /// <summary>
        /// Set once ReleaseReferences has run, so the finalizer does not send a second release.
        /// </summary>
        private bool mDisposed;
        /// <summary>
        /// Starts at 1 for the reference that created this proxy; IncreaseReferenceCount adds to
        /// it, and ReleaseReferences sends the total.
        /// </summary>
        private int mReferenceCount = 1;
        private ConnectionHandler mConnectionHandler;
        private readonly IInterfaceBrokers mBrokers;
        /// <summary>
        /// Module byte looked up once for "peripheralsi" and written into every request.
        /// </summary>
        private byte mModuleId;

        internal ConsoleProxy(int stubId, ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
        {
            StubId = stubId;
            mConnectionHandler = connectionHandler;
            mBrokers = brokers;
            mModuleId = mConnectionHandler.GetModuleId("peripheralsi");
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ConsoleProxy()
        {
            // Exceptions are swallowed because one escaping a finalizer would end the process.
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

        /// <summary>
        /// Gives back all references in one message: with a count of 3, the stub is told to drop 3
        /// at once.
        /// </summary>
        public void ReleaseReferences()
        {
            // Set before sending, so a finalizer running later sees the release as done even if
            // the send throws.
            mDisposed = true;
            
            // With the connection gone, no message is sent, but the proxy is still removed from
            // the handler below.
            if (mConnectionHandler.IsConnected)
            {
                // Room for the header plus one int carrying the reference count.
                ByteStream data = mConnectionHandler.Allocate(FundamentalProperties.FunctionIdSize + FundamentalProperties.StubIdSize + FundamentalProperties.ModuleIdSize + sizeof(int));
                
                IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
                ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
                IntMarshaller.Encode(data.Writer, (int)FunctionID.CONSOLE__REMOVE_REF, mConnectionHandler);
                IntMarshaller.Encode(data.Writer, mReferenceCount, mConnectionHandler);
                
                ByteStream ret = mConnectionHandler.Send(data, true);
                mConnectionHandler.Free(ret);
            }

            mConnectionHandler.RemoveProxy(StubId);
        }


        public void IncreaseReferenceCount()
        {
            // Locks this proxy so concurrent increments are not lost.
            lock (this) 
            {
                mReferenceCount++;
            }
        }


        public ConsoleAttributes GetAttributes()
        {
            // A header-only request, since this method has no arguments.
            int sendSize = FundamentalProperties.FunctionIdSize + FundamentalProperties.StubIdSize + FundamentalProperties.ModuleIdSize;
            ByteStream toSend = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.CONSOLE_GET_ATTRIBUTES, mConnectionHandler);

            ByteStream result = mConnectionHandler.Send(toSend, true);
            // A null reply means the connection dropped; because a result is needed, that is
            // asserted rather than passed over.
            Dus.Assert(result != null, "The connection was lost unexpectedly during method call but 'Console.GetAttributes' has a return value or out params!");
            ConsoleAttributes returnValue = ConsoleAttributesMarshaller.Decode(result.Reader, mConnectionHandler, mBrokers);
            mConnectionHandler.Free(result);
            // Keeps this proxy reachable until the reply is handled, so its finalizer cannot
            // release the stub in the middle of the call.
            GC.KeepAlive(this);
            return returnValue;
        }


        public void SetAttributes(ConsoleAttributes attributes)
        {
            int sendSize = FundamentalProperties.FunctionIdSize + FundamentalProperties.StubIdSize + FundamentalProperties.ModuleIdSize;
            // The encoded attributes add their own size to the header.
            sendSize += ConsoleAttributesMarshaller.SizeOf(attributes);
            ByteStream toSend = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.CONSOLE_SET_ATTRIBUTES, mConnectionHandler);
            ConsoleAttributesMarshaller.Encode(toSend.Writer, attributes, mConnectionHandler, mBrokers);

            ByteStream result = mConnectionHandler.Send(toSend, true);
            // No result is expected, so the reply is freed without a null check.
            mConnectionHandler.Free(result);
            GC.KeepAlive(this);
        }


        public void AutoAdjust()
        {
            int sendSize = FundamentalProperties.FunctionIdSize + FundamentalProperties.StubIdSize + FundamentalProperties.ModuleIdSize;
            ByteStream toSend = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.CONSOLE_AUTO_ADJUST, mConnectionHandler);

            ByteStream result = mConnectionHandler.Send(toSend, true);
            mConnectionHandler.Free(result);
            GC.KeepAlive(this);
        }


        public int GetVersion()
        {
            int sendSize = FundamentalProperties.FunctionIdSize + FundamentalProperties.StubIdSize + FundamentalProperties.ModuleIdSize;
            ByteStream toSend = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.CONSOLE_GET_VERSION, mConnectionHandler);

            ByteStream result = mConnectionHandler.Send(toSend, true);
            Dus.Assert(result != null, "The connection was lost unexpectedly during method call but 'Console.GetVersion' has a return value or out params!");
            // The reply holds only the int result.
            int returnValue = IntMarshaller.Decode(result.Reader, mConnectionHandler);
            mConnectionHandler.Free(result);
            GC.KeepAlive(this);
            return returnValue;
        }


        public int GetModel()
        {
            int sendSize = FundamentalProperties.FunctionIdSize + FundamentalProperties.StubIdSize + FundamentalProperties.ModuleIdSize;
            ByteStream toSend = mConnectionHandler.Allocate(sendSize);
            IntMarshaller.Encode(toSend.Writer, StubId, mConnectionHandler);
            ByteMarshaller.Encode(toSend.Writer, mModuleId, mConnectionHandler);
            IntMarshaller.Encode(toSend.Writer, (int)FunctionID.CONSOLE_GET_MODEL, mConnectionHandler);

            ByteStream result = mConnectionHandler.Send(toSend, true);
            Dus.Assert(result != null, "The connection was lost unexpectedly during method call but 'Console.GetModel' has a return value or out params!");
            int returnValue = IntMarshaller.Decode(result.Reader, mConnectionHandler);
            mConnectionHandler.Free(result);
            GC.KeepAlive(this);
            return returnValue;
        }
    }
}
