/*
 * A client's session for button, light, power, buzzer and touch-screen control, and for
 * registering observers of buttons, peripheral state, the primary soft switch and light state.
 */
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;
using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{
	public interface IServerSession
	{		
		/// <summary>
		/// Takes an IButtonNotifications observer, the same interface that receives
		/// NotifyButtonPressed.
		/// </summary>
		void RegisterButtonsObserver(IButtonNotifications observer );
		void ButtonPressed(Button button );
		void SetLights(List<LightUpdate> lights );
		void SetPower(bool on );
		void SetEnginePower(bool on );
		void SetBuzzer(bool enable );
		void SetTouchScreen(bool on );
		/// <summary>
		/// Unlike the other registrations, this one returns the console interface.
		/// </summary>
		IConsole RegisterConsoleObserver();
		void RegisterPeripheralsStateObserver(IPeripheralsStateNotifications client );
		void RegisterPrimarySoftswitchObserver(IPrimarySleepButtonNotifications observer );
		void RegisterLightsStateObserver(IPeripheralsLightNotifications client );
		void UnregisterClient();
	}
}
