/*
 * Callback invoked when the sleep button is pressed, carrying no arguments.
 */
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
	public interface IPrimarySleepButtonNotifications
	{		
		void NotifySleepButtonPressed();
	}
}
