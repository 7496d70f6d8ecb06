/*
 * Turns a Community into bytes and back, writing CommunityName and then Readwrite.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
		public static class CommunityMarshaller
		{
			/// <summary>
			/// Sums the same two field sizes Encode writes, so the result matches the encoded
			/// length.
			/// </summary>
			public static int SizeOf(Community value) 
			{
				var result = 0;
				result += StringMarshaller.SizeOf(value.CommunityName);
				result += BoolMarshaller.SizeOf(value.Readwrite);
				return result;
			}
			
			public static void Encode(BinaryWriter toSend, Community item, ConnectionHandler ch, IInterfaceBrokers brokers) 
			{
				StringMarshaller.Encode(toSend, item.CommunityName, ch);
				BoolMarshaller.Encode(toSend, item.Readwrite, ch);
			}		
			
			/// <summary>
			/// Initializer order matches Encode's write order, which the stream depends on.
			/// </summary>
			public static Community Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
			{
				return new Community
				{
				CommunityName = StringMarshaller.Decode(data, ch),
				Readwrite = BoolMarshaller.Decode(data, ch),
				};
			}
	}
}
