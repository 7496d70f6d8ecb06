/*
 * Sends an ErrorType as its underlying int value.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
	public static class ErrorTypeMarshaller {
		
		public static int SizeOf(ErrorType value) {
			// Always 4, matching the int Encode writes.
			return 4;
		}

		public static void Encode(BinaryWriter toSend, ErrorType value, ConnectionHandler ch) {
			toSend.Write((int)value);
		}

		/// <summary>
		/// Casting accepts any int, so an unknown number decodes to an ErrorType that no member
		/// names.
		/// </summary>
		public static ErrorType Decode(BinaryReader data, ConnectionHandler ch) {
			return ((ErrorType)data.ReadInt32());
		}
	}
}
