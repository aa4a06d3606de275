namespace GarmeTo
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    /// <summary>
    /// Promotion class
    /// </summary>
    internal class Promotion
    {
        /// <summary>
        /// Key of the setting that records the date a promotion was last shown; unlike
        /// KEYPROMOSHOWNTIMES in ShownTimesKeyString, nothing is appended to it.
        /// </summary>
        public const string KEY_LASTPROMOTIONSHOWN = "key_lastpromoshowndate_";

        /// <summary>
        /// Prefix of the setting that records how often a promotion was shown to prevent nagging!
        /// </summary>
        public const string KEYPROMOSHOWNTIMES = "key_promoshowntimes_";

        /// <summary>
        /// The target url of the Promotion - used as reference for the "ignore"-button
        /// </summary>
        public string targetUrl;

        /// <summary>
        /// The url of the image for the Promotion
        /// </summary>
        public string imageUrl;

        /// <summary>
        /// The text for the shown button
        /// </summary>
        public string buttonText;

        /// <summary>
        /// ignore key for settings to "disable" this promotion
        /// </summary>
        public string IgnoreKey
        {
            // The target URL is the ignore key, so two promotions with the same target share their
            // ignore state and their shown-times count.
            get
            {
                return this.targetUrl;
            }
        }

        /// <summary>
        /// Settings key for how often a user has shown this image
        /// </summary>
        public string ShownTimesKeyString
        {
            get
            {
                // When no target element was present, targetUrl is null and the key is the bare
                // prefix, because string concatenation treats null as empty.
                return KEYPROMOSHOWNTIMES + this.targetUrl;
            }
        }

        /// <summary>
        /// The first date at which this promotion will be shown (by default a date of minimum)
        /// </summary>
        public DateTime from = DateTime.MinValue;

        /// <summary>
        /// The last date at which this promotion will be shown (by default a date of maximum)
        /// </summary>
        public DateTime until = DateTime.MaxValue;

        /// <summary>
        /// Constructor for promotion information
        /// </summary>
        /// <param name="xElement">
        /// the element we should extract the data for our helper values from
        /// </param>
        public Promotion(XElement xElement)
        {
            // Missing child elements leave the fields at their defaults: null for the strings, and
            // the widest range for the dates.
            if (xElement.Element("target") != null)
            {
                this.targetUrl = xElement.Element("target").Value;
            }

            if (xElement.Element("image") != null)
            {
                this.imageUrl = xElement.Element("image").Value;
            }

            if (xElement.Element("buttontext") != null)
            {
                this.buttonText = xElement.Element("buttontext").Value;
            }

            if (xElement.Element("from") != null)
            {
                // The date must be exactly "dd.MM.yyyy", for example 05.03.2015. Any other form
                // throws a FormatException and the whole promotion fails to load.
                this.from = DateTime.ParseExact(xElement.Element("from").Value, "dd.MM.yyyy", CultureInfo.InvariantCulture);
            }

            if (xElement.Element("until") != null)
            {
                // The end date is taken as 23:59:59, so "31.12.2015" still includes that last day
                // when compared against the current time.
                this.until = DateTime.ParseExact(xElement.Element("until").Value + " 23:59:59", "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
        }
    }
}
