/*
 * Displays the QR code and sizes the text and image for the UI culture. The QR image is built once
 * and cached in GlobalEvent.CachedQrCode for later windows, and Back is raised when the back
 * button is clicked.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MideRia.Connect
{
    /// <summary>
    /// QrCodeControl.xaml 的互動邏輯
    /// </summary>
    public partial class QrCodeControl
    {
        public event EventHandler? Back;

        public QrCodeControl()
        {
            InitializeComponent();

            var currentCulture = System.Globalization.CultureInfo.CurrentUICulture.Name;
            // Matches by culture prefix: "zh-TW" takes the zh branch, giving title 22, hint 16 and
            // image height 140. Cultures with no match take 21, 15 and 130.
            if (currentCulture.StartsWith("ja"))
            {
                tbQrTitle.FontSize = 22;
                tbQrHint.FontSize = 15;
                qrImage.Height = 130;
            }
            else if (currentCulture.StartsWith("zh"))
            {
                tbQrTitle.FontSize = 22;
                tbQrHint.FontSize = 16;
                qrImage.Height = 140;
            }
            else if (currentCulture.StartsWith("ko"))
            {
                tbQrTitle.FontSize = 22;
                tbQrHint.FontSize = 15;
                qrImage.Height = 130;
            }
            else if (currentCulture.StartsWith("fr"))
            {
                tbQrTitle.FontSize = 19;
                tbQrHint.FontSize = 15;
                qrImage.Height = 130;
            }
            else if (currentCulture.StartsWith("it"))
            {
                tbQrTitle.FontSize = 20;
                tbQrHint.FontSize = 15;
                qrImage.Height = 130;
            }
            else
            {
                tbQrTitle.FontSize = 21;
                tbQrHint.FontSize = 15;
                qrImage.Height = 130;
            }
        }

        /// <summary>
        /// Builds the QR from a URL with error correction M, 8 pixels per module, black on white
        /// and no quiet zone.
        /// </summary>
        internal void GenerateQrCode()
        {
            if (GlobalEvent.CachedQrCode == null)
            {
                var url = Tools.Utility.GenerateQrcodeUrl();
                Logger.WriteLog(nameof(QrCodeControl), LOG_LEVEL.LL_TRACE_LOG, "Generated QR code URL: " + url);
                using var qrGenerator = new QRCoder.QRCodeGenerator();
                using var qrCodeData = qrGenerator.CreateQrCode(url, QRCoder.QRCodeGenerator.ECCLevel.M);
                using var qrCode = new QRCoder.PngByteQRCode(qrCodeData);
                var qrCodeAsBitmapByteArray = qrCode.GetGraphic(8, Color.Black, Color.White, false);
                using var mem = new MemoryStream(qrCodeAsBitmapByteArray);
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = mem;
                // OnLoad decodes the image at once, so disposing the stream at the end of the
                // method is fine; Freeze lets the cached bitmap be shared.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                bitmap.Freeze();
                GlobalEvent.CachedQrCode = bitmap;
            }

            qrImage.Source = GlobalEvent.CachedQrCode;
        }

        /// <summary>
        /// The owning window handles Back through QrControl_OnBack.
        /// </summary>
        private void BtnBack_OnClick(object? sender, RoutedEventArgs e)
        {
            Back?.Invoke(this, EventArgs.Empty);
        }
    }
}
