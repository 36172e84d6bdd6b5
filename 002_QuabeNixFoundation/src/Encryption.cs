using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

namespace QuabeNix.Foundation
{
    /// <summary>Secure strings, DPAPI protection and a string-keyed symmetric cipher.</summary>
    public static class Encryption
    {
        public static SecureString ToSecureString(this string value)
        {
            var result = new SecureString();
            foreach (var c in Types.MakeString(value))
                result.AppendChar(c);
            return result;
        }

        /// <summary>Plain text of the secure string; "" for null.</summary>
        public static string ToUnsecureString(this SecureString value)
        {
            if (value == null)
                return "";

            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        public static byte[] ProtectForUser(byte[] data)
        {
            return ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
        }

        public static byte[] ProtectForMachine(byte[] data)
        {
            return ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine);
        }

        public static byte[] UnprotectForUser(byte[] data)
        {
            return ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
        }

        public static byte[] UnprotectForMachine(byte[] data)
        {
            return ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
        }

        /// <summary>Text from Base64 of user-protected UTF-8 data.</summary>
        public static string UnprotectForUser(string data)
        {
            return UnprotectForUser(Convert.FromBase64String(Types.MakeString(data))).Utf8Decode();
        }

        /// <summary>AES-256 (CBC) and HMAC-SHA256 with keys hashed from the text: IV, ciphertext, then the MAC of both.</summary>
        public static byte[] Encrypt(byte[] data, string key)
        {
            var keys = DeriveKeys(key);
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(keys.Take(32).ToArray(), aes.IV))
            using (var mac = new HMACSHA256(keys.Skip(32).ToArray()))
            {
                var result = aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
                return result.Concat(mac.ComputeHash(result)).ToArray();
            }
        }

        /// <summary>Reverses Encrypt; CryptographicException when the data is not encrypted with this key.</summary>
        public static byte[] Decrypt(byte[] data, string key)
        {
            var keys = DeriveKeys(key);
            using (var aes = Aes.Create())
            using (var mac = new HMACSHA256(keys.Skip(32).ToArray()))
            {
                const int ivLength = 16, macLength = 32;
                var length = data == null ? 0 : data.Length - macLength;
                if (length < 2 * ivLength || !mac.ComputeHash(data, 0, length).SequenceEqual(data.Skip(length)))
                    throw new CryptographicException("The data is not encrypted with this key.");

                using (var decryptor = aes.CreateDecryptor(keys.Take(32).ToArray(), data.Take(ivLength).ToArray()))
                {
                    return decryptor.TransformFinalBlock(data, ivLength, length - ivLength);
                }
            }
        }

        private static byte[] DeriveKeys(string key)
        {
            using (var sha = SHA512.Create())
            {
                return sha.ComputeHash(Types.Utf8Encode(key));
            }
        }
    }
}
