/*
 * Factories that build the proxy and stub objects for each remoted interface of the peripherals
 * IPC layer, plus a holder that exposes one such factory. Each interface gets three methods. A
 * proxy maker is used on the client when a stub id arrives. A stub maker is used on the server to
 * wrap a local implementation under a key and id. An accessor unwraps a stub back to the
 * implementation it holds. Marshallers and the connector reach these methods through
 * IInterfaceBrokers.Peripheralsi, and each proxy or stub created here keeps the same brokers
 * object, so any nested values it decodes go through the same factories.
 */
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Peripheralsi
{
    /// <summary>
    /// Every member is virtual, so a subclass can return different proxy or stub objects for chosen
    /// interfaces while the others keep these defaults.
    /// </summary>
    public class InterfaceBroker
    {
        virtual public IProxy MakePeripheralsProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new PeripheralsProxy(id, ch, brokers);
        }
        
        /// <summary>
        /// Wraps a local implementation so that incoming calls for the given id can be dispatched
        /// to it; key is stored on the stub unchanged and exposed as its Key.
        /// </summary>
        virtual public IStub MakePeripheralsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPeripherals instance)
        {
            return new PeripheralsStub(key, id, ch, brokers, instance);
        }
        
        /// <summary>
        /// The stub must be a PeripheralsStub: for any other stub the as-cast yields null and
        /// reading Instance throws NullReferenceException. The same rule holds for each
        /// Get...Instance method below with its own stub type.
        /// </summary>
        virtual public IPeripherals GetPeripheralsInstance(IStub stub)
        {
            return (stub as PeripheralsStub).Instance;
        }
        
        /// <summary>
        /// The session proxy is made with the same handler and brokers, so calls on the session
        /// travel over the connection that delivered it.
        /// </summary>
        virtual public IProxy MakeServerSessionProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new ServerSessionProxy(id, ch, brokers);
        }
        
        virtual public IStub MakeServerSessionStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IServerSession instance)
        {
            return new ServerSessionStub(key, id, ch, brokers, instance);
        }
        
        virtual public IServerSession GetServerSessionInstance(IStub stub)
        {
            return (stub as ServerSessionStub).Instance;
        }
        
        virtual public IProxy MakeButtonNotificationsProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new ButtonNotificationsProxy(id, ch, brokers);
        }
        
        virtual public IStub MakeButtonNotificationsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IButtonNotifications instance)
        {
            return new ButtonNotificationsStub(key, id, ch, brokers, instance);
        }
        
        virtual public IButtonNotifications GetButtonNotificationsInstance(IStub stub)
        {
            return (stub as ButtonNotificationsStub).Instance;
        }
        
        virtual public IProxy MakePeripheralsStateNotificationsProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new PeripheralsStateNotificationsProxy(id, ch, brokers);
        }
        
        virtual public IStub MakePeripheralsStateNotificationsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPeripheralsStateNotifications instance)
        {
            return new PeripheralsStateNotificationsStub(key, id, ch, brokers, instance);
        }
        
        virtual public IPeripheralsStateNotifications GetPeripheralsStateNotificationsInstance(IStub stub)
        {
            return (stub as PeripheralsStateNotificationsStub).Instance;
        }
        
        virtual public IProxy MakePeripheralsLightNotificationsProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new PeripheralsLightNotificationsProxy(id, ch, brokers);
        }
        
        virtual public IStub MakePeripheralsLightNotificationsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPeripheralsLightNotifications instance)
        {
            return new PeripheralsLightNotificationsStub(key, id, ch, brokers, instance);
        }
        
        virtual public IPeripheralsLightNotifications GetPeripheralsLightNotificationsInstance(IStub stub)
        {
            return (stub as PeripheralsLightNotificationsStub).Instance;
        }
        
        virtual public IProxy MakeConsoleProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new ConsoleProxy(id, ch, brokers);
        }
        
        virtual public IStub MakeConsoleStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IConsole instance)
        {
            return new ConsoleStub(key, id, ch, brokers, instance);
        }
        
        virtual public IConsole GetConsoleInstance(IStub stub)
        {
            return (stub as ConsoleStub).Instance;
        }
        
        virtual public IProxy MakePrimarySleepButtonNotificationsProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new PrimarySleepButtonNotificationsProxy(id, ch, brokers);
        }
        
        virtual public IStub MakePrimarySleepButtonNotificationsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IPrimarySleepButtonNotifications instance)
        {
            return new PrimarySleepButtonNotificationsStub(key, id, ch, brokers, instance);
        }
        
        virtual public IPrimarySleepButtonNotifications GetPrimarySleepButtonNotificationsInstance(IStub stub)
        {
            return (stub as PrimarySleepButtonNotificationsStub).Instance;
        }
        
        virtual public IProxy MakeSnmpSettingsProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new SnmpSettingsProxy(id, ch, brokers);
        }
        
        virtual public IStub MakeSnmpSettingsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, ISnmpSettings instance)
        {
            return new SnmpSettingsStub(key, id, ch, brokers, instance);
        }
        
        virtual public ISnmpSettings GetSnmpSettingsInstance(IStub stub)
        {
            return (stub as SnmpSettingsStub).Instance;
        }
        
        virtual public IProxy MakeWsdPrintSettingsProxy(int id, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            return new WsdPrintSettingsProxy(id, ch, brokers);
        }
        
        virtual public IStub MakeWsdPrintSettingsStub(object key, int id, ConnectionHandler ch, IInterfaceBrokers brokers, IWsdPrintSettings instance)
        {
            return new WsdPrintSettingsStub(key, id, ch, brokers, instance);
        }
        
        virtual public IWsdPrintSettings GetWsdPrintSettingsInstance(IStub stub)
        {
            return (stub as WsdPrintSettingsStub).Instance;
        }
    }
    /// <summary>
    /// Default brokers object; the Connect and RegisterServer overloads that take no brokers create
    /// one of these.
    /// </summary>
    public class InterfaceBrokers : IInterfaceBrokers
    {
        public InterfaceBrokers()
        {
            // One broker per brokers object, never replaced, since the property has no setter.
            Peripheralsi = new InterfaceBroker();
        }

        public InterfaceBroker Peripheralsi { get; }
    }
}
