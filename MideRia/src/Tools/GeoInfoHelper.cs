using System;
using System.Globalization;

namespace MideRia.Tools
{
    /// <summary>
    /// Where the user is, read once at start-up (SplashScreeWin) and kept for later readers.
    /// </summary>
    public static class GeoInfoHelper
    {
        public static bool IsChina { get; private set; }

        /// <summary>
        /// Takes the region of the system's regional format. A format with no region counts as
        /// outside China.
        /// </summary>
        public static void GetGeoInformation()
        {
            try
            {
                IsChina = new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName == "CN";
            }
            catch (ArgumentException)
            {
                IsChina = false;
            }
            Logger.WriteLog("GeoInfo", LOG_LEVEL.LL_NORMAL_LOG, "GetGeoInformation() IsChina=" + IsChina);
        }
    }
}
