using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace Picolino
{
    public static class Utils
    {
        /// <summary>
        /// Opens a file or an address with the program the system has for it.
        /// </summary>
        public static void CreateProcess(string fileOrAddress)
        {
            Process.Start(new ProcessStartInfo(fileOrAddress) { UseShellExecute = true });
        }

        /// <summary>
        /// The MD5 of the text's UTF-8 bytes as lower-case hex.
        /// </summary>
        public static string GetMD5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
