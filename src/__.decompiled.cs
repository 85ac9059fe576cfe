/*
 * Tracks a fixed set of achievements, shows them as coloured console output and stores them
 * through SaveHelper's encrypted save. It also writes occasional diary entries picked by affection
 * tier, and holds shared constants plus a data folder that changes per language.
 * AchievementManager builds its list from LocManager text when it is constructed, Load then lays
 * the saved state over it, and every successful Unlock prints a banner and rewrites the whole
 * save. The Check methods compare game counters with thresholds and call Unlock, which ignores
 * unknown or already unlocked ids. Constants.SetDataDirForLang switches DataDir to a language
 * subfolder and, the first time that folder is needed, moves existing data into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace 猫娘
{
    /// <summary>
    /// One achievement's display text and unlock state; UnlockedAt stays null until Unlock runs or
    /// a saved line with a non-empty date sets it.
    /// </summary>
    public class Achievement
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Emoji { get; set; }
        public bool Unlocked { get; set; }
        public DateTime? UnlockedAt { get; set; }
    }

    /// <summary>
    /// Holds the achievement list in declaration order, which is also the order used by Save and by
    /// DisplayAll.
    /// </summary>
    public class AchievementManager
    {
        private List<Achievement> _achievements;

        /// <summary>
        /// Same string as Constants.AchievementFile; the two must stay equal if the save location
        /// changes.
        /// </summary>
        private static string SaveFileName
        {
            get { return "save/achievements.nyasave"; }
        }

        public AchievementManager()
        {
            _achievements = new List<Achievement>();
            // Name and Description are looked up only once, here, so they reflect whichever
            // language LocManager has active when the manager is constructed.
            InitializeAchievements();
        }

        private void InitializeAchievements()
        {
            // Small factory: the id is the key used by Unlock, by save lines and by the Check
            // methods, while the last two arguments are LocManager lookup keys.
            Func<string, string, string, string, Achievement> create = (id, emoji, nameKey, descKey) => new Achievement
            {
                Id = id,
                Emoji = emoji,
                Name = LocManager.Get(nameKey),
                Description = LocManager.Get(descKey)
            };

            // Ids must stay unique, because every lookup uses List.Find and only ever touches the
            // first match.
            _achievements.AddRange(new Achievement[]
            {
                create("first_run", "[*]", "ach_name_first_run", "ach_desc_first_run"),
                create("affection_50", "[<3]", "ach_name_affection_50", "ach_desc_affection_50"),
                create("affection_100", "[<33]", "ach_name_affection_100", "ach_desc_affection_100"),
                create("affection_200", "[<333]", "ach_name_affection_200", "ach_desc_affection_200"),
                create("affection_500", "[<3333]", "ach_name_affection_500", "ach_desc_affection_500"),
                create("register_7", "[7d]", "ach_name_register_7", "ach_desc_register_7"),
                create("register_30", "[30d]", "ach_name_register_30", "ach_desc_register_30"),
                create("register_100", "[100d]", "ach_name_register_100", "ach_desc_register_100"),
                create("day_100", "[D100]", "ach_name_day_100", "ach_desc_day_100"),
                create("day_365", "[D365]", "ach_name_day_365", "ach_desc_day_365"),
                create("game_10", "[G]", "ach_name_game_10", "ach_desc_game_10"),
                create("collector", "[C]", "ach_name_collector", "ach_desc_collector"),
                create("collector_plus", "[CC]", "ach_name_collector_plus", "ach_desc_collector_plus"),
                create("rich", "[$]", "ach_name_rich", "ach_desc_rich"),
                create("coin_1000", "[$$]", "ach_name_coin_1000", "ach_desc_coin_1000"),
                create("mute_cycle", "[<>]", "ach_name_mute_cycle", "ach_desc_mute_cycle"),
                create("game_rps_win", "[R]", "ach_name_game_rps_win", "ach_desc_game_rps_win"),
                create("reaction_king", "[Z]", "ach_name_reaction_king", "ach_desc_reaction_king"),
                create("story_100", "[S]", "ach_name_story_100", "ach_desc_story_100"),
                create("prank_1", "[!]", "ach_name_prank_1", "ach_desc_prank_1"),
                create("prank_5", "[!!]", "ach_name_prank_5", "ach_desc_prank_5"),
                create("prank_15", "[!!!]", "ach_name_prank_15", "ach_desc_prank_15"),
                create("travel_all", "[M]", "ach_name_travel_all", "ach_desc_travel_all")
            });
        }

        public void Load()
        {
            string content = SaveHelper.LoadEncrypted(SaveFileName);
            // A null or empty save is treated as a first launch; unlocking first_run also calls
            // Save, so later loads find content.
            if (string.IsNullOrEmpty(content))
            {
                Unlock("first_run");
                return;
            }

            // Each line is one record 'id|unlocked|date' as written by Save; RemoveEmptyEntries
            // drops the blank pieces that CR/LF pairs would otherwise leave.
            foreach (string line in content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split('|');
                // Short or malformed lines are skipped, so one bad line does not stop the rest
                // from loading.
                if (parts.Length < 3)
                    continue;

                // Saved records whose id is not in the current list are ignored.
                Achievement achievement = _achievements.Find(a => a.Id == parts[0]);
                if (achievement == null)
                    continue;

                bool unlocked;
                // bool.TryParse accepts the 'True'/'False' text that Save writes; any other text
                // leaves unlocked false.
                bool.TryParse(parts[1], out unlocked);
                achievement.Unlocked = unlocked;

                // An empty third field means no unlock time was saved, so UnlockedAt keeps its
                // null.
                if (parts[2].Length > 0)
                {
                    DateTime unlockedAt;
                    DateTime.TryParse(parts[2], out unlockedAt);
                    achievement.UnlockedAt = unlockedAt;
                }
            }
        }

        public void Save()
        {
            // The complete file is rebuilt from memory on every call, so the in-memory list
            // decides the saved content.
            StringBuilder builder = new StringBuilder();
            foreach (Achievement achievement in _achievements)
            {
                // The unlock time is written in a fixed 24-hour pattern with seconds, which Load
                // reads back with DateTime.TryParse.
                string unlockedAt = achievement.UnlockedAt.HasValue
                    ? achievement.UnlockedAt.Value.ToString("yyyy-MM-dd HH:mm:ss")
                    : "";
                // Unlocked goes through bool.ToString, which gives 'True' or 'False'.
                builder.AppendLine(string.Format("{0}|{1}|{2}", achievement.Id, achievement.Unlocked, unlockedAt));
            }
            SaveHelper.SaveEncrypted(SaveFileName, builder.ToString());
        }

        /// <summary>
        /// Returns true only when a locked achievement becomes unlocked; unknown ids and repeat
        /// calls return false and print nothing, so the Check methods can call it on every pass.
        /// </summary>
        public bool Unlock(string id)
        {
            Achievement achievement = _achievements.Find(a => a.Id == id);
            if (achievement == null || achievement.Unlocked)
                return false;

            achievement.Unlocked = true;
            // Local time is stored, and Save writes the same local value as text.
            achievement.UnlockedAt = DateTime.Now;

            ConsoleHelper.WriteLine();
            ConsoleHelper.DrawSeparator('★', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteColoredLine(LocManager.Get("ach_unlock_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteColoredLine("  " + achievement.Emoji + " " + achievement.Name, ConsoleColor.Green);
            ConsoleHelper.WriteColoredLine("  " + achievement.Description, ConsoleColor.Gray);
            ConsoleHelper.DrawSeparator('★', 36, ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            // Saving at once keeps the unlock even if the program exits before any other save.
            Save();
            return true;
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public Achievement GetAchievement(string id)
        {
            return _achievements.Find(a => a.Id == id);
        }

        /// <summary>
        /// Locked entries hide the name but still show the description as a hint.
        /// </summary>
        public void DisplayAll()
        {
            ConsoleHelper.DrawBox(LocManager.Get("ach_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            int unlockedCount = 0;
            foreach (Achievement achievement in _achievements)
            {
                if (achievement.Unlocked)
                {
                    unlockedCount++;
                    ConsoleHelper.WriteColored("  " + achievement.Emoji + " " + achievement.Name, ConsoleColor.Green);
                    // String.Format prints a null UnlockedAt as empty text, so an unlocked entry
                    // with no date shows only the tick.
                    ConsoleHelper.WriteColoredLine(string.Format(" ✓ {0:yyyy-MM-dd}", achievement.UnlockedAt), ConsoleColor.Gray);
                    ConsoleHelper.WriteColoredLine("    " + achievement.Description, ConsoleColor.Gray);
                }
                else
                {
                    ConsoleHelper.WriteColoredLine("  [ ] ??? — " + achievement.Description, ConsoleColor.DarkGray);
                }
            }

            ConsoleHelper.WriteLine();
            // ach_progress gets the unlocked count and the total, for example 5 and 23 with the
            // list built above.
            ConsoleHelper.WriteColored(LocManager.Get("ach_progress", new object[] { unlockedCount, _achievements.Count }), ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Checks run from the highest threshold down, so jumping straight to 120 days unlocks
        /// register_100, register_30 and register_7 in that order, each with its own banner and
        /// save.
        /// </summary>
        public void CheckRegisterAchievements(int totalDays)
        {
            if (totalDays >= 100)
                Unlock("register_100");
            if (totalDays >= 30)
                Unlock("register_30");
            if (totalDays >= 7)
                Unlock("register_7");
        }

        /// <summary>
        /// Same descending pattern: affection 230 unlocks affection_200, affection_100 and
        /// affection_50, while 40 unlocks nothing.
        /// </summary>
        public void CheckAffectionAchievements(int value)
        {
            if (value >= 500)
                Unlock("affection_500");
            if (value >= 200)
                Unlock("affection_200");
            if (value >= 100)
                Unlock("affection_100");
            if (value >= 50)
                Unlock("affection_50");
        }

        /// <summary>
        /// collector needs every quantity at 5 or more and collector_plus every quantity at 10 or
        /// more, while rich looks only at the first entry.
        /// </summary>
        public void CheckItemAchievements(int[] quantities)
        {
            // Returning early matters: with no elements both all-items flags would stay true and
            // unlock both collector achievements.
            if (quantities == null || quantities.Length == 0)
                return;

            bool allAtLeastFive = true;
            bool allAtLeastTen = true;
            foreach (int quantity in quantities)
            {
                if (quantity < 5)
                    allAtLeastFive = false;
                if (quantity < 10)
                    allAtLeastTen = false;
            }

            // Example: all quantities at 12 unlock collector_plus and then collector; all at 7
            // unlock only collector; a single item at 4 blocks both.
            if (allAtLeastTen)
                Unlock("collector_plus");
            if (allAtLeastFive)
                Unlock("collector");
            // Reading index 0 directly is valid because the length check above has already
            // rejected empty arrays.
            if (quantities[0] >= 50)
                Unlock("rich");
        }

        public void CheckCoinAchievements(int coins)
        {
            // A single threshold: 999 coins unlock nothing, 1000 unlock coin_1000.
            if (coins >= 1000)
                Unlock("coin_1000");
        }

        /// <summary>
        /// Counted again on every read by scanning the list.
        /// </summary>
        public int UnlockedCount
        {
            get
            {
                int count = 0;
                foreach (Achievement achievement in _achievements)
                {
                    if (achievement.Unlocked)
                        count++;
                }
                return count;
            }
        }

        public int TotalCount
        {
            get { return _achievements.Count; }
        }
    }

    /// <summary>
    /// Appends affection-based diary entries to a text file now and then and shows the newest ones;
    /// a blank line separates entries.
    /// </summary>
    public static class CatDiary
    {
        private const string DiaryFile = "diary.txt";

        /// <summary>
        /// Shared by TryWriteDiary and GenerateEntry; System.Random instances are not thread-safe.
        /// </summary>
        private static Random _rand = new Random();

        public static void TryWriteDiary()
        {
            // Next(0, 100) returns 0 to 99 and only 0 to 9 go on, so about one call in ten writes
            // an entry.
            if (_rand.Next(0, 100) >= 10)
                return;

            // The entry text depends on the current affection value from Program.haogan.
            string entry = GenerateEntry(Program.haogan.get());
            string path = SaveHelper.GetPath(DiaryFile);
            // File.AppendAllText creates a missing file but not missing folders, so
            // Constants.DataDir is created first.
            Directory.CreateDirectory(Constants.DataDir);
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            // The trailing blank line is the separator that ReadAll splits on.
            string text = "[" + timestamp + "]\n" + entry + "\n\n";
            File.AppendAllText(path, text, Encoding.UTF8);
            ConsoleHelper.WriteColoredLine(LocManager.Get("diary_writing"), ConsoleColor.DarkGray);
        }

        /// <summary>
        /// Returns an empty array when there is no diary yet, so callers need no null check.
        /// </summary>
        public static string[] ReadAll()
        {
            string path = SaveHelper.GetPath(DiaryFile);
            if (!File.Exists(path))
                return new string[0];

            // Splits on the blank-line separator written by TryWriteDiary; RemoveEmptyEntries
            // drops the empty piece after the last separator.
            return File.ReadAllText(path, Encoding.UTF8).Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void Display()
        {
            string[] entries = ReadAll();
            if (entries.Length == 0)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("diary_empty"));
                ConsoleHelper.WriteLine();
                return;
            }

            ConsoleHelper.DrawBox("[ " + LocManager.Get("diary_of", new object[] { Program.name }) + " ]", ConsoleColor.Magenta);
            ConsoleHelper.WriteLine();

            // Shows at most the last five entries in file order, oldest first; with 12 entries the
            // loop covers indices 7 to 11.
            int shown = Math.Min(entries.Length, 5);
            for (int i = entries.Length - shown; i < entries.Length; i++)
            {
                // Trim strips the line breaks left at the edges of each split piece.
                ConsoleHelper.WriteColoredLine(entries[i].Trim(), ConsoleColor.Gray);
                ConsoleHelper.DrawSeparator('-', 36, ConsoleColor.DarkGray);
            }

            // The total count is shown even when only five entries are printed.
            ConsoleHelper.WriteColored(LocManager.Get("diary_count", new object[] { entries.Length }), ConsoleColor.Gray);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Maps affection to one of eight tiers: up to 20, 21–40, 41–60, 61–80, 81–99, 100–199,
        /// 200–499 and 500 or more; negative values land in the first tier.
        /// </summary>
        private static string GenerateEntry(int affection)
        {
            string tierKey;
            // Example: 85 fails the 80 test and lands in diary_tier4, while exactly 100 skips tier
            // 4 and lands in diary_tier5.
            if (affection <= 20)
                tierKey = "diary_tier0";
            else if (affection <= 40)
                tierKey = "diary_tier1";
            else if (affection <= 60)
                tierKey = "diary_tier2";
            else if (affection <= 80)
                tierKey = "diary_tier3";
            else if (affection < 100)
                tierKey = "diary_tier4";
            else if (affection < 200)
                tierKey = "diary_tier5";
            else if (affection < 500)
                tierKey = "diary_tier6";
            else
                tierKey = "diary_tier7";

            // A random line from the tier's list is chosen and every {0} in it becomes
            // Program.master; Replace is used instead of string.Format, so other braces in the
            // text stay as they are.
            string[] lines = LocManager.GetList(tierKey);
            return lines[_rand.Next(lines.Length)].Replace("{0}", Program.master);
        }
    }

    /// <summary>
    /// Console output helpers; each coloured write sets the foreground colour for that one write
    /// and then restores whatever colour was active before.
    /// </summary>
    public static class ConsoleHelper
    {
        /// <summary>
        /// Prefixes the message with Program.name in brackets and prints both in yellow;
        /// WriteMaster below does the same in cyan with Program.master.
        /// </summary>
        public static void WriteCat(string message)
        {
            WriteColored("[" + Program.name + "] ", ConsoleColor.Yellow);
            WriteColoredLine(message, ConsoleColor.Yellow);
        }

        public static void WriteMaster(string message)
        {
            WriteColored("[" + Program.master + "] ", ConsoleColor.Cyan);
            WriteColoredLine(message, ConsoleColor.Cyan);
        }

        public static void WriteSystem(string message)
        {
            WriteColoredLine(message, ConsoleColor.Gray);
        }

        public static void WriteSuccess(string message)
        {
            WriteColoredLine(message, ConsoleColor.Green);
        }

        public static void WriteError(string message)
        {
            WriteColoredLine(message, ConsoleColor.Red);
        }

        public static void WriteHighlight(string message)
        {
            WriteColoredLine(message, ConsoleColor.Magenta);
        }

        /// <summary>
        /// Restoring the previous colour keeps later output in its own colour instead of carrying
        /// this one over.
        /// </summary>
        public static void WriteColored(string text, ConsoleColor color)
        {
            ConsoleColor previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.Write(text);
            Console.ForegroundColor = previous;
        }

        public static void WriteColoredLine(string text, ConsoleColor color)
        {
            ConsoleColor previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.WriteLine(text);
            Console.ForegroundColor = previous;
        }

        public static void WriteLine()
        {
            Console.WriteLine();
        }

        /// <summary>
        /// Blocks the calling thread for delayMs per character, so a 20-character message at the
        /// default 30 ms takes about 600 ms.
        /// </summary>
        public static void Typewriter(string message, int delayMs = 30)
        {
            foreach (char ch in message)
            {
                Console.Write(ch);
                Thread.Sleep(delayMs);
            }
            Console.WriteLine();
        }

        public static void TypewriterColored(string message, ConsoleColor color, int delayMs = 30)
        {
            // The colour stays set through the whole slow write and is restored only after the
            // final newline.
            ConsoleColor previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            foreach (char ch in message)
            {
                Console.Write(ch);
                Thread.Sleep(delayMs);
            }
            Console.WriteLine();
            Console.ForegroundColor = previous;
        }

        public static void UpdateTitle()
        {
            // Does nothing until both Program.haogan and Program.days are set, so calls made
            // before they exist are skipped.
            if (Program.haogan == null || Program.days == null)
                return;

            // A null pet name falls back to the localized default name.
            string displayName = Program.name ?? LocManager.Get("default_name");
            // console_title is formatted with name, affection, day number and available actions in
            // that order, so the localized text must use those indexes.
            Console.Title = LocManager.Get("console_title", new object[]
            {
                displayName,
                Program.haogan.get(),
                Program.days.day,
                Program.days.get_available_action()
            });
        }

        /// <summary>
        /// Bands: up to 20 dark red, 21–40 red, 41–60 yellow, 61–80 green, 81–99 cyan, 100–149
        /// magenta, 150–299 dark magenta, 300 and above dark cyan; for example 150 gives dark
        /// magenta. Above 100 these bands split differently from CatDiary's tiers.
        /// </summary>
        public static ConsoleColor GetAffectionColor(int value)
        {
            if (value <= 20)
                return ConsoleColor.DarkRed;
            if (value <= 40)
                return ConsoleColor.Red;
            if (value <= 60)
                return ConsoleColor.Yellow;
            if (value <= 80)
                return ConsoleColor.Green;
            if (value < 100)
                return ConsoleColor.Cyan;
            if (value < 150)
                return ConsoleColor.Magenta;
            if (value < 300)
                return ConsoleColor.DarkMagenta;
            return ConsoleColor.DarkCyan;
        }

        public static void DrawSeparator(char c = '─', int length = 40, ConsoleColor color = ConsoleColor.DarkGray)
        {
            WriteColoredLine(new string(c, length), color);
        }

        /// <summary>
        /// The width is the title length plus 8, but at least 30. The middle line pads left to
        /// (width + length - 2) / 2 and then right to width - 2; a 10-character title gives width
        /// 30 with 9 spaces on each side.
        /// </summary>
        public static void DrawBox(string title, ConsoleColor color = ConsoleColor.Cyan)
        {
            int width = Math.Max(title.Length + 8, 30);
            string top = "╔" + new string('═', width - 2) + "╗";
            string middle = "║" + title.PadLeft((width + title.Length - 2) / 2).PadRight(width - 2) + "║";
            string bottom = "╚" + new string('═', width - 2) + "╝";
            WriteColoredLine(top, color);
            WriteColoredLine(middle, color);
            WriteColoredLine(bottom, color);
        }
    }

    /// <summary>
    /// Shared names, paths, limits, colours and default item data, plus the current data directory
    /// chosen per language.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Root folder; SetDataDirForLang creates the language folders beneath it.
        /// </summary>
        public const string BaseDataDir = "猫娘的小本本";
        public const string SaveDir = "save";
        public const string ConfigDir = "config";
        public const string EncryptPassword = "nya~";
        /// <summary>
        /// Relative save paths; AchievementFile matches AchievementManager's own save path.
        /// </summary>
        public const string AffectionFile = "save/affection.nyasave";
        public const string ItemFile = "save/items.nyasave";
        public const string ItemQuantityFile = "save/quantities.nyasave";
        public const string PrankCountFile = "save/prank.nyasave";
        public const string AchievementFile = "save/achievements.nyasave";
        public const string CoinsFile = "save/coins.nyasave";
        public const string DaysFile = "save/days.dat";
        public const string RegisterFile = "save/register.dat";
        public const string RegisterLastFile = "save/register_last.dat";
        public const string StreakFile = "save/streak.dat";
        public const string SpeakFile = "config/speak.dat";
        public const string CallFile = "config/call.dat";
        public const string NameFile = "config/name.dat";
        public const string MarkerFile = "markers.dat";
        public const string DiaryFile = "diary.txt";
        public const string Story100File = "story_100.txt";
        /// <summary>
        /// Equals the length of the three index-aligned default item arrays below.
        /// </summary>
        public const int ItemCount = 16;
        public const int MaxAffection = 999;
        public const int DeepBondThreshold = 500;
        public const int SoulBondThreshold = 300;
        public const int EternalBondThreshold = 200;
        public const int OverflowBondThreshold = 150;
        public const int LoveThreshold = 90;
        public const int SukiThreshold = 60;
        public const int NormalThreshold = 40;
        public const int MaxAction = 5;
        public const string UpdateExeName = "updata.exe";
        public const string UpdateExeMD5 = "3d17ddb25d90dfd3b0bd2c8252278d7e";
        public const string VersionUrl = "https://mirror.catpet.example/c%23/nya-aicoding/version.txt";
        public const string UpdateExeUrl1 = "https://mirror.catpet.example/c%23/updata.exe";
        public const string UpdateExeUrl2 = "https://catpet.example/c%23/updata.exe";
        public const string NyaExeUrl = "https://mirror.catpet.example/c%23/nya-aicoding/nya.exe";
        public const string MD5Url = "https://mirror.catpet.example/c%23/nya-aicoding/MD5.txt";
        public const string HelpUrl = "https://mirror.catpet.example/c%23/nya-aicoding/help.txt";
        public const string HelpUrlEn = "https://mirror.catpet.example/c%23/nya-aicoding/help_en.txt";
        public const string HelpUrlJa = "https://mirror.catpet.example/c%23/nya-aicoding/help_ja.txt";
        public const string AboutUrl = "https://mirror.catpet.example/c%23/nya-aicoding/about.txt";
        public const string AboutUrlEn = "https://mirror.catpet.example/c%23/nya-aicoding/about_en.txt";
        public const string AboutUrlJa = "https://mirror.catpet.example/c%23/nya-aicoding/about_ja.txt";
        public const string UpdataDownloadUrl = "https://mirror.catpet.example/c%23/updata.exe";
        public const string ArchiveUrl = "https://catpet.example/cshap/archive/";
        public const string ArchiveMirrorUrl = "https://mirror.catpet.example/cshap/archive/";
        public const string DefaultName = "猫娘";
        public const string DefaultMaster = "主人";
        public const string BackupExtension = ".bak";
        public const ConsoleColor CatColor = ConsoleColor.Yellow;
        public const ConsoleColor MasterColor = ConsoleColor.Cyan;
        public const ConsoleColor SystemColor = ConsoleColor.Gray;
        public const ConsoleColor ErrorColor = ConsoleColor.Red;
        public const ConsoleColor SuccessColor = ConsoleColor.Green;
        public const ConsoleColor HighlightColor = ConsoleColor.Magenta;

        /// <summary>
        /// Starts as the base folder itself and is replaced by a language subfolder on the first
        /// SetDataDirForLang call.
        /// </summary>
        private static string _dataDir = "猫娘的小本本";

        public static string DataDir
        {
            get { return _dataDir; }
        }

        public static void SetDataDirForLang(string lang)
        {
            // A null or empty language falls back to zh.
            if (string.IsNullOrEmpty(lang))
                lang = "zh";

            string langDir = Path.Combine(BaseDataDir, lang);
            // A repeat call for the active language returns before touching the disk.
            if (langDir == _dataDir)
                return;

            // Migration runs only when the base folder exists and this language has no folder yet,
            // so it happens at most once per language; after that only _dataDir changes.
            if (Directory.Exists(BaseDataDir) && !Directory.Exists(langDir))
            {
                Directory.CreateDirectory(langDir);
                // Folders for the known languages are skipped, so one language's data is not moved
                // into another's.
                HashSet<string> languages = new HashSet<string> { "zh", "en", "ja" };

                foreach (string subDir in Directory.GetDirectories(BaseDataDir))
                {
                    string dirName = Path.GetFileName(subDir);
                    if (languages.Contains(dirName))
                        continue;

                    string targetDir = Path.Combine(langDir, dirName);
                    // The config folder is moved file by file so that lang.dat stays in the base
                    // config folder, shared by every language.
                    if (dirName == ConfigDir)
                    {
                        Directory.CreateDirectory(targetDir);
                        foreach (string file in Directory.GetFiles(subDir))
                        {
                            string fileName = Path.GetFileName(file);
                            if (fileName == "lang.dat")
                                continue;
                            try
                            {
                                // A failed move is ignored, which leaves that file in the old
                                // folder.
                                File.Move(file, Path.Combine(targetDir, fileName));
                            }
                            catch
                            {
                            }
                        }
                        try
                        {
                            // The old config folder is removed only when no files remain, so it is
                            // kept whenever lang.dat is there.
                            if (Directory.GetFiles(subDir).Length == 0)
                                Directory.Delete(subDir);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            // Directory.Move is tried first; it throws when, for example, the
                            // target exists or lies on another volume, and the recursive fallback
                            // then takes over.
                            Directory.Move(subDir, targetDir);
                        }
                        catch
                        {
                            MoveDirectoryFallback(subDir, targetDir);
                        }
                    }
                }

                // Loose files in the base folder come next, except the language setting files,
                // which stay at the root.
                foreach (string file in Directory.GetFiles(BaseDataDir))
                {
                    string fileName = Path.GetFileName(file);
                    if (fileName == "lang.dat" || fileName == "lang.json")
                        continue;

                    string targetFile = Path.Combine(langDir, fileName);
                    try
                    {
                        File.Move(file, targetFile);
                    }
                    catch
                    {
                        // When a move fails the file is copied instead, but only if no target
                        // exists, so data already in the language folder is not overwritten; the
                        // source file stays behind.
                        if (!File.Exists(targetFile))
                            File.Copy(file, targetFile);
                    }
                }
            }

            // DataDir changes only after migration, and the folder is created even when nothing
            // was migrated.
            _dataDir = langDir;
            Directory.CreateDirectory(_dataDir);
        }

        /// <summary>
        /// Recursive move: each file is moved, or copied when the move fails and no target exists,
        /// then subfolders are handled the same way.
        /// </summary>
        private static void MoveDirectoryFallback(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string targetFile = Path.Combine(destDir, Path.GetFileName(file));
                try
                {
                    File.Move(file, targetFile);
                }
                catch
                {
                    if (!File.Exists(targetFile))
                        File.Copy(file, targetFile);
                }
            }
            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                MoveDirectoryFallback(subDir, Path.Combine(destDir, Path.GetFileName(subDir)));
            }
            try
            {
                // The recursive delete also removes sources that were only copied; if it fails,
                // the error is ignored and the source folder stays in place.
                Directory.Delete(sourceDir, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Index i of names, descriptions and affection values describes the same item, and each
        /// array holds ItemCount entries.
        /// </summary>
        public static readonly string[] DefaultItemNames = new string[]
        {
            "小鱼干", "猫罐头", "毛线球", "电动老鼠玩具", "铃铛项圈", "逗猫棒", "猫薄荷", "猫咪小床",
            "苦瓜干", "柠檬片", "高级三文鱼", "猫咪电视", "芥末小鱼干", "黄瓜片", "吹风机", "吸尘器"
        };

        public static readonly string[] DefaultItemDescriptions = new string[]
        {
            "香喷喷的小鱼干，猫娘的最爱~喵",
            "高级金枪鱼罐头，营养美味~喵",
            "一团彩色的毛线球，猫娘能滚一整天~喵",
            "一只会跑的电动老鼠，猫娘能玩一整天~喵",
            "一条精致的铃铛项圈，戴上后走路叮叮当当~喵",
            "一根带铃铛的逗猫棒，快来和猫娘一起玩~喵",
            "让猫娘兴奋的神秘植物...要适量哦~喵",
            "一张毛茸茸的小床，猫娘专属的温暖小窝~喵",
            "又苦又涩的苦瓜干...猫娘最讨厌的食物喵！（好感-3）",
            "酸溜溜的柠檬片...猫咪超级讨厌柑橘味喵！（好感-6）",
            "新鲜空运的高级三文鱼！猫娘的顶级享受喵~",
            "一台专门播放小鸟和鱼的猫用电视！猫娘能看一整天喵~",
            "看似普通却被偷偷涂满芥末的小鱼干...猫娘一口下去直接喷火喵！（好感-4）",
            "一根新鲜翠绿的黄瓜...猫娘看到它的瞬间直接弹射起飞喵！（好感-5）",
            "发出可怕嗡嗡声的吹风机...猫娘的毛瞬间炸成一团棉花糖喵！（好感-5）",
            "猫娘的天敌——吸尘器！光是看到它就吓得躲到沙发底下去了喵！（好感-7）"
        };

        /// <summary>
        /// Affection change per item; the negative values line up with the items whose descriptions
        /// name a penalty, for example index 8 is -3.
        /// </summary>
        public static readonly int[] DefaultItemAffection = new int[] { 2, 5, 6, 8, 10, 12, 15, 18, -3, -6, 22, 28, -4, -5, -5, -7 };
    }

    /// <summary>
    /// Exception type that carries only a message.
    /// </summary>
    public class CryptoHelpException : ApplicationException
    {
        public CryptoHelpException(string msg) : base(msg)
        {
        }
    }
}
