/*
 * Works out where the input-method data files live and builds the path sets that the converter in
 * LoadDll works on. Every lookup goes through GetPath, which asks PathManager.dll for a numbered
 * location and writes the answer into the shared static PathBuilder. The constructor fills three
 * path sets in a fixed order: the installed target files, the sources for the older 7.x layout,
 * and the import sources. The import sources reuse the target file names under the Unzip folder.
 * Each multi-file field holds a '*'-separated list, with the CHT path first and the CHS path
 * second. MultiUserBackup later copies the target file names into the folder of each user found
 * under the all-user data root.
 */
using System;
using System.Text;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;


namespace PPConvert
{
    public class ConvertPath
    {
        /// <summary>
        /// GetPath passes these numeric codes straight to PathManager.dll, so a value must not
        /// change unless the native side changes with it.
        /// </summary>
        private enum PathType
        {
            FOLDER_CURRENT_USER_DATA = 100,
            FOLDER_APP_PATH = 101,
            FOLDER_TEMP = 103,
            FOLDER_PRODUCT_ID_FOLDER = 105,
            FOLDER_ALL_USER_DATA = 106,
            FOLDER_PPRESTORE = 107,
            FOLDER_ALL_USER_TEMP = 108,

            //7.2x
            AI_CHT = 200,
            AI_CHS = 201,
            AI_JPN = 202,
            AI_KOR = 203,

            LEARN_STRING_CHT = 300,
            LEARN_STRING_INK_CHT = 301,
            LEARN_STRING_CHS = 302,
            LEARN_STRING_INK_CHS = 303,
            LEARN_STRING_JPN = 304,
            LEARN_STRING_INK_JPN = 305,
            LEARN_STRING_KOR = 306,
            LEARN_STRING_INK_KOR = 307,

            DEFAULT_PHRASE_CHT = 400,
            DEFAULT_PHRASE_CHS = 401,
            DEFAULT_PHRASE_JPN = 402,
            DEFAULT_PHRASE_KOR = 403,
            USER_PHRASE_CHT = 404,
            USER_PHRASE_CHS = 405,
            USER_PHRASE_JPN = 406,
            USER_PHRASE_KOR = 407,
            SELECTED_PHRASE_CHT = 408,
            SELECTED_PHRASE_CHS = 409,
            SELECTED_PHRASE_JPN = 410,
            SELECTED_PHRASE_KOR = 411,
            REMEMBER_PHRASE_CHT = 412,
            REMEMBER_PHRASE_CHS = 413,
            REMEMBER_PHRASE_JPN = 414,
            REMEMBER_PHRASE_KOR = 415,

            //7.2x Source Target
            ROOT_72 = 500,
            ROOT_7x_AI_CHT = 501,
            ROOT_7x_AI_CHS = 502,
            ROOT_7x_USER_PHRASE = 503,
            ROOT_7x_USER_PHRASE_UNI = 504,
            ROOT_7x_LEARN_STRING_CHT = 505,
            ROOT_7x_LEARN_STRING_CHS = 506,
            USER_SETTTING = 600,
            DEFAULT_USER_SETTING = 601,
            KEYBOARD_INI = 602,
        }

        /// <summary>
        /// Capacity of PathBuilder and of the ENGINE.INI read buffer, which matches the Win32
        /// MAX_PATH of 260 characters.
        /// </summary>
        public const int m_nMaxPath = 260;
        public const string m_strRestoreFileName = "CynoNorRestore.pdat";

        /// <summary>
        /// Path sets that are filled once by the constructor. The multi-file fields use the
        /// '*'-joined CHT*CHS form that ChangeDirectory splits again.
        /// </summary>
        public LoadDll.ConvertPathStruct g_stTarget;
        public LoadDll.ConvertPathStruct g_st7xConvet;
        public LoadDll.ConvertPathStruct g_stSource;

        /// <summary>
        /// Arrays filled by MultiUserBackup and indexed in step. Entry i of each array belongs to
        /// the user folder m_strMultiUsereName[i], and m_nMultiTargetCount holds their shared
        /// length.
        /// </summary>
        public LoadDll.ConvertPathStruct[] g_stMultiTarget;
        public string[] m_strMultiUsereName;
        public int m_nMultiTargetCount;
        public string[] m_strMultiBackPath;
        public LoadDll.ConvertPathStruct[] g_stMultiSource;

