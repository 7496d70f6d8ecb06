/*
 * Sends a list of LightUpdate as a 4-byte count followed by each item encoded by
 * LightUpdateMarshaller, and decodes the same layout.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

using System.Collections.Generic;

namespace Ixvera.IFace.Peripheralsi
{		
	public static class LightUpdatesMarshaller {
		
		public static int SizeOf(List<LightUpdate> value) {
			// 4 bytes for the count plus each item's size. An empty list is 4 bytes.
			int totalSize = sizeof(int);
			foreach(LightUpdate item in value)
				totalSize += LightUpdateMarshaller.SizeOf(item);
			return totalSize;
		}
		
		public static void Encode(BinaryWriter toSend, List<LightUpdate> lightUpdates , ConnectionHandler ch, IInterfaceBrokers brokers ) {
			// Encodes from a copy so the count and the items come from one snapshot. A null list
			// throws.
			List<LightUpdate> tmpList = new List<LightUpdate>(lightUpdates);
			int length = tmpList.Count;
			toSend.Write(length);
			for(int i = 0; i < length; i++) {
				LightUpdateMarshaller.Encode(toSend, tmpList[i], ch, brokers);
			}
		}
	
		public static List<LightUpdate> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers) {			
			// The count is read before the items and sizes the list. A negative count throws.
			int length = data.ReadInt32();
			List<LightUpdate> lightUpdates = new List<LightUpdate>(length);
			for(int i = 0; i < length; i++) {
				lightUpdates.Add( LightUpdateMarshaller.Decode(data, ch, brokers) );
			}
			return lightUpdates;
		}
	}
}
