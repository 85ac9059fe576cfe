/*
 * Holds the translation tables for three languages and answers text lookups. Init loads every
 * language, either from an external JSON file named in config/lang_path.dat or from the embedded
 * lang.json. It then picks the active language from the startup argument, the saved choice or the
 * system language, and patches in a few keys the startup screen needs. SetLang points _currentLang
 * at one dictionary inside _allLangs, so later writes to _currentLang also change that cached
 * table. Get falls back through several sources before returning the key itself, and the Export
 * methods write the tables back out as JSON text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace 猫娘
{
    public static partial class LocManager
    {
        // 外置路径文件
        private const string LangPathFile = "config/lang_path.dat";
        
        // 返回自定义路径,没有或无效返回null
        public static string GetExternalPath()
        {
            // The path is relative to the working directory.
            string path = Path.Combine("猫娘的小本本", LangPathFile);
            if (!File.Exists(path)) return null;
            
            try 
            {
                // Trim drops the trailing newline an edited file usually has. Any read error
                // returns null instead of throwing, and an empty file yields an empty string,
                // which LoadAllTranslations treats as no path.
                return File.ReadAllText(path, Encoding.UTF8).Trim();
            }
            catch { return null; }
        }

        // 忘掉外置路径，下次启动用内置文本
        public static void ResetExternalPath()
        {
            string path = Path.Combine("猫娘的小本本", LangPathFile);
            if (File.Exists(path)) File.Delete(path);
        }

        // 外置文件存在就读它，否则读内置的lang.json
        private static void LoadAllTranslations()
        {
            string external = GetExternalPath();
            // A path whose file is gone falls through to the embedded copy. Errors while reading
            // or parsing the external file are not caught here; Init catches them.
            if (!string.IsNullOrEmpty(external) && File.Exists(external))
            {
                ParseJson(File.ReadAllText(external, Encoding.UTF8));
                return;
            }
            // If no resource named lang.json exists, the stream is null and StreamReader throws,
            // which also ends in Init's catch.
            using (var stream = typeof(LocManager).Assembly.GetManifestResourceStream("lang.json"))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                ParseJson(reader.ReadToEnd());
        }

        public static void Init(string startupLang = null)
        {
			// 先加载所有语言（确保启动提示可以使用）
			try
			{
				// A failed load must not stop startup. The message goes to lang_debug.log, and Get
				// then returns the keys themselves unless EnsureCriticalKeys has filled them.
				LoadAllTranslations();
			}
			catch (Exception ex)
			{
				try { System.IO.File.WriteAllText("lang_debug.log", "LoadAllTranslations FAILED: " + ex.Message); } catch { }
			}

			// 语言优先级：启动参数 > 配置文件 > 系统语言 > 中文
			string resolvedLang = startupLang;
			if (string.IsNullOrEmpty(resolvedLang))
				resolvedLang = LoadSavedLang();
			if (string.IsNullOrEmpty(resolvedLang))
				resolvedLang = DetectSystemLang();
			if (string.IsNullOrEmpty(resolvedLang))
				resolvedLang = "zh";
			
			// SetLang may replace the chosen language if its table is empty. EnsureCriticalKeys
			// must run after SetLang, because it writes into the dictionary SetLang chose and
			// picks its fallback column from _lang.
			SetLang(resolvedLang);

			// 兜底确保启动画面关键键存在（防止外置文档旧版本没有这些键）
			EnsureCriticalKeys();
		}

    // 确保启动画面和Console Title关键键一定存在（外置档案可能没有）
    private static void EnsureCriticalKeys()
    {
        // keys[k] pairs with row k of fallbacks; the columns are zh, en and ja.
        string[] keys = { "ui_startup", "console_title", "passive_deep_0", "passive_deep_1" };
        // 各语言fallback：zh, en, ja
        string[,] fallbacks = {
            { "正在启动猫娘", "Starting Neko", "猫娘を起動中" },
            { "{0}~猫娘好感度: {1} | 与{0}的第{2}天 | 剩余行动值: {3}", "{0}~ Affection: {1} | Day {2} with {0} | Actions left: {3}", "{0}にゃ～好感度: {1} | {0}との第{2}日 | 残り行動値: {3}" },
            { "{0}轻轻唱起了歌——没有歌词，只有'喵喵喵'的旋律。但不知道为什么，听得很安心喵。", "{0} softly starts singing — no lyrics, just a 'nya nya nya' melody. But somehow, it's very soothing.", "{0}はそっと歌い始めた——歌詞はなくて、「にゃにゃにゃ」のメロディーだけ。でもなぜか、とても心が安らぐにゃ。" },
            { "{0}：“主人主人！猫猫今天在窗台上坐了一下午，想通了一件事——幸福不是大房子，不是很多小鱼干，幸福就是现在这个时刻，猫猫和主人在一起喵。”", "{0}: “Master Master! Neko sat on the windowsill all afternoon and figured something out — happiness isn't a big house, isn't lots of dried fish, happiness is this very moment, with Neko and Master together.”", "{0}：“ご主人様ご主人様！猫猫は今日窓枠に座って午後ずっと考えて、一つのことがわかったにゃ——幸せは大きな家じゃない、たくさんの煮干しじゃない、幸せは今この瞬間、猫猫とご主人様が一緒にいることにゃ。”" }
        };
        for (int k = 0; k < keys.Length; k++)
        {
            if (!_currentLang.ContainsKey(keys[k]))
            {
                // Any language other than ja or en takes the Chinese column. Only missing keys are
                // written, so texts from the loaded file take priority.
                int idx = _lang == "ja" ? 2 : (_lang == "en" ? 1 : 0);
                _currentLang[keys[k]] = fallbacks[k, idx];
            }
        }
        // 如果 _allLangs 中也没有，也补上
        if (!_allLangs.ContainsKey("zh")) _allLangs["zh"] = new Dictionary<string, string>();
        // Guarantees a Chinese startup text even when no zh table was loaded.
        if (!_allLangs["zh"].ContainsKey("ui_startup"))
            _allLangs["zh"]["ui_startup"] = "正在启动猫娘";
    }

        public static string Get(string key)
        {
            string val;
            // 直接查当前语言
            if (_currentLang.TryGetValue(key, out val)) 
                return val;
            
            // 备选：从当前语言的缓存里找同名的键
            Dictionary<string, string> langCache;
            if (_allLangs.TryGetValue(_lang, out langCache) && langCache.TryGetValue(key, out val))
                return val;
            
            // 终极兜底：任何语言有则用
            foreach (var kv in _allLangs)
            {
                // Checks every loaded language in the dictionary's enumeration order and returns
                // the first hit, so a key missing in English can show up in Chinese or Japanese.
                if (kv.Value != null && kv.Value.TryGetValue(key, out val))
                    return val;
            }
            // 都没有就返回key原文
            return key;
        }

        public static string Get(string key, params object[] args)
        {
            string raw = Get(key);
            try
            {
                // A format error, for example the text "{0} and {1}" given one argument, makes
                // string.Format throw, and the unformatted text is returned instead.
                return string.Format(raw, args);
            }
            catch
            {
                return raw;
            }
        }

        public static string[] GetList(string key)
        {
            // List entries are stored as one string separated by '|'. A missing key comes back as
            // a one-element array holding the key.
            return Get(key).Split('|');
        }

        // 导出当前语言为JSON格式
        public static string ExportCurrentLang()
        {
            return ExportLang(_lang);
        }

        // 导出指定语言（zh/en/ja）为JSON格式
        public static string ExportLang(string lang)
        {
            lang = lang.ToLowerInvariant();
            if (lang == "cn") lang = "zh";
            if (lang == "jp") lang = "ja";
            
            Dictionary<string, string> dict;
            // Returns null for an unknown or empty language rather than an empty object.
            if (!_allLangs.TryGetValue(lang, out dict) || dict.Count == 0)
                return null;
            
            var sb = new StringBuilder();
            sb.AppendLine("{");
            sb.AppendLine("  \"" + lang + "\": {");
            var keys = new List<string>(dict.Keys);
            // Sorting the keys makes repeated exports of the same table identical.
            keys.Sort();
            for (int i = 0; i < keys.Count; i++)
            {
                string k = keys[i];
                string v = dict[k];
                string comma = (i < keys.Count - 1) ? "," : "";
                sb.Append("    \"");
                sb.Append(k);
                sb.Append("\": \"");
                // Backslashes are escaped first; escaping them after the quotes would double the
                // backslash just added before each quote. Keys are written without escaping.
                sb.Append(v.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n"));
                sb.Append("\"");
                sb.AppendLine(comma);
            }
            sb.AppendLine("  }");
            sb.AppendLine("}");
            return sb.ToString();
        }

        // 导出全部三个语言（完整lang.json格式）
        public static string ExportAllLangs()
        {
            var sb = new StringBuilder();
            sb.AppendLine("{");
            string[] langKeys = { "zh", "en", "ja" };
            for (int li = 0; li < langKeys.Length; li++)
            {
                string l = langKeys[li];
                // No comma follows the last language, which keeps the output valid JSON.
                string comma2 = (li < langKeys.Length - 1) ? "," : "";
                sb.AppendLine("  \"" + l + "\": {");
                Dictionary<string, string> dict;
                // A language with no table still gets an empty object, so the output always has
                // all three sections.
                if (_allLangs.TryGetValue(l, out dict))
                {
                    var keys = new List<string>(dict.Keys);
                    keys.Sort();
                    for (int i = 0; i < keys.Count; i++)
                    {
                        string k = keys[i];
                        string v = dict[k];
                        string comma = (i < keys.Count - 1) ? "," : "";
                        sb.Append("    \"");
                        sb.Append(k);
                        sb.Append("\": \"");
                        sb.Append(v.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n"));
                        sb.Append("\"");
                        sb.AppendLine(comma);
                    }
                }
                sb.AppendLine("  }" + comma2);
            }
            sb.AppendLine("}");
            return sb.ToString();
        }

        public static void SetLang(string lang)
        {
            if (string.IsNullOrEmpty(lang)) lang = "zh";
            // Aliases are matched after lowercasing, so "EN" or "Japanese" work; any other value
            // becomes zh.
            lang = lang.ToLowerInvariant();
            
            // 兼容多种语言输入格式
            if (lang == "zh" || lang == "cn" || lang == "chinese") _lang = "zh";
            else if (lang == "en" || lang == "english") _lang = "en";
            else if (lang == "ja" || lang == "jp" || lang == "japanese") _lang = "ja";
            else _lang = "zh";
            
            // 切换语言时更新当前字典
            Dictionary<string, string> langDict;
            // An empty table counts as missing, so a language whose entries did not load is not
            // selected.
            if (_allLangs.TryGetValue(_lang, out langDict) && langDict.Count > 0)
            {
                _currentLang = langDict;
            }
            else
            {
                // 语言文件不存在时进行降级处理
                foreach (var kv in _allLangs)
                {
                    if (kv.Value != null && kv.Value.Count > 0)
                    {
                        _currentLang = kv.Value;
                        // Returns before SaveLang, so this substitute language is not stored as
                        // the saved choice.
                        _lang = kv.Key;
                        return;
                    }
                }
                // With no usable table at all, lookups start from an empty dictionary and Get
                // falls through to its later steps.
                _currentLang = new Dictionary<string, string>();
            }
            
            // 更新保存的语言设置
            SaveLang(_lang);
        }
    }
}
