/*
 * Callback that receives a list of LightUpdate entries when lights change.
 */
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;
using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{
	public interface IPeripheralsLightNotifications
	{		
		void LightsChanged(List<LightUpdate> lights );
	}
}