        public string m_strRestorePath   = "";
        public string m_strVersionFullPath = "";
        public string m_strImportDirectory;
        /// <summary>
        /// When this is empty, lookups use the plain PathManager exports. When it is not empty,
        /// they use the *WithPath variants with this config path.
        /// </summary>
        public string m_strCfgPath = "";

        /// <summary>
        /// The builder is static, so each new ConvertPath replaces the buffer that every instance's
        /// GetPath and GetVersion write into.
        /// </summary>
        public static StringBuilder PathBuilder;

        public enum TypeID
        {
            EZGO = 0,
            EZGOGB = 1,
        }

        [DllImport("PathManager.dll", CharSet = CharSet.Unicode)]
        public static extern void GetFullPath(int nPathType, StringBuilder strPath);

        [DllImport("PathManager.dll", CharSet = CharSet.Unicode)]
        public static extern void GetCYNONORVersion(StringBuilder lpVersion);

        [DllImport("PathManager.dll", CharSet = CharSet.Unicode)]
        static extern int GetFullPathWithPath(int pathType, StringBuilder sbPath, string strCfgPath);

        [DllImport("PathManager.dll", CharSet = CharSet.Unicode)]
        static extern int GetCYNONORVersionWithPath(StringBuilder sbPath, string strCfgPath);

        private void Log(string str)
        {
        }

        /// <summary>
        /// Picks the native export from m_strCfgPath and copies the buffer into Result with
        /// ToString, so the next lookup can reuse PathBuilder without changing an earlier result.
        /// </summary>
        public void GetPath(int nPathType, ref string Result)
        {
            if (m_strCfgPath.Length > 0)
            {
                GetFullPathWithPath(nPathType, PathBuilder, m_strCfgPath);
            }
            else
            {
                GetFullPath(nPathType, PathBuilder);
            }

            Result = PathBuilder.ToString();

            Log(m_strCfgPath);
            Log(Result);
        }

        /// <summary>
        /// Chooses between the two native exports in the same way as GetPath, but reads the product
        /// version string instead of a path.
        /// </summary>
        public void GetVersion(ref string Result)
        {
            if (m_strCfgPath.Length > 0)
            {
                GetCYNONORVersionWithPath(PathBuilder, m_strCfgPath);
            }
            else
            {
                GetCYNONORVersion(PathBuilder);
            }

            Result = PathBuilder.ToString();

            Log(m_strCfgPath);
            Log(Result);
        }

        /// <summary>
        /// Later steps depend on earlier ones, so the order matters: the builder must exist before
        /// any lookup, and m_strImportDirectory must be set before SetSourceConvet moves file names
        /// under it.
        /// </summary>
        public ConvertPath(TypeID id, String cfgPath)
        {
            PathBuilder = new StringBuilder(m_nMaxPath);

            // Assigned before the first lookup, so the restore and temp paths honour the config
            // path as the Set*Convet calls and MultiUserBackup do.
            m_strCfgPath = cfgPath;

            String strTemp = "";
            GetPath((int)PathType.FOLDER_PPRESTORE, ref strTemp);
            // Each Windows user gets a folder under the restore root, e.g.
            // "<restore>\alice\CynoNorRestore.pdat".
            m_strRestorePath = strTemp + "\\" + Environment.UserName + "\\" + m_strRestoreFileName;

            // A single temp-folder lookup gives two derived locations: "<temp>\Version.txt" and
            // the "<temp>\Unzip" import folder.
            GetPath((int)PathType.FOLDER_TEMP, ref m_strImportDirectory);
            m_strVersionFullPath = m_strImportDirectory + "\\Version.txt";
            m_strImportDirectory += "\\Unzip";

            // g_stTarget must be filled before SetSourceConvet, because the source paths are built
            // from the target file names.
            SetTargetConvet(ref g_stTarget);
            Set7xSourceConvet(id, ref g_st7xConvet);
            SetSourceConvet();
        }

