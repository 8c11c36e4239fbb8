namespace RemoteSupportCommon
{
    public static class ResponseStatus
    {
        public static readonly string OK = "OK";
        public static readonly string KO = "KO";
    }
}
