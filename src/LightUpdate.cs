/*
 * Pairs a light with a state and gives the pair value semantics. Two instances are equal when both
 * members compare equal under their own == operators. The hash XORs the hashes of the two members,
 * and ToString lists both.
 */
using System.Text;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Peripheralsi
{
    public class LightUpdate
    {
        public Light LightName { get; set; }
        public LightState State { get; set; }

        public LightUpdate()
        {
        }

        public LightUpdate(LightUpdate orig)
        {
            this.LightName = orig.LightName;
            this.State = orig.State;
        }

        /// <summary>
        /// Unlike ConsoleAttributes there is no presence check here: both members are always
        /// hashed, which matches == always comparing both.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 0;
            hash ^= LightName.GetHashCode();
            hash ^= State.GetHashCode();
            return hash;
        }

        public override bool Equals(object obj)
        {
            return obj is LightUpdate && this == (LightUpdate) obj;
        }

        public static bool operator ==(LightUpdate lhs, LightUpdate rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            if ( lhs is null || rhs is null )
            {
                return false;
            }
            
            // The member types' own == operators decide what counts as the same light or the same
            // state.
            return true
                && lhs.LightName == rhs.LightName
                && lhs.State == rhs.State
                ;
        }

        public static bool operator !=(LightUpdate lhs, LightUpdate rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("LightUpdate");
            sb.Append("; light_name=");
            sb.Append(LightName.ToString());
            sb.Append("; state=");
            sb.Append(State.ToString());
            return sb.ToString();
        }
    }
}
