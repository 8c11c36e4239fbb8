/*
 * Sends a video quality level as an 8-byte frame: the type byte and 32-bit size, then the enum's
 * 16-bit value in bytes 6–7.
 */
using System;
using System.Text;

namespace RemoteSupportCommon.Messages
{
    public class VideoQualityMessage : GenericMessage
    {
        /// <summary>
        /// The short backing type makes each level fit the two bytes the frame reserves for it.
        /// </summary>
        public enum VideoQuality : short
        {
            Uninitialized = -1,
            Automatic = 0,
            VeryLow = 15,
            Low = 30,
            Medium = 50,
            High = 75,
            VeryHigh = 100
        }

        public VideoQualityMessage.VideoQuality Quality { get; private set; }

        public VideoQualityMessage(VideoQualityMessage.VideoQuality quality)
        {
            Quality = quality;
        }

        public override MessageType Type
        {
            get
            {
                return MessageType.VideoQuality;
            }
        }

        public override byte[] GetRawMessage()
        {
            int messageSize = 8;
            byte[] rawMessage = new byte[messageSize];
            rawMessage[1] = (byte)MessageType.VideoQuality;
            Buffer.BlockCopy(BitConverter.GetBytes(messageSize), 0, rawMessage, 2, 4);
            Buffer.BlockCopy(BitConverter.GetBytes((short)Quality), 0, rawMessage, 6, 2);
            return rawMessage;
        }

        public static GenericMessage GetMessage(byte[] message)
        {
            // The cast does not check that the number is a named level, so any 16-bit value
            // decodes; 40, for example, becomes an unnamed VideoQuality.
            return new VideoQualityMessage((VideoQualityMessage.VideoQuality)BitConverter.ToInt16(message, 6));
        }
    }
}
