using Newtonsoft.Json;

namespace MideRia
{
    /// <summary>
    /// 裝置資料封包。解析與自行產生。
    /// 具有固定的資料與操作介面
    /// </summary>
    class WpsGoPacket
    {
        /// <summary>
        /// 用戶端類型，應該都是"app"
        /// </summary>
        public ClientType ClientType;
        /// <summary>
        /// 封包類型
        /// </summary>
        public WpsGoCommand Command;
        /// <summary>
        /// 連線ID(業者自訂)
        /// </summary>
        public string ConnectionID;
        /// <summary>
        /// 資料內容
        /// </summary>
        public object Data;
        /// <summary>
        /// 版本識別碼
        /// </summary>
        public string Version;

        /// <summary>
        /// 禁用外部建構子，僅用指定靜態函式建構
        /// </summary>
        private WpsGoPacket() { }

        // 連線智慧筆要求的指定連結字串
        private const string CONNECT_DATA = "<CONNECT_AUTH_TOKEN>";

        /// <summary>
        /// 建立用
        /// </summary>
        public static WpsGoPacket CreateConnectPacket()
        {
            // Every packet built here sets ClientType to APP; only this one carries the fixed
            // connect token as Data and an empty ConnectionID, since no connection ID exists yet.
            WpsGoPacket p = new WpsGoPacket();
            p.ClientType = ClientType.APP;
            p.Command = WpsGoCommand.CONNECT;
            p.ConnectionID = "";
            // Data is a plain string here, while every other factory stores a SendData object in
            // the same object-typed field.
            p.Data = CONNECT_DATA;
            return p;
        }

        /// <summary>
        /// 尋找筆
        /// </summary>
        public static WpsGoPacket CreateFindPacket(string connectionId, string penId)
        {
            // Find, pair, unpair and heartbeat build a SendData with no request body, so
            // DeviceConnect.Data stays an empty string.
            SendData sd = new SendData(penId, RequestType.APP_FIND);
            WpsGoPacket p = new WpsGoPacket();
            p.ClientType = ClientType.APP;
            p.Command = WpsGoCommand.SENDDATA;
            p.ConnectionID = connectionId;
            p.Data = sd;
            return p;
        }

        /// <summary>
        /// 制定配對筆的封包
        /// </summary>
        public static WpsGoPacket CreatePairPacket(string connectionId, string penId)
        {
            SendData sd = new SendData(penId, RequestType.APP_PAIR);
            WpsGoPacket p = new WpsGoPacket();
            p.ClientType = ClientType.APP;
            p.Command = WpsGoCommand.SENDDATA;
            p.ConnectionID = connectionId;
            p.Data = sd;
            return p;
        }

        /// <summary>
        /// 制定解除配對筆的封包
        /// </summary>
        public static WpsGoPacket CreateUnPairPacket(string connectionId, string penId)
        {
            SendData sd = new SendData(penId, RequestType.APP_UNPAIR);
            WpsGoPacket p = new WpsGoPacket();
            p.ClientType = ClientType.APP;
            p.Command = WpsGoCommand.SENDDATA;
            p.ConnectionID = connectionId;
            p.Data = sd;
            return p;
        }

        /// <summary>
        /// 制定心跳封包，用來促使筆立刻進入配對狀態
        /// </summary>
        public static WpsGoPacket CreateHeartbeatPacket(string connectionId, string penId)
        {
            // The heartbeat is a SENDDATA packet that carries the pen ID, so it goes only to the
            // pen named by penId.
            SendData sd = new SendData(penId, RequestType.APP_LONG_POOLING);
            WpsGoPacket p = new WpsGoPacket();
            p.ClientType = ClientType.APP;
            p.Command = WpsGoCommand.SENDDATA;
            p.ConnectionID = connectionId;
            p.Data = sd;
            return p;
        }

        /// <summary>
        /// 制定"取裝置資訊"封包
        /// </summary>
        public static WpsGoPacket CreateDeviceInfoPacket(string connectionId, string penId)
        {
            // Neither the device info request nor the battery request sets Value, so the nullable
            // field stays null in the serialized body.
            ToPenRequest tpr = new ToPenRequest() { Type = PenRequestType.GetDeviceInfo };
            return CreateToPenPacket(connectionId, penId, tpr);
        }

        /// <summary>
        /// 制定"取電量"封包
        /// </summary>
        public static WpsGoPacket CreateBatteryPacket(string connectionId, string penId)
        {
            ToPenRequest tpr = new ToPenRequest() { Type = PenRequestType.GetBattery };
            return CreateToPenPacket(connectionId, penId, tpr);
        }

