/*
 * Lists the keys stored in the entry assembly's embedded resource named after that assembly with
 * ".g.resources" appended, returning them as an array of strings.
 */
namespace GarmeTo
{
    using System.Linq;
    using System.Reflection;
    using System.Resources;

    public class ApplicationTools
    {
        public static string[] GetResourceNames(string differentProject = null)
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            string stem = entryAssembly.GetName().Name + ".g.resources";

            using (var stream = entryAssembly.GetManifestResourceStream(stem))
            using (var reader = new ResourceReader(stream))
            {
                // Each entry of the resource reader is a DictionaryEntry, and its key is cast to
                // string.
                return reader.Cast<System.Collections.DictionaryEntry>().Select(entry => (string) entry.Key).ToArray();
            }
        }
    }
}
