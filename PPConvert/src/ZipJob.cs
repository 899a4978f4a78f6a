using System.IO;
using System.IO.Compression;

namespace PPConvert
{
    /// <summary>
    /// The zip and unzip jobs of SelectedZipWindow, kept free of WPF types. A job is described by
    /// a ZipParamater; no password is set, as the callers name none.
    /// </summary>
    static class ZipJob
    {
        /// <summary>
        /// Converts every kind of data: user phrases, learning data and AI data.
        /// </summary>
        public static readonly LoadDll.ConvertParameter AllKinds = new LoadDll.ConvertParameter
        {
            IsUserPhraseConvert = true,
            IsLearnConvert = true,
            IsAIConvert = true,
        };

        /// <summary>
        /// Zipping stores each listed file that exists under its own file name in DestFilePath,
        /// replacing an older zip; unzipping extracts strUnzipSrc into the folder DestFilePath.
        /// </summary>
        public static void Run(ZipParamater param)
        {
            if (param.bZip)
            {
                using (FileStream stream = new FileStream(param.DestFilePath, FileMode.Create))
                using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (string[] strFiles in param.strZipSrc)
                    {
                        foreach (string strFile in strFiles)
                        {
                            if (File.Exists(strFile))
                            {
                                // The part after the last '\' or '/', as Path.GetFileName gives on
                                // Windows, since ConvertPath joins its paths with '\'.
                                zip.CreateEntryFromFile(strFile, strFile.Substring(strFile.LastIndexOfAny(new char[] { '\\', '/' }) + 1));
                            }
                        }
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(param.DestFilePath);
                using (ZipArchive zip = ZipFile.OpenRead(param.strUnzipSrc))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        // Joined as ConvertPath.SetSourceConvet joins the names it expects.
                        entry.ExtractToFile(param.DestFilePath + "\\" + entry.Name, true);
                    }
                }
            }
        }

        /// <summary>
        /// Zips, for each user MultiUserBackup listed, that user's files and the version file into
        /// the user's restore path.
        /// </summary>
        public static void Backup(ConvertPath convert)
        {
            convert.CreateVersionFile();
            for (int i = 0; i < convert.m_nMultiTargetCount; i++)
            {
                LoadDll.ConvertPathStruct st = convert.g_stMultiTarget[i];
                string[][] strFiles = new string[][]
                {
                    st.strAI_rec.Split('*'),
                    st.strLearn_lrn.Split('*'),
                    st.strLearn_Ink.Split('*'),
                    st.strUserPhrase_UserData.Split('*'),
                    st.strUserPhrase_DefaultDB.Split('*'),
                    st.strUserPhrase_RankDB.Split('*'),
                    new string[] { convert.m_strVersionFullPath },
                };
                Run(new ZipParamater(strFiles, null, convert.m_strMultiBackPath[i], null, true));
            }
            convert.DeleteVersionFile();
        }

        /// <summary>
        /// Unzips a backup into the Unzip folder, converts it into the current user's files and
        /// deletes the unzipped files.
        /// </summary>
        public static void Restore(ConvertPath convert, string strZipFile)
        {
            Run(new ZipParamater(null, strZipFile, convert.m_strImportDirectory, null, false));

            new LoadDll().ConvertALLData(ref convert.g_stSource, ref convert.g_stTarget, AllKinds);

            convert.DeleteUnzipFile();
        }
    }
}
