/*
 * Sends a list of Error as a 4-byte count followed by each item encoded by ErrorMarshaller, and
 * decodes the same layout.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{		
	public static class ErrorListMarshaller {
		
		public static int SizeOf(List<Error> value) {
			// 4 bytes for the count, then each item's size. An empty list is 4 bytes.
			int totalSize = sizeof(int);
			foreach(Error item in value)
				totalSize += ErrorMarshaller.SizeOf(item);
			return totalSize;
		}
		
		public static void Encode(BinaryWriter toSend, List<Error> errorList , ConnectionHandler ch, IInterfaceBrokers brokers ) {
			// Encodes from a copy so the count written matches the items written. A null list
			// throws.
			List<Error> tmpList = new List<Error>(errorList);
			int length = tmpList.Count;
			toSend.Write(length);
			for(int i = 0; i < length; i++) {
				ErrorMarshaller.Encode(toSend, tmpList[i], ch, brokers);
			}
		}
	
		public static List<Error> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers) {			
			// The count is read first and sizes the list. A negative count throws.
			int length = data.ReadInt32();
			List<Error> errorList = new List<Error>(length);
			for(int i = 0; i < length; i++) {
				errorList.Add( ErrorMarshaller.Decode(data, ch, brokers) );
			}
			return errorList;
		}
	}
}
