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
            byte[] tmpData = System.Text.Encoding.UTF8.GetBytes(ViewerGivenPassword);
            int messsageSize = 8 + 16 + 2 + tmpData.Length;
            byte[] rawMessage = new byte[messsageSize];

            rawMessage[1] = (byte)MessageType.ValidatePassword;
            Buffer.BlockCopy(BitConverter.GetBytes(messsageSize), 0, rawMessage, 2, 4);
            rawMessage[6] = (byte)(isValidationAnswer  ? 0x01 : 0);
            rawMessage[7] = (byte)(IsValidPassword     ? 0x01 : 0);
            rawMessage[8] = (byte)(tmpData.Length / 256);
            rawMessage[9] = (byte)(tmpData.Length % 256);

            Buffer.BlockCopy((UniqueId.ToByteArray()), 0, rawMessage, 10, 16);

            Buffer.BlockCopy(tmpData, 0, rawMessage, 26, tmpData.Length);
            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            bool tmpValidattionMessage = message[6] == 0x01;
            bool tmpIsValidPassword = message[7] == 0x01;
            byte[] uniqueId = new byte[16];
            Buffer.BlockCopy(message, 10, uniqueId, 0, 16);
              Guid tmpUniqueId = new Guid(uniqueId);

            int tmpLength = message[8] * 256 + message[9];
            var tmpViewerGivenPassword = Encoding.UTF8.GetString(message, 26, tmpLength);

            return new ValidatePasswordMessage(tmpValidattionMessage, tmpIsValidPassword, tmpUniqueId, tmpViewerGivenPassword);
        }
    }
}
