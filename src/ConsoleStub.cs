/*
 * Receives requests addressed to one local IConsole and replays them on that instance. Receive
 * reads the module byte and the function id, decodes any arguments, frees the request, calls the
 * instance and returns a reply. The reply holds the encoded result, or is empty for void calls. A
 * remove-ref request passes its count to the connection handler instead of changing the count
 * here.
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
    internal class ConsoleStub : IStub
    {
        /// <summary>
        /// Id that proxies address; Key is the object this stub was made for.
        /// </summary>
        public int Id { get; }
        public object Key { get; }
        /// <summary>
        /// Starts at 1 for the reference that created the stub.
        /// </summary>
        private int mReferenceCount = 1;
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;

        internal ConsoleStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IConsole instance)
        {
            mModuleId = ch.GetModuleId("peripheralsi");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }


        /// <summary>
        /// The local console that every call is forwarded to.
        /// </summary>
        internal IConsole Instance { get; }


        /// <summary>
        /// Every method id is reported as loggable.
        /// </summary>
        public bool LogCall(int methodId)
        {
            return true;
        }


        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream toSend = null;
            // Reads the module byte without checking it; the stub id that the proxy writes first
            // is not read here.
            ByteMarshaller.Decode(data.Reader, ch);
            int method = IntMarshaller.Decode(data.Reader, ch);
            FunctionID functionId = (FunctionID)method;

            switch (functionId)
            {
                case FunctionID.CONSOLE__REMOVE_REF:
                {
                    // The proxy sends its whole count, so one message can drop several references.
                    int refCount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(refCount);
                    toSend = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }

                case FunctionID.CONSOLE_GET_ATTRIBUTES:
                {
                    // There are no arguments to read, so the request is freed before the call.
                    ch.Free(data);
                    ConsoleAttributes returnValue = Instance.GetAttributes();
                    int size = 0;
                    // The reply is sized for the result alone.
                    size += ConsoleAttributesMarshaller.SizeOf(returnValue);
                    toSend = ch.Allocate(size);
                    ConsoleAttributesMarshaller.Encode(toSend.Writer, returnValue, ch, mBrokers);
                    break;
                }

                case FunctionID.CONSOLE_SET_ATTRIBUTES:
                {
                    // Arguments are decoded before the request is freed, since the reader reads
                    // from that buffer.
                    ConsoleAttributes attributes = ConsoleAttributesMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);

                    Instance.SetAttributes(attributes);
                    // For a void call, an empty reply serves as the acknowledgement.
                    toSend = ch.Allocate(0);
                    break;
                }

                case FunctionID.CONSOLE_AUTO_ADJUST:
                {
                    ch.Free(data);
                    Instance.AutoAdjust();
                    toSend = ch.Allocate(0);
                    break;
                }

                case FunctionID.CONSOLE_GET_VERSION:
                {
                    ch.Free(data);
                    int returnValue = Instance.GetVersion();
                    int size = 0;
                    size += IntMarshaller.SizeOf(returnValue);
                    toSend = ch.Allocate(size);
                    IntMarshaller.Encode(toSend.Writer, returnValue, ch);
                    break;
                }

                case FunctionID.CONSOLE_GET_MODEL:
                {
                    ch.Free(data);
                    int returnValue = Instance.GetModel();
                    int size = 0;
                    size += IntMarshaller.SizeOf(returnValue);
                    toSend = ch.Allocate(size);
                    IntMarshaller.Encode(toSend.Writer, returnValue, ch);
                    break;
                }

                default:
                {
                    // An id not covered by the switch is treated as fatal.
                    Dus.Fatal("Unsupported method: " + method);
                    break;
                }
            }

            return toSend;
        }


        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }


        /// <summary>
        /// Subtracts and returns what remains; for example, 3 minus 3 leaves 0, and going below
        /// zero trips the assert.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }


        /// <summary>
        /// Passes the decrement to the connection handler with the IConsole type, rather than
        /// touching mReferenceCount here.
        /// </summary>
        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IConsole));
        }
    }
}
