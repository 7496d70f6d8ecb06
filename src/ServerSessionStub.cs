/*
 * Dispatches requests for a local IServerSession by function id. Each case decodes its arguments,
 * frees the request buffer, calls the matching method on Instance and returns a reply stream.
 * Observer and client arguments arrive as ids, and their marshallers resolve them into a proxy or
 * a local instance depending on the side. Only RegisterConsoleObserver writes a value into its
 * reply; the rest reply with an empty stream. An unknown function id is fatal.
 */
namespace Ixvera.IFace.Peripheralsi
{
internal class ServerSessionStub : Ixvera.Proglibs.Ipc2.IStub
{
    private readonly byte mModuleId;
    private readonly Ixvera.Proglibs.Ipc2.ConnectionHandler mConnection;
    private readonly IInterfaceBrokers mBrokers;
    private int mReferenceCount = 1;

    internal ServerSessionStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers, IServerSession instance)
    {
        mModuleId = ch.GetModuleId("peripheralsi");
        Key = key;
        Id = id;
        mConnection = ch;
        mBrokers = brokers;
        Instance = instance;
    }

    internal IServerSession Instance { get; }

    public int Id { get; }
    public object Key { get; }

    public bool LogCall(int methodId)
    {
        // Every method id is reported as loggable.
        return true;
    }

