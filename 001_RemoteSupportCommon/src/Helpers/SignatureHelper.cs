using RemoteSupportCommon.Settings;
using System;
using System.Security.Cryptography;
using System.Text;

namespace RemoteSupportCommon.Helpers
{
    public static class SignatureHelper
    {
        /// <summary>
        /// HMAC-SHA256, keyed by the signature key, of the method, the full URI with its query, the
        /// timestamp and the body, one per line; Base64.
        /// </summary>
        public static string ComputeSignature(string key, string method, string uri, string timestamp, string body)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                string content = string.Join("\n", method, uri, timestamp, body ?? string.Empty);
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(content)));
            }
        }

        /// <summary>
        /// Signs with GlobalSettings.SignatureKey and the current Unix time. Without a key (before
        /// the first login) there is nothing to sign with: false, and no signature.
        /// </summary>
        public static bool TryGenerateSignature(string method, string uri, out string signature, out string timestamp, string body = null)
        {
            timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            signature = null;
            string key = GlobalSettings.SignatureKey;
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            signature = ComputeSignature(key, method, uri, timestamp, body);
            return true;
        }
    }
}
