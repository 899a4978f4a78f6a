/*
 * Registers and checks a software licence tied to a network adapter's MAC address. Active and
 * Query pack "key:value" lines, encode them with EasyEncodeEx_Bin, POST them to ServerUrl, and
 * pass the reply to ProcessActiveResponse or ProcessQueryResponse. A reply starting with "ng" is a
 * plain-text error. Otherwise DecordRawData reverses the hex text, the checksummed XOR layer keyed
 * by the MAC and two RC4 layers, and ParseResponse reads the result. A successful activation saves
 * the raw reply under the common application data folder; CheckActived decodes that file offline,
 * while CheckActivedOnline also confirms it with the server, which can delete the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace PPAIJRReg
{
    public class Reg
    {
        // --- 定義變數與常數 ---
        private const string PPREG_RC4KEY_1 = "YOUR_RC4_KEY_1";
        private const string PPREG_RC4KEY_2 = "YOUR_RC4_KEY_2";
        /// <summary>
        /// Key for the outer XOR layer of requests; EasyEncode2BYTE turns it into big5 bytes.
        /// </summary>
        private const string Plugin_DEF_EZDECODE_KEY = "YOUR_EZDECODE_KEY";

        public const string PPREG_INFO_CMD = "cmd";
        public const string PPREG_INFO_SNID = "snid";
        public const string PPREG_INFO_HWID = "hwid";
        public const string PPREG_INFO_EMAIL = "email";
        public const string PPREG_INFO_TELPHONE = "telphone";
        public const string PPREG_INFO_DETYPE = "dtype";
        public const string PPREG_INFO_VSERION = "ver";
        public const string PPREG_INFO_OLDHWID = "ohwid";
        public const string PPREG_INFO_PRODUCTID = "prdid";
        public const string PPREG_INFO_ACTIVECODE = "actcode";
        public const string PPREG_PRODUCTID = "wclmac100";

        public const string PPREG_CMD_REGISTER = "register";
        public const string PPREG_CMD_QUERY = "query";
        public const string PPREG_CMD_CHANGEDEVID = "chwid";

        /// <summary>
        /// ParseResponse matches reply keys against these names in lower case.
        /// </summary>
        public const string PPREG_RET_CODE = "code";
        public const string PPREG_RET_HWID = "hwid";

        /// <summary>
        /// Shared by all the static methods here; it holds no state.
        /// </summary>
        private static PPMisc _misc = new PPMisc();

        // Licence server URL: PPAIJRREG_SERVER_URL when set, else the vendor's server.
        public static string ServerUrl = Environment.GetEnvironmentVariable("PPAIJRREG_SERVER_URL") is string url && url.Length > 0
            ? url : "http://sw-license.vendor.example/Register/PPRManage.dll?v=100&dt=YOUR_DT_TOKEN";

        /// <summary>
        /// Result codes from Active and Query. CheckActivedOnline treats every code except
        /// SN_NOT_VAILDATE as still activated.
        /// </summary>
        public enum ActiveRtn
        {
            SUCCESS = 0,
            PC_HAVE_NO_ONLINE_HW,
            SERVER_FAIL,
            CONNECT_TIMEOUT,
            SN_NOT_VAILDATE,
            SN_HAS_REGISTER_BY_OTHER,
            UNKNOWEXCEPTION
        }

        /// <summary>
        /// Values are powers of two, and the numeric value is sent as the dtype field, for example
        /// "4" for Windows.
        /// </summary>
        public enum DeviceType
        {
            Iphone = 1,
            android = 2,
            Windows = 4,
            Mac = 8
        }

        public static async Task<bool> CheckActivedOnline()
        {
            string programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string regFile = Path.Combine(programDataPath, "Sollano", "reg", "PPAIJR.bin");
            // A missing saved reply means not activated, and the server is not contacted.
            if (!File.Exists(regFile))
            {
                return false;
            }

            byte[] rawData = File.ReadAllBytes(regFile);
            // Every non-virtual Ethernet or Wi-Fi adapter is tried, whether up or down, because
            // the file decodes only with the MAC it was saved under.
            List<string> HwIDs = GetMacAddresses();
            foreach (var HwID in HwIDs)
            {
                // A MAC that is not the right key yields an empty string, so the loop moves on to
                // the next adapter.
                string InfoMsg = DecordRawData(rawData, HwID.ToUpper());

                if (!string.IsNullOrEmpty(InfoMsg))
                {
                    PPSvrResponse ppSvrResponse = ParseResponse(InfoMsg);
                    // The first reply that decodes but has a code other than 1, or a different
                    // hwid, ends the loop and the method returns false.
                    if (ppSvrResponse.Code != 1 || ppSvrResponse.Hwid.ToUpper().CompareTo(HwID.ToUpper()) != 0)
                    {
                        break;
                    }

                    // Revalidation sends the first adapter that is up, which may differ from the
                    // adapter whose MAC decoded the file.
                    var rtn = await Query(ppSvrResponse.ActCode, ppSvrResponse.Hwid, regFile);

                    switch (rtn.Item1)
                    {
                        // Only an explicit rejection counts as not activated, and
                        // ProcessQueryResponse has already deleted the file in that case.
                        case ActiveRtn.SN_NOT_VAILDATE:
                            return false;
                        case ActiveRtn.SUCCESS:
                        case ActiveRtn.PC_HAVE_NO_ONLINE_HW:
                        case ActiveRtn.SERVER_FAIL:
                        case ActiveRtn.CONNECT_TIMEOUT:
                        case ActiveRtn.SN_HAS_REGISTER_BY_OTHER:
                        case ActiveRtn.UNKNOWEXCEPTION:
                        // Network, server and decoding failures keep the local activation valid.
                        default:
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Offline check: returns true when some adapter's MAC decodes the file into code 1 with a
        /// matching hwid.
        /// </summary>
        public static bool CheckActived()
        {
            string programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string regFile = Path.Combine(programDataPath, "Sollano", "reg", "PPAIJR.bin");
            if (!File.Exists(regFile))
            {
                return false;
            }

            byte[] rawData = File.ReadAllBytes(regFile);
            List<string> HwIDs = GetMacAddresses();
            foreach (var HwID in HwIDs)
            {
                string InfoMsg = DecordRawData(rawData, HwID.ToUpper());

                if (!string.IsNullOrEmpty(InfoMsg))
                {
                    PPSvrResponse ppSvrResponse = ParseResponse(InfoMsg);
                    if (ppSvrResponse.Code == 1 && ppSvrResponse.Hwid.ToUpper().CompareTo(HwID.ToUpper()) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static async Task<(ActiveRtn, string)> Query(string SNID, string Hwid, string regFile)
        {
            try
            {
                string tmpUrl = ServerUrl;
                // Required so that Encoding.GetEncoding("big5") in EasyEncode2BYTE resolves on
                // .NET Core and later.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                var deviceType = DeviceType.Windows;
                int value = (int)deviceType;
                // Only the first adapter that is up is used; if none is up, the method returns
                // PC_HAVE_NO_ONLINE_HW before any request is sent.
                string tmpHwID = GetLineMacAddresses();
                if (string.IsNullOrEmpty(tmpHwID))
                {
                    return (ActiveRtn.PC_HAVE_NO_ONLINE_HW, "no online network adapter ");
                }

                string packData = PackQuerySendData(SNID, tmpHwID, value.ToString());
                byte[] sendData = EasyEncode2BYTE(packData);
                if (sendData == null)
                {
                    return (ActiveRtn.UNKNOWEXCEPTION, "encode error");
                }

                var rtn = await PPSendRequestAsync(tmpUrl, sendData);
                if (rtn.Item1 == ActiveRtn.SUCCESS)
                {
                    // The reply is decoded with the same MAC that was sent, upper-cased, and the
                    // saved file may be deleted on rejection.
                    return ProcessQueryResponse(rtn.Item3, tmpHwID.ToUpper(), SNID, regFile);
                }
                else
                {
                    return (rtn.Item1, rtn.Item2);
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes UNKNOWEXCEPTION carrying its message.
                return (ActiveRtn.UNKNOWEXCEPTION, ex.Message);
            }
        }

        public static async Task<(ActiveRtn rtn, string msg)> Active(string SNID, string email, string telphone)
        {
            try
            {
                string tmpUrl = ServerUrl;
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                var deviceType = DeviceType.Windows;
                int value = (int)deviceType;
                string tmpHwID = GetLineMacAddresses();
                if (string.IsNullOrEmpty(tmpHwID))
                {
                    return (ActiveRtn.PC_HAVE_NO_ONLINE_HW, "no online network adapter ");
                }

                // Email and telephone go into the request as given, whereas PackQuerySendData
                // sends the literal text "null" for both.
                string packData = PackActiveSendData(SNID, tmpHwID, value.ToString(), email, telphone);
                byte[] sendData = EasyEncode2BYTE(packData);
                if (sendData == null)
                {
                    return (ActiveRtn.UNKNOWEXCEPTION, "encode error");
                }

                var rtn = await PPSendRequestAsync(tmpUrl, sendData);
                if (rtn.Item1 == ActiveRtn.SUCCESS)
                {
                    return ProcessActiveResponse(rtn.Item3, tmpHwID.ToUpper());
                }
                else
                {
                    return (rtn.Item1, rtn.Item2);
                }
            }
            catch (Exception ex)
            {
                return (ActiveRtn.UNKNOWEXCEPTION, ex.Message);
            }
        }

        /// <summary>
        /// Builds one "key:value" line per field, each ending in "\n", for example
        /// "cmd:query\nsnid:…\n". The field order is fixed and the version is always "700".
        /// </summary>
        private static string PackQuerySendData(string SNID, string hwID, string devType)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(PPREG_INFO_CMD); sb.Append(":"); sb.Append(PPREG_CMD_QUERY); sb.Append("\n");
            sb.Append(PPREG_INFO_SNID); sb.Append(":"); sb.Append(SNID); sb.Append("\n");
            sb.Append(PPREG_INFO_HWID); sb.Append(":"); sb.Append(hwID); sb.Append("\n");
            sb.Append(PPREG_INFO_DETYPE); sb.Append(":"); sb.Append(devType); sb.Append("\n");
            sb.Append(PPREG_INFO_EMAIL); sb.Append(":"); sb.Append("null"); sb.Append("\n");
            sb.Append(PPREG_INFO_TELPHONE); sb.Append(":"); sb.Append("null"); sb.Append("\n");
            sb.Append(PPREG_INFO_VSERION); sb.Append(":"); sb.Append("700"); sb.Append("\n");
            string ret = sb.ToString();
            return ret;
        }

        private static string PackActiveSendData(string SNID, string hwID, string devType, string email, string telphone)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(PPREG_INFO_CMD); sb.Append(":"); sb.Append(PPREG_CMD_REGISTER); sb.Append("\n");
            sb.Append(PPREG_INFO_SNID); sb.Append(":"); sb.Append(SNID); sb.Append("\n");
            sb.Append(PPREG_INFO_HWID); sb.Append(":"); sb.Append(hwID); sb.Append("\n");
            sb.Append(PPREG_INFO_DETYPE); sb.Append(":"); sb.Append(devType); sb.Append("\n");
            sb.Append(PPREG_INFO_EMAIL); sb.Append(":"); sb.Append(email); sb.Append("\n");
            sb.Append(PPREG_INFO_TELPHONE); sb.Append(":"); sb.Append(telphone); sb.Append("\n");
            sb.Append(PPREG_INFO_VSERION); sb.Append(":"); sb.Append("700"); sb.Append("\n");
            string ret = sb.ToString();
            return ret;
        }

        /// <summary>
        /// Returns null on empty input or any encoding failure, which callers report as "encode
        /// error". The text is encoded as UTF-8 while the key uses big5.
        /// </summary>
        private static byte[] EasyEncode2BYTE(string inStr)
        {
            if (string.IsNullOrEmpty(inStr)) return null;
            try
            {
                byte[] value = Encoding.UTF8.GetBytes(inStr);
                byte[] key = Encoding.GetEncoding("big5").GetBytes(Plugin_DEF_EZDECODE_KEY);
                byte[] mData = _misc.EasyEncodeEx_Bin(value, key);
                return mData;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static async Task<(ActiveRtn, string, byte[])> PPSendRequestAsync(string fullUrl, byte[] extraData)
        {
            try
            {
                // A new HttpClient is created per call with a 30-second limit, and the POST body
                // is the encoded bytes as they are.
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    var content = new ByteArrayContent(extraData);
                    var response = await client.PostAsync(fullUrl, content);

                    if (response.IsSuccessStatusCode)
                    {
                        byte[] responseBytes = await response.Content.ReadAsByteArrayAsync();
                        // The body is returned undecoded, for the caller to tell an "ng" error
                        // from encoded data.
                        return (ActiveRtn.SUCCESS, string.Empty, responseBytes);
                    }
                    else
                    {
                        return (ActiveRtn.SERVER_FAIL, $"HTTP Error: {response.StatusCode}", null);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its timeout as TaskCanceledException, so it maps to
                // CONNECT_TIMEOUT here.
                return (ActiveRtn.CONNECT_TIMEOUT, "Timeout", null);
            }
            catch (Exception ex)
            {
                return (ActiveRtn.UNKNOWEXCEPTION, ex.Message, null);
            }
        }

        private static string DecordRawData(byte[] rawData, string decodekey)
        {
            PPRc4 rc4 = new PPRc4();
            // The stored data is ASCII hex text, and trailing NUL padding is dropped before
            // parsing.
            string hexString = Encoding.ASCII.GetString(rawData).TrimEnd('\0');
            byte[] hexToBytes = _misc.GetString2Byte(hexString);
            if (hexToBytes == null)
            {
                return string.Empty;
            }

            // The key is the MAC as UTF-16 bytes, so a 12-character MAC gives 24 key bytes.
            byte[] keyBytes = Encoding.Unicode.GetBytes(decodekey);
            byte[] decodedData = _misc.EasyDecodeEx_Bin(hexToBytes, keyBytes);
            if (decodedData == null)
            {
                return string.Empty;
            }

            // Both RC4 keystreams are XORed over the data, each from a freshly initialised state,
            // so earlier calls do not affect this one.
            PPRc4.RC4Key key1 = new PPRc4.RC4Key();
            PPRc4.RC4Key key2 = new PPRc4.RC4Key();
            if (rc4.RC4Init(PPREG_RC4KEY_1, PPREG_RC4KEY_1.Length, key1) &&
                rc4.RC4Init(PPREG_RC4KEY_2, PPREG_RC4KEY_2.Length, key2))
            {
                rc4.RC4Works(decodedData, decodedData.Length, key2);
                rc4.RC4Works(decodedData, decodedData.Length, key1);

                // The plain text is UTF-16, with trailing NULs removed.
                string result = Encoding.Unicode.GetString(decodedData).TrimEnd('\0');
                return result;
            }
            return string.Empty;
        }

        private static (ActiveRtn, string) ProcessQueryResponse(byte[] rawData, string hwIDUpper, string SNID, string regFile)
        {
            // Replies starting with "ng" are plain-text errors rather than encoded data.
            if (rawData.Length >= 2 && rawData[0] == 'n' && rawData[1] == 'g')
            {
                string msg = Encoding.Default.GetString(rawData).Trim();
                // A bare "ng" is treated as a server failure and keeps the saved file; anything
                // longer, such as "ng:-21", is a rejection that deletes it.
                if (msg.Length == 2)
                {
                    return (ActiveRtn.SERVER_FAIL, msg);
                }
                else
                {
                    File.Delete(regFile);
                    return (ActiveRtn.SN_NOT_VAILDATE, msg);
                }
            }

            string InfoMsg = DecordRawData(rawData, hwIDUpper);
            if (!string.IsNullOrEmpty(InfoMsg))
            {
                PPSvrResponse response = ParseResponse(InfoMsg);
                // Code 1 or 3 is accepted, and both the hwid and the activation code must match,
                // ignoring case.
                if ((response.Code == 1 || response.Code == 3) &&
                    response.Hwid.ToUpper().CompareTo(hwIDUpper.ToUpper()) == 0 &&
                    response.ActCode.ToUpper().CompareTo(SNID.ToUpper()) == 0)
                {
                    return (ActiveRtn.SUCCESS, "success");
                }
                else
                {
                    // A reply that decodes but does not match deletes the saved activation.
                    File.Delete(regFile);
                    return (ActiveRtn.SN_NOT_VAILDATE, "sn not support");
                }
            }
            // A reply that cannot be decoded leaves the file in place.
            return (ActiveRtn.UNKNOWEXCEPTION, "Decode fail");
        }

        private static (ActiveRtn, string) ProcessActiveResponse(byte[] rawData, string hwIDUpper)
        {
            if (rawData.Length >= 2 && rawData[0] == 'n' && rawData[1] == 'g')
            {
                string msg = Encoding.Default.GetString(rawData);
                // The message is not trimmed, so only an exact "ng:-4" maps to
                // SN_HAS_REGISTER_BY_OTHER; every other "ng" reply becomes SN_NOT_VAILDATE.
                switch (msg)
                {
                    case "ng:-4":
                        return (ActiveRtn.SN_HAS_REGISTER_BY_OTHER, msg);
                    case "ng:-21":
                    default:
                        return (ActiveRtn.SN_NOT_VAILDATE, msg);
                }
            }

            string InfoMsg = DecordRawData(rawData, hwIDUpper);
            if (!string.IsNullOrEmpty(InfoMsg))
            {
                PPSvrResponse response = ParseResponse(InfoMsg);
                // Only code 1 is accepted here, unlike the query path, which also takes 3.
                if (response.Code == 1 && response.Hwid.ToUpper().CompareTo(hwIDUpper.ToUpper()) == 0)
                {
                    string programDataPath1 = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string programDataPath = Path.Combine(programDataPath1, "Sollano", "reg");
                    Directory.CreateDirectory(programDataPath);
                    string regFile = Path.Combine(programDataPath1, "Sollano", "reg", "PPAIJR.bin");
                    // The encoded reply is saved as received, so it decodes later only with this
                    // MAC.
                    File.WriteAllBytes(regFile, rawData);
                    return (ActiveRtn.SUCCESS, "success");
                }
                else
                {
                    return (ActiveRtn.SN_NOT_VAILDATE, "sn not support");
                }
            }
            return (ActiveRtn.UNKNOWEXCEPTION, "Decode fail");
        }

        private static PPSvrResponse ParseResponse(string rawText)
        {
            if (string.IsNullOrEmpty(rawText)) return null;
            PPSvrResponse response = new PPSvrResponse();
            // Splitting on both '\n' and '\r' and dropping empty entries handles LF and CRLF line
            // endings alike.
            var splitData = rawText.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var data in splitData)
            {
                // Only the first colon splits a line, so values may contain colons; lines without
                // a colon are skipped.
                int keyIdx = data.IndexOf(':');
                if (keyIdx == -1) { continue; }
                // Keys compare in lower case. Unknown keys are ignored, and a repeated key keeps
                // its last value.
                string key = data.Substring(0, keyIdx).Trim().ToLower();
                string val = data.Substring(keyIdx + 1).Trim();
                switch (key)
                {
                    case PPREG_RET_CODE:
                        // A non-numeric code leaves Code at 0, which no caller accepts.
                        if (int.TryParse(val, out int code)) response.Code = code;
                        break;
                    case PPREG_INFO_ACTIVECODE:
                        response.ActCode = val; break;
                    case PPREG_INFO_HWID:
                        response.Hwid = val; break;
                    case "acdate":
                        response.AcDate = val; break;
                }
            }
            return response;
        }

        private static List<string> GetMacAddresses()
        {
            // Adapters are filtered by type and description but not by status, so disconnected
            // adapters are included.
            List<string> v_list = NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                             ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .Where(ni => !IsVirtualByName(ni.Description))
                .Select(ni => BitConverter.ToString(ni.GetPhysicalAddress().GetAddressBytes()).Replace("-", ""))
                .ToList();
            return v_list;
        }

        private static bool IsVirtualByName(string description)
        {
            string[] virtualKeywords = new[] {
            "virtual", "vmware", "hyper-v", "vbox", "virtualbox", "vpn", "docker", "pseudo"
            };
            // Case-insensitive substring match, so "Hyper-V Virtual Ethernet Adapter" is excluded.
            return virtualKeywords.Any(k => description.ToLower().Contains(k));
        }

        private static string GetLineMacAddresses()
        {
            var v_list = NetworkInterface.GetAllNetworkInterfaces()
            .Where(ni => ni.OperationalStatus == OperationalStatus.Up)
            .Where(ni => ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                         ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
            .Where(ni => !IsVirtualByName(ni.Description))  // 過濾虛擬網卡
            .ToList();

            // Which adapter comes first follows the order GetAllNetworkInterfaces returns.
            if (v_list.Count > 0)
            {
                byte[] addressBytes = v_list[0].GetPhysicalAddress().GetAddressBytes();
                string hwID = BitConverter.ToString(addressBytes).Replace("-", "");
                return hwID;
            }
            return string.Empty;
        }
    }
}
