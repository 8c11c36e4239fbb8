namespace RemoteSupportCommon
{
    public static class Api
    {
        public static readonly string BaseUrl = System.Environment.GetEnvironmentVariable("REMOTESUPPORT_API_URL") ?? "https://api.remote-help.example";
    }
}
