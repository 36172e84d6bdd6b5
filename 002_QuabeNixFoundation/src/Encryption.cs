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

        /// <summary>AES-256 (CBC) with a key hashed from the text; the random IV leads the result.</summary>
        public static byte[] Encrypt(byte[] data, string key)
        {
            using (var aes = CreateAes(key))
            using (var encryptor = aes.CreateEncryptor())
            {
                return aes.IV.Concat(encryptor.TransformFinalBlock(data, 0, data.Length)).ToArray();
            }
        }

        /// <summary>Reverses Encrypt; CryptographicException when the data is not ciphertext of this key.</summary>
        public static byte[] Decrypt(byte[] data, string key)
        {
            using (var aes = CreateAes(key))
            {
                var ivLength = aes.BlockSize / 8;
                if (data == null || data.Length < 2 * ivLength || data.Length % ivLength != 0)
                    throw new CryptographicException("The data is not encrypted data.");

                aes.IV = data.Take(ivLength).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(data, ivLength, data.Length - ivLength);
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Types.Utf8Encode(key));
            }
            return aes;
        }
    }
}
