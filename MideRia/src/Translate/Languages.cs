using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using LLMTasksHelper;
using MideRia.Properties;

namespace MideRia.Translate
{
    /// <summary>
    /// Scan languages of the pen: language codes (the values of PPLangID) to the pen's OCR ids and
    /// back, and codes to their display names in LangNames.
    /// </summary>
    public static class Languages
    {
        /// <summary>
        /// One OCR language of the pen. Region is the tag of the pen's region pack
        /// (LangNames IDS_TRAN_REGION_&lt;Region&gt; names it); WpsGoId is the id the relay pen
        /// (WpsGoClient) uses, OcrId the id the Wi-Fi/USB pen (WpsWifiClient) uses.
        /// </summary>
        sealed class OcrEntry
        {
            public readonly string Code;
            public readonly Orientation Orientation;
            public readonly string Region;
            public readonly int WpsGoId;
            public readonly int OcrId;

            public OcrEntry(string code, Orientation orientation, string region, int wpsGoId, int ocrId)
            {
                Code = code;
                Orientation = orientation;
                Region = region;
                WpsGoId = wpsGoId;
                OcrId = ocrId;
            }
        }

        // ===== The pen's OCR ids =====
        // The code names the pen's numeric OCR ids nowhere else: this table is the only place they
        // stand. The numbers below are placeholders (WpsGo: 100s ASIA, 200s WESA, 300s NE,
        // 400s EE; Wi-Fi/USB: one number per language and orientation) and must be replaced by the
        // pen firmware's real ids. The first row of a code (per orientation) is the one a code is
        // sent as; rows for Horizontal/Vertical exist only where the pen scans both.
        static readonly OcrEntry[] OcrTable =
        {
            //           code                                       orientation             region  WpsGo  Wi-Fi/USB
            new OcrEntry(PPLangID.IDS_TRAN_ENGLISH,                 Orientation.Default,    "ASIA", 101,   1),
            new OcrEntry(PPLangID.IDS_TRAN_CHINESE_TRADITIONAL,     Orientation.Horizontal, "ASIA", 102,   2),
            new OcrEntry(PPLangID.IDS_TRAN_CHINESE_TRADITIONAL,     Orientation.Vertical,   "ASIA", 103,   3),
            new OcrEntry(PPLangID.IDS_TRAN_CHINESE_SIMPLIFIED,      Orientation.Horizontal, "ASIA", 104,   4),
            new OcrEntry(PPLangID.IDS_TRAN_CHINESE_SIMPLIFIED,      Orientation.Vertical,   "ASIA", 105,   5),
            new OcrEntry(PPLangID.IDS_TRAN_CHINESE_HONGKONG,        Orientation.Horizontal, "ASIA", 106,   6),
            new OcrEntry(PPLangID.IDS_TRAN_CHINESE_HONGKONG,        Orientation.Vertical,   "ASIA", 107,   7),
            new OcrEntry(PPLangID.IDS_TRAN_JAPANESE,                Orientation.Horizontal, "ASIA", 108,   8),
            new OcrEntry(PPLangID.IDS_TRAN_JAPANESE,                Orientation.Vertical,   "ASIA", 109,   9),
            new OcrEntry(PPLangID.IDS_TRAN_KOREAN,                  Orientation.Default,    "ASIA", 110,  10),
            new OcrEntry(PPLangID.IDS_TRAN_THAI,                    Orientation.Default,    "ASIA", 111,  11),
            new OcrEntry(PPLangID.IDS_TRAN_VIETNAMESE,              Orientation.Default,    "ASIA", 112,  12),
            new OcrEntry(PPLangID.IDS_TRAN_INDONESIAN,              Orientation.Default,    "ASIA", 113,  13),
            new OcrEntry(PPLangID.IDS_TRAN_MALAY,                   Orientation.Default,    "ASIA", 114,  14),
            new OcrEntry(PPLangID.IDS_TRAN_ENGLISH,                 Orientation.Default,    "WESA", 201,   1),
            new OcrEntry(PPLangID.IDS_TRAN_FRENCH,                  Orientation.Default,    "WESA", 202,  20),
            new OcrEntry(PPLangID.IDS_TRAN_GERMAN,                  Orientation.Default,    "WESA", 203,  21),
            new OcrEntry(PPLangID.IDS_TRAN_ITALIAN,                 Orientation.Default,    "WESA", 204,  22),
            new OcrEntry(PPLangID.IDS_TRAN_SPANISH,                 Orientation.Default,    "WESA", 205,  23),
            new OcrEntry(PPLangID.IDS_TRAN_PORTUGUESE,              Orientation.Default,    "WESA", 206,  24),
            new OcrEntry(PPLangID.IDS_TRAN_DUTCH,                   Orientation.Default,    "WESA", 207,  25),
            new OcrEntry(PPLangID.IDS_TRAN_CATALAN,                 Orientation.Default,    "WESA", 208,  26),
            new OcrEntry(PPLangID.IDS_TRAN_ENGLISH,                 Orientation.Default,    "NE",   301,   1),
            new OcrEntry(PPLangID.IDS_TRAN_SWEDISH,                 Orientation.Default,    "NE",   302,  30),
            new OcrEntry(PPLangID.IDS_TRAN_DANISH,                  Orientation.Default,    "NE",   303,  31),
            new OcrEntry(PPLangID.IDS_TRAN_NORWEGIAN,               Orientation.Default,    "NE",   304,  32),
            new OcrEntry(PPLangID.IDS_TRAN_FINNISH,                 Orientation.Default,    "NE",   305,  33),
            new OcrEntry(PPLangID.IDS_TRAN_ICELANDIC,               Orientation.Default,    "NE",   306,  34),
            new OcrEntry(PPLangID.IDS_TRAN_ESTONIAN,                Orientation.Default,    "NE",   307,  35),
            new OcrEntry(PPLangID.IDS_TRAN_LATVIAN,                 Orientation.Default,    "NE",   308,  36),
            new OcrEntry(PPLangID.IDS_TRAN_LITHUANIAN,              Orientation.Default,    "NE",   309,  37),
            new OcrEntry(PPLangID.IDS_TRAN_ENGLISH,                 Orientation.Default,    "EE",   401,   1),
            new OcrEntry(PPLangID.IDS_TRAN_RUSSIAN,                 Orientation.Default,    "EE",   402,  40),
            new OcrEntry(PPLangID.IDS_TRAN_UKRAINIAN,               Orientation.Default,    "EE",   403,  41),
            new OcrEntry(PPLangID.IDS_TRAN_POLISH,                  Orientation.Default,    "EE",   404,  42),
            new OcrEntry(PPLangID.IDS_TRAN_CZECH,                   Orientation.Default,    "EE",   405,  43),
            new OcrEntry(PPLangID.IDS_TRAN_SLOVAK,                  Orientation.Default,    "EE",   406,  44),
            new OcrEntry(PPLangID.IDS_TRAN_HUNGARIAN,               Orientation.Default,    "EE",   407,  45),
            new OcrEntry(PPLangID.IDS_TRAN_ROMANIAN,                Orientation.Default,    "EE",   408,  46),
            new OcrEntry(PPLangID.IDS_TRAN_BULGARIAN,               Orientation.Default,    "EE",   409,  47),
            new OcrEntry(PPLangID.IDS_TRAN_CROATIAN,                Orientation.Default,    "EE",   410,  48),
            new OcrEntry(PPLangID.IDS_TRAN_SLOVENIAN,               Orientation.Default,    "EE",   411,  49),
            new OcrEntry(PPLangID.IDS_TRAN_SERBIAN,                 Orientation.Default,    "EE",   412,  50),
            new OcrEntry(PPLangID.IDS_TRAN_GREEK,                   Orientation.Default,    "EE",   413,  51),
            new OcrEntry(PPLangID.IDS_TRAN_TURKISH,                 Orientation.Default,    "EE",   414,  52),
        };

