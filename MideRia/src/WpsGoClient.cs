/*
 * Keeps one process-wide WebSocket session with a server through which commands reach a pen and
 * the pen's replies and broadcasts come back. Connect builds the socket, and the server's
 * CONNECT_RETURN supplies the connection id that later packets carry and that broadcasts must
 * match. SendRequest serializes WpsGoPacket objects to JSON and holds each send until the previous
 * one is answered, using the isWaitForServer and isWaitForPen flags that incoming messages clear.
 * WsClient_OnMessage routes replies to DoServerResponse and broadcasts to DoDeviceResponse, whose
 * pen data ParseWpsGoReturnData turns into static events. A DispatcherTimer sends heartbeats and
 * closes the session when they go unanswered.
 */
using Newtonsoft.Json;
using MideRia.Properties;
using MideRia.Tools;
using MideRia.Translate;
using System;
using System.Net;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Windows.Threading;
using WebSocketSharp;
using static MideRia.Translate.Languages;

namespace MideRia
{
    internal class WpsGoClient
    {
        static WebSocket wsClient;
        static bool isConnected;
        /// <summary>
        /// Set by successful find and pair replies and by matching broadcasts; cleared by unpair,
        /// failures, errors and Close. IsPenConnected also requires isConnected.
        /// </summary>
        static bool isPenConnected;
        /// <summary>
        /// True while a SENDDATA request waits for the pen's broadcast. SendRequest sets it,
        /// DoServerResponse keeps it only when the server acknowledges APP_SEND_TO_DEVICE, and any
        /// broadcast reaching DoDeviceResponse clears it.
        /// </summary>
        static bool isWaitForPen = false;
        /// <summary>
        /// True from each send until any message arrives from the server; also cleared on error,
        /// close and pen disconnect.
        /// </summary>
        static bool isWaitForServer;

        /// <summary>
        /// Empty until CONNECT_RETURN arrives and reset to empty by Connect, OnClose and Close, so
        /// broadcasts are ignored until a new id is received.
        /// </summary>
        static string connectionId = "";
        private const string SERVER_URL = "wss://msg.relay.example/ExchangeHub";
        private const string TEST_SERVER_URL = "wss://msg-test.relay.example/ExchangeHub";
        private const string AIVW_SERVER_URL = "wss://vwai.relay.example/ExchangeHub";
        private const string AIVW_TEST_SERVER_URL = "wss://vwai-test.relay.example/ExchangeHub";
        private const int HEARTBEAT_INTERVAL_S = 20;
        const int WAIT_MS = 100;

        // Heartbeat watchdog: stop timer after this many unanswered heartbeats
        // (server considered unresponsive ⇒ treat as disconnected).
        const int MAX_UNANSWERED_HEARTBEATS = 2;
        static DispatcherTimer heartBeatTimer;
        static WpsGoCommand lastCommand;
        static bool isHeartbeatBattery = false;
        /// <summary>
        /// Counts heartbeats sent, skipped or failed since the last incoming message. With a 20 s
        /// interval and a limit of 2, a silent server gets heartbeats at 20 s and 40 s, and the
        /// tick at 60 s finds the count at 2 and closes the session.
        /// </summary>
        static int unansweredHeartbeats = 0;

        public static event EventHandler<MessageArgs> ServerDisconnected;
        public static event EventHandler<ScanEventArgs> PenScan;
        public static event EventHandler<WpsGoDeviceInfo> DeviceInfo;
        public static event EventHandler ServerConnected;
        public static event EventHandler Paired;
        public static event EventHandler<FindResult> Found;
        public static event EventHandler<BatteryEventArgs> Battery;
        public static event EventHandler<ButtonEventArgs> ButtonPressed;
        public static event EventHandler<BoolEventArgs> HandDirectionSet;
        public static event EventHandler<BoolEventArgs> PointerPressed;
        public static event EventHandler<BoolEventArgs> Talking;
        public static event EventHandler ButtonsSet;
        public static event EventHandler<DisconnectEventArgs> PenDisconnected;
        public static event EventHandler<LanguageSetEventArgs> LanguageSet;
        public static event EventHandler<SpeechResult> Speak;
        public static bool IsConnected { get => isConnected; }
        public static bool IsPenConnected { get => isPenConnected && isConnected; }

