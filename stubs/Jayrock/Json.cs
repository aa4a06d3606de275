// Stand-in for the Jayrock JSON library (Jayrock.Json.JsonObject and
// Jayrock.Json.Conversion.JsonConvert.Export), written from DradeRia's calls; the JSON text is
// made by Newtonsoft.Json.
using System.Collections.Generic;
using System.Text;

namespace Jayrock.Json
{
    /// <summary>
    /// A JSON object: named members in the order they were put.
    /// </summary>
    public class JsonObject : Dictionary<string, object>
    {
        public void Put(string name, object value)
        {
            this[name] = value;
        }
    }
}

namespace Jayrock.Json.Conversion
{
    public static class JsonConvert
    {
        /// <summary>
        /// Appends the value's JSON text to the builder.
        /// </summary>
        public static void Export(object value, StringBuilder sb)
        {
            sb.Append(Newtonsoft.Json.JsonConvert.SerializeObject(value));
        }
    }
}
