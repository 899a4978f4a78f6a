using System;
using System.IO;
using System.Threading.Tasks;
using MideRia.Tools;
using Xunit;

namespace Security.Tests
{
    [Collection(LicenseServerCollection.Name)]
    public class ActivationCheckerTests
    {
        private static readonly string RegFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sollano", "reg", "PPAIJR.bin");

        // The fixture points Reg's licence server setting at the stand-in on 127.0.0.1.
        public ActivationCheckerTests(LicenseServerFixture fx)
        {
        }

        // App's connect flow prompts for re-registration on this answer.
        [Fact]
        public async Task NoLicenceFileNeedsReregister()
        {
            Assert.False(File.Exists(RegFile));

            var result = await ActivationChecker.CheckActivation().WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal(ActivationCheckResult.NeedsReregister, result);
        }
    }
}
