/*
 * Wraps one API key string in a binary frame and rebuilds it from one. The key travels as UTF-8
 * after an 8-byte header: byte 1 is the message type, bytes 2–5 the total size, and bytes 6–7 the
 * key's byte length.
 */
using System;
using System.Text;

namespace RemoteSupportCommon.Messages
{
    public class MemoryDumpMessage : GenericMessage
    {
        public string ApiKey { get; private set; }

        public MemoryDumpMessage(string apiKey)
        {
            // Null, empty or whitespace-only keys are refused. GetMessage also builds through this
            // constructor, so decoding a zero-length key throws as well.
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                throw new ArgumentException("apiKey");
            }
            ApiKey = apiKey;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.MemoryDump;
            }
        }

        public override byte[] GetRawMessage()
        {
            byte[] apiKeyBytes = Encoding.UTF8.GetBytes(ApiKey);
            int messageSize = 8 + apiKeyBytes.Length;
            byte[] rawMessage = new byte[messageSize];

            rawMessage[1] = (byte)MessageType.MemoryDump;
            Buffer.BlockCopy(BitConverter.GetBytes(messageSize), 0, rawMessage, 2, 4);
            // The length is split into a high byte then a low byte, so a 300-byte key stores 1 and
            // 44.
            rawMessage[6] = (byte)(apiKeyBytes.Length / 256);
            rawMessage[7] = (byte)(apiKeyBytes.Length % 256);

            Buffer.BlockCopy(apiKeyBytes, 0, rawMessage, 8, apiKeyBytes.Length);
            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            int apiKeyLength = message[6] * 256 + message[7];
            return new MemoryDumpMessage(Encoding.UTF8.GetString(message, 8, apiKeyLength));
        }
    }
}
