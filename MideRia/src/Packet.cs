/*
 * Builds the command packets exchanged with the pen, each holding a command code, a session id and
 * a body. The constructor is private, so every packet comes from a static factory that sets cmd
 * and a typed body. Message-type packets carry sender and receiver ids plus a text that is either
 * a plain string or a MessageText object. ToUsbPacket rewraps the current body as serialized JSON,
 * leaving out null fields.
 */
using Newtonsoft.Json;
using System.Net.Sockets;

namespace MideRia
{
    /// <summary>
    /// Marks the structs that can stand in Packet.body.
    /// </summary>
    public interface IBody { }

    /// <summary>
    /// Client/server packet objects and utilities
    /// </summary>
    public class Packet
    {
        public Command cmd;

        public int sessionId;

        public IBody body;

        /// <summary>
        /// Omitting nulls keeps unset MessageText fields and empty members out of the JSON.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        private Packet() { }

        /// <summary>
        /// The registration type is always 1 for packets built here.
        /// </summary>
        public static Packet CreateRegisterPacket(string uid)
        {
            return new Packet
            {
                cmd = Command.Register,
                body = new RegisterBody { uid = uid, type = 1 }
            };
        }

        public static Packet CreateBindPacket(string uid, string penId)
        {
            return new Packet
            {
                cmd = Command.Bind,
                body = new BindBody { uid = uid, penid = penId }
            };
        }

        /// <summary>
        /// Only the pen id is sent; no uid is included in this body.
        /// </summary>
        public static Packet CreateGetClientPacket(string penId)
        {
            return new Packet
            {
                cmd = Command.GetConnectedClient,
                body = new GetClientBody { penid = penId }
            };
        }

        public static Packet CreateDeviceInfoPacket(string uid, string penId)
        {
            return new Packet
            {
                cmd = Command.Message,
                body = new MessageBody { msgType = Message.DeviceInfo, fromUid = uid, toUid = penId, text = "" }
            };
        }

        public static Packet CreateBatteryPacket(string uid, string penId)
        {
            return new Packet
            {
                cmd = Command.Message,
                body = new MessageBody { msgType = Message.Battery, fromUid = uid, toUid = penId, text = "" }
            };
        }

        public static Packet CreateScanLanguagePacket(string uid, string penId, int langId)
        {
            // The JSON-like text is assembled by hand with an unquoted key. For example, langId 3
            // gives "{ scanLang: 3 }".
            var text = @"{ scanLang: " + langId.ToString() + " }";
            return new Packet
            {
                cmd = Command.Message,
                body = new MessageBody { msgType = Message.SetLanguage, fromUid = uid, toUid = penId, text = text }
            };
        }

        public static Packet CreateUiLanguagePacket(string uid, string penId, int langId)
        {
            var text = @"{ uiLang: " + langId.ToString() + " }";
            return new Packet
            {
                cmd = Command.Message,
                body = new MessageBody { msgType = Message.SetUiLanguage, fromUid = uid, toUid = penId, text = text }
            };
        }

        /// <summary>
        /// The text is an object here rather than a string; true means right hand.
        /// </summary>
        public static Packet CreateDirectionPacket(string uid, string penId, bool isRightHand)
        {
            return new Packet
            {
                cmd = Command.Message,
                body = new MessageBody
                {
                    msgType = Message.SetDirection,
                    fromUid = uid,
                    toUid = penId,
                    text = new MessageText { direction = isRightHand }
                }
            };
        }

        /// <summary>
        /// The enum value is sent as its integer in timeType, and CreateSleepPacket below follows
        /// the same pattern.
        /// </summary>
        public static Packet CreateShutdownPacket(string uid, string penId, ShutdownTime time)
        {
            return new Packet
            {
                cmd = Command.Message,
                body = new MessageBody
                {
                    msgType = Message.SetAutoShutdown,
                    fromUid = uid,
                    toUid = penId,
                    text = new MessageText { timeType = (int)time },
                }
            };
        }

        public static Packet CreateSleepPacket(string uid, string penId, SleepTime time)
        {
            return new Packet
            {
                cmd = Command.Message,
                body = new MessageBody
                {
                    msgType = Message.SetAutoSleep,
                    fromUid = uid,
                    toUid = penId,
                    text = new MessageText { timeType = (int)time },
                }
            };
        }

        /// <summary>
        /// No body is set, so the serialized packet carries only cmd and a default sessionId of 0.
        /// </summary>
        public static Packet CreateHeartbeatPacket()
        {
            return new Packet
            {
                cmd = Command.Heatbeat
            };
        }

        /// <summary>
        /// Replaces body in place, so each call wraps whatever body is current; calling it twice
        /// nests one wrapper inside another.
        /// </summary>
        public void ToUsbPacket()
        {
            body = new UsbBody { content = JsonConvert.SerializeObject(body, settings) };
        }
    }
}
