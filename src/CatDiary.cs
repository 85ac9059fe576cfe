using System;
using System.IO;
using System.Text;

namespace 猫娘
{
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

            ConsoleHelper.DrawBox("[ " + LocManager.Get("diary_of", Program.name) + " ]", ConsoleColor.Magenta);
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
            ConsoleHelper.WriteColored(LocManager.Get("diary_count", entries.Length), ConsoleColor.Gray);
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
}
