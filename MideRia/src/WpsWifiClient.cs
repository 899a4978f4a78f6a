using Microsoft.VisualBasic.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MideRia.Tools;
using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Threading.Tasks;
using System.Security.Policy;
using System.Diagnostics.CodeAnalysis;
using MideRia.Translate;
using Newtonsoft.Json.Serialization;
using System.Security.Authentication;
using System.Net;

namespace MideRia
{
    /// <summary>
    /// WpsWifiClient
    /// </summary>
    static class WpsWifiClient
    {
        /// <summary>
        /// Connect reads only this endpoint; the URL is fixed at build time.
        /// </summary>
        const string SERVER_URL = "wss://pen-relay.example";

        /// <summary>
        /// used to send and receive data with Web Socket
        /// </summary>
        private static WebSocketSharp.WebSocket wsClient;

        // is connected with the Wifi server
        private static bool isConnected = false;
        /// <summary>
        /// is connected to pen device
        /// </summary>
        private static bool isPenConnected = false;

        /// <summary>
        /// is connected with the Wifi server
        /// </summary>
        public static bool IsConnected { get { return isConnected; } }

        /// <summary>
        /// is connected to pen device
        /// </summary>
        public static bool IsPenConnected { get { return isPenConnected && isConnected; } }

        /// <summary>
        /// whether last command was respond from server or not
        /// </summary>
        private static bool isWaitForServer = false;
        /// <summary>
        /// whether last command was respond from pen or not
        /// </summary>
        private static bool isWaitForPen = false;

        /// <summary>
        /// 紀錄 session Id , 取得時會遞加
        /// </summary>
        private static int sessionId;

        /// <summary>
        /// interval for hartbeat packet (second)
        /// </summary>
        private const int HEARTBEAT_INTERVAL_S = 10;
        /// <summary>
        /// wait interval while last command is not respond (millisecond)
        /// </summary>
        private const int WAIT_MS = 100;
        /// <summary>
        /// Heartbeats alternate between a server heartbeat and a battery query; this flag says
        /// which one the next tick sends.
        /// </summary>
        private static bool isHeartbeatBattery = false;
        private static System.Windows.Threading.DispatcherTimer heartBeatTimer;

        /// <summary>
        /// disconnected from the Wifi server
        /// </summary>
        public static event EventHandler<MessageArgs> ServerDisconnected;

        /// <summary>
        /// write data from pen( booth pen and document) 
        /// </summary>
        public static event EventHandler<ScanEventArgs> PenScan;

        /// <summary>
        /// device information
        /// </summary>
        public static event EventHandler<DeviceInfoEventArgs> DeviceInfo;

        /// <summary>
        /// Got registered information
        /// </summary>
        public static event EventHandler<ServerResponseContent> Registered;

        /// <summary>
        /// Got bind information
        /// </summary>
        public static event EventHandler<BindContent> Binded;

        /// <summary>
        /// when battery level is low
        /// </summary>
        public static event EventHandler BatteryLow;

        /// <summary>
        /// pen button was pressed
        /// </summary>
        public static event EventHandler<ButtonEventArgs> ButtonPressed;

        /// <summary>
        /// disconnect from pen
        /// </summary>
        public static event EventHandler<PenErrorEventArgs> PenDisconnected;

        /// <summary>
        /// pen model
        /// </summary>
        public static string LastModel { get; private set; }
        /// <summary>
        /// firmware version
        /// </summary>
        public static string LastFwVersion { get; private set; }
        /// <summary>
        /// serial number
        /// </summary>
        public static string LastSN { get; private set; }
        /// <summary>
        /// battery level 
        /// </summary>
        public static int LastBattery { get; private set; }

        /// <summary>
        /// ID which for identify PC client 
        /// </summary>
        public static string Uid { get; set; }
        /// <summary>
        /// ID which for identify pen client 
        /// </summary>
        public static string PenId { get; set; }
        /// <summary>
        /// pen id with country code
        /// </summary>
        public static string PenIdWithRegion { get { return (IsChina ? "36836" : "36636") + PenId; } }

        /// <summary>
        /// whether is China or not
        /// </summary>
        public static bool IsChina { get; set; }

        /// <summary>
        /// initialization region code 
        /// </summary>
        public static void InitRegionCode()
        {
            // Only an exact "zh-CN" UI culture sets IsChina. Other Chinese cultures, such as
            // zh-TW, get the non-China prefix in PenIdWithRegion.
            if (System.Globalization.CultureInfo.CurrentUICulture.Name == "zh-CN") IsChina = true;
            else IsChina = false;
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"InitRegionCode() IsChina={IsChina}");
        }

