/*
 * Holds an SNMP community name with a read-write flag, compared by content. Equality, hashing and
 * ToString use both fields, the same pair CommunityMarshaller sends.
 */
using System;
using System.Text;
namespace Ixvera.IFace.Peripheralsi
{
		public class Community
		{
			public string CommunityName { get; set; } = ""; 
			public bool Readwrite { get; set; }
		
			/// <summary>
            /// Create a new instance of the <see cref="Community" /> Type with default values
            /// </summary>
            public Community()
            {
            }
            
          	/// <summary>
          	/// orig must not be null. Both fields are copied, so the new object compares equal to
          	/// orig.
          	/// </summary>
          	public Community(Community orig)
            {
				this.CommunityName = orig.CommunityName;
				this.Readwrite = orig.Readwrite;
            }

                         /// <summary>
                         /// Hashes the same fields == compares, so equal instances hash alike. A
                         /// null name contributes nothing.
                         /// </summary>
                         public override int GetHashCode() {
				int result = 0;
				if(this.CommunityName != null) {
					result ^= this.CommunityName.GetHashCode();
				}
				result ^= this.Readwrite.GetHashCode();
				return result;
			}


			public override bool Equals(Object obj) {
				return (obj is Community) && this == (Community)obj;
			}

			public static bool operator ==(Community lhs, Community rhs) {
				// Both null returns true here. The object casts below avoid recursing into this
				// operator.
				if (ReferenceEquals(lhs, rhs)) return true;

				if ((object)lhs == null || (object)rhs == null) return false;

				return (true
					&& lhs.CommunityName == rhs.CommunityName
					&& lhs.Readwrite == rhs.Readwrite
				);
			}
				
			public static bool operator !=(Community lhs, Community rhs) {
				return !(lhs == rhs);
			}


			/// <summary>
			/// A null name prints as 'none'. For example, a read-only community prints "Community;
			/// community_name=...; readwrite=False".
			/// </summary>
			public override string ToString() 
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("Community");	
					if(this.CommunityName != null) {
						sb.Append("; community_name=");
						sb.Append(this.CommunityName.ToString());
					}
					else
					{
						sb.Append("; community_name='none'");				
					}
					sb.Append("; readwrite=");
					sb.Append(this.Readwrite.ToString());
		
				return sb.ToString();
			}
					
	}
}
