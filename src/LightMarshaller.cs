/*
 * Sends a Light as its underlying int value.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
	public static class LightMarshaller {
		
		public static int SizeOf(Light value) {
			// Always 4, the size of the int Encode writes.
			return 4;
		}

		public static void Encode(BinaryWriter toSend, Light value, ConnectionHandler ch) {
			toSend.Write((int)value);
		}

		/// <summary>
		/// Any int casts to Light, so numbers outside 0 to 11 still decode without error.
		/// </summary>
		public static Light Decode(BinaryReader data, ConnectionHandler ch) {
			return ((Light)data.ReadInt32());
		}
	}
}