        /// <summary>
        /// 制定"設定語言"封包
        /// </summary>
        public static WpsGoPacket CreateSetLanguagePacket(string connectionId, string penId, int languageId)
        {
            // languageId is passed through unchanged; this class does not check its range.
            ToPenRequest tpr = new ToPenRequest() { Type = PenRequestType.SetLanguage, Value = languageId };
            return CreateToPenPacket(connectionId, penId, tpr);
        }

        /// <summary>
        /// 制定"設定手持方向"封包
        /// </summary>
        public static WpsGoPacket CreateSetHandPacket(string connectionId, string penId, bool isRightHand)
        {
            // Right hand maps to 0 and left hand to 1. A pen expecting the opposite mapping would
            // flip the setting.
            ToPenRequest tpr = new ToPenRequest() { Type = PenRequestType.SetHandDirection, Value = (isRightHand ? 0 : 1) };
            return CreateToPenPacket(connectionId, penId, tpr);
        }

        /// <summary>
        /// 制定"設定按鍵"封包
        /// </summary>
        public static WpsGoPacket CreateSetButtonPacket(string connectionId, string penId, int buttonA, int buttonB)
        {
            // The array always holds two entries, button A first, so the order the pen reads them
            // in must match.
            ToPenButtonRequest tpr = new ToPenButtonRequest() { Type = PenRequestType.SetButtons, Value = new int[] { buttonA, buttonB } };
            return CreateToPenPacket(connectionId, penId, tpr);
        }

        /// <summary>
        /// Websocket屬於特定產品，因此適合在這個class專用
        /// </summary>
        /// <typeparam name="T">因為有三種不同的對裝置參數，所以用Generic。要求Type必須baseclass都是ToPenBase</typeparam>
        private static WpsGoPacket CreateToPenPacket<T>(string connectionId, string penId, T tpr)
            where T: ToPenBase
        {
            // The control request is serialized into a JSON string inside DeviceConnect.Data, so
            // the outer packet carries JSON nested inside a string field.
            SendData sd = new SendData(penId, RequestType.APP_SEND_TO_DEVICE, tpr);
            WpsGoPacket p = new WpsGoPacket();
            p.ClientType = ClientType.APP;
            p.Command = WpsGoCommand.SENDDATA;
            p.ConnectionID = connectionId;
            p.Data = sd;
            return p;
        }
    }

    /// <summary>
    /// 筆控制常式的Base Class。
    /// 派生類別來使用(int/int[]參數)。
    /// </summary>
    abstract class ToPenBase {
        /// <summary>
        /// 要求控制常式，例如"取裝置資料"、"設定語言"...以此類推
        /// </summary>
        public PenRequestType Type;
    }

    /// <summary>
    /// 空/int參數類別
    /// </summary>
    class ToPenRequest : ToPenBase
    {
        /// <summary>
        /// int參數
        /// </summary>
        public int? Value;
    }

    /// <summary>
    /// int[]參數類別
    /// </summary>
    class ToPenButtonRequest : ToPenBase
    {
        /// <summary>
        /// 兩個按鍵，目前仍限定都要送
        /// </summary>
        public int[] Value;
    }

    /// <summary>
    /// 包括Id與Data，用來與筆交握
    /// </summary>
    class ConnectDevice
    {
        /// <summary>
        /// 用來交握的ID，就是筆ID(36836+8碼)
        /// </summary>
        public string Id;
        /// <summary>
        /// 交握的握手Data
        /// </summary>
        public string Data;
        /// <summary>
        /// 先前紀錄的連線ID
        /// </summary>
        public string PreviousConnectID;

        /// <summary>
        /// overrode function, for debug
        /// </summary>
        public override string ToString()
        {
            // PreviousConnectID is not part of this debug text.
            return $"Id={Id}, Data={Data}";
        }
    }

    /// <summary>
    /// 控制command，用於APP/PC發送請求給筆
    /// 另類的筆控制常式的Base Class，目前是與websocket專有產品綁在一起(裡面的ToPenBase而非general class)
    /// </summary>
    class SendData {
        /// <summary>
        /// 傳送要求給筆的種類，見RequestType定義
        /// </summary>
        public RequestType Request;
        /// <summary>
        /// 包裝過的裝置連線資訊
        /// </summary>
        public ConnectDevice DeviceConnect;

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="requestType">要求類型</param>
        /// <param name="penId">筆ID(36836+8碼)</param>
        /// <param name="request">要求內容，根據requestType分別有不同的類型</param>
        public SendData(string penId, RequestType requestType, ToPenBase request = null)
        {
            //要求類型
            Request = requestType;
            //裝置連線資訊
            DeviceConnect = new ConnectDevice() { Id = penId, Data = "" };
            // A null request leaves Data as the empty string set above, not null, so the field is
            // always present when serialized.
            if (request != null)
            {
                //對某些種類的要求，另外包裝請求內容在第二個欄位
                DeviceConnect.Data = JsonConvert.SerializeObject(request);
            }
        }

