using System;
using System.Windows;

namespace AbGui
{
    public static class Helper
    {
        /// <summary>
        /// The pack URI of an image in AbGui's Images folder.
        /// </summary>
        public static string CreateAbGuiImagePackUri(string fileName)
        {
            return "pack://application:,,,/AbGui;component/Images/" + fileName;
        }

        /// <summary>
        /// True when the pack URI names a resource that exists.
        /// </summary>
        public static bool IsResourceExists(string uri)
        {
            try
            {
                return Application.GetResourceStream(new Uri(uri, UriKind.Absolute)) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
