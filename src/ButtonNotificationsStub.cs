/*
 * Receives requests for a local IButtonNotifications instance and dispatches them by function id.
 * A button notification is decoded and passed to Instance. A reference release lowers the stub's
 * count through the connection handler. Each handled request gets an empty reply stream. The stub
 * starts with one reference, and its count is asserted never to go below zero.
 */
namespace Ixvera.IFace.Peripheralsi
{
internal class ButtonNotificationsStub : Ixvera.Proglibs.Ipc2.IStub
{
    private readonly byte mModuleId;
    private readonly Ixvera.Proglibs.Ipc2.ConnectionHandler mConnection;
    private readonly IInterfaceBrokers mBrokers;
    private int mReferenceCount = 1;

    internal ButtonNotificationsStub(object key, int id, Ixvera.Proglibs.Ipc2.ConnectionHandler ch, IInterfaceBrokers brokers, IButtonNotifications instance)
    {
        mModuleId = ch.GetModuleId("peripheralsi");
        Key = key;
        Id = id;
        mConnection = ch;
        mBrokers = brokers;
        Instance = instance;
    }

    internal IButtonNotifications Instance { get; }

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

        // The module id byte is read only to move past it. The stub id is not read here, so the
        // reader must already be positioned after it.
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Decode(data.Reader, ch);
        int methodId = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
        var methodType = (FunctionID)methodId;
        switch (methodType)
        {
            case FunctionID.BUTTONNOTIFICATIONS__REMOVE_REF:
            {
                int amount = Ixvera.Proglibs.Ipc2.IntMarshaller.Decode(data.Reader, ch);
                // The amount is the proxy's whole accumulated count, released in one step.
                DecreaseReferenceCountLocked(amount);
                result = ch.Allocate(0);
                ch.Free(data);
            }
            break;
            case FunctionID.BUTTONNOTIFICATIONS_NOTIFY_BUTTON_PRESSED:
            {
                Button button = Ixvera.IFace.Peripheralsi.ButtonMarshaller.Decode(data.Reader, ch);

                // The request buffer is freed once the argument is decoded and before the instance
                // runs, so it is not held during the callback.
                ch.Free(data);

                Instance.NotifyButtonPressed(button);

                result = ch.Allocate(0);
            }
            break;
            default:
                // Any other function id is fatal, and result stays null.
                Ixvera.Proglibs.Dus.Dus.Fatal("Unsupported method: " + methodId, "DUS", @"C:\agent01\_work\5\b\Release_x64\interfaces\InterMediates\peripheralsi.ifcodegen\generated\cs2\peripheralsi\csharp2\src\ButtonNotificationsStub.cs", 85, "Receive");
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
        // A count of 1 plus two increments gives 3. A release of 3 then returns 0, and a larger
        // amount fails the assertion.
        mReferenceCount -= amount;
        Ixvera.Proglibs.Dus.Dus.Assert(mReferenceCount >= 0, "Negative reference count", "DUS", @"C:\agent01\_work\5\b\Release_x64\interfaces\InterMediates\peripheralsi.ifcodegen\generated\cs2\peripheralsi\csharp2\src\ButtonNotificationsStub.cs", 103, "DecreaseReferenceCount");
        return mReferenceCount;
    }

    private void DecreaseReferenceCountLocked(int amount)
    {
        // The change goes through the connection handler, along with the interface type, instead
        // of adjusting the count here directly.
        mConnection.DecreaseStubReferenceCount(this, amount, typeof(Ixvera.IFace.Peripheralsi.IButtonNotifications));
    }
}
}
