/*
 * Sends a list of strings as a 4-byte count followed by each string written by StringMarshaller,
 * and rebuilds the list in order.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{		
	public static class StringListMarshaller {
		
		public static int SizeOf(List<string> value) {
			// 4 bytes for the count plus each string's encoded size.
			int totalSize = sizeof(int);
			foreach(string item in value)
				totalSize += StringMarshaller.SizeOf(item);
			return totalSize;
		}
		
		public static void Encode(BinaryWriter toSend, List<string> stringList , ConnectionHandler ch, IInterfaceBrokers brokers ) {
			// The copy keeps the written count equal to the strings encoded. A null list throws.
			List<string> tmpList = new List<string>(stringList);
			int length = tmpList.Count;
			toSend.Write(length);
			for(int i = 0; i < length; i++) {
				StringMarshaller.Encode(toSend, tmpList[i], ch);
			}
		}
	
		public static List<string> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers) {			
			// Reads the count, then exactly that many strings. A negative count throws from the
			// List constructor.
			int length = data.ReadInt32();
			List<string> stringList = new List<string>(length);
			for(int i = 0; i < length; i++) {
				stringList.Add( StringMarshaller.Decode(data, ch) );
			}
			return stringList;
		}
	}
}
