using System;
using LicenseServerStub;
using PPAIJRReg;
using Xunit;

namespace Security.Tests
{
    // One licence server stand-in for every test class that reaches Reg's server calls.
    // Put such a class in [Collection(LicenseServerCollection.Name)]: the classes of one collection
    // run one after another, so Reg.ServerUrl stays pointed at this stand-in.
    public sealed class LicenseServerFixture : IDisposable
    {
        public const string TakenSerial = "JRTAKEN0000000001";

        public LicenseServer Server { get; } = new LicenseServer();

        public LicenseServerFixture()
        {
            Server.TakenSerials[TakenSerial] = true;
            Reg.ServerUrl = Server.Url;
        }

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition(Name)]
    public class LicenseServerCollection : ICollectionFixture<LicenseServerFixture>
    {
        public const string Name = "LicenseServer";
    }
}
