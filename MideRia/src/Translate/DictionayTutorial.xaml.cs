/*
 * Shows a tip window that closes on OK or when GlobalEvent.OnCloseApp fires, and on closing
 * unsubscribes from that event and, if the checkbox is ticked, saves HideDictionaryTip.
 */
using MideRia.Properties;
using System;
using System.Windows;

namespace MideRia.Translate
{
    /// <summary>
    /// DictionayTutorial.xaml 的互動邏輯
    /// </summary>
    public partial class DictionayTutorial : Window
    {
        public DictionayTutorial()
        {
            InitializeComponent();
            // Subscribing to a static event keeps this window referenced until the closing handler
            // removes it.
            GlobalEvent.OnCloseApp += GlobalEvent_OnCloseApp;
        }

        void GlobalEvent_OnCloseApp(object sender, EventArgs e)
        {
            Close();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DictionayTutorial_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribing in Closing covers every way the window closes, including the app-wide
            // event itself.
            GlobalEvent.OnCloseApp -= GlobalEvent_OnCloseApp;
            // IsChecked is a nullable bool, so null counts as unchecked; the setting is only ever
            // set to true here, never cleared.
            if (chkDontShow.IsChecked == true)
            {
                Settings.Default.HideDictionaryTip = true;
                Settings.Default.Save();
            }
        }
    }
}
