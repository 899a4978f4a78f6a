/*
 * Wraps a native DLL through P/Invoke to register this application and send text strings. Init
 * registers with a fixed app id and stores the returned service id in a static field. SendWord and
 * Uninit both use that id, so Init must succeed first. Uninit resets the id to 0.
 */
using System;
using System.Text;

namespace MideRia
{
    /// <summary>
    /// Helper class to interop PPSendWord dll.
    /// </summary>
    static class TextSender
    {
        /// <summary>
        /// return value = 1  : success
        /// </summary>
        private const int RTN_SWMG_SUCCESS = 1;

        /// <summary>
        /// return value = 0x0C000000 : operation failed
        /// </summary>
        private const int RTN_SWMG_FAIL = 0x0C000000;

        /// <summary>
        /// return value = 0x0B FFFFFF  : incorrect parameter (AppID) 
        /// </summary>
        private const int RTN_SWMG_PARAM = 0x0BFFFFFF;

        private const string PPSendWord_Path = @"PPSW\PPSendWordMG.dll";

        /// <summary>
        /// Filled by SWMG_Init through its ref parameter; 0 marks the not-registered state that
        /// Uninit checks.
        /// </summary>
        static uint serviceID;

        [System.Runtime.InteropServices.DllImportAttribute("PPSW\\PPSendWordMG.dll", EntryPoint = "SWMG_Init", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern int SWMG_Init(ref uint pdwServiceID, System.Text.StringBuilder szAppID, bool enableLog);

        [System.Runtime.InteropServices.DllImportAttribute("PPSW\\PPSendWordMG.dll", EntryPoint = "SWMG_UnInit")]
        static extern int SWMG_UnInit(uint dwServiceID);

        [System.Runtime.InteropServices.DllImportAttribute("PPSW\\PPSendWordMG.dll", EntryPoint = "SWMG_Send")]
        static extern int SWMG_Send(uint dwServiceID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string lpszwData, uint uSize, bool bTail);

        [System.Runtime.InteropServices.DllImportAttribute("PPSW\\PPSendWordMG.dll", EntryPoint = "SWMG_GetVer")]
        static extern bool SWMG_GetVer([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] System.Text.StringBuilder pszVersion);

        /// <summary>
        /// Native logging is enabled only when the configured level is more verbose than
        /// LL_SUB_FUNC. Any return value other than the success code, including the fail and
        /// parameter codes, gives false.
        /// </summary>
        public static bool Init()
        {
            bool enableLog = Logger.GetLogLevel() > LOG_LEVEL.LL_SUB_FUNC;
            var lpszAppID = new StringBuilder(260);
            lpszAppID.Append("ViaTalk2");
            var ret = SWMG_Init(ref serviceID, lpszAppID, enableLog);
            return ret == RTN_SWMG_SUCCESS;
        }

        public static void Uninit()
        {
            if (serviceID == 0)
                return;
            SWMG_UnInit(serviceID);
            serviceID = 0;
        }

        /// <summary>
        /// The boolean result of SWMG_GetVer is not checked, so a failed call returns whatever the
        /// 260-character buffer holds.
        /// </summary>
        public static string GetVersion()
        {
            var szversion = new StringBuilder(260);
            SWMG_GetVer(szversion);
            return szversion.ToString();
        }

        /// <summary>
        /// Carriage returns are stripped before sending, so "a\r\nb" becomes "a\nb" and its length
        /// of 3 UTF-16 characters is passed as the size. Null or empty input sends nothing.
        /// </summary>
        public static void SendWord(string inputStrSend)
        {
            if (string.IsNullOrEmpty(inputStrSend))
                return;
            inputStrSend = inputStrSend.Replace("\r", string.Empty);
            bool bTail = true;
            SWMG_Send(serviceID, inputStrSend, (uint)inputStrSend.Length, bTail);
        }
    }
}
