/*
 * Server-side dispatcher for one IPeripherals implementation. It receives requests, decodes their
 * arguments, calls the implementation and encodes any result into a reply buffer. It also answers
 * CONNECT by returning a reference to the implementation together with its version string.
 * REMOVE_REF requests are applied to its reference count through the connection.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;


namespace Ixvera.IFace.Peripheralsi
{
    class PeripheralsStub : IStub
    {
        /// <summary>
        /// Starts at 1 and must not go negative; DecreaseReferenceCount asserts this.
        /// </summary>
        private int mReferenceCount = 1;
        
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
        private const string SERVER_VERSION = "6.2.0";
        
        internal IPeripherals Instance { get; }
        public int Id { get; }
        public object Key { get; }
        internal PeripheralsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPeripherals instance)
        {
            mModuleId = ch.GetModuleId("peripheralsi");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }        
        public bool LogCall(int methodId)
        {
            return true;
        }
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
            ByteStream result = null;
            // The module id byte is read and discarded; the function id that follows selects the
            // case.
            ByteMarshaller.Decode(data.Reader, ch);
            int methodID = IntMarshaller.Decode(data.Reader, ch);
            FunctionID funcId = (FunctionID)methodID;
            switch (funcId)
            {
                case FunctionID.PERIPHERALS__CONNECT:
                {
                    int sizeOf = 0;
                    sizeOf += PeripheralsMarshaller.SizeOf(Instance);
                    sizeOf += StringMarshaller.SizeOf(SERVER_VERSION);
                    result = ch.Allocate(sizeOf);
                    // The request carries no arguments, so its buffer can be freed before the
                    // reply is written.
                    ch.Free(data);
                    // Instance goes through the server branch of the marshaller and is written as
                    // a stub id, which the client decodes into its root proxy.
                    PeripheralsMarshaller.Encode(result.Writer, Instance, ch, mBrokers);
                    StringMarshaller.Encode(result.Writer, SERVER_VERSION, ch);
                    break;
                }
                case FunctionID.PERIPHERALS__REMOVE_REF:
                {
                    int amount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(amount);
                    // An empty reply buffer is returned rather than null.
                    result = ch.Allocate(0);
                    ch.Free(data);
                    break;
                }
                case FunctionID.PERIPHERALS_REGISTER_CLIENT:
                {
                    string name = StringMarshaller.Decode(data.Reader, ch);
                    // Arguments are fully decoded before the request buffer is freed, and it is
                    // freed before the implementation runs, so the buffer is not held during the
                    // call.
                    ch.Free(data);
                    IServerSession returnValue = Instance.RegisterClient(name);
                    int sizeOf = 0;
                    // The reply size depends on the returned session, so allocation comes after
                    // the call here, unlike in the CONNECT case.
                    sizeOf += ServerSessionMarshaller.SizeOf(returnValue);
                    result = ch.Allocate(sizeOf);
                    ServerSessionMarshaller.Encode(result.Writer, returnValue, ch, mBrokers);
                    break;
                }
                case FunctionID.PERIPHERALS_REGISTER_SNMP_SETTINGS:
                {
                    string name = StringMarshaller.Decode(data.Reader, ch);
                    ISnmpSettings client = SnmpSettingsMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.RegisterSnmpSettings(name, client);
                    result = ch.Allocate(0);
                    break;
                }
                case FunctionID.PERIPHERALS_UNREGISTER_SNMP_SETTINGS:
                {
                    ISnmpSettings client = SnmpSettingsMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.UnregisterSnmpSettings(client);
                    result = ch.Allocate(0);
                    break;
                }
                case FunctionID.PERIPHERALS_REGISTER_WSD_SETTINGS:
                {
                    string name = StringMarshaller.Decode(data.Reader, ch);
                    IWsdPrintSettings client = WsdPrintSettingsMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.RegisterWsdSettings(name, client);
                    result = ch.Allocate(0);
                    break;
                }
                case FunctionID.PERIPHERALS_UNREGISTER_WSD_SETTINGS:
                {
                    IWsdPrintSettings client = WsdPrintSettingsMarshaller.Decode(data.Reader, ch, mBrokers);
                    ch.Free(data);
                    Instance.UnregisterWsdSettings(client);
                    result = ch.Allocate(0);
                    break;
                }
                default:
                    // Any other function id is fatal; if Dus.Fatal returns, result stays null.
                    Dus.Fatal("Unsupported method: " + methodID);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Not locked here. Adjustments go through the connection (see
        /// DecreaseReferenceCountLocked), which is expected to serialize them.
        /// </summary>
        public void IncreaseReferenceCount()
        {
            ++mReferenceCount;
        }
        /// <summary>
        /// Example: a count of 3 and an amount of 3 gives 0; an amount of 4 would give -1 and trip
        /// the assert. The new count is returned to the caller.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }
        
        void DecreaseReferenceCountLocked(int amount)
        {
            // The connection performs the decrement, and it is given this stub, the amount and the
            // interface type.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IPeripherals));
        }
    }
}
