using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;

namespace MideRia.Tools
{
    /// <summary>
    /// Shared helpers: the protocol version, opening links, the registry values under
    /// Logger.SUB_KEY_PATH, the pairing URL and the text rules for scans and versions.
    /// </summary>
    public static class Utility
    {
        private const string SERIAL_VALUE = "UsbSerial";
        private const string LAST_ACTIVATION_CHECK_VALUE = "LastActivationCheck";
        private const string QRCODE_URL = "https://app.relay.example/connect?id=";

        /// <summary>
        /// The pen protocol version this side speaks; protocal.txt beside the exe overrides it.
        /// </summary>
        public static int VIATALK2_PROTOCOL_VERSION = 2;

        /// <summary>
        /// Opens the link in the default browser; if that fails the link is shown in a message
        /// box over owner, so the user can open it by hand.
        /// </summary>
        public static void GoURL(string url, Window owner = null)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Utility", LOG_LEVEL.LL_SERIOUS_ERROR, "GoURL failed: " + ex);
                if (owner != null) MessageBox.Show(owner, url, Properties.Resources.TitleMessage);
                else MessageBox.Show(url, Properties.Resources.TitleMessage);
            }
        }

        public static string LoadSerialFromRegistry()
        {
            return ReadRegistryString(SERIAL_VALUE);
        }

        public static void SaveSerialToRegistry(string serial)
        {
            WriteRegistryString(SERIAL_VALUE, serial);
        }

        public static void ClearSerialFromRegistry()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Logger.SUB_KEY_PATH, true))
                {
                    key?.DeleteValue(SERIAL_VALUE, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// The UTC time of the last successful activation check, or null when none is stored or
        /// it cannot be read.
        /// </summary>
        public static DateTime? LoadLastActivationCheckFromRegistry()
        {
            var text = ReadRegistryString(LAST_ACTIVATION_CHECK_VALUE);
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time))
                return time;
            return null;
        }

        public static void SaveLastActivationCheckToRegistry(DateTime time)
        {
            WriteRegistryString(LAST_ACTIVATION_CHECK_VALUE, time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The pairing URL shown as a QR code; the phone app reads the serial it pairs with from
        /// its id parameter.
        /// </summary>
        public static string GenerateQrcodeUrl()
        {
            return QRCODE_URL + Uri.EscapeDataString(GlobalEvent.UsbSerial ?? "");
        }

        /// <summary>
        /// Scanned Latin text (ending in a letter, digit or sign up to U+024F) gets one trailing
        /// space, so words from successive scans stay apart; text ending in another script or in
        /// whitespace, and empty text, is returned unchanged.
        /// </summary>
        public static string AppendLatinWhitespace(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            char last = text[text.Length - 1];
            if (last <= '\u024F' && !char.IsWhiteSpace(last) && !char.IsControl(last))
                return text + " ";
            return text;
        }

        /// <summary>
        /// One version string from the firmware and app versions: "fw (app)" when both are given,
        /// otherwise the one that is.
        /// </summary>
        public static string ComposeFwVersion(string fw, string app)
        {
            if (string.IsNullOrEmpty(app)) return fw;
            if (string.IsNullOrEmpty(fw)) return app;
            return fw + " (" + app + ")";
        }

        /// <summary>
        /// Registry reads and writes are guarded like Logger's: any failure (also a missing
        /// Registry.CurrentUser off Windows) gives null or no write.
        /// </summary>
        private static string ReadRegistryString(string name)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(Logger.SUB_KEY_PATH))
                {
                    return key?.GetValue(name) as string;
                }
            }
            catch { }
            return null;
        }

        private static void WriteRegistryString(string name, string value)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(Logger.SUB_KEY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    key?.SetValue(name, value ?? "");
                }
            }
            catch { }
        }
    }
}
