using System;
using MideRia.Properties;

namespace MideRia.Tools
{
    /// <summary>
    /// Opens the user's mail program with a support mail that carries the system information.
    /// </summary>
    public static class MailToUtility
    {
        private const string SUPPORT_MAIL = "support@vendor.example";

        public static void SendSupportMail(bool includeLogFolder)
        {
            string body = SystemInfo.GetFullSystemInfo();
            string subject = Resources.TitleMessage + " " + SystemInfo.GetVersionInfo();
            Utility.GoURL("mailto:" + SUPPORT_MAIL + "?subject=" + Uri.EscapeDataString(subject) +
                          "&body=" + Uri.EscapeDataString(body));
        }
    }
}