        // PPLangID names whose LangNames key is spelled otherwise.
        static readonly Dictionary<string, string> LangNamesKeyAliases = new Dictionary<string, string>()
        {
            { "IDS_TRAN_CORSIAN", "IDS_TRAN_CORSICAN" },
            { "IDS_TRAN_MYANMAR", "IDS_TRAN_BURMESE" },
            { "IDS_TRAN_SUNDA", "IDS_TRAN_SUNDANESE" },
        };

        // The region names' resource keys take a hyphen (LangNames.IDS_TRAN_REGION_ASIA reads
        // "IDS_TRAN_REGION-ASIA").
        const string RegionKeyPrefix = "IDS_TRAN_REGION-";

        static readonly object initLock = new object();
        static Dictionary<string, string> codeToNameKey;        // "ja" -> "IDS_TRAN_JAPANESE"
        static Dictionary<int, OcrEntry> wpsGoIdToEntry;

        /// <summary>
        /// Builds the lookups: each PPLangID code to its LangNames key, and each WpsGo OCR id to
        /// its table row. Runs once; App's start calls it before anything looks a language up.
        /// </summary>
        public static void InitLanguages()
        {
            lock (initLock)
            {
                if (codeToNameKey != null)
                    return;

                var nameKeys = new Dictionary<string, string>();
                foreach (FieldInfo f in typeof(PPLangID).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (!f.IsLiteral || f.FieldType != typeof(string))
                        continue;
                    string key = LangNamesKeyAliases.TryGetValue(f.Name, out string alias) ? alias : f.Name;
                    nameKeys[(string)f.GetRawConstantValue()] = key;
                }

                var ids = new Dictionary<int, OcrEntry>();
                foreach (OcrEntry e in OcrTable)
                    ids[e.WpsGoId] = e;

                wpsGoIdToEntry = ids;
                codeToNameKey = nameKeys;
            }
        }

