/*
 * Carries a dump as UTF-8 text behind an 8-byte header: byte 1 is the type, bytes 2–5 the total
 * size, and bytes 6–7 the text's byte length, high byte first.
 */
using System;
using System.Text;

namespace RemoteSupportCommon.Messages
{
    public class MemoryDumpResponseMessage : GenericMessage
    {
        public string Dump { get; private set; }

        public MemoryDumpResponseMessage(string dump)
        {
            // Null or whitespace-only dumps are rejected, on decode too, because GetMessage builds
            // through this constructor.
            if (string.IsNullOrWhiteSpace(dump))
            {
                throw new ArgumentException("dump");
            }
            Dump = dump;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.MemoryDumpResponse;
            }
        }

        public override byte[] GetRawMessage()
        {
            byte[] dumpBytes = Encoding.UTF8.GetBytes(Dump);
            int messageSize = 8 + dumpBytes.Length;
            byte[] rawMessage = new byte[messageSize];

            rawMessage[1] = (byte)Type;
            Buffer.BlockCopy(BitConverter.GetBytes(messageSize), 0, rawMessage, 2, 4);
            rawMessage[6] = (byte)(dumpBytes.Length / 256);
            rawMessage[7] = (byte)(dumpBytes.Length % 256);

            Buffer.BlockCopy(dumpBytes, 0, rawMessage, 8, dumpBytes.Length);
            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            // Takes the text length from the 32-bit size field minus the header, not from bytes
            // 6–7. A 1000-byte dump gives size 1008, so 1000 bytes are read from offset 8.
            int dumpLength = BitConverter.ToInt32(message, 2) - 8;
            return new MemoryDumpResponseMessage(Encoding.UTF8.GetString(message, 8, dumpLength));
        }
    }
}
