using System;
using System.Net;
using System.Drawing;
using log4net;
using System.IO;

namespace RemoteSupportCommon
{
    public static class Product
    {
        private static readonly ILog log = LogManager.GetLogger("Product");

        public static string Name = "MelvoVo Remote Support";
        public static string Subtitle = "";

        public static Image Logo;

        public static readonly string CentralizedApiUrl = "api.remote-help.example";
        public static string UrlBuyNow = "https://shop.remote-help.example/pricing/remote-support";

        internal const string DigitalRiverRegistryKey = "HKEY_CURRENT_USER\\Software\\Digital River";
        internal const string RemoteSupportRegistryKey = "HKEY_CURRENT_USER\\Software\\Digital River\\RemoteSupport";

        public static bool isMelvoVoSupport = false;

        public static readonly int TrialDurationDays = 15;

        public static readonly Color Orange = Color.FromArgb(254, 129, 58);
        public static readonly Color Grey = Color.FromArgb(107, 114, 128);

        private static readonly string RemoteSupportVersionTextFilePath =
            Path.Combine(Environment.CurrentDirectory, "RemoteSupport-version.txt");

        internal static string Protocol
        {
            get
            {
                var prefix = "http://";

                if (Environment.OSVersion.Version.Major > 6
                    || Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1)
                {
                    try
                    {
                        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                        prefix = "https://";
                    }
                    catch (NotSupportedException)
                    {
                    }
                }

                if (prefix == "http://")
                {
                    try
                    {
                        ServicePointManager.SecurityProtocol =
                            SecurityProtocolType.Ssl3 |
                            SecurityProtocolType.Tls |
                            SecurityProtocolType.Tls11 |
                            SecurityProtocolType.Tls12;
                        prefix = "https://";
                    }
                    catch (NotSupportedException)
                    {
                    }
                }

                return prefix;
            }
        }


        public static string LatestVersionAvailable
        {
            get
            {
                using (var wc = new WebClient())
                {
                    return wc.DownloadString(Product.Protocol + "downloads.remote-help.example/remotesupportv3/RemoteSupport-version.txt")
                        .Replace("\n", "").Replace("\r", "");
                }
            }
        }

        public static string DownloadUrl
        {
            get { return Product.Protocol + "downloads.remote-help.example/remotesupportv3/RemoteSupport.exe"; }
        }

        public static string CurrentVersion
        {
            get
            {
                var result = "0.0.0.0";
                if (File.Exists(Product.RemoteSupportVersionTextFilePath))
                {
                    try
                    {
                        result = File.ReadAllText(Product.RemoteSupportVersionTextFilePath);
                    }
                    catch (Exception exception)
                    {
                        Product.log.Error("An error occurred while reading RemoteSupport version from file", exception);
                    }
                }

                return result;
            }
        }
    }
}
