// Replaces the maker's IPC runtime (Ixvera.Proglibs.Ipc2): not to be had, so this small working
// replacement has only the members the interface code calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ipc2.CSharp;

namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// Serves one interface over TCP and connects to it. The port is the IPC2_PORT environment
    /// variable, 47620 when it is not set.
    /// </summary>
    public abstract class Connector
    {
        private readonly object mLock = new object();
        private string mProtocolChksum;
        private TcpListener mListener;
        private readonly List<ConnectionHandler> mServerConnections = new List<ConnectionHandler>();

        private static int Port
        {
            get { return int.TryParse(Environment.GetEnvironmentVariable("IPC2_PORT"), out int port) ? port : 47620; }
        }

        /// <summary>
        /// Sent with the module name when connecting; a server refuses a set checksum that
        /// differs from its own.
        /// </summary>
        public void SetProtocolChksum(string chksum)
        {
            mProtocolChksum = chksum;
        }

        /// <summary>
        /// Listens on loopback, or on all interfaces when allowRemote. Each connection starts
        /// with the root stub, id 0, made by factory for instance.
        /// </summary>
        public void RegisterServerImpl(string name, bool allowRemote, Type type, object instance, Func<object, int, ConnectionHandler, IStub> factory, List<string> mapFilePaths)
        {
            var listener = new TcpListener(allowRemote ? IPAddress.Any : IPAddress.Loopback, Port);
            listener.Start();
            string chksum = mProtocolChksum;
            lock (mLock)
            {
                mListener = listener;
            }
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Welcome(listener, client, name, chksum, type, instance, factory, mapFilePaths)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                    // UnregisterServerImpl stopped the listener before the first accept.
                }
            }) { IsBackground = true, Name = "Ipc2 listener" }.Start();
        }

        /// <summary>
        /// Stops listening and closes the server's connections.
        /// </summary>
        public void UnregisterServerImpl()
        {
            List<ConnectionHandler> connections;
            lock (mLock)
            {
                mListener?.Stop();
                mListener = null;
                connections = new List<ConnectionHandler>(mServerConnections);
                mServerConnections.Clear();
            }
            foreach (ConnectionHandler ch in connections)
            {
                ch.Close();
            }
        }

        /// <summary>
        /// Connects to host, or to loopback when host is null, and throws when the server
        /// refuses the module name or the checksum.
        /// </summary>
        public ConnectionHandler ConnectImpl(string name, string host, List<string> mapFilePaths)
        {
            var client = new TcpClient();
            try
            {
                if (host == null)
                {
                    client.Connect(IPAddress.Loopback, Port);
                }
                else
                {
                    client.Connect(host, Port);
                }
                Stream stream = client.GetStream();
                WriteStrings(stream, FrameKind.Hello, name, mProtocolChksum);
                if (!Frames.Read(stream, out FrameKind kind, out _, out byte[] answer) || kind != FrameKind.Welcome)
                {
                    string reason = answer == null ? "the server closed the connection" : ReadString(answer);
                    throw new IOException("Connecting to " + name + " failed: " + reason);
                }
            }
            catch (Exception)
            {
                client.Close();
                throw;
            }
            var ch = new ConnectionHandler(client, false, mapFilePaths, closed => { });
            ch.Start();
            return ch;
        }

        public void DisconnectImpl(ConnectionHandler ch)
        {
            ch.Close();
        }

        private void Welcome(TcpListener listener, TcpClient client, string name, string chksum, Type type, object instance, Func<object, int, ConnectionHandler, IStub> factory, List<string> mapFilePaths)
        {
            try
            {
                Stream stream = client.GetStream();
                if (!Frames.Read(stream, out FrameKind kind, out _, out byte[] hello) || kind != FrameKind.Hello)
                {
                    client.Close();
                    return;
                }
                var reader = new BinaryReader(new MemoryStream(hello));
                string clientName = StringMarshaller.Decode(reader, null);
                string clientChksum = StringMarshaller.Decode(reader, null);
                string refusal = null;
                if (clientName != name)
                {
                    refusal = "the server serves " + name + ", not " + clientName;
                }
                else if (clientChksum != null && clientChksum != chksum)
                {
                    refusal = "protocol checksum " + clientChksum + " differs from the server's " + chksum;
                }
                if (refusal != null)
                {
                    WriteStrings(stream, FrameKind.Refused, refusal);
                    client.Close();
                    return;
                }
                var ch = new ConnectionHandler(client, true, mapFilePaths, Forget);
                ch.GetOrCreateStub(instance, type, factory);
                lock (mLock)
                {
                    if (mListener != listener)
                    {
                        client.Close();
                        return;
                    }
                    mServerConnections.Add(ch);
                }
                WriteStrings(stream, FrameKind.Welcome);
                ch.Start();
            }
            catch (IOException)
            {
                client.Close();
            }
        }

        private void Forget(ConnectionHandler ch)
        {
            lock (mLock)
            {
                mServerConnections.Remove(ch);
            }
        }

        private static void WriteStrings(Stream stream, FrameKind kind, params string[] values)
        {
            var payload = new MemoryStream();
            var writer = new BinaryWriter(payload);
            foreach (string value in values)
            {
                StringMarshaller.Encode(writer, value, null);
            }
            Frames.Write(stream, kind, 0, payload.GetBuffer(), (int)payload.Length);
        }

        private static string ReadString(byte[] payload)
        {
            return StringMarshaller.Decode(new BinaryReader(new MemoryStream(payload)), null);
        }
    }
}
