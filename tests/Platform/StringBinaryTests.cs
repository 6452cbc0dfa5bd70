/*
 * Checks that a string parameter and DataConversion both store a string as a length followed by
 * two bytes per character, and read it back as the same text. For "Preset", 6 characters give 4 +
 * 2 · 6 = 16 bytes.
 */
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Platform
{
    /// <summary>Strings in the binary form of parameters and of the data conversion: a length, then two bytes a character, whatever the platform's default character size.</summary>
    [Collection("Parameters and units")]
    public class StringBinaryTests
    {
        [Fact]
        public void StringParameterKeepsTwoBytesACharacterAndReadsBack()
        {
            IParameter name = ParameterFactory.Create<string>("Name", "Preset");
            IParameter copy = ParameterFactory.Create<string>("Copy", "");
            int offset = 0;

            byte[] binary = name.ToBinary();
            copy.FromBinary(binary, ref offset);

            Assert.Equal(4 + 2 * 6, binary.Length);
            // FromBinary advances offset by exactly the bytes it consumed.
            Assert.Equal(binary.Length, offset);
            Assert.Equal("Preset", copy.Value);
        }

        [Fact]
        public void DataConversionStringTakesTwoBytesACharacterAndReadsBack()
        {
            byte[] buffer = new byte[4 + 2 * 6];
            string back;

            Assert.Equal(buffer.Length, DataConversion.ToBinary("Preset", buffer, 0));
            Assert.Equal(buffer.Length, DataConversion.FromBinary(buffer, 0, out back));
            Assert.Equal("Preset", back);
            // "Presets" needs 4 + 2 · 7 = 18 bytes, more than the 16-byte buffer, so ToBinary
            // throws ArgumentOutOfRangeException.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => DataConversion.ToBinary("Presets", buffer, 0));
        }
    }
}
