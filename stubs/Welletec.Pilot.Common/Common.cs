/*
 * Stand-in for the maker's Welletec.Pilot.Common, which no registry serves: the string
 * extensions for passwords (secure strings and the AES form in which the client sends a password
 * and the server stand-in reads it back), the connection credentials and state, and the password
 * holder that the window implements.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Welletec.Pilot.Common.DataProtection;

namespace Welletec.Pilot.Common
{
    public static class StringExtensions
    {
        private static readonly byte[] AesKey = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Welletec.Pilot.Transport"));

        /// <summary>
        /// AES-256 in CBC mode with a fresh IV, which leads the Base64 result.
        /// </summary>
        public static string EncryptAes(this string value)
        {
            using (var aes = Aes.Create())
            using (var output = new MemoryStream())
            {
                aes.Key = AesKey;
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(value);
                    crypto.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecryptAes(this string value)
        {
            var data = Convert.FromBase64String(value);
            using (var aes = Aes.Create())
            {
                aes.Key = AesKey;
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}

namespace Welletec.Pilot.Common.Connection
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Error
    }

    public class ConnectionStateEventArgs : EventArgs
    {
        public ConnectionStateEventArgs(ConnectionState state, Exception error)
        {
            State = state;
            Error = error;
        }

        public ConnectionState State { get; }

        public Exception Error { get; }
    }

    public class ConnectionCredentials
    {
        private string _url;

        public string Username { get; private set; }

        public SecureString Password { get; private set; }

        /// <summary>
        /// True when the user is the current Windows account, which signs in without a password.
        /// </summary>
        public bool UseWindowsAuth { get; private set; }

        public static ConnectionCredentials GetConnectionCredentials(string url, string username, SecureString password)
        {
            var identity = WindowsIdentity.GetCurrent();
            return new ConnectionCredentials
            {
                _url = url,
                Username = username,
                Password = password,
                UseWindowsAuth = identity != null && string.Equals(username, identity.Name, StringComparison.InvariantCultureIgnoreCase)
            };
        }

        public string GetConnectionString()
        {
            return _url;
        }

        /// <summary>
        /// No proxy is configured: the server is reached directly.
        /// </summary>
        public IWebProxy GetConnectionProxy()
        {
            return null;
        }
    }
}

namespace Welletec.Pilot.Common.DataProtection
{
    public static class SecureStringExtensions
    {
        public static SecureString ConvertToSecureString(this string value)
        {
            var secure = new SecureString();
            foreach (var c in value ?? string.Empty)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        public static string ConvertToUnsecureString(this SecureString value)
        {
            if (value == null)
                return string.Empty;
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
    }

    public interface IPasswordHolder
    {
        SecureString Password { get; set; }
    }
}
