/*
 * Runs the window that links the USB device's serial to a session on the static WpsGoClient. It
 * steps through connect, register, pair, find and device-info requests, with each success event
 * firing the next request. ConnectTask resumes from the furthest stage recorded in isRegistered
 * and isPaired, so a retry does not repeat a finished step. A five-minute DispatcherTimer bounds
 * each attempt, and EnableConnectOnUi stops it and puts the UI back into a retry state. Device
 * info saves the language and pen id and closes the window with Success set. Closing unhooks the
 * client events and decides whether the socket is kept alive.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using MideRia.Properties;
using MideRia.Tools;
using MideRia.Translate;

namespace MideRia.Connect
{
    /// <summary>
    /// QrCodeConnectWindow.xaml 的互動邏輯
    /// </summary>
    public partial class QrCodeConnectWindow
    {
        /// <summary>
        /// Interval of timeoutTimer; when it ticks, the current attempt is abandoned and the user
        /// is sent back to the first page.
        /// </summary>
        private const int STOP_TIMEOUT_MINUTES = 5;
        /// <summary>
        /// Passed to WpsGoClient.Connect, which ConnectTask calls only when no socket is open.
        /// </summary>
        private const int CONNECT_TIMEOUT_SECONDS = 3;
        /// <summary>
        /// Wait before the single retry made from the Found and PenDisconnected handlers.
        /// </summary>
        private const int CONNECT_DELAY_MS = 3000;
        /// <summary>
        /// Id returned by Win32.RegisterCloseMessage; WndProc compares each incoming message
        /// against it.
        /// </summary>
        private uint closeMsg;
        private HwndSource hSource;
        /// <summary>
        /// Set at the end of Closing; the retry path in Found and UiAction check it so that late
        /// async callbacks leave a closed window alone.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// Stage flags read by ConnectTask to pick the next request; every teardown path resets
        /// both to false.
        /// </summary>
        private bool isRegistered;
        private bool isPaired;
        /// <summary>
        /// Set by the timer tick and cleared at the start of WaitConnect; ConnectTask refuses to
        /// run while it is true.
        /// </summary>
        private bool isTimeout;

        private readonly DispatcherTimer timeoutTimer;

        /// <summary>
        /// With no USB serial the window closes at once and timeoutTimer stays null, which the
        /// Closing handler allows for. The Loaded handler repeats the check and returns before
        /// anything touches the timer.
        /// </summary>
        public QrCodeConnectWindow()
        {
            InitializeComponent();
            if (string.IsNullOrEmpty(GlobalEvent.UsbSerial))
            {
                Close();
                return;
            }

            timeoutTimer = new DispatcherTimer();
            timeoutTimer.Interval = TimeSpan.FromMinutes(STOP_TIMEOUT_MINUTES);
            timeoutTimer.Tick += TimeoutTimer_Tick;

            // Both test flags are checked first so the combined label wins over either single one.
            if (GlobalEvent.IsTestWebSocket && GlobalEvent.IsTestAPI)
            {
                lbDebug.Visibility = Visibility.Visible;
                lbDebug.Content = @"Test WebSocket + API";
            }
            else if (GlobalEvent.IsTestWebSocket)
            {
                lbDebug.Visibility = Visibility.Visible;
                lbDebug.Content = @"Test WebSocket";
            }
            else if (GlobalEvent.IsTestAPI)
            {
                lbDebug.Visibility = Visibility.Visible;
                lbDebug.Content = @"Test API";
            }

            labelVersion.Content = SystemInfo.GetVersionInfo();
        }

        private async void QrCodeConnectWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            Activate();
            var hwnd = new WindowInteropHelper(this).Handle;
            if (hwnd != IntPtr.Zero) Win32.ForceWindowToFront(hwnd);

            // The message id is registered and the hook is added before the serial check, so the
            // close message works even while the error box is up.
            closeMsg = Win32.RegisterCloseMessage();
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);

            if (string.IsNullOrEmpty(GlobalEvent.UsbSerial))
            {
                MessageBox.Show(this, Properties.Resources.MsgSerialNotFound, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                Success = false;
                Close();
                return;
            }

            if (!Win32.IsConnectedToInternet())
            {
                MessageBox.Show(this, Properties.Resources.MsgCheckInternetOnConnect, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
                return;
            } 

            lableSerial.Content = Properties.Resources.ConnectVoiceId + GlobalEvent.UsbSerial;

            // Handlers are attached only after the serial and internet checks pass; Closing
            // detaches all of them.
            WpsGoClient.ServerConnected += WpsGoClient_ServerConnected;
            WpsGoClient.Paired += WpsGoClient_Paired;
            WpsGoClient.Found += WpsGoClient_Found;
            WpsGoClient.DeviceInfo += WpsGoClient_DeviceInfo;
            WpsGoClient.PenDisconnected += WpsGoClient_PenDisconnected;

            // An existing Uid is kept here, but ConnectTask replaces it on every fresh socket
            // connect.
            if (string.IsNullOrEmpty(WpsGoClient.Uid)) WpsGoClient.Uid = Tools.Uid.GenerateUid();
            WpsGoClient.PenId = GlobalEvent.UsbSerial;

            // The QR image is set, whether built now or taken from the cache, and then the client
            // connection is closed before any attempt begins.
            qrControl.GenerateQrCode();
            WpsGoClient.Close(true);

            // With no saved pen id, connecting waits for the tutorial's Next event; a saved id
            // from an earlier DeviceInfo means connecting starts at once.
            if (string.IsNullOrEmpty(Settings.Default.LastPenId)) // first time show tutorial
            {
                appConnectTutorial.Visibility = Visibility.Visible;
            }
            else // auto connect next time
            {
                // The short delay yields to the dispatcher so the visibility changes are rendered
                // before connecting.
                await Task.Delay(100);
                await WaitConnect();
            }
        }

        private async void AppConnectTutorial_OnNext(object? sender, EventArgs e)
        {
            appConnectTutorial.Visibility = Visibility.Collapsed;
            qrControl.Visibility = Visibility.Visible;

            await Task.Delay(100);

            await WaitConnect();
        }

        /// <summary>
        /// Sets the UI to its connecting state, starts the timeout and runs one ConnectTask; later
        /// stages continue through the event handlers, so success here only means the current
        /// request went through.
        /// </summary>
        private async Task WaitConnect()
        {
            if (!Win32.IsConnectedToInternet())
            {
                EnableConnectOnUi(Properties.Resources.MsgCheckInternetOnConnect);
                return;
            }

            if (qrControl.Visibility == Visibility.Visible)
            {
                imageConnecting.Visibility = imageConnectFail.Visibility = Visibility.Collapsed;
            }
            else
            {
                imageConnecting.Visibility = Visibility.Visible;
                imageConnectFail.Visibility = Visibility.Collapsed;
            }

            timeoutText.Visibility = Visibility.Collapsed;
            connectTextPanel.Visibility = Visibility.Visible;
            btnRetry.IsEnabled = false;

            // The timer starts and isTimeout is cleared before ConnectTask, whose guard tests
            // both.
            timeoutTimer.Start();
            isTimeout = false;
            // Removing before adding keeps exactly one subscription across repeated retries.
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.ServerDisconnected += WpsGoClient_ServerDisconnected;

            var serverConnected = await ConnectTask();
            if (serverConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WaitConnect()... leave on success.");
                return;
            }

            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WaitConnect()... failed.");
            // A null message re-enables Retry without showing a box.
            EnableConnectOnUi(null);
            GlobalEvent.CurrentConnectType = ConnectType.None;
        }

        /// <summary>
        /// Checks stages from furthest to nearest: paired leads to find, registered to pair, an
        /// open socket to register, and otherwise a new connect followed by register. For example,
        /// isRegistered true with isPaired false sends RequestPair. Any failed request falls
        /// through to false.
        /// </summary>
        private async Task<bool> ConnectTask()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask()...");
            // After a timeout, the timer is stopped and isTimeout is set, so either test ends the
            // attempt.
            if (!timeoutTimer.IsEnabled || isTimeout)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask() exit because timeout is reached.");
                return false;
            }

            if (isPaired)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask() already paired, requesting find...");
                var findSuccess = await WpsGoClient.RequestFind();
                if (findSuccess)
                {
                    return true;
                }
            }
            else if (isRegistered)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask() server already registered, requesting pair...");
                var pairSuccess = await WpsGoClient.RequestPair();
                if (pairSuccess)
                {
                    return true;
                }
            }
            else if (WpsGoClient.IsConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask() websocket already connected, requesting register...");
                var registerSuccess = await WpsGoClient.RequestConnect();
                if (registerSuccess)
                {
                    return true;
                }
            }
            else if (WpsGoClient.Connect(CONNECT_TIMEOUT_SECONDS))
            {
                WpsGoClient.Uid = Tools.Uid.GenerateUid();
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectTask() connect success, requesting register with uid: " + WpsGoClient.Uid);
                GlobalEvent.CurrentConnectType = ConnectType.WpsGO;
                var registerSuccess = await WpsGoClient.RequestConnect();
                if (registerSuccess)
                {
                    return true;
                }
            }

            return false;
        }

        private async void WpsGoClient_ServerConnected(object? sender, EventArgs e)
        {
            // WpsGo App 版本不符合
            if (!string.IsNullOrEmpty(WpsGoClient.ServerVersion))
            {
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Server connected, version=" + WpsGoClient.ServerVersion);
                // An unparsable version goes on to pairing like a valid one; only a parsed major
                // other than 1 stops here.
                if (Version.TryParse(WpsGoClient.ServerVersion, out var serverVersion))
                {
                    if (serverVersion.Major != 1)
                    {
                        WpsGoClient.Close(true);
                        ShowUpgradeRequiredMessage();

                        return;
                    }
                }
            }
            else
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Server connected, but version is null!");
            }

            // Set before the request so that a retry through ConnectTask goes to the pair step.
            isRegistered = true;
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Server connected, requesting pair.");
            var pairSuccess = await WpsGoClient.RequestPair();
            if (!pairSuccess)
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        private async void WpsGoClient_Paired(object? sender, EventArgs e)
        {
            // Set before the request so that a retry goes to the find step.
            isPaired = true;
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Paired, requesting find.");
            var findSuccess = await WpsGoClient.RequestFind();
            if (!findSuccess)
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        /// <summary>
        /// On success, device info is requested. On failure with no saved pen id, one retry follows
        /// after CONNECT_DELAY_MS. With a saved id, the result code decides between closing and
        /// showing an error.
        /// </summary>
        private async void WpsGoClient_Found(object? sender, FindResult e)
        {
            if (e.Code == DeviceReturnCode.SUCCESS)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found success, requesting device info.");
                await WpsGoClient.RequestDeviceInfo();
            }
            else
            {
                // No 錄音筆 id found. Try again.
                if (string.IsNullOrEmpty(Settings.Default.LastPenId))
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found fail and no LastPenId, try again.");

                    Console.WriteLine("WpsGoClient_Found calling ConnectTask()");
                    await Task.Delay(CONNECT_DELAY_MS);
                    // Checked after the delay, since the timeout, the window closing or the retry
                    // button may have intervened.
                    if (!timeoutTimer.IsEnabled || isClosed || isTimeout)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WpsGoClient_Found()... leave on timeout.");
                        return;
                    }

                    var serverConnected = await ConnectTask();
                    if (serverConnected)
                    {
                        WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WpsGoClient_Found()... leave on success retry.");
                        return;
                    }

                    // Passing EventArgs.Empty makes PenDisconnected skip its MsgDisconnected box.
                    WpsGoClient_PenDisconnected(null, EventArgs.Empty);
                }
                else
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found fail and has LastPenId, code=" + e.Code);
                    if (e.Code == DeviceReturnCode.DEVICE_NOT_CONNECTED)
                    {
                        // Goes through CloseAction, the same path as success, so Success becomes
                        // true.
                        Dispatcher.Invoke(CloseAction);
                    }
                    else
                    {
                        EnableConnectOnUi(Properties.Resources.MsgDisconnected);
                    }
                }
            }
        }

        /// <summary>
        /// Last stage: the timer is stopped first so a tick cannot fire while settings are saved
        /// and the window closes.
        /// </summary>
        private void WpsGoClient_DeviceInfo(object? sender, WpsGoDeviceInfo e)
        {
            timeoutTimer.Stop();
            // The device's scan language id is mapped to a language name and variant, which are
            // stored for later use.
            var (langName, langVariant) = Languages.OcrIdToLanguageCodeWpsGo(e.ScanLang.ToString(), false);
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, $"Got device info, setting language id={e.ScanLang} name={langName} varian={langVariant}.");

            Settings.Default.LastScanLang = langName;
            Settings.Default.LastScanLangVariant = langVariant;
            // A saved LastPenId makes the next Loaded skip the tutorial and connect at once.
            Settings.Default.LastPenId = WpsGoClient.PenId;
            Settings.Default.Save();

            WpsGoClient.StartHeartbeat();
            // Dispatcher.Invoke lets this run from whichever thread raised the event.
            Dispatcher.Invoke(CloseAction);
        }

        private void CloseAction()
        {
            Success = true;
            Close();
        }

        /// <summary>
        /// While the timer runs, one retry is made after CONNECT_DELAY_MS. Otherwise, or when that
        /// retry fails, the client is closed, the stage flags are reset, and the UI shows the
        /// timeout state.
        /// </summary>
        private async void WpsGoClient_PenDisconnected(object? sender, EventArgs e)
        {
            if (timeoutTimer.IsEnabled)
            {
                Console.WriteLine("WpsGoClient_PenDisconnected calling ConnectTask()");
                await Task.Delay(CONNECT_DELAY_MS);
                var serverConnected = await ConnectTask();
                if (serverConnected)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "WpsGoClient_PenDisconnected()... leave on success retry.");
                    return;
                }
            }

            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "WpsGoClient_PenDisconnected()");
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.Close(false);
            isRegistered = false;
            isPaired = false;
            timeoutTimer.Stop();

            // The MsgDisconnected box is skipped when this is called from Found with
            // EventArgs.Empty.
            if (e != EventArgs.Empty) EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            GlobalEvent.CurrentConnectType = ConnectType.None;

            Dispatcher.Invoke(() =>
            {
                timeoutText.Visibility = Visibility.Visible;
                imageConnecting.Visibility = Visibility.Collapsed;

                // The fail image is shown only when the QR is hidden, so the two never overlap.
                if (qrControl.Visibility == Visibility.Visible)
                    imageConnectFail.Visibility = Visibility.Collapsed;
                else
                    imageConnectFail.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Resetting both flags sends the next ConnectTask to the register or connect branches.
        /// </summary>
        private void WpsGoClient_ServerDisconnected(object? sender, MessageArgs e)
        {
            EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            GlobalEvent.CurrentConnectType = ConnectType.None;
            isRegistered = false;
            isPaired = false;
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The guard keeps a zero closeMsg from matching message 0.
            if (msg == 0) return IntPtr.Zero;

            // handled is left false, so the message still reaches other hooks after the window
            // closes and the app shuts down.
            if (msg == closeMsg)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Got VIATALK2_CLOSE message, will close.");
                Success = false;
                Close();
                Application.Current.Shutdown();
            }

            return IntPtr.Zero;
        }

        private void QrCodeConnectWindow_OnClosing(object? sender, CancelEventArgs e)
        {
            // The null check covers the constructor's early Close, which runs before the timer
            // exists.
            timeoutTimer?.Stop();
            WpsGoClient.ServerConnected -= WpsGoClient_ServerConnected;
            WpsGoClient.Paired -= WpsGoClient_Paired;
            WpsGoClient.Found -= WpsGoClient_Found;
            WpsGoClient.DeviceInfo -= WpsGoClient_DeviceInfo;
            WpsGoClient.PenDisconnected -= WpsGoClient_PenDisconnected;
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            // A socket with no connected pen is kept, with a heartbeat, only if pairing finished
            // and a pen id is saved; otherwise it is closed. A connected pen always keeps it.
            if (!WpsGoClient.IsPenConnected)
            {
                if (isPaired && !string.IsNullOrEmpty(Settings.Default.LastPenId)) // keep client alive, will not close server
                {
                    Console.WriteLine("Already paired and has LastPenId, will not close websocket.");
                    WpsGoClient.StartHeartbeat();
                    Settings.Default.LastConnectType = (int)ConnectType.WpsGO;
                }
                else
                {
                    // close websocket
                    WpsGoClient.Close(true);
                }
            }
            else
            {
                WpsGoClient.StartHeartbeat();
                Settings.Default.LastConnectType = (int)ConnectType.WpsGO;
            }

            // Set after the cleanup, so any callback that arrives later finds the window closed.
            isClosed = true;
            hSource?.RemoveHook(WndProc);
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow close. Connect type=" + GlobalEvent.CurrentConnectType);
        }

        private async void BtnRetry_OnClick(object? sender, RoutedEventArgs e)
        {
            await WaitConnect();
        }

        /// <summary>
        /// Marks the timeout so that ConnectTask and the Found retry stop. If the window is open
        /// and no pen is connected, it closes the client, reports the timeout and returns to the
        /// first page.
        /// </summary>
        private void TimeoutTimer_Tick(object? sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Timeout reached.");
            timeoutTimer.Stop();
            isTimeout = true;
            if (!isClosed && !WpsGoClient.IsPenConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Timeout reached, closing client connection.");
                WpsGoClient.Close(false);
                EnableConnectOnUi(null);
                isRegistered = false;
                isPaired = false;
                MessageBox.Show(this, Properties.Resources.MsgConnectTimeout, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                BackToFirstPage();
            }
        }

        /// <summary>
        /// Stops the timer, then runs UiAction on the dispatcher thread, either directly or through
        /// Invoke.
        /// </summary>
        private void EnableConnectOnUi(string? errorMessage)
        {
            timeoutTimer.Stop();
            if (Dispatcher.CheckAccess())
                UiAction();
            else
                Dispatcher.Invoke(UiAction);

            return;

            // ReSharper disable once LocalFunctionHidesMethod
            void UiAction()
            {
                // Does nothing once the window is closed, or while the tutorial covers the view.
                if (isClosed) return;

                if (appConnectTutorial.Visibility != Visibility.Visible)
                {
                    connectTextPanel.Visibility = Visibility.Collapsed;
                    btnRetry.IsEnabled = true;
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        MessageBox.Show(this, errorMessage, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                        // With the QR visible, an error also sends the user back to the first
                        // page; that page calls this method again with null, which shows no box
                        // and goes no deeper.
                        if (qrControl.Visibility == Visibility.Visible)
                        {
                            BackToFirstPage();
                        }
                    }
                }
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("QrCodeConnect", level, log);
        }

        /// <summary>
        /// Shows the QR and hides both status images, without starting a connection.
        /// </summary>
        private void BtnShowQR_OnClick(object? sender, RoutedEventArgs e)
        {
            qrControl.Visibility = Visibility.Visible;
            imageConnecting.Visibility = imageConnectFail.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The box has no owner window; after it, the download page opens and this window closes.
        /// </summary>
        private void ShowUpgradeRequiredMessage()
        {
            Dispatcher.Invoke(() =>
            {
                MessageBox.Show(Properties.Resources.MsgPcNeedUpdate, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Information);
                Utility.GoURL(SystemInfo.DownloadURL, null);
                Close();
            });
        }

        /// <summary>
        /// Returns to the tutorial and opens the install page unless askGrid is already showing. It
        /// then stops the timer, closes the client with Close(true) and resets the stage flags.
        /// </summary>
        private async void QrControl_OnBack(object? sender, EventArgs e)
        {
            Cursor = Cursors.Wait;
            appConnectTutorial.Visibility = Visibility.Visible;

            if (appConnectTutorial.askGrid.Visibility == Visibility.Visible)
            {
                // already connect, not need to generate QR code
            }
            else
            {
                await appConnectTutorial.ShowInstallPage();
            }

            qrControl.Visibility = Visibility.Collapsed;

            await Task.Delay(100);

            // Teardown runs after the delay, once the tutorial is visible, so EnableConnectOnUi
            // finds it visible and leaves the retry controls alone.
            timeoutTimer.Stop();
            WpsGoClient.Close(true);
            EnableConnectOnUi(null);
            isRegistered = false;
            isPaired = false;

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Same as QrControl_OnBack, but it resets the tutorial through its back handler and closes
        /// the client with Close(false).
        /// </summary>
        private async void BackToFirstPage()
        {
            Cursor = Cursors.Wait;
            appConnectTutorial.Visibility = Visibility.Visible;
            appConnectTutorial.BtnBack_OnClick(null, null);
            qrControl.Visibility = Visibility.Collapsed;
            await Task.Delay(100);

            timeoutTimer.Stop();
            WpsGoClient.Close(false);
            EnableConnectOnUi(null);
            isRegistered = false;
            isPaired = false;

            Cursor = Cursors.Arrow;
        }
    }
}
