/*
 * Forwards IButtonNotifications calls to a remote stub. NotifyButtonPressed writes a header of
 * stub id, module id and function id, adds the encoded button, sends the request and frees the
 * reply. The proxy counts the references it holds on the stub, starting at one. ReleaseReferences
 * returns all of them in one message and then unregisters the proxy; it runs when called directly
 * or from the finalizer.
 */
using System;

namespace Ixvera.IFace.Peripheralsi
{
internal class ButtonNotificationsProxy : IButtonNotifications, Ixvera.Proglibs.Ipc2.IProxy
{
    private bool mDisposed = false;

    private Ixvera.Proglibs.Ipc2.ConnectionHandler mConnectionHandler;
    private readonly IInterfaceBrokers mBrokers;
    private byte mModuleId;
    public int StubId { get; }

    /// <summary>
    /// After two calls to IncreaseReferenceCount this is 3, so ReleaseReferences asks the stub to
    /// drop 3.
    /// </summary>
    private int mReferenceCount = 1;

    internal ButtonNotificationsProxy(int stubId, Ixvera.Proglibs.Ipc2.ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
    {
        StubId = stubId;
        mConnectionHandler = connectionHandler;
        mBrokers = brokers;
        mModuleId = mConnectionHandler.GetModuleId("peripheralsi");
    }

    ~ButtonNotificationsProxy()
    {
        try
        {
            if (!mDisposed)
            {
                ReleaseReferences();
            }
        }
        catch (Exception)
        {
            // Ignore all exceptions in the destructor. There is nothing we
            // can do and throwing would crash the application.
        }
    }

    public void ReleaseReferences()
    {
        // This is set before sending, so the finalizer will not send a second release, even if the
        // send below throws.
        mDisposed = true;

        if (mConnectionHandler.IsConnected)
        {
            // 13 bytes: the 9-byte header plus the reference count int.
            Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(13);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.BUTTONNOTIFICATIONS__REMOVE_REF, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, mReferenceCount, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
            mConnectionHandler.Free(reply);
        }

        // This runs even when disconnected, so the handler drops this proxy in either case.
        mConnectionHandler.RemoveProxy(StubId);
    }

    public void IncreaseReferenceCount()
    {
        lock (this)
        {
            mReferenceCount++;
        }
    }

    public void NotifyButtonPressed(Button button)
    {
        // 9 bytes for the header: stub id, module id byte and function id.
        int size = 9;
        size += Ixvera.IFace.Peripheralsi.ButtonMarshaller.SizeOf(button);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.BUTTONNOTIFICATIONS_NOTIFY_BUTTON_PRESSED, mConnectionHandler);
        Ixvera.IFace.Peripheralsi.ButtonMarshaller.Encode(data.Writer, button, mConnectionHandler);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        // This keeps the proxy reachable until the reply is back, so the finalizer cannot release
        // the remote reference during the call.
        GC.KeepAlive(this);
    }
}
}