        /// <summary>
        /// Filled from the latest GetDeviceInfo reply; LastBattery comes from the latest GetBattery
        /// reply.
        /// </summary>
        public static string LastModel { get; private set; }
        public static string LastFwVersion { get; private set; }
        public static string LastAppVersion { get; private set; }
        public static int LastBattery { get; private set; }
        /// <summary>
        /// Set by callers; PenId goes into every pen packet and is compared against APP_FIND
        /// replies.
        /// </summary>
        public static string Uid { get; set; }
        public static string PenId { get; set; }
        public static int? LastProtocalVersion { get; private set; }
        public static string ServerVersion { get; private set; }

        /// <summary>
        /// The override wins; otherwise GlobalEvent.IsTestWebSocket chooses between the test and
        /// production AIVW hosts.
        /// </summary>
        internal static string SocketUrl => SocketUrlOverride ?? (GlobalEvent.IsTestWebSocket ? AIVW_TEST_SERVER_URL : AIVW_SERVER_URL);

        /// <summary>
        /// When set, the relay URL used instead of the built-in hosts: MIDERIA_RELAY_URL when that
        /// is set and not empty.
        /// </summary>
        internal static string SocketUrlOverride { get; set; } =
            Environment.GetEnvironmentVariable("MIDERIA_RELAY_URL") is string url && url.Length > 0 ? url : null;

        /// <summary>
        /// socketTimeout is in seconds and becomes WaitTime, which also bounds how long SendRequest
        /// waits for a previous reply. Returns true as soon as wsClient.Connect() returns without
        /// throwing. isConnected itself is set by WsClient_OnOpen and again on CONNECT_RETURN, and
        /// the connection id arrives only with CONNECT_RETURN.
        /// </summary>
        public static bool Connect(int socketTimeout = 10)
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"Connect()...");

