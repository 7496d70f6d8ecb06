/*
 * Sends a list of Authorisation as a 4-byte count followed by each item encoded by
 * AuthorisationMarshaller, and rebuilds the list from that layout.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{		
	public static class AuthorisationsMarshaller {
		
		public static int SizeOf(List<Authorisation> value) {
			// Starts with 4 bytes for the count prefix. An empty list therefore sizes to 4 and
			// encodes as just a zero.
			int totalSize = sizeof(int);
			foreach(Authorisation item in value)
				totalSize += AuthorisationMarshaller.SizeOf(item);
			return totalSize;
		}
		
		public static void Encode(BinaryWriter toSend, List<Authorisation> authorisations , ConnectionHandler ch, IInterfaceBrokers brokers ) {
			// Copying first lets the written count and the encoded items come from one snapshot. A
			// null list throws ArgumentNullException here.
			List<Authorisation> tmpList = new List<Authorisation>(authorisations);
			int length = tmpList.Count;
			toSend.Write(length);
			for(int i = 0; i < length; i++) {
				AuthorisationMarshaller.Encode(toSend, tmpList[i], ch, brokers);
			}
		}
	
		public static List<Authorisation> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers) {			
			// The count must be read before any item. A negative count makes the List constructor
			// throw, and a short stream throws EndOfStreamException.
			int length = data.ReadInt32();
			List<Authorisation> authorisations = new List<Authorisation>(length);
			for(int i = 0; i < length; i++) {
				authorisations.Add( AuthorisationMarshaller.Decode(data, ch, brokers) );
			}
			return authorisations;
		}
	}
}