        /// <summary>
        /// Writes the version only when Version.txt is missing. An existing file is kept as it is,
        /// even if its contents differ from the current version.
        /// </summary>
        public void CreateVersionFile()
        {
            String strVersion = "";

            GetVersion(ref strVersion);

            if (!File.Exists(m_strVersionFullPath))
            {
                string path = Path.GetDirectoryName(m_strVersionFullPath);
 
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                
                StreamWriter sw = File.CreateText(m_strVersionFullPath);
                sw.Write(strVersion);
                sw.Close();
            }
        }

        public void DeleteVersionFile()
        {
            if (File.Exists(m_strVersionFullPath))
            {
                File.Delete(m_strVersionFullPath);
            }
        }

        /// <summary>
        /// Deletes the Unzip folder recursively, together with everything extracted into it.
        /// </summary>
        public void DeleteUnzipFile()
        {
            if (Directory.Exists(m_strImportDirectory))
            {
                Directory.Delete(m_strImportDirectory, true);
            }
        }

        /// <summary>
        /// The fields are appended with +=, so this expects a struct whose fields are still null; a
        /// null field concatenated with a string gives just that string. Calling it twice on the
        /// same struct would append a second set.
        /// </summary>
        public void SetTargetConvet(ref LoadDll.ConvertPathStruct stConvert)
        {
            string strAI_rec;
            string strLearn_lrn;
            string strLearn_Ink;
            string strTemp;

            strAI_rec = "";
            strLearn_lrn = "";
            strLearn_Ink = "";
            strTemp = "";

            // The backup directory is the plain temp folder, with no '*' list. ChangeDirectory
            // never copies this field, and neither does strUserPhrase_DefaultDB outside
            // MultiUserBackup.
            GetPath((int)PathType.FOLDER_TEMP, ref strTemp);
            stConvert.strBackupDirectory = strTemp;


            // Each pair yields "<CHT path>*<CHS path>", and consumers rely on that order when they
            // split on '*'.
            GetPath((int)PathType.AI_CHT, ref strAI_rec);
            stConvert.strAI_rec += strAI_rec + "*";

            GetPath((int)PathType.AI_CHS, ref strAI_rec);
            stConvert.strAI_rec += strAI_rec;


            GetPath((int)PathType.LEARN_STRING_CHT, ref strLearn_lrn);
            stConvert.strLearn_lrn += strLearn_lrn + "*";

            GetPath((int)PathType.LEARN_STRING_CHS, ref strLearn_lrn);
            stConvert.strLearn_lrn += strLearn_lrn;


            GetPath((int)PathType.LEARN_STRING_INK_CHT, ref strLearn_Ink);
            stConvert.strLearn_Ink += strLearn_Ink + "*";

            GetPath((int)PathType.LEARN_STRING_INK_CHS, ref strLearn_Ink);
            stConvert.strLearn_Ink += strLearn_Ink;

            GetPath((int)PathType.DEFAULT_PHRASE_CHT, ref strTemp);
            stConvert.strUserPhrase_DefaultDB += strTemp + "*";

            GetPath((int)PathType.DEFAULT_PHRASE_CHS, ref strTemp);
            stConvert.strUserPhrase_DefaultDB += strTemp;

            GetPath((int)PathType.SELECTED_PHRASE_CHT, ref strTemp);
            stConvert.strUserPhrase_RankDB += strTemp + "*";

            GetPath((int)PathType.SELECTED_PHRASE_CHS, ref strTemp);
            stConvert.strUserPhrase_RankDB += strTemp;


            GetPath((int)PathType.USER_PHRASE_CHT, ref strTemp);
            stConvert.strUserPhrase_UserData += strTemp + "*";

            GetPath((int)PathType.USER_PHRASE_CHS, ref strTemp);
            stConvert.strUserPhrase_UserData += strTemp;
        }

