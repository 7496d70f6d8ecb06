/*
 * Sends a LightState as its underlying int value.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
	public static class LightStateMarshaller {
		
		public static int SizeOf(LightState value) {
			// Always 4, whatever the value, matching the int write.
			return 4;
		}

		public static void Encode(BinaryWriter toSend, LightState value, ConnectionHandler ch) {
			toSend.Write((int)value);
		}

		/// <summary>
		/// An unknown number such as 3 still casts to LightState without throwing.
		/// </summary>
		public static LightState Decode(BinaryReader data, ConnectionHandler ch) {
			return ((LightState)data.ReadInt32());
		}
	}
}
