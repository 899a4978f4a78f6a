/*
 * Connects a pen either over a USB device, through a forwarded local TCP port, or over the
 * WpsWifiClient server link. It then walks the pen through a fixed chain of requests: register,
 * bind, device info, battery and language, with the USB route skipping register and bind. Each
 * step is started by the event handler for the previous reply, and the window closes with Success
 * set true once the language reply arrives. A ten-second timer started with each attempt closes
 * both clients unless the wifi pen is connected and USB is not, and after a USB attempt it retries
 * over wifi. Handlers are attached to the clients in the constructor and detached on closing,
 * which also decides which link keeps running.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MideRia.Tools;
using MideRia.Properties;

namespace MideRia.Connect
{
    public partial class WpsWifiConnectWindow : BaseConnectWindow
    {
        /// <summary>
        /// Interval of timeoutTimer in seconds, so each connect attempt has 10 s before
        /// TimeoutTimer_Tick acts.
        /// </summary>
        private const int STOP_TIMEOUT = 10;
        private const int CLEAR_TIMEOUT = 5;

        /// <summary>
        /// Message id from Win32.RegisterCloseMessage that WndProc compares against; the msg != 0
        /// test there keeps an unset id of zero from ever matching.
        /// </summary>
        private uint closeMsg;
        private HwndSource hSource;
        /// <summary>
        /// Set at the end of ConnectWindow_Closing so that a timer tick arriving afterwards does
        /// nothing.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// True after the Registered reply, which lets a later attempt go straight to bind. It is
        /// cleared on pen or server disconnect and when a click finds a USB device.
        /// </summary>
        private bool isRegistered;
        /// <summary>
        /// Limits the region flip in WpsWifiClient_PenDisconnected to once per attempt; every
        /// attempt start resets it.
        /// </summary>
        private bool alreadySwitchRegion;
        private readonly DispatcherTimer timeoutTimer;
        /// <summary>
        /// Non-null means the USB route is in use. It steers BtnConnect_OnClick, the DeviceInfo
        /// replies and the timeout retry, and it is cleared on a USB disconnect or timeout so that
        /// the next attempt uses wifi.
        /// </summary>
        private AdbDevice usbDevice;

        public WpsWifiConnectWindow()
        {
            InitializeComponent();
            // IME input is turned off on both ID boxes so keystrokes go straight into the text.
            InputMethod.SetIsInputMethodEnabled(tbPenId1, false);
            InputMethod.SetIsInputMethodEnabled(tbPenId2, false);
            Loaded += ConnectWindow_Loaded;
            Closing += ConnectWindow_Closing;

            // WpsWifiClient is used through static members, so these handlers would outlive the
            // window if ConnectWindow_Closing did not remove them. The heartbeat is stopped while
            // this window drives the link, and closing resumes it only for a connected client.
            WpsWifiClient.InitRegionCode();
            WpsWifiClient.Registered += WpsWifiClient_Registered;
            WpsWifiClient.Binded += WpsWifiClient_Binded;
            WpsWifiClient.DeviceInfo += WpsWifiClient_DeviceInfo;
            WpsWifiClient.PenDisconnected += WpsWifiClient_PenDisconnected;
            WpsWifiClient.StopHeartbeat();
            // A Uid is created only if none exists; the wifi path in BtnConnect_OnClick replaces
            // it with a fresh one after every successful Connect.
            if (string.IsNullOrEmpty(WpsWifiClient.Uid))
                WpsWifiClient.Uid = Tools.Uid.GenerateUid();
            if (WpsWifiClient.IsChina)
            {
                connectImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/connect/引導精靈_SCH.bmp"));
            }

            // The USB manager shares the DeviceInfo and PenDisconnected handlers with the wifi
            // client, so both routes feed the same reply chain; PenDisconnected tells them apart
            // by e.From.
            UsbTcpClientManager.DeviceInfo += WpsWifiClient_DeviceInfo;
            UsbTcpClientManager.PenDisconnected += WpsWifiClient_PenDisconnected;
            UsbTcpClientManager.StopHeartbeat();

            // Set to WebSocket once a wifi Connect succeeds, or to ADB once a USB device-info
            // request is sent; every failure path sets it back to None.
            GlobalEvent.CurrentConnectType = ConnectType.None;

            timeoutTimer = new DispatcherTimer();
            timeoutTimer.Interval = TimeSpan.FromSeconds(STOP_TIMEOUT);
            timeoutTimer.Tick += TimeoutTimer_Tick;
        }

        private void ConnectWindow_Closing(object sender, CancelEventArgs e)
        {
            // The timer is stopped first, and isClosed, set further down, also turns any later
            // tick into a no-op.
            timeoutTimer.Stop();
            WpsWifiClient.Registered -= WpsWifiClient_Registered;
            WpsWifiClient.Binded -= WpsWifiClient_Binded;
            WpsWifiClient.DeviceInfo -= WpsWifiClient_DeviceInfo;
            WpsWifiClient.PenDisconnected -= WpsWifiClient_PenDisconnected;
            // ServerDisconnected is attached only in BtnConnect_OnClick, but it is removed here as
            // well.
            WpsWifiClient.ServerDisconnected -= WpsWifiClient_ServerDisconnected;
            // A client that did not reach the pen is closed. A connected one keeps running and is
            // remembered. USB is checked second, so if both are connected, LastConnectType ends as
            // ADB.
            if (!WpsWifiClient.IsPenConnected)
            {
                WpsWifiClient.Close();
            }
            else
            {
                WpsWifiClient.ResumeHeartBeat();
                Settings.Default.LastConnectType = (int)ConnectType.WebSocket;
            }

            UsbTcpClientManager.DeviceInfo -= WpsWifiClient_DeviceInfo;
            UsbTcpClientManager.PenDisconnected -= WpsWifiClient_PenDisconnected;
            if (!UsbTcpClientManager.IsConnected)
            {
                UsbTcpClientManager.Close();
            }
            else
            {
                UsbTcpClientManager.ResumeHeartBeat();
                Settings.Default.LastConnectType = (int)ConnectType.ADB;
            }
            isClosed = true;
            // hSource is null if PresentationSource.FromVisual did not return an HwndSource when
            // the window loaded.
            hSource?.RemoveHook(WndProc);
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow close. Connect type=" + GlobalEvent.CurrentConnectType);
        }

        private async void ConnectWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "ConnectWindow load.");
            // The handler removes itself so that the automatic connect runs only on the first
            // load.
            Loaded -= ConnectWindow_Loaded;
            Title = Properties.Resources.TitleConnectWindow;
            // The hook is installed here rather than in the constructor because the window has a
            // presentation source only once it has loaded.
            closeMsg = Win32.RegisterCloseMessage();
            hSource = PresentationSource.FromVisual(this) as HwndSource;
            hSource?.AddHook(WndProc);

            // A USB device takes priority over the saved ID. Its pen ID fills the boxes (for
            // example "ABCDE12345" becomes "ABCDE" and "12345") and needs at least ten characters
            // or Substring throws. The connect then starts with a null sender, which skips the USB
            // re-probe.
            usbDevice = AdbClient.GetWpsWifiUsbDevice();
            if (usbDevice != null)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found ADB device " + usbDevice.SerialNumber + " on load.");
                var serial = usbDevice.GetPenIdWithoutRegion();
                tbPenId1.Text = serial.Substring(0, 5);
                tbPenId2.Text = serial.Substring(5, 5);
                await System.Threading.Tasks.Task.Delay(50);
                BtnConnect_OnClick(null, null);
                return;
            }
            // A saved ID of ten or more characters is reused. Any existing wifi link is closed
            // with Close(true), the first ten characters fill the boxes, and the connect starts
            // automatically; characters beyond the tenth are ignored.
            if (!string.IsNullOrEmpty(Settings.Default.LastPenId) && Settings.Default.LastPenId.Length >= 10)
            {
                WpsWifiClient.Close(true);
                tbPenId1.Text = Settings.Default.LastPenId.Substring(0, 5);
                tbPenId2.Text = Settings.Default.LastPenId.Substring(5, 5);
                await System.Threading.Tasks.Task.Delay(100);
                BtnConnect_OnClick(null, null);
            }
            else
            {
                // With no device and no saved ID, the status panel is hidden and input is enabled
                // for a manual entry.
                connectTextPanel.Visibility = Visibility.Hidden;
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                tbPenId1.Focus();
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Receiving the registered message closes the window with Success false and shuts the
            // application down. Other messages are returned unhandled because handled is never
            // set.
            if (msg != 0 && msg == closeMsg)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Got VIATALK2_CLOSE message, will close.");
                Success = false;
                Close();
                Application.Current.Shutdown();
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Called with a real sender only by the button; Loaded, Return, the timer and a USB
        /// disconnect call it with null.
        /// </summary>
        private async void BtnConnect_OnClick(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick()... sender=" + sender);
            // Only a real click probes USB again. A device found here overwrites the typed ID and
            // clears isRegistered, because registration belongs to the wifi path.
            if (sender != null && usbDevice == null)
            {
                usbDevice = AdbClient.GetWpsWifiUsbDevice();
                if (usbDevice != null)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Found ADB device " + usbDevice.SerialNumber + " on click.");
                    if (usbDevice != null)
                    {
                        var serial = usbDevice.GetPenIdWithoutRegion();
                        tbPenId1.Text = serial.Substring(0, 5);
                        tbPenId2.Text = serial.Substring(5, 5);
                        isRegistered = false;
                    }
                }
                else
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "No ADB device found on click. Will use wifi ID.");
                }
            }
            if (usbDevice != null)
            {
                await ConnectUsbTcp();
                return;
            }
            // The pen ID is the two boxes joined together. Fewer than ten characters shows a
            // message and unlocks input without starting anything.
            WpsWifiClient.PenId = tbPenId1.Text + tbPenId2.Text;
            if (WpsWifiClient.PenId.Length < 10)
            {
                MessageBox.Show(this, Properties.Resources.MsgPenIdWrong, Properties.Resources.TitleMessage, MessageBoxButton.OK,
                    MessageBoxImage.Information);
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                return;
            }

            if (!Win32.IsConnectedToInternet())
            {
                MessageBox.Show(this, Properties.Resources.MsgCheckInternetOnConnect, Properties.Resources.TitleMessage, MessageBoxButton.OK,
                    MessageBoxImage.Information);
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                return;
            }

            // Input is locked and the timer started; alreadySwitchRegion is reset so this attempt
            // gets its one region flip.
            connectTextPanel.Visibility = Visibility.Visible;
            btnConnect.IsEnabled = panelPenId.IsEnabled = false;
            alreadySwitchRegion = false;
            timeoutTimer.Start();

            // Removing the handler before adding it keeps it attached exactly once across repeated
            // attempts.
            WpsWifiClient.ServerDisconnected -= WpsWifiClient_ServerDisconnected;
            WpsWifiClient.ServerDisconnected += WpsWifiClient_ServerDisconnected;

            // There are three entry points into the chain: already registered goes to bind,
            // connected but unregistered goes to register, and otherwise the link is opened and
            // then registers. A true result returns and the chain continues in the event handlers;
            // a false result falls through to the failure handling below.
            if (isRegistered)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() already registered, requesting bind...");
                if (await WpsWifiClient.RequestBind())
                    return;
            }
            else if (WpsWifiClient.IsConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick() already connected, requesting register...");
                if (await WpsWifiClient.RequestRegister())
                {
                    return;
                }
            }
            else if (WpsWifiClient.Connect())
            {
                WpsWifiClient.Uid = Tools.Uid.GenerateUid();
                WriteLog(LOG_LEVEL.LL_TRACE_LOG,
                    "BtnConnect_OnClick() connect success, requesting register with uid: " + WpsWifiClient.Uid);
                GlobalEvent.CurrentConnectType = ConnectType.WebSocket;
                if (await WpsWifiClient.RequestRegister())
                {
                    return;
                }
            }

            // A null message unlocks the UI without showing a dialog.
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "BtnConnect_OnClick()... failed.");
            EnableConnectOnUi(null);
            GlobalEvent.CurrentConnectType = ConnectType.None;
        }

        /// <summary>
        /// The USB route forwards the local port to the device, connects TCP to loopback, then asks
        /// for device info directly, with no register or bind step.
        /// </summary>
        private async System.Threading.Tasks.Task ConnectUsbTcp()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectUsbTcp()...");
            // The same port is used for the forward and for the TCP connect, so the two must stay
            // equal.
            var port = 10071;
            if (!AdbClient.ForwardPort(usbDevice.SerialNumber, port))
            {
                EnableConnectOnUi("Failed to forward ADP port.");
                return;
            }

            await System.Threading.Tasks.Task.Delay(500);
            if (string.IsNullOrEmpty(UsbTcpClientManager.Uid))
                UsbTcpClientManager.Uid = Tools.Uid.GenerateUid();
            var success = await UsbTcpClientManager.ConnectAsync(usbDevice, "127.0.0.1", port, 3000);
            if (!success)
            {
                EnableConnectOnUi("Failed to connect TCP.");
                return;
            }

            // Input is locked and the timer started only after TCP connects, so a failed forward
            // or connect returns with input already unlocked by EnableConnectOnUi.
            connectTextPanel.Visibility = Visibility.Visible;
            btnConnect.IsEnabled = panelPenId.IsEnabled = false;
            alreadySwitchRegion = false;
            timeoutTimer.Start();
            await System.Threading.Tasks.Task.Delay(300);
            // If the device-info request fails, only the type is reset: input stays locked and the
            // timer ends the attempt.
            if (UsbTcpClientManager.RequestDeviceInfo())
            {
                GlobalEvent.CurrentConnectType = ConnectType.ADB;
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectUsbTcp()... done.");
            }
            else
            {
                GlobalEvent.CurrentConnectType = ConnectType.None;
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "ConnectUsbTcp()... fail.");
            }
        }

        private void TimeoutTimer_Tick(object sender, EventArgs e)
        {
            timeoutTimer.Stop();
            // The timer is one-shot because it stops itself. It acts unless the window is closed,
            // or the wifi pen is connected and USB is not.
            if (!isClosed && (!WpsWifiClient.IsPenConnected || UsbTcpClientManager.IsConnected))
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Timeout reached, closing client connection.");
                WpsWifiClient.Close();
                UsbTcpClientManager.Close();
                // After a USB attempt the device is dropped, so the null-sender call below skips
                // the re-probe and tries wifi.
                if (usbDevice != null)
                {
                    usbDevice = null;
                    BtnConnect_OnClick(null, null);
                }
            }
        }

        private async void WpsWifiClient_Registered(object sender, ServerResponseContent e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Server registed, requesting bind.");
            // This is recorded before binding so that a retry after a failed bind can skip
            // registration.
            isRegistered = true;
            if (!await WpsWifiClient.RequestBind())
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        private async void WpsWifiClient_Binded(object sender, BindContent e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Binded, getting device info.");
            // A bind leads to the device-info request; a refused request unlocks the UI with the
            // disconnected message.
            if (!await WpsWifiClient.RequestDeviceInfo())
            {
                EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            }
        }

        private async void WpsWifiClient_DeviceInfo(object sender, DeviceInfoEventArgs e)
        {
            // Replies are handled by type, each one triggering the next request. usbDevice picks
            // which client is asked, and the saved ID is the one that Loaded reuses next time.
            if (e.MsgType == Message.DeviceInfo)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Got device info, requesting battery.");
                if (usbDevice != null)
                {
                    Settings.Default.LastPenId = usbDevice.GetPenIdWithoutRegion();
                    Settings.Default.Save();
                    UsbTcpClientManager.RequestBattery();
                }
                else
                {
                    Settings.Default.LastPenId = WpsWifiClient.PenId;
                    Settings.Default.Save();
                    await WpsWifiClient.RequestBattery();
                }
            }
            else if (e.MsgType == Message.Battery)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Got battery info, setting language.");
                if (usbDevice != null)
                {
                    UsbTcpClientManager.RequestSetLanguage(Settings.Default.LastScanLang, false);
                }
                else
                {
                    await WpsWifiClient.RequestSetLanguage(Settings.Default.LastScanLang, false);
                }
            }
            else if (e.MsgType == Message.SetLanguage)
            {
                Console.WriteLine("Language set: " + e.Info.scanLang);
                WriteLog(LOG_LEVEL.LL_NORMAL_LOG, "Language set to " + e.Info.scanLang + ", can close now.");
                timeoutTimer.Stop();
                // Dispatcher.Invoke is used because this event may be raised off the UI thread,
                // and Close must run on the window's thread.
                Dispatcher.Invoke(() =>
                {
                    Success = true;
                    Close();
                });
            }
        }

        private async void WpsWifiClient_PenDisconnected(object sender, PenErrorEventArgs e)
        {
            // A USB drop clears the device and restarts on the UI thread, which reaches the wifi
            // path because usbDevice is null.
            if (e.From == ConnectType.ADB)
            {
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Disconnect from USB, try WiFi instead...");
                usbDevice = null;
                Dispatcher.Invoke(() =>
                {
                    BtnConnect_OnClick(null, null);
                });
                return;
            }
            WriteLog(LOG_LEVEL.LL_NORMAL_LOG,
                "Pen disconnected, code=" + e.Code + " Cmd=" + e.Cmd + " alreadySwitchRegion=" +
                alreadySwitchRegion);
            // A Disconnected code on a Message command flips IsChina once and retries bind in the
            // other region; a true result leaves the chain running.
            if (e.Code == ResponseCode.Disconnected && e.Cmd == Command.Message && !alreadySwitchRegion)
            {
                alreadySwitchRegion = true;
                WpsWifiClient.IsChina = !WpsWifiClient.IsChina;
                WriteLog(LOG_LEVEL.LL_SUB_FUNC,
                    "Fail to connect pen, try switching region to IsChina=" + WpsWifiClient.IsChina);
                if (await WpsWifiClient.RequestBind())
                    return;
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Fail to bind in different region.");
            }

            // Otherwise the link is torn down and registration cleared, so the next attempt starts
            // from a fresh connection.
            WpsWifiClient.ServerDisconnected -= WpsWifiClient_ServerDisconnected;
            WpsWifiClient.Close();
            isRegistered = false;
            EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            GlobalEvent.CurrentConnectType = ConnectType.None;
        }

        private void WpsWifiClient_ServerDisconnected(object sender, MessageArgs e)
        {
            // Clearing isRegistered keeps the next attempt from going straight to bind over a lost
            // server link.
            EnableConnectOnUi(Properties.Resources.MsgDisconnected);
            GlobalEvent.CurrentConnectType = ConnectType.None;
            isRegistered = false;
        }

        /// <summary>
        /// Stops the timer, hides the status panel and unlocks input, showing errorMessage only
        /// when it is non-empty. It marshals through Dispatcher.Invoke when called from a client
        /// event off the UI thread.
        /// </summary>
        private void EnableConnectOnUi(string errorMessage)
        {
            timeoutTimer.Stop();
            if (Dispatcher.CheckAccess())
            {
                connectTextPanel.Visibility = Visibility.Hidden;
                btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageBox.Show(this, errorMessage, Properties.Resources.TitleMessage, MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    connectTextPanel.Visibility = Visibility.Hidden;
                    btnConnect.IsEnabled = panelPenId.IsEnabled = true;
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        MessageBox.Show(this, errorMessage, Properties.Resources.TitleMessage, MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                });
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("Connect", level, log);
        }

        private void TbPenId1_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Focus jumps to the second box once the first holds five characters.
            if (tbPenId1.Text.Length >= 5)
            {
                tbPenId2?.Focus();
            }
        }

        private void TbPenId2_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Left in an empty second box moves focus back to the first.
            if(e.Key==Key.Left && tbPenId2.Text.Length==0)
            {
                tbPenId1.Focus();
            }
        }

        private void WpsWifiConnectWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return connects only when both boxes hold exactly five characters and the button
                // is enabled, so pressing it during a running attempt does nothing.
                if (tbPenId1.Text.Length == 5 && tbPenId2.Text.Length == 5
                    && btnConnect.IsEnabled)
                {
                    BtnConnect_OnClick(null, null);
                }
            }
        }
    }
}
