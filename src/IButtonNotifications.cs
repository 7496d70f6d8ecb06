/*
 * Callback for being told which Button was pressed.
 */
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
	public interface IButtonNotifications
	{		
		void NotifyButtonPressed(Button button );
	}
}