            if (isConnected)
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "isConnected is aready true!");
                return true;
            }

            // Defensive cleanup: if a previous client is still alive (e.g. Open() -> Connect()
            // called without going through CloseSocket), close it so we don't leak threads
            // and so its OnMessage handlers cannot interfere with the new client.
            if (wsClient != null)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Closing old wsClient before creating new one.");
                Close(true);
            }

            // Reset here as well because Close runs only when an old client exists.
            connectionId = "";
            isWaitForServer = false;
            lastCommand = WpsGoCommand.CONNECT;
            unansweredHeartbeats = 0;

            try
            {
                // These flags are ORed into ServicePointManager, a process-wide setting that other
                // .NET web requests in the process also use.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls;   // fix 20250112: websocket-sharp 1.0.4 TLS setting error.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

                wsClient = new WebSocket(SocketUrl);

                // The socket's own SslConfiguration governs its TLS handshake, so the same
                // protocol versions are enabled here too.
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls;      // fix 20250112: websocket-sharp 1.0.4 TLS setting error.
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls11;
                wsClient.SslConfiguration.EnabledSslProtocols |= SslProtocols.Tls12;
                wsClient.WaitTime = new TimeSpan(0,0,0, socketTimeout);
                // Handlers are attached before Connect so the open event and first messages are
                // not missed; Close detaches these same four.
                wsClient.OnMessage += WsClient_OnMessage;
                wsClient.OnOpen += WsClient_OnOpen;
                wsClient.OnClose += WsClient_OnClose;
                wsClient.OnError += WsClient_OnError;
                wsClient.Connect();
                
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Connect()... done.");

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Connect error: {ex}");
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, $"Connect() error: {ex}");
                // fix: cleanup any partial state so a subsequent Connect() retry
                // (e.g. endPair after iPad unpair) re-creates wsClient from scratch.
                isConnected = false;
                isPenConnected = false;
                isWaitForServer = false;
                return false;
            }
        }

        /// <summary>
        /// Clears connection state and raises ServerDisconnected, but neither closes the socket nor
        /// stops the heartbeat; the heartbeat's ticks then return early because isConnected is
        /// false.
        /// </summary>
        private static void WsClient_OnError(object sender, ErrorEventArgs e)
        {
            Console.WriteLine("WsClient_OnError() " + e.Message);
            WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "WsClient_OnError() error: " + e.Message);
            isWaitForServer = false;
            isConnected = false;
            isPenConnected = false;

            ServerDisconnected?.Invoke(null, null);     // fix: change to here.
        }

        /// <summary>
        /// Reached only for a socket whose handlers are still attached, so Close, which detaches
        /// them first, does not lead here. isPenConnected is left as is, but IsPenConnected still
        /// reads false because isConnected is cleared.
        /// </summary>
        private static void WsClient_OnClose(object sender, CloseEventArgs e)
        {
            Console.WriteLine("Websocket closed");

            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"Websocket closed, code={e.Code} reason={e.Reason}");
            isWaitForServer = false;
            isConnected = false;
            connectionId = ""; // fix: invalidate stale connectionId so re-pair uses correct one.

            ServerDisconnected?.Invoke(null, null);
        }

        private static void WsClient_OnOpen(object sender, EventArgs e)
        {
            Console.WriteLine("Websocket opened");
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Websocket opened");
            isConnected = true;
        }

        /// <summary>
        /// Any message, even one that fails to parse, clears isWaitForServer and resets the
        /// heartbeat counter. The text is parsed twice: first as WpsGoPacket to read Command, then
        /// as DeviceResponse for replies and broadcasts.
        /// </summary>
        private static void WsClient_OnMessage(object sender, MessageEventArgs e)
        {
            isWaitForServer = false;
            unansweredHeartbeats = 0;   // any response counts as proof of life

            try
            {
                var response = JsonConvert.DeserializeObject<WpsGoPacket>(e.Data);
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"WsClient_OnMessage() got respond ClientType={response.ClientType} Command={response.Command}");

                switch (response.Command)
                {
                    case WpsGoCommand.CONNECT_RETURN:
                        // Data.ToString() throws when Data is null; the catch below then logs the
                        // raw message and connectionId stays unchanged.
                        connectionId = response.Data.ToString();
                        ServerVersion = response.Version;

                        isConnected = true;     // fix 20240313: not set by connect() method.
                        // Raised on every CONNECT_RETURN, so a repeated one replaces connectionId
                        // and raises the event again.
                        ServerConnected?.Invoke(null, EventArgs.Empty);
                        break;

                    case WpsGoCommand.SENDDATA_RETURN:
                        DeviceResponse rs = JsonConvert.DeserializeObject<DeviceResponse>(e.Data);
                        DoServerResponse(rs);
                        break;

                    case WpsGoCommand.SVR_BOARDCAST:
                        DeviceResponse br = JsonConvert.DeserializeObject<DeviceResponse>(e.Data);
                        DoDeviceResponse(br);
                        break;
                    default:
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"OnMessage unhandled command={response.Command}");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, and from event handlers raised inside the switch, are
                // logged here with the raw text and not rethrown.
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, $"WsClient_OnMessage() error: {ex}");
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, $"WsClient_OnMessage() message: {e.Data}");
            }
        }

        //=====================================================
        /// <summary>
        /// 伺服器回應通知
        /// </summary>
        /// <param name="response"></param>
        private static void DoServerResponse(DeviceResponse response)
        {
            isWaitForPen = response.Request == RequestType.APP_SEND_TO_DEVICE;  // fix 20240314: change from CONNECT packet.
            
            // A SENDDATA acknowledged as APP_SEND_TO_DEVICE keeps isWaitForPen set, so the next
            // SendRequest waits for the pen's broadcast; every other reply releases it.
            switch (response.Request)
            {
                case RequestType.APP_FIND:
                    if (response.Code == DeviceReturnCode.SUCCESS)
                    {
                        // A mismatching DeviceId is only logged; the find still counts as success
                        // and Found is raised.
                        if (response.DeviceId != PenId) WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"APP_FIND with wrong pen id: {response.DeviceId}");
                        isPenConnected = true;
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"APP_FIND failed, code={response.Code}");
                        isPenConnected = false;
                    }

                    Found?.Invoke(null, new FindResult(response.Code));
                    break;

                case RequestType.APP_PAIR:
                    // 20290605 fix: unpair succeed = Paired succeed
                    if (response.Code == DeviceReturnCode.SUCCESS || response.Code == DeviceReturnCode.DEVICE_NOT_CONNECTED)
                    {
                        // fix: treat as connected so user can retry pair.
                        isPenConnected = true;
                        Paired?.Invoke(null, EventArgs.Empty);
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"APP_PAIR failed, code={response.Code}");
                        isPenConnected = false;
                        PenDisconnected?.Invoke(null, new DisconnectEventArgs(response.Code)); // fix: surface error to UI
                    }

                    break;

                case RequestType.APP_UNPAIR:
                case RequestType.DEVICE_UNPAIR:     // fix: server v1.8.0+ MUST uses this code.
                    // DEVICE_NOT_FOUND only changes the log level; either way the pen is marked
                    // disconnected and PenDisconnected carries the server's code.
                    if (response.Code == DeviceReturnCode.SUCCESS || response.Code == DeviceReturnCode.DEVICE_NOT_FOUND)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"APP_UNPAIR code={response.Code}");
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"APP_UNPAIR failed, code={response.Code}");
                    }

                    isPenConnected = false;
                    isWaitForPen = isWaitForServer = false;
                    PenDisconnected?.Invoke(null, new DisconnectEventArgs(response.Code));  // fix 20940313: move from iPad
                    break;

                case RequestType.APP_LONG_POOLING:
                    // Success only logs; any failure code is handled as loss of the pen.
                    if (response.Code == DeviceReturnCode.SUCCESS)
                    {
                        Console.WriteLine("Heartbeat server message.");
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "APP_LONG_POOLING success.");
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"APP_LONG_POOLING failed, code={response.Code}");

                        isPenConnected = false;
                        isWaitForPen = isWaitForServer = false;
                        PenDisconnected?.Invoke(null, new DisconnectEventArgs(response.Code));  // fix: handle pen disconnect.
                    }
                    break;

                case RequestType.APP_SEND_TO_DEVICE:
                    if (response.Code == DeviceReturnCode.SUCCESS)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"APP_SEND_TO_DEVICE success.");
                    }
                    else
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"APP_SEND_TO_DEVICE failed, code={response.Code}");
                        // On failure isPenConnected is left unchanged, and isWaitForPen stays set
                        // from the assignment above the switch.
                        PenDisconnected?.Invoke(null, new DisconnectEventArgs(response.Code));  // fix: handle pen disconnect.
                    }
                    break;

                default:
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"DoServerResponse() unhandled request={response.Request}, code ={response.Code}");
                    break;
            }
        }

        /// <summary>
        /// 筆的資料回應
        /// </summary>
        /// <param name="response"></param>
        private static void DoDeviceResponse(DeviceResponse response)
        {
            // Between sessions connectionId is empty, so every broadcast is dropped until
            // CONNECT_RETURN supplies an id. A mismatching broadcast still releases isWaitForPen
            // so a pending SendRequest can proceed.
            if (response.ConnectionID != connectionId)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"DoDeviceResponse connection id not match: {response.ConnectionID}");
                isWaitForPen = false;   //  fix 20240314:    pretend not to wait for this message.
                return;
            }
            
            isWaitForPen = false;   //  fix 20240314:    set for all response.
            isPenConnected = true;  // Response have data, assume the pen is connect.
            // The two assignments above run for every code, so the disconnect and unpair cases
            // must clear isPenConnected again.
            switch (response.Code)
            {
                case DeviceReturnCode.APP_UNPAIRED:
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"Broadcast resopnse code={response.Code}");
                    isPenConnected = false;
                    isWaitForPen = isWaitForServer = false;
                    PenDisconnected?.Invoke(null, new DisconnectEventArgs(response.Code));
                    break;

                case DeviceReturnCode.DEVICE_CONNECTED:
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Broadcast resopnse code={response.Code}");
                    isPenConnected = true;
                    Found?.Invoke(null, new FindResult(response.Code));
                    break;

                case DeviceReturnCode.DEVICE_DISCONNECTED:
                case DeviceReturnCode.DEVICE_UNPAIRED:
                    WriteLog(LOG_LEVEL.LL_NORMAL_LOG, $"Broadcast resopnse code={response.Code}");
                    isPenConnected = false;
                    isWaitForPen = isWaitForServer = false;
                    PenDisconnected?.Invoke(null, new DisconnectEventArgs(response.Code));
                    break;

                case DeviceReturnCode.APP_DATA_FROM_DEVICE:
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Broadcast resopnse code={response.Code}, data={response.Data}");
                    // Only this code carries pen data; Data is itself a JSON string that
                    // ParseWpsGoReturnData parses.
                    ParseWpsGoReturnData(response.Data);
                    break;

                default:
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"DoDeviceResponse() unhandled request={response.Request}, code ={response.Code}");
                    break;
            }
        }

        /// <summary>
        /// Numeric values use int.TryParse, so a missing or non-numeric value yields 0. For
        /// example, a battery value of "abc" reports 0, and a hand direction of "abc" counts as
        /// right-handed.
        /// </summary>
        private static void ParseWpsGoReturnData(string data)
        {
            DeviceReturnData response = JsonConvert.DeserializeObject<DeviceReturnData>(data);
            // Throws if Value is null; the exception propagates to the catch in
            // WsClient_OnMessage.
            var value = response.Value.ToString();
            
            switch (response.Type)
            {
                case PenRequestType.GetDeviceInfo:

                    // 'response.Value' may start with a BOM, which Json.NET cannot parse, so it is
                    // trimmed first:
                    //       value = "\uFEFF{\"DeviceModel\":\"AP158\",\"FirmwareVer\":\"v0.21\",\"ProtocolVer\":2,\"AppVer\":\"1.6.3.B01\"}"
                    WpsGoDeviceInfo info = JsonConvert.DeserializeObject<WpsGoDeviceInfo>(value.TrimStart('\uFEFF'));

                    LastModel = info.DeviceModel;
                    LastFwVersion = info.FirmwareVer;
                    LastProtocalVersion = info.ProtocolVer;
                    LastAppVersion = info.AppVer;
                    DeviceInfo?.Invoke(null, info);

                    // Stored settings are overwritten only by non-empty model and firmware strings
                    // and positive protocol versions, so a partial reply keeps earlier values.
                    if (!string.IsNullOrEmpty(LastModel)) Settings.Default.LastModel = LastModel;
                    if (!string.IsNullOrEmpty(LastFwVersion)) Settings.Default.LastFwVersion = LastFwVersion;
                    if (LastProtocalVersion.HasValue && LastProtocalVersion.Value > 0) Settings.Default.LastProtocalVer = LastProtocalVersion.Value;
                    break;

                case PenRequestType.Scan:
                    var word = Utility.AppendLatinWhitespace(value);
                    PenScan?.Invoke(null, new ScanEventArgs(word));
                    break;

                case PenRequestType.GetBattery:
                    int.TryParse(value, out int bat);
                    LastBattery = bat;
                    Console.WriteLine($"ParseWpsGoReturnData() battery={bat}");
                    Battery?.Invoke(null, new BatteryEventArgs(bat));
                    break;

                case PenRequestType.SetLanguage:
                    int.TryParse(value, out int l);
                    LanguageSet?.Invoke(null, new LanguageSetEventArgs(l));
                    break;

                case PenRequestType.SetHandDirection:
                    int.TryParse(value, out int h);
                    // 0 means right hand; any other number, e.g. 1, means not right.
                    var right = h == 0;
                    HandDirectionSet?.Invoke(null, new BoolEventArgs(right));
                    break;

                case PenRequestType.SetButtons:
                    // value is always empty.
                    ButtonsSet?.Invoke(null, EventArgs.Empty);
                    break;

                case PenRequestType.ButtonPressed:
                    int.TryParse(value, out int b);
                    ButtonPressed?.Invoke(null, new ButtonEventArgs(b));
                    break;

                case PenRequestType.PointerPressed:
                    int.TryParse(value, out int p);
                    // Only 1 means pressed; 0 or any other value means released.
                    var down = p == 1;
                    PointerPressed?.Invoke(null, new BoolEventArgs(down));
                    break;

                case PenRequestType.Talking:
                    int.TryParse(value, out int t);
                    var talk = t == 1;
                    Talking?.Invoke(null, new BoolEventArgs(talk));
                    break;

                case PenRequestType.SpeechResult:
                    SpeechResult speech = JsonConvert.DeserializeObject<SpeechResult>(value);
                    Speak?.Invoke(null, speech);
                    break;

                case PenRequestType.SpeechLangauge:
                    SpeechLanguageArgs speech_language_args = JsonConvert.DeserializeObject<SpeechLanguageArgs>(value);
                    // Reuses LanguageSet, passing the reply's recognize field as the language
                    // value.
                    LanguageSet?.Invoke(null, new LanguageSetEventArgs(speech_language_args.recognize));
                    break;

                default:
                    Console.WriteLine($"Unhandled broadcast type={response.Type}");
                    break;
            }
        }

        /// <summary>
        /// Serializes the packet with null members omitted and sends it on the current socket.
        /// Returns false if there is no live socket, if the link drops during the wait, or if Send
        /// throws. True means only that Send returned, not that a reply arrived.
        /// </summary>
        public static async Task<bool> SendRequest(WpsGoPacket packet)
        {
            // Copied locally because Close can set wsClient to null at any point during the wait
            // below.
            var client = wsClient;
            if (client?.IsAlive != true)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "SendRequest tcpClient is disconnected!");
                return false;
            }
            
            // Polls every 100 ms until the previous request is answered, for at most the socket's
            // wait time, so a reply that never comes does not block every later request; it gives
            // up when the link drops.
            DateTime waitUntil = DateTime.Now + client.WaitTime;
            // With the default 10 s WaitTime, a reply that never comes holds this loop for about
            // 100 polls of 100 ms, after which the packet is sent anyway.
            while ((isWaitForServer || isWaitForPen) && DateTime.Now < waitUntil)
            {
                Console.WriteLine($"wait... isWaitForServer={isWaitForServer}, isWaitForPen={isWaitForPen}");
                await Task.Delay(WAIT_MS);

                client = wsClient;
                if (client?.IsAlive != true || isConnected != true)
                {
                    Console.WriteLine($"wait cancelled because disconnected!");
                    return false;
                }
            }

            // The flags are set only after the wait, just before sending. Other commands wait only
            // for the server; SENDDATA also waits for the pen's broadcast.
            isWaitForServer = true;
            if (packet.Command == WpsGoCommand.SENDDATA)
            {
                isWaitForPen = true;
                lastCommand = packet.Command;
            }

            string jsonRequest = JsonConvert.SerializeObject(packet, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Sending command {packet.Command}, data={packet.Data}");
            
            try
            {
                client.Send(jsonRequest);
                return true;
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, $"Websocket send error: {ex.Message}");
                return false;
            }
        }

        // 改為server 保持連線功能 確保筆在之後連線時顯示狀態正常
        public static void StartHeartbeat()
        {
            // Stopping the previous timer leaves only one ticking. DispatcherTimer ticks on the
            // dispatcher of the thread that calls StartHeartbeat, so that thread needs a running
            // dispatcher.
            heartBeatTimer?.Stop();

            heartBeatTimer = new DispatcherTimer();
            heartBeatTimer.Interval = new TimeSpan(0, 0, 0, HEARTBEAT_INTERVAL_S);
            heartBeatTimer.Tick += HeartBeatTimer_Tick;

            heartBeatTimer.Start();
        }

        // Heartbeat tick. Critical path: do NOT block here.
        // Counter + watchdog must run even when the WebSocket is dead, otherwise
        // when the server silently disappears (server close, network glitch) we
        // never reach the threshold and never invoke ServerDisconnected.
        private static void HeartBeatTimer_Tick(object sender, EventArgs e)
        {
            // Ticks while disconnected neither send nor count. After OnError or OnClose the timer
            // keeps running idle until StopHeartbeat or Close.
            if (!isConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"HeartBeatTimer_Tick skip because isConnected is false.");
                return;
            }

            // Watchdog: enough unanswered heartbeats -> server is considered dead.
            if (unansweredHeartbeats >= MAX_UNANSWERED_HEARTBEATS)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, $"HeartBeatTimer_Tick detected {unansweredHeartbeats} unanswered heartbeats, treat as server disconnected.");
                Close(true);    // silent close so the ServerDisconnected event doesn't fire twice.
                ServerDisconnected?.Invoke(null, null);
                return;
            }

            SendHeartbeatDirect();
            if (isPenConnected) isHeartbeatBattery = true;
        }

        // Direct send that bypasses SendRequest's isWaitForServer gate.
        // Heartbeat must fire even while the pen is busy so:
        //   (a) plug-in detection on iPad keeps working,
        //   (b) the unansweredHeartbeats counter actually increments,
        //   (c) the watchdog can eventually fire ServerDisconnected.
        private static void SendHeartbeatDirect()
        {
            var wsRef = wsClient;
            if (wsRef?.IsAlive != true)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "SendHeartbeatDirect skipped because wsClient is not alive.");
                // Still count it: if the worker thread is gone, the server is gone.
                unansweredHeartbeats++;
                return;
            }

            try
            {
                // The heartbeat carries the current connectionId and PenId. Counting happens after
                // Send, so a throwing Send is counted once, in the catch.
                WpsGoPacket packet = WpsGoPacket.CreateHeartbeatPacket(connectionId, PenId);
                string jsonRequest = JsonConvert.SerializeObject(packet, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                wsRef.Send(jsonRequest);
                unansweredHeartbeats++;
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Heartbeat sent, unansweredHeartbeats={unansweredHeartbeats}");
            }
            catch (Exception ex)
            {
                // Network write failure also counts as "unresponsive".
                unansweredHeartbeats++;
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, $"SendHeartbeatDirect error: {ex.Message}");
            }
        }

        /// <summary>
        /// Only stops the timer. ResumeHeartBeat restarts the same timer, and the unanswered count
        /// is not reset by either call.
        /// </summary>
        public static void StopHeartbeat()
        {
            heartBeatTimer?.Stop();
        }

        public static void ResumeHeartBeat()
        {
            // Needs a timer from an earlier StartHeartbeat; it resumes with the original interval
            // and handler.
            if (isConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"ResumeHeartBeat()");
                heartBeatTimer.Start();
            }
            else
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, $"ResumeHeartBeat() but not connected!");
            }
        }

        /// <summary>
        /// Stops the heartbeat and nulls wsClient first, so SendRequest and heartbeats see no
        /// socket. Handlers are detached before closing, so the old socket's OnClose never raises
        /// ServerDisconnected, and callers needing that event raise it themselves. isAsync selects
        /// CloseAsync, which returns without waiting for the close handshake. All session state is
        /// then reset.
        /// </summary>
        public static void Close(bool isAsync = false)
        {
            try
            {
                StopHeartbeat();
                var oldClient = wsClient;
                wsClient = null;
                if (oldClient != null)
                {
                    oldClient.OnMessage -= WsClient_OnMessage;
                    oldClient.OnOpen -= WsClient_OnOpen;
                    oldClient.OnClose -= WsClient_OnClose;
                    oldClient.OnError -= WsClient_OnError;

                    if (isAsync) oldClient.CloseAsync(CloseStatusCode.Away);
                    else oldClient.Close(CloseStatusCode.Away);
                }
                // fix: cleanup so subsequent Connect() retry re-creates client.
                isConnected = false;
                isPenConnected = false;
                isWaitForPen = false;
                isWaitForServer = false;
                connectionId = "";
                lastCommand = WpsGoCommand.CONNECT;
                unansweredHeartbeats = 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Clearing isWaitForPen first means this and the pair and find requests wait only for an
        /// outstanding server reply, not for a pending pen broadcast.
        /// </summary>
        public static async Task<bool> RequestConnect()
        {
            isWaitForPen = false;   // fix 20240220: set to true in SendRequest.
            WpsGoPacket packet = WpsGoPacket.CreateConnectPacket();
            return await SendRequest(packet);
        }

        public static async Task<bool> RequestPair()
        {
            isWaitForPen = false;   // fix 20240220: set to true in SendRequest.
            // Uses the id from CONNECT_RETURN; sent before that arrives, the packet carries an
            // empty id.
            WpsGoPacket packet = WpsGoPacket.CreatePairPacket(connectionId, PenId);
            return await SendRequest(packet);
        }

        /// <summary>
        /// Request to find the pen.
        /// </summary>
        public static async Task<bool> RequestFind()
        {
            isWaitForPen = false;   // fix 20240220: set to true in SendRequest.

            WpsGoPacket packet = WpsGoPacket.CreateFindPacket(connectionId, PenId);
            return await SendRequest(packet);
        }

        /// <summary>
        /// Request to get device info.
        /// </summary>
        public static async Task<bool> RequestDeviceInfo()
        {
            // Unlike the connect, pair and find calls, this does not clear isWaitForPen, and it
            // returns false at once when not connected.
            if (!isConnected) return false;

            WpsGoPacket packet = WpsGoPacket.CreateDeviceInfoPacket(connectionId, PenId);
            return await SendRequest(packet);
        }

        public static async Task<bool> RequestBattery()
        {
            if (!isConnected) return false;

            WpsGoPacket packet = WpsGoPacket.CreateBatteryPacket(connectionId, PenId);
            return await SendRequest(packet);
        }

        public static async Task<bool> RequestSetLanguage(string currentLanguage, bool isVertical)
        {
            // LanguageCodeToOcrIdWpsGo maps the language code and vertical flag to the numeric id
            // the packet carries.
            int langId = LanguageCodeToOcrIdWpsGo(currentLanguage, isVertical);
            WpsGoPacket packet = WpsGoPacket.CreateSetLanguagePacket(connectionId, PenId, langId);
            return await SendRequest(packet);
        }

        public static async Task<bool> RequestSetDirection(bool isRightHand)
        {
            WpsGoPacket packet = WpsGoPacket.CreateSetHandPacket(connectionId, PenId, isRightHand);
            return await SendRequest(packet);
        }

        public static async Task<bool> RequestSetButtons(int buttonA, int buttonB)
        {
            WpsGoPacket packet = WpsGoPacket.CreateSetButtonPacket(connectionId, PenId, buttonA, buttonB);
            return await SendRequest(packet);
        }

        public static async Task<bool> RequestUnpair()
        {
            // When the server answers, DoServerResponse marks the pen disconnected and raises
            // PenDisconnected whatever the code.
            WpsGoPacket packet = WpsGoPacket.CreateUnPairPacket(connectionId, PenId);
            return await SendRequest(packet);
        }

        //=====================================================
        static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("WpsGoClient", level, log);
        }
    }
}
