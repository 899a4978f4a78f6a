using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MideRia.Properties;

namespace MideRia.Connect
{
    /// <summary>
    /// The page before the QR code: the user installs and opens the phone app first. askGrid asks
    /// whether that is done; installGrid shows how to get the app. Next goes on to the QR page.
    /// </summary>
    public partial class AppConnectTutorial : UserControl
    {
        public event EventHandler Next;

        private bool hintSkipped;

        public AppConnectTutorial()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the install page with the pairing QR code (the code names no other download link).
        /// QrCodeControl builds and caches the code when the connect window loads.
        /// </summary>
        public Task ShowInstallPage()
        {
            askGrid.Visibility = Visibility.Collapsed;
            installGrid.Visibility = Visibility.Visible;
            qrImage.Source = GlobalEvent.CachedQrCode;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Back to the first page, askGrid.
        /// </summary>
        public void BtnBack_OnClick(object sender, RoutedEventArgs e)
        {
            installGrid.Visibility = Visibility.Collapsed;
            askGrid.Visibility = Visibility.Visible;
        }

        private async void BtnNo_OnClick(object sender, RoutedEventArgs e)
        {
            await ShowInstallPage();
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            if (chkDontShow.IsChecked == true)
            {
                Settings.Default.HideAppInstallHint = true;
                Settings.Default.Save();
            }
            // Once the user has gone on, a later showing (Back from the QR page) is not skipped.
            hintSkipped = true;
            Next?.Invoke(this, EventArgs.Empty);
        }

        private void AppConnectTutorial_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // "Don't show again" skips the first showing only.
            if (IsVisible && !hintSkipped && Settings.Default.HideAppInstallHint)
            {
                hintSkipped = true;
                Dispatcher.BeginInvoke(new Action(() => Next?.Invoke(this, EventArgs.Empty)));
            }
        }
    }
}
