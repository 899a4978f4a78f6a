/*
 * Defines the message and event-argument data types. MessageArgs and UsbMessageArgs carry the same
 * envelope fields, but the body is a ResponseBody holding a content string in one and a JObject in
 * the other. Content is the base for typed payloads carrying a message type and ids. Bind, scan
 * and device payloads derive from it. The small EventArgs classes at the end use primary
 * constructors to copy their arguments into public fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace MideRia;

public class MessageArgs : EventArgs
{
    public Command cmd;
    public int flags;
    public int sessionId;
    public int bodyLength;
    public ResponseBody body;
    public Content ParsedContent;
}

public class UsbMessageArgs
{
    public Command cmd;
    public int flags;
    public int sessionId;
    public int bodyLength;
    public JObject body;
    public Content ParsedContent;
}

public class ResponseBody
{
    public string content;
}
public class Content : EventArgs
{
    public Message msgType;
    public string uid;
    public string penid;
}

public class ServerResponseContent
{
    public ResponseCode code;
    public string data;
}
/// <summary>
/// Adds the same code and data pair as ServerResponseContent on top of the Content ids.
/// </summary>
public class BindContent : Content
{
    public ResponseCode code;
    public string data;
}
public class ScanContent : Content
{
    public string fromUid;
    public string toUid;
    public ScanText text;
}

public class ScanText
{
    public int scanLang;
    public string scanBody;

    /// <summary>
    /// For example, scanLang 2 with scanBody "abc" gives "Language: 2, body: abc".
    /// </summary>
    public override string ToString() {
        return $"Language: { scanLang.ToString() }, body: { scanBody }";
    }
}
/// <summary>
/// Matches ScanContent's sender and receiver ids, but its text field holds a DeviceInfo instead of
/// a ScanText.
/// </summary>
public class DeviceContent : Content
{
    public string fromUid;
    public string toUid;
    public DeviceInfo text;
}

public class DeviceInfo
{
    public string devId;
    public string devModel;
    public string firmwareVer;
    public string appVer;
    public bool direction;
    public int scanLang;
    public int uiLang;
    public int shutdownTime;
    public int sleepTime;
    public int electric;
}

/// <summary>
/// The constructor arguments come in a different order from the fields: info, then type, then from.
/// </summary>
public class DeviceInfoEventArgs(DeviceInfo info, Message type, ConnectType from) : EventArgs
{
    public Message MsgType = type;
    public DeviceInfo Info = info;
    public ConnectType From = from;
}

public class PenErrorEventArgs(Command cmd, ResponseCode code, ConnectType from) : EventArgs {
    public Command Cmd = cmd;
    public ResponseCode Code = code;
    public ConnectType From = from;
}

public class ButtonEventArgs(int buttonId) : EventArgs {
    public int ButtonId = buttonId;
}

public class BatteryEventArgs(int percentage) : EventArgs {
    public int Percentage = percentage;
}

public class LanguageSetEventArgs(int langId) : EventArgs {
    public int LanguageId = langId;
}

public class ScanEventArgs(string text) : EventArgs {
    public string Text = text;
}

public class BoolEventArgs(bool value) : EventArgs {
    public bool Value = value;
}
