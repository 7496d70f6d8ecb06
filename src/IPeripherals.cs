/*
 * Entry point for clients: registers a named session, and registers or unregisters SNMP and WSD
 * settings providers.
 */
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
	public interface IPeripherals
	{		
		/// <summary>
		/// Returns the session object through which the client makes its further calls.
		/// </summary>
		IServerSession RegisterClient(string name );
		void RegisterSnmpSettings(string name, ISnmpSettings client );
		void UnregisterSnmpSettings(ISnmpSettings client );
		void RegisterWsdSettings(string name, IWsdPrintSettings client );
		void UnregisterWsdSettings(IWsdPrintSettings client );
	}
}
