using System.Text.RegularExpressions;

namespace AbCommons.Internet
{
    /// <summary>
    /// Small helpers to pick tags and attributes out of HTML text.
    /// </summary>
    public static class HTMLTools
    {
        /// <summary>
        /// The first element named tag with its contents (up to its closing tag), or its opening tag
        /// alone when it has no closing tag; an empty string when there is none.
        /// </summary>
        public static string GetTagAndContentsFromHtml(string tag, string html)
        {
            var name = Regex.Escape(tag);
            var full = Regex.Match(html, "<" + name + @"\b[^>]*>.*?</" + name + @"\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (full.Success) return full.Value;
            var open = Regex.Match(html, "<" + name + @"\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return open.Success ? open.Value : string.Empty;
        }

        /// <summary>
        /// The value of the attribute in the tag's text, quoted with " or ' or bare; null when the
        /// tag has no such attribute.
        /// </summary>
        public static string GetAttributeValueFromTag(string tagText, string attribute)
        {
            var opening = Regex.Match(tagText, @"<[^>]*>", RegexOptions.Singleline).Value;
            var match = Regex.Match(opening, @"\s" + Regex.Escape(attribute) + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!match.Success) return null;
            for (var i = 1; i <= 3; i++)
            {
                if (match.Groups[i].Success) return match.Groups[i].Value;
            }
            return null;
        }
    }
}
