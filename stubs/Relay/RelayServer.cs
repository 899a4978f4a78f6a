// Stand-in for the cloud relay (wss …/ExchangeHub) that WpsGoClient talks to; the real relay
// cannot be had here. It speaks the JSON that WpsGoClient.cs and WpsGoPacket.cs write and read
// (enum values as names) and relays between an app connection and a pen connection that share a
// pen id. It serves wss with a self-signed certificate made at start, because websocket-sharp's
// client reads SslConfiguration, whose getter throws for a plain ws URL.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Relay
{
    public class RelayServer : IDisposable
    {
        public const string Path = "/ExchangeHub";
        const string Version = "1.8.0";

        readonly WebSocketServer server;
        readonly object gate = new object();
        // connection id -> "APP" or "Pen", set by CONNECT
        readonly Dictionary<string, string> typeById = new Dictionary<string, string>();
        // pen id -> the pen's connection id, set by DEVICE_CONNECT
        readonly Dictionary<string, string> penConnById = new Dictionary<string, string>();
        // pen id -> the connection id of the app paired with it, set by APP_PAIR
        readonly Dictionary<string, string> appByPen = new Dictionary<string, string>();

        public RelayServer(int port)
        {
            server = new WebSocketServer(IPAddress.Loopback, port, true);
            server.SslConfiguration.ServerCertificate = MakeCertificate();
            server.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            server.AddWebSocketService<Session>(Path, s => s.Relay = this);
        }

        public string Url => $"wss://127.0.0.1:{server.Port}{Path}";

        public void Start() => server.Start();

        // Set before Stop: Stop holds the server's lock while it closes sessions, and a session's
        // OnClose must not then wait for gate, which a sending thread may hold.
        volatile bool stopping;

        public void Dispose()
        {
            stopping = true;
            server.Stop();
        }

        static X509Certificate2 MakeCertificate()
        {
            using ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
            using X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            // Exported and loaded again so the key is usable by the TLS stream on every platform.
            return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
        }

        class Session : WebSocketBehavior
        {
            public RelayServer Relay;
            protected override void OnMessage(MessageEventArgs e) => Relay.Receive(ID, e.Data);
            protected override void OnClose(CloseEventArgs e) => Relay.Gone(ID);
        }

        void Send(string connectionId, object packet)
        {
            try { server.WebSocketServices[Path].Sessions.SendTo(JsonConvert.SerializeObject(packet), connectionId); }
            catch (InvalidOperationException) { /* that connection has just closed */ }
        }

        void Reply(string id, string request, string penId, string code) =>
            Send(id, new { Command = "SENDDATA_RETURN", ConnectionID = id, Request = request, DeviceId = penId, Code = code });

        void Broadcast(string id, string request, string penId, string code, string data = null) =>
            Send(id, new { Command = "SVR_BOARDCAST", ConnectionID = id, Request = request, DeviceId = penId, Code = code, Data = data });

        void Receive(string id, string text)
        {
            lock (gate)
            {
                JObject packet;
                try { packet = JObject.Parse(text); }
                catch (JsonReaderException) { return; }

                string command = (string)packet["Command"];
                if (command == "CONNECT")
                {
                    typeById[id] = (string)packet["ClientType"];
                    Send(id, new { Command = "CONNECT_RETURN", ConnectionID = id, Data = id, Version = Version });
                    return;
                }
                if (command != "SENDDATA") return;

                var data = packet["Data"] as JObject;
                string request = (string)data?["Request"];
                string penId = (string)data?["DeviceConnect"]?["Id"];
                string body = (string)data?["DeviceConnect"]?["Data"];
                if (!typeById.TryGetValue(id, out string type) || request == null)
                    Reply(id, request ?? "SVR_BOARDCAST", penId, "PARAM_ERROR");
                else if (type == "APP")
                    FromApp(id, request, penId, body);
                else
                    FromPen(id, request, penId, body);
            }
        }

        void FromApp(string id, string request, string penId, string body)
        {
            bool penOnline = penId != null && penConnById.ContainsKey(penId);
            appByPen.TryGetValue(penId ?? "", out string pairedApp);
            switch (request)
            {
                case "APP_PAIR":
                    if (!penOnline) { Reply(id, request, penId, "DEVICE_NOT_FOUND"); break; }
                    appByPen[penId] = id;
                    Reply(id, request, penId, "SUCCESS");
                    // A pen serves one app: the app that held it before is told it lost it.
                    if (pairedApp != null && pairedApp != id) Broadcast(pairedApp, request, penId, "APP_UNPAIRED");
                    break;
                case "APP_FIND":
                    Reply(id, request, penId, !penOnline ? "DEVICE_NOT_FOUND" : pairedApp != id ? "APP_NOT_PAIRED" : "SUCCESS");
                    break;
                case "APP_LONG_POOLING":
                    Reply(id, request, penId, penOnline && pairedApp == id ? "SUCCESS" : "DEVICE_NOT_CONNECTED");
                    break;
                case "APP_UNPAIR":
                    if (pairedApp != id) { Reply(id, request, penId, "DEVICE_NOT_FOUND"); break; }
                    appByPen.Remove(penId);
                    Reply(id, request, penId, "SUCCESS");
                    if (penOnline) Broadcast(penConnById[penId], request, penId, "APP_UNPAIRED");
                    break;
                case "APP_SEND_TO_DEVICE":
                    if (!penOnline || pairedApp != id) { Reply(id, request, penId, !penOnline ? "DEVICE_NOT_CONNECTED" : "APP_NOT_PAIRED"); break; }
                    // The reply goes first; the pen's answer comes later as a broadcast.
                    Reply(id, request, penId, "SUCCESS");
                    Broadcast(penConnById[penId], request, penId, "SUCCESS", body);
                    break;
                default:
                    Reply(id, request, penId, "PARAM_ERROR");
                    break;
            }
        }

        void FromPen(string id, string request, string penId, string body)
        {
            switch (request)
            {
                case "DEVICE_CONNECT":
                    if (string.IsNullOrEmpty(penId)) { Reply(id, request, penId, "PARAM_ERROR"); break; }
                    penConnById[penId] = id;
                    Reply(id, request, penId, "SUCCESS");
                    if (appByPen.TryGetValue(penId, out string app)) Broadcast(app, request, penId, "DEVICE_CONNECTED");
                    break;
                case "DEVICE_SEND_TO_APP":
                    string own = OwnPen(id);
                    if (own == null || !appByPen.TryGetValue(own, out string to)) { Reply(id, request, own, "APP_NOT_PAIRED"); break; }
                    Reply(id, request, own, "SUCCESS");
                    Broadcast(to, request, own, "APP_DATA_FROM_DEVICE", body);
                    break;
                default:
                    Reply(id, request, penId, "PARAM_ERROR");
                    break;
            }
        }

        string OwnPen(string connectionId) => penConnById.FirstOrDefault(p => p.Value == connectionId).Key;

        // A pen that leaves keeps its pairing, so its app hears DEVICE_CONNECTED when it comes back.
        void PenGone(string connectionId)
        {
            string penId = OwnPen(connectionId);
            if (penId == null) return;
            penConnById.Remove(penId);
            if (appByPen.TryGetValue(penId, out string app)) Broadcast(app, "DEVICE_DISCONNECT", penId, "DEVICE_DISCONNECTED");
        }

        void Gone(string connectionId)
        {
            if (stopping) return;
            lock (gate)
            {
                typeById.Remove(connectionId);
                PenGone(connectionId);
                foreach (string penId in appByPen.Where(p => p.Value == connectionId).Select(p => p.Key).ToList())
                    appByPen.Remove(penId);
            }
        }
    }
}