        /// <summary>
        /// Keeps only the file name from each ROOT_7x_* lookup and joins it to the ROOT_72 folder.
        /// For example, a root of "R" and a lookup ending in "a.rec" give "R\a.rec".
        /// </summary>
        public void Set7xSourceConvet(TypeID id, ref LoadDll.ConvertPathStruct stConvert)
        {
            string strPath_Root = "";
            string strPath_Source = "";

            GetPath((int)PathType.ROOT_72, ref strPath_Root);
            GetPath((int)PathType.ROOT_7x_AI_CHT, ref strPath_Source);
            strPath_Source = Path.GetFileName(strPath_Source);
            strPath_Source = strPath_Root + "\\" + strPath_Source;
            stConvert.strAI_rec += strPath_Source + "*";

            GetPath((int)PathType.ROOT_7x_AI_CHS, ref strPath_Source);
            strPath_Source = Path.GetFileName(strPath_Source);
            strPath_Source = strPath_Root + "\\" + strPath_Source;
            stConvert.strAI_rec += strPath_Source;

            GetPath((int)PathType.ROOT_7x_LEARN_STRING_CHT, ref strPath_Source);
            strPath_Source = Path.GetFileName(strPath_Source);
            strPath_Source = strPath_Root + "\\" + strPath_Source;
            stConvert.strLearn_lrn += strPath_Source + "*";

            GetPath((int)PathType.ROOT_7x_LEARN_STRING_CHS, ref strPath_Source);
            strPath_Source = Path.GetFileName(strPath_Source);
            strPath_Source = strPath_Root + "\\" + strPath_Source;
            stConvert.strLearn_lrn += strPath_Source;

            string strRootConfigPath;
            strRootConfigPath = strPath_Root + "\\ENGINE.INI";

            StringBuilder strReadText7x = new StringBuilder(m_nMaxPath);

            // Reads [PhraseUNI] UserFile from "<root>\ENGINE.INI", with a null default. A missing
            // file or key leaves the buffer empty.
            win32api.GetPrivateProfileString("PhraseUNI", "UserFile", null, strReadText7x, m_nMaxPath, strRootConfigPath);

            // The path from the ini file is used only when the file it names exists. Otherwise the
            // user phrase path falls back to the ROOT_7x_USER_PHRASE file name under the root.
            if (strReadText7x != null && strReadText7x.Length > 0 && File.Exists(strReadText7x.ToString()))
            {
                stConvert.strUserPhrase_UserData += strReadText7x;
            }
            else
            {
                GetPath((int)PathType.ROOT_7x_USER_PHRASE, ref strPath_Source);
                strPath_Source = Path.GetFileName(strPath_Source);
                strPath_Source = strPath_Root + "\\" + strPath_Source;
                stConvert.strUserPhrase_UserData += strPath_Source;
            }

            // For EZGOGB, each occurrence of "EZGO_USER" in the three source fields becomes
            // "EZGOGB_USER". This covers both entries of every '*' list.
            if (id == TypeID.EZGOGB)
            {
                stConvert.strAI_rec = stConvert.strAI_rec.Replace("EZGO_USER", "EZGOGB_USER");
                stConvert.strLearn_lrn = stConvert.strLearn_lrn.Replace("EZGO_USER", "EZGOGB_USER");
                stConvert.strUserPhrase_UserData = stConvert.strUserPhrase_UserData.Replace("EZGO_USER", "EZGOGB_USER");
            }
        }

        public bool CheckRestoreExist()
        {
            return File.Exists(m_strRestorePath);
        }

