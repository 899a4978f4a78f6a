/*
 * Holds string codes for translation languages and a Result enumeration of outcome numbers.
 * PPLangID holds only const strings, so their values are built into any code that uses them.
 * Result splits into two numeric bands: translation outcomes 0 through 6, and WebView2-related
 * failures 100 through 119. Either band can be recognised from the number alone.
 */
namespace MideRia.Translate
{

    /// <summary>
    /// Values are case-sensitive under default .NET string equality, so "zh-TW" and "zh-tw" differ.
    /// Most are two-letter lowercase codes, but some have three letters ("ceb", "hmn"), some carry
    /// a region after a hyphen, and two are uppercase tags rather than language codes.
    /// </summary>
    internal static class PPLangID
    {
        // Translation
        public const string IDS_TRAN_AFRIKAANS = "af";
        public const string IDS_TRAN_AZERBAIJANI = "az";
        public const string IDS_TRAN_ARMENIAN = "hy";
        public const string IDS_TRAN_YIDDISH = "yi";
        public const string IDS_TRAN_WELSH = "cy";
        public const string IDS_TRAN_VIETNAMESE = "vi";
        public const string IDS_TRAN_UKRAINIAN = "uk";
        public const string IDS_TRAN_TURKISH = "tr";
        public const string IDS_TRAN_THAI = "th";
        public const string IDS_TRAN_SWEDISH = "sv";
        public const string IDS_TRAN_SWAHILI = "sw";
        public const string IDS_TRAN_SPANISH = "es";
        public const string IDS_TRAN_SLOVENIAN = "sl";
        public const string IDS_TRAN_SLOVAK = "sk";
        public const string IDS_TRAN_SERBIAN = "sr";
        public const string IDS_TRAN_RUSSIAN = "ru";
        public const string IDS_TRAN_BASQUE = "eu";
        public const string IDS_TRAN_ROMANIAN = "ro";
        public const string IDS_TRAN_BENGALI = "bn";
        public const string IDS_TRAN_CEBUANO = "ceb";
        /// <summary>
        /// An uppercase tag starting with BAIDU rather than a language code; IDS_TRAN_BAIDU_YUE
        /// below has the same form.
        /// </summary>
        public const string IDS_TRAN_BAIDU_WYW = "BAIDU_WYW";
        public const string IDS_TRAN_URDU = "ur";
        public const string IDS_TRAN_TELUGU = "te";
        public const string IDS_TRAN_TAMIL = "ta";
        public const string IDS_TRAN_MARATHI = "mr";
        public const string IDS_TRAN_LATIN = "la";
        public const string IDS_TRAN_LAO = "lo";
        public const string IDS_TRAN_KHMER = "km";
        public const string IDS_TRAN_KANNADA = "kn";
        public const string IDS_TRAN_JAVANESE = "jw";
        public const string IDS_TRAN_HMONG = "hmn";
        public const string IDS_TRAN_HAITIANCREOLE = "ht";
        public const string IDS_TRAN_GUJARATI = "gu";
        public const string IDS_TRAN_GEORGIAN = "ka";
        public const string IDS_TRAN_ESPERANTO = "eo";
        public const string IDS_TRAN_BOSNIAN = "bs";
        public const string IDS_TRAN_BAIDU_YUE = "BAIDU_YUE";
        public const string IDS_TRAN_PORTUGUESE = "pt";
        public const string IDS_TRAN_PERSIAN = "fa";
        public const string IDS_TRAN_FINNISH = "fi";
        public const string IDS_TRAN_FILIPINO = "tl";
        public const string IDS_TRAN_ESTONIAN = "et";
        public const string IDS_TRAN_ENGLISH = "en";
        public const string IDS_TRAN_DUTCH = "nl";
        public const string IDS_TRAN_DANISH = "da";
        public const string IDS_TRAN_CZECH = "cs";
        public const string IDS_TRAN_CROATIAN = "hr";
        /// <summary>
        /// These three Chinese entries differ only by region after the hyphen; the next two use
        /// three-letter primary codes "wuu" and "yue" with region CN.
        /// </summary>
        public const string IDS_TRAN_CHINESE_TRADITIONAL = "zh-TW";
        public const string IDS_TRAN_CHINESE_SIMPLIFIED = "zh-CN";
        public const string IDS_TRAN_CHINESE_HONGKONG = "zh-HK";
        public const string IDS_TRAN_CHINESE_SHANGHAI = "wuu-CN";
        public const string IDS_TRAN_CHINESE_GUANGDONG = "yue-CN";
        public const string IDS_TRAN_CATALAN = "ca";
        public const string IDS_TRAN_BULGARIAN = "bg";
        public const string IDS_TRAN_BELARUSIAN = "be";
        public const string IDS_TRAN_ARABIC = "ar";
        public const string IDS_TRAN_ALBANIAN = "sq";
        public const string IDS_TRAN_FRENCH = "fr";
        public const string IDS_TRAN_POLISH = "pl";
        public const string IDS_TRAN_GALICIAN = "gl";
        public const string IDS_TRAN_GREEK = "el";
        public const string IDS_TRAN_NORWEGIAN = "no";
        public const string IDS_TRAN_MALTESE = "mt";
        public const string IDS_TRAN_MALAY = "ms";
        public const string IDS_TRAN_MACEDONIAN = "mk";
        public const string IDS_TRAN_LITHUANIAN = "lt";
        public const string IDS_TRAN_LATVIAN = "lv";
        public const string IDS_TRAN_KOREAN = "ko";
        public const string IDS_TRAN_JAPANESE = "ja";
        public const string IDS_TRAN_ITALIAN = "it";
        public const string IDS_TRAN_IRISH = "ga";
        public const string IDS_TRAN_INDONESIAN = "id";
        public const string IDS_TRAN_ICELANDIC = "is";
        public const string IDS_TRAN_HUNGARIAN = "hu";
        public const string IDS_TRAN_HINDI = "hi";
        /// <summary>
        /// Hebrew is "iw" and Javanese above is "jw", so a lookup using "he" or "jv" would not
        /// match these entries.
        /// </summary>
        public const string IDS_TRAN_HEBREW = "iw";
        public const string IDS_TRAN_GERMAN = "de";
        public const string IDS_TRAN_CORSIAN = "co";
        public const string IDS_TRAN_NEPALI = "ne";
        public const string IDS_TRAN_UZBEK = "uz";
        public const string IDS_TRAN_PASHTO = "ps";
        public const string IDS_TRAN_UYGHUR = "ug";
        public const string IDS_TRAN_SINHALA = "si";
        public const string IDS_TRAN_MYANMAR = "bu";
        public const string IDS_TRAN_TIBETAN = "bo";
        public const string IDS_TRAN_MONGOLIAN = "mn";
        public const string IDS_TRAN_ZULU = "zu";
        public const string IDS_TRAN_AMHARIC = "am";
        public const string IDS_TRAN_FRISIAN = "fy";
        public const string IDS_TRAN_SUNDA = "su";
        public const string IDS_TRAN_KAZAKH = "kk";
        public const string IDS_TRAN_KYRGYZ = "ky";
    }
    /// <summary>
    /// Numbers count up from each explicit anchor: SUCCESS = 0 through LANGUAGE_NOT_TRANSLATE = 6,
    /// then 100 through 119. Inserting a member inside either run shifts every later number, which
    /// breaks any value already stored or compared as an integer.
    /// </summary>
    public enum Result
    {
        /// <summary>
        /// Zero is the only success value, so default(Result) reads as success.
        /// </summary>
        PPTRANSLATION_ERROR_SUCCESS = 0,
        PPTRANSLATION_ERROR_FAIL,
        PPTRANSLATION_ERROR_ISBUSY,
        PPTRANSLATION_ERROR_NETUNAVAILABLE,
        PPTRANSLATION_ERROR_PARAMETER_INVALID,
        PPTRANSLATION_ERROR_NOT_ENOUGH_MEMORY,
        PPTRANSLATION_ERROR_LANGUAGE_NOT_TRANSLATE,

