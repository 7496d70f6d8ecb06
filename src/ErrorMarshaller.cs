using System.IO;
using Ixvera.Proglibs.Ipc2;
using Ipc2.CSharp;

namespace Ixvera.IFace.Peripheralsi
{
		/// <summary>
		/// Turns an Error into bytes and back, in the order ErrorType, Code, Mri, Message.
		/// </summary>
		public static class ErrorMarshaller
		{
			/// <summary>
			/// Adds 4 bytes for ErrorType to the three string sizes, matching what Encode writes.
			/// </summary>
			public static int SizeOf(Error value) 
			{
				var result = 0;
				result += ErrorTypeMarshaller.SizeOf(value.ErrorType);
				result += StringMarshaller.SizeOf(value.Code);
				result += StringMarshaller.SizeOf(value.Mri);
				result += StringMarshaller.SizeOf(value.Message);
				return result;
			}
			
			/// <summary>
			/// The write order here defines the wire layout. Decode must read fields in exactly
			/// this sequence.
			/// </summary>
			public static void Encode(BinaryWriter toSend, Error item, ConnectionHandler ch, IInterfaceBrokers brokers) 
			{
				ErrorTypeMarshaller.Encode(toSend, item.ErrorType, ch);
				StringMarshaller.Encode(toSend, item.Code, ch);
				StringMarshaller.Encode(toSend, item.Mri, ch);
				StringMarshaller.Encode(toSend, item.Message, ch);
			}		
			
			/// <summary>
			/// Initializer members run top to bottom, so each read takes the next field Encode
			/// wrote.
			/// </summary>
			public static Error Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
			{
				return new Error
				{
				ErrorType = ErrorTypeMarshaller.Decode(data, ch),
				Code = StringMarshaller.Decode(data, ch),
				Mri = StringMarshaller.Decode(data, ch),
				Message = StringMarshaller.Decode(data, ch),
				};
			}
	}
}
