/*
 * Serves ISnmpSettings calls that arrive for one stub id. Receive reads the module id and function
 * id, then either lowers the reference count through the connection handler or calls the matching
 * getter on the wrapped instance. For a getter it sizes a reply with the marshaller's SizeOf,
 * allocates that much and encodes the result into it. The proxy decodes each reply with the same
 * marshaller type, so an encoder and its decoder must change together.
 */
using System.Collections.Generic;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;
namespace Ixvera.IFace.Peripheralsi
{
    /// <summary>
    /// Client-side end for ISnmpSettings: decodes the function id and answers with the encoded
    /// result of the local instance.
    /// </summary>
    class SnmpSettingsStub : IStub
    {
        /// <summary>
        /// Starts at 1 for the reference that created the stub. IncreaseReferenceCount raises it,
        /// and remove-ref requests lower it.
        /// </summary>
        private int mReferenceCount = 1;
        private readonly byte mModuleId;
        internal SnmpSettingsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISnmpSettings instance)
        {
            mModuleId = ch.GetModuleId("peripheralsi");
            Key = key;
            Id = id;
            mConnection = ch;
            mBrokers = brokers;
            Instance = instance;
        }

        internal ISnmpSettings Instance { get; private set; }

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
                case FunctionID.SNMPSETTINGS__REMOVE_REF:
                    {
                        // The amount is the proxy's whole count, so one message can drop several
                        // references.
                        int amount = IntMarshaller.Decode(data.Reader, ch);
                        DecreaseReferenceCountLocked(amount);

                        // The proxy only frees this empty reply and reads nothing from it.
                        _retData = ch.Allocate(0);
                        ch.Free(data);
                        break;
                    }
                case FunctionID.SNMPSETTINGS_GET_ENABLED:
                    {
                        // The getters take no arguments, so the request is freed before the
                        // instance is called.
                        ch.Free(data);
                        bool returnValue = Instance.GetEnabled();
                        int _size = 0;
                        // The reply is sized from the actual value, because Allocate needs the
                        // size before anything is encoded.
                        _size += BoolMarshaller.SizeOf(returnValue);
                        _retData = ch.Allocate(_size);
                        BoolMarshaller.Encode(_retData.Writer, returnValue, ch);
                        break;
                    }
                case FunctionID.SNMPSETTINGS_GET_JOB_MIB_ENABLED:
                    {
                        ch.Free(data);
                        // Same order as GetEnabled: free, call, size, allocate, encode.
                        bool returnValue = Instance.GetJobMibEnabled();
                        int _size = 0;
                        _size += BoolMarshaller.SizeOf(returnValue);
                        _retData = ch.Allocate(_size);
                        BoolMarshaller.Encode(_retData.Writer, returnValue, ch);
                        break;
                    }
                case FunctionID.SNMPSETTINGS_GET_V1_V2C_ENABLED:
                    {
                        ch.Free(data);
                        bool returnValue = Instance.GetV1V2cEnabled();
                        int _size = 0;
                        _size += BoolMarshaller.SizeOf(returnValue);
                        _retData = ch.Allocate(_size);
                        // The proxy decodes this with BoolMarshaller.Decode.
                        BoolMarshaller.Encode(_retData.Writer, returnValue, ch);
                        break;
                    }
                case FunctionID.SNMPSETTINGS_GET_V1_V2C_WRITE_ACCESS_ENABLED:
                    {
                        ch.Free(data);
                        // Each case declares its own locals inside braces, so returnValue and
                        // _size can be reused.
                        bool returnValue = Instance.GetV1V2cWriteAccessEnabled();
                        int _size = 0;
                        _size += BoolMarshaller.SizeOf(returnValue);
                        _retData = ch.Allocate(_size);
                        BoolMarshaller.Encode(_retData.Writer, returnValue, ch);
                        break;
                    }
                case FunctionID.SNMPSETTINGS_GET_V1_V2C_COMMUNITIES:
                    {
                        ch.Free(data);
                        List<Community> returnValue = Instance.GetV1V2cCommunities();
                        int _size = 0;
                        // The list size depends on its contents, so it is measured before
                        // allocating.
                        _size += CommunitiesMarshaller.SizeOf(returnValue);
                        _retData = ch.Allocate(_size);
                        // Gets mBrokers, matching the proxy's CommunitiesMarshaller.Decode, which
                        // is given its brokers.
                        CommunitiesMarshaller.Encode(_retData.Writer, returnValue, ch, mBrokers);
                        break;
                    }
                case FunctionID.SNMPSETTINGS_GET_AUTHORISATIONS:
                    {
                        ch.Free(data);
                        List<Authorisation> returnValue = Instance.GetAuthorisations();
                        int _size = 0;
                        _size += AuthorisationsMarshaller.SizeOf(returnValue);
                        _retData = ch.Allocate(_size);
                        // Encoded with AuthorisationsMarshaller, so the proxy's decoder reads the
                        // same layout.
                        AuthorisationsMarshaller.Encode(_retData.Writer, returnValue, ch, mBrokers);
                        break;
                    }
                case FunctionID.SNMPSETTINGS_GET_V3_ENGINE_ID:
                    {
                        ch.Free(data);
                        string returnValue = Instance.GetV3EngineId();
                        int _size = 0;
                        // The string's encoded size comes from StringMarshaller.SizeOf before
                        // allocation.
                        _size += StringMarshaller.SizeOf(returnValue);
                        _retData = ch.Allocate(_size);
                        StringMarshaller.Encode(_retData.Writer, returnValue, ch);
                        break;
                    }
                case FunctionID.SNMPSETTINGS_GET_IXVERA_MIB_ENABLED:
                    {
                        ch.Free(data);
                        bool returnValue = Instance.GetIxveraMibEnabled();
                        int _size = 0;
                        _size += BoolMarshaller.SizeOf(returnValue);
                        _retData = ch.Allocate(_size);
                        // Same single-bool reply as the other flag getters.
                        BoolMarshaller.Encode(_retData.Writer, returnValue, ch);
                        break;
                    }
                case FunctionID.SNMPSETTINGS_GET_CANON_MIB_ENABLED:
                    {
                        ch.Free(data);
                        bool returnValue = Instance.GetCanonMibEnabled();
                        int _size = 0;
                        _size += BoolMarshaller.SizeOf(returnValue);
                        _retData = ch.Allocate(_size);
                        // The encoder must match what the proxy decodes for this function id.
                        BoolMarshaller.Encode(_retData.Writer, returnValue, ch);
                        break;
                    }
                case FunctionID.SNMPSETTINGS_GET_PPM_PPG_MIB_ENABLED:
                    {
                        ch.Free(data);
                        bool returnValue = Instance.GetPpmPpgMibEnabled();
                        int _size = 0;
                        _size += BoolMarshaller.SizeOf(returnValue);
                        _retData = ch.Allocate(_size);
                        // The last getter case follows the same free, call, size, encode order.
                        BoolMarshaller.Encode(_retData.Writer, returnValue, ch);
                        break;
                    }
                default:
                    // Any function id without a case ends here, and _retData stays null.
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
            // For example, a count of 3 and an amount of 3 returns 0, while an amount of 4 fails
            // this assertion.
            Dus.Assert(mReferenceCount >= 0, "Negative reference count");
            return mReferenceCount;
        }

        private void DecreaseReferenceCountLocked(int amount)
        {
            // Passes this stub and the interface type to the connection handler instead of
            // changing mReferenceCount here.
            mConnection.DecreaseStubReferenceCount(this, amount, typeof(ISnmpSettings));
        }
    }
}
