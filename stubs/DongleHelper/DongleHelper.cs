// Stand-in for the USB dongle helper, a device that cannot be had here. Only the member
// SplashScreeWin calls: the app runs from the dongle, so its save folder is the folder the app
// runs from. Compiled into MideRia.
using System;

namespace MideRia.Tools
{
    public static class DongleHelper
    {
        public static string GetUsbSavePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
