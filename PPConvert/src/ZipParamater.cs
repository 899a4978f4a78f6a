/*
 * Holds one ZipJob.Run job. When bZip is set, the files in strZipSrc are zipped into the file
 * DestFilePath; otherwise the zip strUnzipSrc is extracted into the folder DestFilePath.
 */
namespace PPConvert
{
    class ZipParamater
    {
        public string[][] strZipSrc { get; set; }
        public string strUnzipSrc { get; set; }
        public string DestFilePath { get; set; }
        public string Password { get; set; }
        public bool bZip { get; set; }

        /// <summary>
        /// The unzip source comes second, ahead of the destination, and callers pass null for the
        /// source their mode does not use.
        /// </summary>
        public ZipParamater(string[][] strZipSource, string strUnZipSource, string strDestFilePath, string strPassword, bool IsZip)
        {
            strZipSrc = strZipSource;
            DestFilePath = strDestFilePath;
            Password = strPassword;
            bZip = IsZip;
            strUnzipSrc = strUnZipSource;
        }
    }
}
