/*
 * Wraps ConvertComponent.dll: it opens a converter service when constructed, runs one conversion
 * between a source and a target path set, and closes the service when finalized. The service id is
 * static, so all LoadDll instances share one id.
 */
using System;
using System.Runtime.InteropServices;

namespace PPConvert
{
    public class LoadDll
    {
        public const Int32 m_nMAX_PHRASE_LENGTH = 200;
        public const Int32 m_nRTN_SUCCESS = 1;
        public const Int32 m_nCODE_LENGTH = 10;

        public static uint m_dwServiceID = 0;

        /// <summary>
        /// The layout is sequential, so the field order must match the native struct. With
        /// CharSet.Unicode, each string marshals as a wide-character pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ConvertPathStruct
        {
            public string strBackupDirectory;

            public string strLearn_lrn;
            public string strLearn_Ink;

            public string strUserPhrase_UserData;
            public string strUserPhrase_DefaultDB;
            public string strUserPhrase_RankDB;

            public string strAI_rec;
        }


        /// <summary>
        /// Passed by value. Each bool is marshalled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ConvertParameter
        {
            public bool IsUserPhraseConvert;
            public bool IsLearnConvert;
            public bool IsAIConvert;
            public bool IsAppend;
            public Int32 nConvertModel;
            public bool IsProgressBar;
        }


        [DllImport("ConvertComponent.dll", SetLastError = true)]
        public static extern int InitConvertInstance(ref uint dwServiceID);

        [DllImport("ConvertComponent.dll", SetLastError = true)]
        public static extern int ConvertALLFormat(uint dwServiceID, ref ConvertPathStruct pstSourceConvertPath, ref ConvertPathStruct pstTargetConvertPath, ConvertParameter stParameter);

        [DllImport("ConvertComponent.dll", SetLastError = true)]
        public static extern int UninConvert(ref uint pdwServiceID);

        public LoadDll()
        {
            // Failures to load or call the DLL, such as DllNotFoundException, are caught and
            // logged instead of being thrown out of the constructor.
            try
            {
                InitConvertInstance(ref m_dwServiceID);
            }
            catch (Exception err)
            {
                WriteDebug(err.Message);
            }
        }

        /// <summary>
        /// Throws when the converter reports a failure, so callers take their error path.
        /// </summary>
        public void ConvertALLData(ref ConvertPathStruct pstSourceConvertPath, ref ConvertPathStruct pstTargetConvertPath, ConvertParameter stParameter)
        {
            // Both path sets go by ref and use the shared service id from the constructor.
            // ErrorCode holds any result other than 1, such as 0 or a negative code.
            int nResult = ConvertALLFormat(m_dwServiceID, ref pstSourceConvertPath, ref pstTargetConvertPath, stParameter);
            if (nResult != m_nRTN_SUCCESS)
            {
                throw new ExternalException("ConvertALLFormat failed: " + nResult, nResult);
            }
        }

        /// <summary>
        /// Kept in its own method so the constructor and finalizer load no WPF type until an
        /// error is actually logged.
        /// </summary>
        static void WriteDebug(string str)
        {
            ((App)System.Windows.Application.Current).m_cDebug.WriteLine(str);
        }

        /// <summary>
        /// Runs on the finalizer thread at some time after the object becomes unreachable. It
        /// releases the static id even though other instances may share it.
        /// </summary>
        ~LoadDll()
        {
            try
            {
                UninConvert(ref m_dwServiceID);
            }
            catch (Exception err)
            {
                WriteDebug(err.Message);
            }
        }
    }
}
