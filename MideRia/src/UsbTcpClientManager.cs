using MideRia.Tools;
using MideRia.Translate;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MideRia
{
    /// <summary>
    /// Static manager of the one UsbTcpClient that reaches a pen on USB through an ADB-forwarded
    /// port. Requests go out as Packets wrapped by ToUsbPacket; the pen's replies are read as
    /// UsbMessageArgs and raised with ConnectType.ADB.
    /// </summary>
    internal static class UsbTcpClientManager
    {
        private const int HEARTBEAT_INTERVAL_S = 10;

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        private static UsbTcpClient client;
        private static DispatcherTimer heartBeatTimer;
        private static bool isHeartbeatBattery;

        /// <summary>
        /// The pen's full serial (region prefix included), used as the packets' pen id.
        /// </summary>
        private static string penId;

        public static event EventHandler<DeviceInfoEventArgs> DeviceInfo;
        public static event EventHandler<PenErrorEventArgs> PenDisconnected;

        public static string Uid { get; set; }
        public static string LastModel { get; private set; }
        public static string LastFwVersion { get; private set; }
        public static string LastSN { get; private set; }
        public static bool IsConnected { get; private set; }

        /// <summary>
        /// Drops any earlier client and connects a new one to the forwarded port of device.
        /// </summary>
        public static async Task<bool> ConnectAsync(AdbDevice device, string address, int port, int timeoutMs)
        {
            Close();
            penId = device.SerialNumber;
            client = new UsbTcpClient();
            client.ServerMessage += Client_ServerMessage;
            client.ServerDisconnected += Client_ServerDisconnected;
            IsConnected = await client.ConnectAsync(address, port, timeoutMs);
            return IsConnected;
        }

        /// <summary>
        /// Handlers are removed before disposing, so a close from here raises no PenDisconnected.
        /// </summary>
        public static void Close()
        {
            StopHeartbeat();
            IsConnected = false;
            if (client == null) return;
            client.ServerMessage -= Client_ServerMessage;
            client.ServerDisconnected -= Client_ServerDisconnected;
            client.Dispose();
            client = null;
        }

        public static bool RequestDeviceInfo()
        {
            return Send(Packet.CreateDeviceInfoPacket(Uid, penId));
        }

        public static bool RequestBattery()
        {
            return Send(Packet.CreateBatteryPacket(Uid, penId));
        }

        public static bool RequestSetLanguage(string currentLanguage, bool isVertical)
        {
            int langId = Languages.LanguageCodeToOcrId(currentLanguage, isVertical);
            return Send(Packet.CreateScanLanguagePacket(Uid, penId, langId));
        }

        public static void StopHeartbeat()
        {
            heartBeatTimer?.Stop();
        }

        /// <summary>
        /// Starts the heartbeat (creating its timer on first use) while the client is connected.
        /// </summary>
        public static void ResumeHeartBeat()
        {
            if (!IsConnected) return;
            if (heartBeatTimer == null)
            {
                heartBeatTimer = new DispatcherTimer();
                heartBeatTimer.Interval = TimeSpan.FromSeconds(HEARTBEAT_INTERVAL_S);
                heartBeatTimer.Tick += HeartBeatTimer_Tick;
            }
            heartBeatTimer.Start();
        }

        /// <summary>
        /// Alternates a heartbeat and, while connected, a battery query, as WpsWifiClient does.
        /// </summary>
        private static void HeartBeatTimer_Tick(object sender, EventArgs e)
        {
            if (!IsConnected) return;
            if (isHeartbeatBattery)
            {
                RequestBattery();
                isHeartbeatBattery = false;
            }
            else
            {
                Send(Packet.CreateHeartbeatPacket());
                isHeartbeatBattery = true;
            }
        }

        private static bool Send(Packet packet)
        {
            var c = client;
            if (c == null) return false;
            packet.ToUsbPacket();
            return c.SendRequest(JsonConvert.SerializeObject(packet, settings));
        }

        private static void Client_ServerDisconnected(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_SUB_FUNC, "USB pen disconnected.");
            IsConnected = false;
            PenDisconnected?.Invoke(null, new PenErrorEventArgs(Command.Disconnect, ResponseCode.Disconnected, ConnectType.ADB));
        }

        /// <summary>
        /// One read may hold several replies back to back, so each JSON object in it is handled.
        /// </summary>
        private static void Client_ServerMessage(object sender, string message)
        {
            try
            {
                using (var reader = new JsonTextReader(new StringReader(message)) { SupportMultipleContent = true })
                {
                    var serializer = new JsonSerializer();
                    while (reader.Read())
                    {
                        DoMessageRespond(serializer.Deserialize<UsbMessageArgs>(reader));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "ServerMessage error: " + ex + ", message: " + message);
            }
        }

        /// <summary>
        /// The body holds the content as a JSON string in "content", as ToUsbPacket sends it.
        /// </summary>
        private static void DoMessageRespond(UsbMessageArgs response)
        {
            if (response?.cmd != Command.Message || response.body == null) return;

            var obj = JObject.Parse((string)response.body["content"]);
            response.ParsedContent = obj.ToObject<Content>();

            switch (response.ParsedContent.msgType)
            {
                case Message.DeviceInfo:
                    var info = obj.ToObject<DeviceContent>().text;
                    LastModel = info.devModel;
                    LastFwVersion = Utility.ComposeFwVersion(info.firmwareVer, info.appVer);
                    LastSN = info.devId;
                    DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(info, Message.DeviceInfo, ConnectType.ADB));
                    break;
                case Message.Battery:
                case Message.SetLanguage:
                case Message.SetDirection:
                case Message.SetAutoShutdown:
                case Message.SetAutoSleep:
                    var text = obj.ToObject<DeviceContent>().text;
                    DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(text, response.ParsedContent.msgType, ConnectType.ADB));
                    break;
                default:
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Unhandled USB message: " + obj);
                    break;
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("Tcp", level, log);
        }
    }
}
