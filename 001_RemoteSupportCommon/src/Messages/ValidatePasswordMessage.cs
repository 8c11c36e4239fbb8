/*
 * Encodes a password-validation frame and decodes it back. After the 6-byte type-and-size header
 * come byte 6 as the answer flag, byte 7 as the result flag, and bytes 8–9 as the password's byte
 * length, high byte first. Bytes 10–25 hold UniqueId, and the UTF-8 password follows from offset
 * 26.
 */
using System;
using System.Text;

namespace RemoteSupportCommon.Messages
{
    public class ValidatePasswordMessage : GenericMessage
    {
        public bool isValidationAnswer { get; set; }
        public bool IsValidPassword { get; set; }
        public Guid UniqueId { get; private set; }
        public string ViewerGivenPassword { get; private set; }

        /// <summary>
        /// The validatePasswordMessageType argument fills isValidationAnswer.
        /// </summary>
        public ValidatePasswordMessage(bool validatePasswordMessageType, bool isValidPassword, Guid uniqueId, string viewerGivenPassword)
        {
            isValidationAnswer = validatePasswordMessageType;
            IsValidPassword = isValidPassword;
            UniqueId = uniqueId;
            ViewerGivenPassword = viewerGivenPassword;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.ValidatePassword;
            }
        }

        public override byte[] GetRawMessage()
        {
            byte[] passwordBytes = Encoding.UTF8.GetBytes(ViewerGivenPassword);
            // The 8 covers the type, size and two flag bytes, the 16 the GUID, and the 2 the
            // length field. A 5-byte password makes a 31-byte frame.
            int messageSize = 8 + 16 + 2 + passwordBytes.Length;
            byte[] rawMessage = new byte[messageSize];

            rawMessage[1] = (byte)MessageType.ValidatePassword;
            Buffer.BlockCopy(BitConverter.GetBytes(messageSize), 0, rawMessage, 2, 4);
            rawMessage[6] = (byte)(isValidationAnswer  ? 0x01 : 0);
            rawMessage[7] = (byte)(IsValidPassword     ? 0x01 : 0);
            rawMessage[8] = (byte)(passwordBytes.Length / 256);
            rawMessage[9] = (byte)(passwordBytes.Length % 256);

            Buffer.BlockCopy(UniqueId.ToByteArray(), 0, rawMessage, 10, 16);

            Buffer.BlockCopy(passwordBytes, 0, rawMessage, 26, passwordBytes.Length);
            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            // A flag counts as true only when its byte is exactly 1; any other value reads false.
            bool isValidationAnswer = message[6] == 0x01;
            bool isValidPassword = message[7] == 0x01;
            byte[] uniqueIdBytes = new byte[16];
            Buffer.BlockCopy(message, 10, uniqueIdBytes, 0, 16);
            Guid uniqueId = new Guid(uniqueIdBytes);

            int passwordLength = message[8] * 256 + message[9];
            var viewerGivenPassword = Encoding.UTF8.GetString(message, 26, passwordLength);

            return new ValidatePasswordMessage(isValidationAnswer, isValidPassword, uniqueId, viewerGivenPassword);
        }
    }
}
