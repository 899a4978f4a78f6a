namespace MideRia.Tools
{
    /// <summary>
    /// App identity sent to the server. Callers set the fields they need at startup.
    /// </summary>
    public class AppInfo
    {
        public string USER_ID { get; set; } = "9900000001";

        public string PRODUCT_NAME { get; set; } = "voice-writer";

        public string PLATFORM { get; set; } = "WINDOWS";

        public string PRODUCT_VERSION { get; set; } = "1.0.0";

        /// <summary>
        /// With the defaults this gives "USER_ID=9900000001 PRODUCT_NAME=voice-writer
        /// PLATFORM=WINDOWS PRODUCT_VERSION=1.0.0".
        /// </summary>
        public override string ToString()
        {
            return "USER_ID=" + USER_ID + " PRODUCT_NAME=" + PRODUCT_NAME +
                   " PLATFORM=" + PLATFORM + " PRODUCT_VERSION=" + PRODUCT_VERSION;
        }
    }
}
