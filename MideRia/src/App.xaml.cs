/*
 * Runs a single-instance WPF process that must be started with a live parent process ID and a few
 * positional flags, then relays a pen device to a PipeServer client. Startup claims a named mutex
 * and applies flags and marker files found beside the executable. It then starts a monitor that
 * shuts the app down when the parent exits, and a PipeServer whose messages drive connect,
 * disconnect, language, clear and shutdown actions. HandleShowConnectAsync runs the registration
 * and QR connect dialogs on the UI thread behind an interlocked flag. Only after a successful
 * connect are WpsGoClient events subscribed and forwarded as pipe events. A language request that
 * arrives during that flow is parked in a volatile field and applied once the flow ends.
 */
using Newtonsoft.Json.Linq;
using PPAIJRReg;
using MideRia.Connect;
using MideRia.Properties;
using MideRia.Tools;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace MideRia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created in MainFunction only after the parent PID check passes, so it is still null on
        /// the early-exit paths; ExitAsInvalidStartup therefore calls Stop through the
        /// null-conditional operator.
        /// </summary>
        private PipeServer pipeServer;
        /// <summary>
        /// Holds 0 or 1. HandleShowConnectAsync sets it with Interlocked.CompareExchange on entry
        /// and resets it in its finally block. It is an int because Interlocked has no bool
        /// overloads. While it is 1, new connect requests are skipped and language changes are
        /// deferred.
        /// </summary>
        private int isHandlingShowConnect;
        /// <summary>
        /// volatile makes the pipe thread's latest write visible to the UI thread. Repeated
        /// SetLanguage messages overwrite each other, so only the newest pending code is applied.
        /// </summary>
        private volatile string _pendingLanguage; // Set by pipe thread, consumed on UI thread
        /// <summary>
        /// Named mutex, requested as initially owned and created at type initialization.
        /// Application_OnStartup then probes it with WaitOne; false means another instance holds
        /// the name. The free-mutex handlers and ExitAsInvalidStartup release it so that a
        /// relaunched instance can acquire it.
        /// </summary>
        private static readonly Mutex mutex = new Mutex(true, "MIDERIA_MUTEX");
        /// <summary>
        /// Subtitle overlay for partial speech results. WpsGoClient_Speak creates it lazily on the
        /// UI thread. TriggerSendText and CloseSubtitleWindow set it back to null, so the next
        /// partial result builds a fresh window.
        /// </summary>
        private SubtitleWindow subtitleWindow;
        /// <summary>
        /// Non-null only while the cleared-SN message is showing modally; OnPipeMessage calls
        /// DismissExternal on it whenever a new action arrives.
        /// </summary>
        private DismissableMessageWindow _dismissableMessageWindow;

        /// <summary>
        /// Called only from Application_OnStartup, after the mutex is held and all flags are
        /// applied. Both pipe handlers are attached before StartAsync so no early connection or
        /// message is missed. StartAsync is not awaited, so startup returns while the server runs.
        /// Exceptions here are logged, not rethrown.
        /// </summary>
        private void MainFunction(StartupEventArgs e)
        {
            // WpsGO remains the connect type unless the ClearSN pipe action resets it to None.
            GlobalEvent.PreferredConnectType = ConnectType.WpsGO;

            try
            {
                // args[0] must be the PID of a live launching process; without one, the app exits
                // with code 3 before any pipe is created.
                if (!TryGetValidParentPid(e, out var parentPid))
                {
                    Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                        "Invalid startup without valid parent PID, exiting.");
                    ExitAsInvalidStartup();
                    return;
                }

                // Runs right after validation. Once the parent exits, the monitor closes the pen
                // client, stops the pipe and shuts down.
                StartParentProcessMonitor(parentPid);

                // Pipe events name languages through Languages, so it is set up before the pipe starts.
                Translate.Languages.InitLanguages();
                pipeServer = new PipeServer();
                pipeServer.ClientConnected += PipeServer_ClientConnected;
                pipeServer.MessageReceived += OnPipeMessage;
                pipeServer.StartAsync();
            }
            catch (Exception err)
            {
                Console.WriteLine(err);
                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SERIOUS_ERROR,
                    "Unhandled app error:\n" + err);
            }
        }

        /// <summary>
        /// Returns true only when args[0] parses as a positive PID that is not this process and
        /// names a running process. Example: args {"4120"} with process 4120 alive gives true and
        /// parentPid 4120. Args {"0"} or {"abc"}, an empty array, or this process's own PID give
        /// false. GetProcessById throws for an unknown PID, and the catch turns that into false.
        /// </summary>
        private bool TryGetValidParentPid(StartupEventArgs e, out int parentPid)
        {
            // The out parameter must be assigned before the early returns.
            parentPid = 0;
            if (e?.Args == null || e.Args.Length == 0) return false;
            if (!int.TryParse(e.Args[0], out parentPid) || parentPid <= 0) return false;
            // Waiting for its own exit would never end, so this process's own PID cannot count as
            // the parent.
            if (parentPid == Process.GetCurrentProcess().Id) return false;

            try
            {
                var p = Process.GetProcessById(parentPid);
                // A process object that is found but has already exited still counts as invalid.
                return !p.HasExited;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shared exit for a bad parent PID or a bad -bridgever value. The mutex is released and
        /// disposed first so a correctly launched instance can start at once. Both calls are
        /// wrapped because ReleaseMutex throws when the calling thread does not own the mutex.
        /// </summary>
        private void ExitAsInvalidStartup()
        {
            // On both call paths the pipe has not been created yet, so the null-conditional call
            // is required.
            pipeServer?.Stop();

            try { mutex.ReleaseMutex(); } catch { /* ignored */ }
            try { mutex.Dispose(); } catch { /* ignored */ }

            // non-zero exit code signals an invalid startup
            Shutdown(3);
        }

        /// <summary>
        /// Startup runs in this order: logging, single-instance check, argument flags, locale,
        /// marker files, then MainFunction. Arguments are positional: args[0] is the parent PID,
        /// args[1] is -bridgever=, args[2] is -lang= and args[3] is -hw=. A flag in the wrong slot
        /// is ignored. -testvwid_ is the only flag searched across all arguments.
        /// </summary>
        private void Application_OnStartup(object sender, StartupEventArgs e)
        {
            Logger.TrySetDefaultLogLevel();
            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_TRACE_LOG,
                "MideRia start " + SystemInfo.GetVersionInfo());

            try
            {
                // A zero timeout makes this a non-blocking probe. True means this process owns the
                // named mutex and continues as the single instance. False leads to the else
                // branch, which exits with code 1.
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    // Registered only by the instance that owns the mutex, since the handler
                    // releases that mutex.
                    AppDomain.CurrentDomain.UnhandledException += HandleOtherExceptions;

                    // logging for debug
                    if (CheckFileExist("consolelog.txt"))
                        Logger.InitConsole();
                    Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                        "args: " + (e?.Args != null ? string.Join(", ", e.Args) : "null"));

                    // Verify bridge/app version agreement (-bridgever flag)
                    if (e?.Args != null && e.Args.Length > 1 && e.Args[1].StartsWith("-bridgever=", StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: "-bridgever=1" leaves "1", which parses and matches.
                        // "-bridgever=2" logs a mismatch, and "-bridgever=x" fails to parse; both
                        // exit with code 3. If args[1] lacks the prefix, the whole check is
                        // skipped.
                        var bridgeVerStr = e.Args[1].Substring("-bridgever=".Length);
                        if (int.TryParse(bridgeVerStr, out var bridgeVer))
                        {
                            // 1 is the only bridge version accepted.
                            if (bridgeVer != 1)
                            {
                                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                                    string.Format("Warning: Bridge version mismatch. App={0} Bridge={1}",
                                        1, bridgeVer));
                                ExitAsInvalidStartup();
                                return;
                            }
                            else
                            {
                                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_TRACE_LOG,
                                    string.Format("Bridge version: {0}", bridgeVer));
                            }
                        }
                        else
                        {
                            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                                "Invalid bridge version in args: " + bridgeVerStr);
                            ExitAsInvalidStartup();
                            return;
                        }
                    }

                    // locale override file takes precedence (legacy)
                    System.Globalization.CultureInfo forcedCulture = null;
                    // Marker files take precedence over -lang. The first match in the order
                    // en/en-US, zh-TW, zh-CN sets the UI culture, and args[2] is then never read.
                    if (CheckFileExist("en.txt") || CheckFileExist("en-US.txt"))
                        forcedCulture = new System.Globalization.CultureInfo("en-US");
                    else if (CheckFileExist("zh-TW.txt"))
                        forcedCulture = new System.Globalization.CultureInfo("zh-TW");
                    else if (CheckFileExist("zh-CN.txt"))
                        forcedCulture = new System.Globalization.CultureInfo("zh-CN");

                    if (forcedCulture != null)
                    {
                        System.Globalization.CultureInfo.CurrentUICulture = forcedCulture;
                        Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                            "Startup locale override: " + System.Globalization.CultureInfo.CurrentUICulture.Name);
                    }
                    else if (e?.Args != null && e.Args.Length > 2 && e.Args[2].StartsWith("-lang=", StringComparison.OrdinalIgnoreCase))
                    {
                        // Matching is exact and case-sensitive. "-lang=cn" gives zh-CN and
                        // "-lang=en" gives en-US. Any other value, including "EN" or an empty one,
                        // falls through to zh-TW. ApplyPendingLanguage uses the same mapping for
                        // SetLanguage pipe messages.
                        var langCode = e.Args[2].Substring("-lang=".Length);
                        try
                        {
                            System.Globalization.CultureInfo culture;
                            switch (langCode)
                            {
                                case "en":
                                    culture = new System.Globalization.CultureInfo("en-US");
                                    break;
                                case "cn":
                                    culture = new System.Globalization.CultureInfo("zh-CN");
                                    break;
                                default:
                                    culture = new System.Globalization.CultureInfo("zh-TW");
                                    break;
                            }
                            System.Globalization.CultureInfo.CurrentUICulture = culture;
                            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                                "Startup locale override from args: " + System.Globalization.CultureInfo.CurrentUICulture.Name);
                        }
                        catch (System.Globalization.CultureNotFoundException)
                        {
                            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                                "Invalid culture code in args: " + langCode);
                        }
                    }
                    else
                        Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_TRACE_LOG,
                            "Startup locale: " + System.Globalization.CultureInfo.CurrentUICulture.Name);
                    Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_TRACE_LOG,
                        "System info: " + SystemInfo.GetOSInfo());

                    if (e?.Args != null && e.Args.Length > 3 && e.Args[3].StartsWith("-hw=", StringComparison.OrdinalIgnoreCase))
                    {
                        // Substring(4) drops the four characters of "-hw=", so "-hw=abc" stores
                        // "abc".
                        SystemInfo.hw_string = e.Args[3].Substring(4);
                    }
                    // With explicit shutdown mode, closing the registration or QR dialogs does not
                    // end the process; it ends through the Shutdown calls and Kill instead.
                    Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    //  Fire the event to free mutex
                    GlobalEvent.OnFreeMutex += GlobalEvent_OnFreeMutex;
                    // Both handlers stop the pipe and release the mutex before ending; the restart
                    // variant also relaunches the executable.
                    GlobalEvent.OnFreeMutexAndRestart += GlobalEvent_OnFreeMutexAndRestart;
                    // get device serial number
                    var testVwid = TryGetTestVwidFromArgs(e?.Args);
                    // A valid test VWID replaces the registry serial and sets IsTestVwid.
                    // PipeServer_ClientConnected and HandleShowConnectAsync both treat that flag
                    // as already activated.
                    if (!string.IsNullOrEmpty(testVwid))
                    {
                        GlobalEvent.IsTestVwid = true;
                        GlobalEvent.UsbSerial = testVwid;
                        Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_TRACE_LOG,
                            "Using test VWID from args: " + testVwid + " (skip registration/activation checks).");
                    }
                    else
                    {
                        // An empty serial here later sends HandleShowConnectAsync to the
                        // registration window.
                        GlobalEvent.UsbSerial = Utility.LoadSerialFromRegistry();  // GlobalEvent.UsbSerial is consumed by Reg.CheckActived()
                    }

                    // check if testapi
                    if (CheckFileExist("testapi.txt"))
                    {
                        GlobalEvent.IsTestAPI = true;
                        Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_TRACE_LOG,
                            "Using evolaclass test site.");
                    }
                    // Each marker file is checked on its own, so several can apply together.
                    if (CheckFileExist("testwebsocket.txt"))
                    {
                        GlobalEvent.IsTestWebSocket = true;
                        Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_TRACE_LOG,
                            "Using test websocket.");
                    }

                    // check protocal version
                    if (CheckFileExist("protocal.txt"))
                    {
                        try
                        {
                            // int.Parse accepts surrounding whitespace, so a trailing newline is
                            // fine. A read or parse failure leaves VIATALK2_PROTOCOL_VERSION at
                            // its current value, which CheckProtocolVersion later compares with
                            // the pen's version.
                            var path_pver = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "protocal.txt");
                            string sProtocalVer = File.ReadAllText(path_pver);
                            Utility.VIATALK2_PROTOCOL_VERSION = int.Parse(sProtocalVer);
                            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_TRACE_LOG,
                                "Using protocal version=" + sProtocalVer);
                        }
                        catch
                        {
                            // defaults used
                        }
                    }

                    // Runs last because pipe events and the connect flow read the culture, serial
                    // and test flags set above.
                    MainFunction(e);
                }
                else
                {
                    // This process never owned the mutex, so this branch does not release it and
                    // only disposes it when a debugger is attached.
                    Win32.BroadcastLeaveMini();

                    // if has debugger then release resource
                    if (Debugger.IsAttached)
                        mutex.Dispose();

                    Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                        "Not getting mutex, will close.");
                    Shutdown(1);
                }
            }
            catch (DllNotFoundException dnfe)
            {
                // Exit codes tell the startup failures apart: -2 for a missing native DLL, -1 for
                // any other exception, 1 for a second instance and 3 for invalid arguments.
                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SERIOUS_ERROR,
                    "DllNotFoundException: " + dnfe);
                MessageBox.Show(dnfe.Message,
                            MideRia.Properties.Resources.TitleMessage,
                            MessageBoxButton.OK, MessageBoxImage.Error);

                mutex.ReleaseMutex();
                mutex.Dispose();

                Shutdown(-2);
            }
            catch (Exception err)
            {
                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SERIOUS_ERROR,
                    "Not getting mutex, error: " + err);
                Shutdown(-1);
            }
        }

        /// <summary>
        /// Releases the mutex before launching the replacement so the new instance's WaitOne can
        /// succeed. The relaunch goes through a hidden cmd.exe whose choice command times out after
        /// one second with the default Y and then STARTs the entry assembly path. That gives this
        /// process time to end first.
        /// </summary>
        private void GlobalEvent_OnFreeMutexAndRestart(object sender, EventArgs e)
        {
            pipeServer?.Stop();
            mutex.ReleaseMutex();
            mutex.Dispose();

            try
            {
                ProcessStartInfo Info = new ProcessStartInfo();
                // With entry assembly path P, the command line is /C choice /C Y /N /D Y /T 1 &
                // START "" "P". The empty "" is the window title that START expects before a
                // quoted path.
                Info.Arguments = "/C choice /C Y /N /D Y /T 1 & START \"\" \"" + Assembly.GetEntryAssembly()?.Location + "\"";
                Info.WindowStyle = ProcessWindowStyle.Hidden;
                Info.CreateNoWindow = true;
                Info.FileName = "cmd.exe";
                Process.Start(Info);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            Logger.FreeConsole();

            // the only way to shutdown normally
            Process.GetCurrentProcess().Kill();

            Shutdown(0);
        }

        /// <summary>
        /// Unlike the restart path, this handler does not dispose the mutex and ends the process
        /// through Shutdown(0) rather than Kill.
        /// </summary>
        private void GlobalEvent_OnFreeMutex(object sender, EventArgs e)
        {
            pipeServer?.Stop();
            mutex.ReleaseMutex();
            Logger.FreeConsole();
            Shutdown(0);
        }

        /// <summary>
        /// ExceptionObject is typed as object and may not be an Exception, hence the ToString
        /// fallback. The message box and the log run before ReleaseMutex.
        /// </summary>
        private void HandleOtherExceptions(object sender, UnhandledExceptionEventArgs e)
        {
            var errorMessage = (e.ExceptionObject as Exception)?.ToString()
                ?? e.ExceptionObject.ToString(); // workaround for fxcop..
            MessageBox.Show(errorMessage,
                MideRia.Properties.Resources.TitleMessage,
                MessageBoxButton.OK, MessageBoxImage.Warning);
            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SERIOUS_ERROR, "OtherExceptions: " + errorMessage);
            // This handler can run on a thread that does not own the mutex. ReleaseMutex then
            // throws inside the handler, so the error is logged first.
            mutex.ReleaseMutex();
        }
        /// <summary>
        /// Called after each successful connect. Removing every handler first leaves exactly one
        /// subscription per event, however many connects succeed, so each pen event is forwarded
        /// once.
        /// </summary>
        private void SubscribeWpsGoEvents()
        {
            UnsubscribeWpsGoEvents();
            WpsGoClient.PenScan += WpsGoClient_PenScan;
            WpsGoClient.Battery += WpsGoClient_Battery;
            WpsGoClient.PenDisconnected += WpsGoClient_PenDisconnected;
            WpsGoClient.ServerDisconnected += WpsGoClient_ServerDisconnected;
            WpsGoClient.Found += WpsGoClient_Found;
            WpsGoClient.DeviceInfo += WpsGoClient_DeviceInfo;
            WpsGoClient.LanguageSet += WpsGoClient_LanguageSet;
            WpsGoClient.ButtonPressed += WpsGoClient_ButtonPressed;
            WpsGoClient.PointerPressed += WpsGoClient_PointerPressed;
            WpsGoClient.Talking += WpsGoClient_Talking;
            WpsGoClient.Speak += WpsGoClient_Speak;
            WpsGoClient.HandDirectionSet += WpsGoClient_HandDirectionSet;
            WpsGoClient.ButtonsSet += WpsGoClient_ButtonsSet;
        }

        /// <summary>
        /// ClearSN also calls this so no pen events reach the pipe once the serial is cleared.
        /// Removing a handler that is not attached has no effect.
        /// </summary>
        private void UnsubscribeWpsGoEvents()
        {
            WpsGoClient.PenScan -= WpsGoClient_PenScan;
            WpsGoClient.Battery -= WpsGoClient_Battery;
            WpsGoClient.PenDisconnected -= WpsGoClient_PenDisconnected;
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.Found -= WpsGoClient_Found;
            WpsGoClient.DeviceInfo -= WpsGoClient_DeviceInfo;
            WpsGoClient.LanguageSet -= WpsGoClient_LanguageSet;
            WpsGoClient.ButtonPressed -= WpsGoClient_ButtonPressed;
            WpsGoClient.PointerPressed -= WpsGoClient_PointerPressed;
            WpsGoClient.Talking -= WpsGoClient_Talking;
            WpsGoClient.Speak -= WpsGoClient_Speak;
            WpsGoClient.HandDirectionSet -= WpsGoClient_HandDirectionSet;
            WpsGoClient.ButtonsSet -= WpsGoClient_ButtonsSet;
        }

        private void WpsGoClient_PenScan(object s, ScanEventArgs a)
        {
            // Scan text passes through SanitizeText, so CR LF pairs arrive as a single CR.
            pipeServer?.SendAsync(PipeMessage.CreateEvent("Scan", new { text = SanitizeText(a.Text) }));
        }

        private void WpsGoClient_Battery(object s, BatteryEventArgs a)
        {
            pipeServer?.SendAsync(PipeMessage.CreateEvent("Battery", new { percentage = a.Percentage }));
        }

        /// <summary>
        /// A Talking false event precedes Disconnected, so the client's talking state is cleared on
        /// every pen disconnect. The code is sent both as its enum name and as its numeric value.
        /// </summary>
        private void WpsGoClient_PenDisconnected(object s, DisconnectEventArgs a)
        {
            pipeServer?.SendAsync(PipeMessage.CreateEvent("Talking", new { value = false }));
            pipeServer?.SendAsync(PipeMessage.CreateEvent("Disconnected", new
            {
                error = "PenDisconnected",
                code = a.Code.ToString(),
                codeValue = (int)a.Code,
            }));
            // Any partial speech still in the subtitle window is discarded here, not sent as a
            // SpeechResult.
            CloseSubtitleWindow();
        }

        private void WpsGoClient_ServerDisconnected(object s, MessageArgs a)
        {
            pipeServer?.SendAsync(PipeMessage.CreateEvent("Disconnected", new
            {
                error = "ServerDisconnected",
            }));
            CloseSubtitleWindow();
        }

        private void WpsGoClient_Found(object s, FindResult a)
        {
            // Discarding the task lets the synchronous event handler return at once.
            // HandleWpsGoFoundAsync catches its own RequestDeviceInfo failures.
            _ = HandleWpsGoFoundAsync(a);
        }

        private void WpsGoClient_DeviceInfo(object s, WpsGoDeviceInfo a)
        {
            // OcrIdToLanguageCodeWpsGo maps the numeric scan language id, passed as a string, to a
            // language code and a variant. Both are saved so PipeServer_ClientConnected and
            // ApplyPendingLanguage can resend them later.
            var (lang, variant) = MideRia.Translate.Languages.OcrIdToLanguageCodeWpsGo(a.ScanLang.ToString());
            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_TRACE_LOG,
                string.Format("Got device info, setting language id={0} name={1} variant={2}.",
                    a.ScanLang, lang, variant));

            Settings.Default.LastScanLang = lang;
            Settings.Default.LastScanLangVariant = variant;
            // PipeServer_ClientConnected checks the LastPenId saved here to decide whether to
            // start an automatic connect.
            Settings.Default.LastPenId = WpsGoClient.PenId;
            Settings.Default.Save();
            pipeServer?.SendAsync(PipeMessage.CreateEvent("DeviceInfo", new
            {
                model = a.DeviceModel,
                firmware = a.FirmwareVer,
                app = a.AppVer,
                protocol = a.ProtocolVer,
            }));

            // Invoke runs the lookup on the UI thread, whose CurrentUICulture is the one set at
            // startup or by ApplyPendingLanguage. CurrentUICulture is per thread, and the thread
            // raising this event may differ. Example: display name X and variant v produce
            // languageName "X (v)".
            var langDisplay = Application.Current.Dispatcher.Invoke(() =>
                MideRia.Translate.Languages.LanguageCodeToString(lang, MideRia.Translate.Orientation.Default));

            pipeServer?.SendAsync(PipeMessage.CreateEvent("LanguageSet", new
            {
                languageId = a.ScanLang,
                languageName = langDisplay + " (" + variant + ")",
                variantSerial = variant,
            }));
        }

        /// <summary>
        /// Same mapping and persistence as WpsGoClient_DeviceInfo, except that LastPenId is left
        /// alone and the LanguageSet event carries no languageId.
        /// </summary>
        private void WpsGoClient_LanguageSet(object s, LanguageSetEventArgs a)
        {
            var (lang, variant) = MideRia.Translate.Languages.OcrIdToLanguageCodeWpsGo(a.LanguageId.ToString());
            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_TRACE_LOG,
                string.Format("LanguageSet event, setting language id={0} name={1} variant={2}.",
                    a.LanguageId, lang, variant));

            Settings.Default.LastScanLang = lang;
            Settings.Default.LastScanLangVariant = variant;
            Settings.Default.Save();

            var langDisplay = Application.Current.Dispatcher.Invoke(() =>
                MideRia.Translate.Languages.LanguageCodeToString(lang, MideRia.Translate.Orientation.Default));

            pipeServer?.SendAsync(PipeMessage.CreateEvent("LanguageSet", new
            {
                languageName = langDisplay + " (" + variant + ")",
                variantSerial = variant,
            }));
        }

        private void WpsGoClient_ButtonPressed(object s, ButtonEventArgs a)
        {
            pipeServer?.SendAsync(PipeMessage.CreateEvent("ButtonPressed", new { buttonId = a.ButtonId }));
        }

        private void WpsGoClient_PointerPressed(object s, BoolEventArgs a)
        {
            pipeServer?.SendAsync(PipeMessage.CreateEvent("PointerPressed", new { value = a.Value }));
        }

        private void WpsGoClient_Talking(object s, BoolEventArgs a)
        {
            pipeServer?.SendAsync(PipeMessage.CreateEvent("Talking", new { value = a.Value }));
        }

        /// <summary>
        /// A null result is a flush signal: TriggerSendText sends whatever the subtitle window
        /// currently shows. Otherwise the window work is queued with BeginInvoke, because windows
        /// must be touched on the UI thread.
        /// </summary>
        private void WpsGoClient_Speak(object s, SpeechResult a)
        {
            if (a == null)
            {
                TriggerSendText();
                return;
            }
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // Mode 0 is a partial result; every other mode is handled as the final one.
                if (a.mode == 0)
                {
                    // partial result, show it in the subtitle window
                    if (subtitleWindow == null)
                        subtitleWindow = new SubtitleWindow(IntPtr.Zero);
                    subtitleWindow.Show();
                    subtitleWindow.SetText(a.text);
                }
                else
                {
                    // speech finished, hide subtitle window and send speech result to pipe client
                    subtitleWindow?.HideWithAnimation();
                    pipeServer?.SendAsync(PipeMessage.CreateEvent("SpeechResult", new
                    {
                        text = SanitizeText(a.text),
                    }));
                }
            }));
        }

        /// <summary>
        /// When called off the UI thread, it re-invokes itself synchronously there, so the subtitle
        /// window is read only on that thread. Nothing is sent when no subtitle window exists.
        /// Dropping the reference afterwards makes the next partial result create a new window.
        /// </summary>
        private void TriggerSendText()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(TriggerSendText);
                return;
            }
            if (subtitleWindow != null)
            {
                subtitleWindow.HideWithAnimation();
                pipeServer?.SendAsync(PipeMessage.CreateEvent("SpeechResult", new
                {
                    text = SanitizeText(subtitleWindow.GetText()),
                }));
                subtitleWindow = null;
            }
        }

        /// <summary>
        /// Uses the same UI-thread marshalling as TriggerSendText. It runs on disconnects, where
        /// the shown text is dropped rather than sent.
        /// </summary>
        private void CloseSubtitleWindow()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(CloseSubtitleWindow);
                return;
            }
            subtitleWindow?.HideWithAnimation();
            subtitleWindow = null;
        }

        private void WpsGoClient_HandDirectionSet(object s, BoolEventArgs a)
        {
            pipeServer?.SendAsync(PipeMessage.CreateEvent("HandDirectionSet", new { value = a.Value }));
        }

        private void WpsGoClient_ButtonsSet(object s, EventArgs a)
        {
            pipeServer?.SendAsync(PipeMessage.CreateEvent("ButtonsSet", null));
        }

        /// <summary>
        /// Reports the find result first, then asks the pen for its device info; the reply arrives
        /// through WpsGoClient_DeviceInfo. A failed request is only logged, and the Found event has
        /// already gone out.
        /// </summary>
        private async Task HandleWpsGoFoundAsync(FindResult result)
        {
            if (result == null) return;

            pipeServer?.SendAsync(PipeMessage.CreateEvent("Found", new
            {
                code = result.Code.ToString(),
                codeValue = (int)result.Code,
            }));

            try
            {
                await WpsGoClient.RequestDeviceInfo();
            }
            catch (Exception ex)
            {
                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                    "HandleWpsGoFoundAsync() RequestDeviceInfo failed: " + ex.Message);
            }
        }

        /// <summary>
        /// async void because it is an event handler; the catch keeps a failing action from
        /// escaping. Actions are matched exactly and case-sensitively, and unknown ones fall
        /// through the switch with nothing done.
        /// </summary>
        private async void OnPipeMessage(object sender, PipeMessage msg)
        {
            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                "OnPipeMessage received: " + (msg?.Action ?? "null"));

            // Any non-blank command first dismisses an open cleared-SN dialog. ClearSN's follow-up
            // connect is then skipped and the new command takes over.
            if (msg != null && !string.IsNullOrWhiteSpace(msg.Action))
            {
                _dismissableMessageWindow?.DismissExternal();
            }

            try
            {
                switch (msg.Action)
                {
                    case "ShowConnect":
                        await HandleShowConnectAsync();
                        break;

                    case "Disconnect":
                        WpsGoClient.Close();
                        break;

                    case "GetDeviceInfo":
                        await WpsGoClient.RequestDeviceInfo();
                        break;

                    case "ClearSN":
                        // Order matters here. A running connect flow is closed and awaited, pen
                        // events are detached, and only then is the client closed. After that
                        // point no pen events are forwarded while the saved pen data is being
                        // reset.
                        await CloseExistingConnectDialogsAsync();
                        UnsubscribeWpsGoEvents();
                        WpsGoClient.Close(true);
                        // Clearing the saved pen identity stops PipeServer_ClientConnected from
                        // auto-connecting. LastProtocalVer goes back to 1 and HideAppInstallHint
                        // is cleared.
                        Settings.Default.LastPenId = null;
                        Settings.Default.LastConnectType = (int)ConnectType.None;
                        Settings.Default.LastFwVersion = null;
                        Settings.Default.LastModel = null;
                        Settings.Default.LastProtocalVer = 1;
                        Settings.Default.HideAppInstallHint = false;
                        Settings.Default.Save();
                        GlobalEvent.PreferredConnectType = ConnectType.None;
                        Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_NORMAL_LOG,
                            "Cleared connected device SN via pipe.");
                        // Unlike most sends in this class, this one is awaited, so SNCleared is
                        // handed to the pipe before the dialog appears.
                        await pipeServer.SendAsync(PipeMessage.CreateEvent("SNCleared", null));
                        // The dialog runs on the UI thread through InvokeAsync.
                        // _dismissableMessageWindow is set only while ShowDialog blocks, so a
                        // later pipe message can dismiss it. If the user closed the dialog, the
                        // connect flow reopens; if a new pipe command closed it, that command
                        // takes over instead.
                        var dismissedExternally = await Dispatcher.InvokeAsync(() =>
                        {
                            var msgWindow = new DismissableMessageWindow(
                                MideRia.Properties.Resources.MsgClearedSN,
                                MessageBoxImage.Information);
                            _dismissableMessageWindow = msgWindow;
                            msgWindow.ShowDialog();
                            _dismissableMessageWindow = null;
                            return msgWindow.DismissedExternally;
                        });
                        if (!dismissedExternally)
                        {
                            await HandleShowConnectAsync();
                        }
                        break;

                    case "SetLanguage":
                        // The code is only stored here. ApplyPendingLanguage changes the culture,
                        // either from an ApplicationIdle callback queued now or, if a connect flow
                        // is running, from that flow's finally block.
                        var lang = GetDataString(msg, "Language");
                        if (!string.IsNullOrEmpty(lang))
                        {
                            _pendingLanguage = lang;
                            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                                string.Format("SetLanguage queued: {0}, isHandlingShowConnect={1}",
                                    lang, isHandlingShowConnect));
                            // If the flag changes just after this read, the finally block of
                            // HandleShowConnectAsync still sees _pendingLanguage and schedules
                            // ApplyPendingLanguage. ApplyPendingLanguage also re-checks the flag
                            // itself.
                            if (isHandlingShowConnect == 0)
                                Dispatcher.BeginInvoke(
                                    System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                    new Action(ApplyPendingLanguage));
                        }
                        break;

                    case "Shutdown":
                        // Closes the pen client and the pipe before exiting with code 0, the same
                        // steps as the parent-monitor shutdown.
                        WpsGoClient.Close(true);
                        pipeServer?.Stop();
                        Shutdown(0);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SERIOUS_ERROR,
                    "OnPipeMessage() error: " + ex?.ToString());
            }
        }

        /// <summary>
        /// Runs for each new pipe client. It resends the saved language, clears IsFirstTimeUse, and
        /// starts the connect flow when the app is registered and a pen was connected before.
        /// Registration means UsbSerial is set and either it is a test VWID or Reg.CheckActived
        /// passes; a test VWID skips that call.
        /// </summary>
        private async void PipeServer_ClientConnected(object sender, EventArgs e)
        {
            // Resend last known language to the newly connected client
            var lastLang = Settings.Default.LastScanLang;
            var lastVariant = Settings.Default.LastScanLangVariant;
            if (!string.IsNullOrEmpty(lastLang))
            {
                var langDisplay = Translate.Languages.LanguageCodeToString(
                        lastLang, Translate.Orientation.Default);
                await pipeServer.SendAsync(PipeMessage.CreateEvent("LanguageSet", new
                {
                    languageName = langDisplay + " (" + lastVariant + ")",
                    variantSerial = lastVariant,
                }));
            }

            // Reset first-time-use flag once a client has connected.
            if (Settings.Default.IsFirstTimeUse)
            {
                Settings.Default.IsFirstTimeUse = false;
                Settings.Default.Save();
            }

            // Auto-connect if registered and SN found
            var lastPenId = Settings.Default.LastPenId;
            bool isRegistered = !string.IsNullOrEmpty(GlobalEvent.UsbSerial)
                && (GlobalEvent.IsTestVwid || PPAIJRReg.Reg.CheckActived());
            if (isRegistered && !string.IsNullOrEmpty(lastPenId))
            {
                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_NORMAL_LOG,
                    "Found LastPenId=" + lastPenId + ", auto-triggering connect flow.");
                // The re-entry guard in HandleShowConnectAsync keeps this from overlapping a
                // ShowConnect request.
                await HandleShowConnectAsync();
            }
        }

        /// <summary>
        /// Collapse paired CR LF into a single CR.
        /// </summary>
        private static string SanitizeText(string text)
        {
            // Example: "a\r\nb\nc" becomes "a\rb\nc"; a lone LF is left as it is, and null passes
            // through as null.
            if (text == null) return null;
            return text
                // collapse paired CR LF into single CR
                .Replace("\r\n", "\r");
        }

        private static string GetDataString(PipeMessage msg, string key)
        {
            // The null-conditional chain returns null when the message, its Data or the entry is
            // null; otherwise it returns the entry's ToString text.
            return msg?.Data?[key]?.ToString();
        }

        private static bool GetDataBool(PipeMessage msg, string key, bool defaultValue = false)
        {
            // A missing entry gives defaultValue. A present entry that cannot convert throws from
            // ToObject instead of returning the default.
            var token = msg?.Data?[key];
            return token?.ToObject<bool>() ?? defaultValue;
        }

        private static int GetDataInt(PipeMessage msg, string key, int defaultValue = 0)
        {
            // Same rule as GetDataBool for integers: a missing entry gives defaultValue, which is
            // 0 unless given.
            var token = msg?.Data?[key];
            return token?.ToObject<int>() ?? defaultValue;
        }

        /// <summary>
        /// Apply a language selection that was queued while HandleShowConnectAsync was in progress.
        /// Called on the UI thread.
        /// </summary>
        private void ApplyPendingLanguage()
        {
            // Checked again because a callback queued before a connect flow started may run while
            // that flow is in progress. The value then stays queued for the flow's finally block.
            if (isHandlingShowConnect != 0) return;
            var lang = _pendingLanguage;
            if (lang == null) return;
            // Cleared before applying so the same code is not applied twice by both the idle
            // callback and the finally block.
            _pendingLanguage = null;

            try
            {
                // Set culture directly
                System.Globalization.CultureInfo culture;
                // Example: "cn" gives zh-CN and "en" gives en-US; anything else, such as "tw" or
                // "CN", falls through to zh-TW.
                switch (lang)
                {
                    case "en":
                        culture = new System.Globalization.CultureInfo("en-US");
                        break;
                    case "cn":
                        culture = new System.Globalization.CultureInfo("zh-CN");
                        break;
                    default:
                        culture = new System.Globalization.CultureInfo("zh-TW");
                        break;
                }
                System.Globalization.CultureInfo.CurrentUICulture = culture;
                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                    "Applied pending language: " + lang + ", culture set to " + System.Globalization.CultureInfo.CurrentUICulture.Name);

                // Send updated LanguageSet event to bridge
                var lastLang = Settings.Default.LastScanLang;
                var lastVariant = Settings.Default.LastScanLangVariant;
                if (!string.IsNullOrEmpty(lastLang))
                {
                    var langDisplay = MideRia.Translate.Languages.LanguageCodeToString(
                        lastLang, MideRia.Translate.Orientation.Default);
                    pipeServer?.SendAsync(PipeMessage.CreateEvent("LanguageSet", new
                    {
                        languageName = langDisplay + " (" + lastVariant + ")",
                        variantSerial = lastVariant,
                    }));
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                    string.Format("Failed to apply pending language: {0}, error: {1}", lang, ex));
            }
        }

        /// <summary>
        /// Returns at once when no connect flow is running. Otherwise it closes any
        /// QrCodeConnectWindow or AiRegistrationWindow, which ends the blocking ShowDialog calls
        /// inside HandleShowConnectAsync. It then polls the flag until that flow's finally block
        /// clears it. On timeout it only logs, and the caller carries on.
        /// </summary>
        private async Task CloseExistingConnectDialogsAsync()
        {
            if (isHandlingShowConnect == 0) return;

            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                "Closing existing connect dialogs before proceeding.");

            // Close any open connect windows on the UI thread
            await Dispatcher.InvokeAsync(() =>
            {
                // The window collection is walked inside the dispatcher call because both it and
                // Close belong to the UI thread.
                foreach (Window win in Application.Current.Windows)
                {
                    if (win is QrCodeConnectWindow || win is AiRegistrationWindow)
                    {
                        Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                            "Closing existing " + win.GetType().Name);
                        win.Close();
                    }
                }
            });

            // Wait for the existing HandleShowConnectAsync to finish (flag will be reset
            // when its finally block runs). Give it up to 5 seconds.
            for (int i = 0; i < 50 && isHandlingShowConnect != 0; i++)
            {
                await Task.Delay(100);
            }

            if (isHandlingShowConnect != 0)
                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                    "Timed out waiting for HandleShowConnectAsync to finish.");
        }

        /// <summary>
        /// Only one caller can move the flag from 0 to 1; others log and return. A pen that is
        /// already connected only reports Connected. Otherwise registration is checked,
        /// re-registration offered and the QR window shown, all inside one UI-thread lambda. Any
        /// early return there leaves connectSuccess false, which sends ConnectFailed.
        /// </summary>
        private async Task HandleShowConnectAsync()
        {
            if (Interlocked.CompareExchange(ref isHandlingShowConnect, 1, 0) != 0)
            {
                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                    "HandleShowConnectAsync() skipped due to re-entry.");
                return;
            }

            try
            {
                // If pen is already connected, just report SN
                if (WpsGoClient.IsPenConnected)
                {
                    await pipeServer.SendAsync(PipeMessage.CreateEvent("Connected", new
                    {
                        penId = WpsGoClient.PenId,
                    }));
                    return;
                }

                bool connectSuccess = false;
                // Must be awaited inside an async UI thread context
                await await Dispatcher.InvokeAsync(async () =>
                {
                    // Check registration before connect
                    if (string.IsNullOrEmpty(GlobalEvent.UsbSerial))
                    {
                        var registerWin = new AiRegistrationWindow();
                        // Topmost, Activate and ForceWindowToFront run on Loaded, when the window
                        // already has a handle; before that, WindowInteropHelper.Handle is zero.
                        registerWin.Loaded += (s, e) =>
                        {
                            registerWin.Topmost = true;
                            registerWin.Activate();
                            var hwnd = new WindowInteropHelper(registerWin).Handle;
                            if (hwnd != IntPtr.Zero)
                                MideRia.Tools.Win32.ForceWindowToFront(hwnd);
                        };
                        registerWin.ShowDialog();
                        // ShowDialog blocks until the window closes. The flow continues to the QR
                        // window only if GlobalEvent.UsbSerial is non-empty afterwards.
                        if (string.IsNullOrEmpty(GlobalEvent.UsbSerial))
                        {
                            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                                "Registration canceled or failed, not continuing connection.");
                            return;
                        }
                    }
                    else
                    {
                        // SN exists, check whether the activation is still valid
                        bool needsReregister = !GlobalEvent.IsTestVwid;
                        if (needsReregister)
                            needsReregister = await ActivationChecker.CheckActivation() == ActivationCheckResult.NeedsReregister;
                        if (needsReregister)
                        {
                            Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SERIOUS_ERROR,
                                "USB serial found but registration check failed, prompting user to re-register.");
                            // The stored serial is dropped from memory and the registry before the
                            // user is asked, so declining leaves the app unregistered until a
                            // later registration.
                            GlobalEvent.UsbSerial = null;
                            Utility.ClearSerialFromRegistry();
                            var result = MessageBox.Show(
                                MideRia.Properties.Resources.AiRegMsgReRegisterPrompt,
                                MideRia.Properties.Resources.TitleMessage,
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question);

                            if (result == MessageBoxResult.Yes)
                            {
                                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                                    "User chose to re-register, showing registration window.");

                                var registerWin = new AiRegistrationWindow();
                                registerWin.Loaded += (s, e) =>
                                {
                                    registerWin.Topmost = true;
                                    registerWin.Activate();
                                    var hwnd = new WindowInteropHelper(registerWin).Handle;
                                    if (hwnd != IntPtr.Zero)
                                        MideRia.Tools.Win32.ForceWindowToFront(hwnd);
                                };
                                registerWin.ShowDialog();

                                if (string.IsNullOrEmpty(GlobalEvent.UsbSerial))
                                {
                                    Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                                        "Registration canceled or failed, not continuing connection.");
                                    return;
                                }
                            }
                            else
                            {
                                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                                    "User chose not to re-register, returning.");
                                return;
                            }
                        }
                    }
                    // win.Success, read after ShowDialog returns, is the only thing that sets
                    // connectSuccess.
                    var win = new QrCodeConnectWindow();
                    win.Loaded += (s, e) =>
                    {
                        win.Topmost = true;
                        win.Activate();
                        var hwnd = new WindowInteropHelper(win).Handle;
                        if (hwnd != IntPtr.Zero)
                            MideRia.Tools.Win32.ForceWindowToFront(hwnd);
                    };
                    win.ShowDialog();
                    connectSuccess = win.Success;
                });

                if (connectSuccess)
                {
                    // Order on success: events are attached, protocol versions are compared, then
                    // Connected is sent with the pen id.
                    SubscribeWpsGoEvents();
                    CheckProtocolVersion();
                    await pipeServer.SendAsync(PipeMessage.CreateEvent("Connected", new
                    {
                        penId = WpsGoClient.PenId,
                    }));
                }
                else
                {
                    await pipeServer.SendAsync(PipeMessage.CreateEvent("ConnectFailed", null));
                }
            }
            finally
            {
                // Runs in every outcome, including early returns and exceptions, so later
                // ShowConnect requests are accepted. A language queued during the flow is then
                // applied at Normal priority.
                Interlocked.Exchange(ref isHandlingShowConnect, 0);
                if (_pendingLanguage != null)
                    Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(ApplyPendingLanguage));
            }
        }

        /// <summary>
        /// A thread-pool task blocks in WaitForExit until the parent ends, and a failed lookup
        /// counts as an exit. The shutdown steps go through Dispatcher.Invoke because
        /// Application.Shutdown must run on the UI thread.
        /// </summary>
        private void StartParentProcessMonitor(int parentPid)
        {
            Task.Run(() =>
            {
                try
                {
                    var parent = Process.GetProcessById(parentPid);
                    parent.WaitForExit();
                }
                catch
                {
                    // parent already gone or access denied - treat as orphaned
                }

                Dispatcher.Invoke(() =>
                {
                    WpsGoClient.Close(true);
                    pipeServer?.Stop();
                    Shutdown(0);
                });
            });
        }
        /// <summary>
        /// Compares the pen's last reported protocol version with
        /// Utility.VIATALK2_PROTOCOL_VERSION, which protocal.txt can override. Example with local
        /// version 2: pen 3 shows MsgPcNeedUpdate and opens SystemInfo.DownloadURL on OK. Pen 1
        /// shows MsgMobileNeedUpdate. Pen 2, no pen or no version shows nothing. BeginInvoke keeps
        /// the message box from blocking the connect flow that calls this.
        /// </summary>
        private void CheckProtocolVersion()
        {
            if (!WpsGoClient.IsPenConnected)
                return;

            if (!WpsGoClient.LastProtocalVersion.HasValue)
                return;

            if (WpsGoClient.LastProtocalVersion.Value > Utility.VIATALK2_PROTOCOL_VERSION)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    var result = MessageBox.Show(MideRia.Properties.Resources.MsgPcNeedUpdate,
                        MideRia.Properties.Resources.TitleMessage,
                        MessageBoxButton.OKCancel, MessageBoxImage.Information);
                    if (result == MessageBoxResult.OK)
                    {
                        Utility.GoURL(SystemInfo.DownloadURL);
                    }
                }));
            }
            else if (WpsGoClient.LastProtocalVersion.Value < Utility.VIATALK2_PROTOCOL_VERSION)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    MessageBox.Show(MideRia.Properties.Resources.MsgMobileNeedUpdate,
                        MideRia.Properties.Resources.TitleMessage,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }));
            }
        }

        /// <summary>
        /// Only the first argument with the -testvwid_ prefix, in any case, is considered. A value
        /// 18 characters long that starts with "JR" is returned. Anything else is logged and gives
        /// null, without looking at later arguments.
        /// </summary>
        private static string TryGetTestVwidFromArgs(string[] args)
        {
            // Expected: -testvwid_ followed by an 18-character VWID starting with "JR"
            if (args == null) return null;

            foreach (var a in args)
            {
                if (string.IsNullOrEmpty(a)) continue;
                if (!a.StartsWith("-testvwid_", StringComparison.OrdinalIgnoreCase)) continue;

                var vwid = a.Substring("-testvwid_".Length);
                // VWID is 18 chars and starts with "JR"
                if (vwid.Length == 18 && vwid.StartsWith("JR", StringComparison.Ordinal))
                    return vwid;

                Logger.WriteLog(nameof(Startup), LOG_LEVEL.LL_SUB_FUNC,
                    "Invalid -testvwid_ value, ignored: " + vwid);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Paths resolve against the application base directory, not the working directory. Any
        /// exception from building the path or checking it counts as the file being absent.
        /// </summary>
        private static bool CheckFileExist(string fileName)
        {
            try
            {
                var startPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                if (File.Exists(startPath))
                    return true;
            }
            catch
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Same dialog logic as the inline block in the ClearSN case, but it runs synchronously on
        /// the calling thread. Because it creates a window, that must be the UI thread.
        /// </summary>
        private bool ShowClearedSNDismissDialog()
        {
            var msgWindow = new DismissableMessageWindow(
                MideRia.Properties.Resources.MsgClearedSN,
                MessageBoxImage.Information);
            _dismissableMessageWindow = msgWindow;
            msgWindow.ShowDialog();
            _dismissableMessageWindow = null;

            // DismissedExternally is true if the window was dismissed because of
            // a new incoming command (e.g. language switch) rather than user action
            return msgWindow.DismissedExternally;
        }
    }
}
