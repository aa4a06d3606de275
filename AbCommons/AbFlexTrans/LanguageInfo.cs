/*
 * Holds one language's header fields and key/value entries, read by the Uri constructor from a
 * local file or downloaded over the web, and written back by Serialize. The constructor fetches
 * the text and sets FileName and FilePath from the address. Parse then splits the text into lines,
 * sending the known @-fields to properties and every other key into the entries dictionary. Escape
 * and Unescape keep line breaks and backslashes within one line, so Serialize's output parses back
 * to the same values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace AbFlexTrans
{
    /// <summary>
    /// One language: its header fields and its entries.
    ///
    /// The file format is plain UTF-8 text, one item a line:
    ///   # a comment
    ///   @LanguageName=English [en]      header fields start with '@': LanguageName,
    ///   @LanguageCultureName=en         LanguageCultureName, Version, AbCoreFileName, AbCoreVersion
    ///   @Version=3
    ///   pico.login.title=Log in         entries: key=value
    /// In a value, "\n" stands for a line break and "\\" for a backslash.
    ///
    /// GetEntry returns null for a key the language does not hold.
    /// </summary>
    public class LanguageInfo
    {
        /// <summary>
        /// Keys compare ordinally and case-sensitively; Entries exposes this same dictionary, so
        /// changes made through it show in GetEntry and Serialize.
        /// </summary>
        private readonly Dictionary<string, string> _entries = new Dictionary<string, string>();

        public LanguageInfo()
        {
        }

        /// <summary>
        /// Loads the language file at that address (file, http or https).
        /// </summary>
        public LanguageInfo(Uri address)
        {
            string text;
            if (address.IsFile)
            {
                text = File.ReadAllText(address.LocalPath, Encoding.UTF8);
            }
            else
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    text = client.DownloadString(address);
                }
            }
            FileName = Path.GetFileName(address.IsFile ? address.LocalPath : address.AbsolutePath);
            // Only local files get a FilePath; a downloaded language keeps null there.
            FilePath = address.IsFile ? address.LocalPath : null;
            Parse(text);
        }

        public string FileName { get; set; }
        public string FilePath { get; set; }
        public int Version { get; set; }
        public string AbCoreFileName { get; set; }
        public int AbCoreVersion { get; set; }
        public string LanguageName { get; set; }
        public string LanguageCultureName { get; set; }

        public IDictionary<string, string> Entries
        {
            get { return _entries; }
        }

        public string GetEntry(string key)
        {
            string value;
            // A null key returns null here instead of reaching TryGetValue, which would throw.
            return key != null && _entries.TryGetValue(key, out value) ? value : null;
        }

        public override string ToString()
        {
            return LanguageName;
        }

        internal string Serialize()
        {
            var sb = new StringBuilder();
            sb.Append("@LanguageName=").AppendLine(Escape(LanguageName));
            sb.Append("@LanguageCultureName=").AppendLine(Escape(LanguageCultureName));
            sb.Append("@Version=").AppendLine(Version.ToString(CultureInfo.InvariantCulture));
            // AbCoreVersion is written only together with a file name, so a language without
            // AbCoreFileName reads back with AbCoreVersion 0.
            if (!string.IsNullOrEmpty(AbCoreFileName))
            {
                sb.Append("@AbCoreFileName=").AppendLine(Escape(AbCoreFileName));
                sb.Append("@AbCoreVersion=").AppendLine(AbCoreVersion.ToString(CultureInfo.InvariantCulture));
            }
            foreach (var entry in _entries)
            {
                // Keys are written as they stand; only values are escaped.
                sb.Append(entry.Key).Append('=').AppendLine(Escape(entry.Value));
            }
            return sb.ToString();
        }

        private void Parse(string text)
        {
            // Splitting on '\n' and then trimming '\r' handles both Unix and Windows line ends;
            // '#' marks a comment only in the first column.
            foreach (var rawLine in text.Split('\n'))
            {
                var line = rawLine.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                var eq = line.IndexOf('=');
                // Skips lines without '=' and lines starting with '=' (an empty key); only the
                // first '=' splits, so a value may itself contain '='.
                if (eq <= 0) continue;
                var key = line.Substring(0, eq).Trim();
                // The key is trimmed but the value is not, so spaces after '=' stay part of the
                // text.
                var value = Unescape(line.Substring(eq + 1));
                // Header names match case-sensitively, and any other '@' key becomes an ordinary
                // entry; a repeated key keeps its last value.
                switch (key)
                {
                    case "@LanguageName": LanguageName = value; break;
                    case "@LanguageCultureName": LanguageCultureName = value; break;
                    // Text that is not a whole number throws out of the constructor, so the whole
                    // file fails to load.
                    case "@Version": Version = int.Parse(value, CultureInfo.InvariantCulture); break;
                    case "@AbCoreFileName": AbCoreFileName = value; break;
                    case "@AbCoreVersion": AbCoreVersion = int.Parse(value, CultureInfo.InvariantCulture); break;
                    default: _entries[key] = value; break;
                }
            }
        }

        private static string Escape(string value)
        {
            // Backslashes are doubled first so the backslash added for each line break is not
            // doubled again; carriage returns are dropped. Example: a\b, a line break, then c
            // becomes a\\b\nc.
            return (value ?? "").Replace("\\", "\\\\").Replace("\r", "").Replace("\n", "\\n");
        }

        private static string Unescape(string value)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                // A backslash takes the next character: 'n' gives a line break and any other
                // character is kept as is, so \\ gives one backslash and \t gives 't'. A backslash
                // at the very end stays.
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    i++;
                    sb.Append(value[i] == 'n' ? '\n' : value[i]);
                }
                else
                {
                    sb.Append(value[i]);
                }
            }
            return sb.ToString();
        }
    }
}
