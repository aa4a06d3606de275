using System;
using System.Net;
using AbCommons.Enums;
using DradeRia;

namespace DradeRiaExample
{
    /// <summary>
    /// Shows DradeRia's report dialog for an ArgumentException; "Send" posts the report to the update
    /// host. It runs against the stub server, which also gets the update host's https addresses.
    /// Usage: mono DradeRiaExample.exe ["exception message"]
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            WebRequest.RegisterPrefix("https://www.updates.example/", new StubServer.HttpsToStub());
            var language = new AbFlexTrans.AbFlexTrans().GetBestLanguageAutoGuess();
            var manager = new BugReportManager("Picolino", 1.0f, LicenseTypeEnum.Free, language, true);
            try
            {
                throw new ArgumentException(args.Length > 0 ? args[0] : "Something went wrong in the example.");
            }
            catch (Exception e)
            {
                manager.Show(e);
            }
        }
    }
}
