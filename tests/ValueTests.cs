/*
 * Checks the value types' field-by-field equality, hash codes, copy constructors and ToString. It
 * also checks that a string list survives a round trip through StringListMarshaller without any
 * connection.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Ixvera.IFace.Peripheralsi.Tests
{
    public class ValueTests
    {
        [Fact]
        public void ValuesCompareByFieldsAndPrintMissingAsNone()
        {
            // A Brightness of 0 must differ from an unset one, so a missing value is never read as
            // zero.
            var zero = new ConsoleAttributes { Brightness = 0 };
            Assert.NotEqual(new ConsoleAttributes(), zero);
            Assert.Equal(zero, new ConsoleAttributes(zero));
            Assert.Equal(zero.GetHashCode(), new ConsoleAttributes(zero).GetHashCode());
            // Missing fields print as 'none', while fields that are set print bare.
            Assert.Contains("brightness=0; contrast='none'", zero.ToString());

            var error = new Error { ErrorType = ErrorType.Pe, Code = null, Mri = "7", Message = "" };
            Assert.True(error == new Error(error));
            Assert.Equal(error.GetHashCode(), new Error(error).GetHashCode());
            // A null Code and an empty Code must compare as different.
            Assert.NotEqual(error, new Error(error) { Code = "" });
            Assert.Equal("Error; error_type=Pe; code='none'; mri=7; message=", error.ToString());

            var community = new Community { CommunityName = "public" };
            Assert.Equal(community.GetHashCode(), new Community(community).GetHashCode());
            Assert.NotEqual(community, new Community(community) { Readwrite = true });
            Assert.Contains("user='none'", new Authorisation { User = null }.ToString());
            Assert.NotEqual(new Authorisation { Password = "a" }, new Authorisation { Password = "b" });
            var light = new LightUpdate { LightName = Light.GoButton, State = LightState.Blink };
            Assert.True(light == new LightUpdate(light));
            // Comparing with null using == returns false rather than throwing.
            Assert.False(light == null);
        }

        [Fact]
        public void StringListSurvivesEncodeAndDecode()
        {
            // The list includes an empty string, a null and non-ASCII text, the cases where the
            // byte length and the null marker matter.
            var strings = new List<string> { "tray 1", "", null, "Größe" };
            var buffer = new MemoryStream();

            // Both the connection handler and the last argument are null here, since no connection
            // is involved.
            StringListMarshaller.Encode(new BinaryWriter(buffer), strings, null, null);

            // SizeOf must match exactly the number of bytes Encode wrote.
            Assert.Equal(StringListMarshaller.SizeOf(strings), buffer.Length);
            // The stream is rewound, because writing left its position at the end.
            buffer.Position = 0;
            Assert.Equal(strings, StringListMarshaller.Decode(new BinaryReader(buffer), null, null));
        }
    }
}
