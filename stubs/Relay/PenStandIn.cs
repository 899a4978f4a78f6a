// Stand-in for the scanning pen (the phone app that joins the relay as ClientType "Pen"); the
// real pen cannot be had here. It joins a relay, answers the app's requests from the values a test
// or the console gives it, and sends a scan, a battery level or any other pen packet, or goes away,
// when asked.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Authentication;
using System.Threading;
using WebSocketSharp;

namespace Relay
{
    public class PenStandIn : IDisposable
    {
        readonly WebSocket socket;
        readonly ManualResetEventSlim joined = new ManualResetEventSlim();
        string connectionId = "";

        public string Id { get; }
        public string Model { get; set; } = "";
        public string FirmwareVer { get; set; } = "";
        public string AppVer { get; set; } = "";
        public int ProtocolVer { get; set; }
        public int ScanLang { get; set; }
        public int RightHand { get; set; }
        public int Battery { get; set; }
        /// <summary>Puts U+FEFF before the device-info JSON, as some pens do.</summary>
        public bool BomBeforeDeviceInfo { get; set; }
        /// <summary>Answers no request from the app, while its socket stays open.</summary>
        public bool Silent { get; set; }

        public PenStandIn(string url, string id)
        {
            Id = id;
            socket = new WebSocket(url);
            socket.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            socket.OnMessage += (s, e) => Receive(JObject.Parse(e.Data));
        }

        /// <summary>Joins the relay (CONNECT, then DEVICE_CONNECT with the pen id); false on time-out.</summary>
        public bool Connect(int timeoutMs = 5000)
        {
            socket.Connect();
            if (!socket.IsAlive) return false;
            Send(new { ClientType = "Pen", Command = "CONNECT", ConnectionID = "", Data = "" });
            return joined.Wait(timeoutMs);
        }

        void Receive(JObject packet)
        {
            switch ((string)packet["Command"])
            {
                case "CONNECT_RETURN":
                    connectionId = (string)packet["Data"];
                    SendData("DEVICE_CONNECT", "");
                    break;
                case "SENDDATA_RETURN":
                    if ((string)packet["Request"] == "DEVICE_CONNECT" && (string)packet["Code"] == "SUCCESS") joined.Set();
                    break;
                case "SVR_BOARDCAST":
                    if ((string)packet["Request"] == "APP_SEND_TO_DEVICE" && !Silent) Answer(JObject.Parse((string)packet["Data"]));
                    break;
            }
        }

        // Type numbers as the app reads them: 100 device info, 101 battery, 102 language,
        // 103 hand, 104 buttons.
        void Answer(JObject request)
        {
            int type = (int)request["Type"];
            JToken value = request["Value"];
            switch (type)
            {
                case 100:
                    string info = JsonConvert.SerializeObject(new { DeviceModel = Model, FirmwareVer, AppVer, ScanLang, RightHand, ProtocolVer });
                    SendToApp(type, (BomBeforeDeviceInfo ? "\uFEFF" : "") + info);
                    break;
                case 101:
                    SendToApp(type, Battery);
                    break;
                case 102:
                    ScanLang = (int)value;
                    SendToApp(type, ScanLang);
                    break;
                case 103:
                    RightHand = (int)value == 0 ? 1 : 0;
                    SendToApp(type, (int)value);
                    break;
                case 104:
                    SendToApp(type, "");
                    break;
            }
        }

        public void SendScan(string text) => SendToApp(200, text);

        public void SendBattery(int percentage)
        {
            Battery = percentage;
            SendToApp(101, percentage);
        }

        /// <summary>The pen goes away: its socket closes without a word.</summary>
        public void Disconnect() => socket.Close();

        public void Dispose() => ((IDisposable)socket).Dispose();

        /// <summary>Sends the app one pen packet, {"Type":type,"Value":value}.</summary>
        public void SendToApp(int type, object value) => SendData("DEVICE_SEND_TO_APP", JsonConvert.SerializeObject(new { Type = type, Value = value }));

        void SendData(string request, string data) =>
            Send(new { ClientType = "Pen", Command = "SENDDATA", ConnectionID = connectionId, Data = new { Request = request, DeviceConnect = new { Id, Data = data } } });

        void Send(object packet) => socket.Send(JsonConvert.SerializeObject(packet));
    }
}