        /// <summary>
        /// Restarting at 100 leaves 7 through 99 unused, so translation outcomes can be added there
        /// without colliding with this band.
        /// </summary>
        VW2ERROR_NOT_FOUND_MSEDGE_BROWSER = 100,                // 未找到 msedge.exe 位置
        VW2ERROR_FAILED_TO_CREATE_WW_ENVIRONMENT,               // 建立 WebView2 執行的環境失敗
        VW2ERROR_FAILED_TO_CREATE_WW_CONTROLLER,                // 建立 WebView2 控制器失敗
        /// <summary>
        /// The seventeen WEB_ERROR_STATUS members, from here to the end, follow the order of
        /// WebView2's CoreWebView2WebErrorStatus values 0 to 16. A status s therefore lines up with
        /// 103 + s here; for example Timeout (7) matches 110.
        /// </summary>
        VW2ERROR_WEB_ERROR_STATUS_UNKNOWN,                      // WEB_ERROR_STATUS, 未知的網路錯誤
        VW2ERROR_WEB_ERROR_STATUS_CERTIFICATE_COMMON_NAME_IS_INCORRECT, // WEB_ERROR_STATUS, 伺服器憑證的一般名稱 (CN) 不正確。
        VW2ERROR_WEB_ERROR_STATUS_CERTIFICATE_EXPIRED,          // WEB_ERROR_STATUS, 用 SSL/TLS 保護的伺服器憑證已過期。
        VW2ERROR_WEB_ERROR_STATUS_CLIENT_CERTIFICATE_CONTAINS_ERRORS,   // WEB_ERROR_STATUS, 用戶端憑證已錯誤地設定。
        VW2ERROR_WEB_ERROR_STATUS_CERTIFICATE_REVOKED,          // WEB_ERROR_STATUS, 用於 SSL/TLS 之伺服器憑證的相異名稱 (DN) 遭到撤銷。
        VW2ERROR_WEB_ERROR_STATUS_CERTIFICATE_IS_INVALID,       // WEB_ERROR_STATUS, SSL/TLS 伺服器憑證無效。
        VW2ERROR_WEB_ERROR_STATUS_SERVER_UNREACHABLE,           // WEB_ERROR_STATUS, 指定的主機無法連線。拒絕連接。
        VW2ERROR_WEB_ERROR_STATUS_TIMEOUT,                      // WEB_ERROR_STATUS, 資源無法在規定時間內提供。
        VW2ERROR_WEB_ERROR_STATUS_ERROR_HTTP_INVALID_SERVER_RESPONSE,   // WEB_ERROR_STATUS, HTTP 跳離或回應資料格式不正確，表示來自 HTTP 主機之 HTTP 回應不是正式的 HTTP 回應。
        VW2ERROR_WEB_ERROR_STATUS_CONNECTION_ABORTED,           // WEB_ERROR_STATUS, 連接超時暫停。可能是網路的 I/O 操作已被使用者或伺服器程序取消。應用程式建立的暫停或終止。
        VW2ERROR_WEB_ERROR_STATUS_CONNECTION_RESET,             // WEB_ERROR_STATUS, 應用程式連接被外部重設。
        VW2ERROR_WEB_ERROR_STATUS_DISCONNECTED,                 // WEB_ERROR_STATUS, 應用程式連接外部中斷。
        VW2ERROR_WEB_ERROR_STATUS_CANNOT_CONNECT,               // WEB_ERROR_STATUS, 無法連接伺服器
        VW2ERROR_WEB_ERROR_STATUS_HOST_NAME_NOT_RESOLVED,       // WEB_ERROR_STATUS, 無法解析所要求之 Internet 主機的名稱，所要求名稱的一般解析工具無法解析遠端伺服器的 Internet 主機位址。
        VW2ERROR_WEB_ERROR_STATUS_OPERATION_CANCELED,           // WEB_ERROR_STATUS, 操作已被取消。
        VW2ERROR_WEB_ERROR_STATUS_REDIRECT_FAILED,              // WEB_ERROR_STATUS, 重新導向失敗
        /// <summary>
        /// Last member, value 119; a member appended after it would take 120.
        /// </summary>
        VW2ERROR_WEB_ERROR_STATUS_UNEXPECTED_ERROR              // WEB_ERROR_STATUS, 非預期的錯誤

    }
}
