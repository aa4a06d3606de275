/*
 * Loads the forms' PNG images from resources embedded in this assembly, named
 * "DradeRia.Resources." plus the property's name plus ".png".
 */
using System.Drawing;
using System.Reflection;

namespace DradeRia.Properties
{
    /// <summary>
    /// The forms' images, embedded from the Resources folder (blank placeholders).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Fonts { get { return Load("Fonts"); } }
        internal static Bitmap ant_64 { get { return Load("ant_64"); } }
        internal static Bitmap Download_box { get { return Load("Download_box"); } }
        internal static Bitmap Error_48 { get { return Load("Error_48"); } }

        private static Bitmap Load(string name)
        {
            // Each property read opens the resource again and returns a new Bitmap, so callers
            // never share an instance.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DradeRia.Resources." + name + ".png"))
            {
                return new Bitmap(stream);
            }
        }
    }
}
