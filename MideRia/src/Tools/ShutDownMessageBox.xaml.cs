using System.ComponentModel;
using System.Windows;
using MideRia.Properties;

namespace MideRia.Tools
{
    /// <summary>
    /// The hint shown at start-up to unplug the USB dongle before shutting down, until the user
    /// ticks "don't show again" (Settings.HideUnplugHint).
    /// </summary>
    public partial class ShutDownMessageBox : Window
    {
        public ShutDownMessageBox()
        {
            InitializeComponent();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ShutDownMessageBox_OnClosing(object sender, CancelEventArgs e)
        {
            if (chkDontShow.IsChecked == true)
            {
                Settings.Default.HideUnplugHint = true;
                Settings.Default.Save();
            }
        }
    }
}
