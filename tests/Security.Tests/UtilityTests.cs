using MideRia.Tools;
using Xunit;

namespace Security.Tests
{
    public class UtilityTests
    {
        [Theory]
        [InlineData("hello", "hello ")]     // Latin letter: one space added
        [InlineData("café.", "café. ")]     // Latin-1 letters and a sign count as Latin
        [InlineData("你好", "你好")]         // another script: unchanged
        [InlineData("hello ", "hello ")]    // already ends in whitespace
        [InlineData("", "")]
        [InlineData(null, null)]
        public void AppendLatinWhitespaceSeparatesLatinScansOnly(string scan, string expected)
        {
            Assert.Equal(expected, Utility.AppendLatinWhitespace(scan));
        }

        [Theory]
        [InlineData("v0.21", "1.6.3.B01", "v0.21 (1.6.3.B01)")]
        [InlineData("v0.21", "", "v0.21")]
        [InlineData(null, "1.6.3.B01", "1.6.3.B01")]
        public void ComposeFwVersionJoinsWhatIsGiven(string fw, string app, string expected)
        {
            Assert.Equal(expected, Utility.ComposeFwVersion(fw, app));
        }
    }
}
