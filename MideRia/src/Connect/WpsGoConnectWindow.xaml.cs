/*
 * Runs the pen-pairing window: the user types a ten-character pen id in two five-character boxes,
 * or a saved id is filled in and submitted on load. Connecting starts a chain through the client's
 * events, each step sending the next request: server connected, paired, device info, battery,
 * language set. The last step closes the window with Success true. A one-shot timer, started on
 * each attempt, closes the client connection if the pen is still not connected when it fires.
 * Every failure or disconnect stops that timer and re-enables the inputs through
 * EnableConnectOnUi. The close message broadcast through Win32 shuts the application down.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using MideRia.Properties;
using MideRia.Tools;

namespace MideRia.Connect
{
    /// <summary>
    /// 自動接続用WPS GoのWindow
    /// </summary>
    public partial class WpsGoConnectWindow
    {
        /// <summary>
        /// The connect timeout in seconds.
        /// </summary>
        private const int STOP_TIMEOUT = 10;
        private const int CLEAR_TIMEOUT = 5;
        
        /// <summary>
        /// Registered in Loaded; it stays 0 until then, which WndProc guards against.
        /// </summary>
        private uint closeMsg;
        private HwndSource hSource;
        /// <summary>
        /// Set in Closing so that a timer tick arriving afterwards leaves the client alone.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// True once the server has reported a connection; it makes the next click go straight to
        /// RequestPair.
        /// </summary>
        private bool isRegistered;

        private readonly DispatcherTimer timeoutTimer;

        public WpsGoConnectWindow()
        {
            InitializeComponent();

            // Turns off the input method editor on both boxes, so key presses go into the pen id
            // as plain characters.
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(tbPenId1, false);
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(tbPenId2, false);

            Loaded += ConnectWpsGo_Loaded;
            Closing += ConnectWpsGo_Closing;

            // These handlers are removed in Closing. ServerDisconnected is not added here; each
            // click of Connect adds it.
            WpsGoClient.ServerConnected += WpsGoClient_ServerConnected;
            WpsGoClient.Paired += WpsGoClient_Paired;
            WpsGoClient.DeviceInfo += WpsGoClient_DeviceInfo;
            WpsGoClient.PenDisconnected += WpsGoClient_PenDisconnected;
            WpsGoClient.Battery += WpsGoClient_Battery;
            WpsGoClient.LanguageSet += WpsGoClient_LanguageSet;

            if (string.IsNullOrEmpty(WpsGoClient.Uid))
                WpsGoClient.Uid = Tools.Uid.GenerateUid();

            GlobalEvent.CurrentConnectType = ConnectType.None;

            // The timer fires once per attempt: TimeoutTimer_Tick stops it first, and every path
            // that ends an attempt stops it as well.
            timeoutTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(STOP_TIMEOUT)
            };
            timeoutTimer.Tick += TimeoutTimer_Tick;
        }

        private async void ConnectWpsGo_Loaded(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow load.");
            // Unhooks itself so the auto-connect below runs only on the first load.
            Loaded -= ConnectWpsGo_Loaded;
            Title = Properties.Resources.TitleConnectWindow;
            closeMsg = Win32.RegisterCloseMessage();
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);

            // A saved id of ten or more characters is split into the two boxes and submitted at
            // once. For example, "ABCDE12345XY" gives "ABCDE" and "12345", and the characters
            // after the tenth are dropped.
            if (!string.IsNullOrEmpty( Settings.Default.LastPenId) && Settings.Default.LastPenId.Length >= 10)
            {
                WpsGoClient.Close(true);
                tbPenId1.Text = Settings.Default.LastPenId.Substring(0,5);
                tbPenId2.Text = Settings.Default.LastPenId.Substring(5,5);
                await Task.Delay(100);
                // Called directly with null arguments; the handler reads only the text boxes and
                // uses the sender just for logging.
                BtnConnect_OnClick(null, null);
            }
            else
            {
                connectTextPanel.Visibility = Visibility.Hidden;
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                tbPenId1.Focus();
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The msg != 0 check matters because RegisterWindowMessage returns 0 on failure, and
            // closeMsg is 0 before Loaded. Without it, a message with number 0 would also shut the
            // application down.
            if (msg != 0 && msg == closeMsg)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Got VIATALK2_CLOSE message, will close.");
                Success = false;
                Close();
                Application.Current.Shutdown();
            }
            return IntPtr.Zero;
        }
        
        private void ConnectWpsGo_Closing(object sender, CancelEventArgs e)
        {
            timeoutTimer.Stop();
            // Every client handler is unhooked here so later client events no longer reach this
            // closed window.
            WpsGoClient.ServerConnected -= WpsGoClient_ServerConnected;
            WpsGoClient.Paired -= WpsGoClient_Paired;
            WpsGoClient.DeviceInfo -= WpsGoClient_DeviceInfo;
            WpsGoClient.PenDisconnected -= WpsGoClient_PenDisconnected;
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.Battery -= WpsGoClient_Battery;
            WpsGoClient.LanguageSet -= WpsGoClient_LanguageSet;

            // A connected pen is kept alive by the heartbeat and recorded as the last connect
            // type. Otherwise the half-open connection is closed.
            if (!WpsGoClient.IsPenConnected)
            {
                WpsGoClient.Close(false);
            }
            else
            {
                WpsGoClient.StartHeartbeat();
                Settings.Default.LastConnectType = (int)ConnectType.WpsGO;
            }

            isClosed = true;
            hSource?.RemoveHook(WndProc);

            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow close. Connect type=" + GlobalEvent.CurrentConnectType);
        }

        private async void BtnConnect_OnClick(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick()... sender=" + sender);

            WpsGoClient.PenId = tbPenId1.Text + tbPenId2.Text;
            
            // Only a short id is rejected, so this check passes whenever the two boxes together
            // hold ten or more characters.
            if (WpsGoClient.PenId.Length < 10)
            {
                MessageBox.Show(this, Properties.Resources.MsgPenIdWrong, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                return;
            }

            if (!Win32.IsConnectedToInternet())
            {
                MessageBox.Show(this, Properties.Resources.MsgCheckInternetOnConnect, Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                return;
            }
            
            connectTextPanel.Visibility = Visibility.Visible;
            btnConnect.IsEnabled = panelPenId.IsEnabled = false;

            // The timer starts before any request, so the whole chain up to LanguageSet must
            // finish within STOP_TIMEOUT seconds.
            timeoutTimer.Start();
            // Removing the handler before adding it keeps repeated clicks from subscribing it
            // twice; removing a handler that is not attached does nothing.
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.ServerDisconnected += WpsGoClient_ServerDisconnected;

            // There are three starting points: registered, so only pairing is needed; connected
            // but not registered; or not connected at all, so connect, take a fresh uid, then
            // register. A true result returns and leaves the rest to the event chain.
            if (isRegistered)
            {
                // 登録済

                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() already registered, requesting bind...");
                if (await WpsGoClient.RequestPair()) 
                    return;
            }
            else if (WpsGoClient.IsConnected)
            {
                // サーバー接続中

                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() already connected, requesting register...");
                if (await WpsGoClient.RequestConnect())
                {
                    return;
                }
            }
            else
            {
                // 未接続

                if (WpsGoClient.Connect(STOP_TIMEOUT))
                {
                    WpsGoClient.Uid = Tools.Uid.GenerateUid();

                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() connect success, requesting register with uid: " + WpsGoClient.Uid);
                    GlobalEvent.CurrentConnectType = ConnectType.WpsGO;
                    if (await WpsGoClient.RequestConnect())
                    {
                        return;
                    }
                }
            }

            // 失敗
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick()... failed.");
            // Reached when a request returns false or when Connect fails. A null message
            // re-enables the inputs without showing a message box.
            EnableConnectOnUi(null);
            GlobalEvent.CurrentConnectType = ConnectType.None;
        }

        private void TimeoutTimer_Tick(object sender, EventArgs e)
        {
            timeoutTimer.Stop();
            // Closes the client only if the window is still open and the pen never connected.
            if (!isClosed && !WpsGoClient.IsPenConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Timeout reached, closing client connection.");
                WpsGoClient.Close(false);
            }
        }

        private async void WpsGoClient_ServerConnected(object sender, EventArgs e)
        {
            // Marks the session as registered before pairing, so a later click only re-sends
            // RequestPair.
            isRegistered = true;
            // connected -> request bind
            if (!await WpsGoClient.RequestPair())
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        private async void WpsGoClient_Paired(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Paired, getting device info.");
            // bound -> request device info
            if (!await WpsGoClient.RequestDeviceInfo())
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        private static async void WpsGoClient_DeviceInfo(object sender, WpsGoDeviceInfo e)
        {
            // Saving the id here is what lets the next Loaded connect automatically.
            Settings.Default.LastPenId = WpsGoClient.PenId;
            Settings.Default.Save();

            // device info -> get battery
            await WpsGoClient.RequestBattery();
        }

        private static async void WpsGoClient_Battery(object sender, BatteryEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Got battery info, setting language.");
            // battery -> set language
            await WpsGoClient.RequestSetLanguage(Settings.Default.LastScanLang, false);
        }

        private void WpsGoClient_LanguageSet(object sender, LanguageSetEventArgs e)
        {
            Console.WriteLine("Language set: " + e.LanguageId);
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Language set to " + e.LanguageId + ", can close now.");

            // language -> done
            timeoutTimer.Stop();
            WpsGoClient.StartHeartbeat();

            // Success and Close are set through the dispatcher, because Close must run on the
            // window's thread.
            Dispatcher.Invoke(() =>
            {
                Success = true;
                Close();
            });
        }

        private void WpsGoClient_PenDisconnected(object sender, EventArgs e)
        {
            // ServerDisconnected is unhooked before Close; the next click of Connect adds it
            // again. Clearing isRegistered sends the next attempt through register instead of
            // pair.
            WpsGoClient.ServerDisconnected -= WpsGoClient_ServerDisconnected;
            WpsGoClient.Close(false);
            isRegistered = false;
            timeoutTimer.Stop();
            
            EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            GlobalEvent.CurrentConnectType = ConnectType.None;
        }

        private void WpsGoClient_ServerDisconnected(object sender, MessageArgs e)
        {
            EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            GlobalEvent.CurrentConnectType = ConnectType.None;
            isRegistered = false;
        }

        private void EnableConnectOnUi(string errorMessage)
        {
            // Stopped at once on the calling thread, before the UI reset is queued.
            timeoutTimer.Stop();

            void EnableConnect()
            {
                connectTextPanel.Visibility = Visibility.Hidden;
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageBox.Show(this, errorMessage, Properties.Resources.TitleMessage, MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                }
            }

            // Runs the reset inline on the UI thread, otherwise through Invoke, since client
            // events may be raised on another thread.
            if (Dispatcher.CheckAccess())
                EnableConnect();
            else
                Dispatcher.Invoke(EnableConnect);
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            MideRia.Logger.WriteLog("WpsGoConnect", level, log);
        }

        private void TbPenId1_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Moves focus to the second box once the first is full.
            if (tbPenId1.Text.Length >= 5)
            {
                tbPenId2.Focus();
            }
        }

        private void TbPenId2_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Left)
            {
                // Left in an empty second box moves focus back to the first.
                if (tbPenId2.Text.Length == 0)
                {
                    tbPenId1.Focus();
                }
            }
        }

        private void WpsGoConnectWindow_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Unlike the button, Enter needs exactly five characters in each box, and it is
                // ignored while an attempt is running and the button is disabled.
                if (tbPenId1.Text.Length == 5 && tbPenId2.Text.Length == 5 && btnConnect.IsEnabled)
                {
                    BtnConnect_OnClick(null, null);
                }
            }
        }
    }
}
