namespace RemoteSupportCommon.Messages
{
    public abstract class GenericMessage
    {
        public abstract MessageType Type { get; }

        public abstract byte[] GetRawMessage();
    }
}
