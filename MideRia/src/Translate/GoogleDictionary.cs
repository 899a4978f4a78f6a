/*
 * Maps language codes to the numeric ids the native dictionary library works with, and declares
 * that library's entry points. GetGoogleDictId turns a language code into its 1-based position in
 * GoogleDictList. GetUiLangId turns a UI culture name into a UI id from 1 to 9. The declared
 * native functions take the source language, the destination language and the UI language as ints,
 * and return their text through unmanaged pointers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MideRia.Translate
{
    class GoogleDictionary
    {

        static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("TELBENOR2Dictionary", level, log);
        }

        //TELBENOR2Dictionary.dll
        private const string dllpath = "TELBENOR/TELBENOR2Dictionary.dll";


        /// <summary>
        /// Each code's id is its position plus one, so inserting or reordering entries changes the
        /// ids of every later code.
        /// </summary>
        public static readonly List<string> GoogleDictList = new List<string>
        {
            "ar","bg","ca","zh-CN","zh-TW","cs","da","nl","en","et", "fi","fr","de","el","ht","he", "hi","hu","id","it","ja","ko", "lv","lt","no","pl","pt","ro", "ru","sk","sl","es","sv","th", "tr","uk","vi","hr","af","sq", "be","gl","is","ga","mk","ms", "mt","sr","sw", "cy","az","eu","ceb","co","fil","haw","kk","mi","hmn","sm","gd","sn","so","tg","uz","zu", "la"
        };

        /// <summary>
        /// The match ignores case: "ZH-cn" matches "zh-CN" at index 3 and returns 4, while a code
        /// not in the list returns -1.
        /// </summary>
        public static int GetGoogleDictId(string langCode)
        {
            for (int Index = 0; Index < GoogleDictList.Count; Index++)
            {
                if (string.Equals(langCode, GoogleDictList[Index], StringComparison.InvariantCultureIgnoreCase))
                    return Index + 1;
            }
            return -1;
        }

        /// <summary>
        /// Only exact lowercase names match; "ZH-TW" or any unlisted name falls to the default and
        /// returns 1, the same id as "en-us".
        /// </summary>
        public static int GetUiLangId(string langCode)
        {
            switch (langCode)
            {
                case "en-us": return 1;
                case "zh-cn": return 2;
                case "zh-tw": return 3;
                case "ja-jp": return 4;
                case "ko-kr": return 5;
                case "fr-fr": return 6;
                case "de-de": return 7;
                case "it-it": return 8;
                case "es-es": return 9;
                default: return 1;
            }
        }

        public const int PPTRANSLATION_MOST_CHARACTERS_SUPPORT = 0X800A;

        [DllImport(dllpath, EntryPoint = "PPDictionary_Initialize", CallingConvention = CallingConvention.StdCall)]
        private static extern int PPDictionary_Initialize();

        [DllImport(dllpath, EntryPoint = "PPDictionary_UnInitialize", CallingConvention = CallingConvention.StdCall)]
        private static extern void PPDictionary_UnInitialize();

        [DllImport(dllpath, EntryPoint = "PPDictionary_IsValidDictionary", CallingConvention = CallingConvention.StdCall)]
        private static extern bool PPDictionary_IsValidDictionary(int srcLang, int dstLang);

        [DllImport(dllpath, EntryPoint = "PPDictionary_GetDictionaryResult", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int PPDictionary_GetDictionaryResult(int srcLang, int dstLang, int uiLang, String /*[In] LPCTSTR*/ pSrcText, /*[Out] LPTSTR* */ ref IntPtr pResultText, /*[Out] LPTSTR* */ref IntPtr pCopyright);

        [DllImport(dllpath, EntryPoint = "PPDictionary_FreeDictionaryResult", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPDictionary_FreeDictionaryResult(ref IntPtr pResultText, ref IntPtr pCopyright);
    }
}
