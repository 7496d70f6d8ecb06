/*
 * Drives a served session through its proxies. The tests cover button presses fanned out to
 * observers on two connections, the sleep button reaching the softswitch observer, lights set on
 * the controller and echoed back, and the power and device switches. They also cover console
 * attributes that keep unset fields null, error lists pushed from the controller, and settings
 * providers the controller reads back over the connection until they are unregistered. Each test
 * builds its own Served, so no state carries over from one test to the next.
 */
using System.Collections.Generic;
using Xunit;

namespace Ixvera.IFace.Peripheralsi.Tests
{
    public class SessionTests
    {
        [Fact]
        public void ButtonPressesReachEveryClientsObserverInOrder()
        {
            using (var served = new Served())
            {
                // The two recording clients live in this process on separate connections, so their
                // callbacks come back over those connections.
                var panel = new RecordingClient();
                var monitor = new RecordingClient();
                IServerSession session = served.Peripherals.RegisterClient("panel");
                session.RegisterButtonsObserver(panel);
                IPeripherals other = PeripheralsConnector.Connect();
                other.RegisterClient("monitor").RegisterButtonsObserver(monitor);

                // Presses enter through one session and must reach both observers, in the order
                // they were sent.
                session.ButtonPressed(Button.Go);
                session.ButtonPressed(Button.OpenTray);

                Assert.Equal(new[] { Button.Go, Button.OpenTray }, panel.Buttons);
                Assert.Equal(new[] { Button.Go, Button.OpenTray }, monitor.Buttons);
            }
        }

        [Fact]
        public void SleepPressAlsoReachesSoftswitchObserver()
        {
            using (var served = new Served())
            {
                var client = new RecordingClient();
                IServerSession session = served.Peripherals.RegisterClient("panel");
                session.RegisterPrimarySoftswitchObserver(client);

                // SoftOnOff must not count as a sleep press; only Button.Sleep reaches
                // NotifySleepButtonPressed.
                session.ButtonPressed(Button.SoftOnOff);
                Assert.Equal(0, client.SleepPresses);
                session.ButtonPressed(Button.Sleep);
                Assert.Equal(1, client.SleepPresses);
            }
        }

        [Fact]
        public void LightsAreSetAndComeBackToObserver()
        {
            using (var served = new Served())
            {
                var client = new RecordingClient();
                IServerSession session = served.Peripherals.RegisterClient("panel");
                session.RegisterLightsStateObserver(client);
                var lights = new List<LightUpdate>
                {
                    new LightUpdate { LightName = Light.Usb, State = LightState.On },
                    new LightUpdate { LightName = Light.AlertLampRed, State = LightState.Blink },
                };

                // Each named light is set on the controller, and the same list comes back to the
                // lights observer exactly once. The comparison relies on LightUpdate comparing by
                // fields.
                session.SetLights(lights);

                Assert.Equal(LightState.On, served.Controller.Lights[Light.Usb]);
                Assert.Equal(LightState.Blink, served.Controller.Lights[Light.AlertLampRed]);
                Assert.Equal(lights, Assert.Single(client.Lights));
            }
        }

        [Fact]
        public void PowerAndDevicesFollowEachCall()
        {
            using (var served = new Served())
            {
                IServerSession session = served.Peripherals.RegisterClient("panel");
                // Each setter is checked both on and off, so a setter that only ever sets true, or
                // one wired to the wrong field, fails one of the two tuples.
                session.SetPower(true);
                session.SetEnginePower(true);
                session.SetBuzzer(true);
                session.SetTouchScreen(true);
                Assert.Equal((true, true, true, true), (served.Controller.Power, served.Controller.EnginePower, served.Controller.Buzzer, served.Controller.TouchScreen));

                session.SetPower(false);
                session.SetEnginePower(false);
                session.SetBuzzer(false);
                session.SetTouchScreen(false);
                Assert.Equal((false, false, false, false), (served.Controller.Power, served.Controller.EnginePower, served.Controller.Buzzer, served.Controller.TouchScreen));
            }
        }

