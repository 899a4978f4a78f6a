/*
 * Declares six enumerations as plain int-backed values, four internal and two public. None sets
 * explicit values, so each member's number is its position, starting at 0. Inserting or reordering
 * members changes the numbers of those after it.
 */
namespace MideRia.Tools
{
    enum WPS_DICT_TYPE
    {
        Google,
        Baidu,
        Yahoo,
        OpenAI
    }

    enum SEARCH_TARGET
    {
        Google,
        YouTube,
        Wiki,
        Baidu,
        BaiduBaike,
        Youku
    }

    enum WPS_OP
    {
        Launch,
        LaunchDaily,
        AD,
        BufferMode,
        OCR,
        Translate,
        Dictionary,
        Speak,
        DownloadFile,
        InsertFile,
        SendButton,
        TranslateMode,
        DictionaryMode,
        SendTextToApp,
        Share,
        DownloadBookmark,
        OpenBookmark,
        Search,
        PupUpMenu,
        AiProofread,
        AiRewrite

    }

    enum SPEAK_AREA
    {
        Dictionary,
        Buffer,
        TranslationTarget
    }

    public enum TCHAT_OP
    {
        Launch,
        CreateChat,
        JoinChat,
        EnterLastChat,
        Close
    }

    /// <summary>
    /// Success is 0, so default(TrackerExcptionType) or a zeroed field reads as Success; the five
    /// failure kinds are 1 through 5.
    /// </summary>
    public enum TrackerExcptionType
    {
        Success,
        ArgumentExcption,
        SSLException,
        WebException,
        SocketException,
        OtherException
    }
}
