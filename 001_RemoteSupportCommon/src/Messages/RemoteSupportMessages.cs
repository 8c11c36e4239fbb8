/*
 * Defines the binary messages exchanged between viewer, sharer and relay. Each class derives from
 * GenericMessage, encodes itself with GetRawMessage, and is decoded by a static GetMessage that
 * takes the full received byte array. Every encoded message starts with the same six bytes: byte 1
 * holds the MessageType value, and bytes 2 to 5 hold the total message length as an Int32 written
 * by BitConverter, so a reader can frame the stream before choosing a decoder. Strings are UTF-8,
 * packed back to back in a fixed order, with each byte length stored high byte first in a two-byte
 * header slot. Several messages put protocol version 2 in byte 6, which ParseProtocolVersion reads
 * separately from GetMessage.
 */
using Microsoft.Win32;
using RemoteSupportCommon.Helpers;
using System;
using System.Text;
using System.Windows.Forms;

namespace RemoteSupportCommon.Messages
{
    //Viewer to Relay
    public class ViewerConnectionMessage : GenericMessage
    {
        /// <summary>
        /// GetRawMessage passes these strings straight to Encoding.UTF8.GetBytes, which throws
        /// ArgumentNullException on null, so RoomId, Username, ComputerName, Password and MachineId
        /// must be non-null before encoding.
        /// </summary>
        public string RoomId { get; private set; }
        public string Username { get; private set; }
        public int UserId { get; private set; }

