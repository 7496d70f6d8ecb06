/*
 * Callback that receives the current list of Error entries when it changes.
 */
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;
using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{
	public interface IPeripheralsStateNotifications
	{		
		void ErrorListChanged(List<Error> errors );
	}
}
