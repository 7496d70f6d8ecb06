/*
 * Takes requests addressed to one stub id and dispatches them on the function id, either dropping
 * references or calling NotifySleepButtonPressed on the wrapped instance; both replies are empty
 * buffers. The count starts at 1 for the reference that created the stub. A remove-ref request
 * lowers it through the connection handler's DecreaseStubReferenceCount rather than directly.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
namespace Ixvera.IFace.Peripheralsi
{
    /// <summary>
    /// Client-side end that decodes incoming messages and forwards them to the local
    /// IPrimarySleepButtonNotifications instance.
    /// </summary>
    class PrimarySleepButtonNotificationsStub : IStub
    {
        private int mReferenceCount = 1;
        private readonly byte mModuleId;
        internal PrimarySleepButtonNotificationsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPrimarySleepButtonNotifications instance)
        {
            mModuleId = ch.GetModuleId("peripheralsi");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal IPrimarySleepButtonNotifications Instance { get; private set; }

        public int Id { get; private set; }

        public object Key { get; private set; }

        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        public bool LogCall(int methodId)
        {
            // Every method id is logged.
            return true;
        }

        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream _retData = null;
            /*moduleid*/ByteMarshaller.Decode(data.Reader, ch);
            int functionId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID fId = (FunctionID)functionId;
            switch (fId)
            {
                case FunctionID.PRIMARYSLEEPBUTTONNOTIFICATIONS__REMOVE_REF:
                    {
                        // This is the proxy's whole count, for example 3 after two
                        // IncreaseReferenceCount calls on a proxy that started at 1.
                        int amount = IntMarshaller.Decode(data.Reader, ch);
                        DecreaseReferenceCountLocked(amount);

                        _retData = ch.Allocate(0);
                        // Freed only after amount has been decoded from it.
                        ch.Free(data);
                        break;
                    }
                case FunctionID.PRIMARYSLEEPBUTTONNOTIFICATIONS_NOTIFY_SLEEP_BUTTON_PRESSED:
                    {
                        // The call carries no arguments, so the request can be freed before the
                        // instance runs.
                        ch.Free(data);
                        Instance.NotifySleepButtonPressed();
                        _retData = ch.Allocate(0);

                        break;
                    }
                default:
                    // An unknown id leaves _retData null as the return value.
                    Dus.Fatal($@"Unsupported method: {functionId}");
                    break;
            }
            return _retData;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount++;
        }

        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            // With a count of 3, an amount of 3 returns 0, while an amount of 4 fails this
            // assertion.
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IPrimarySleepButtonNotifications));
        }
    }
}
