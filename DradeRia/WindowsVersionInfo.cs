using System;

namespace DradeRia
{
    /// <summary>
    /// The operating system a report comes from.
    /// </summary>
    internal static class WindowsVersionInfo
    {
        public static string VersionString
        {
            get
            {
                return Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " 64-bit" : " 32-bit") +
                       ", .NET " + Environment.Version;
            }
        }
    }
}
