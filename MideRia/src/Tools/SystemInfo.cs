/*
 * Builds the diagnostic text and version strings the app reports about itself: app name and
 * locale, OS description, CPU name, memory figures, and the model, firmware and serial of the
 * device picked by the current connection type. GetFullSystemInfo joins these sections, each
 * opened by blank lines and a bracketed heading, and appends the user ID from MatomoAnalytics. It
 * also maps the current UI culture to a numeric language code, a locale name and a help-page
 * language segment, and hands out fixed product and help URLs. OS details come from running
 * VersionTool.exe, with Environment.OSVersion as the fallback when that fails.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Windows.Threading;
using MideRia.Properties;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Controls;
using QRCoder;
using Path = System.IO.Path;
using System.Net.Http;
using System.Net.Sockets;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Security.Policy;

namespace MideRia.Tools
{
    internal static class SystemInfo
    {
        /// <summary>
        /// Any exception from the CPU query is swallowed and yields an empty string, so the full
        /// report just leaves out the CPU section instead of failing.
        /// </summary>
        public static string GetCPUInfo()
        {
            try
            {
                CpuClrNet45.CpuId cpuid = new CpuClrNet45.CpuId();
                return "\n\n[CPU Info]\n" + cpuid.GetName();
            }
            catch
            { }

            return string.Empty;
        }

        /// <summary>
        /// Numeric codes handed out by GetUiLanguage; only these languages are told apart, and
        /// every other culture falls back to ENGLISH.
        /// </summary>
        enum WCUI_CharSet
        {
            CHINESE_TC = 1028,  // traditional chinese
            CHINESE_SC = 2052,  // simplified chinese
            ENGLISH = 1033,
            JAPANESE = 1041,
            FRENCH = 1036,
            GERMAN = 1031,
            ITALIAN = 1040,
            KOREAN = 1042,
            SPANISH = 1034,
        }

        /// <summary>
        /// Process figures are this process's paged memory and working set, machine figures come
        /// from the VisualBasic ComputerInfo; each byte count is divided by 1024 twice with integer
        /// truncation, e.g. 1,610,612,736 bytes gives 1536 MB.
        /// </summary>
        public static string GetMemoryinfo()
        {
            var proc = Process.GetCurrentProcess();
            long PagedMemorySize = proc.PagedMemorySize64 / 1024 / 1024;
            long WorkingSet = proc.WorkingSet64 / 1024 / 1024;

            Microsoft.VisualBasic.Devices.ComputerInfo ci = new Microsoft.VisualBasic.Devices.ComputerInfo();
            ulong availableMemory = ci.AvailablePhysicalMemory / 1024 / 1024;
            ulong totalMemory = ci.TotalPhysicalMemory / 1024 / 1024;

            return string.Format("\n\n[Memory Info]\nPagedMemorySize = {0} MB\nWorkingSet = {1} MB\nTotalMemory = {2} MB\nAvailableMemory = {3} MB",
                                                     PagedMemorySize, WorkingSet, totalMemory, availableMemory);
        }

        /// <summary>
        /// Runs VersionTool.exe from the working directory and reads its whole output, then appends
        /// architecture, .NET Framework version and, on a new line, the culture's English name.
        /// </summary>
        public static string GetOSInfo()
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = @"VersionTool.exe";
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            string text = null;

            try
            {
                using (var process = Process.Start(psi))
                {
                    text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }

                // Line breaks are dropped so the tool output becomes a single line that can be
                // parsed as a version below; the trailing space separates it from the architecture
                // text appended later.
                text = text.Replace("\r", string.Empty);
                text = text.Replace("\n", string.Empty);
                text += " ";

            }
            catch
            {
                // Reached when the tool cannot be started or read; the trailing comma makes the
                // fallback read "..., X64" once the architecture is appended.
                text = Environment.OSVersion.VersionString + ", ";
            }
            finally
            {
                // The finally block runs on both paths, so the shortening of "Windows NT" to
                // "Windows" applies to tool output and fallback string alike.
                if (!string.IsNullOrEmpty(text))
                    text = text.Replace("Windows NT", "Windows");
            }

            try
            {
                // After the prefixes are stripped, a remainder that parses as a version at or
                // above 10.0.22000.0 replaces the whole text with "Microsoft Windows 11 (" +
                // remainder + ") "; a remainder that does not parse leaves the text unchanged.
                var win11Ver = new Version(10, 0, 22000, 0);
                var ver = text.Replace("Microsoft Windows NT ", "");
                ver = ver.Replace("Microsoft Windows ", "");

                if (Version.TryParse(ver, out Version osVer))
                {
                    if (osVer >= win11Ver)
                    {
                        text = "Microsoft Windows 11 (" + ver + ") ";
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            // Describes the operating system's bitness, not that of this process.
            text += Environment.Is64BitOperatingSystem ? "X64" : "X86";
            text += ", .NET Framework " + CheckFor45DotVersion();

            text += "\n" + System.Globalization.CultureInfo.CurrentCulture.EnglishName;

            return text;
        }

        /// <summary>
        /// Uses the same tool as GetOSInfo but only strips the "Microsoft Windows NT " prefix; if
        /// the tool fails or its output does not parse as a Version, Environment.OSVersion.Version
        /// is returned instead.
        /// </summary>
        public static Version GetOSVersion()
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = @"VersionTool.exe";
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            string text = null;

            try
            {
                using (var process = Process.Start(psi))
                {
                    text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }

                text = text.Replace(@"Microsoft Windows NT ", "");

                if (Version.TryParse(text, out Version osVersion))
                {
                    return osVersion;
                }
            }
            catch
            { }

            return Environment.OSVersion.Version;
        }

        /// <summary>
        /// Reads the Release value of the .NET Framework 4 Full setup key through the 32-bit
        /// registry view; Convert.ToInt32 turns a missing value into 0.
        /// </summary>
        private static int Get45or451FromRegistry()
        {
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                return Convert.ToInt32(ndpKey.GetValue("Release"));
            }
        }

        /// <summary>
        /// Thresholds are tested from highest to lowest and the first one met wins; e.g. 461814
        /// fails 533320 and 528040 but meets 461808, giving "4.7.2", while 0 falls through to the
        /// "No 4.5" text.
        /// </summary>
        static string CheckFor45DotVersion()
        {
            int releaseKey = Get45or451FromRegistry();
            if (releaseKey >= 533320)
            {
                return "4.8.1";
            }
            if (releaseKey >= 528040)
            {
                return "4.8.0";
            }
            if (releaseKey >= 461808)
            {
                return "4.7.2";
            }
            if (releaseKey >= 461308)
            {
                return "4.7.1";
            }
            if (releaseKey >= 460798)
            {
                return "4.7";
            }
            if (releaseKey >= 394802)
            {
                return "4.6.2";
            }
            if (releaseKey >= 394254)
            {
                return "4.6.1";
            }
            if (releaseKey >= 393295)
            {
                return "4.6";
            }
            if ((releaseKey >= 393273))
            {
                return "4.6 RC";
            }
            if ((releaseKey >= 379893))
            {
                return "4.5.2";
            }
            if ((releaseKey >= 378675))
            {
                return "4.5.1";
            }
            if ((releaseKey >= 378389))
            {
                return "4.5";
            }
            return "No 4.5 or later version detected";

            // This checking is based on https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed
        }

        /// <summary>
        /// Only an exact, case-sensitive "ezgo" in hw_string selects the EZGo installer; any other
        /// value, including the default, gives the general installer.
        /// </summary>
        public static string DownloadURL
        {
            get
            {
                if (SystemInfo.hw_string.Equals("ezgo"))
                {
                    return "https://downloads.example/public/Download/AIJRPR/AIJR_EZGoPro.exe";
                }
                else
                {
                    return "https://downloads.example/public/Download/AIPPJR/AIJR_General.exe";
                }
            }
        }

        /// <summary>
        /// Public and writable from anywhere; its value decides which installer DownloadURL
        /// returns.
        /// </summary>
        public static string hw_string = "general";

        public static string GetVersionInfo()
        {
            return "v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }

        /// <summary>
        /// Parts are joined with no separator, so version 2.5.1 becomes "251".
        /// </summary>
        public static string GetUpdateVersionInfo()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            return $"{version.Major}{version.Minor}{version.Build}";
        }

        public static string GetLogPath()
        {
            return Logger.GetLogPath();
        }

        public static string GetSystemInfo()
        {
            return "\n\n[OS Info]\n" + GetOSInfo();
        }

        /// <summary>
        /// Chinese is split by full culture name: only zh-CN and zh-CHS map to simplified, any
        /// other zh name maps to traditional; unmatched languages stay ENGLISH.
        /// </summary>
        public static int GetUiLanguage()
        {
            WCUI_CharSet ws = WCUI_CharSet.ENGLISH;

            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh":
                    if (CultureInfo.CurrentUICulture.Name == "zh-CN" || CultureInfo.CurrentUICulture.Name == "zh-CHS")
                        ws = WCUI_CharSet.CHINESE_SC;
                    else
                        ws = WCUI_CharSet.CHINESE_TC;
                    break;

                case "de":
                    ws = WCUI_CharSet.GERMAN;
                    break;

                case "en":
                    ws = WCUI_CharSet.ENGLISH;
                    break;

                case "es":
                    ws = WCUI_CharSet.SPANISH;
                    break;

                case "fr":
                    ws = WCUI_CharSet.FRENCH;
                    break;

                case "it":
                    ws = WCUI_CharSet.ITALIAN;
                    break;

                case "ja":
                    ws = WCUI_CharSet.JAPANESE;
                    break;

                case "ko":
                    ws = WCUI_CharSet.KOREAN;
                    break;

                default:
                    break;
            }

            return (int)ws;
        }

        /// <summary>
        /// Produces e.g. "[App]\n&lt;title&gt; v2.5.1 (en-US)", using the resource title,
        /// GetVersionInfo and GetAppLocale.
        /// </summary>
        public static string GetAppName()
        {
            return "[App]\n" + Properties.Resources.TitleMessage + " " + GetVersionInfo() + " (" + GetAppLocale() + ")";
        }

        /// <summary>
        /// Only the exact name zh-CN gives "zh-CN"; every other Chinese culture gives "zh-TW", and
        /// unlisted languages fall to "en-US".
        /// </summary>
        public static string GetAppLocale()
        {
            string locale;

            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh":
                    if (CultureInfo.CurrentUICulture.Name == "zh-CN")
                        locale = "zh-CN";
                    else
                        locale = "zh-TW";
                    break;

                case "ja":
                    locale = "ja-JP";
                    break;

                case "de":
                    locale = "de-DE";
                    break;

                case "es":
                    locale = "es-ES";
                    break;

                case "fr":
                    locale = "fr-FR";
                    break;

                case "it":
                    locale = "it-IT";
                    break;

                case "ko":
                    locale = "ko-KR";
                    break;

                case "en":
                default:
                    locale = "en-US";
                    break;
            }

            return locale;
        }

        /// <summary>
        /// Section order is fixed; the trailing ID comes from GetFingerprint, which may create and
        /// store a new ID in the registry when none exists yet.
        /// </summary>
        public static string GetFullSystemInfo()
        {
            return GetAppName() + GetSystemInfo() + GetCPUInfo() + GetMemoryinfo() + GetLastModel() + GetLastFW() + GetLastSN() + "\n\n" + MatomoAnalytics.GetFrieldlyIDInfo();
        }

        /// <summary>
        /// The source follows the connection type: WebSocket reads the WiFi client, ADB the USB
        /// manager, anything else WpsGoClient, where an empty model falls back to the saved
        /// Settings model marked "(Disconnected)".
        /// </summary>
        private static string GetLastModel()
        {
            string result = "\n\n[Model]\n";

            if (GlobalEvent.CurrentConnectType == ConnectType.WebSocket)
            {
                if (string.IsNullOrEmpty(WpsWifiClient.LastModel))
                    result += "(Disconnected)";
                else
                    result += WpsWifiClient.LastModel + " (WiFi mode)";
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.ADB)
            {
                if (string.IsNullOrEmpty(UsbTcpClientManager.LastModel))
                    result += "(Disconnected)";
                else
                    result += UsbTcpClientManager.LastModel + " (USB mode)";
            }
            else
            {
                if (string.IsNullOrEmpty(WpsGoClient.LastModel))
                    result += (Settings.Default.LastModel + " (Disconnected)");
                else
                    result += WpsGoClient.LastModel;
            }

            return result;
        }

        /// <summary>
        /// Same branching as GetLastModel; only the last branch shows the saved firmware version
        /// when nothing is reported live.
        /// </summary>
        private static string GetLastFW()
        {
            string result = "\n\n[Mobile Version]\n";

            if (GlobalEvent.CurrentConnectType == ConnectType.WebSocket)
            {
                if (string.IsNullOrEmpty(WpsWifiClient.LastFwVersion))
                    result += "(Disconnected)";
                else
                    result += WpsWifiClient.LastFwVersion;
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.ADB)
            {
                if (string.IsNullOrEmpty(UsbTcpClientManager.LastFwVersion))
                    result += "(Disconnected)";
                else
                    result += UsbTcpClientManager.LastFwVersion;
            }
            else
            {
                if (string.IsNullOrEmpty(WpsGoClient.LastFwVersion))
                    result += (Settings.Default.LastFwVersion + " (Disconnected)");
                else
                    result += WpsGoClient.LastFwVersion;
            }

            return result;
        }

        /// <summary>
        /// Unlike the model and firmware sections, the last branch reads PenId and has no saved
        /// fallback, showing just "(Disconnected)" when it is empty.
        /// </summary>
        private static string GetLastSN()
        {
            string result = "\n\n[SN]\n";

            if (GlobalEvent.CurrentConnectType == ConnectType.WebSocket)
            {
                if (string.IsNullOrEmpty(WpsWifiClient.LastSN))
                    result += "(Disconnected)";
                else
                    result += WpsWifiClient.LastSN;
            }
            else if (GlobalEvent.CurrentConnectType == ConnectType.ADB)
            {
                if (string.IsNullOrEmpty(UsbTcpClientManager.LastSN))
                    result += "(Disconnected)";
                else
                    result += UsbTcpClientManager.LastSN;
            }
            else
            {
                if (string.IsNullOrEmpty(WpsGoClient.PenId))
                    result += "(Disconnected)";
                else
                    result += WpsGoClient.PenId;
            }

            return result;
        }

        public static string GetProductUrl()
        {
            return "https://www.vendor.example/";
        }

        public static string GetFaqUrl()
        {
            return "https://faq.example/hc/articles/56590338327321";
        }

        /// <summary>
        /// Returns the same article as GetFaqUrl and GetTutorialUrl.
        /// </summary>
        public static string GetConnectionTutorialUrl() => "https://faq.example/hc/articles/56590338327321";

        /// <summary>
        /// Built on the localized help base, which already ends with a slash, so the section path
        /// is appended directly.
        /// </summary>
        public static string GetConnectFaqlUrl()
        {
            return GetZendeskBaseUrl() + "sections/4402746157337"; //connect faq section
        }

        public static string GetFirewallFaqlUrl()
        {
            return GetZendeskBaseUrl() + "articles/4403089350297"; //firewall faq
        }

        public static string GetTutorialUrl()
        {
            return "https://faq.example/hc/articles/56590338327321";
        }

        /// <summary>
        /// Maps the UI culture to a help-site language segment; Chinese other than zh-CN becomes
        /// zh-tw, and unlisted languages become en-us.
        /// </summary>
        static string GetZendeskBaseUrl()
        {
            string lang;

            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh":
                    if (CultureInfo.CurrentUICulture.Name == "zh-CN")
                        lang = "zh-cn";
                    else
                        lang = "zh-tw";
                    break;

                case "ja":
                    lang = "ja";
                    break;

                case "de":
                    lang = "de";
                    break;

                case "es":
                    lang = "es";
                    break;

                case "fr":
                    lang = "fr";
                    break;

                case "it":
                    lang = "it";
                    break;

                case "en":
                default:
                    lang = "en-us";
                    break;
            }

            return "https://support.example/hc/" + lang + "/";
        }
    }
}
