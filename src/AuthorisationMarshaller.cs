/*
 * Turns an Authorisation into bytes and back, writing User, Password and Readwrite in that fixed
 * order.
 */
using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
		public static class AuthorisationMarshaller
		{
			/// <summary>
			/// Must equal the byte count Encode writes, since it sums the same three field sizes.
			/// </summary>
			public static int SizeOf(Authorisation value) 
			{
				var result = 0;
				result += StringMarshaller.SizeOf(value.User);
				result += StringMarshaller.SizeOf(value.Password);
				result += BoolMarshaller.SizeOf(value.Readwrite);
				return result;
			}
			
			public static void Encode(BinaryWriter toSend, Authorisation item, ConnectionHandler ch, IInterfaceBrokers brokers) 
			{
				StringMarshaller.Encode(toSend, item.User, ch);
				StringMarshaller.Encode(toSend, item.Password, ch);
				BoolMarshaller.Encode(toSend, item.Readwrite, ch);
			}		
			
			/// <summary>
			/// Object initializers run in textual order, so the reads consume fields in the order
			/// Encode wrote them. Swapping lines here would misread the stream.
			/// </summary>
			public static Authorisation Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
			{
				return new Authorisation
				{
				User = StringMarshaller.Decode(data, ch),
				Password = StringMarshaller.Decode(data, ch),
				Readwrite = BoolMarshaller.Decode(data, ch),
				};
			}
	}
}