    public Ixvera.Proglibs.Ipc2.ByteStream Receive(Ixvera.Proglibs.Ipc2.ByteStream data, Ixvera.Proglibs.Ipc2.ConnectionHandler ch)
    {
        Ixvera.Proglibs.Ipc2.ByteStream result = null;

        // The module id byte is skipped. The stub id is not read here, so the reader must already
        // be past it.
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Decode(data.Reader, ch);
        int methodId = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
        var methodType = (FunctionID)methodId;
        switch (methodType)
        {
            case FunctionID.SERVERSESSION__REMOVE_REF:
            {
                // The count the proxy accumulated, released in one step.
                int amount = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
                DecreaseReferenceCountLocked(amount);
                result = ch.Allocate(0);
                ch.Free(data);
            }
            break;
            case FunctionID.SERVERSESSION_REGISTER_BUTTONS_OBSERVER:
            {
                // For the buttons marshaller on the server side, decoding yields a proxy for the
                // caller's stub, which the instance then holds.
                IButtonNotifications observer = Ixvera.IFace.Peripheralsi.ButtonNotificationsMarshaller.Decode(data.Reader, ch, mBrokers);

                // The request is freed before the instance runs, so the buffer is not held during
                // the call.
                ch.Free(data);

                Instance.RegisterButtonsObserver(observer);

                result = ch.Allocate(0);
            }
            break;
            case FunctionID.SERVERSESSION_BUTTON_PRESSED:
            {
                Button button = Ixvera.IFace.Peripheralsi.ButtonMarshaller.Decode(data.Reader, ch);

                ch.Free(data);

                Instance.ButtonPressed(button);

                result = ch.Allocate(0);
            }
            break;
            case FunctionID.SERVERSESSION_SET_LIGHTS:
            {
                // Decoded with the brokers, matching the proxy side that encoded the list with
                // them.
                System.Collections.Generic.List<LightUpdate> lights = Ixvera.IFace.Peripheralsi.LightUpdatesMarshaller.Decode(data.Reader, ch, mBrokers);

                ch.Free(data);

                Instance.SetLights(lights);

                result = ch.Allocate(0);
            }
            break;
            case FunctionID.SERVERSESSION_SET_POWER:
            {
                bool on = Ixvera.Proglibs.Ipc2.BoolMarshaller.Decode(data.Reader, ch);

                ch.Free(data);

                Instance.SetPower(on);

                result = ch.Allocate(0);
            }
            break;
            case FunctionID.SERVERSESSION_SET_ENGINE_POWER:
            {
                bool on = Ixvera.Proglibs.Ipc2.BoolMarshaller.Decode(data.Reader, ch);

                ch.Free(data);

                Instance.SetEnginePower(on);

                result = ch.Allocate(0);
            }
            break;
            case FunctionID.SERVERSESSION_SET_BUZZER:
            {
                bool enable = Ixvera.Proglibs.Ipc2.BoolMarshaller.Decode(data.Reader, ch);

                ch.Free(data);

                Instance.SetBuzzer(enable);

                result = ch.Allocate(0);
            }
            break;
            case FunctionID.SERVERSESSION_SET_TOUCH_SCREEN:
            {
                bool on = Ixvera.Proglibs.Ipc2.BoolMarshaller.Decode(data.Reader, ch);

                ch.Free(data);

                Instance.SetTouchScreen(on);

                result = ch.Allocate(0);
            }
            break;
            case FunctionID.SERVERSESSION_REGISTER_CONSOLE_OBSERVER:
            {
                // There are no arguments, so the request is freed straight away.
                ch.Free(data);

                Ixvera.IFace.Peripheralsi.IConsole _result = Instance.RegisterConsoleObserver();

                int resultSize = 0;
                // The reply is sized by the marshaller so that it holds exactly the encoded
                // console reference.
                resultSize += Ixvera.IFace.Peripheralsi.ConsoleMarshaller.SizeOf(_result);
                result = ch.Allocate(resultSize);
                // The returned console is written through the connection handler and brokers,
                // matching the proxy's ConsoleMarshaller.Decode.
                Ixvera.IFace.Peripheralsi.ConsoleMarshaller.Encode(result.Writer, _result, ch, mBrokers);
            }
            break;
            case FunctionID.SERVERSESSION_REGISTER_PERIPHERALS_STATE_OBSERVER:
            {
                IPeripheralsStateNotifications client = Ixvera.IFace.Peripheralsi.PeripheralsStateNotificationsMarshaller.Decode(data.Reader, ch, mBrokers);

                ch.Free(data);

                Instance.RegisterPeripheralsStateObserver(client);

                result = ch.Allocate(0);
            }
            break;
            case FunctionID.SERVERSESSION_REGISTER_PRIMARY_SOFTSWITCH_OBSERVER:
            {
                IPrimarySleepButtonNotifications observer = Ixvera.IFace.Peripheralsi.PrimarySleepButtonNotificationsMarshaller.Decode(data.Reader, ch, mBrokers);

                ch.Free(data);

                Instance.RegisterPrimarySoftswitchObserver(observer);

                result = ch.Allocate(0);
            }
            break;
            case FunctionID.SERVERSESSION_REGISTER_LIGHTS_STATE_OBSERVER:
            {
                IPeripheralsLightNotifications client = Ixvera.IFace.Peripheralsi.PeripheralsLightNotificationsMarshaller.Decode(data.Reader, ch, mBrokers);

                ch.Free(data);

                Instance.RegisterLightsStateObserver(client);

                result = ch.Allocate(0);
            }
            break;
            case FunctionID.SERVERSESSION_UNREGISTER_CLIENT:
            {
                // No arguments to decode before the call.
                ch.Free(data);

                Instance.UnregisterClient();

                result = ch.Allocate(0);
            }
            break;
            default:
                // An unknown id is fatal, and result stays null.
                Ixvera.Proglibs.Dus.Dus.Fatal("Unsupported method: " + methodId, "DUS", @"C:\agent01\_work\5\b\Release_x64\interfaces\InterMediates\peripheralsi.ifcodegen\generated\cs2\peripheralsi\csharp2\src\ServerSessionStub.cs", 259, "Receive");
                break;
        }

        return result;
    }

    public void IncreaseReferenceCount()
    {
        mReferenceCount++;
    }

    public int DecreaseReferenceCount(int amount)
    {
        // A count of 1 plus two increments is 3. A release of 3 returns 0, and anything larger
        // fails the assertion.
        mReferenceCount -= amount;
        Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS", @"C:\agent01\_work\5\b\Release_x64\interfaces\InterMediates\peripheralsi.ifcodegen\generated\cs2\peripheralsi\csharp2\src\ServerSessionStub.cs", 277, "DecreaseReferenceCount");
        return mReferenceCount;
    }

    private void DecreaseReferenceCountLocked(int amount)
    {
        // The change goes through the connection handler, along with the interface type, instead
        // of adjusting the count directly.
        mConnection.DecreaseStubReferenceCount(this, amount, typeof(Ixvera.IFace.Peripheralsi.IServerSession));
    }
}
}
