// Console start for the relay stand-in (see RelayServer.cs), with an optional pen stand-in
// driven from standard input.
using System;

namespace Relay
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: Relay <port> [penId]   (pen lines: scan <text> | battery <n> | send <type> <value> | quit)");
                return 2;
            }
            using var relay = new RelayServer(port);
            relay.Start();
            Console.WriteLine($"relay listening on {relay.Url}");
            PenStandIn pen = null;
            if (args.Length > 1)
            {
                // ScanLang 101: English in Translate/Languages' table.
                pen = new PenStandIn(relay.Url, args[1]) { Model = "PEN", FirmwareVer = "1.0", AppVer = "1.0", ProtocolVer = 2, ScanLang = 101, Battery = 100 };
                Console.WriteLine(pen.Connect() ? $"pen {pen.Id} joined" : "pen could not join");
            }
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                if (pen == null) continue;
                if (line.StartsWith("scan ")) pen.SendScan(line.Substring(5));
                else if (line.StartsWith("battery ") && int.TryParse(line.Substring(8), out int level)) pen.SendBattery(level);
                else if (line.Split(' ', 3) is [ "send", var type, var value ] && int.TryParse(type, out int t)) pen.SendToApp(t, value);
            }
            pen?.Disconnect();
            return 0;
        }
    }
}
