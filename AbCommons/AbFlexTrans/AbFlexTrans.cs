/*
 * Gathers the available language files into AllLanguages when constructed. It scans the program
 * folder's lang folder first, then the lang folder of the working directory when one is given.
 * Each file is read into a LanguageInfo, and only one entry is kept per file name; a file from the
 * later folder replaces it only when its Version is higher. GetBestLanguageAutoGuess then picks
 * from that list by culture, and WriteToFile saves a language back as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace AbFlexTrans
{
    /// <summary>
    /// The languages an application can show: the "*.lang" files shipped in the "lang" folder beside
    /// the program, and those downloaded into a working directory's "lang" folder. Of two files with
    /// the same name the higher version wins.
    /// </summary>
    public class AbFlexTrans
    {
        public const string LanguageFolder = "lang";
        public const string FilePattern = "*.lang";

        public AbFlexTrans() : this(null)
        {
        }

        public AbFlexTrans(string workingDirectory)
        {
            AllLanguages = new List<LanguageInfo>();
            // The program folder loads first, so when versions are equal its file stays; the
            // working directory's copy replaces it only with a strictly higher Version.
            Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LanguageFolder));
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                Load(Path.Combine(workingDirectory, LanguageFolder));
            }
        }

        public List<LanguageInfo> AllLanguages { get; private set; }

        /// <summary>
        /// The language of the UI culture, else English, else null.
        /// </summary>
        public LanguageInfo GetBestLanguageAutoGuess()
        {
            // Example: with a German UI culture the two-letter name is "de", so a language "de" or
            // "de-AT" matches; if none does, "en" or "en-US" is tried, and otherwise null is
            // returned.
            return FindByCulture(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) ?? FindByCulture("en");
        }

        public static void WriteToFile(LanguageInfo language, string path)
        {
            // Writes UTF-8 without a byte order mark, in the same format that LanguageInfo parses
            // back.
            File.WriteAllText(path, language.Serialize(), new UTF8Encoding(false));
        }

        private LanguageInfo FindByCulture(string twoLetterName)
        {
            foreach (var language in AllLanguages)
            {
                // A language without a culture name counts as empty and never matches.
                var culture = language.LanguageCultureName ?? "";
                // Matches the exact two-letter name, or that name followed by a region, ignoring
                // case; the first match in AllLanguages order wins.
                if (culture.Equals(twoLetterName, StringComparison.OrdinalIgnoreCase) ||
                    culture.StartsWith(twoLetterName + "-", StringComparison.OrdinalIgnoreCase))
                {
                    return language;
                }
            }
            return null;
        }

        private void Load(string folder)
        {
            if (!Directory.Exists(folder)) return;
            foreach (var file in Directory.GetFiles(folder, FilePattern))
            {
                LanguageInfo language;
                // A file that cannot be read, or whose version fields are not whole numbers,
                // throws in the constructor and is skipped.
                try
                {
                    language = new LanguageInfo(new Uri(Path.GetFullPath(file)));
                }
                catch (Exception)
                {
                    continue;
                }
                // File names compare without case, so "De.lang" and "de.lang" count as one
                // language.
                var index = AllLanguages.FindIndex(l => string.Equals(l.FileName, language.FileName, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    AllLanguages.Add(language);
                }
                else if (language.Version > AllLanguages[index].Version)
                {
                    AllLanguages[index] = language;
                }
            }
        }
    }
}
