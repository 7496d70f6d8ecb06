/*
 * Console operations: reading and setting attributes, auto-adjusting, and querying version and
 * model.
 */
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
	public interface IConsole
	{		
		ConsoleAttributes GetAttributes();
		void SetAttributes(ConsoleAttributes attributes );
		void AutoAdjust();
		int GetVersion();
		int GetModel();
	}
}
