// Stand-in for the printer controller's peripherals service: the host program that implements
// IPeripherals and drives the device is not rebuilt. This one holds plain state, with no device
// behind it, and calls the clients' observers and providers back.
using System;
using System.Collections.Generic;
using Ixvera.IFace.Peripheralsi;

namespace Controller
{
    public class PeripheralsService : IPeripherals
    {
        private readonly object mLock = new object();
        private readonly Dictionary<string, ServerSession> mSessions = new Dictionary<string, ServerSession>();
        private readonly Dictionary<string, ISnmpSettings> mSnmpSettings = new Dictionary<string, ISnmpSettings>();
        private readonly Dictionary<string, IWsdPrintSettings> mWsdSettings = new Dictionary<string, IWsdPrintSettings>();
        private readonly Dictionary<Light, LightState> mLights = new Dictionary<Light, LightState>();
        private List<Error> mErrors = new List<Error>();

        public PeripheralsService(int consoleVersion, int consoleModel)
        {
            Console = new ControllerConsole(consoleVersion, consoleModel);
        }

        /// <summary>
        /// The controller's one console, handed to every client that asks for it.
        /// </summary>
        public ControllerConsole Console { get; }
        public bool Power { get; private set; }
        public bool EnginePower { get; private set; }
        public bool Buzzer { get; private set; }
        public bool TouchScreen { get; private set; }

        /// <summary>
        /// The names of the clients that hold a session.
        /// </summary>
        public List<string> ClientNames
        {
            get { lock (mLock) return new List<string>(mSessions.Keys); }
        }

        public Dictionary<Light, LightState> Lights
        {
            get { lock (mLock) return new Dictionary<Light, LightState>(mLights); }
        }

        public List<Error> Errors
        {
            get { lock (mLock) return new List<Error>(mErrors); }
        }

        /// <summary>
        /// The SNMP settings provider registered under name, or null. Its getters are calls to the
        /// client that registered it.
        /// </summary>
        public ISnmpSettings GetSnmpSettings(string name)
        {
            lock (mLock) return mSnmpSettings.GetValueOrDefault(name);
        }

        public IWsdPrintSettings GetWsdSettings(string name)
        {
            lock (mLock) return mWsdSettings.GetValueOrDefault(name);
        }

        /// <summary>
        /// What the device does when its errors change: keeps the new list and tells every state
        /// observer.
        /// </summary>
        public void ReportErrors(List<Error> errors)
        {
            lock (mLock) mErrors = new List<Error>(errors);
            foreach (IPeripheralsStateNotifications observer in Observers(session => session.StateObservers))
            {
                observer.ErrorListChanged(errors);
            }
        }

        public IServerSession RegisterClient(string name)
        {
            var session = new ServerSession(this, name);
            lock (mLock) mSessions[name] = session;
            return session;
        }

        public void RegisterSnmpSettings(string name, ISnmpSettings client)
        {
            lock (mLock) mSnmpSettings[name] = client;
        }

        public void UnregisterSnmpSettings(ISnmpSettings client)
        {
            lock (mLock) RemoveValue(mSnmpSettings, client);
        }

        public void RegisterWsdSettings(string name, IWsdPrintSettings client)
        {
            lock (mLock) mWsdSettings[name] = client;
        }

        public void UnregisterWsdSettings(IWsdPrintSettings client)
        {
            lock (mLock) RemoveValue(mWsdSettings, client);
        }

        private static void RemoveValue<T>(Dictionary<string, T> providers, T provider)
        {
            foreach (KeyValuePair<string, T> entry in providers)
            {
                if (ReferenceEquals(entry.Value, provider))
                {
                    providers.Remove(entry.Key);
                    return;
                }
            }
        }

        /// <summary>
        /// Every session's observers of one kind, copied so they are called outside the lock.
        /// </summary>
        private List<T> Observers<T>(Func<ServerSession, List<T>> kind)
        {
            var observers = new List<T>();
            lock (mLock)
            {
                foreach (ServerSession session in mSessions.Values)
                {
                    observers.AddRange(kind(session));
                }
            }
            return observers;
        }

        private class ServerSession : IServerSession
        {
            private readonly PeripheralsService mService;
            private readonly string mName;

            public ServerSession(PeripheralsService service, string name)
            {
                mService = service;
                mName = name;
            }

            public List<IButtonNotifications> ButtonObservers { get; } = new List<IButtonNotifications>();
            public List<IPrimarySleepButtonNotifications> SoftswitchObservers { get; } = new List<IPrimarySleepButtonNotifications>();
            public List<IPeripheralsLightNotifications> LightsObservers { get; } = new List<IPeripheralsLightNotifications>();
            public List<IPeripheralsStateNotifications> StateObservers { get; } = new List<IPeripheralsStateNotifications>();

            public void RegisterButtonsObserver(IButtonNotifications observer)
            {
                lock (mService.mLock) ButtonObservers.Add(observer);
            }

            public void ButtonPressed(Button button)
            {
                foreach (IButtonNotifications observer in mService.Observers(session => session.ButtonObservers))
                {
                    observer.NotifyButtonPressed(button);
                }
                if (button == Button.Sleep)
                {
                    foreach (IPrimarySleepButtonNotifications observer in mService.Observers(session => session.SoftswitchObservers))
                    {
                        observer.NotifySleepButtonPressed();
                    }
                }
            }

            public void SetLights(List<LightUpdate> lights)
            {
                lock (mService.mLock)
                {
                    foreach (LightUpdate light in lights)
                    {
                        mService.mLights[light.LightName] = light.State;
                    }
                }
                foreach (IPeripheralsLightNotifications observer in mService.Observers(session => session.LightsObservers))
                {
                    observer.LightsChanged(lights);
                }
            }

            public void SetPower(bool on)
            {
                mService.Power = on;
            }

            public void SetEnginePower(bool on)
            {
                mService.EnginePower = on;
            }

            public void SetBuzzer(bool enable)
            {
                mService.Buzzer = enable;
            }

            public void SetTouchScreen(bool on)
            {
                mService.TouchScreen = on;
            }

            public IConsole RegisterConsoleObserver()
            {
                return mService.Console;
            }

            public void RegisterPeripheralsStateObserver(IPeripheralsStateNotifications client)
            {
                lock (mService.mLock) StateObservers.Add(client);
            }

            public void RegisterPrimarySoftswitchObserver(IPrimarySleepButtonNotifications observer)
            {
                lock (mService.mLock) SoftswitchObservers.Add(observer);
            }

            public void RegisterLightsStateObserver(IPeripheralsLightNotifications client)
            {
                lock (mService.mLock) LightsObservers.Add(client);
            }

            public void UnregisterClient()
            {
                lock (mService.mLock) mService.mSessions.Remove(mName);
            }
        }
    }
}
