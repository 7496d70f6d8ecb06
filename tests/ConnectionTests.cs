/*
 * Tests the connection layer end to end: a PeripheralsService is registered as the server of the
 * process, clients connect through PeripheralsConnector, and the assertions read back on the
 * served object what each call did. The tests cover connecting with and without a host name,
 * refusal by module name or protocol checksum, session lifetime, proxy release and collection,
 * broker subclasses that make the proxies and stubs, and calls made after the connection is lost.
 * Every test that registers a server unregisters it in a finally block or through Served, because
 * all tests share the process's one connector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Controller;
using Ixvera.Proglibs.Ipc2;
using Xunit;

namespace Ixvera.IFace.Peripheralsi.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ServedControllerTakesClientsUntilUnregistered()
        {
            // Served passes (12, 4100), and the tests read those back as GetVersion 12 and
            // GetModel 4100; here both are 1 because nothing reads them.
            var controller = new PeripheralsService(1, 1);
            PeripheralsConnector.RegisterServer(controller);
            try
            {
                IPeripherals local = PeripheralsConnector.Connect();
                IPeripherals named = PeripheralsConnector.Connect("localhost");
                // Connect returns a proxy even inside the same process, so every call goes over
                // the connection.
                Assert.NotSame(controller, local);
                local.RegisterClient("local");
                named.RegisterClient("named");
                // The controller lists clients in the order they registered, across both
                // connections.
                Assert.Equal(new[] { "local", "named" }, controller.ClientNames);
                PeripheralsConnector.Disconnect(local);
                PeripheralsConnector.Disconnect(named);
            }
            finally
            {
                PeripheralsConnector.UnregisterServer();
            }
            // Once the server is unregistered nothing accepts connections, so connecting fails
            // with a socket error.
            Assert.ThrowsAny<SocketException>(() => PeripheralsConnector.Connect());
        }

        /// <summary>
        /// An empty subclass that gives the test a Connector of its own, apart from
        /// PeripheralsConnector, so it can call the connection methods directly.
        /// </summary>
        private class OtherProcess : Connector
        {
        }

        [Fact]
        public void ClientWithoutChecksumIsLetInButOtherModuleOrChecksumIsRefused()
        {
            var paths = new List<string> { "peripheralsi" };
            using (new Served())
            {
                var other = new OtherProcess();
                // A client that never set a checksum is let in to the served module by name and is
                // disconnected again at once.
                other.DisconnectImpl(other.ConnectImpl("PERIPHERALSI", null, paths));
                // A module name the server does not serve is refused, and the refusal shows up as
                // an IOException.
                Assert.Throws<IOException>(() => other.ConnectImpl("PRINTERI", null, paths));
                // Once this checksum is set, the same module that was let in above is refused.
                other.SetProtocolChksum("00000000000000000000000000000000");
                Assert.Throws<IOException>(() => other.ConnectImpl("PERIPHERALSI", null, paths));
            }
        }

        [Fact]
        public void ControllerHoldsSessionUntilClientUnregisters()
        {
            using (var served = new Served())
            {
                // The session returned here keeps the client on the controller's list until
                // UnregisterClient is called on it.
                IServerSession session = served.Peripherals.RegisterClient("front panel");
                Assert.Equal(new[] { "front panel" }, served.Controller.ClientNames);
                session.UnregisterClient();
                Assert.Empty(served.Controller.ClientNames);
            }
        }

        /// <summary>
        /// NoInlining keeps the proxy in this method's own frame, so once it returns no live
        /// reference is left and GC.Collect can reclaim it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int DroppedConsoleStubId(IServerSession session)
        {
            return ((IProxy)session.RegisterConsoleObserver()).StubId;
        }

        [Fact]
        public void ReleasedProxyDropsItsStub()
        {
            using (var served = new Served())
            {
                IServerSession session = served.Peripherals.RegisterClient("panel");
                IConsole console = session.RegisterConsoleObserver();
                // While the console proxy is held, registering again on the same session hands
                // back that same object.
                Assert.Same(console, session.RegisterConsoleObserver());
                int released = ((IProxy)console).StubId;
                ((IProxy)console).ReleaseReferences();

                // After ReleaseReferences, a new registration makes a new proxy with another stub
                // id, and that proxy still answers calls.
                IConsole again = session.RegisterConsoleObserver();
                Assert.NotEqual(released, ((IProxy)again).StubId);
                Assert.Equal(12, again.GetVersion());
                ((IProxy)again).ReleaseReferences();

                // The proxy made inside DroppedConsoleStubId is unreachable here. Collecting and
                // waiting for finalizers must free it, so the next registration gets a different
                // stub id.
                int collected = DroppedConsoleStubId(session);
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.NotEqual(collected, ((IProxy)session.RegisterConsoleObserver()).StubId);
            }
        }

        /// <summary>
        /// Counts each session proxy and stub the broker makes, then hands the work to the base so
        /// behaviour stays the same.
        /// </summary>
        private class CountingBroker : InterfaceBroker
        {
            public int Proxies { get; private set; }
            public int Stubs { get; private set; }

            public override IProxy MakeServerSessionProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
            {
                Proxies++;
                return base.MakeServerSessionProxy(id, ch, brokers);
            }

            public override IStub MakeServerSessionStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IServerSession instance)
            {
                Stubs++;
                return base.MakeServerSessionStub(key, id, ch, brokers, instance);
            }
        }

        private class CountingBrokers : IInterfaceBrokers
        {
            public InterfaceBroker Peripheralsi { get; } = new CountingBroker();
        }

        [Fact]
        public void SubclassedBrokerMakesProxiesAndStubs()
        {
            var server = new CountingBrokers();
            var client = new CountingBrokers();
            // The server and the client get separate broker sets, so each side's counts stay its
            // own.
            PeripheralsConnector.RegisterServerUsingBrokers(new PeripheralsService(1, 1), server);
            try
            {
                IPeripherals peripherals = PeripheralsConnector.ConnectUsingBrokers(client);
                // One RegisterClient makes exactly one session stub on the server and one session
                // proxy on the client; calling SetPower on it makes no more.
                peripherals.RegisterClient("panel").SetPower(true);
                Assert.Equal(1, ((CountingBroker)server.Peripheralsi).Stubs);
                Assert.Equal(1, ((CountingBroker)client.Peripheralsi).Proxies);
                PeripheralsConnector.Disconnect(peripherals);
            }
            finally
            {
                PeripheralsConnector.UnregisterServer();
            }
        }

        [Fact]
        public void CallsAfterLostConnectionReturnOrFail()
        {
            // These are declared outside the using block so the proxies can still be called after
            // Served is disposed.
            IServerSession session;
            IConsole console;
            using (var served = new Served())
            {
                session = served.Peripherals.RegisterClient("panel");
                console = session.RegisterConsoleObserver();
                // Dropping the client connection leaves the session and console proxies behind.
                PeripheralsConnector.Disconnect(served.Peripherals);
                // SetPower returns without effect, and the controller stays unpowered. GetModel
                // instead throws InvalidOperationException with the lost-connection message.
                session.SetPower(true);
                var lost = Assert.Throws<InvalidOperationException>(() => console.GetModel());
                Assert.StartsWith("The connection was lost unexpectedly", lost.Message);
                Assert.False(served.Controller.Power);

                // Proxies from a second connection outlive the server: after Dispose unregisters
                // it, SetBuzzer still returns while GetAttributes throws.
                IPeripherals other = PeripheralsConnector.Connect();
                session = other.RegisterClient("other");
                console = session.RegisterConsoleObserver();
            }
            session.SetBuzzer(true);
            Assert.Throws<InvalidOperationException>(() => console.GetAttributes());
        }
    }
}
