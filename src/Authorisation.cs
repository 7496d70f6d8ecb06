/*
 * Holds one set of credentials and a read-write flag, compared by content. Equality, hashing and
 * ToString all use User, Password and Readwrite, the same three fields AuthorisationMarshaller
 * puts on the wire.
 */
using System;
using System.Text;
namespace Ixvera.IFace.Peripheralsi
{
		public class Authorisation
		{
			public string User { get; set; } = ""; 
			public string Password { get; set; } = ""; 
			public bool Readwrite { get; set; }
		
			/// <summary>
            /// Create a new instance of the <see cref="Authorisation" /> Type with default values
            /// </summary>
            public Authorisation()
            {
            }
            
          	/// <summary>
          	/// Copies field by field, so orig must not be null or the first read throws
          	/// NullReferenceException. Setting a property on either object later does not change
          	/// the other.
          	/// </summary>
          	public Authorisation(Authorisation orig)
            {
				this.User = orig.User;
				this.Password = orig.Password;
				this.Readwrite = orig.Readwrite;
            }

                         /// <summary>
                         /// XORs the hashes of exactly the fields == compares, so equal instances
                         /// always hash alike. A null string field contributes nothing, and the
                         /// bool always contributes.
                         /// </summary>
                         public override int GetHashCode() {
				int result = 0;
				if(this.User != null) {
					result ^= this.User.GetHashCode();
				}
				if(this.Password != null) {
					result ^= this.Password.GetHashCode();
				}
				result ^= this.Readwrite.GetHashCode();
				return result;
			}


			public override bool Equals(Object obj) {
				return (obj is Authorisation) && this == (Authorisation)obj;
			}

			public static bool operator ==(Authorisation lhs, Authorisation rhs) {
				// This also returns true when both sides are null. The casts to object below keep
				// the null test from calling this operator recursively.
				if (ReferenceEquals(lhs, rhs)) return true;

				if ((object)lhs == null || (object)rhs == null) return false;

				return (true
					&& lhs.User == rhs.User
					&& lhs.Password == rhs.Password
					&& lhs.Readwrite == rhs.Readwrite
				);
			}
				
			public static bool operator !=(Authorisation lhs, Authorisation rhs) {
				return !(lhs == rhs);
			}


			/// <summary>
			/// A null text field prints as 'none' instead of throwing, and Readwrite prints as True
			/// or False.
			/// </summary>
			public override string ToString() 
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("Authorisation");	
					if(this.User != null) {
						sb.Append("; user=");
						sb.Append(this.User.ToString());
					}
					else
					{
						sb.Append("; user='none'");				
					}
					if(this.Password != null) {
						sb.Append("; password=");
						sb.Append(this.Password.ToString());
					}
					else
					{
						sb.Append("; password='none'");				
					}
					sb.Append("; readwrite=");
					sb.Append(this.Readwrite.ToString());
		
				return sb.ToString();
			}
					
	}
}
