/*
 * Turns each IServerSession call into a request to a remote stub. Every method writes the stub id,
 * module id byte and function id, appends its encoded arguments, sends the request and frees the
 * reply. The proxy starts with one remote reference. IncreaseReferenceCount adds more, and
 * ReleaseReferences, run directly or from the finalizer, returns them all in one REMOVE_REF
 * message before unregistering the proxy. Only RegisterConsoleObserver reads a value from its
 * reply.
 */
using System;
using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{
internal class ServerSessionProxy : IServerSession, Ixvera.Proglibs.Ipc2.IProxy
{
    private bool mDisposed = false;

    /// <summary>
    /// Every request, reply free and the final release go through this handler.
    /// </summary>
    private Ixvera.Proglibs.Ipc2.ConnectionHandler mConnectionHandler;
    private readonly IInterfaceBrokers mBrokers;
    /// <summary>
    /// Looked up once by name in the constructor and then written into every request header.
    /// </summary>
    private byte mModuleId;
    public int StubId { get; }

    /// <summary>
    /// The number of references held on the remote stub. It starts at one, each
    /// IncreaseReferenceCount adds one, and ReleaseReferences returns the total.
    /// </summary>
    private int mReferenceCount = 1;

    internal ServerSessionProxy(int stubId, Ixvera.Proglibs.Ipc2.ConnectionHandler connectionHandler, IInterfaceBrokers brokers)
    {
        StubId = stubId;
        mConnectionHandler = connectionHandler;
        mBrokers = brokers;
        mModuleId = mConnectionHandler.GetModuleId("peripheralsi");
    }

    ~ServerSessionProxy()
    {
        try
        {
            // This skips the release when ReleaseReferences has already run, so the finalizer does
            // not repeat an explicit release.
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
        // Set first, so a later finalizer run will not send again even if the send below throws.
        mDisposed = true;

        // While disconnected no message is sent, but the proxy is still removed below.
        if (mConnectionHandler.IsConnected)
        {
            // 13 bytes: a 9-byte header (stub id, module id byte, function id) plus the reference
            // count int.
            Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(13);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION__REMOVE_REF, mConnectionHandler);
            // The whole accumulated count is sent, for example 3 after two increments, so the stub
            // drops all of them at once.
            Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, mReferenceCount, mConnectionHandler);
            Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
            mConnectionHandler.Free(reply);
        }

        // The handler stops tracking this stub id for this proxy whether or not the release was
        // sent.
        mConnectionHandler.RemoveProxy(StubId);
    }

    public void IncreaseReferenceCount()
    {
        lock (this)
        {
            mReferenceCount++;
        }
    }

    public void RegisterButtonsObserver(IButtonNotifications observer)
    {
        // The 9-byte header plus the observer's encoded size, which is always one stub id.
        int size = 9;
        size += Ixvera.IFace.Peripheralsi.ButtonNotificationsMarshaller.SizeOf(observer);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_REGISTER_BUTTONS_OBSERVER, mConnectionHandler);
        // The observer goes out as an id. On the server side this is the id of the stub behind its
        // proxy; otherwise it is the id of a stub created or reused for the observer on this
        // connection.
        Ixvera.IFace.Peripheralsi.ButtonNotificationsMarshaller.Encode(data.Writer, observer, mConnectionHandler, mBrokers);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        // Keeps the observer reachable until the reply arrives, so it is not collected while its
        // id is in flight.
        GC.KeepAlive(observer);
        // Keeps the proxy reachable to the end of the call, so its finalizer cannot release the
        // remote reference mid-request. The other methods end the same way.
        GC.KeepAlive(this);
    }
    public void ButtonPressed(Button button)
    {
        int size = 9;
        // The header plus however many bytes ButtonMarshaller reports for this button.
        size += Ixvera.IFace.Peripheralsi.ButtonMarshaller.SizeOf(button);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_BUTTON_PRESSED, mConnectionHandler);
        Ixvera.IFace.Peripheralsi.ButtonMarshaller.Encode(data.Writer, button, mConnectionHandler);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        GC.KeepAlive(this);
    }
    public void SetLights(System.Collections.Generic.List<Ixvera.IFace.Peripheralsi.LightUpdate> lights)
    {
        int size = 9;
        // The size depends on the list contents as computed by LightUpdatesMarshaller, which also
        // needs the brokers to encode.
        size += Ixvera.IFace.Peripheralsi.LightUpdatesMarshaller.SizeOf(lights);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_SET_LIGHTS, mConnectionHandler);
        Ixvera.IFace.Peripheralsi.LightUpdatesMarshaller.Encode(data.Writer, lights, mConnectionHandler, mBrokers);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        GC.KeepAlive(this);
    }
    public void SetPower(bool on)
    {
        int size = 9;
        // The header plus the encoded bool.
        size += Ixvera.Proglibs.Ipc2.BoolMarshaller.SizeOf(on);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_SET_POWER, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.BoolMarshaller.Encode(data.Writer, on, mConnectionHandler);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        GC.KeepAlive(this);
    }
    public void SetEnginePower(bool on)
    {
        int size = 9;
        size += Ixvera.Proglibs.Ipc2.BoolMarshaller.SizeOf(on);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        // The same layout as SetPower; only the function id differs, so the stub dispatches it to
        // SetEnginePower.
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_SET_ENGINE_POWER, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.BoolMarshaller.Encode(data.Writer, on, mConnectionHandler);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        GC.KeepAlive(this);
    }
    public void SetBuzzer(bool enable)
    {
        int size = 9;
        size += Ixvera.Proglibs.Ipc2.BoolMarshaller.SizeOf(enable);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        // The stub decodes this bool and passes it straight to SetBuzzer.
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_SET_BUZZER, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.BoolMarshaller.Encode(data.Writer, enable, mConnectionHandler);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        GC.KeepAlive(this);
    }
    public void SetTouchScreen(bool on)
    {
        int size = 9;
        size += Ixvera.Proglibs.Ipc2.BoolMarshaller.SizeOf(on);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        // The stub dispatches this function id to SetTouchScreen with the decoded flag.
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_SET_TOUCH_SCREEN, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.BoolMarshaller.Encode(data.Writer, on, mConnectionHandler);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        GC.KeepAlive(this);
    }
    public Ixvera.IFace.Peripheralsi.IConsole RegisterConsoleObserver()
    {
        // Header only: 9 bytes and no arguments.
        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(9);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_REGISTER_CONSOLE_OBSERVER, mConnectionHandler);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        Ixvera.Proglibs.Dus.Dus.Assert(reply != null, "The connection was lost unexpectedly during method call but 'ServerSession.RegisterConsoleObserver' has a return value or out params!", "DUS", @"C:\agent01\_work\5\b\Release_x64\interfaces\InterMediates\peripheralsi.ifcodegen\generated\cs2\peripheralsi\csharp2\src\ServerSessionProxy.cs", 220, "RegisterConsoleObserver");
        // The result is decoded from the reply before it is freed, using the connection handler
        // and brokers to resolve the returned reference.
        Ixvera.IFace.Peripheralsi.IConsole result = Ixvera.IFace.Peripheralsi.ConsoleMarshaller.Decode(reply.Reader, mConnectionHandler, mBrokers);

        // Freed only after decoding, because the console reference is read from this buffer.
        mConnectionHandler.Free(reply);

        GC.KeepAlive(this);
        return result;
    }
    public void RegisterPeripheralsStateObserver(IPeripheralsStateNotifications client)
    {
        int size = 9;
        // The header plus one stub id for the client reference.
        size += Ixvera.IFace.Peripheralsi.PeripheralsStateNotificationsMarshaller.SizeOf(client);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_REGISTER_PERIPHERALS_STATE_OBSERVER, mConnectionHandler);
        // The client is written as an id, the same way as the buttons observer.
        Ixvera.IFace.Peripheralsi.PeripheralsStateNotificationsMarshaller.Encode(data.Writer, client, mConnectionHandler, mBrokers);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        // The client stays alive until the reply arrives, so its id stays meaningful while the
        // request is in flight.
        GC.KeepAlive(client);
        GC.KeepAlive(this);
    }
    public void RegisterPrimarySoftswitchObserver(IPrimarySleepButtonNotifications observer)
    {
        int size = 9;
        // The header plus the size PrimarySleepButtonNotificationsMarshaller reports for the
        // observer.
        size += Ixvera.IFace.Peripheralsi.PrimarySleepButtonNotificationsMarshaller.SizeOf(observer);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_REGISTER_PRIMARY_SOFTSWITCH_OBSERVER, mConnectionHandler);
        Ixvera.IFace.Peripheralsi.PrimarySleepButtonNotificationsMarshaller.Encode(data.Writer, observer, mConnectionHandler, mBrokers);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        // The observer is kept alive for the duration of the request.
        GC.KeepAlive(observer);
        GC.KeepAlive(this);
    }
    public void RegisterLightsStateObserver(IPeripheralsLightNotifications client)
    {
        int size = 9;
        // The header plus the size PeripheralsLightNotificationsMarshaller reports for the client.
        size += Ixvera.IFace.Peripheralsi.PeripheralsLightNotificationsMarshaller.SizeOf(client);

        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(size);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_REGISTER_LIGHTS_STATE_OBSERVER, mConnectionHandler);
        Ixvera.IFace.Peripheralsi.PeripheralsLightNotificationsMarshaller.Encode(data.Writer, client, mConnectionHandler, mBrokers);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        GC.KeepAlive(client);
        GC.KeepAlive(this);
    }
    public void UnregisterClient()
    {
        // Header only, with no arguments and nothing read from the reply.
        Ixvera.Proglibs.Ipc2.ByteStream data = mConnectionHandler.Allocate(9);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, StubId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.ByteMarshaller.Encode(data.Writer, mModuleId, mConnectionHandler);
        Ixvera.Proglibs.Ipc2.IntMarshaller.Encode(data.Writer, (int)FunctionID.SERVERSESSION_UNREGISTER_CLIENT, mConnectionHandler);

        Ixvera.Proglibs.Ipc2.ByteStream reply = mConnectionHandler.Send(data, true);
        mConnectionHandler.Free(reply);

        GC.KeepAlive(this);
    }
}
}
