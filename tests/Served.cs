/*
 * Gives each test a served PeripheralsService and one client connection to it. It also holds
 * client-side objects that tests register with the controller: an observer that records callbacks,
 * and SNMP and WSD settings providers with fixed answers. The assembly attribute stops tests from
 * running in parallel, because registration goes through the static PeripheralsConnector.
 */
using System;
using System.Collections.Generic;
using Controller;
using Ixvera.IFace.Peripheralsi;
using Xunit;

// The tests share the one connector of the process, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvera.IFace.Peripheralsi.Tests
{
    /// <summary>
    /// Serves a controller stand-in for the length of one test and connects to it as a client.
    /// </summary>
    internal sealed class Served : IDisposable
    {
        /// <summary>
        /// Controller is set by its property initializer before this body runs, so it is ready to
        /// register.
        /// </summary>
        public Served()
        {
            PeripheralsConnector.RegisterServer(Controller);
            try
            {
                Peripherals = PeripheralsConnector.Connect();
            }
            catch (Exception)
            {
                // An object whose constructor throws is never disposed, so the server is
                // unregistered here; otherwise the registration would outlast the failed test.
                PeripheralsConnector.UnregisterServer();
                throw;
            }
        }

        /// <summary>
        /// Version 12 and model 4100, which SessionTests read back through the console proxy.
        /// </summary>
        public PeripheralsService Controller { get; } = new PeripheralsService(12, 4100);
        public IPeripherals Peripherals { get; }

        /// <summary>
        /// Disconnects first and unregisters second, the reverse of the constructor's order.
        /// </summary>
        public void Dispose()
        {
            PeripheralsConnector.Disconnect(Peripherals);
            PeripheralsConnector.UnregisterServer();
        }
    }

    /// <summary>
    /// A client's observers, recording what the controller calls back.
    /// </summary>
    internal class RecordingClient : IButtonNotifications, IPrimarySleepButtonNotifications, IPeripheralsLightNotifications, IPeripheralsStateNotifications
    {
        /// <summary>
        /// Each list gets one entry per callback, in the order the callbacks arrived; Lights and
        /// Errors keep each list whole, as it was received.
        /// </summary>
        public List<Button> Buttons { get; } = new List<Button>();
        public int SleepPresses { get; private set; }
        public List<List<LightUpdate>> Lights { get; } = new List<List<LightUpdate>>();
        public List<List<Error>> Errors { get; } = new List<List<Error>>();

        public void NotifyButtonPressed(Button button) => Buttons.Add(button);
        public void NotifySleepButtonPressed() => SleepPresses++;
        public void LightsChanged(List<LightUpdate> lights) => Lights.Add(lights);
        public void ErrorListChanged(List<Error> errors) => Errors.Add(errors);
    }

    internal class SnmpProvider : ISnmpSettings
    {
        /// <summary>
        /// Communities and Authorisations are public so tests can compare them with what the
        /// controller reads through its proxy.
        /// </summary>
        public List<Community> Communities { get; } = new List<Community>
        {
            new Community { CommunityName = "public", Readwrite = false },
            new Community { CommunityName = "admin", Readwrite = true },
        };
        public List<Authorisation> Authorisations { get; } = new List<Authorisation>
        {
            new Authorisation { User = "operator", Password = "secret", Readwrite = true },
            new Authorisation { User = "guest", Password = "", Readwrite = false },
        };

        /// <summary>
        /// The getters mix true and false answers, so if two fields were swapped in transit the
        /// test's tuple comparison would fail.
        /// </summary>
        public bool GetEnabled() => true;
        public bool GetJobMibEnabled() => false;
        public bool GetV1V2cEnabled() => true;
        public bool GetV1V2cWriteAccessEnabled() => false;
        public List<Community> GetV1V2cCommunities() => Communities;
        public List<Authorisation> GetAuthorisations() => Authorisations;
        public string GetV3EngineId() => "80001f8880e9630000d61ff449";
        public bool GetIxveraMibEnabled() => false;
        public bool GetCanonMibEnabled() => true;
        public bool GetPpmPpgMibEnabled() => false;
    }

    internal class WsdProvider : IWsdPrintSettings
    {
        /// <summary>
        /// Every getter returns a different value, so a mix-up between two of them shows in the
        /// tuple comparison.
        /// </summary>
        public bool GetEnabled() => true;
        public int GetMetaDataVersion() => 7;
        public string GetEndPointReferenceAddress() => "urn:uuid:5e1c2a9e-3b57-4e1f-9a2b-0c8d7f6e5d4c";
        public string GetXAddress() => "http://printer.local:5357/wsd";
        public int GetWsdInstanceId() => 31;
    }
}
