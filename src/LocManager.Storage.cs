/*
 * Reads language tables from a JSON-like text with a hand-written scanner, and stores the chosen
 * language code in a small file. The scan works by position: each quoted top-level name is
 * followed by a brace block, whose end is found by brace matching that ignores braces inside
 * quoted strings. Only the zh, en and ja blocks become flat key/value dictionaries. Loaded tables
 * sit in shared static fields, with zh as the default code, and the installed UI culture offers a
 * fallback guess of ja or en.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace 猫娘
{
    public static partial class LocManager
    {
        private static Dictionary<string, string> _currentLang = new Dictionary<string, string>();
        /// <summary>
        /// Tables keyed by language code; ParseJson fills it, replacing any earlier table for the
        /// same code.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _allLangs = new Dictionary<string, Dictionary<string, string>>();
        private static string _lang = "zh";

        /// <summary>
        /// Same scan as ParseJson but writes into the given dictionary; a block under any other
        /// name is still brace-matched so the scan resumes after it instead of reading its inner
        /// keys as language names.
        /// </summary>
        private static void ParseJsonTo(string json, Dictionary<string, Dictionary<string, string>> target)
        {
            int pos = 0;
            while (pos < json.Length)
            {
                // SkipTo returns the string length when the character is absent, so each length
                // check ends the scan on truncated input.
                pos = SkipTo(json, pos, '"');
                if (pos >= json.Length) break;
                int k1 = pos + 1;
                int k2 = json.IndexOf('"', k1);
                if (k2 < 0) break;
                string lang = json.Substring(k1, k2 - k1);
                pos = k2 + 1;

                if (lang == "zh" || lang == "en" || lang == "ja")
                {
                    pos = SkipTo(json, pos, '{');
                    if (pos >= json.Length) break;
                    int open = pos;
                    int close = FindMatchingBrace(json, open);
                    if (close < 0) break;
                    string body = json.Substring(open + 1, close - open - 1);
                    target[lang] = ParseKeyValue(body);
                    pos = close + 1;
                }
                else
                {
                    pos = SkipTo(json, pos, '{');
                    if (pos >= json.Length) break;
                    int open = pos;
                    int close = FindMatchingBrace(json, open);
                    if (close < 0) break;
                    pos = close + 1;
                }
            }
        }

        private static void ParseJson(string json)
        {
            int pos = 0;
            while (pos < json.Length)
            {
                pos = SkipTo(json, pos, '"');
                if (pos >= json.Length) break;
                int k1 = pos + 1;
                int k2 = json.IndexOf('"', k1);
                if (k2 < 0) break;
                string lang = json.Substring(k1, k2 - k1);
                pos = k2 + 1;

                pos = SkipTo(json, pos, '{');
                if (pos >= json.Length) break;
                int open = pos;
                int close = FindMatchingBrace(json, open);
                if (close < 0) break;
                string body = json.Substring(open + 1, close - open - 1);

                if (lang == "zh" || lang == "en" || lang == "ja")
                {
                    var kv = ParseKeyValue(body);
                    _allLangs[lang] = kv;
                }

                pos = close + 1;
            }
        }

        /// <summary>
        /// Reads consecutive "key":"value" pairs; a later duplicate key overwrites the earlier one.
        /// For the body "a":"x\"y" the value scan steps over the escaped quote, giving key a and
        /// value x"y.
        /// </summary>
        private static Dictionary<string, string> ParseKeyValue(string obj)
        {
            var kv = new Dictionary<string, string>();
            int pos = 0;
            while (pos < obj.Length)
            {
                pos = SkipTo(obj, pos, '"');
                if (pos >= obj.Length) break;
                int k1 = pos + 1;
                int k2 = obj.IndexOf('"', k1);
                if (k2 < 0) break;
                string key = obj.Substring(k1, k2 - k1);
                pos = k2 + 1;

                pos = SkipTo(obj, pos, '"');
                if (pos >= obj.Length) break;
                int v1 = pos + 1;
                int v2 = v1;
                while (v2 < obj.Length && obj[v2] != '"')
                {
                    // A backslash consumes the next character too, so an escaped quote does not
                    // close the value.
                    if (obj[v2] == '\\') v2++;
                    v2++;
                }
                if (v2 >= obj.Length) break;
                string val = obj.Substring(v1, v2 - v1);

                // 反转义
                val = val.Replace("\\\\", "\x01").Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\x01", "\\");

                // The \x01 placeholder keeps an escaped backslash from pairing with a following n
                // or quote during the later replaces, so \\n yields a backslash plus n rather than
                // a newline.
                kv[key] = val;
                pos = v2 + 1;
            }
            return kv;
        }

        private static int SkipTo(string s, int pos, char ch)
        {
            while (pos < s.Length && s[pos] != ch) pos++;
            return pos;
        }

        /// <summary>
        /// Returns the index of the brace closing the one at openPos, or -1 if depth never returns
        /// to zero. For {"a":"}"} the quoted } is skipped and the last index is returned.
        /// </summary>
        private static int FindMatchingBrace(string s, int openPos)
        {
            int depth = 0;
            for (int i = openPos; i < s.Length; i++)
            {
                if (s[i] == '{') depth++;
                else if (s[i] == '}') { depth--; if (depth == 0) return i; }
                else if (s[i] == '"')
                {
                    // Jumps past the whole quoted string, honouring backslash escapes, so braces
                    // in keys or values never change the depth.
                    i++;
                    while (i < s.Length && s[i] != '"')
                    {
                        if (s[i] == '\\') i++;
                        i++;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The path is relative to the working directory; the config folder is created even on
        /// read. Returns null when no file exists, otherwise the trimmed text.
        /// </summary>
        private static string LoadSavedLang()
        {
            string path = Path.Combine("猫娘的小本本", "config", "lang.dat");
            var dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            if (!File.Exists(path)) return null;
            return File.ReadAllText(path, Encoding.UTF8)?.Trim();
        }

        private static void SaveLang(string lang)
        {
            string path = Path.Combine("猫娘的小本本", "config", "lang.dat");
            var dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(path, lang, Encoding.UTF8);
        }

        /// <summary>
        /// Maps the installed UI culture's two-letter code to ja or en; any other language, or an
        /// exception while reading the culture, gives null.
        /// </summary>
        private static string DetectSystemLang()
        {
            try
            {
                var cultureName = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
                if (cultureName == "ja") return "ja";
                if (cultureName == "en") return "en";
            }
            catch { }
            return null;
        }
    }
}
