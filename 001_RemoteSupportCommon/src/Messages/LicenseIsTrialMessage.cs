/*
 * Carries the number of trial days left in a fixed 10-byte frame. Byte 1 holds the message type,
 * bytes 2–5 the total frame size, and bytes 6–9 the day count, each in BitConverter's machine byte
 * order; byte 0 is left zero.
 */
using System;
using System.Text;

namespace RemoteSupportCommon.Messages
{
    public class LicenseIsTrialMessage : GenericMessage
    {
        public int TrialDaysLeft { get; private set; }

        public LicenseIsTrialMessage(int trialDaysLeft)
        {
            TrialDaysLeft = trialDaysLeft;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.LicenseIsTrial;
            }
        }

        public override byte[] GetRawMessage()
        {
            int messageSize = 10;
            byte[] rawMessage = new byte[messageSize];

            rawMessage[1] = (byte)MessageType.LicenseIsTrial;
            Buffer.BlockCopy(BitConverter.GetBytes(messageSize), 0, rawMessage, 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(TrialDaysLeft), 0, rawMessage, 6, 4);

            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            // Reads the day count from bytes 6–9 without checking the type byte or the buffer
            // length.
            return new LicenseIsTrialMessage(BitConverter.ToInt32(message, 6));
        }
    }
}
