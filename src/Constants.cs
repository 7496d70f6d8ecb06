/*
 * Declares the enums sent as ints by the marshallers, so each numeric value is part of the wire
 * format, plus the module name constant.
 */
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
	/// <summary>
	/// The numbers do not line up with Light: Button.Sleep is 3 while Light.SleepButton is 4, so
	/// one cannot be cast into the other.
	/// </summary>
	public enum Button
	{
		OpenTray = 0,
		HoStop = 1,
		Go = 2,
		Sleep = 3,
		SoftOnOff = 4,
		InitialSoftOnOff = 5,
	}
}
namespace Ixvera.IFace.Peripheralsi
{
	public enum Light
	{
		OpenTrayButton = 0,
		HoStopButton = 1,
		GoButton = 2,
		SoftOnOffButton = 3,
		SleepButton = 4,
		Usb = 5,
		AlertLampRed = 6,
		AlertLampYellow = 7,
		AlertLampGreen = 8,
		LightGuideRed = 9,
		LightGuideYellow = 10,
		LightGuideGreen = 11,
	}
}
namespace Ixvera.IFace.Peripheralsi
{
	public enum LightState
	{
		Off = 0,
		On = 1,
		Blink = 2,
	}
}
namespace Ixvera.IFace.Peripheralsi
{
	public enum ErrorType
	{
		Pe = 0,
		Morpe = 1,
		Mre = 2,
		Ore = 3,
		Warning = 4,
	}
}

/// <summary>
/// Holds the module name as a compile-time constant outside the namespace.
/// </summary>
internal struct Defines
{
	public const string ModuleName = "PERIPHERALSI";
}
