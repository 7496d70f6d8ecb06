/*
 * Drives one PeripheralsService through the client interface from server registration to teardown,
 * printing each step. One Program instance observes buttons, the sleep softswitch, lights and
 * peripherals state, so the lines its notification methods print show what the controller sent
 * back. SnmpSettings and WsdSettings work the other way, as providers the controller reads from.
 * Setup runs server, then connection, then session, then observers, and teardown runs in reverse;
 * the name "example" ties the session and both providers together.
 */
using System;
using System.Collections.Generic;
using Controller;
using Ixvera.IFace.Peripheralsi;

namespace Example
{
    /// <summary>
    /// Serves the controller stand-in and uses every call as a client would, printing what it
    /// sends and what comes back.
    /// </summary>
    class Program : IButtonNotifications, IPrimarySleepButtonNotifications, IPeripheralsLightNotifications, IPeripheralsStateNotifications
    {
        static void Main()
        {
            // The two numbers are the console version and model, which come back unchanged from
            // GetVersion and GetModel below. Main keeps controller as a direct reference, so it
            // can print the controller's state beside what it sent through the connection.
            var controller = new PeripheralsService(3, 1207);
            PeripheralsConnector.RegisterServer(controller);
            // Connect comes after RegisterServer, so that a server is registered when the client
            // connects.
            IPeripherals peripherals = PeripheralsConnector.Connect();
            Console.WriteLine("connected to the peripherals server");

            IServerSession session = peripherals.RegisterClient("example");
            Console.WriteLine("registered client; the controller holds: " + string.Join(", ", controller.ClientNames));
            // The same object is registered for all four kinds of notification, and each of its
            // handlers prints a line starting with back.
            var observer = new Program();
            session.RegisterButtonsObserver(observer);
            session.RegisterPrimarySoftswitchObserver(observer);
            session.RegisterLightsStateObserver(observer);
            session.RegisterPeripheralsStateObserver(observer);

            // Every button reaches the button observers, and Sleep also reaches the softswitch
            // observers, so Sleep should print two back lines and Go one.
            foreach (Button button in new[] { Button.Go, Button.Sleep })
            {
                Console.WriteLine("press " + button);
                session.ButtonPressed(button);
            }

            Console.WriteLine("set lights Usb On, AlertLampYellow Blink");
            // Only the two listed lights change; the controller stores each update and passes the
            // list on to every lights observer.
            session.SetLights(new List<LightUpdate>
            {
                new LightUpdate { LightName = Light.Usb, State = LightState.On },
                new LightUpdate { LightName = Light.AlertLampYellow, State = LightState.Blink },
            });
            foreach (KeyValuePair<Light, LightState> light in controller.Lights)
            {
                Console.WriteLine("  controller light " + light.Key + " is " + light.Value);
            }

            // The first pass sets all four on and the second sets them off, so the printed
            // controller values should read True, then False.
            foreach (bool on in new[] { true, false })
            {
                Console.WriteLine("switch power, engine power, buzzer and touch screen " + (on ? "on" : "off"));
                session.SetPower(on);
                session.SetEnginePower(on);
                session.SetBuzzer(on);
                session.SetTouchScreen(on);
                Console.WriteLine("  controller: power " + controller.Power + ", engine power " + controller.EnginePower
                                  + ", buzzer " + controller.Buzzer + ", touch screen " + controller.TouchScreen);
            }

            // Despite its name, this call hands back the controller's console to call, not an
            // observer registration.
            IConsole console = session.RegisterConsoleObserver();
            Console.WriteLine("set console attributes: brightness 80, contrast 0, the rest unset");
            // Contrast 0 is a set value and overwrites the console's contrast, while fields left
            // null keep what the console already had, so the console then holds brightness 80 and
            // contrast 0 and its other fields are unchanged.
            console.SetAttributes(new ConsoleAttributes { Brightness = 80, Contrast = 0 });
            Console.WriteLine("  got " + console.GetAttributes());
            console.AutoAdjust();
            // AutoAdjustCount is read from the controller itself, and one AutoAdjust call makes it
            // 1.
            Console.WriteLine("auto adjust; the controller has adjusted " + controller.Console.AutoAdjustCount + " time(s)");
            Console.WriteLine("  console version " + console.GetVersion() + ", model " + console.GetModel());

            Console.WriteLine("the controller reports two errors");
            // ReportErrors is called on the controller, not through the session, as the device
            // side would, and every state observer gets the list. Mri is null in one error and
            // empty in the other, so both cases go through.
            controller.ReportErrors(new List<Error>
            {
                new Error { ErrorType = ErrorType.Mre, Code = "E-101", Mri = null, Message = "Paper jam in tray 2" },
                new Error { ErrorType = ErrorType.Warning, Code = "W-7", Mri = "", Message = "Toner low" },
            });

            Console.WriteLine("register SNMP settings");
            var snmpSettings = new SnmpSettings();
            peripherals.RegisterSnmpSettings("example", snmpSettings);
            // The controller finds the provider by the name it was registered under, and each
            // getter called on it below is answered by this program's SnmpSettings.
            ISnmpSettings snmp = controller.GetSnmpSettings("example");
            Console.WriteLine("  controller reads: enabled " + snmp.GetEnabled() + ", job MIB " + snmp.GetJobMibEnabled()
                              + ", v1/v2c " + snmp.GetV1V2cEnabled() + ", v1/v2c write access " + snmp.GetV1V2cWriteAccessEnabled()
                              + ", v3 engine id " + snmp.GetV3EngineId());
            Console.WriteLine("  controller reads: Ixvera MIB " + snmp.GetIxveraMibEnabled() + ", Canon MIB " + snmp.GetCanonMibEnabled()
                              + ", PPM/PPG MIB " + snmp.GetPpmPpgMibEnabled());
            snmp.GetV1V2cCommunities().ForEach(community => Console.WriteLine("  controller reads " + community));
            snmp.GetAuthorisations().ForEach(authorisation => Console.WriteLine("  controller reads " + authorisation));

            Console.WriteLine("register WSD print settings");
            var wsdSettings = new WsdSettings();
            peripherals.RegisterWsdSettings("example", wsdSettings);
            IWsdPrintSettings wsd = controller.GetWsdSettings("example");
            Console.WriteLine("  controller reads: enabled " + wsd.GetEnabled() + ", metadata version " + wsd.GetMetaDataVersion()
                              + ", instance id " + wsd.GetWsdInstanceId());
            Console.WriteLine("  controller reads: endpoint reference " + wsd.GetEndPointReferenceAddress() + ", XAddress " + wsd.GetXAddress());

            // Unregistering takes the provider, not the name, so the instances registered above
            // are passed back, and afterwards both lookups should print False.
            peripherals.UnregisterSnmpSettings(snmpSettings);
            peripherals.UnregisterWsdSettings(wsdSettings);
            Console.WriteLine("unregistered the settings; the controller holds SNMP settings: " + (controller.GetSnmpSettings("example") != null)
                              + ", WSD settings: " + (controller.GetWsdSettings("example") != null));

            session.UnregisterClient();
            Console.WriteLine("unregistered client; the controller holds " + controller.ClientNames.Count + " client(s)");
            PeripheralsConnector.Disconnect(peripherals);
            PeripheralsConnector.UnregisterServer();
            Console.WriteLine("disconnected and unregistered the server");
        }

