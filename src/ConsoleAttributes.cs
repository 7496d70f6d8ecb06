/*
 * Holds nine optional console display and input settings, each an int? that is null when not
 * given, and gives the set value semantics. Each value has a matching Has property that reports
 * whether it is set. Equality compares all nine values, and an unset value only matches another
 * unset value. The hash folds in only the set values, so equal objects hash alike. ToString writes
 * every field in a fixed order and marks the unset ones as 'none'.
 */
using System.Text;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Peripheralsi
{
    public class ConsoleAttributes
    {
        public bool HasBrightness { get { return Brightness.HasValue; } }

        public int? Brightness { get; set; }

        public bool HasContrast { get { return Contrast.HasValue; } }

        public int? Contrast { get; set; }

        public bool HasSharpness { get { return Sharpness.HasValue; } }

        public int? Sharpness { get; set; }

        public bool HasHorizontalPosition { get { return HorizontalPosition.HasValue; } }

        public int? HorizontalPosition { get; set; }

        public bool HasVerticalPosition { get { return VerticalPosition.HasValue; } }

        public int? VerticalPosition { get; set; }

        public bool HasHorizontalSize { get { return HorizontalSize.HasValue; } }

        public int? HorizontalSize { get; set; }

        public bool HasVerticalSize { get { return VerticalSize.HasValue; } }

        public int? VerticalSize { get; set; }

        public bool HasRefreshRate { get { return RefreshRate.HasValue; } }

        public int? RefreshRate { get; set; }

        public bool HasDebounceValue { get { return DebounceValue.HasValue; } }

        public int? DebounceValue { get; set; }
        /// <summary>
        /// A new instance has every field unset, so every Has property is false.
        /// ConsoleAttributesMarshaller.Decode relies on this: a field whose presence flag reads
        /// false stays null.
        /// </summary>
        public ConsoleAttributes()
        {
        }

        /// <summary>
        /// Copies all nine values. They are nullable value types, so later changes to either object
        /// do not affect the other. A null orig throws NullReferenceException on the first read.
        /// </summary>
        public ConsoleAttributes(ConsoleAttributes orig)
        {
            this.Brightness = orig.Brightness;
            this.Contrast = orig.Contrast;
            this.Sharpness = orig.Sharpness;
            this.HorizontalPosition = orig.HorizontalPosition;
            this.VerticalPosition = orig.VerticalPosition;
            this.HorizontalSize = orig.HorizontalSize;
            this.VerticalSize = orig.VerticalSize;
            this.RefreshRate = orig.RefreshRate;
            this.DebounceValue = orig.DebounceValue;
        }

        /// <summary>
        /// XORs the hashes of the set fields, and an int's hash is its own value. With Brightness 3
        /// and Contrast 5 and the rest unset, the result is 3 ^ 5 = 6; an instance with nothing set
        /// hashes to 0. XOR ignores which field holds a value, so swapping those two values gives
        /// the same hash. Equal objects still always hash alike, because == compares the same nine
        /// fields.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 0;
            if (HasBrightness)
            {
                hash ^= Brightness.GetHashCode();
            }
            if (HasContrast)
            {
                hash ^= Contrast.GetHashCode();
            }
            if (HasSharpness)
            {
                hash ^= Sharpness.GetHashCode();
            }
            if (HasHorizontalPosition)
            {
                hash ^= HorizontalPosition.GetHashCode();
            }
            if (HasVerticalPosition)
            {
                hash ^= VerticalPosition.GetHashCode();
            }
            if (HasHorizontalSize)
            {
                hash ^= HorizontalSize.GetHashCode();
            }
            if (HasVerticalSize)
            {
                hash ^= VerticalSize.GetHashCode();
            }
            if (HasRefreshRate)
            {
                hash ^= RefreshRate.GetHashCode();
            }
            if (HasDebounceValue)
            {
                hash ^= DebounceValue.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// The type check comes first, so a null obj or an object of another type is never equal; a
        /// matching type is handed to the == operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ConsoleAttributes && this == (ConsoleAttributes) obj;
        }

        public static bool operator ==(ConsoleAttributes lhs, ConsoleAttributes rhs)
        {
            // Two references to the same object, or two nulls, are equal without comparing fields.
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }

            // Reaching this point means exactly one side is null, because both null already
            // returned true above.
            if ( lhs is null || rhs is null )
            {
                return false;
            }
            
            // This is lifted int? equality: two nulls compare equal, and null against a number
            // compares unequal. The leading true only starts the chain of conditions.
            return true
                && lhs.Brightness == rhs.Brightness
                && lhs.Contrast == rhs.Contrast
                && lhs.Sharpness == rhs.Sharpness
                && lhs.HorizontalPosition == rhs.HorizontalPosition
                && lhs.VerticalPosition == rhs.VerticalPosition
                && lhs.HorizontalSize == rhs.HorizontalSize
                && lhs.VerticalSize == rhs.VerticalSize
                && lhs.RefreshRate == rhs.RefreshRate
                && lhs.DebounceValue == rhs.DebounceValue
                ;
        }

        public static bool operator !=(ConsoleAttributes lhs, ConsoleAttributes rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Every field is always listed, in declaration order. For example, with only Brightness 3
        /// set the output is ConsoleAttributes; brightness=3; contrast='none' and so on through
        /// debounce_value='none'.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("ConsoleAttributes");
            if (HasBrightness)
            {
                sb.Append("; brightness=");
                sb.Append(Brightness.ToString());
            }
            else
            {
                sb.Append("; brightness='none'");
            }
            if (HasContrast)
            {
                sb.Append("; contrast=");
                sb.Append(Contrast.ToString());
            }
            else
            {
                sb.Append("; contrast='none'");
            }
            if (HasSharpness)
            {
                sb.Append("; sharpness=");
                sb.Append(Sharpness.ToString());
            }
            else
            {
                sb.Append("; sharpness='none'");
            }
            if (HasHorizontalPosition)
            {
                sb.Append("; horizontal_position=");
                sb.Append(HorizontalPosition.ToString());
            }
            else
            {
                sb.Append("; horizontal_position='none'");
            }
            if (HasVerticalPosition)
            {
                sb.Append("; vertical_position=");
                sb.Append(VerticalPosition.ToString());
            }
            else
            {
                sb.Append("; vertical_position='none'");
            }
            if (HasHorizontalSize)
            {
                sb.Append("; horizontal_size=");
                sb.Append(HorizontalSize.ToString());
            }
            else
            {
                sb.Append("; horizontal_size='none'");
            }
            if (HasVerticalSize)
            {
                sb.Append("; vertical_size=");
                sb.Append(VerticalSize.ToString());
            }
            else
            {
                sb.Append("; vertical_size='none'");
            }
            if (HasRefreshRate)
            {
                sb.Append("; refresh_rate=");
                sb.Append(RefreshRate.ToString());
            }
            else
            {
                sb.Append("; refresh_rate='none'");
            }
            if (HasDebounceValue)
            {
                sb.Append("; debounce_value=");
                sb.Append(DebounceValue.ToString());
            }
            else
            {
                sb.Append("; debounce_value='none'");
            }
            return sb.ToString();
        }
    }
}
