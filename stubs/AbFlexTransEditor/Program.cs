// Stand-in for the maker's translation editor AbFlexTransEditor.exe, which Settings' translate
// button starts beside Picolino.exe ("AbFlexTransEditor.exe default"). It is no editor: it opens
// the program's "lang" folder, where the language files are, with the system's shell, so they can
// be edited there (the format is in AbCommons/AbFlexTrans/LanguageInfo.cs).
using System.Diagnostics;
using System.IO;

namespace AbFlexTransEditor
{
    static class Program
    {
        static void Main(string[] args)
        {
            var lang = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "lang");
            Process.Start(new ProcessStartInfo(lang) { UseShellExecute = true });
        }
    }
}