        public void NotifyButtonPressed(Button button)
        {
            Console.WriteLine("  back: button " + button + " pressed");
        }

        public void NotifySleepButtonPressed()
        {
            Console.WriteLine("  back: sleep button pressed");
        }

        public void LightsChanged(List<LightUpdate> lights)
        {
            lights.ForEach(light => Console.WriteLine("  back: " + light));
        }

        public void ErrorListChanged(List<Error> errors)
        {
            errors.ForEach(error => Console.WriteLine("  back: " + error));
        }
    }

    /// <summary>
    /// Every getter returns a fixed value for the controller to read back. Each call builds both
    /// lists anew, so every reader gets its own copy.
    /// </summary>
    class SnmpSettings : ISnmpSettings
    {
        public bool GetEnabled() => true;
        public bool GetJobMibEnabled() => true;
        public bool GetV1V2cEnabled() => true;
        public bool GetV1V2cWriteAccessEnabled() => false;
        public string GetV3EngineId() => "80001f88804578616d706c65";
        public bool GetIxveraMibEnabled() => true;
        public bool GetCanonMibEnabled() => false;
        public bool GetPpmPpgMibEnabled() => false;

        public List<Community> GetV1V2cCommunities() => new List<Community>
        {
            new Community { CommunityName = "public", Readwrite = false },
            new Community { CommunityName = "service", Readwrite = true },
        };

        public List<Authorisation> GetAuthorisations() => new List<Authorisation>
        {
            new Authorisation { User = "operator", Password = "example", Readwrite = true },
        };
    }

    class WsdSettings : IWsdPrintSettings
    {
        public bool GetEnabled() => true;
        public int GetMetaDataVersion() => 2;
        public string GetEndPointReferenceAddress() => "urn:uuid:0b7e3f52-1c4d-4a8e-9f60-2d5b8c7a1e93";
        public string GetXAddress() => "http://localhost:5357/example";
        public int GetWsdInstanceId() => 1;
    }
}
