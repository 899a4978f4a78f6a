/*
 * Runs the application's startup steps in a fixed order while the splash window is loaded,
 * advancing the progress bar and status text after each step. Settings storage is redirected and
 * upgraded first. Languages, speech, the native text sender, analytics, the cached QR code and geo
 * information are then initialized. An optional modal hint follows, and the window closes with a
 * false dialog result. A debug label appears when the test API or test WebSocket flags are set.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Bluegrams.Application;
using QRCoder;

namespace MideRia
{
    /// <summary>
    /// Interaction logic for SplashScreeWin.xaml
    /// </summary>
    public partial class SplashScreeWin : Window
    {
        public SplashScreeWin()
        {
            InitializeComponent();

            if (GlobalEvent.IsTestAPI || GlobalEvent.IsTestWebSocket)
            {
                lbDebug.Content = string.Format("Test API={0}, Test WebSocket={1}",
                    GlobalEvent.IsTestAPI, GlobalEvent.IsTestWebSocket);
                lbDebug.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// All steps run on the UI thread; the awaited delays give the window a chance to repaint
        /// the progress. The default log level is written first so that TextSender.Init, which
        /// reads it from the registry, sees a value.
        /// </summary>
        private async void SplashScreeWin_OnLoaded(object sender, RoutedEventArgs e)
        {
            lbStatus.Content = MideRia.Properties.Resources.Splash1;
            progressBar.Value = 1;

            Logger.TrySetDefaultLogLevel();

            await Task.Delay(50);
            progressBar.Value = 5;
            lbStatus.Content = MideRia.Properties.Resources.Splash2;
            UpgradeSettings();
            progressBar.Value = 10;
            lbStatus.Content = MideRia.Properties.Resources.Splash3;

            Translate.Languages.InitLanguages();
            progressBar.Value = 20;
            lbStatus.Content = MideRia.Properties.Resources.Splash4;

            Translate.TTS.Init();
            progressBar.Value = 30;
            lbStatus.Content = MideRia.Properties.Resources.Splash5;

            // An exception from the native init, such as a load failure, is logged and shown as a
            // warning, while a false return is only logged. Startup continues in both cases.
            try
            {
                bool success = TextSender.Init();
                if (success)
                {
                    string version = "PPSendWord version " + TextSender.GetVersion();
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_NORMAL_LOG, version);
                }
                else
                {
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "PPSendWord init failed.");
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "PPSendWord init failed. " + ex?.ToString());
                MessageBox.Show(ex.Message, MideRia.Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            progressBar.Value = 40;
            Tools.MatomoAnalytics.Init();
            progressBar.Value = 50;
            lbStatus.Content = MideRia.Properties.Resources.Splash6;

            PreGenerateQrCode();
            progressBar.Value = 80;

            await Task.Delay(300);

            Tools.GeoInfoHelper.GetGeoInformation();
            progressBar.Value = 100;

            // Shown modally and owned by the splash window, so closing is delayed until the user
            // dismisses it.
            if (!Properties.Settings.Default.HideUnplugHint)
            {
                var shutDownMessageBox = new Tools.ShutDownMessageBox();
                shutDownMessageBox.Owner = this;
                shutDownMessageBox.ShowDialog();
            }

            // The false result is what the caller of ShowDialog receives once the splash finishes.
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// The settings file is pointed at the directory returned by GetUsbSavePath before any
        /// setting is read, so the upgrade flags below come from that file. If the redirection
        /// fails, the error is logged and the default provider stays in use.
        /// </summary>
        private static void UpgradeSettings()
        {
            try
            {
                string dir = Tools.DongleHelper.GetUsbSavePath();
                Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "GetUsbSavePath(): " + dir);
                PortableSettingsProvider.SettingsFileName = "settings.config";
                PortableSettingsProvider.SettingsDirectory = dir;
                PortableSettingsProvider.ApplyProvider(Properties.Settings.Default);
            }
            catch (Exception ex)
            {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "Failed to apply custom setting path: " + ex);
            }

            // UpgradeRequired is cleared and saved even when Upgrade throws, so migration from a
            // previous settings version is attempted at most once.
            if (Properties.Settings.Default.UpgradeRequired)
            {
                try
                {
                    Properties.Settings.Default.Upgrade();
                }
                catch (Exception ex)
                {
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "Failed to upgrade setting: " + ex);
                }
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }

            // Clear settings saved under protocal version 0.
            if (Properties.Settings.Default.LastProtocalVer == 0)
            {
                // Stored pen, connection and hint state is reset, and LastProtocalVer is set to 1
                // so this reset runs only once.
                Properties.Settings.Default.LastPenId = null;
                Properties.Settings.Default.LastConnectType = (int)ConnectType.None;
                Properties.Settings.Default.LastFwVersion = null;
                Properties.Settings.Default.LastModel = null;
                Properties.Settings.Default.HideStartupTip = false;
                Properties.Settings.Default.HideAppInstallHint = false;
                Properties.Settings.Default.LastProtocalVer = 1;
                Properties.Settings.Default.Save();
                Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "Clear settings because upgrade from protocal version 0.");
            }
        }

        /// <summary>
        /// Generate the QR code ahead of time and cache it.
        /// </summary>
        private static void PreGenerateQrCode()
        {
            // Uses medium error correction and 8 pixels per module. OnLoad caching decodes the PNG
            // during EndInit, so the memory stream can be disposed afterwards. Freeze makes the
            // cached image usable from other threads.
            string url = Tools.Utility.GenerateQrcodeUrl();
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.M, false, false,
                QRCodeGenerator.EciMode.Default, -1);
            var qrCode = new PngByteQRCode(qrCodeData);
            var qrCodeGraphic = qrCode.GetGraphic(8, Color.Black, Color.White, false);
            using (var ms = new MemoryStream(qrCodeGraphic))
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                GlobalEvent.CachedQrCode = bitmapImage;
            }
        }
    }
}
