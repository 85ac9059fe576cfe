/*
 * Loads language tables from an external UTF-8 JSON file, replaces the active tables with them,
 * saves the file's path under a config folder, and reapplies the current language. It returns an
 * error message string, or null on success.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace 猫娘 {
    public static partial class LocManager {
        public static string CurrentLang {
            get { return _lang; }
        }

        public static string SetExternalPath(string filePath) {
            if (!File.Exists(filePath)) {
                return "file not found";
            }
            try {
                var langs = new Dictionary<string, Dictionary<string, string>>();
                ParseJsonTo(File.ReadAllText(filePath, Encoding.UTF8), langs);
                // This check runs before _allLangs is assigned, so a file with no parsed languages
                // leaves the current tables in place.
                if (langs.Count == 0) {
                    return "no valid language (zh/en/ja) found";
                }
                _allLangs = langs;
                Directory.CreateDirectory(Path.Combine("猫娘的小本本", "config"));
                File.WriteAllText(Path.Combine("猫娘的小本本", LangPathFile), filePath, Encoding.UTF8);
                // Reapplies the unchanged language so that it reads from the new tables.
                SetLang(_lang);
                return null;
            } catch (System.Exception ex) {
                return ex.Message;
            }
        }
    }
}