        public string MachineId { get; private set; }
        public string ComputerName { get; private set; }
        /// <summary>
        /// WebSessionId is sent as a 16-byte GUID, not as text. It must therefore parse as a GUID
        /// string unless it is null or empty, and after decoding it comes back in the GUID's
        /// standard hyphenated string form.
        /// </summary>
        public string WebSessionId { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// Role travels as a single byte at offset 17 and is not interpreted here.
        /// </summary>
        public byte Role { get; private set; }

        public ViewerConnectionMessage(string roomId, string username, int userId, string machineId, string computerName, string webSessionId, string password, byte role)
        {
            RoomId = roomId;
            Username = username;
            UserId = userId;
            MachineId = machineId;
            ComputerName = computerName;
            WebSessionId = webSessionId;
            Password = password;
            Role = role;
        }

        public override MessageType Type { get { return MessageType.ViewerConnection; } }

        /// <summary>
        /// Lays out a 38-byte fixed header followed by five strings. Byte 6 is the version, bytes 7
        /// to 16 hold five two-byte lengths, byte 17 is Role, bytes 18 to 21 are UserId and bytes
        /// 22 to 37 are the web session GUID. From byte 38 come RoomId, Username, ComputerName,
        /// Password and MachineId, in that order.
        /// </summary>
        public override byte[] GetRawMessage()
        {
            byte[] bytesRoomId = Encoding.UTF8.GetBytes(RoomId);
            byte[] bytesUser = Encoding.UTF8.GetBytes(Username);
            byte[] bytesComputerName = Encoding.UTF8.GetBytes(ComputerName);
            byte[] bytesPassword = Encoding.UTF8.GetBytes(Password);
            byte[] bytesMachineId = Encoding.UTF8.GetBytes(MachineId);
            // Lengths are UTF-8 byte counts, not character counts. Example: RoomId "abc", Username
            // "bob" and three empty strings give 38 + 3 + 3 = 44 bytes, with RoomId at 38 to 40
            // and Username at 41 to 43.
            int lengthMessage = 38 + bytesRoomId.Length + bytesUser.Length + bytesComputerName.Length + bytesPassword.Length + bytesMachineId.Length;

            byte[] rawMessage = new byte[lengthMessage];

            // Byte 1 is the type tag, and bytes 2 to 5 are the total length in platform byte order
            // (little-endian on x86 and x64). The tag written here must agree with the Type
            // property.
            rawMessage[1] = (byte)MessageType.ViewerConnection;
            Buffer.BlockCopy(BitConverter.GetBytes(lengthMessage), 0, rawMessage, 2, 4);

            // Protocol version 2, which ParseProtocolVersion reads back without decoding the rest.
            rawMessage[6] = 2;

            // Each length is stored high byte first. Example: 300 bytes become 300 / 256 = 1 and
            // 300 % 256 = 44, and GetMessage rebuilds 1 * 256 + 44 = 300. A pair of bytes holds
            // lengths from 0 to 65535.
            rawMessage[7] = (byte)(bytesRoomId.Length / 256);
            rawMessage[8] = (byte)(bytesRoomId.Length % 256);

            rawMessage[9] = (byte)(bytesUser.Length / 256);
            rawMessage[10] = (byte)(bytesUser.Length % 256);

            rawMessage[11] = (byte)(bytesComputerName.Length / 256);
            rawMessage[12] = (byte)(bytesComputerName.Length % 256);

            rawMessage[13] = (byte)(bytesPassword.Length / 256);
            rawMessage[14] = (byte)(bytesPassword.Length % 256);

            rawMessage[15] = (byte)(bytesMachineId.Length / 256);
            rawMessage[16] = (byte)(bytesMachineId.Length % 256);

            rawMessage[17] = Role;

            byte[] bytesUserId = BitConverter.GetBytes(UserId);
            // A null or empty WebSessionId gets a fresh random GUID, so two calls on the same
            // instance can produce different bytes. A non-empty value that is not a GUID string
            // makes the Guid constructor throw FormatException.
            byte[] bytesWebSessionId = (string.IsNullOrEmpty(WebSessionId)) ? Guid.NewGuid().ToByteArray() : new Guid(WebSessionId).ToByteArray();
            Buffer.BlockCopy(bytesUserId, 0, rawMessage, 18, 4);
            Buffer.BlockCopy(bytesWebSessionId, 0, rawMessage, 22, 16);

            // Each string's offset is 38 plus the lengths of all strings before it. This order
            // must match the offsets summed in GetMessage.
            Buffer.BlockCopy(bytesRoomId, 0, rawMessage, 38, bytesRoomId.Length);
            Buffer.BlockCopy(bytesUser, 0, rawMessage, 38 + bytesRoomId.Length, bytesUser.Length);
            Buffer.BlockCopy(bytesComputerName, 0, rawMessage, 38 + bytesRoomId.Length + bytesUser.Length, bytesComputerName.Length);
            Buffer.BlockCopy(bytesPassword, 0, rawMessage, 38 + bytesRoomId.Length + bytesUser.Length + bytesComputerName.Length, bytesPassword.Length);
            Buffer.BlockCopy(bytesMachineId, 0, rawMessage, 38 + bytesRoomId.Length + bytesUser.Length + bytesComputerName.Length + bytesPassword.Length, bytesMachineId.Length);

            return rawMessage;
        }

        /// <summary>
        /// Reads every field at the offset GetRawMessage writes it. All positions come from the
        /// embedded lengths, so the array must hold the whole message; a shorter one makes ToInt32
        /// or GetString throw. The version byte is not read here.
        /// </summary>
        public static GenericMessage GetMessage(byte[] message)
        {
            int userId = BitConverter.ToInt32(message, 18);
            byte[] bytesGuid = new byte[16];
            Buffer.BlockCopy(message, 22, bytesGuid, 0, 16);
            Guid guidWebSessionId = new Guid(bytesGuid);

            // Strings are read in the order they were written, each starting at 38 plus the byte
            // lengths already consumed.
            int lengthRoomId = message[7] * 256 + message[8];
            string roomId = Encoding.UTF8.GetString(message, 38, lengthRoomId);

            int lengthUser = message[9] * 256 + message[10];
            string user = Encoding.UTF8.GetString(message, 38 + lengthRoomId, lengthUser);

            int lengthComputerName = message[11] * 256 + message[12];
            string computerName = Encoding.UTF8.GetString(message, 38 + lengthRoomId + lengthUser, lengthComputerName);

            int lengthPassword = message[13] * 256 + message[14];
            string password = Encoding.UTF8.GetString(message, 38 + lengthRoomId + lengthUser + lengthComputerName, lengthPassword);

            int lengthMachineId = message[15] * 256 + message[16];
            string machineId = Encoding.UTF8.GetString(message, 38 + lengthRoomId + lengthUser + lengthComputerName + lengthPassword, lengthMachineId);

            byte role = message[17];

            // The constructor takes its arguments in a different order from the wire order of the
            // strings (machineId before computerName, password after webSessionId). Keep the
            // positions aligned with the constructor when editing.
            return new ViewerConnectionMessage(roomId, user, userId, machineId, computerName, guidWebSessionId.ToString(), password, role);
        }

        /// <summary>
        /// Returns byte 6, which the encoder sets to 2, so a caller can check the version before
        /// calling GetMessage.
        /// </summary>
        public static int ParseProtocolVersion(byte[] message)
        {
            return message[6];
        }
    }

    //Viewer to Sharer
    public class SendCommandMessage : GenericMessage
    {
        public CommandName Command { get; private set; }
        /// <summary>
        /// Key is null when the one-argument constructor is used, and that alone decides whether
        /// the encoded message is 7 or 11 bytes.
        /// </summary>
        public Keys? Key { get; private set; }