        /// <summary>
        /// Connect to Wifi server
        /// </summary>
        /// <returns>true: connect successfully, false: connect fail</returns>
        public static bool Connect()
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"Connect()...");

            // A second call while the socket is open returns early, so the existing client and its
            // handlers are not replaced.
            if (isConnected)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "isConnected is aready true!");
                return true;
            }

            // Session IDs restart at 100 for each new connection, so replies from an older socket
            // would not match.
            sessionId = 100;
            isWaitForServer = false;
            lastCommand = null;

            try
            {
                // These are OR-ed into the process-wide setting, so other protocols already
                // enabled stay on.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls;
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                // Create a new instance of the WebSocket class.
                wsClient = new WebSocketSharp.WebSocket(SERVER_URL);
                // websocket-sharp keeps its own SSL settings, separate from ServicePointManager,
                // so the same protocols are enabled on it too.
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls;
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls11;
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls12;
                // The socket's wait time matches the heartbeat interval of 10 seconds.
                wsClient.WaitTime = new TimeSpan(0, 0, 0, HEARTBEAT_INTERVAL_S);

                // Subscribe to events handler.
                wsClient.OnMessage += WsClient_OnMessage;
                // isConnected becomes true only inside OnOpen, which runs within Connect.
                wsClient.OnOpen += WsClient_OnOpen;
                wsClient.OnClose += WsClient_OnClose;
                wsClient.OnError += WsClient_OnError;

                // まずは通信接続
                wsClient.Connect();
                // websocket-sharp's Connect blocks until the handshake ends; a refused handshake
                // reports through OnError and OnClose rather than by throwing, so the result is
                // whether OnOpen ran.
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connect()... done.");
                return isConnected;
            }
            catch (Exception e)
            {
                Console.WriteLine("Connect error: " + e);
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Connect() error: " + e);
                // The flags are cleared, but the handlers stay attached to the failed client until
                // the next Close.
                isConnected = false;
                isPenConnected = false;
                isWaitForServer = false;
                return false;
            }
        }

        /// <summary>
        /// Websocket error event
        /// </summary>
        private static void WsClient_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            Console.WriteLine("WsClient_OnError() " + e.Message);
            WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "WsClient_OnError() error: " + e.Message);
            // The wait flag is cleared so that SendRequest callers looping on it can stop waiting.
            // isWaitForPen is left as it was.
            isWaitForServer = false;
            isConnected = false;
            isPenConnected = false;
            // helpful for upper layer if only receive this event
            ServerDisconnected?.Invoke(null, null);
        }

        /// <summary>
        /// Websocket close event
        /// </summary>
        private static void WsClient_OnClose(object sender, WebSocketSharp.CloseEventArgs e)
        {
            Console.WriteLine("Websocket closed");
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG,
                string.Format("Websocket closed, code={0} reason={1}", e.Code, e.Reason));
            // Unlike OnError, this leaves isPenConnected set, but IsPenConnected still reads false
            // because it also checks isConnected.
            isWaitForServer = false;
            isConnected = false;
            ServerDisconnected?.Invoke(null, null);
        }

        /// <summary>
        /// Websocket open event
        /// </summary>
        private static void WsClient_OnOpen(object sender, EventArgs e)
        {
            Console.WriteLine("Websocket opened");
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Websocket opened");
            // The heartbeat starts only once the socket is actually open.
            isConnected = true;
            StartHeartbeat();

        }

        /// <summary>
        /// This holds the last Message-type packet, so a later pen error can report which command
        /// failed.
        /// </summary>
        private static Packet lastCommand = null;

        /// <summary>
        /// Websocket respon event
        /// </summary>
        private static void WsClient_OnMessage(object sender, WebSocketSharp.MessageEventArgs e)
        {
            // Any incoming message releases the server wait, even one that fails to parse or
            // belongs to another session.
            isWaitForServer = false;

            try
            {
                MessageArgs response = JsonConvert.DeserializeObject<MessageArgs>(e.Data);
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WsClient_OnMessage() got respond #" + response.sessionId + " cmd=" + response.cmd);
                switch (response.cmd)
                {
                    // 連線請求回應
                    case Command.Register:
                            // A session mismatch is only logged; the reply is still raised as the
                            // current one.
                            if (response.sessionId != sessionId)
                            {
                                Console.WriteLine("Unmatched serail! " + response.sessionId + " cmd=" + response.cmd);
                            }
                            ServerResponseContent rContent = JsonConvert.DeserializeObject<ServerResponseContent>(response.body.content);
                            Registered?.Invoke(null, rContent);
                        break;
                    case Command.Bind:
                        if (response.sessionId != sessionId)
                        {
                            Console.WriteLine("Unmatched serail! " + response.sessionId + " cmd=" + response.cmd);
                        }
                        BindContent bContent = JsonConvert.DeserializeObject<BindContent>(response.body.content);
                        Binded?.Invoke(null, bContent);
                        break;
                    case Command.GetConnectedClient:
                        if (response.sessionId != sessionId)
                        {
                            Console.WriteLine("Unmatched serail! " + response.sessionId + " cmd=" + response.cmd);
                        }
                        break;
                    case Command.Message:
                        DoMessageRespond(response);
                        break;
                    case Command.Heatbeat:
                        Console.WriteLine("Heartbeat server message.");
                        break;
                    case Command.UnBind:
                        // An unbind is handled without checking the session, since the server may
                        // send it on its own.
                        BindContent uContent = JsonConvert.DeserializeObject<BindContent>(response.body.content);
                        isPenConnected = false;
                        PenDisconnected?.Invoke(null, new PenErrorEventArgs(Command.UnBind, uContent.code, ConnectType.WebSocket));
                        break;
                    case Command.Disconnect:
                        // Handlers see this event before the socket is closed, and the close then
                        // raises OnClose, which fires ServerDisconnected a second time.
                        ServerDisconnected?.Invoke(null, response);
                        // Close it gracefully.
                        wsClient.Close(WebSocketSharp.CloseStatusCode.Normal);
                        break;
                }
            }
            catch (Exception error)
            {
                // Parse failures are logged and dropped, so a malformed message never reaches the
                // listeners.
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "WsClient_OnMessage() error: " + error);
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "WsClient_OnMessage() message: " + e.Data);
            }
        }

        /// <summary>
        /// Do Respon in Content
        /// </summary>
        static bool DoServerResponseContent(string content)
        {
            ServerResponseContent sContent = JsonConvert.DeserializeObject<ServerResponseContent>(content);
            // Any code other than Success logs the last command and parses sContent.data as JSON,
            // so data must be valid JSON on failure.
            if (sContent.code == ResponseCode.Success)
            {
                return true;
            }
            else
            {
                Console.WriteLine("Check last commend fail! code=" + sContent.code);
                Console.WriteLine("Last command= " + JsonConvert.SerializeObject(lastCommand));
                JObject obj = JObject.Parse(sContent.data);
                Console.WriteLine("Last data= " + obj);
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "DoServerResponseContent() code=" + sContent.code);
                // Only a Disconnected code marks the pen as lost and raises PenDisconnected;
                // lastCommand must be non-null here or reading cmd throws.
                if (sContent.code == ResponseCode.Disconnected)
                {
                    isPenConnected = false;
                    isWaitForPen = false;
                    PenDisconnected?.Invoke(null, new PenErrorEventArgs(lastCommand.cmd, sContent.code, ConnectType.WebSocket));
                }
                return false;
            }
        }

        /// <summary>
        /// Do Respon in MessageArgs
        /// </summary>
        static void DoMessageRespond(MessageArgs response)
        {
            // The body is parsed once to read msgType, then again as the specific content type for
            // that message.
            Content content = JsonConvert.DeserializeObject<Content>(response.body.content);
            // 非筆回應
            if (content.msgType == Message.InvilidMessage)
            {
                // On a server-level reply, success keeps waiting for the pen's own answer; any
                // failure stops that wait.
                if (DoServerResponseContent(response.body.content)) return;
                else isWaitForPen = false;
            }
            else
            {
                isWaitForPen = false;
                // Any pen-originated message counts as proof that the pen is connected.
                isPenConnected = true;
                switch (content.msgType)
                {
                    case Message.ScanResult:
                        ScanContent sContent = JsonConvert.DeserializeObject<ScanContent>(response.body.content);
                        // Scan text is passed through AppendLatinWhitespace before it reaches
                        // listeners.
                        ScanEventArgs se = new ScanEventArgs(Utility.AppendLatinWhitespace(sContent.text.scanBody));
                        PenScan?.Invoke(null, se);
                        break;
                    case Message.DeviceInfo:
                        DeviceContent dContent = JsonConvert.DeserializeObject<DeviceContent>(response.body.content);
                        LastModel = dContent.text.devModel;
                        // The firmware version stored here combines the firmware version and the
                        // app version into one string.
                        LastFwVersion = Utility.ComposeFwVersion(dContent.text.firmwareVer, dContent.text.appVer);
                        LastSN = dContent.text.devId;

                        DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(dContent.text, content.msgType, ConnectType.WebSocket));
                        break;
                    case Message.Battery:
                        DeviceContent eContent = JsonConvert.DeserializeObject<DeviceContent>(response.body.content);
                        LastBattery = eContent.text.electric;
                        DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(eContent.text, content.msgType, ConnectType.WebSocket));
                        break;
                    case Message.SetLanguage:
                    case Message.SetDirection:
                    case Message.SetAutoShutdown:
                    case Message.SetAutoSleep:
                        DeviceContent fContent = JsonConvert.DeserializeObject<DeviceContent>(response.body.content);
                        DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(fContent.text, content.msgType, ConnectType.WebSocket));
                        break;
                    case Message.SetUiLanguage:
                        JObject obj = JObject.Parse(response.body.content);
                        JToken textToken = obj.GetValue("text");
                        // A SetUiLanguage reply with an empty or missing text field is raised as
                        // BatteryLow instead of device info.
                        if ((textToken != null) && (!string.IsNullOrEmpty(textToken.ToString())))
                        {
                            DeviceContent uContent = obj.ToObject<DeviceContent>();
                            DeviceInfo?.Invoke(null, new DeviceInfoEventArgs(uContent.text, content.msgType, ConnectType.WebSocket));
                        }
                        else
                        {
                            BatteryLow?.Invoke(null, EventArgs.Empty);
                        }
                        break;
                    case Message.HomeKey:
                        // The home key is reported as button 101.
                        ButtonPressed?.Invoke(null, new ButtonEventArgs(101));
                        break;
                    default:
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "DoMessageRespond() undefined message content! " + response.body.content);
                        break;
                }
            }
        }

        /// <summary>
        /// Send a request to wifi server
        /// </summary> 
        public static async Task<bool> SendRequest(Packet packet)
        {
            if (wsClient == null || !wsClient.IsAlive)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "SendRequest tcpClient is disconnected!");
                return false;
            }

            // Requests are sent one at a time: a new send waits in 100 ms steps until the previous
            // server reply, and any pending pen reply, has arrived, or until the socket's wait
            // time has passed, so a reply that never comes does not block every later request.
            DateTime waitUntil = DateTime.Now + wsClient.WaitTime;
            while ((isWaitForServer || isWaitForPen) && DateTime.Now < waitUntil)
            {
                Console.WriteLine("wait... isWaitForServer=" + isWaitForServer + ", isWaitForPen=" + isWaitForPen);
                await Task.Delay(WAIT_MS);
            }
            isWaitForServer = true;

            // Only Message commands expect a pen answer, so only they set the pen wait and become
            // lastCommand.
            if (packet.cmd == Command.Message)
            {
                isWaitForPen = true;
                lastCommand = packet;
            }

            // The counter wraps before overflow, so after int.MaxValue the next ID is 1.
            if (sessionId >= int.MaxValue) sessionId = 0;
            sessionId++;
            packet.sessionId = sessionId;

            // Suppress nulls from JSON
            String jsonRequest = JsonConvert.SerializeObject(packet, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, string.Format("Sending request #{0} {1}", sessionId, packet.cmd));

            try
            {
                wsClient.Send(jsonRequest);
                return true;
            }
            catch (Exception e)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Websocket send error: " + e.Message);
                // Nothing was sent, so no reply will clear the wait flags set above.
                isWaitForServer = false;
                isWaitForPen = false;
                return false;
            }
        }

        /// <summary>
        /// start pen heartbeat
        /// </summary>
        private static void StartHeartbeat()
        {
            // Restarting replaces the timer after stopping the old one, so reconnecting never
            // leaves two timers ticking.
            heartBeatTimer?.Stop();
            heartBeatTimer = new System.Windows.Threading.DispatcherTimer();
            heartBeatTimer.Interval = new TimeSpan(0, 0, 0, HEARTBEAT_INTERVAL_S);
            heartBeatTimer.Tick += HeartBeatTimer_Tick;
            heartBeatTimer.Start();
        }

        /// <summary>
        /// Heart beat timer tick
        /// </summary>
        private static void HeartBeatTimer_Tick(object sender, EventArgs e)
        {
            if (!isConnected) return;
            // A tick is skipped while any reply is pending, so heartbeats never queue behind real
            // commands.
            if (isWaitForServer || isWaitForPen) return;

            if (isHeartbeatBattery)
            {
                // send getBattery packet since Request_LongPolling will cause 0 battery
                Packet batteryPacket = Packet.CreateBatteryPacket(Uid, PenIdWithRegion);
                // The call is not awaited, so the tick handler does not block the dispatcher.
                SendRequest(batteryPacket);
                isHeartbeatBattery = false;
            }
            else
            {
                // HeartBeat packet has no Penid
                Packet heartbeatPacket = Packet.CreateHeartbeatPacket();
                SendRequest(heartbeatPacket);
                // The battery query is alternated in only while the pen is connected, so each
                // server heartbeat is followed by one battery read.
                if (isPenConnected) isHeartbeatBattery = true;
            }
        }

        /// <summary>
        /// stop pen heartbeat
        /// </summary>
        public static void StopHeartbeat()
        {
            heartBeatTimer?.Stop();
        }

        /// <summary>
        /// resume pen heartbeat
        /// </summary>
        public static void ResumeHeartBeat()
        {
            // This throws if the timer was never created, since it does not check heartBeatTimer
            // for null.
            if (isConnected) heartBeatTimer.Start();
        }
        /// <summary>
        /// Close WiFi connection
        /// </summary>
        public static void Close(bool isAsync = false)
        {
            try
            {
                if (wsClient != null)
                {
                    // Handlers are detached before closing, so this close does not raise
                    // ServerDisconnected through OnClose.
                    wsClient.OnMessage -= WsClient_OnMessage;
                    wsClient.OnOpen -= WsClient_OnOpen;
                    wsClient.OnClose -= WsClient_OnClose;
                    wsClient.OnError -= WsClient_OnError;

                    // async version use to set all variable fase in other thread
                    if(isAsync) wsClient.CloseAsync(WebSocketSharp.CloseStatusCode.Away);
                    else wsClient.Close(WebSocketSharp.CloseStatusCode.Away);

                    wsClient = null;
                }

                // The flags are reset here, because the detached OnClose handler will not run to
                // do it.
                isConnected = false;
                isPenConnected = false;
                isWaitForPen = false;
                isWaitForServer = false;
                lastCommand = null;
                StopHeartbeat();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Request for register PC
        /// </summary>
        public static async Task<bool> RequestRegister()
        {
            // Clearing the pen wait keeps a lost pen reply from blocking registration.
            isWaitForPen = false;
            Packet registerPacket = Packet.CreateRegisterPacket(Uid);
            return await SendRequest(registerPacket);
        }

        /// <summary>
        /// Request for bind pen
        /// </summary>
        public static async Task<bool> RequestBind()
        {
            // 有可能Wifi Pen client的response回應，因為他正在休眠才會讓長波失敗，因此有可能沒有長波Timeout的response。
            isWaitForPen = false;
            Packet bindPacket = Packet.CreateBindPacket(Uid, PenIdWithRegion);
            return await SendRequest(bindPacket);
        }

        /// <summary>
        /// Request for device information
        /// </summary>
        public static async Task<bool> RequestDeviceInfo()
        {
            if (!isConnected) return false;
            Packet devicePacket = Packet.CreateDeviceInfoPacket(Uid, PenIdWithRegion);
            return await SendRequest(devicePacket);
        }
        /// <summary>
        /// Request for device battery
        /// </summary>
        public static async Task<bool> RequestBattery()
        {
            if (!isConnected) return false;
            Packet batteryPacket = Packet.CreateBatteryPacket(Uid, PenIdWithRegion);
            return await SendRequest(batteryPacket);
        }
        /// <summary>
        /// Request for set current language
        /// </summary>
        public static async Task<bool> RequestSetLanguage(string currentLanguage, bool isVertical)
        {
            // isVertical is not used, and the OCR ID is looked up with a fixed false argument.
            int langId = Languages.LanguageCodeToOcrId(currentLanguage, false);
            Packet langPacket = Packet.CreateScanLanguagePacket(Uid, PenIdWithRegion, langId);
            return await SendRequest(langPacket);
        }
        /// <summary>
        /// Request for set UI language
        /// </summary>
        public static async Task<bool> RequestSetUiLanguage(int langId)
        {
            Packet langPacket = Packet.CreateUiLanguagePacket(Uid, PenIdWithRegion, langId);
            return await SendRequest(langPacket);
        }
        /// <summary>
        /// Request for set hand direction
        /// </summary>
        public static async Task<bool> RequestSetDirection(bool isRightHand)
        {
            Packet directionPacket = Packet.CreateDirectionPacket(Uid, PenIdWithRegion, isRightHand);
            return await SendRequest(directionPacket);
        }

        /// <summary>
        /// Write log
        /// </summary>
        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("WpsWifiClient", level, log);
        }
    }

}
