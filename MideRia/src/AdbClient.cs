using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MideRia
{
    /// <summary>
    /// Minimal ADB helper: enumerate devices, detect WPS WiFi USB Jr.,
    /// and create port forwarding for localhost port -> device:10071.
    /// Assumes adb.exe is present under ".\platform-tools\".
    /// </summary>
    static class AdbClient
    {
        // Always refer to platform-tools relative to current working directory (app root)
        private const string ADB_EXE = @"platform-tools\adb.exe";

        /// <summary>
        /// List attached devices by parsing `adb devices -l`.
        /// </summary>
        public static List<AdbDevice> ListDevices()
        {
            // An adb failure and an empty device list both give an empty list.
            var result = new List<AdbDevice>();
            var lines = CallAdb("devices -l");
            if (lines == null)
            {
                return result;
            }

            foreach (var line in lines)
            {
                var dev = AdbDevice.Parse(line);
                if (dev != null)
                {
                    result.Add(dev);
                }
            }

            return result;
        }

        /// <summary>
        /// Get the first attached WPS USB device if any.
        /// </summary>
        /// <returns></returns>
        public static AdbDevice GetWpsWifiUsbDevice()
        {
            var devices = ListDevices();
            foreach (var dev in devices)
            {
                // The first match in adb's output order wins.
                if (dev.IsWpsUsb())
                {
                    return dev;
                }
            }
            return null;
        }

        /// <summary>
        /// Create port forward `tcp:port` -> `tcp:10071` for the given serial.
        /// </summary>
        public static bool ForwardPort(string serial, int port)
        {
            // The serial is inserted unquoted, so it must contain no spaces.
            string arguments = $"-s {serial} forward tcp:{port} tcp:10071";
            var res = CallAdb(arguments);
            if (res == null) return false;
            // After success, output is empty or prints the forwarded host port
            if (res.Length == 0 || (res[0] == "")) return true;
            // Output "5000" for port 5000 gives true. Non-numeric output parses as 0 and gives
            // false unless port is 0.
            int.TryParse(res[0], out int forwarded);
            return forwarded == port;
        }

        private static string[] CallAdb(string command)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "adb " + command);

            try
            {
                using var process = new Process();
                process.StartInfo.FileName = ADB_EXE;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.Arguments = command;
                process.Start();

                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // adb.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                WriteLog(LOG_LEVEL.LL_TRACE_LOG, output);

                // Splits on Environment.NewLine and drops blank lines.
                return output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "CallAdb error: " + ex);
                return null;
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("ADB", level, log);
        }
    }

    /// <summary>
    /// Represents an entry parsed from `adb devices -l`.
    /// </summary>
    class AdbDevice
    {
        /// <summary>
        /// Device serial number
        /// </summary>
        public string SerialNumber;

        /// <summary>
        /// Adb device state
        /// </summary>
        public AdbState State;

        /// <summary>
        /// Rest of the description of the device when state is "device"
        /// </summary>
        public string Description;

        /// <summary>
        /// Product (from the description)
        /// </summary>
        public string Product;

        /// <summary>
        /// Model (from the description)
        /// </summary>
        public string Model;

        /// <summary>
        /// Device name (from the description)
        /// </summary>
        public string DeviceName;

        /// <summary>
        /// WPS USB device has a model starting with "MSE"
        /// and a serial number starting with 36636 or 36836.
        /// </summary>
        public bool IsWpsUsb()
        {
            // Model is set only for lines in the "device" state, so devices in any other state
            // always return false.
            if (string.IsNullOrEmpty(Model) || string.IsNullOrEmpty(SerialNumber))
                return false;
            if (!Model.StartsWith("MSE"))
                return false;
            if (SerialNumber.StartsWith("36636") || SerialNumber.StartsWith("36836"))
                return true;
            return false;
        }

        /// <summary>
        /// Drops the first 5 characters: a 15-character serial gives a 10-character id. Shorter
        /// serials give null.
        /// </summary>
        public string GetPenIdWithoutRegion()
        {
            if (SerialNumber.Length >= 15)
                return SerialNumber.Substring(5);
            return null;
        }

        public static AdbDevice Parse(string line)
        {
            // Skips blank lines, the header line and daemon start-up messages.
            if (string.IsNullOrWhiteSpace(line))
                return null;
            if (line.StartsWith("List of devices attached"))
                return null;
            if (line.StartsWith("* daemon"))
                return null;

            // adb pads its columns, so empty tokens are removed before indexing.
            var lineSplit = line.Split(new[] { ' ', '\t' });
            lineSplit = lineSplit.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();

            if (lineSplit.Length >= 2)
            {
                var dev = new AdbDevice();
                dev.SerialNumber = lineSplit[0];

                Enum.TryParse<AdbState>(lineSplit[1], out var stateValue);
                dev.State = stateValue;

                if (stateValue == AdbState.device)
                {
                    // Tokens from index 2 on are read only when the state is "device". Unmatched
                    // tokens are concatenated without separators: "usb:1-1" then "transport_id:3"
                    // gives "usb:1-1transport_id:3".
                    for (int i = 2; i < lineSplit.Length; i++)
                    {
                        if (lineSplit[i].StartsWith("product:"))
                        {
                            // 8, 6 and 7 are the lengths of "product:", "model:" and "device:".
                            dev.Product = lineSplit[i].Substring(8);
                        }
                        else if (lineSplit[i].StartsWith("model:"))
                        {
                            dev.Model = lineSplit[i].Substring(6);
                        }
                        else if (lineSplit[i].StartsWith("device:"))
                        {
                            dev.DeviceName = lineSplit[i].Substring(7);
                        }
                        else
                        {
                            dev.Description += lineSplit[i];
                        }
                    }
                }

                return dev;
            }

            return null;
        }
    }
}
