using System;
using System.Threading;

namespace 猫娘
{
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
            Console.Title = LocManager.Get("console_title",
                displayName,
                Program.haogan.get(),
                Program.days.day,
                Program.days.get_available_action());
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
}
