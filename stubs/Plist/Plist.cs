// Stand-in for the Plist reader that BelbeTia's UpdateableInfoProvider calls (Plist.readPlist),
// written from that caller; the file is parsed by the plist-cil package (XML, binary or ASCII).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Claunia.PropertyList;

public static class Plist
{
    /// <summary>
    /// Reads a property list file as plain .NET values: a dictionary becomes
    /// Dictionary&lt;string, object&gt;, an array List&lt;object&gt;, an integer int, a boolean bool,
    /// a real double, a date DateTime, data byte[] and text string.
    /// </summary>
    public static object readPlist(string path)
    {
        return ToObject(PropertyListParser.Parse(new FileInfo(path)));
    }

    private static object ToObject(NSObject value)
    {
        var dictionary = value as NSDictionary;
        if (dictionary != null)
        {
            return dictionary.ToDictionary(entry => entry.Key, entry => ToObject(entry.Value));
        }
        var array = value as NSArray;
        if (array != null)
        {
            return array.Select(ToObject).ToList();
        }
        var number = value as NSNumber;
        if (number != null)
        {
            if (number.isBoolean()) return number.ToBool();
            if (number.isInteger()) return number.ToInt();
            return number.ToDouble();
        }
        var date = value as NSDate;
        if (date != null) return date.Date;
        var data = value as NSData;
        if (data != null) return data.Bytes;
        return value == null ? null : value.ToString();
    }
}
