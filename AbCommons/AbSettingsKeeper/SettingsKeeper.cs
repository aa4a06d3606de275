/*
 * Keeps one application's settings as string key/values in memory, loaded once at construction
 * from a current-user registry key or an XML file, as ManagerType chooses. The typed SetEntry
 * overloads turn values into invariant text and all go through Store. Store updates the dictionary
 * and, with autoSave, writes straight away: one registry value, or the whole XML file rewritten.
 * GetValue<T> converts the text back, and SettingEntry wraps a copy of one pair whose DateValue
 * reads it as a date.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

namespace AbSettingsKeeper.Managers
{
    /// <summary>
    /// Where a SettingsKeeper keeps its values.
    /// </summary>
    public enum ManagerType
    {
        /// <summary>
        /// The current user's registry, under Software\Obrotia\{name}.
        /// </summary>
        Registry,
        /// <summary>
        /// An XML file {name}.settings.xml in the user's ApplicationData\Obrotia folder.
        /// </summary>
        AsPartOfWashAndGo
    }
}

namespace AbSettingsKeeper
{
    using Managers;

    /// <summary>
    /// One stored value. DateValue is the value read as a date, or null when it is none.
    /// </summary>
    public class SettingEntry
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public DateTime? DateValue
        {
            get
            {
                DateTime date;
                // RoundtripKind reads the "o" format that SetEntry(DateTime) writes and keeps its
                // UTC or local kind; text that does not parse gives null.
                if (Value != null && DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date))
                {
                    return date;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Persistent key/values of one application. Values are kept as invariant text; GetValue reads
    /// them back as the type of its default. With autoSave every SetEntry is written at once, without
    /// it the values stay in this instance only.
    /// </summary>
    public class SettingsKeeper
    {
        private readonly ManagerType _type;
        private readonly string _name;
        private readonly bool _autoSave;
        /// <summary>
        /// Holds every value this instance knows, both loaded and set, and is what all the getters
        /// read.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public SettingsKeeper(ManagerType type, string name, bool autoSave)
        {
            _type = type;
            _name = name;
            _autoSave = autoSave;
            // Values are read only here; later writes by other instances or processes are not seen
            // by this one.
            Load();
        }

        public string FilePath
        {
            get
            {
                // Example: the name "GarmeTo" gives ApplicationData\Obrotia\GarmeTo.settings.xml.
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obrotia"), _name + ".settings.xml");
            }
        }

        private string RegistryPath
        {
            get { return @"Software\Obrotia\" + _name; }
        }

        public string GetValue(string key, string defaultValue)
        {
            string value;
            // A key stored with a null value returns null, not the default.
            return _values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public T GetValue<T>(string key, T defaultValue = default(T))
        {
            string value;
            if (!_values.TryGetValue(key, out value)) return defaultValue;
            try
            {
                // DateTime is parsed separately so the "o" text keeps its kind; other types go
                // through Convert.ChangeType. Example: SetEntry(key, true) stores "True", and
                // GetValue(key, false) turns it back into true.
                if (typeof(T) == typeof(DateTime))
                {
                    return (T)(object)DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Text that does not convert to T, such as "abc" read as an int, gives the default
                // instead of throwing.
                return defaultValue;
            }
        }

        public SettingEntry GetEntry(string key)
        {
            string value;
            // The entry is a new object, so setting its Value does not change the stored value.
            return _values.TryGetValue(key, out value) ? new SettingEntry { Key = key, Value = value } : null;
        }

        public List<SettingEntry> GetEntriesThatStartWith(string prefix)
        {
            // Uses an ordinal, case-sensitive prefix match; an empty prefix returns all entries.
            return _values.Where(v => v.Key.StartsWith(prefix, StringComparison.Ordinal))
                .Select(v => new SettingEntry { Key = v.Key, Value = v.Value }).ToList();
        }

        public void SetEntry(string key, string value)
        {
            Store(key, value);
        }

        public void SetEntry(string key, bool value)
        {
            Store(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetEntry(string key, int value)
        {
            Store(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetEntry(string key, DateTime value)
        {
            // Uses the round-trip format "o", which GetValue<DateTime> and DateValue parse back.
            Store(key, value.ToString("o", CultureInfo.InvariantCulture));
        }

        private void Store(string key, string value)
        {
            _values[key] = value;
            // Without autoSave the value lives only in this instance's dictionary.
            if (!_autoSave) return;
            if (_type == ManagerType.Registry)
            {
                using (var regKey = Registry.CurrentUser.CreateSubKey(RegistryPath))
                {
                    // A null value removes the registry value, and false means no error is raised
                    // when it is absent.
                    if (value == null) regKey.DeleteValue(key, false);
                    else regKey.SetValue(key, value);
                    regKey.Flush();
                }
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // The file is rewritten from this instance's dictionary, so it holds everything
                // this instance loaded or set, and null values are left out. Values another
                // instance saved after this one loaded are replaced.
                new XElement("settings", _values.Where(v => v.Value != null)
                    .Select(v => new XElement("entry", new XAttribute("key", v.Key), v.Value))).Save(FilePath);
            }
        }

        private void Load()
        {
            if (_type == ManagerType.Registry)
            {
                using (var regKey = Registry.CurrentUser.OpenSubKey(RegistryPath))
                {
                    if (regKey == null) return;
                    foreach (var name in regKey.GetValueNames())
                    {
                        // Each registry value is turned into invariant text, whatever its registry
                        // type.
                        _values[name] = Convert.ToString(regKey.GetValue(name), CultureInfo.InvariantCulture);
                    }
                }
            }
            else if (File.Exists(FilePath))
            {
                foreach (var entry in XElement.Load(FilePath).Elements("entry"))
                {
                    // When a key repeats, the last entry's text is kept.
                    _values[(string)entry.Attribute("key")] = entry.Value;
                }
            }
        }
    }
}
