// Replaces the maker's IPC runtime (Ixvera.Proglibs.Ipc2): not to be had, so this small working
// replacement has only the members the interface code calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Ipc2.CSharp;

namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// One connection and the stubs and proxies that live on it. Both sides call each other on it:
    /// a thread reads the socket, and each incoming request is served on a thread of its own, so
    /// a call may be answered while its caller's side is itself waiting in a call.
    /// </summary>
    public class ConnectionHandler
    {
        private readonly TcpClient mClient;
        private readonly Stream mStream;
        private readonly List<string> mMapFilePaths;
        private readonly object mLock = new object();
        private readonly Dictionary<int, TaskCompletionSource<byte[]>> mPendingCalls = new Dictionary<int, TaskCompletionSource<byte[]>>();
        private int mNextCallId;
        private readonly Dictionary<int, IStub> mStubsById = new Dictionary<int, IStub>();
        private readonly Dictionary<(object, Type), IStub> mStubsByKey = new Dictionary<(object, Type), IStub>(new StubKeyComparer());
        private int mNextStubId;
        private readonly Dictionary<int, WeakReference<IProxy>> mProxies = new Dictionary<int, WeakReference<IProxy>>();
        /// <summary>
        /// Ids whose collected proxy was replaced by a new one before its finalizer removed it.
        /// </summary>
        private readonly List<int> mReplacedProxyIds = new List<int>();
        private readonly Action<ConnectionHandler> mClosed;

        internal ConnectionHandler(TcpClient client, bool isServer, List<string> mapFilePaths, Action<ConnectionHandler> closed)
        {
            mClient = client;
            mStream = client.GetStream();
            IsServer = isServer;
            mMapFilePaths = mapFilePaths;
            mClosed = closed;
            IsConnected = true;
        }

        public bool IsServer { get; }
        public bool IsConnected { get; private set; }

        public byte GetModuleId(string name)
        {
            return (byte)mMapFilePaths.IndexOf(name);
        }

        /// <summary>
        /// A buffer of exactly size bytes; writing past it throws.
        /// </summary>
        public ByteStream Allocate(int size)
        {
            return new ByteStream(new MemoryStream(new byte[size], 0, size, true, true));
        }

        public void Free(ByteStream data)
        {
            data?.Buffer.Dispose();
        }

        /// <summary>
        /// Sends a request, stub id first, and waits for its reply. Returns null when the
        /// connection is or becomes closed.
        /// </summary>
        public ByteStream Send(ByteStream data, bool waitForReply)
        {
            var reply = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            int callId;
            lock (mLock)
            {
                if (!IsConnected)
                {
                    return null;
                }
                callId = ++mNextCallId;
                if (waitForReply)
                {
                    mPendingCalls[callId] = reply;
                }
            }
            Write(FrameKind.Request, callId, data);
            if (!waitForReply)
            {
                return null;
            }
            byte[] payload = reply.Task.Result;
            return payload == null ? null : new ByteStream(new MemoryStream(payload));
        }

        /// <summary>
        /// Returns the stub already made for this object and type with its count raised, or
        /// makes one with the next id.
        /// </summary>
        public IStub GetOrCreateStub(object key, Type type, Func<object, int, ConnectionHandler, IStub> factory)
        {
            lock (mLock)
            {
                if (mStubsByKey.TryGetValue((key, type), out IStub stub))
                {
                    stub.IncreaseReferenceCount();
                    return stub;
                }
                stub = factory(key, mNextStubId++, this);
                mStubsByKey[(key, type)] = stub;
                mStubsById[stub.Id] = stub;
                return stub;
            }
        }

        public IStub GetStub(int id)
        {
            lock (mLock)
            {
                return mStubsById[id];
            }
        }

        /// <summary>
        /// Drops the stub when no proxy on the other side refers to it any more.
        /// </summary>
        public void DecreaseStubReferenceCount(IStub stub, int amount, Type type)
        {
            lock (mLock)
            {
                if (stub.DecreaseReferenceCount(amount) == 0)
                {
                    mStubsByKey.Remove((stub.Key, type));
                    mStubsById.Remove(stub.Id);
                }
            }
        }

        /// <summary>
        /// Returns the live proxy for this stub id with its count raised, or makes one. Proxies
        /// are held weakly, so one its user dropped is collected and its finalizer releases it.
        /// </summary>
        public IProxy GetOrCreateProxy(int id, Func<int, ConnectionHandler, IProxy> factory)
        {
            lock (mLock)
            {
                if (mProxies.TryGetValue(id, out WeakReference<IProxy> entry))
                {
                    if (entry.TryGetTarget(out IProxy live))
                    {
                        live.IncreaseReferenceCount();
                        return live;
                    }
                    mReplacedProxyIds.Add(id);
                }
                IProxy proxy = factory(id, this);
                mProxies[id] = new WeakReference<IProxy>(proxy);
                return proxy;
            }
        }

        /// <summary>
        /// A late call from the finalizer of a replaced proxy leaves its successor in place.
        /// </summary>
        public void RemoveProxy(int id)
        {
            lock (mLock)
            {
                if (!mReplacedProxyIds.Remove(id))
                {
                    mProxies.Remove(id);
                }
            }
        }

        internal void Start()
        {
            new Thread(ReadFrames) { IsBackground = true, Name = "Ipc2 reader" }.Start();
        }

        internal void Close()
        {
            List<TaskCompletionSource<byte[]>> pending;
            lock (mLock)
            {
                if (!IsConnected)
                {
                    return;
                }
                IsConnected = false;
                pending = new List<TaskCompletionSource<byte[]>>(mPendingCalls.Values);
                mPendingCalls.Clear();
            }
            mClient.Close();
            foreach (TaskCompletionSource<byte[]> call in pending)
            {
                call.TrySetResult(null);
            }
            mClosed(this);
        }

        private void ReadFrames()
        {
            try
            {
                while (Frames.Read(mStream, out FrameKind kind, out int callId, out byte[] payload))
                {
                    if (kind == FrameKind.Request)
                    {
                        new Thread(() => Serve(callId, payload)) { IsBackground = true }.Start();
                        continue;
                    }
                    TaskCompletionSource<byte[]> call;
                    lock (mLock)
                    {
                        mPendingCalls.Remove(callId, out call);
                    }
                    call?.TrySetResult(payload);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            Close();
        }

        /// <summary>
        /// A request whose serving throws is reported and closes the connection, so its caller
        /// gets no reply.
        /// </summary>
        private void Serve(int callId, byte[] payload)
        {
            try
            {
                var request = new ByteStream(new MemoryStream(payload));
                IStub stub = GetStub(IntMarshaller.Decode(request.Reader, this));
                ByteStream result = stub.Receive(request, this);
                Write(FrameKind.Reply, callId, result);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Ipc2: serving a request failed, closing the connection: " + e);
                Close();
            }
        }

        /// <summary>
        /// Sends what data's writer wrote, then frees it.
        /// </summary>
        private void Write(FrameKind kind, int callId, ByteStream data)
        {
            try
            {
                lock (mStream)
                {
                    Frames.Write(mStream, kind, callId, data.Buffer.GetBuffer(), (int)data.Buffer.Position);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Close();
            }
            Free(data);
        }

        /// <summary>
        /// Stubs are found by the object itself, not by its Equals, and by the type it is sent as.
        /// </summary>
        private class StubKeyComparer : IEqualityComparer<(object, Type)>
        {
            public bool Equals((object, Type) x, (object, Type) y)
            {
                return ReferenceEquals(x.Item1, y.Item1) && x.Item2 == y.Item2;
            }

            public int GetHashCode((object, Type) key)
            {
                return RuntimeHelpers.GetHashCode(key.Item1) ^ key.Item2.GetHashCode();
            }
        }
    }
}
