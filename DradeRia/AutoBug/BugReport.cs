/*
 * Stores the details of one error report and turns them into JSON text with Jayrock. The
 * constructor stores the values once, and GetJsonObject copies them into a JsonObject under fixed
 * keys, letting the user data add its own keys to the same object. ToString passes that object
 * through JsonObjectToString.
 */
using System;
using System.Collections.Generic;

namespace DradeRia.AutoBug
{
    internal class BugReport
    {
        private DateTime _currentDate;

        private readonly List<int> _errorCodes = new List<int>();
        private readonly string _notes;
        private readonly string _stacktrace;
        private readonly string _metadata;
        private readonly string _applicationName;
        private readonly float _version;
        private readonly AbCommons.Enums.LicenseTypeEnum _licence;
        private readonly UserData _userData;
        private readonly string _exception;
        private readonly string _summary;

        public BugReport(
            DateTime currentDate, string notes, string stacktrace, List<int> errorCodes, string metadata,
            string applicationName, float version, AbCommons.Enums.LicenseTypeEnum licence, UserData userData,
            string exception, string summary)
        {
            _currentDate = currentDate;
            // Notes, error codes, metadata and summary fall back to an empty string or empty list
            // on null, so those keys always hold a value; stacktrace, application name and
            // exception are stored as given.
            _notes = notes ?? "";
            _stacktrace = stacktrace;
            _errorCodes = errorCodes ?? new List<int>();
            _metadata = metadata ?? "";
            _applicationName = applicationName;
            _version = version;
            _licence = licence;
            _userData = userData;
            _exception = exception;
            _summary = summary ?? "";
        }

        public Jayrock.Json.JsonObject GetJsonObject()
        {
            var jobj = new Jayrock.Json.JsonObject();
            // Uses local time on a 24-hour clock with no fraction or zone, so a quarter past two
            // in the afternoon is written as 14:15:00 after the date part.
            jobj.Put("time", _currentDate.ToString("yyyy-MM-dd HH:mm:ss"));
            jobj.Put("notes", _notes);
            jobj.Put("stacktrace", _stacktrace);
            jobj.Put("exception", _exception);
            jobj.Put("errorCodes", _errorCodes);
            jobj.Put("metadata", _metadata);
            jobj.Put("applicationName", _applicationName);
            jobj.Put("applicationVersion", _version);
            // The license is written as the enum member's name, not its number.
            jobj.Put("license", _licence.ToString());
            // UserData writes its own entries into jobj, so it must not be null here.
            _userData.GetJsonInfos(jobj);

            jobj.Put("summary", _summary);
            return jobj;
        }

        /// <summary>
        /// Uses no instance state, so it serializes any JsonObject, not only this report's.
        /// </summary>
        public string JsonObjectToString(Jayrock.Json.JsonObject jobj)
        {
            var sb = new System.Text.StringBuilder();
            Jayrock.Json.Conversion.JsonConvert.Export(jobj, sb);
            return sb.ToString();
        }

        public override string ToString()
        {
            return JsonObjectToString(GetJsonObject());
        }
    }
}
