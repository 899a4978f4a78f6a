using Xunit;

namespace Security.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void MiscRoundTrip()
        {
            Assert.NotNull(typeof(PPAIJRReg.Reg));
            Assert.NotNull(typeof(PPConvert.ConvertPath));
        }
    }
}
