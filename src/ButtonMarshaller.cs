/*
 * Sends a Button as its underlying int value.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
	public static class ButtonMarshaller {
		
		public static int SizeOf(Button value) {
			// Always 4, the size of the int Encode writes, whatever the value.
			return 4;
		}

		public static void Encode(BinaryWriter toSend, Button value, ConnectionHandler ch) {
			toSend.Write((int)value);
		}

		public static Button Decode(BinaryReader data, ConnectionHandler ch) {
			return ((Button)data.ReadInt32());
		}
	}
}