        /// <summary>
        /// The LangNames display name of a code. Horizontal/Vertical give the _H/_V name where
        /// LangNames has one, else the plain name. A code without a name gives the code itself.
        /// </summary>
        public static string LanguageCodeToString(string code, Orientation orientation)
        {
            if (code == null || !codeToNameKey.TryGetValue(code, out string key))
                return code;

            string name = null;
            if (orientation == Orientation.Horizontal)
                name = LangNames.ResourceManager.GetString(key + "_H", LangNames.Culture);
            else if (orientation == Orientation.Vertical)
                name = LangNames.ResourceManager.GetString(key + "_V", LangNames.Culture);
            return name ?? LangNames.ResourceManager.GetString(key, LangNames.Culture) ?? code;
        }

        /// <summary>
        /// The code and variant of a WpsGo OCR id (the decimal string the pen reports). The variant
        /// is the LangNames name of the id's region pack, or with regionTag the bare tag
        /// ("ASIA"). An unknown id gives (null, null).
        /// </summary>
        public static (string code, string variant) OcrIdToLanguageCodeWpsGo(string id, bool regionTag = false)
        {
            if (!int.TryParse(id, out int ocrId) || !wpsGoIdToEntry.TryGetValue(ocrId, out OcrEntry e))
                return (null, null);

            string variant = regionTag ? e.Region
                : LangNames.ResourceManager.GetString(RegionKeyPrefix + e.Region, LangNames.Culture);
            return (e.Code, variant);
        }

        /// <summary>
        /// The WpsGo OCR id to send for a code: the code's vertical row when isVertical and the pen
        /// has one, else its first row. A code the pen cannot scan gives English.
        /// </summary>
        public static int LanguageCodeToOcrIdWpsGo(string code, bool isVertical)
        {
            return FindEntry(code, isVertical).WpsGoId;
        }

        /// <summary>
        /// The Wi-Fi/USB pen's OCR id for a code, chosen as LanguageCodeToOcrIdWpsGo chooses.
        /// </summary>
        public static int LanguageCodeToOcrId(string code, bool isVertical)
        {
            return FindEntry(code, isVertical).OcrId;
        }

        static OcrEntry FindEntry(string code, bool isVertical)
        {
            OcrEntry first = null;
            foreach (OcrEntry e in OcrTable)
            {
                if (e.Code != code)
                    continue;
                if (isVertical && e.Orientation == Orientation.Vertical)
                    return e;
                if (first == null && e.Orientation != Orientation.Vertical)
                    first = e;
            }
            return first ?? OcrTable[0];
        }

        // ===== AI text service (TChat) languages =====
        // The language codes the AI text service takes (rewrite, proofread, translate) and its
        // id for each.
        static readonly Dictionary<string, Lang> TChatIds = new Dictionary<string, Lang>()
        {
            { "en", Lang.en }, { "zh-TW", Lang.ZhTW }, { "zh-CN", Lang.ZhCN }, { "zh-HK", Lang.ZhHK },
            { "ja", Lang.ja }, { "ko", Lang.ko }, { "sv", Lang.sv }, { "fr", Lang.fr }, { "de", Lang.de },
            { "it", Lang.it }, { "es", Lang.es },
        };

        /// <summary>
        /// The AI text service's id of a language code; null for a code it does not take.
        /// </summary>
        public static Lang? LanguageCodeToTChatId(string code)
        {
            return code != null && TChatIds.TryGetValue(code, out Lang id) ? id : null;
        }

        /// <summary>
        /// The output languages offered for AI rewrite and proofreading, with their LangNames
        /// names, in LangModel order. Made on first use.
        /// </summary>
        public static ListCollectionView TChatRewriteLangs => TChatView.Langs;

        static class TChatView
        {
            public static readonly ListCollectionView Langs = new ListCollectionView(TChatIds.Keys
                .Select(code => new LangModel { LanguageCode = code, Name = LanguageCodeToString(code, Orientation.Default) })
                .OrderBy(m => m).ToList());
        }
    }
}
