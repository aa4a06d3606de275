/*
 * Marks code elements with an attribute carrying a German text in Value, and offers one shared
 * read-only LanguageInfo that describes German under culture name "de".
 */
using System;
using AbFlexTrans;

namespace BelbeTia
{
    ///<exclude/>
    public class GermanAttribute : Attribute
    {
        public string Value { get; set; }
        public GermanAttribute(string germanTranslation)
        {
            Value = germanTranslation;
        }

        public static readonly LanguageInfo LanguageInfo = new LanguageInfo
            {
                LanguageCultureName = "de",
                LanguageName = "German [de]"
            };
    }
}