        /// <summary>
        /// overrode function, for debug
        /// </summary>
        public override string  ToString()
        {
            // DeviceConnect is formatted through its own ToString, which prints Id and Data only.
            return $"Request={Request}, DeviceConnect={DeviceConnect}";
        }
    }

    /// <summary>
    /// 裝置的回應
    /// </summary>
    class DeviceResponse
    {
        /// <summary>
        /// 連線ID，用來驗明正身，表示由那個PC端的哪一個使用者的哪一個連線來送出的
        /// </summary>
        public string ConnectionID; //連線ID

        /// <summary>
        /// 對應送出封包的種類
        /// </summary>
        public WpsGoCommand Command; //回應封包類型(與送出封包類型一致)

        /// <summary>
        /// 指令類型，根據送出封包的data，把原始傳送的資料原封不動回應回來
        /// </summary>
        public RequestType Request; //封包指令(與送出封包指令一致)

        /// <summary>
        /// 回應裝置ID，會回應連線封包的裝置ID
        /// </summary>
        public string DeviceId; //裝置id

        /// <summary>
        /// 回應代號
        /// </summary>
        public DeviceReturnCode Code;

        /// <summary>
        /// 回應內容(如果是json要再parse一次)
        /// </summary>
        public string Data; //回應資料
    }

    /// <summary>
    /// 回應內容，parse Data Field後得到
    /// </summary>
    class DeviceReturnData
    {
        /// <summary>
        /// 要求類型，搭配Value解讀內容
        /// </summary>
        public PenRequestType Type;
        /// <summary>
        /// 資料值，對應Type不同
        /// </summary>
        public object Value;
    }

    /// <summary>
    /// 筆回應的裝置資訊封包
    /// </summary>
    class WpsGoDeviceInfo : System.EventArgs
    {
        /// <summary>
        /// 型號
        /// </summary>
        public string DeviceModel;

        /// <summary>
        /// OCR板子FW版
        /// </summary>
        public string FirmwareVer;

        /// <summary>
        /// 筆端App版
        /// </summary>
        public string AppVer;

        /// <summary>
        /// ScanManager語言
        /// </summary>
        public int ScanLang;

        /// <summary>
        /// 左右手
        /// </summary>
        public int RightHand;

        /// <summary>
        /// 協定版本
        /// </summary>
        public int? ProtocolVer;
    }

    /// <summary>
    /// 語音辨識資訊
    /// </summary>
    class SpeechResult : System.EventArgs
    {
        /// <summary>
        /// 語音辨識回傳類型
        /// SpeechMode.SPEECH_R_NULL    = 0,    //预留接口保留
        ///SpeechMode.SPEECH_R_START  = 1,    //开始录音
        ///SpeechMode.SPEECH_R_STOP   = 2,    //停止录音
        ///SpeechMode.SPEECH_R_TEMP   = 3,    //识别临时文本
        ///SpeechMode.SPEECH_R_RESULT = 4,    //识别单条文本，从“开始”到出结果经历多条语句
        ///SpeechMode.SPEECH_R_FINISH = 5,     //识别一主动结束，所有结束结果
        /// </summary>
        public int mode;

        /// <summary>
        /// 辨識文字
        /// </summary>
        public string text;
    }

    /// <summary>
    /// 找到裝置
    /// </summary>
    class FindResult : System.EventArgs
    {
        /// <summary>
        /// 對應回傳代號
        /// </summary>
        public DeviceReturnCode Code;

        /// <summary>
        /// ctor
        /// </summary>
        public FindResult(DeviceReturnCode code)
        {
            // The code is stored as given; this class does not check it.
            Code = code;
        }
    }

    /// <summary>
    /// 結束連線事件
    /// </summary>
    class DisconnectEventArgs : System.EventArgs
    {
        /// <summary>
        /// 收到代號
        /// </summary>
        public DeviceReturnCode Code;

        /// <summary>
        /// ctor
        /// </summary>
        public DisconnectEventArgs(DeviceReturnCode code)
        {
            // The code is stored as given; this class does not check it.
            Code = code;
        }
    }

    /// <summary>
    /// 語音辨識的語言
    /// </summary>
    class SpeechLanguageArgs:System.EventArgs
    {
        /// <summary>
        /// 語音辨識語言
        /// </summary>
        public int recognize;
        /// <summary>
        /// 語音翻譯語言
        /// </summary>
        public int translate;
    }
}
