/*
 * Encodes an unattended ID, client ID, text kind, text, working directory and output number into
 * one binary frame, and decodes it back. A fixed 35-byte header is followed by the three strings
 * as UTF-8, back to back, with each string's byte length stored in the header as two bytes, high
 * byte first. A second constructor copies the same fields out of a ComputerEventPostMessage. Byte
 * 6 carries a version number that ParseProtocolVersion reads without decoding the rest.
 */
using System;
using System.Text;

namespace RemoteSupportCommon.Messages
{
    public class UnattendedCommandEventMessage : GenericMessage
    {
        public string UnattendedId { get; private set; }
        public string ClientId { get; private set; }
        public ComputerEventMessage.TextType TextType { get; private set; }
        public string Text { get; private set; }
        public string WorkingDirectory { get; private set; }
        public UInt32 OutputId { get; private set; }

        public UnattendedCommandEventMessage
        (
            string unattendedId, 
            string clientId, 
            ComputerEventMessage.TextType textType, 
            string text, 
            string workingDirectory = "", 
            UInt32 outputId = 0
        )
        {
            UnattendedId = unattendedId;
            ClientId = clientId;
            TextType = textType;
            Text = text;
            WorkingDirectory = workingDirectory;
            OutputId = outputId;
        }

        /// <summary>
        /// A null working directory from the post becomes empty, because Encoding.GetBytes throws
        /// on a null string when the frame is built.
        /// </summary>
        public UnattendedCommandEventMessage(ComputerEventPostMessage computerEventPostMessage)
        {
            UnattendedId = computerEventPostMessage.ComputerGuid;
            ClientId = computerEventPostMessage.ClientId;
            TextType = computerEventPostMessage.Message.Type;
            Text = computerEventPostMessage.Message.Text;
            WorkingDirectory = computerEventPostMessage.Message.WorkingDirectory ?? "";
            OutputId = computerEventPostMessage.Message.OutputId;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.UnattendedCommandEvent;
            }
        }

        public override byte[] GetRawMessage()
        {
            byte[] clientIdBytes = Encoding.UTF8.GetBytes(ClientId);
            byte[] textBytes = Encoding.UTF8.GetBytes(Text);
            byte[] workingDirectoryBytes = Encoding.UTF8.GetBytes(WorkingDirectory);
            // The fixed header is 35 bytes: bytes 0–7 hold type, size and version, byte 8 the text
            // kind, bytes 9–14 the three string lengths, bytes 15–18 OutputId and bytes 19–34 the
            // GUID. With a 3-byte client ID, 10-byte text and no directory, the frame is 48 bytes
            // and the text starts at offset 38.
            int messageSize = 35 + clientIdBytes.Length + textBytes.Length + workingDirectoryBytes.Length;
            byte[] rawMessage = new byte[messageSize];

            rawMessage[1] = (byte)MessageType.UnattendedCommandEvent;
            Buffer.BlockCopy(BitConverter.GetBytes(messageSize), 0, rawMessage, 2, 4);
            // Writes protocol version 2 into byte 6; byte 7 stays zero.
            rawMessage[6] = 2;
            rawMessage[8] = (byte)TextType;
            rawMessage[9] = (byte)(clientIdBytes.Length / 256);
            rawMessage[10] = (byte)(clientIdBytes.Length % 256);
            rawMessage[11] = (byte)(textBytes.Length / 256);
            rawMessage[12] = (byte)(textBytes.Length % 256);
            rawMessage[13] = (byte)(workingDirectoryBytes.Length / 256);
            rawMessage[14] = (byte)(workingDirectoryBytes.Length % 256);
            Buffer.BlockCopy(BitConverter.GetBytes(OutputId), 0, rawMessage, 15, 4);

            // GUID 16 bytes
            Guid guid = UnattendedId.Equals(string.Empty) ? Guid.Empty : new Guid(UnattendedId);
            // An empty UnattendedId is sent as sixteen zero bytes. Any other value must parse as a
            // GUID, or the Guid constructor throws FormatException.
            Buffer.BlockCopy(guid.ToByteArray(), 0, rawMessage, 19, 16);

            Buffer.BlockCopy(clientIdBytes, 0, rawMessage, 35, clientIdBytes.Length);
            Buffer.BlockCopy(textBytes, 0, rawMessage, 35 + clientIdBytes.Length, textBytes.Length);

             if (workingDirectoryBytes.Length != 0)
             {
                 Buffer.BlockCopy(workingDirectoryBytes, 0, rawMessage, 35 + clientIdBytes.Length + textBytes.Length, workingDirectoryBytes.Length);
             }
            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            byte[] guid = new byte[16];
            Buffer.BlockCopy(message, 19, guid, 0, 16);

            Guid unattendedId = new Guid(guid);
            ComputerEventMessage.TextType textType = (ComputerEventMessage.TextType)message[8];
            UInt32 outputId = BitConverter.ToUInt32(message, 15);

            int clientIdLength = message[9] * 256 + message[10];
            // Zero-length fields decode to empty strings without calling GetString.
            string clientId = clientIdLength > 0 ? Encoding.UTF8.GetString(message, 35, clientIdLength) : "";
            int textLength = message[11] * 256 + message[12];
            string text = textLength > 0 ? Encoding.UTF8.GetString(message, 35 + clientIdLength, textLength) : "";
            int workingDirectoryLength = message[13] * 256 + message[14];
            string workingDirectory = workingDirectoryLength > 0 ? Encoding.UTF8.GetString(message, 35 + clientIdLength + textLength, workingDirectoryLength) : "";

            // The ID comes back in GUID text form. An empty ID, sent as Guid.Empty, therefore
            // returns as 00000000-0000-0000-0000-000000000000 rather than as an empty string.
            return new UnattendedCommandEventMessage(unattendedId.ToString(), clientId, textType, text, workingDirectory, outputId);
        }

        /// <summary>
        /// Reads only byte 6, so the version can be checked before GetMessage is called.
        /// </summary>
        public static int ParseProtocolVersion(byte[] message)
        {
            return message[6];
        }
    }
}
