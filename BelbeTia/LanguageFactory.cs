using System;
using System.ComponentModel;
using System.Reflection;

namespace BelbeTia
{
    /// <summary>
    /// Fills a class of texts from the current language.
    /// </summary>
    public static class LanguageFactory
    {
        /// <summary>
        /// Sets each public string property of the instance to the current language's entry
        /// prefix + property name; without one, to its [German] text when the language is German,
        /// else to its [DefaultValue].
        /// </summary>
        public static void FillInstance(Type type, object instance, string prefix)
        {
            var language = AppHost.Language;
            var german = language.LanguageCultureName != null &&
                         language.LanguageCultureName.Split('-')[0].Equals(GermanAttribute.LanguageInfo.LanguageCultureName, StringComparison.OrdinalIgnoreCase);

            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.PropertyType != typeof(string) || !property.CanWrite) continue;

                var text = language.GetEntry(prefix + property.Name);
                if (text == null && german)
                {
                    var attribute = (GermanAttribute)Attribute.GetCustomAttribute(property, typeof(GermanAttribute));
                    if (attribute != null) text = attribute.Value;
                }
                if (text == null)
                {
                    var attribute = (DefaultValueAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute));
                    if (attribute != null) text = attribute.Value as string;
                }
                property.SetValue(instance, text, null);
            }
        }
    }
}
