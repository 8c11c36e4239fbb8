using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RemoteSupportCommon.Helpers
{
    public static class SecretHelper
    {
        /// <summary>
        /// AES encryption of the unattended password, keyed by the machine id: the stored text is
        /// the random IV followed by the cipher, in Base64, and only this machine's id reads it back.
        /// </summary>
        public static class UnattendedPassword
        {
            private static readonly byte[] Salt = Encoding.UTF8.GetBytes("RemoteSupport.UnattendedPassword");

            private static Aes CreateAes(string machineId)
            {
                Aes aes = Aes.Create();
                using (var keyBytes = new Rfc2898DeriveBytes(machineId ?? string.Empty, Salt, 10000))
                {
                    aes.Key = keyBytes.GetBytes(32);
                }
                return aes;
            }

            public static string EncryptString(string machineId, string text)
            {
                using (Aes aes = CreateAes(machineId))
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }

            public static string DecryptString(string machineId, string cipher)
            {
                byte[] data = Convert.FromBase64String(cipher);
                using (Aes aes = CreateAes(machineId))
                {
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
        }
    }
}
