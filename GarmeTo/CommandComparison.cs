namespace GarmeTo
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// Orders XElements by their integer "order" attribute; the type parameter T is never used by
    /// the comparison itself.
    /// </summary>
    public class CommandComparison<T> : IComparer<XElement>
    {
        /// <summary>
        /// Compare two XElements' attribute "order" as integer.
        /// </summary>
        /// <param name="x">
        /// first XElement
        /// </param>
        /// <param name="y">
        /// given XElement
        /// </param>
        /// <returns>
        /// 0 if x and y match, a negative value if x is less than y, a positive value if x is greater than y
        /// </returns>
        public int Compare(XElement x, XElement y)
        {
            // Missing, blank or non-numeric "order" values count as 0; each side is read on its own.
            int xInt = 0;
            int yInt = 0;

            if (x.HasAttributes && x.Attribute("order") != null && !string.IsNullOrWhiteSpace(x.Attribute("order").Value))
            {
                int.TryParse(x.Attribute("order").Value, out xInt);
            }
            if (y.HasAttributes && y.Attribute("order") != null && !string.IsNullOrWhiteSpace(y.Attribute("order").Value))
            {
                int.TryParse(y.Attribute("order").Value, out yInt);
            }

            // The subtraction can overflow for order values far apart, e.g. int.MaxValue minus -1,
            // which flips the sign of the result.
            return xInt - yInt;
        }
    }
}
