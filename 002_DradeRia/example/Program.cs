using System;
using AbCommons.Enums;
using DradeRia;

namespace DradeRiaExample
{
    /// <summary>
    /// Shows DradeRia's report dialog for an exception; "Send" posts the report to the update host.
    /// Usage: mono DradeRiaExample.exe ["exception message"]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var language = new AbFlexTrans.AbFlexTrans().GetBestLanguageAutoGuess();
            var manager = new BugReportManager("Picolino", 1.0f, LicenseTypeEnum.Free, language, true);
            try
            {
                throw new InvalidOperationException(args.Length > 0 ? args[0] : "Something went wrong in the example.");
            }
            catch (Exception e)
            {
                manager.Show(e);
            }
        }
    }
}