        /// <summary>
        /// Returns true as soon as any single split path exists, checking AI, then learn, then user
        /// phrase. It returns false only when none of them exist.
        /// </summary>
        public bool Check7xExist()
        {
            string[][] strSrcArray = new string[3][];
            strSrcArray[0] = g_st7xConvet.strAI_rec.Split('*');
            strSrcArray[1] = g_st7xConvet.strLearn_lrn.Split('*');
            strSrcArray[2] = g_st7xConvet.strUserPhrase_UserData.Split('*');

            foreach(var array in strSrcArray)
            {
                foreach (var item in array)
                {
                    if (File.Exists(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Each subfolder of the all-user data root counts as one user. The method needs the
        /// g_stTarget that the constructor filled, because it moves those file names into each user
        /// folder.
        /// </summary>
        public void MultiUserBackup()
        {
            String strRoot       = "";
            String strDirectory  = "";
            String strBackupPath = "";

            GetPath((int)PathType.FOLDER_ALL_USER_DATA, ref strRoot);
            GetPath((int)PathType.FOLDER_PPRESTORE, ref strDirectory);
            GetPath((int)PathType.FOLDER_ALL_USER_TEMP, ref strBackupPath);

            // With no subfolders, the count is zero, the arrays are empty, and the loop does not
            // run.
            String[] strUserArray = Directory.GetDirectories(strRoot);

            int nArrayCount = strUserArray.Length;

            m_nMultiTargetCount = strUserArray.Length;

            m_strMultiUsereName = new String[nArrayCount];

            g_stMultiTarget = new LoadDll.ConvertPathStruct[nArrayCount];

            g_stMultiSource = new LoadDll.ConvertPathStruct[nArrayCount];

            m_strMultiBackPath = new String[nArrayCount];

            for (int i = 0; i < nArrayCount; i++)
            {
                string strFileName = Path.GetFileName(strUserArray[i]);
                m_strMultiUsereName[i] = strFileName;

                string strDestPath = strDirectory + "\\" + strFileName;

                // For example, target "X\a.rec*X\b.rec" and user folder "D\bob" give
                // "D\bob\a.rec*D\bob\b.rec".
                ChangeDirectory(strUserArray[i], g_stTarget.strAI_rec, ref g_stMultiTarget[i].strAI_rec);
                ChangeDirectory(strUserArray[i], g_stTarget.strLearn_lrn, ref g_stMultiTarget[i].strLearn_lrn);
                ChangeDirectory(strUserArray[i], g_stTarget.strLearn_Ink, ref g_stMultiTarget[i].strLearn_Ink);
                ChangeDirectory(strUserArray[i], g_stTarget.strUserPhrase_UserData, ref g_stMultiTarget[i].strUserPhrase_UserData);
                ChangeDirectory(strUserArray[i], g_stTarget.strUserPhrase_RankDB, ref g_stMultiTarget[i].strUserPhrase_RankDB);
                // The default phrase database is shared by all users, so it is copied unchanged
                // instead of being moved into the user folder.
                g_stMultiTarget[i].strUserPhrase_DefaultDB = g_stTarget.strUserPhrase_DefaultDB;

                if (!Directory.Exists(strDestPath))
                {
                    Directory.CreateDirectory(strDestPath);
                }

                // Each user's restore file lives at "<restore>\<folder name>\CynoNorRestore.pdat",
                // and the folder is created first if it is missing.
                m_strMultiBackPath[i] = strDestPath + "\\" + m_strRestoreFileName;
            }
        }

        /// <summary>
        /// Points the import source at the Unzip folder, using the same file names as the target.
        /// strBackupDirectory and strUserPhrase_DefaultDB in g_stSource are not set here.
        /// </summary>
        public void SetSourceConvet()
        {
            ChangeDirectory(m_strImportDirectory, g_stTarget.strAI_rec, ref g_stSource.strAI_rec);
            ChangeDirectory(m_strImportDirectory, g_stTarget.strLearn_lrn, ref g_stSource.strLearn_lrn);
            ChangeDirectory(m_strImportDirectory, g_stTarget.strLearn_Ink, ref g_stSource.strLearn_Ink);
            ChangeDirectory(m_strImportDirectory, g_stTarget.strUserPhrase_UserData, ref g_stSource.strUserPhrase_UserData);
            ChangeDirectory(m_strImportDirectory, g_stTarget.strUserPhrase_RankDB, ref g_stSource.strUserPhrase_RankDB);
        }

        /// <summary>
        /// Splits strSrcpath on '*', keeps each file name, joins it to strDirectory and rebuilds
        /// the '*' list. For example, "C:\t\a.dat*C:\t\b.dat" with "U" gives "U\a.dat*U\b.dat". An
        /// empty strSrcpath gives "U\", and a null one throws.
        /// </summary>
        public void ChangeDirectory(String strDirectory, String strSrcpath, ref String Destpath)
        {
            Destpath = "";
            string[] strSrcArry = strSrcpath.Split('*');
            for (int i = 0; i < strSrcArry.Length; i++)
            {
                Destpath += strDirectory + "\\" + Path.GetFileName(strSrcArry[i]);
                if (i < (strSrcArry.Length - 1))
                {
                    Destpath += "*";
                }
            }
        }
    }
}