        public SendCommandMessage(CommandName command)
        {
            Command = command;
        }
        public SendCommandMessage(CommandName command, Keys key)
        {
            Command = command;
            Key = key;
        }

        public override MessageType Type { get { return MessageType.SendCommand; } }

        /// <summary>
        /// Encodes the command as one byte at offset 6. When Key is set, it also writes the Keys
        /// value as an Int32 at offsets 7 to 10, in platform byte order.
        /// </summary>
        public override byte[] GetRawMessage()
        {
            int length = 7;
            if (Key != null) { length += 4; }

            byte[] rawMessage = new byte[length];

            rawMessage[1] = (byte)MessageType.SendCommand;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, rawMessage, 2, 4);

            rawMessage[6] = (byte)Command;

            if (Key != null)
            {
                Buffer.BlockCopy(BitConverter.GetBytes((int)Key), 0, rawMessage, 7, 4);
            }

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            CommandName command = (CommandName)message[6];
            // The optional key is detected from the array length rather than the header length.
            // Any array longer than 7 bytes is therefore read as carrying a key, so the array
            // passed in must be exactly one message.
            if (message.Length > 7)
            {
                Keys key = (Keys)BitConverter.ToInt32(message, 7);
                return new SendCommandMessage(command, key);
            }
            else
            {
                return new SendCommandMessage(command);
            }
        }
    }

    //Relay -- Sharer
    public class NoViewerLeftRelayMessage : GenericMessage
    {
        public NoViewerLeftRelayMessage()
        {
        }

        public override MessageType Type { get { return MessageType.NoViewerLeft; } }

        public override byte[] GetRawMessage()
        {
            // Carries no payload: the message is the six-byte header alone, and its meaning rests
            // entirely on the type byte.
            int length = 6;
            byte[] rawMessage = new byte[length];
            rawMessage[1] = (byte)MessageType.NoViewerLeft;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, rawMessage, 2, 4);
            return rawMessage;
        }

