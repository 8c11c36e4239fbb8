namespace RemoteSupportCommon
{
    public static class Api
    {
        public static readonly string BaseUrl = "https://api.remote-help.example";
    }
}
