/*
 * Receives light notifications for one local listener and calls it. Receive skips the module byte
 * and reads the function id. It then either decodes the light list and calls LightsChanged, or
 * passes a remove-ref count to the connection handler. Both paths reply with an empty stream.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{
    /// <summary>
    /// Client-side end that passes light notifications to one local IPeripheralsLightNotifications
    /// instance.
    /// </summary>
    internal class PeripheralsLightNotificationsStub : IStub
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

        internal PeripheralsLightNotificationsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPeripheralsLightNotifications instance)
        {
            mModuleId = ch.GetModuleId("peripheralsi");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }


        internal IPeripheralsLightNotifications Instance { get; }


        public bool LogCall(int methodId)
        {
            // Every method id is reported as loggable.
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
                case FunctionID.PERIPHERALSLIGHTNOTIFICATIONS__REMOVE_REF:
                {
                    // The proxy sends its whole count, so one message can drop several references.
                    int refCount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(refCount);
                    toSend = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }

                case FunctionID.PERIPHERALSLIGHTNOTIFICATIONS_LIGHTS_CHANGED:
                {
                    // Decoded before the request is freed, since the reader reads from that
                    // buffer.
                    List<LightUpdate> lights = LightUpdatesMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);

                    Instance.LightsChanged(lights);
                    // An empty reply acknowledges the notification.
                    toSend = ch.Allocate(0);
                    break;
                }

                default:
                {
                    // Any other function id is fatal.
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


        public int DecreaseReferenceCount(int amount)
        {
            // For example, 2 minus 2 leaves 0; going below zero trips the assert.
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }


        private void DecreaseReferenceCountLocked(int amount)
        {
            // The decrement goes through the connection handler with the interface type, rather
            // than changing mReferenceCount here.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IPeripheralsLightNotifications));
        }
    }
}
