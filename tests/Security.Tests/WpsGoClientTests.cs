/*
 * Tests WpsGoClient, whose members are all static, against a relay server and a simulated pen,
 * both built fresh for each test. The constructor starts the relay on a free port, points
 * SocketUrlOverride at it, and connects a pen with a fixed id and device fields. Raised subscribes
 * a handler, runs an action and returns the first event args, and the Connect and ConnectAndPair
 * helpers chain socket connect, server handshake, then pairing by PenId. Dispose stops the pen and
 * the relay and then waits for IsConnected to turn false, so the next test starts from a
 * disconnected client.
 */
using LicenseServerStub;
using MideRia;
using Relay;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// WpsGoClient end to end against the relay and pen stand-ins (stubs/Relay), started per test.
    /// The heartbeat calls (StartHeartbeat, StopHeartbeat, ResumeHeartBeat) reach a WPF
    /// DispatcherTimer, which cannot load here, and are left out. Close is reached only through
    /// Connect (an old socket) and stops at StopHeartbeat here: the relay stopping is what resets
    /// the static client between tests.
    /// </summary>
    public class WpsGoClientTests : IDisposable
    {
        /// <summary>
        /// Bounds every request, every event wait and the disconnect wait in Dispose.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);
        readonly RelayServer relay;
        readonly PenStandIn pen;

        public WpsGoClientTests()
        {
            relay = new RelayServer(LicenseServer.FreePort());
            relay.Start();
            WpsGoClient.SocketUrlOverride = relay.Url;
            // These device fields are what ConnectPairFindAndDeviceInfo expects back from
            // RequestDeviceInfo.
            pen = new PenStandIn(relay.Url, "3683612345678") { Model = "AP158", FirmwareVer = "v0.21", AppVer = "1.6.3", ProtocolVer = 2, ScanLang = 5 };
            Assert.True(pen.Connect());
        }

        public void Dispose()
        {
            pen.Dispose();
            relay.Dispose();
            // SpinUntil returns false on timeout and the result is not checked, so a slow
            // disconnect does not fail Dispose.
            SpinWait.SpinUntil(() => !WpsGoClient.IsConnected, Wait);
        }

        static async Task<T> Raised<T>(Action<EventHandler<T>> add, Action<EventHandler<T>> remove, Func<Task> act)
        {
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline on
            // the thread that raises the event.
            var raised = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult keeps only the first event; later raises are ignored instead of
            // throwing.
            EventHandler<T> handler = (s, e) => raised.TrySetResult(e);
            // The handler is attached before act runs, so an event raised while the request is
            // still being sent is not missed.
            add(handler);
            try
            {
                // The action is awaited first so its own asserts run, then the event; either one
                // exceeding Wait throws a TimeoutException.
                await act().WaitAsync(Wait);
                return await raised.Task.WaitAsync(Wait);
            }
            finally { remove(handler); }
        }

        static Task Raised(Action<EventHandler> add, Action<EventHandler> remove, Func<Task> act) =>
            Raised<EventArgs>(h => add(new EventHandler(h)), h => remove(new EventHandler(h)), act);

        static async Task Connect(int socketTimeout = 10)
        {
            // Connect must succeed, then RequestConnect must return true and ServerConnected must
            // fire before the helper returns.
            Assert.True(WpsGoClient.Connect(socketTimeout));
            await Raised(h => WpsGoClient.ServerConnected += h, h => WpsGoClient.ServerConnected -= h, async () => Assert.True(await WpsGoClient.RequestConnect()));
        }

        static async Task ConnectAndPair(string penId, int socketTimeout = 10)
        {
            await Connect(socketTimeout);
            // PenId is set before RequestPair because pairing targets the pen with this id.
            WpsGoClient.PenId = penId;
            await Raised(h => WpsGoClient.Paired += h, h => WpsGoClient.Paired -= h, async () => Assert.True(await WpsGoClient.RequestPair()));
        }

        [Fact]
        public async Task ConnectPairFindAndDeviceInfo()
        {
            await ConnectAndPair(pen.Id);

            FindResult found = await Raised<FindResult>(h => WpsGoClient.Found += h, h => WpsGoClient.Found -= h, WpsGoClient.RequestFind);
            Assert.Equal(DeviceReturnCode.SUCCESS, found.Code);
            Assert.True(WpsGoClient.IsPenConnected);

            WpsGoDeviceInfo info = await Raised<WpsGoDeviceInfo>(h => WpsGoClient.DeviceInfo += h, h => WpsGoClient.DeviceInfo -= h, WpsGoClient.RequestDeviceInfo);
            // Comparing one tuple checks all four device fields in a single assert.
            Assert.Equal(("AP158", "v0.21", "1.6.3", 5), (info.DeviceModel, info.FirmwareVer, info.AppVer, info.ScanLang));
            Assert.Equal(2, WpsGoClient.LastProtocalVersion);
            Assert.Equal("AP158", WpsGoClient.LastModel);
        }

        [Fact]
        public async Task ScanFromPenRaisesPenScan()
        {
            await ConnectAndPair(pen.Id);

            ScanEventArgs scan = await Raised<ScanEventArgs>(h => WpsGoClient.PenScan += h, h => WpsGoClient.PenScan -= h, () => { pen.SendScan("hello"); return Task.CompletedTask; });
            // Trim lets the check pass whether or not whitespace is added around the scanned text.
            Assert.Equal("hello", scan.Text.Trim());
        }

        [Fact]
        public async Task DeviceInfoStartingWithByteOrderMarkIsRead()
        {
            // Set before pairing so the pen's device-info reply begins with a byte order mark.
            pen.BomBeforeDeviceInfo = true;
            await ConnectAndPair(pen.Id);

            WpsGoDeviceInfo info = await Raised<WpsGoDeviceInfo>(h => WpsGoClient.DeviceInfo += h, h => WpsGoClient.DeviceInfo -= h, WpsGoClient.RequestDeviceInfo);
            Assert.Equal("AP158", info.DeviceModel);
        }

        [Fact]
        public async Task RequestAfterOneThePenLeftUnansweredIsSentAfterTheWaitTime()
        {
            // The socket timeout of 1 keeps the wait for the unanswered device-info request short;
            // RequestDeviceInfo still returns true, and Found with SUCCESS shows the next request
            // got through.
            await ConnectAndPair(pen.Id, 1);
            pen.Silent = true;
            Assert.True(await WpsGoClient.RequestDeviceInfo().WaitAsync(Wait));

            FindResult found = await Raised<FindResult>(h => WpsGoClient.Found += h, h => WpsGoClient.Found -= h, WpsGoClient.RequestFind);
            Assert.Equal(DeviceReturnCode.SUCCESS, found.Code);
        }

        [Fact]
        public async Task PairingWithUnknownPenFails()
        {
            await Connect();
            // No pen has this id, so pairing ends with PenDisconnected and DEVICE_NOT_FOUND
            // instead of Paired.
            WpsGoClient.PenId = "3683699999999";

            DisconnectEventArgs failed = await Raised<DisconnectEventArgs>(h => WpsGoClient.PenDisconnected += h, h => WpsGoClient.PenDisconnected -= h, WpsGoClient.RequestPair);
            Assert.Equal(DeviceReturnCode.DEVICE_NOT_FOUND, failed.Code);
            Assert.False(WpsGoClient.IsPenConnected);
        }

        [Fact]
        public async Task PenGoingAwayRaisesPenDisconnected()
        {
            await ConnectAndPair(pen.Id);

            DisconnectEventArgs gone = await Raised<DisconnectEventArgs>(h => WpsGoClient.PenDisconnected += h, h => WpsGoClient.PenDisconnected -= h, () => { pen.Disconnect(); return Task.CompletedTask; });
            Assert.Equal(DeviceReturnCode.DEVICE_DISCONNECTED, gone.Code);
            // The pen leaving is reported with DEVICE_DISCONNECTED and clears IsPenConnected.
            Assert.False(WpsGoClient.IsPenConnected);
        }
    }
}