        [Fact]
        public void ConsoleKeepsMissingAttributesMissing()
        {
            using (var served = new Served())
            {
                IConsole console = served.Peripherals.RegisterClient("panel").RegisterConsoleObserver();
                // Brightness is 0 to tell zero apart from a missing value, and Sharpness is left
                // unset so it must come back null.
                var set = new ConsoleAttributes { Brightness = 0, Contrast = 55, RefreshRate = 60 };

                console.SetAttributes(set);
                ConsoleAttributes got = console.GetAttributes();
                // AutoAdjust is called twice, and the count of 2 below shows that each call
                // reached the controller.
                console.AutoAdjust();
                console.AutoAdjust();

                Assert.Equal(set, got);
                Assert.Equal(0, got.Brightness);
                Assert.Null(got.Sharpness);
                Assert.Equal(2, served.Controller.Console.AutoAdjustCount);
                // These are the version and model that Served built the controller with.
                Assert.Equal(12, console.GetVersion());
                Assert.Equal(4100, console.GetModel());
            }
        }

        [Fact]
        public void ErrorListsReachStateObserverFieldForField()
        {
            using (var served = new Served())
            {
                var client = new RecordingClient();
                served.Peripherals.RegisterClient("panel").RegisterPeripheralsStateObserver(client);
                // The first error has a null Mri next to text, and the second has only empty
                // strings, so null and empty must stay apart after marshalling.
                var errors = new List<Error>
                {
                    new Error { ErrorType = ErrorType.Mre, Code = "E-101", Mri = null, Message = "Paper jam in tray 2" },
                    new Error { ErrorType = ErrorType.Warning, Code = "", Mri = "", Message = "" },
                };

                // The controller pushes each list to the state observer. The empty list is still
                // delivered, and it arrives as the second entry.
                served.Controller.ReportErrors(errors);
                served.Controller.ReportErrors(new List<Error>());

                Assert.Equal(2, client.Errors.Count);
                Assert.Equal(errors, client.Errors[0]);
                Assert.Null(client.Errors[0][0].Mri);
                Assert.Empty(client.Errors[1]);
            }
        }

        [Fact]
        public void ControllerReadsSnmpSettingsUntilUnregistered()
        {
            using (var served = new Served())
            {
                var provider = new SnmpProvider();
                // The controller is given a proxy, not the provider itself, so each getter call
                // goes back over the connection to the provider.
                served.Peripherals.RegisterSnmpSettings("snmp", provider);
                ISnmpSettings held = served.Controller.GetSnmpSettings("snmp");

                Assert.NotSame(provider, held);
                Assert.Equal(
                    (true, false, true, false, "80001f8880e9630000d61ff449", false, true, false),
                    (held.GetEnabled(), held.GetJobMibEnabled(), held.GetV1V2cEnabled(), held.GetV1V2cWriteAccessEnabled(),
                     held.GetV3EngineId(), held.GetIxveraMibEnabled(), held.GetCanonMibEnabled(), held.GetPpmPpgMibEnabled()));
                Assert.Equal(provider.Communities, held.GetV1V2cCommunities());
                Assert.Equal(provider.Authorisations, held.GetAuthorisations());

                // Unregistering takes the provider object, while the lookup takes the name;
                // afterwards the name resolves to null.
                served.Peripherals.UnregisterSnmpSettings(provider);
                Assert.Null(served.Controller.GetSnmpSettings("snmp"));
            }
        }

        [Fact]
        public void ControllerReadsWsdSettingsUntilUnregistered()
        {
            using (var served = new Served())
            {
                var provider = new WsdProvider();
                // Works the same way as the SNMP test: the controller looks the provider up by
                // name and loses it once it is unregistered.
                served.Peripherals.RegisterWsdSettings("wsd", provider);
                IWsdPrintSettings held = served.Controller.GetWsdSettings("wsd");

                Assert.Equal(
                    (true, 7, "urn:uuid:5e1c2a9e-3b57-4e1f-9a2b-0c8d7f6e5d4c", "http://printer.local:5357/wsd", 31),
                    (held.GetEnabled(), held.GetMetaDataVersion(), held.GetEndPointReferenceAddress(), held.GetXAddress(), held.GetWsdInstanceId()));

                served.Peripherals.UnregisterWsdSettings(provider);
                Assert.Null(served.Controller.GetWsdSettings("wsd"));
            }
        }
    }
}
