/*
 * Shows the product version, the protocol version and a clickable product link, and closes itself
 * from the OK button or from the application-wide close event. The mail button starts a support
 * mail through MailToUtility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using MideRia.Tools;

namespace MideRia
{
    /// <summary>
    /// AboutWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            // Subscribes so the window closes itself when the application shuts down, until the
            // window has closed.
            GlobalEvent.OnCloseApp += GlobalEvent_OnCloseApp;
            Closed += (s, e) => GlobalEvent.OnCloseApp -= GlobalEvent_OnCloseApp;
            tbVersion.Text = SystemInfo.GetVersionInfo();
            tbProtocalVersion.Text = Properties.Resources.ProtocalVersion + @": " + Utility.VIATALK2_PROTOCOL_VERSION;

            // The product URL has to be absolute, because new Uri(url) throws on a relative or
            // malformed string, and the window would then fail to construct.
            var url = SystemInfo.GetProductUrl();
            var run = new Run(url);
            var hp = new Hyperlink(run) { NavigateUri = new Uri(url) };
            hp.RequestNavigate += Hp_RequestNavigate;
            tbUrl.Inlines.Add(hp);
        }

        private void Hp_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opening is passed to Utility.GoURL with this window as owner, because a Hyperlink in
            // a plain Window does not navigate by itself.
            Utility.GoURL(e.Uri.AbsoluteUri, this);
        }

        private void GlobalEvent_OnCloseApp(object sender, EventArgs e)
        {
            Close();
        }

        private void BtnSendMail_OnClick(object sender, RoutedEventArgs e)
        {
            MailToUtility.SendSupportMail(false);
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AboutWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
