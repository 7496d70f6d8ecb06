/*
 * Holds one error report: its ErrorType, Code, Mri and Message, compared by content. Equality,
 * hashing and ToString cover all four fields, which ErrorMarshaller sends in the same order.
 */
using System;
using System.Text;
namespace Ixvera.IFace.Peripheralsi
{
		public class Error
		{
			public ErrorType ErrorType { get; set; }
			public string Code { get; set; } = ""; 
			public string Mri { get; set; } = ""; 
			public string Message { get; set; } = ""; 
		
			/// <summary>
            /// Create a new instance of the <see cref="Error" /> Type with default values
            /// </summary>
            public Error()
            {
            }
            
          	/// <summary>
          	/// orig must not be null. All four fields are copied, so the copy compares equal to
          	/// orig.
          	/// </summary>
          	public Error(Error orig)
            {
				this.ErrorType = orig.ErrorType;
				this.Code = orig.Code;
				this.Mri = orig.Mri;
				this.Message = orig.Message;
            }

                         /// <summary>
                         /// XORs the hashes of the fields == compares, skipping null strings.
                         /// ErrorType always contributes, so equal errors always hash alike.
                         /// </summary>
                         public override int GetHashCode() {
int result = 0;
				result ^= this.ErrorType.GetHashCode();
				if(this.Code != null) {
					result ^= this.Code.GetHashCode();
				}
				if(this.Mri != null) {
					result ^= this.Mri.GetHashCode();
				}
				if(this.Message != null) {
					result ^= this.Message.GetHashCode();
				}
				return result;
			}


			/// <summary>
			/// Any non-Error object, including null, gives false before the cast runs.
			/// </summary>
			public override bool Equals(Object obj) {
				return (obj is Error) && this == (Error)obj;
			}

			public static bool operator ==(Error lhs, Error rhs) {
				// Reference equality covers both-null. The object casts below keep the null check
				// from recursing.
				if (ReferenceEquals(lhs, rhs)) return true;

				if ((object)lhs == null || (object)rhs == null) return false;

				return (true
					&& lhs.ErrorType == rhs.ErrorType
					&& lhs.Code == rhs.Code
					&& lhs.Mri == rhs.Mri
					&& lhs.Message == rhs.Message
				);
			}
				
			public static bool operator !=(Error lhs, Error rhs) {
				return !(lhs == rhs);
			}


			/// <summary>
			/// ErrorType prints by member name, for example Warning. An enum value that no member
			/// names prints as its number, and null strings print as 'none'.
			/// </summary>
			public override string ToString() 
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("Error");	
					sb.Append("; error_type=");
					sb.Append(this.ErrorType.ToString());
		
					if(this.Code != null) {
						sb.Append("; code=");
						sb.Append(this.Code.ToString());
					}
					else
					{
						sb.Append("; code='none'");				
					}
					if(this.Mri != null) {
						sb.Append("; mri=");
						sb.Append(this.Mri.ToString());
					}
					else
					{
						sb.Append("; mri='none'");				
					}
					if(this.Message != null) {
						sb.Append("; message=");
						sb.Append(this.Message.ToString());
					}
					else
					{
						sb.Append("; message='none'");				
					}
				return sb.ToString();
			}
					
	}
}
