/*
 * Sends a list of Community as a 4-byte count followed by each item encoded by
 * CommunityMarshaller, and decodes the same layout.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{		
	public static class CommunitiesMarshaller {
		
		public static int SizeOf(List<Community> value) {
			// The count prefix takes 4 bytes, so two items cost 4 plus both item sizes.
			int totalSize = sizeof(int);
			foreach(Community item in value)
				totalSize += CommunityMarshaller.SizeOf(item);
			return totalSize;
		}
		
		public static void Encode(BinaryWriter toSend, List<Community> communities , ConnectionHandler ch, IInterfaceBrokers brokers ) {
			// The copy keeps the written count in step with the items encoded. A null argument
			// throws here.
			List<Community> tmpList = new List<Community>(communities);
			int length = tmpList.Count;
			toSend.Write(length);
			for(int i = 0; i < length; i++) {
				CommunityMarshaller.Encode(toSend, tmpList[i], ch, brokers);
			}
		}
	
		public static List<Community> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers) {			
			// Reads the count first, then exactly that many items. A negative count throws from
			// the List constructor.
			int length = data.ReadInt32();
			List<Community> communities = new List<Community>(length);
			for(int i = 0; i < length; i++) {
				communities.Add( CommunityMarshaller.Decode(data, ch, brokers) );
			}
			return communities;
		}
	}
}
