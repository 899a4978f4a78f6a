using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MideRia.Properties;
using MideRia.Tools;

namespace MideRia.Tools
{
    public static class MatomoAnalytics
    {
        [DllImport("user32.dll")]
        internal static extern int GetSystemMetrics(SystemMetric smIndex);

        internal enum SystemMetric
        {
            SM_CXSCREEN = 0,  // width of the primary screen

            SM_CYSCREEN = 1,  // height of the primary screen
        }

        private const string SERVER_URL = "https://matomo.example";
        private const string APP_NAME = "MideRia";
        private const string REGISTRY_PATH = @"SOFTWARE\SollaNo\AIPPJr";

        private const int SITE_ID = 15;

        private static Tracker tracker;
        private static BackgroundWorker sendWorker;
        private static BackgroundWorker eventWorker;
        private static bool doNotTrack = false;

        private const bool completeLog = false;

        public static void Init()
        {
            ReadTrackKey();

#if NDEBUG
#else
            if (Debugger.IsAttached)
                doNotTrack = true;
#endif

            if (doNotTrack)
                return;

            string fingerprint = GetFingerprint();
            int resolutionX = GetSystemMetrics(SystemMetric.SM_CXSCREEN);
            int resolutionY = GetSystemMetrics(SystemMetric.SM_CYSCREEN);

            tracker = new Tracker(SERVER_URL, SystemInfo.GetVersionInfo(), fingerprint, null, SITE_ID, APP_NAME, resolutionX, resolutionY);

            sendWorker = new BackgroundWorker();
            sendWorker.WorkerSupportsCancellation = false;
            sendWorker.DoWork += SendWorker_DoWork;
            sendWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            eventWorker = new BackgroundWorker();
            eventWorker.WorkerSupportsCancellation = false;
            eventWorker.DoWork += EventWorker_DoWork;
            eventWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        private static bool TryDoWork<T>(T op) where T : Enum
        {
            if (sendWorker == null)
                return false;

            if (!sendWorker.IsBusy)
            {
                object[] args = new object[]
                {
                    op
                };

                sendWorker.RunWorkerAsync(args);
                return true;
            }
            else
            {
                Console.WriteLine("sendWorker is busy!");
                return false;
            }
        }

        private static bool TryDoWork(List<string> customOps)
        {
            if (sendWorker == null)
                return false;

            if (!sendWorker.IsBusy)
            {
                object[] args = new object[]
                {
                    customOps
                };

                sendWorker.RunWorkerAsync(args);
                return true;
            }
            else
            {
                Console.WriteLine("sendWorker is busy!");
                return false;
            }
        }

        private static bool TrySendAdView(string adLocation)
        {
            if (sendWorker == null)
                return false;

            if (!sendWorker.IsBusy)
            {
                object[] args = new object[]
                {
                    WPS_OP.AD,
                    adLocation
                };

                sendWorker.RunWorkerAsync(args);

                return true;
            }
            else
                return false;
        }

        private static bool TrySendError(string moduleName, string errorMessage, string title)
        {
            if (sendWorker == null)
                return false;

            if (!sendWorker.IsBusy)
            {
                object[] args = new object[]
                {
                    moduleName,
                    errorMessage,
                    title
                };

                sendWorker.RunWorkerAsync(args);

                return true;
            }
            else
                return false;
        }

        private static bool SendEvent(string eventCategory, string eventAction, string eventName = "", int eventValue = 1)
        {
            if (eventWorker == null)
                return false;

            if (!eventWorker.IsBusy)
            {
                object[] args = new object[]
                {
                    eventCategory,
                    eventAction,
                    eventName,
                    eventValue
                };

                eventWorker.RunWorkerAsync(args);

                return true;
            }
            else
                return false;
        }

        private static void SendWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            TrackerResult result = new TrackerResult();

            if (!Win32.IsConnectedToInternet())
            {
                result.ExcptionType = TrackerExcptionType.OtherException;
                result.Message = "No internet";
                e.Result = result;
            }
            else
            {
                object[] args = e.Argument as object[];
                if (args != null && args.Length == 1)
                {
                    switch (args[0])
                    {
                        case WPS_OP op:
                            result = tracker.SendOperation(op);
                            if (result.ExcptionType == TrackerExcptionType.Success && op == WPS_OP.LaunchDaily)
                            {
                                result = tracker.SendOperation(WPS_OP.Launch);
                            }
                            break;
                        case List<string> customOps:
                            foreach (var op in customOps)
                            {
                                result = tracker.SendCustomOperation(op);

                                if (result.ExcptionType != TrackerExcptionType.Success)
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (args != null && args.Length == 2)
                {
                    if (args[0] == null || args[1] == null)
                    {
                        result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                        return;
                    }

                    switch (args[0])
                    {
                        case WPS_OP op:
                            if (op == WPS_OP.AD)
                                result = tracker.SendAdView(args[1] as string);
                            break;

                        default:
                            break;
                    }
                }
                else if (args != null && args.Length == 3)
                {
                    if (args[0] is string moduleName && args[1] is string erroMessage && args[2] is string title)
                    {
                        result = tracker.SendErrorLog(moduleName, erroMessage, title);
                    }
                    else
                    {
                        result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                        return;
                    }
                }

                e.Result = result;
            }
        }

        private static void EventWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            TrackerResult result = new TrackerResult();

            if (!Win32.IsConnectedToInternet())
            {
                result.ExcptionType = TrackerExcptionType.OtherException;
                result.Message = "No internet";
                e.Result = result;
            }
            else
            {
                object[] args = e.Argument as object[];
                if (args != null && args.Length == 4)
                {
                    if (args[0] == null || args[1] == null || args[2] == null)
                    {
                        result.ExcptionType = TrackerExcptionType.ArgumentExcption;
                        return;
                    }

                    result = tracker.SendEvent(args[0] as string, args[1] as string, args[2] as string, (int)args[3]);
                }

                e.Result = result;
            }
        }

        private static void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            TrackerResult result = e.Result as TrackerResult;

            if (result != null)
            {
            }
        }

        #region public method

        internal static void TrackOP(WPS_OP op)
        {
            if (doNotTrack)
                return;

            if (op == WPS_OP.Launch || op == WPS_OP.LaunchDaily)
                DaliyUse();
            else
                TryDoWork(op);
        }

        internal static void ReportError(string moduleName, LOG_LEVEL logLevel, string errorMessage, string title = null)
        {
            if (doNotTrack)
                return;

            if (string.IsNullOrEmpty(moduleName))
                return;

            if (string.IsNullOrEmpty(errorMessage))
                return;

            TrySendError(moduleName, $"{logLevel}/{errorMessage}", string.IsNullOrEmpty(title) ? string.Empty : title);
        }

        internal static void TrackViewAd(string adLocation)
        {
            if (doNotTrack)
                return;

            if (string.IsNullOrEmpty(adLocation))
                return;

            TrySendAdView(adLocation);
        }

        internal static void TrackLaunch(string callerName = null)
        {
            if (doNotTrack)
                return;

            DaliyUse(callerName);
        }

        internal static void TrackTTS(SPEAK_AREA area, string sourceLang)
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.Speak}/{area}/{sourceLang}";