        /// <summary>
        /// The input bytes are ignored because the type byte has already selected this decoder and
        /// there is nothing more to read.
        /// </summary>
        public static GenericMessage GetMessage(byte[] message)
        {
            return new NoViewerLeftRelayMessage();
        }
    }

    //Viewer -> Sharer
    public class ChangeMonitorMessage : GenericMessage
    {
        public ChangeMonitorMessage()
        {
        }

        public override MessageType Type { get { return MessageType.ChangeMonitor; } }

        public override byte[] GetRawMessage()
        {
            // Header-only, with the same six-byte layout as NoViewerLeftRelayMessage; no monitor
            // index is carried.
            int length = 6;
            byte[] rawMessage = new byte[length];
            rawMessage[1] = (byte)MessageType.ChangeMonitor;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, rawMessage, 2, 4);

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            return new ChangeMonitorMessage();
        }
    }

    /// <summary>
    /// Header-only message whose user-facing text is built locally by GetText rather than sent on
    /// the wire.
    /// </summary>
    public class CannotCaptureSessionMessage : GenericMessage
    {
        /// <summary>
        /// Joins two translated lines with Environment.NewLine. The text is looked up on each call
        /// rather than stored in the message.
        /// </summary>
        public string GetText()
        {
            return (
                Lang.Translate("V1", "TheSharerSCurrentDesktopCannotBeCapturedAtTheMoment")
                + Environment.NewLine + Lang.Translate("V1", "PleaseWaitUntilTheSharerComesBackToTheLastDesktopDisplayed")
                );
        }

        public CannotCaptureSessionMessage()
        {
        }

        public override MessageType Type { get { return MessageType.CannotCaptureSession; } }

        public override byte[] GetRawMessage()
        {
            int length = 6;
            byte[] rawMessage = new byte[length];
            rawMessage[1] = (byte)MessageType.CannotCaptureSession;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, rawMessage, 2, 4);

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            return new CannotCaptureSessionMessage();
        }
    }

    //Relay -> Viewer
    public class SharerHasLeftMessage : GenericMessage
    {
        /// <summary>
        /// Like CannotCaptureSessionMessage, the explanation is produced locally from two
        /// translated lines; only the six-byte header is transmitted.
        /// </summary>
        public string GetText()
        {
            return (
                Lang.Translate("V1", "TheLastSharerHasLeftTheRoom")
                + Environment.NewLine + Lang.Translate("V1", "PleaseWaitUntilAScreenIsShared")
                );
        }

        public SharerHasLeftMessage()
        {
        }

        public override MessageType Type { get { return MessageType.SharerHasLeft; } }

        public override byte[] GetRawMessage()
        {
            int length = 6;
            byte[] rawMessage = new byte[length];
            rawMessage[1] = (byte)MessageType.SharerHasLeft;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, rawMessage, 2, 4);

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            return new SharerHasLeftMessage();
        }
    }

    //Sharer -> Viewer
    public class ClipboardMessage : GenericMessage
    {
        /// <summary>
        /// Content must be non-null when encoding, because it goes straight to
        /// Encoding.UTF8.GetBytes.
        /// </summary>
        public string Content { get; private set; }

        public ClipboardMessage(string content)
        {
            Content = content;
        }

        public override MessageType Type { get { return MessageType.ClipboardChanged; } }

        /// <summary>
        /// Layout is the header, a two-byte content length at offsets 6 and 7, and the content from
        /// offset 8. The total length is 8 plus the UTF-8 byte count.
        /// </summary>
        public override byte[] GetRawMessage()
        {
            byte[] bytesContent = Encoding.UTF8.GetBytes(Content);
            int lengthMessage = 8 + bytesContent.Length;

            byte[] rawMessage = new byte[lengthMessage];

            rawMessage[1] = (byte)MessageType.ClipboardChanged;
            Buffer.BlockCopy(BitConverter.GetBytes(lengthMessage), 0, rawMessage, 2, 4);

            rawMessage[6] = (byte)(bytesContent.Length / 256);
            rawMessage[7] = (byte)(bytesContent.Length % 256);

            Buffer.BlockCopy(bytesContent, 0, rawMessage, 8, bytesContent.Length);

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            // The content length comes from the Int32 total at bytes 2 to 5 minus the 8 header
            // bytes, not from bytes 6 and 7. Example: 100 bytes of content give a total of 108,
            // and 108 - 8 = 100.
            int lengthContent = BitConverter.ToInt32(message, 2) - 8;
            return new ClipboardMessage(Encoding.UTF8.GetString(message, 8, lengthContent));
        }
    }

    //Relay -> Viewer
    public class SharerSessionSwitchMessage : GenericMessage
    {
        /// <summary>
        /// Maps Reason to two translated lines: what the sharer did, and what the viewer should
        /// wait for. Any value outside the eight listed cases returns the empty string.
        /// </summary>
        public string GetTextReason()
        {
            string reason = "";
            switch (Reason)
            {
                case SessionSwitchReason.SessionLogon:
                    reason = Lang.Translate("V1", "TheLastSharerHasLoggedOn") + Environment.NewLine + Lang.Translate("V1", "PleaseWaitUntilTheScreenIsSharedBack");
                    break;
                case SessionSwitchReason.SessionLogoff:
                    reason = Lang.Translate("V1", "TheLastSharerHasLoggedOff") + Environment.NewLine + Lang.Translate("V1", "PleaseWaitUntilAScreenIsShared");
                    break;
                case SessionSwitchReason.SessionLock:
                    reason = Lang.Translate("V1", "TheLastSharerHasLockedHisSession") + Environment.NewLine + Lang.Translate("V1", "PleaseWaitUntilTheSharerUnlocksHisSession");
                    break;
                case SessionSwitchReason.SessionUnlock:
                    reason = Lang.Translate("V1", "TheLastSharerHasUnlockedHisSession") + Environment.NewLine + Lang.Translate("V1", "PleaseWaitUntilAScreenIsShared");
                    break;
                case SessionSwitchReason.RemoteConnect:
                    reason = Lang.Translate("V1", "TheLastSharerHasConnectedRemotely") + Environment.NewLine + Lang.Translate("V1", "PleaseWaitUntilAScreenIsShared");
                    break;
                case SessionSwitchReason.RemoteDisconnect:
                    reason = Lang.Translate("V1", "TheLastSharerHasDisconnectedRemotely") + Environment.NewLine + Lang.Translate("V1", "PleaseWaitUntilTheSharerLogsBack");
                    break;
                case SessionSwitchReason.ConsoleConnect:
                    reason = Lang.Translate("V1", "TheLastSharerHasConnectedFromTheConsole") + Environment.NewLine + Lang.Translate("V1", "PleaseWaitUntilAScreenIsShared");
                    break;
                case SessionSwitchReason.ConsoleDisconnect:
                    reason = Lang.Translate("V1", "TheLastSharerHasDisconnectedFromTheConsole") + Environment.NewLine + Lang.Translate("V1", "PleaseWaitUntilTheSharerLogsBack");
                    break;
            }

            return reason;
        }

        /// <summary>
        /// Reason uses the Microsoft.Win32 SessionSwitchReason enum, which is why that namespace is
        /// imported.
        /// </summary>
        public SessionSwitchReason Reason { get; private set; }

        public SharerSessionSwitchMessage(int reason)
        {
            // Only the low byte of the int is kept before the enum cast, matching the single byte
            // sent on the wire; for example, 258 becomes 2. GetMessage passes byte 6 widened to
            // int.
            Reason = (SessionSwitchReason)(byte)reason;
        }

        public override MessageType Type { get { return MessageType.SharerSessionSwitch; } }

        public override byte[] GetRawMessage()
        {
            int lengthMessage = 7;

            byte[] rawMessage = new byte[lengthMessage];

            rawMessage[1] = (byte)MessageType.SharerSessionSwitch;
            Buffer.BlockCopy(BitConverter.GetBytes(lengthMessage), 0, rawMessage, 2, 4);
            // The reason goes out as one byte at offset 6, and the total length is fixed at 7.
            rawMessage[6] = (byte)Reason;

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            return new SharerSessionSwitchMessage(message[6]);
        }
    }

    //Viewer -> Sharer / Sharer -> Relay -> Viewer
    public class UnattendedIncomingSessionMessage : GenericMessage
    {
        public UnattendedIncomingSessionMessage()
        {
        }

        public override MessageType Type { get { return MessageType.UnattendedIncomingSession; } }

        public override byte[] GetRawMessage()
        {
            // Seven bytes: the header plus version 2 at byte 6. ParseProtocolVersion reads that
            // byte, and GetMessage ignores it.
            int length = 7;
            byte[] rawMessage = new byte[length];
            rawMessage[1] = (byte)MessageType.UnattendedIncomingSession;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, rawMessage, 2, 4);
            rawMessage[6] = 2;
            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            return new UnattendedIncomingSessionMessage();
        }

        public static int ParseProtocolVersion(byte[] message)
        {
            return message[6];
        }
    }

    //Viewer -> Sharer
    public class UnattendedKeepAliveMessage : GenericMessage
    {
        public UnattendedKeepAliveMessage()
        {
        }

        public override MessageType Type { get { return MessageType.UnattendedKeepAlive; } }

        public override byte[] GetRawMessage()
        {
            // Same seven-byte, version-only layout as UnattendedIncomingSessionMessage; only the
            // type byte tells the two apart.
            int length = 7;
            byte[] rawMessage = new byte[length];
            rawMessage[1] = (byte)MessageType.UnattendedKeepAlive;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, rawMessage, 2, 4);
            rawMessage[6] = 2;
            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            return new UnattendedKeepAliveMessage();
        }

        public static int ParseProtocolVersion(byte[] message)
        {
            return message[6];
        }
    }

    //Sharer -> Relay
    public class UnattendedInitializationMessage : GenericMessage
    {
        public string UnattendedId { get; private set; }
        public string ComputerName { get; private set; }
        /// <summary>
        /// The constructor takes the id first, but the wire puts the computer name first.
        /// </summary>
        public UnattendedInitializationMessage(string unattendedId, string computerName)
        {
            UnattendedId = unattendedId;
            ComputerName = computerName;
        }

        public override MessageType Type { get { return MessageType.UnattendedInitialization; } }

        /// <summary>
        /// Twelve-byte header: byte 6 is version 2, byte 7 is left zero, bytes 8 and 9 hold the
        /// computer name length, and bytes 10 and 11 hold the id length. The computer name starts
        /// at offset 12, and the id follows it.
        /// </summary>
        public override byte[] GetRawMessage()
        {
            byte[] bytesComputerName = Encoding.UTF8.GetBytes(ComputerName);
            byte[] bytesUnattendedId = Encoding.UTF8.GetBytes(UnattendedId);
            int lengthMessage = 12 + bytesComputerName.Length + bytesUnattendedId.Length;

            byte[] rawMessage = new byte[lengthMessage];

            rawMessage[1] = (byte)MessageType.UnattendedInitialization;
            Buffer.BlockCopy(BitConverter.GetBytes(lengthMessage), 0, rawMessage, 2, 4);
            rawMessage[6] = 2;

            rawMessage[8] = (byte)(bytesComputerName.Length / 256);
            rawMessage[9] = (byte)(bytesComputerName.Length % 256);

            rawMessage[10] = (byte)(bytesUnattendedId.Length / 256);
            rawMessage[11] = (byte)(bytesUnattendedId.Length % 256);

            Buffer.BlockCopy(bytesComputerName, 0, rawMessage, 12, bytesComputerName.Length);
            Buffer.BlockCopy(bytesUnattendedId, 0, rawMessage, 12 + bytesComputerName.Length, bytesUnattendedId.Length);

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            // Decoding mirrors that order: the computer name at 12, then the id at 12 plus the
            // name's byte length. Example: a name "PC1" of 3 bytes puts the id at offset 15.
            int lengthComputerName = message[8] * 256 + message[9];
            string computerName = Encoding.UTF8.GetString(message, 12, lengthComputerName);

            int lengthUnattendedId = message[10] * 256 + message[11];
            string unattendedId = Encoding.UTF8.GetString(message, 12 + lengthComputerName, lengthUnattendedId);

            return new UnattendedInitializationMessage(unattendedId, computerName);
        }

        public static int ParseProtocolVersion(byte[] message)
        {
            return message[6];
        }
    }

    //Viewer -> Relay -> Sharer
    public class MouseInputMessage : GenericMessage
    {
        /// <summary>
        /// Action is a byte sent as-is at offset 6; its values are not interpreted in this file.
        /// </summary>
        public byte Action { get; private set; }
        /// <summary>
        /// The two position values are 4-byte floats, copied with BitConverter in platform byte
        /// order.
        /// </summary>
        public float ViewerPourcentageWidth { get; private set; }
        public float ViewerPourcentageHeight { get; private set; }

        public MouseInputMessage(byte action, float viewerPourcentageWidth, float viewerPourcentageHeight)
        {
            Action = action;
            ViewerPourcentageHeight = viewerPourcentageHeight;
            ViewerPourcentageWidth = viewerPourcentageWidth;
        }

        public override MessageType Type { get { return MessageType.MouseInput; } }

        /// <summary>
        /// Fixed 15 bytes: header, action at 6, width at 7 to 10 and height at 11 to 14. GetMessage
        /// reads the same offsets.
        /// </summary>
        public override byte[] GetRawMessage()
        {
            int length = 15;

            byte[] rawMessage = new byte[length];

            rawMessage[1] = (byte)MessageType.MouseInput;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, rawMessage, 2, 4);
            rawMessage[6] = Action;
            Buffer.BlockCopy(BitConverter.GetBytes(ViewerPourcentageWidth), 0, rawMessage, 7, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(ViewerPourcentageHeight), 0, rawMessage, 11, 4);

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            byte action = message[6];
            float pourcentageWidth = BitConverter.ToSingle(message, 7);
            float pourcentageHeight = BitConverter.ToSingle(message, 11);

            return new MouseInputMessage(action, pourcentageWidth, pourcentageHeight);
        }
    }

    //Relay -> Viewer / Sharer -> Relay -> Viewer
    public class SharerMouseMessage : GenericMessage
    {
        /// <summary>
        /// These are public mutable fields, so a caller can change them after construction;
        /// GetRawMessage reads whatever they hold at call time.
        /// </summary>
        public float PourcentageWidth;
        public float PourcentageHeight;
        public CursorType CursorType;

        public SharerMouseMessage(CursorType cursorType, float pourcentageWidth, float pourcentageHeight)
        {
            CursorType = cursorType;
            PourcentageWidth = pourcentageWidth;
            PourcentageHeight = pourcentageHeight;
        }

        public override MessageType Type { get { return MessageType.SharerMouse; } }

        /// <summary>
        /// The array is 16 bytes: cursor type at offset 6, width at 7 to 10 and height at 11 to 14,
        /// the same offsets GetMessage reads.
        /// </summary>
        public override byte[] GetRawMessage()
        {
            int lengthMessage = 16;

            byte[] rawMessage = new byte[lengthMessage];

            rawMessage[1] = (byte)MessageType.SharerMouse;
            Buffer.BlockCopy(BitConverter.GetBytes(lengthMessage), 0, rawMessage, 2, 4);
            rawMessage[6] = (byte)CursorType;
            byte[] widthBytes = BitConverter.GetBytes(PourcentageWidth);
            byte[] heightBytes = BitConverter.GetBytes(PourcentageHeight);

            Buffer.BlockCopy(widthBytes, 0, rawMessage, 7, 4);
            Buffer.BlockCopy(heightBytes, 0, rawMessage, 11, 4);

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            byte cursorType = message[6];
            float pourcentageWidth = BitConverter.ToSingle(message, 7);
            float pourcentageHeight = BitConverter.ToSingle(message, 11);

            return new SharerMouseMessage((CursorType)cursorType, pourcentageWidth, pourcentageHeight);
        }
    }

    //Relay -> Viewer|Sharer
    public class CannotConnectMessage : GenericMessage
    {
        /// <summary>
        /// Maps Reason to a user-facing message. Most cases use Lang translations,
        /// UnattendedIdAlreadyExist returns fixed English text, and any value without a case
        /// returns the empty string.
        /// </summary>
        public string GetTextReason()
        {
            string reason = "";
            switch (Reason)
            {
                case CannotConnectReason.SharerAlreadyExist:
                    reason = Lang.Translate("V1", "ASessionIsAlreadyBeingSharedInThisRoomPleaseCloseTheCurrentSharingClientToShareYourScreen");
                    break;
                case CannotConnectReason.TooManyConnectionFromDifferentAgent:
                    reason = Lang.Translate("V1", "TooManyConnectionFromDifferentAgent") + Environment.NewLine + Lang.Translate("V1", "PleaseWaitOrUpgradeYourLicense");
                    break;
                case CannotConnectReason.TooManyConnectionFromDifferentComputerName:
                    reason = Lang.Translate("V1", "TooManyConnectionFromDifferentComputer") + Environment.NewLine + Lang.Translate("V1", "PleaseCloseYourOtherExistingConnectionOrUpgradeYourLicense");
                    break;
                case CannotConnectReason.TooManyConnectionFromSameComputerName:
                    reason = Lang.Translate("V1", "TooManyConnectionFromTheSameComputer") + Environment.NewLine + Lang.Translate("V1", "PleaseCloseYourOtherExistingConnectionOrUpgradeYourLicense");
                    break;
                case CannotConnectReason.InvalidLicense:
                    reason = Lang.Translate("V1", "LicenseIsInvalid");
                    break;
                case CannotConnectReason.TrialExpired:
                    // The %PRODUCT% placeholder in the translated text is replaced with
                    // Product.Name.
                    reason = Lang.Translate("V1", "TrialLicenseHasExpiredPleaseBuyAPermanentLicenseToContinueUsingThisProduct").Replace("%PRODUCT%", Product.Name);
                    break;
                case CannotConnectReason.UnauthenticatedSession:
                    reason = Lang.Translate("V1", "RemoteControlHasStartedFromAnUnauthenticatedAgentSession") + Environment.NewLine + Lang.Translate("V1", "PleaseLogInToYourAgentAccountToStartTheRemoteControl");
                    break;
                case CannotConnectReason.UnattendedComputerNotRegistered:
                    reason = Lang.Translate("V1", "UnattendedComputerHasnTBeenRegisteredYet");
                    break;
                case CannotConnectReason.UnattendedIdAlreadyExist:
                    reason = "Unattended computer ID already exists.";
                    break;

                case CannotConnectReason.SharerIsNotConnected:
                    reason = Lang.Translate("V3", "NoActiveSharingSessionDetected");
                    break;
                case CannotConnectReason.InvalidPassword:
                    reason = Lang.Translate("V3", "InvalidPassword");
                    break;
                case CannotConnectReason.UnattendedServiceNotStarted:
                    reason = Lang.Translate("V3", "UnattendedServiceNotStarted");
                    break;
            }
            return reason;
        }

        public CannotConnectReason Reason { get; private set; }

        public CannotConnectMessage(CannotConnectReason reason)
        {
            Reason = reason;
        }

        public override MessageType Type { get { return MessageType.CannotConnect; } }

        public override byte[] GetRawMessage()
        {
            int lengthMessage = 7;

            byte[] rawMessage = new byte[lengthMessage];

            rawMessage[1] = (byte)MessageType.CannotConnect;
            Buffer.BlockCopy(BitConverter.GetBytes(lengthMessage), 0, rawMessage, 2, 4);
            // Reason is sent as one byte and cast straight back to CannotConnectReason in
            // GetMessage. A value the receiver does not know still decodes, and GetTextReason
            // returns the empty string for it.
            rawMessage[6] = (byte)Reason;

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            return new CannotConnectMessage((CannotConnectReason)message[6]);
        }
    }

    //Sharer -> Relay -> Viewer
    public class SharerInfoMessage : GenericMessage
    {
        /// <summary>
        /// A one-byte subtype written at offset 6 and cast back on decode.
        /// </summary>
        public SharerInfoMessageType SharerInfoMessageType { get; private set; }

        /// <summary>
        /// ViewerClientId travels as the 16 bytes from Guid.ToByteArray and is rebuilt with the
        /// Guid byte-array constructor, which restores the same value.
        /// </summary>
        public System.Guid ViewerClientId { get; private set; }

        public string SharerInfo { get; private set; }

        public SharerInfoMessage(SharerInfoMessageType sharerInfoMessageType, System.Guid viewerClientId, string sharerInfo)
        {
            SharerInfoMessageType = sharerInfoMessageType;
            SharerInfo = sharerInfo;
            ViewerClientId = viewerClientId;
        }

        public override MessageType Type { get { return MessageType.SharerInfo; } }

        public override byte[] GetRawMessage()
        {
            // SharerInfo must be non-null for Encoding.UTF8.GetBytes.
            byte[] bytesSharerInfo = Encoding.UTF8.GetBytes(SharerInfo);
            // Twenty-five-byte header: subtype at 6, info length at 7 and 8, viewer GUID at 9 to
            // 24, then SharerInfo from 25. Example: 10 bytes of info give a total of 35.
            int lengthMessage = 25 + bytesSharerInfo.Length;

            byte[] rawMessage = new byte[lengthMessage];

            rawMessage[1] = (byte)MessageType.SharerInfo;
            Buffer.BlockCopy(BitConverter.GetBytes(lengthMessage), 0, rawMessage, 2, 4);
            rawMessage[6] = (byte)SharerInfoMessageType;

            rawMessage[7] = (byte)(bytesSharerInfo.Length / 256);
            rawMessage[8] = (byte)(bytesSharerInfo.Length % 256);

            Buffer.BlockCopy(ViewerClientId.ToByteArray(), 0, rawMessage, 9, 16);
            Buffer.BlockCopy(bytesSharerInfo, 0, rawMessage, 25, bytesSharerInfo.Length);

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            byte[] messageBytes = new byte[16];
            Buffer.BlockCopy(message, 9, messageBytes, 0, 16);
            Guid guid = new Guid(messageBytes);

            int lengthContent = message[7] * 256 + message[8];
            string content = Encoding.UTF8.GetString(message, 25, lengthContent);

            return new SharerInfoMessage((SharerInfoMessageType)message[6], guid, content);
        }
    }

    //Sharer -> Relay
    public class SharerConnectionMessage : GenericMessage
    {
        public string RoomId { get; private set; }
        public string Username { get; private set; }

        public bool IsUnattended { get; private set; }

        public SharerConnectionMessage(string roomId, string username, bool isUnattended)
        {
            RoomId = roomId;
            Username = username;
            IsUnattended = isUnattended;
        }

        public override MessageType Type { get { return MessageType.SharerConnection; } }

        public override byte[] GetRawMessage()
        {
            // RoomId and Username must both be non-null here, since each goes straight to
            // Encoding.UTF8.GetBytes.
            byte[] bytesUser = Encoding.UTF8.GetBytes(Username);
            byte[] bytesRoomId = Encoding.UTF8.GetBytes(RoomId);
            // Twelve-byte header: version 2 at 6, the unattended flag at 7, the user length at 8
            // and 9 and the room length at 10 and 11. Username comes before RoomId on the wire,
            // the reverse of ViewerConnectionMessage.
            int lengthMessage = 12 + bytesRoomId.Length + bytesUser.Length;

            byte[] rawMessage = new byte[lengthMessage];

            rawMessage[1] = (byte)MessageType.SharerConnection;
            Buffer.BlockCopy(BitConverter.GetBytes(lengthMessage), 0, rawMessage, 2, 4);
            rawMessage[6] = 2;
            rawMessage[7] = (byte)(IsUnattended ? 1 : 0);

            rawMessage[8] = (byte)(bytesUser.Length / 256);
            rawMessage[9] = (byte)(bytesUser.Length % 256);

            rawMessage[10] = (byte)(bytesRoomId.Length / 256);
            rawMessage[11] = (byte)(bytesRoomId.Length % 256);

            Buffer.BlockCopy(bytesUser, 0, rawMessage, 12, bytesUser.Length);
            Buffer.BlockCopy(bytesRoomId, 0, rawMessage, 12 + bytesUser.Length, bytesRoomId.Length);

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            // Only a byte equal to 1 means unattended; 0 or any other value decodes as false.
            bool isUnattended = message[7] == 1;

            int lengthUser = message[8] * 256 + message[9];
            string user = Encoding.UTF8.GetString(message, 12, lengthUser);

            int lengthRoomId = message[10] * 256 + message[11];

            // RoomId is read at offset 12 plus the username's byte length and passed first,
            // because the constructor takes the room before the user.
            return new SharerConnectionMessage(Encoding.UTF8.GetString(message, 12 + lengthUser, lengthRoomId), user, isUnattended);
        }

        /// <summary>
        /// Returns byte 6, which the encoder sets to 2, independently of GetMessage.
        /// </summary>
        public static int ParseProtocolVersion(byte[] message)
        {
            return message[6];
        }
    }
}
