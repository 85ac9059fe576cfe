/*
 * Keeps a static table of string markers, loaded from and saved to a key=value text file through
 * SaveHelper. Each Set or Remove rewrites the whole file from memory, after dropping markers whose
 * key ends in a yyyyMMdd date over 30 days old, so Load should run before any change. CheckDaily
 * builds dated keys so a prefix reports true once per local day, and MigrateFromFile turns an
 * older single-value file into a marker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace 猫娘
{
    public static class MarkerManager
    {
        private const string MarkerFile = "markers.dat";
        private static Dictionary<string, string> _markers = new Dictionary<string, string>();

        public static void Load()
        {
            _markers = new Dictionary<string, string>();
            string content = SaveHelper.ReadAllText(MarkerFile);
            if (string.IsNullOrEmpty(content)) return;
            string[] lines = content.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                int eq = line.IndexOf('=');
                // Lines without '=' or starting with it are skipped; the value keeps any later
                // '=', so a=b=c gives key a and value b=c, and a repeated key keeps its last
                // value.
                if (eq > 0)
                {
                    string key = line.Substring(0, eq);
                    string val = line.Substring(eq + 1);
                    _markers[key] = val;
                }
            }
        }

        private static void Save()
        {
            CleanupOldMarkers();
            var lines = new List<string>();
            foreach (var kv in _markers)
            {
                lines.Add(kv.Key + "=" + kv.Value);
            }
            // Lines are joined with CRLF, which Load splits apart again.
            SaveHelper.WriteAllText(MarkerFile, string.Join("\r\n", lines));
        }

        public static void Set(string key, string value = "1")
        {
            _markers[key] = value;
            Save();
        }

        public static bool Has(string key)
        {
            return _markers.ContainsKey(key);
        }

        public static string Get(string key)
        {
            _markers.TryGetValue(key, out string v);
            return v;
        }

        /// <summary>
        /// Returns the default both when the key is missing and when its value is not an integer.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0)
        {
            if (_markers.TryGetValue(key, out string v) && int.TryParse(v, out int r))
                return r;
            return defaultValue;
        }

        public static void Remove(string key)
        {
            _markers.Remove(key);
            Save();
        }

        public static bool CheckDaily(string prefix)
        {
            string today = DateTime.Now.ToString("yyyyMMdd");
            // The key ends with the date, which is what lets CleanupOldMarkers expire it later.
            string key = prefix + "_" + today;
            if (Has(key)) return false;
            Set(key);
            return true;
        }

        private static void CleanupOldMarkers()
        {
            // The cutoff includes the current time of day, while a parsed suffix is midnight of
            // its date.
            var cutoff = DateTime.Now.AddDays(-30);
            var toRemove = new List<string>();
            foreach (var kv in _markers)
            {
                // Only the last eight characters are tried as a date; keys whose tail fails to
                // parse are kept.
                if (kv.Key.Length >= 8)
                {
                    var suffix = kv.Key.Substring(kv.Key.Length - 8);
                    if (DateTime.TryParseExact(suffix, "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out var dt) && dt < cutoff)
                    {
                        toRemove.Add(kv.Key);
                    }
                }
            }
            // Keys are gathered first because removing from a dictionary while enumerating it
            // throws.
            foreach (var k in toRemove) _markers.Remove(k);
        }

        public static void MigrateFromFile(string oldFilename, string markerKey)
        {
            if (!SaveHelper.FileExists(oldFilename)) return;
            // A missing first line is stored as "1"; Set saves before the old file is deleted, so
            // the value is written out before its source is removed.
            string v = SaveHelper.ReadFirstLine(oldFilename) ?? "1";
            Set(markerKey, v);
            SaveHelper.DeleteFile(oldFilename);
        }
    }
}