            TryDoWork(new List<string>(){op});
        }

        internal static void TrackConnect(string model)
        {
            if (doNotTrack)
                return;

            if (string.IsNullOrWhiteSpace(model))
                return;

            string op = $"Connect/{model}";

            TryDoWork(new List<string>() { op });
        }

        [Obsolete]
        internal static void TrackOCR(string sourceLang)
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.OCR}/{sourceLang}";

            TryDoWork(new List<string>() { op });
        }

        internal static void TrackDict(WPS_OP op, WPS_DICT_TYPE dict, string sourceLang, string destLang)
        {
            if (doNotTrack)
                return;

            string operation = $"{op}/{dict}/From_{sourceLang}/To_{destLang}";

            TryDoWork(new List<string>() { operation });
        }

        internal static void TrackButtonToBuffer()
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.SendButton}/To_Buffer";

            TryDoWork(new List<string>() { op });
        }

        internal static void TrackButtonToApp()
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.SendButton}/To_App";

            TryDoWork(new List<string>() { op });
        }

        internal static void TrackScanToBuffer(string sourceLang)
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.OCR}/{sourceLang}/To_Buffer";

            TryDoWork(new List<string>() { op });
        }

        internal static void TrackScanToApp(string sourceLang)
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.OCR}/{sourceLang}/To_App";

            TryDoWork(new List<string>() { op });
        }

        internal static void TrackDownloadExcerpt()
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.DownloadFile}/Excerpt";

            TryDoWork(new List<string>() { op });
        }

        internal static void TrackInsetExcerppt()
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.InsertFile}/Excerpt";

            TryDoWork(new List<string>() { op });
        }

        internal static void TrackDownloadRecord()
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.DownloadFile}/Record";

            TryDoWork(new List<string>() { op });
        }

        internal static void TrackInsetRecord()
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.InsertFile}/Record";

            TryDoWork(new List<string>() { op });
        }

        internal static void TrackSearch(SEARCH_TARGET target)
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.Search}/{target}";

            TryDoWork(new List<string>() { op });
        }
		
        internal static void TrackAiProofread()
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.AiProofread}";

            TryDoWork(new List<string>() { op });
        }

        internal static void TrackAiRewrite(string category, string style, string audience)
        {
            if (doNotTrack)
                return;

            string op = $"{WPS_OP.AiRewrite}";
            TryDoWork(new List<string>() { op });

            SendEvent(category, style, audience);
        }

        public static void TrackTChat(TCHAT_OP op)
        {
            if (doNotTrack)
                return;

            string operation = $"TranslationChat/{op}";
            TryDoWork(new List<string>() { operation });
        }

        private static void DaliyUse()
        {
            try
            {
                DateTime dt = Properties.Settings.Default.LastLaunchTime;
                // The launch time is kept only when the report was handed to the send worker, so
                // a launch met by a busy worker is reported again next time.
                bool queued = true;

                if (dt == DateTime.MinValue)
                {
                    queued = TryDoWork(WPS_OP.LaunchDaily);
                }
                else
                {
                    DateTime lastDate = new DateTime(dt.Year, dt.Month, dt.Day);
                    DateTime now = DateTime.Now;

                    TimeSpan ts = (now - lastDate);

                    if (ts.Days >= 1)
                    {
                        queued = TryDoWork(WPS_OP.LaunchDaily);
                    }
                    else
                    {
                        if (ts.Days == 0)
                        {
                            queued = TryDoWork(WPS_OP.Launch);
                        }
                    }
                }

                if (queued)
                {
                    Properties.Settings.Default.LastLaunchTime = DateTime.Now;
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Matomo", LOG_LEVEL.LL_SUB_FUNC, $"DaliyUse fail: {ex}");
            }
        }

        private static void DaliyUse(string callerName)
        {
            if (!string.IsNullOrEmpty(callerName))
                callerName = $"/{callerName}";

            var ops = new List<string>();
            var dt = Properties.Settings.Default.LastLaunchTime;

            if (dt == DateTime.MinValue)
            {
                ops.Add(WPS_OP.LaunchDaily.ToString() + callerName);
                ops.Add(WPS_OP.Launch.ToString() + callerName);
            }
            else
            {
                var lastDate = new DateTime(dt.Year, dt.Month, dt.Day);
                var now = DateTime.Now;
                var ts = now - lastDate;

                if (ts.Days >= 1)
                {
                    ops.Add(WPS_OP.LaunchDaily.ToString() + callerName);
                    ops.Add(WPS_OP.Launch.ToString() + callerName);
                }
                else if (ts.Days == 0)
                    ops.Add(WPS_OP.Launch.ToString() + callerName);
            }

            // As in DaliyUse(), a launch met by a busy send worker keeps the old launch time.
            if (!TryDoWork(ops))
                return;

            Properties.Settings.Default.LastLaunchTime = DateTime.Now;
            Properties.Settings.Default.Save();
        }

        #endregion public method

        #region Register

        private static void ReadTrackKey()
        {
            doNotTrack = false;

            try
            {
                using RegistryKey localKey = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH);

                var value = localKey?.GetValue(@"DoNotTrack", null);
                if (value != null)
                {
                    bool.TryParse(value.ToString(), out doNotTrack);
                }
            }
            catch (Exception e)
            { }
        }

        internal static string GetFingerprint()
        {
            string uuid = ReadID();

            if (string.IsNullOrEmpty(uuid))
                uuid = SetNewID();

            if (string.IsNullOrEmpty(uuid))
                uuid = GetWindowsUUID();

            return uuid;
        }

        private static string SetNewID()
        {
            Guid guid = Guid.NewGuid();

            try
            {
                var regKey = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true);
                if (regKey == null)
                    regKey = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);

                regKey.SetValue(@"Uuid", guid.ToString());
                regKey.Dispose();

                return guid.ToString();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return string.Empty;
        }

        private static string ReadID()
        {
            try
            {
                using RegistryKey localKey = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH);

                var value = localKey?.GetValue(@"Uuid", string.Empty);

                if (value != null)
                    return value.ToString();
            }
            catch (Exception e)
            { }

            return string.Empty;
        }

        /// <summary>
        /// Get windows uuid
        /// </summary>
        private static string GetWindowsUUID()
        {
            ProcessStartInfo psi = new ProcessStartInfo("cmd", "/c wmic csproduct get UUID")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using Process proc = new Process()
            {
                StartInfo = psi
            };

            proc.Start();

            return proc.StandardOutput.ReadToEnd().Replace("UUID", string.Empty).Trim().ToUpper();
        }

        public static string GetFrieldlyIDInfo()
        {
            return "[User ID]" + Environment.NewLine + GetFingerprint();
        }

        #endregion Register

    }
}
