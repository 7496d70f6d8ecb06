/*
 * Serves requests for one local IWsdPrintSettings instance on behalf of a remote proxy. Receive
 * reads the module byte and the function id, runs the matching instance method, and returns a
 * reply stream sized exactly for the encoded result. A REMOVE_REF request instead passes the
 * proxy's reference count on to the connection handler. The stub's own count starts at 1.
 * IncreaseReferenceCount raises it, and DecreaseReferenceCount lowers it and returns what remains.
 */
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Peripheralsi
{
    /// <summary>
    /// Client-side end that holds the real instance and answers requests addressed to its id.
    /// </summary>
    internal class WsdPrintSettingsStub : IStub
    {
        /// <summary>
        /// The local object that runs every getter request.
        /// </summary>
        internal IWsdPrintSettings Instance { get; }

        /// <summary>
        /// serial number.
        /// </summary>
        public int Id { get; }

        public object Key { get; }

        /// <summary>
        /// id is the number the marshaller writes to the wire and that proxies put at the front of
        /// their requests.
        /// </summary>
        internal WsdPrintSettingsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IWsdPrintSettings instance)
        {
            mModuleId = ch.GetModuleId("peripheralsi");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        /// <summary>
        /// Returns true for every method id.
        /// </summary>
        public bool LogCall(int methodId) { return true; }

        /// <summary>
        /// Reading starts at the module byte. Each branch reads all of its arguments before freeing
        /// data. The caller gets the reply stream, or null for an unknown function.
        /// </summary>
        public ByteStream Receive(ByteStream data, ConnectionHandler ch)
        {
		    ByteStream returnValue = null;
            ByteMarshaller.Decode(data.Reader, ch); // We don't need to know which module this was for.

            int functionId = IntMarshaller.Decode(data.Reader, ch);
            FunctionID function = (FunctionID)functionId;
            switch (function)
            {
                // The count is read before data is freed. The empty reply acknowledges the removal
                // to the proxy, which waits for it.
                case FunctionID.WSDPRINTSETTINGS__REMOVE_REF:
                    int removeReferenceAmount = IntMarshaller.Decode(data.Reader, ch);
                    DecreaseReferenceCountLocked(removeReferenceAmount);
                    returnValue = ch.Allocate(0);
                    ch.Free(data);
                    break;
                case FunctionID.WSDPRINTSETTINGS_GET_ENABLED:
                    // These requests carry no arguments, so the request is freed before the
                    // instance runs.
                    ch.Free(data);
                    bool getEnabledReturnValue = Instance.GetEnabled();
                    // The size is computed from the returned value, so the reply buffer fits the
                    // encoding exactly.
                    int getEnabledReturnStreamSize = 0;
                    getEnabledReturnStreamSize += BoolMarshaller.SizeOf(getEnabledReturnValue);
                    returnValue = ch.Allocate(getEnabledReturnStreamSize);
                    BoolMarshaller.Encode(returnValue.Writer, getEnabledReturnValue, ch);
                    break;
                case FunctionID.WSDPRINTSETTINGS_GET_META_DATA_VERSION:
                    ch.Free(data);
                    int getMetaDataVersionReturnValue = Instance.GetMetaDataVersion();
                    int getMetaDataVersionReturnStreamSize = 0;
                    getMetaDataVersionReturnStreamSize += IntMarshaller.SizeOf(getMetaDataVersionReturnValue);
                    returnValue = ch.Allocate(getMetaDataVersionReturnStreamSize);
                    IntMarshaller.Encode(returnValue.Writer, getMetaDataVersionReturnValue, ch);
                    break;
                case FunctionID.WSDPRINTSETTINGS_GET_END_POINT_REFERENCE_ADDRESS:
                    ch.Free(data);
                    string getEndPointReferenceAddressReturnValue = Instance.GetEndPointReferenceAddress();
                    int getEndPointReferenceAddressReturnStreamSize = 0;
                    // A string's encoded size depends on its content, so the reply can only be
                    // sized after the call returns.
                    getEndPointReferenceAddressReturnStreamSize += StringMarshaller.SizeOf(getEndPointReferenceAddressReturnValue);
                    returnValue = ch.Allocate(getEndPointReferenceAddressReturnStreamSize);
                    StringMarshaller.Encode(returnValue.Writer, getEndPointReferenceAddressReturnValue, ch);
                    break;
                case FunctionID.WSDPRINTSETTINGS_GET_XADDRESS:
                    ch.Free(data);
                    string getXAddressReturnValue = Instance.GetXAddress();
                    int getXAddressReturnStreamSize = 0;
                    getXAddressReturnStreamSize += StringMarshaller.SizeOf(getXAddressReturnValue);
                    returnValue = ch.Allocate(getXAddressReturnStreamSize);
                    StringMarshaller.Encode(returnValue.Writer, getXAddressReturnValue, ch);
                    break;
                case FunctionID.WSDPRINTSETTINGS_GET_WSD_INSTANCE_ID:
                    ch.Free(data);
                    int getWsdInstanceIdReturnValue = Instance.GetWsdInstanceId();
                    int getWsdInstanceIdReturnStreamSize = 0;
                    getWsdInstanceIdReturnStreamSize += IntMarshaller.SizeOf(getWsdInstanceIdReturnValue);
                    returnValue = ch.Allocate(getWsdInstanceIdReturnStreamSize);
                    IntMarshaller.Encode(returnValue.Writer, getWsdInstanceIdReturnValue, ch);
                    break;
                // Any id not listed here is reported as fatal together with its number, and
                // returnValue stays null.
                default:
                    Dus.Fatal("Unsupported method: " + functionId, "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\peripheralsi.ifcodegen\\generated\\cs2\\peripheralsi\\csharp2\\src\\WsdPrintSettingsStub.cs", 154, "Receive");
		    break;
		}
                return returnValue;
        }

        public void IncreaseReferenceCount()
        {
            mReferenceCount += 1;
        }

        /// <summary>
        /// Example: a count that starts at 1 and has two increments is 3. A REMOVE_REF for 3 brings
        /// it to 0, and 0 is returned.
        /// </summary>
        public int DecreaseReferenceCount(int amount)
        {
            mReferenceCount -= amount;
            // Fires when more references are removed than were counted.
            Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS", "C:\\agent01\\_work\\5\\b\\Release_x64\\interfaces\\InterMediates\\peripheralsi.ifcodegen\\generated\\cs2\\peripheralsi\\csharp2\\src\\WsdPrintSettingsStub.cs", 172, "DecreaseReferenceCount");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // Goes through the connection handler rather than calling DecreaseReferenceCount
            // directly, passing this stub and its interface type.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(IWsdPrintSettings));
        }

        /// <summary>
        /// Starts at 1, the same as the proxy's initial count.
        /// </summary>
        private int mReferenceCount = 1;
        private readonly byte mModuleId;
        private readonly ConnectionHandler mConnection;
        private readonly IInterfaceBrokers mBrokers;
    }
}
