/*
 * Tests Reg's online activation and licence checks against a local licence server from a shared
 * fixture, plus a round trip through PPMisc's encode and decode. The activation tests need an up
 * Ethernet or Wi-Fi adapter, because the request the fixture records must carry one of this
 * machine's MAC addresses as hwid. The licence file lives at a machine-wide path, so the tests
 * demand that it is absent and delete whatever they create. Reg.ServerUrl is static, so the test
 * that redirects it restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using LicenseServerStub;
using PPAIJRReg;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share a single fixture instance and do not run in parallel
    /// with each other.
    /// </summary>
    [Collection(LicenseServerCollection.Name)]
    public class RegTests
    {
        private const string NeedsAdapter = "needs an up Ethernet or Wireless network adapter (Reg sends its MAC as hwid)";
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(40);
        private static readonly string RegFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sollano", "reg", "PPAIJR.bin");

        private readonly LicenseServerFixture _fx;

        public RegTests(LicenseServerFixture fx) => _fx = fx;

        /// <summary>
        /// PhysicalAddress.ToString gives the address as bare uppercase hex with no separators, and
        /// the hwid check compares it to the recorded value exactly.
        /// </summary>
        private static string[] UpAdapterMacs() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(ni => ni.OperationalStatus == OperationalStatus.Up &&
                         (ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                          ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
            .Select(ni => ni.GetPhysicalAddress().ToString()).ToArray();

        // Needs an up adapter.
        [Theory]
        [InlineData(LicenseServerFixture.TakenSerial, Reg.ActiveRtn.SN_HAS_REGISTER_BY_OTHER)]
        [InlineData("JRFREE00000000001", Reg.ActiveRtn.SN_NOT_VAILDATE)]
        public async Task ActiveIsRefusedByLicenceServer(string sn, Reg.ActiveRtn expected)
        {
            string[] macs = UpAdapterMacs();
            Assert.True(macs.Length > 0, NeedsAdapter);

            // The second tuple element is not checked; WaitAsync throws a TimeoutException if
            // activation takes longer than 40 seconds.
            var (rtn, _) = await Reg.Active(sn, "user@example.com", "0900000000").WaitAsync(Wait);

            Assert.Equal(expected, rtn);
            // Passes if any recorded request is a register command for this serial whose hwid
            // matches one of the up adapters.
            Assert.Contains(_fx.Server.Received, r => r["cmd"] == Reg.PPREG_CMD_REGISTER && r["snid"] == sn && macs.Contains(r["hwid"]));
            // A refused activation must leave no licence file behind.
            Assert.False(File.Exists(RegFile));
        }

        // Needs an up adapter (else Reg stops before the request).
        [Fact]
        public async Task ActiveAgainstClosedPortReturnsFailureCode()
        {
            Assert.True(UpAdapterMacs().Length > 0, NeedsAdapter);
            string saved = Reg.ServerUrl;
            // No server is started on this port, so the request cannot connect, and Active is
            // expected to report that as UNKNOWEXCEPTION.
            Reg.ServerUrl = $"http://127.0.0.1:{LicenseServer.FreePort()}/Register/PPRManage.dll";
            try
            {
                var (rtn, _) = await Reg.Active("JRFREE00000000002", "user@example.com", "0900000000").WaitAsync(Wait);
                Assert.Equal(Reg.ActiveRtn.UNKNOWEXCEPTION, rtn);
            }
            finally
            {
                // Restoring in finally keeps the fixture URL in place for later tests even when
                // the assert above throws.
                Reg.ServerUrl = saved;
            }
        }

        [Fact]
        public async Task LicenceChecksFailWithNoFileAndWithUndecodableFile()
        {
            // Precondition: an existing licence would make the checks below pass for the wrong
            // reason.
            Assert.False(File.Exists(RegFile), "a licence file is already present: " + RegFile);
            Assert.False(Reg.CheckActived());
            Assert.False(await Reg.CheckActivedOnline().WaitAsync(Wait));

            // Two levels up from the file is the folder that holds reg; madeTop records whether
            // this test creates it, so cleanup removes only what the test made.
            string top = Path.GetDirectoryName(Path.GetDirectoryName(RegFile));
            bool madeTop = !Directory.Exists(top);
            Directory.CreateDirectory(Path.GetDirectoryName(RegFile));
            try
            {
                File.WriteAllText(RegFile, "00112233445566778899AABBCCDDEEFF"); // hex text that decodes under no key
                Assert.False(Reg.CheckActived());
                Assert.False(await Reg.CheckActivedOnline().WaitAsync(Wait));
            }
            finally
            {
                File.Delete(RegFile);
                // When the folder already existed, only the file is deleted and the folders are
                // left in place.
                if (madeTop) Directory.Delete(top, true);
            }
        }

        [Fact]
        public void MiscEncodeDecodeRoundTripsAndRejectsFlippedByte()
        {
            var misc = new PPMisc();
            byte[] key = PPMisc.DefaultEncoding.GetBytes("key");
            byte[] data = Encoding.UTF8.GetBytes("cmd:register\nsnid:JR1\n");
            byte[] encoded = misc.EasyEncodeEx_Bin(data, key);

            // Assert.Equal on byte arrays compares them element by element.
            Assert.Equal(data, misc.EasyDecodeEx_Bin(encoded, key));
            // Index 3 needs an encoded output of at least four bytes.
            encoded[3] ^= 0xFF; // every bit of one byte flipped
            // Altered input must make decoding return null rather than wrong bytes or an
            // exception.
            Assert.Null(misc.EasyDecodeEx_Bin(encoded, key));
        }
    }
}
