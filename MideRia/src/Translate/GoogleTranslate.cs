/*
 * Declares the native translation library's entry points and maps language codes to the ids they
 * take. GetPPTranslateId lowercases a code and looks it up in a fixed table of ids from 1 to 77,
 * where some codes share an id. GetUiLangId maps a UI culture name to an id from 1 to 9. These ids
 * differ from GoogleDictionary.GetGoogleDictId: "en" is 13 here but 9 there, so the two numberings
 * can't be swapped.
 */
using System;
using System.Runtime.InteropServices;

namespace MideRia.Translate
{
    static class GoogleTranslate
    {
        // Translation DLL
        private const string TRANSLATE_DLL = "TELBENOR/TELBENOR2Translation.dll";

        // Google Translation
        public const int PPTRANSLATION_MOST_CHARACTERS_SUPPORT = 0X800A;

        /// <summary>
        /// bDumpLog is passed straight through to PPTranslation_Initialize.
        /// </summary>
        [DllImport(TRANSLATE_DLL, EntryPoint = "PPTranslation_Initialize", CallingConvention = CallingConvention.StdCall)]
        private static extern void PPTranslation_Initialize(bool bDumpLog);

        [DllImport(TRANSLATE_DLL, EntryPoint = "PPTranslation_UnInitialize", CallingConvention = CallingConvention.StdCall)]
        private static extern void PPTranslation_UnInitialize();

        [DllImport(TRANSLATE_DLL, EntryPoint = "PPTranslation_IsValidTranslation", CallingConvention = CallingConvention.StdCall)]
        private static extern bool PPTranslation_IsValidTranslation(int srcLang, int dstLang);

        [DllImport(TRANSLATE_DLL, EntryPoint = "PPTranslation_GetTranslateResult", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int PPTranslation_GetTranslateResult(int srcLang, int dstLang, int uiLang, String /*[In] LPCTSTR*/ pSrcText, /*[Out] LPTSTR* */ ref IntPtr pResultText, /*[Out] LPTSTR* */ ref IntPtr pCopyright);

        [DllImport(TRANSLATE_DLL, EntryPoint = "PPTranslation_FreeTranslateResult", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern void PPTranslation_FreeTranslateResult(ref IntPtr pResultText, ref IntPtr pCopyright);

        /// <summary>
        /// A null code returns -1 before ToLower is reached, so callers get the same result as for
        /// an unknown code rather than an exception.
        /// </summary>
        public static int GetPPTranslateId(string langCode)
        {
            if (langCode == null)
                return -1;

            // Lowercasing makes the lookup ignore case: "ZH-TW" becomes "zh-tw" and returns 8.
            switch (langCode.ToLower())
            {
                case "af": return 1;
                case "sq": return 2;
                case "ar": return 3;
                case "be": return 4;
                case "bg": return 5;
                case "ca": return 6;
                case "zh-cn": return 7;
                case "zh-tw": return 8;
                // zh-hk is listed with the other Chinese codes, but its id is 77, after every
                // other code in the table.
                case "zh-hk": return 77;
                case "hr": return 9;
                case "cs": return 10;
                case "da": return 11;
                case "nl": return 12;
                case "en": return 13;
                case "et": return 14;
                // Both spellings map to one id, so "tl" and "fil" each return 15; the he/iw and
                // jv/jw pairs work the same way.
                case "tl":
                case "fil":
                    return 15;
                case "fi": return 16;
                case "fr": return 17;
                case "gl": return 18;
                case "de": return 19;
                case "el": return 20;
                case "he":
                case "iw":
                    return 21;
                case "hi": return 22;
                case "hu": return 23;
                case "is": return 24;
                case "id": return 25;
                case "ga": return 26;
                case "it": return 27;
                case "ja": return 28;
                case "ko": return 29;
                case "lv": return 30;
                case "lt": return 31;
                case "mk": return 32;
                case "ms": return 33;
                case "mt": return 34;
                case "no": return 35;
                case "fa": return 36;
                case "pl": return 37;
                case "pt": return 38;
                case "ro": return 39;
                case "ru": return 40;
                case "sr": return 41;
                case "sk": return 42;
                case "sl": return 43;
                case "es": return 44;
                case "sw": return 45;
                case "sv": return 46;
                case "th": return 47;
                case "tr": return 48;
                case "uk": return 49;
                case "vi": return 50;
                case "cy": return 51;
                case "yi": return 52;
                case "hy": return 53;
                case "az": return 54;
                case "eu": return 55;
                case "bn": return 56;
                case "bs": return 57;
                case "ceb": return 58;
                case "eo": return 59;
                case "ka": return 60;
                case "gu": return 61;
                case "ht": return 62;
                case "hmn": return 63;
                case "jv":
                case "jw":
                    return 64;
                case "kn": return 65;
                case "km": return 66;
                case "lo": return 67;
                case "la": return 68;
                case "mr": return 69;
                case "ta": return 70;
                case "te": return 71;
                case "ur": return 72;
                case "ne": return 73;
                case "uz": return 74;
                case "co": return 75;
                case "ps": return 76;

                // Any unlisted code, such as "pt-br", returns -1.
                default: return -1;
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive, unlike GetPPTranslateId, so "ZH-TW" hits the
        /// default and returns 1 instead of 3.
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

        private static readonly object translate_lock = new object();
    }
}
