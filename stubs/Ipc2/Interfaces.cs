// Replaces the maker's IPC runtime (Ixvera.Proglibs.Ipc2): not to be had, so this small working
// replacement has only the members the interface code calls.
using System.IO;

namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// Local stand-in for an object on the other side of a connection, addressed by its stub id.
    /// </summary>
    public interface IProxy
    {
        int StubId { get; }
        void IncreaseReferenceCount();
        /// <summary>
        /// Returns every reference this proxy holds to the remote stub and forgets the proxy.
        /// </summary>
        void ReleaseReferences();
    }

    /// <summary>
    /// Receives the requests addressed to its id and calls the local object it was made for.
    /// </summary>
    public interface IStub
    {
        int Id { get; }
        object Key { get; }
        /// <summary>
        /// Reads the request after the stub id and returns the reply to send back.
        /// </summary>
        ByteStream Receive(ByteStream data, ConnectionHandler ch);
        void IncreaseReferenceCount();
        int DecreaseReferenceCount(int amount);
    }

    /// <summary>
    /// One message buffer: a request or reply being written, or one received to be read.
    /// </summary>
    public class ByteStream
    {
        internal ByteStream(MemoryStream buffer)
        {
            Buffer = buffer;
            Writer = new BinaryWriter(buffer);
            Reader = new BinaryReader(buffer);
        }

        internal MemoryStream Buffer { get; }
        public BinaryWriter Writer { get; }
        public BinaryReader Reader { get; }
    }
}
