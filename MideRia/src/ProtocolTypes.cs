/*
 * Defines the shared vocabulary of the connection protocols: connect types and log levels, the
 * server's numeric commands, the WPS Go request, command and result codes, pen hardware keys,
 * message and pen request numbers, setting indexes and the bodies sent to the server. Several
 * enums carry StringEnumConverter, so Json.NET writes their names rather than their numbers. The
 * body structs all implement IBody and differ only in the fields each request needs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MideRia
{
    internal enum AdbState
    {
        other = 0,
        offline = 1,
        device = 2,
        unauthorized = 3,
        recovery = 4,
        sideload = 5,
        host = 6,
    }

    public enum ConnectType
    {
        None = 0,
        WebSocket = 1,
        ADB = 2,
        /// <summary>
        /// The connect window stores this as the int 3 in the LastConnectType setting, so changing
        /// the number changes what a saved setting means.
        /// </summary>
        WpsGO = 3,
    }

    public enum LOG_LEVEL
    {
        LL_SERIOUS_ERROR = 1,
        LL_SUB_FUNC = 2,
        LL_NORMAL_LOG = 3,
        LL_TRACE_LOG = 4,
    }

    public enum Command
    {
        /// <summary>
        /// The server command numbers are explicit and sparse: after Heatbeat at 1, the rest run
        /// from 30 to 35.
        /// </summary>
        Heatbeat = 1,

        /// <summary>
        /// 注册连接
        /// </summary>
        Register = 30,

        /// <summary>
        /// [APP/PC->PEN] 发送数据
        /// </summary>
        Message = 31,

        /// <summary>
        /// 配对
        /// </summary>
        Bind = 32,

        /// <summary>
        /// 获取连接的client
        /// </summary>
        GetConnectedClient = 33,

        /// <summary>
        /// 取消配对
        /// </summary>
        UnBind = 34,

        /// <summary>
        /// 断开连接
        /// </summary>
        Disconnect = 35,
    }

    /// <summary>
    /// With this converter a value is serialized as its name. For example, APP_PAIR is written as
    /// "APP_PAIR", not 1, so renaming a member changes the wire format.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum RequestType
    {
        /// <summary>
        /// The values are implicit and count up from 0. Only casts to int depend on their order.
        /// </summary>
        APP_FIND = 0,        /// 找Pen
        APP_PAIR,            /// 配对Pen
        APP_UNPAIR,          /// 取配Pen
        APP_LONG_POOLING,    /// App保活确认
        APP_SEND_TO_DEVICE,  /// App发送命令到Pen
        DEVICE_CONNECT,      /// Pen连接到Server
        DEVICE_DISCONNECT,   /// Pen断开与Pen的连接
        DEVICE_LONG_POOLING, /// Pen保活确认
        DEVICE_SEND_TO_APP,  /// Pen发送命令到App
        DEVICE_UNPAIR,       /// Pen能力到与Pen的配对
        SVR_BOARDCAST,       /// Server广播在线的Pen的列表
    }

    [JsonConverter(typeof(StringEnumConverter))]
    internal enum WpsGoCommand
    {
        CONNECT = 0,
        CONNECT_RETURN = 1,
        SENDDATA = 2,
        SENDDATA_RETURN = 3,
        SVR_BOARDCAST = 4,
        CHECK_ALIVE = 5,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ClientType
    {
        Pen,
        APP
    }

    #region // Pen Result code

    /// <summary>
    /// The codes are matched by name in JSON, so the names must match the server's spelling
    /// exactly.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum DeviceReturnCode
    {
        SUCCESS,
        APP_UNPAIRED,
        APP_NOT_PAIRED,
        DEVICE_CONNECTED,
        DEVICE_DISCONNECTED,
        APP_DATA_FROM_DEVICE,
        DEVICE_NOT_FOUND,
        DEVICE_NOT_CONNECTED,
        DEVICE_UNPAIRED,
        DEVICE_IS_PAIRED_BY_OTHER_APP,
        PARAM_ERROR,
    }

    #endregion

    #region // HWK keymap

    internal enum HardwareKeys
    {
        None = 0x00,  // No hardware key pressed
        Enter = 0x01,	// Click AI and Home at same time
        Space = 0x02,	// Click pen AI key
        Tab = 0x03,	// Click pen AI key twice in 0.2 seconds
        AI = 0x04,	// Click pen AI key three times in 0.2 seconds
        Undo = 0x05,	// Click Left key
        Redo = 0x06,	// Click Right key
        SendText = 0x07, // Click Home key
    }

    #endregion

    #region Message bodies

    /// <summary>
    /// Sent as msgType in MessageBody. PenRequestType reuses the 100 and 200 ranges with different
    /// meanings, so the two numberings must not be mixed.
    /// </summary>
    public enum Message
    {
        /// <summary>
        /// What a server reply without msgType reads as.
        /// </summary>
        InvilidMessage = 0,
        ScanResult = 100,
        HomeKey = 101,
        DeviceInfo = 102,
        Battery = 103,
        SetLanguage = 104,
        SetDirection = 105,
        SetAutoShutdown = 106,
        SetAutoSleep = 107,
        SetUiLanguage = 108,
        BatteryLow = 108,
        Success = 200,
        PenDisconnect = 404,
        ClientDisconnect = 405,
    }

    /// <summary>
    /// The values are list positions, not durations: Five is 3 and Ten is 4.
    /// </summary>
    public enum SleepTime
    {
        Never = 0,
        One = 1,
        Three = 2,
        Five = 3,
        Ten = 4,
    }

    /// <summary>
    /// These are also positions: OneHour is 3.
    /// </summary>
    public enum ShutdownTime
    {
        Never = 0,
        Fifteen = 1,
        Thirty = 2,
        OneHour = 3,
    }

    /// <summary>
    /// Every field is nullable, so one struct can carry whichever single setting a message sets
    /// while the others stay null.
    /// </summary>
    public struct MessageText
    {
        public bool? direction;
        public int? uiLang;
        public int? scanLang;
        public int? timeType;
    }

    #endregion

    #region Pen request type

    internal enum PenRequestType
    {
        GetDeviceInfo = 100,
        GetBattery = 101,
        SetLanguage = 102,
        SetHandDirection = 103,
        SetButtons = 104,
        Scan = 200,
        ButtonPressed = 201,
        PointerPressed = 202,
        Talking = 203,
        SpeechResult = 204,
        SpeechLangauge = 205,
    }

    #endregion

    /// <summary>
    /// The server's result codes, in the 8000 and 9000 ranges.
    /// </summary>
    public enum ResponseCode
    {
        Success = 8000,
        Error = 8004,
        Disconnected = 9002,
        InvalidParameter = 9005,
    }

    #region Server body
    public struct RegisterBody : IBody
    {
        public string uid;
        public int type;
    }

    public struct BindBody : IBody
    {
        public string uid;
        public string penid;
    }

    public struct GetClientBody : IBody
    {
        public string penid;
    }

    public struct UsbBody : IBody
    {
        public string content;
    }

    /// <summary>
    /// text is an object so that it can hold a MessageText or any other payload the message type
    /// calls for.
    /// </summary>
    public struct MessageBody : IBody
    {
        public string fromUid;
        public string toUid;
        public Message msgType;
        public object text;
    }

    #endregion
}
