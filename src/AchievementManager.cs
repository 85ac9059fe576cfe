/*
 * Tracks a fixed set of achievements, shows them as coloured console output and stores them
 * through SaveHelper's encrypted save.
 * AchievementManager builds its list from LocManager text when it is constructed, Load then lays
 * the saved state over it, and every successful Unlock prints a banner and rewrites the whole
 * save. The Check methods compare game counters with thresholds and call Unlock, which ignores
 * unknown or already unlocked ids.
 */
using System;
using System.Collections.Generic;
using System.Text;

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
            ConsoleHelper.WriteColored(LocManager.Get("ach_progress", unlockedCount, _achievements.Count), ConsoleColor.Magenta);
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
}
