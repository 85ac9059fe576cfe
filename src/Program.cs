/*
 * Runs an interactive console pet: startup parses arguments, checks for Windows 7, plays a short
 * animation, loads every save through the data managers, then shows the welcome banner, sign-in
 * reminder and daily fortune. After that a loop reads one line at a time. A pending interactive
 * event is served first; otherwise the line goes through easter eggs, then the "喵喵"/"nya" prefix
 * handlers, then the localized command dictionary. Shared static state includes the random
 * generator, the mute flag, the Windows 7 and update flags and today's fortune number. The command
 * dictionaries are built inside InitData from the current language, so ProcessCommand only works
 * after InitData has run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading;
using System.Linq;

namespace 猫娘
{
    public partial class Program
    {
        //创建对象
        public static haogan haogan = new haogan();
        /// <summary>
        /// The haogan, days and item instances are shared by every command handler. Most handlers
        /// call the matching save method straight after changing them.
        /// </summary>
        public static Days days = new Days();
        public static item item = new item();
        /// <summary>
        /// Shared generator for response picks and item rolls; the startup animation and the
        /// fortune roll create their own Random instead.
        /// </summary>
        static Random rand = new Random();
        /// <summary>
        /// Guards the roll-and-save pair in FindItemByChance so two callers of that method cannot
        /// interleave.
        /// </summary>
        static readonly object _randLock = new object();
        /// <summary>
        /// Muted flag, kept in step with config/speak.dat ("true" means muted). InitSpeakState,
        /// DoMute and DoUnmute set it, and DoStatus displays it.
        /// </summary>
        static bool jinyan = false;
        /// <summary>
        /// Set by the "win7" argument or by CheckWin7 on OS version 6.1. When true, the updater
        /// download, update checks, help and about are blocked, and the unknown-command text
        /// changes.
        /// </summary>
        static bool win7 = false;
        /// <summary>
        /// Only decides whether exceptions caught in the main loop are printed.
        /// </summary>
        static bool debug = false;
        /// <summary>
        /// Cleared by the "win7", "-n" and "n" arguments. Together with !win7 it gates the startup
        /// update check.
        /// </summary>
        static bool updata = true;
        /// <summary>
        /// -1 until ShowDailyFortune sets it to 0..9. The Is* predicates compare it against fixed
        /// numbers, so -1 enables none of the bonuses.
        /// </summary>
        static int dailyFortuneType = -1;

        /// <summary>
        /// name and master are filled by ShowWelcome and replaced by "nya name" and "nya call";
        /// input holds the last line read, or an unrecognized startup argument until the first
        /// read.
        /// </summary>
        public static string name;
        public static string master;
        public static string input;
        /// <summary>
        /// Stays null until InitData creates it. Most callers use ?. so a missing manager skips the
        /// achievement step instead of throwing.
        /// </summary>
        public static AchievementManager achievements;
        /// <summary>
        /// Kept so the restart paths relaunch with the same arguments, and so CheckWin7 can look
        /// for -d.
        /// </summary>
        static string[] startupArgs;

        /// <summary>
        /// Rolls rand.Next(0, 6), a value from 0 to 5 since the upper bound is exclusive, and hands
        /// it to item.probability_getitem. Quantities are saved straight away. Pet, hug, joke and
        /// chat call this after their affection change.
        /// </summary>
        public static void FindItemByChance()
        {
            lock (_randLock)
            {
                // The roll and the save sit inside the same lock, so a second caller waits until
                // the quantities have been written.
                item.probability_getitem(rand.Next(0, 6));
                item.saveitemquantity();
            }
        }

        /// <summary>
        /// Keys are localized command words built once for the startup language. Lookup is exact,
        /// so case and extra spaces matter.
        /// </summary>
        static Dictionary<string, Action> _exactCommands;
        /// <summary>
        /// Keys are fixed lowercase "nya ..." phrases. ProcessPrefixCommand lowercases the input
        /// before looking them up.
        /// </summary>
        static Dictionary<string, Action> _nyaCommands;

        //计算MD5
        public static string CalculateMD5Hash(string filePath)
        {
            // Streams the file through MD5 rather than loading it whole; a missing file throws
            // from File.OpenRead.
            using (var md5 = System.Security.Cryptography.MD5.Create())
            using (var stream = File.OpenRead(filePath))
            {
                byte[] hash = md5.ComputeHash(stream);
                // BitConverter gives "AB-01-..." style text. Removing the dashes and lowercasing
                // turns bytes {0xAB, 0x01} into "ab01", so the result is 32 lowercase hex digits,
                // the form VerifyUpdateTool and DoForceUpdate compare against.
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// True only when now falls on a later calendar date than last; the time of day is ignored.
        /// Two moments on the same day give false even hours apart, while 23:59 on the last day of
        /// a month against 00:00 on the first of the next month gives true through the month check.
        /// </summary>
        public static bool riqiduibi(DateTime last, DateTime now)
        {
            if (now.Year > last.Year) return true;
            if (now.Year == last.Year)
            {
                if (now.Month > last.Month) return true;
                // Same year and month: only the day numbers decide.
                if (now.Month == last.Month) return now.Day > last.Day;
            }
            // An earlier year, or an earlier month in the same year, lands here. A clock set
            // backwards therefore keeps signing blocked.
            return false;
        }
        
        //主函数
        static void Main(string[] args)
        {
            // Stored before ParseArgs and CheckWin7, because CheckWin7 scans it for -d.
            startupArgs = args;
            // UTF-8 output lets the CJK strings, box characters and heart glyphs print.
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Console.Title = "猫娘";

            // ParseArgs runs first, so a "win7" argument sets the flags even when CheckWin7 later
            // skips its own detection.
            ParseArgs(args);
            CheckWin7();

            // Must come before every LocManager.Get call, including the animation text and the
            // command words built in InitData.
            LocManager.Init(null);
            ShowStartupAnimation();
            // InitData loads the managers and sets the data directory. The welcome, fortune and
            // event calls after it read from that directory.
            InitData();
            ShowWelcome();
            // The fortune is settled before the loop, so IsDoubleAffection and the other
            // predicates see today's value from the first command on.
            ShowDailyFortune();
            RandomEvents.TriggerDailyEvent();
            RandomEvents.CheckLateNight();
            EasterEggs.CheckDateEasterEgg();

            //循环
            while (true)
            {
                try
                {
                    // A pending event takes the whole turn. HandleInteractiveEvent reads its own
                    // answer line, so the normal "> " prompt is skipped and the loop restarts.
                    if (!string.IsNullOrEmpty(猫娘.haogan.PendingEvent))
                    {
                        HandleInteractiveEvent();
                        days.CheckDayEnd();
                        continue;
                    }
                    // The day-end check runs before each prompt, and also after each event.
                    days.CheckDayEnd();
                    ConsoleHelper.WriteColored("> ", ConsoleColor.White);
                    input = Console.ReadLine();
                    // ReadLine returns null only when the input stream has ended. This is the one
                    // way out of the loop besides killing the process.
                    if (input == null)
                        break;
                    // Blank lines are ignored without printing anything.
                    if (string.IsNullOrEmpty(input))
                        continue;

                    // Dispatch order matters: easter eggs shadow prefix commands, and both shadow
                    // the localized dictionary.
                    if (EasterEggs.TryTrigger(input))
                        continue;

                    if (ProcessPrefixCommand(input))
                        continue;

                    // Reached only when neither the easter eggs nor the prefix handler consumed
                    // the line.
                    ProcessCommand(input);
                }
                catch (Exception e)
                {
                    // Every exception is swallowed so one failing command does not end the
                    // session. Details appear only with the debug argument.
                    if (debug)
                    {
                        ConsoleHelper.WriteError(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Arguments are read in order and each one is handled on its own. "-d"/"d" does nothing
        /// here because CheckWin7 scans startupArgs for it separately.
        /// </summary>
        static void ParseArgs(string[] args)
        {
            if (args.Length == 0) return;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "-d":
                    case "d":
                        break;
                    case "win7":
                        // The "win7" argument switches off both the startup update check and,
                        // through win7, every network feature.
                        updata = false;
                        win7 = true;
                        break;
                    case "-n":
                    case "n":
                        updata = false;
                        break;
                    case "MD5":
                        // Writes the hash of "猫娘.exe", resolved against the current working
                        // directory, into MD5.txt there. The startup then goes on as usual.
                        using (StreamWriter sw = new StreamWriter("MD5.txt", false))
                        {
                            sw.Write(猫娘.Program.CalculateMD5Hash("猫娘.exe"));
                            sw.Flush();
                        }
                        break;
                    case "debug":
                    case "-debug":
                        debug = true;
                        break;
                    default:
                        // An unrecognized argument is parked in input; the main loop overwrites it
                        // with the first line typed.
                        input = args[i];
                        break;
                }
            }
        }

        /// <summary>
        /// Windows 7 reports version 6.1. On a match, unless -d was given, this writes two launcher
        /// batch files once, sets win7 and pauses.
        /// </summary>
        static void CheckWin7()
        {
            var osVersion = Environment.OSVersion;
            // Major and minor are compared as strings, "6" and "1".
            string major = osVersion.Version.Major.ToString();
            string minor = osVersion.Version.Minor.ToString();

            // 检测是否有-d参数(跳过win7警告)
            bool skipWarn = false;
            // A -d argument skips the whole block, so win7 stays as ParseArgs left it.
            if (startupArgs != null)
            {
                foreach (var a in startupArgs)
                {
                    if (a == "d" || a == "-d") { skipWarn = true; break; }
                }
            }

            if (major == "6" && minor == "1" && !skipWarn)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_mode"));
                ConsoleHelper.WriteLine();

                // Each batch file is created only if missing, so existing ones are never
                // rewritten.
                if (!File.Exists("win7兼容模式.bat"))
                {
                    // The start command gets an empty quoted title first because start treats the
                    // first quoted argument as the window title. The quoted exe path follows, then
                    // the "win7" argument.
                    string args = "start \"\" \"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\" win7";
                    // The batch text is written as GB2312 rather than UTF-8, which matters for any
                    // non-ASCII characters in the executable path.
                    File.WriteAllText("win7兼容模式.bat", args, System.Text.Encoding.GetEncoding("GB2312"));
                    ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_script_gen"));
                    ConsoleHelper.WriteLine();
                    Thread.Sleep(2500);
                }

                if (!File.Exists("完整运行猫娘.bat"))
                {
                    // The second launcher passes -d, which starts the program with the Windows 7
                    // check skipped and network features left on.
                    string args = "start \"\" \"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\" -d";
                    File.WriteAllText("完整运行猫娘.bat", args, System.Text.Encoding.GetEncoding("GB2312"));
                    ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_script_full"));
                    ConsoleHelper.WriteLine();
                    Thread.Sleep(2500);
                }

                // Reached on 6.1 even if a "win7" argument already set the flag; the 5-second
                // pause lets the notices be read.
                win7 = true;
                Thread.Sleep(5000);
            }
        }

        /// <summary>
        /// Next(2, 4) yields 2 or 3. The loop decrements before drawing, so 3 gives two passes and
        /// 2 gives one. Each pass shows six frames of 150–199 ms, roughly one second per pass.
        /// </summary>
        static void ShowStartupAnimation()
        {
            Random delayRnd = new Random();
            int count = delayRnd.Next(2, 4);
            while (count > 1)
            {
                count--;
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + ".", ConsoleColor.Yellow);
                Thread.Sleep(delayRnd.Next(150, 200)); Console.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "..", ConsoleColor.Yellow);
                Thread.Sleep(delayRnd.Next(150, 200)); Console.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "...", ConsoleColor.Yellow);
                Thread.Sleep(delayRnd.Next(150, 200)); Console.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "...", ConsoleColor.Yellow);
                Thread.Sleep(delayRnd.Next(150, 200)); Console.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "....", ConsoleColor.Yellow);
                Thread.Sleep(delayRnd.Next(150, 200)); Console.Clear();
                ConsoleHelper.WriteColored(LocManager.Get("ui_startup") + "......", ConsoleColor.Yellow);
                Thread.Sleep(delayRnd.Next(150, 200)); Console.Clear();
            }
        }

        //数据格式转换器
        static void MigrateOldFiles()
        {
            string oldDir = Constants.DataDir;
            // With no data directory there is nothing to migrate.
            if (!Directory.Exists(oldDir)) return;

            foreach (var pair in new Dictionary<string, string>
            {
                {"好感度.nyasave", "save/affection.nyasave"},
                {"item.nyasave", "save/items.nyasave"},
                {"item_quantity.nyasave", "save/quantities.nyasave"},
                {"achievements.nyasave", "save/achievements.nyasave"},
                {"coins.nyasave", "save/coins.nyasave"},
                {"days.txt", "save/days.dat"},
                {"register.txt", "save/register.dat"},
                {"register_last.txt", "save/register_last.dat"},
                {"streak.txt", "save/streak.dat"},
                {"speak.txt", "config/speak.dat"},
                {"call.txt", "config/call.dat"},
                {"name.txt", "config/name.dat"},
                {"story_25.txt", null},
                {"story_50.txt", null},
            })
            {
                string oldPath = Path.Combine(oldDir, pair.Key);
                // Only entries that exist in the old place and have a destination are moved.
                if (File.Exists(oldPath) && pair.Value != null)
                {
                    string newPath = SaveHelper.GetPath(pair.Value);
                    // A file already at the new path wins, and the old copy is left untouched.
                    if (!File.Exists(newPath))
                    {
                        try
                        {
                            // Creates the save or config subfolder before the move, since
                            // File.Move does not create directories.
                            string targetDir = Path.GetDirectoryName(newPath);
                            if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);
                            File.Move(oldPath, newPath);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Startup loader whose order matters. The data directory is picked from the language
        /// before anything reads saves, files are migrated before the loaders look for them, and
        /// markers are loaded before the story files are folded into them. haogan is initialized
        /// and loaded before its timer handler is attached. InitSpeakState runs last, after haogan
        /// and the other managers are ready.
        /// </summary>
        static void InitData()
        {
            Constants.SetDataDirForLang(LocManager.CurrentLang);
            // Built here, after LocManager.Init, because the dictionary keys are localized
            // strings.
            InitCommandDicts();
            Directory.CreateDirectory(Constants.DataDir);
            MigrateOldFiles();
            猫娘.MarkerManager.Load();
            猫娘.MarkerManager.MigrateFromFile("story_100.txt", "story_100");
            猫娘.MarkerManager.MigrateFromFile("story_25.txt", "story_25");
            猫娘.MarkerManager.MigrateFromFile("story_50.txt", "story_50");

            // Downloading and checking the updater runs on a pool thread, so startup does not wait
            // for the network.
            if (!win7) ThreadPool.QueueUserWorkItem(_ => { DownloadUpdateTool(); VerifyUpdateTool(); });
            // The startup update check runs on this thread and may block on its y/n prompt.
            if (updata && !win7) CheckUpdate();

            string bakFile = System.Reflection.Assembly.GetExecutingAssembly().Location + ".bak";
            // Removes the backup that an update path leaves next to the executable on an earlier
            // run.
            if (File.Exists(bakFile)) File.Delete(bakFile);

            Thread.Sleep(100);

            haogan.initialization();
            haogan.load();

            猫娘.games g = new 猫娘.games();
            g.initialization();

            // InitData runs once per process, so the Elapsed handler is attached exactly once.
            猫娘.haogan.timer.Elapsed += new System.Timers.ElapsedEventHandler(haogan.Timer_Elapsed);

            days.initialization();
            days.load();

            item.initialization();
            // Items need their names from LocManager, so this follows item.initialization.
            InitItems();

            achievements = new AchievementManager();
            achievements.Load();

            ShopManager.Initialize();
            ShopManager.LoadCoins();

            RandomEvents.Initialize();
            MapManager.Initialize();

            InitSpeakState();
        }

        /// <summary>
        /// Repairs item data in four steps: load names and descriptions or rebuild them, load
        /// quantities or zero them, rebuild names if the id check fails, and migrate quantities if
        /// their check fails. Affection values are not read from a save. They are rebuilt from
        /// Constants.DefaultItemAffection on every start, which must hold at least ItemCount
        /// entries.
        /// </summary>
        static void InitItems()
        {
            int itemsSize = Constants.ItemCount;

            if (!item.loaditem())
            {
                item.setid(itemsSize);
                for (int i = 0; i < itemsSize; i++)
                {
                    // Localization keys run from item_name_0 to item_name_{ItemCount-1}, and
                    // likewise for item_desc_.
                    item.setname(LocManager.Get("item_name_" + i), i);
                    item.setdescription(i, LocManager.Get("item_desc_" + i));
                }
                item.saveitem();
            }

            if (!item.loaditemquantity())
            {
                item.setquantity(itemsSize);
                for (int i = 0; i < itemsSize; i++)
                    item.setitemquantity(i, 0);
                item.saveitemquantity();
            }

            if (!item.integrity_id(itemsSize))
            {
                item.setid(itemsSize);
                // This repair branch refills names only; descriptions are left as loaded.
                for (int i = 0; i < itemsSize; i++)
                    item.setname(LocManager.Get("item_name_" + i), i);
                item.saveitem();
            }

            if (!item.integrity_quantity(itemsSize))
            {
                // migrate_quantity keeps what it can of the old quantity array at the new size,
                // and the result is saved at once.
                item.migrate_quantity(itemsSize);
                item.saveitemquantity();
            }

            item.setitemhaogan(itemsSize);
            for (int i = 0; i < itemsSize; i++)
                item.setitemhaogan_value(i, Constants.DefaultItemAffection[i]);
        }

        /// <summary>
        /// Only the exact text "true" starts muted. "false", any other text or a missing file all
        /// start unmuted with the same speak(30000, 300000) call DoUnmute uses.
        /// </summary>
        static void InitSpeakState()
        {
            if (SaveHelper.FileExists("config/speak.dat"))
            {
                string val = SaveHelper.ReadFirstLine("config/speak.dat");
                if (val == "false")
                {
                    jinyan = false;
                    haogan.speak(30000, 300000);
                }
                else if (val == "true")
                {
                    jinyan = true;
                    haogan.speak(false);
                }
                else { jinyan = false; haogan.speak(30000, 300000); }
            }
            else { jinyan = false; haogan.speak(30000, 300000); }
        }

        /// <summary>
        /// Returns only the padding, not the text. Characters above 127 count as two columns,
        /// others as one, and half of what is left of 32 columns is returned as spaces. A
        /// 4-character CJK banner has width 8 and gets (32-8)/2 = 12 spaces; anything wider than 32
        /// gets none.
        /// </summary>
        static string PadWelcomeText(string text)
        {
            int width = 0;
            foreach (char c in text) width += c > 127 ? 2 : 1;
            int padCount = (32 - width) / 2;
            if (padCount < 0) padCount = 0;
            return new string(' ', padCount);
        }

        /// <summary>
        /// Fills master and name from config files with localized defaults, works out whether
        /// signing in is still open today, then draws the banner and the matching sign reminder and
        /// refreshes the console title.
        /// </summary>
        static void ShowWelcome()
        {
            if (SaveHelper.FileExists("config/call.dat"))
            {
                // The ?. and ?? fall back to the default when the read returns null.
                master = SaveHelper.ReadAllText("config/call.dat")?.Trim() ?? LocManager.Get("default_master");
            }
            else
            {
                master = LocManager.Get("default_master");
            }

            if (SaveHelper.FileExists("config/name.dat"))
            {
                name = SaveHelper.ReadAllText("config/name.dat")?.Trim() ?? LocManager.Get("default_name");
            }
            else
            {
                name = LocManager.Get("default_name");
            }

            int signCount = 0;
            // canSign starts true, so a missing sign record or an unparsable last date both show
            // the "please sign" reminder.
            bool canSign = true;
            string lastSignTime = "";

            if (SaveHelper.FileExists("save/register.dat"))
            {
                // A non-numeric count leaves signCount at 0.
                int.TryParse(SaveHelper.ReadFirstLine("save/register.dat"), out signCount);
                lastSignTime = SaveHelper.ReadFirstLine("save/register_last.dat") ?? "";
                if (!string.IsNullOrEmpty(lastSignTime))
                {
                    // DateTime.Parse throws on bad text; the empty catch keeps canSign true in
                    // that case.
                    try { canSign = riqiduibi(DateTime.Parse(lastSignTime), DateTime.Now); } catch { }
                }
            }

            string banner = LocManager.Get("ui_welcome_banner");
            ConsoleHelper.WriteColoredLine("╔══════════════════════════════════╗", ConsoleColor.Yellow);
            // Nine spaces, the banner, then the computed padding before the right border.
            ConsoleHelper.WriteColoredLine("║         " + banner + PadWelcomeText(banner) + "║", ConsoleColor.Yellow);
            ConsoleHelper.WriteColoredLine("╚══════════════════════════════════╝", ConsoleColor.Yellow);
            ConsoleHelper.WriteLine();

            if (canSign)
            {
                ConsoleHelper.WriteCat(LocManager.Get("ui_sign_remind",
                    master, 猫娘.haogan.time(), signCount, LocManager.Get("cmd_sign")));
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("ui_sign_done",
                    master, 猫娘.haogan.time(), signCount));
            }
            ConsoleHelper.WriteLine();

            // Runs after master and name are set, so the title uses the loaded values.
            ConsoleHelper.UpdateTitle();
        }

        /// <summary>
        /// Each calendar day gets its own marker key, built from the prefix plus the date in
        /// yyyyMMdd form. A new fortune from 0 to 9 is rolled, stored and shown only when
        /// MarkerManager.CheckDaily returns true. Otherwise today's stored value is reloaded
        /// silently, falling back to -1 when none is stored.
        /// </summary>
        static void ShowDailyFortune()
        {
            string fortuneKey = "daily_fortune_type_" + DateTime.Now.ToString("yyyyMMdd");
            if (!MarkerManager.CheckDaily("daily_fortune")) { dailyFortuneType = MarkerManager.GetInt(fortuneKey, -1); return; }
            // Next(0, 10) gives 0..9, matching the localization keys fortune_0 to fortune_9.
            dailyFortuneType = new Random().Next(0, 10);
            MarkerManager.Set(fortuneKey, dailyFortuneType.ToString());
            ConsoleHelper.DrawBox(LocManager.Get("fortune_title"), ConsoleColor.Magenta);
            ConsoleHelper.WriteColoredLine("  " + LocManager.Get("fortune_" + dailyFortuneType), ConsoleColor.Yellow);
            ConsoleHelper.DrawSeparator('─', 36, ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Fortune 0 doubles the affection gain in DoPet and DoHug. Types 0, 1, 2, 6 and 8 have
        /// predicates here; 3, 4, 5, 7 and 9 have none.
        /// </summary>
        public static bool IsDoubleAffection()
        {
            return dailyFortuneType == 0;
        }

        /// <summary>
        /// Fortune 2 is read through this predicate by code outside this class.
        /// </summary>
        public static bool IsDropBoosted()
        {
            return dailyFortuneType == 2;
        }

        /// <summary>
        /// Fortune 6 is exposed here for other classes.
        /// </summary>
        public static bool IsFishDay()
        {
            return dailyFortuneType == 6;
        }

        /// <summary>
        /// Fortune 8 is exposed here for other classes.
        /// </summary>
        public static bool IsLuckyDay()
        {
            return dailyFortuneType == 8;
        }

        /// <summary>
        /// Fortune 1 is exposed here for other classes.
        /// </summary>
        public static bool IsGoodMood()
        {
            return dailyFortuneType == 1;
        }

        /// <summary>
        /// Downloads the updater only when it is not already present; any network or file error is
        /// ignored.
        /// </summary>
        static void DownloadUpdateTool()
        {
            if (File.Exists("updata.exe")) return;
            try
            {
                using (WebClient client = new WebClient())
                    client.DownloadFile("https://mirror.fenlazo.example/c%23/updata.exe", "updata.exe");
            }
            catch { }

        }

        /// <summary>
        /// Checks an existing updater against a fixed expected hash. On a mismatch it deletes the
        /// file and downloads it again from the first host, falling back to the second host if that
        /// throws. All errors are swallowed because this runs on a background thread.
        /// </summary>
        static void VerifyUpdateTool()
        {
            try
            {
                if (File.Exists("updata.exe"))
                {
                    if (CalculateMD5Hash("updata.exe") != "3d17ddb25d90dfd3b0bd2c8252278d7e")
                    {
                        File.Delete("updata.exe");
                        using (WebClient client = new WebClient())
                        {
                            try
                            {
                                client.DownloadFile("https://mirror.fenlazo.example/c%23/updata.exe", "updata.exe");
                            }
                            catch
                            {
                                client.DownloadFile("https://fenlazo.example/c%23/updata.exe", "updata.exe");
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Compares the assembly version with the version text on the server. System.Version
        /// compares part by part, so 1.2.10 is newer than 1.2.9, unlike a string comparison. Only
        /// an exact lowercase "y" starts the updater. Any error, such as a network failure or
        /// unparsable version text, prints the failure message.
        /// </summary>
        static void CheckUpdate()
        {
            try
            {
                //获取当前程序版本
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                //从服务器获取版本号
                using (WebClient client = new WebClient())
                {
                    byte[] versionData = client.DownloadData("https://mirror.fenlazo.example/c%23/nya-aicoding/version.txt");
                    // Encoding.Default decodes the bytes before Trim strips line endings;
                    // surrounding whitespace would otherwise make Version parsing throw.
                    string serverVersionText = System.Text.Encoding.Default.GetString(versionData);
                    Version serverVersion = new Version(serverVersionText.Trim());
                    if (version < serverVersion)
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("sys_update_avail", serverVersionText, version.ToString()));
                        if (Console.ReadLine() == "y")
                        {
                            string myapp = System.Reflection.Assembly.GetExecutingAssembly().Location;
                            // A copy of the current executable is kept as .bak before the updater
                            // runs; the next startup deletes it.
                            File.Copy(myapp, myapp + ".bak", true);
                            // The updater gets three arguments: the new executable's address, the
                            // checksum address and the target file name.
                            Process.Start("updata.exe", "https://mirror.fenlazo.example/c%23/nya-aicoding/nya.exe https://mirror.fenlazo.example/c%23/nya-aicoding/MD5.txt 猫娘.exe");
                            // The process ends immediately so its executable is no longer running
                            // while the updater works.
                            Process.GetCurrentProcess().Kill();
                        }
                        else
                        {
                            ConsoleHelper.WriteSystem(LocManager.Get("sys_latest"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_update_fail", ex.Message));
            }
        }

        /// <summary>
        /// Same flow as CheckUpdate, with three additions: it is blocked in Windows 7 mode, it
        /// prints a checking notice and pauses, and it reports "latest" when the versions are
        /// equal. A local version newer than the server's prints nothing.
        /// </summary>
        static void DoUpdateCheckCommand()
        {
            if (win7)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_block"));
                ConsoleHelper.WriteLine();
                return;
            }
            ConsoleHelper.WriteCat(LocManager.Get("sys_checking_update"));
            ConsoleHelper.WriteLine();
            Thread.Sleep(1000);
            try
            {
                Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                using (WebClient client = new WebClient())
                {
                    byte[] versionData = client.DownloadData("https://mirror.fenlazo.example/c%23/nya-aicoding/version.txt");
                    string serverVersionText = System.Text.Encoding.Default.GetString(versionData);
                    Version serverVersion = new Version(serverVersionText.Trim());
                    if (version < serverVersion)
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("sys_update_avail", serverVersionText, version.ToString()));
                        if (Console.ReadLine() == "y")
                        {
                            string myapp = System.Reflection.Assembly.GetExecutingAssembly().Location;
                            File.Copy(myapp, myapp + ".bak", true);
                            Process.Start("updata.exe", "https://mirror.fenlazo.example/c%23/nya-aicoding/nya.exe https://mirror.fenlazo.example/c%23/nya-aicoding/MD5.txt 猫娘.exe");
                            Process.GetCurrentProcess().Kill();
                        }
                        else
                        {
                            ConsoleHelper.WriteSystem(LocManager.Get("sys_latest"));
                            ConsoleHelper.WriteLine();
                        }
                    }
                    else if (version == serverVersion)
                    {
                        ConsoleHelper.WriteCat(LocManager.Get("sys_latest"));
                        ConsoleHelper.WriteLine();
                    }
                }
            }
            catch (Exception ex)
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_update_fail", ex.Message));
            }
        }

        /// <summary>
        /// Tries to open the archive page in the browser through Process.Start. If that throws,
        /// both addresses are printed so the user can open them by hand.
        /// </summary>
        static void DoArchive()
        {
            ConsoleHelper.WriteSystem(LocManager.Get("sys_archive_open"));
            ConsoleHelper.WriteLine();
            try
            {
                Process.Start("https://mirror.fenlazo.example/cshap/archive/");
                ConsoleHelper.WriteSuccess(LocManager.Get("sys_archive_ok"));
                ConsoleHelper.WriteLine();
                ConsoleHelper.WriteColoredLine(LocManager.Get("sys_archive_main", "https://fenlazo.example/cshap/archive/"), ConsoleColor.DarkGray);
                ConsoleHelper.WriteColoredLine(LocManager.Get("sys_archive_mirror", "https://mirror.fenlazo.example/cshap/archive/"), ConsoleColor.DarkGray);
                ConsoleHelper.WriteLine();
            }
            catch
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_archive_fail"));
                ConsoleHelper.WriteColoredLine("  https://fenlazo.example/cshap/archive/", ConsoleColor.Cyan);
                ConsoleHelper.WriteColoredLine("  https://mirror.fenlazo.example/cshap/archive/", ConsoleColor.Cyan);
                ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// Replaces the executable in place without the external updater. It downloads the new
        /// build as "&lt;exe&gt;.new" and the checksum into a temp file, then compares them. On a
        /// match it moves the running exe to .bak, moves .new into its place and relaunches with
        /// the original arguments. On a mismatch both downloads are deleted and the current build
        /// stays.
        /// </summary>
        static void DoForceUpdate()
        {
            if (win7)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_block"));
                ConsoleHelper.WriteLine();
                return;
            }
            ConsoleHelper.WriteCat(LocManager.Get("sys_update_ok"));
            ConsoleHelper.WriteLine();
            try
            {
                using (WebClient client = new WebClient())
                {
                    string myapp = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    string tempExe = myapp + ".new";
                    string tempMd5 = Path.GetTempFileName();

                    ConsoleHelper.WriteSystem(LocManager.Get("sys_update_dl_exe"));
                    client.DownloadFile("https://mirror.fenlazo.example/c%23/nya-aicoding/nya.exe", tempExe);
                    ConsoleHelper.WriteSuccess(LocManager.Get("sys_ok"));

                    ConsoleHelper.WriteSystem(LocManager.Get("sys_update_dl_md5"));
                    client.DownloadFile("https://mirror.fenlazo.example/c%23/nya-aicoding/MD5.txt", tempMd5);
                    ConsoleHelper.WriteSuccess(LocManager.Get("sys_ok"));

                    ConsoleHelper.WriteSystem(LocManager.Get("sys_update_verify"));
                    // Only whitespace is trimmed and != is case-sensitive, so the checksum file
                    // must hold lowercase hex for a match.
                    string expectedMd5 = File.ReadAllText(tempMd5).Trim();
                    string actualMd5 = CalculateMD5Hash(tempExe);

                    if (expectedMd5 != actualMd5)
                    {
                        ConsoleHelper.WriteError("  " + LocManager.Get("sys_update_verify_fail"));
                        ConsoleHelper.WriteLine();
                        ConsoleHelper.WriteColoredLine(LocManager.Get("sys_verify_expected", expectedMd5), ConsoleColor.DarkGray);
                        ConsoleHelper.WriteColoredLine(LocManager.Get("sys_verify_actual", actualMd5), ConsoleColor.DarkGray);
                        File.Delete(tempExe);
                        File.Delete(tempMd5);
                        return;
                    }
                    ConsoleHelper.WriteSuccess(LocManager.Get("sys_ok"));

                    string backup = myapp + ".bak";
                    ConsoleHelper.WriteSystem(LocManager.Get("sys_update_backup"));
                    // An older backup is removed first because File.Move will not overwrite an
                    // existing file.
                    if (File.Exists(backup)) File.Delete(backup);
                    // The running executable is moved aside rather than overwritten, which frees
                    // its path for the new file.
                    File.Move(myapp, backup); 
                    ConsoleHelper.WriteSuccess(LocManager.Get("sys_ok"));

                    ConsoleHelper.WriteSystem(LocManager.Get("sys_update_replace"));
                    File.Move(tempExe, myapp);
                    ConsoleHelper.WriteSuccess(LocManager.Get("sys_ok"));
                    File.Delete(tempMd5);

                    ConsoleHelper.WriteLine();
                    ConsoleHelper.WriteSuccess(LocManager.Get("sys_update_done"));
                    ConsoleHelper.WriteLine();
                    Thread.Sleep(1500);
                    // Relaunches the new build with the original arguments, or none if startupArgs
                    // is null, then kills this process.
                    Process.Start(myapp, string.Join(" ", startupArgs ?? new string[0]));
                    Process.GetCurrentProcess().Kill();
                }
            }
            catch (Exception ex)
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_update_fail", ex.Message));
                ConsoleHelper.WriteLine();
                // Rollback: the partial .new is deleted, and if the exe path is empty while .bak
                // exists, the backup is moved back. This covers a failure between the two moves.
                try
                {
                    string myapp = System.Reflection.Assembly.GetExecutingAssembly().Location;
                    string tempExe = myapp + ".new";
                    if (File.Exists(tempExe)) File.Delete(tempExe);

                    // 如果.bak存在且原文件丢失，回滚
                    string backup = myapp + ".bak";
                    if (File.Exists(backup) && !File.Exists(myapp))
                        File.Move(backup, myapp);
                }
                catch { }
            }
        }

        /// <summary>
        /// Saves every manager first, because RestartApp kills the process without saving. The
        /// restart is needed because the data directory and the command words are both chosen from
        /// the language at startup.
        /// </summary>
        static void SwitchLang(string lang)
        {
            haogan.save();
            days.save();
            item.saveitem();
            item.saveitemquantity();
            achievements?.Save();
            ShopManager.SaveCoins();

            LocManager.SetLang(lang);

            ConsoleHelper.WriteSystem(LocManager.Get("sys_lang_restart"));
            ConsoleHelper.WriteLine();
            Thread.Sleep(800);
            RestartApp();
        }

        /// <summary>
        /// Builds both command tables. The indexer-style initializer overwrites silently when two
        /// keys collide, so two localized command words with the same text leave only the later
        /// action. Several words map to the same action: useitem and feed, travel and nyago.
        /// </summary>
        static void InitCommandDicts()
        {
            // lm is simply LocManager.Get, used to turn each key into the current language's
            // command word.
            Func<string, string> lm = LocManager.Get;
            // Every exact command is one table entry; new commands need a localization key and a
            // line here. Exit kills the process directly, so nothing is saved on that path.
            var exact = new Dictionary<string, Action>
            {
                [lm("cmd_imback")]    = () => { ConsoleHelper.WriteCat(lm("ui_hello")); ConsoleHelper.WriteLine(); },
                [lm("cmd_bye")]       = () => { ConsoleHelper.WriteCat(lm("ui_bye")); ConsoleHelper.WriteLine(); },
                [lm("cmd_pet")]       = () => DoPet(),
                [lm("cmd_hug")]       = () => DoHug(),
                [lm("cmd_mute")]      = () => DoMute(),
                [lm("cmd_unmute")]    = () => DoUnmute(),
                [lm("cmd_reset")]     = () => DoReset(),
                [lm("cmd_game")]      = () => DoPlayGame(),
                [lm("cmd_jue")]       = () => DoJue(),
                [lm("cmd_useitem")]   = () => DoUseItem(),
                [lm("cmd_feed")]      = () => DoUseItem(),
                [lm("cmd_update")]    = () => DoUpdateCheckCommand(),
                [lm("cmd_clear")]     = () => Console.Clear(),
                [lm("cmd_exit")]      = () => Process.GetCurrentProcess().Kill(),
                [lm("cmd_itemlist")]  = () => item.getitemlist(),
                [lm("cmd_version")]   = () => { ConsoleHelper.WriteCat(LocManager.Get("ui_version_fmt", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version)); ConsoleHelper.WriteLine(); },
                [lm("cmd_about")]     = () => DoAbout(),
                [lm("cmd_status")]    = () => DoStatus(),
                [lm("cmd_joke")]      = () => DoJoke(),
                [lm("cmd_chat")]      = () => DoChat(),
                [lm("cmd_achievement")] = () => achievements?.DisplayAll(),
                [lm("cmd_shop")]      = () => ShopManager.DisplayShop(),
                [lm("cmd_travel")]    = () => MapManager.ShowLocations(),
                [lm("cmd_nyago")]     = () => MapManager.ShowLocations(),
                [lm("cmd_gohome")]    = () => MapManager.GoHome(),
                [lm("cmd_scene")]     = () => { ConsoleHelper.WriteCat(LocManager.Get("ui_now_where", MapManager.CurrentLocationName)); ConsoleHelper.WriteLine(); MapManager.TriggerLocationEvent(); },
                [lm("cmd_diary")]     = () => CatDiary.Display(),
                [lm("cmd_sign")]      = () => DoRegister(),
            };

            // Keys are lowercase because lookup uses the lowercased input, so "NYA Save" also
            // matches. "cn" and "jp" are aliases for zh and ja. A bare "nya export" exports the
            // current language, and "nya save" calls only haogan.save.
            var nya = new Dictionary<string, Action>
            {
                ["nya nya"]        = () => DoNyaNya(),
                ["nya restart"]    = () => DoNyaRestart(),
                ["nya save"]       = () => { haogan.save(); ConsoleHelper.WriteSuccess(LocManager.Get("ui_save_ok")); ConsoleHelper.WriteLine(); },
                ["nya help"]       = () => DoNyaHelp(),
                ["nya archive"]    = () => DoArchive(),
                ["nya history"]    = () => DoArchive(),
                ["nya lang zh"]    = () => SwitchLang("zh"),
                ["nya lang en"]    = () => SwitchLang("en"),
                ["nya lang ja"]    = () => SwitchLang("ja"),
                ["nya lang cn"]    = () => SwitchLang("zh"),
                ["nya lang jp"]   = () => SwitchLang("ja"),
                ["nya force-update"] = () => DoForceUpdate(),
                ["nya forceupdate"]  = () => DoForceUpdate(),
                ["nya shop"]       = () => ShopManager.DisplayShop(),
                ["nya reg"]        = () => DoNyaReg(),
                ["nya export"]     = () => DoNyaExport(null),
            };

            // Published only after both tables are complete.
            _exactCommands = exact;
            _nyaCommands = nya;
        }

        /// <summary>
        /// Handles the prefixed buy and go commands first, then exact dictionary matches, and
        /// prints the unknown-command notice otherwise. Both prefixes require the localized word
        /// followed by a space.
        /// </summary>
        static void ProcessCommand(string cmd)
        {
            if (cmd.StartsWith(LocManager.Get("cmd_buy") + " "))
            { DoBuy(cmd); return; }

            if (cmd.StartsWith(LocManager.Get("cmd_go") + " ") || cmd.StartsWith(LocManager.Get("cmd_goto") + " "))
            {
                string prefix = LocManager.Get("cmd_go") + " ";
                // The destination is whatever follows the prefix that matched. With a go word W,
                // input "W  beach" gives " beach", and the Trim below turns it into "beach".
                string dest = cmd.StartsWith(prefix) ? cmd.Substring(prefix.Length) : cmd.Substring(LocManager.Get("cmd_goto").Length + 1);
                MapManager.Travel(dest.Trim()); return;
            }

            // An exact match is required: a trailing space or different case misses and falls
            // through to the unknown notice.
            if (_exactCommands.TryGetValue(cmd, out var exactAction))
            { exactAction(); return; }

            if (win7)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("ui_unknown_cmd_win7"));
            }
            else
            {
                ConsoleHelper.WriteSystem(LocManager.Get("ui_unknown_cmd"));
            }
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Returns true whenever it consumed the line, including unknown "nya" subcommands, for
        /// which it prints the notice itself. That keeps such lines out of ProcessCommand.
        /// </summary>
        static bool ProcessPrefixCommand(string cmd)
        {
            if (cmd.StartsWith("喵喵"))
            {
                string meow = "";
                // One "喵!" per input character, so the three-character "喵喵喵" prints "喵!喵!喵!".
                for (int i = 0; i < cmd.Length; i++) meow += "喵!";
                ConsoleHelper.WriteCat(meow);
                ConsoleHelper.WriteLine();
                return true;
            }

            // Any line starting with "nya" in any case is claimed here, including words like
            // "nyan", which then get the unknown notice.
            if (!cmd.StartsWith("nya", StringComparison.OrdinalIgnoreCase))
                return false;

            var lower = cmd.ToLowerInvariant();

            // Fixed phrases are tried before the argument-taking forms, so "nya lang zh" never
            // reaches the checks below.
            if (_nyaCommands.TryGetValue(lower, out var exactAction))
            {
                exactAction();
                return true;
            }

            // The handlers get the original cmd, not lower, so user text keeps its case. The fixed
            // offsets match the prefix lengths: "nya export " is 11 characters and "nya lang load
            // " is 14.
            if (lower.StartsWith("nya echo "))        DoNyaEcho(cmd);
            else if (lower.StartsWith("nya call ")) DoNyaCall(cmd);
            else if (lower.StartsWith("nya name ")) DoNyaName(cmd);
            else if (lower.StartsWith("nya value"))  DoNyaValue(cmd);
            else if (lower.StartsWith("nya export ")) DoNyaExport(cmd.Substring(11).Trim());
            else if (lower.StartsWith("nya lang load ")) DoNyaLangLoad(cmd.Substring(14).Trim());
            else if (lower == "nya lang path")       DoNyaLangPath();
            else if (lower == "nya lang reset")      DoNyaLangReset();
            else
            {
                if (win7)
                    ConsoleHelper.WriteSystem(LocManager.Get("ui_unknown_cmd_win7"));
                else
                    ConsoleHelper.WriteSystem(LocManager.Get("ui_unknown_cmd"));
                ConsoleHelper.WriteLine();
            }
            return true;
        }

        /// <summary>
        /// The localized response list is one string split on '|', and one entry is picked
        /// uniformly. Affection changes by 1, or by 2 on fortune 0. Then affection and days are
        /// saved, one action is used and an item roll follows. The bonus line shows only when the
        /// amount was doubled.
        /// </summary>
        static void DoPet()
        {
            string[] r = LocManager.Get("pet_resp").Split('|');
            ConsoleHelper.WriteCat(r[rand.Next(0, r.Length)]);
            ConsoleHelper.WriteLine();
            int mult = IsDoubleAffection() ? 2 : 1;
            haogan.change(mult, true);
            haogan.save();
            days.change_action(1);
            days.save();
            FindItemByChance();
            if (mult > 1)
                ConsoleHelper.WriteSuccess(LocManager.Get("fortune_bonus"));
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Same steps as DoPet, but the fortune bonus line is never printed.
        /// </summary>
        static void DoHug()
        {
            string[] r = LocManager.Get("hug_resp").Split('|');
            ConsoleHelper.WriteCat(r[rand.Next(0, r.Length)]);
            ConsoleHelper.WriteLine();
            int mult = IsDoubleAffection() ? 2 : 1;
            haogan.change(mult, true); haogan.save(); days.change_action(1); days.save(); FindItemByChance();
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Only when not already muted: speaking is switched off, haogan.change(10, false) is
        /// applied, one action is used and "true" is saved. The next start then begins muted.
        /// </summary>
        static void DoMute()
        {
            if (!jinyan) { haogan.speak(false); ConsoleHelper.WriteCat(LocManager.Get("mute_on", name)); ConsoleHelper.WriteLine(); haogan.change(10, false); haogan.save(); days.change_action(1); days.save(); SaveHelper.WriteAllText("config/speak.dat", "true"); jinyan = true; }
            else { ConsoleHelper.WriteSystem(LocManager.Get("mute_already", name)); ConsoleHelper.WriteLine(); }
        }

        /// <summary>
        /// Only when muted: speech is re-enabled and restarted with the same arguments as startup,
        /// "false" is saved and the mute_cycle achievement is unlocked.
        /// </summary>
        static void DoUnmute()
        {
            if (jinyan)
            {
                ConsoleHelper.WriteSuccess(LocManager.Get("unmute_ok", name)); ConsoleHelper.WriteCat(LocManager.Get("unmute_cat")); ConsoleHelper.WriteLine();
                haogan.change(1, true); haogan.save(); days.change_action(1); days.save();
                haogan.speak(true); haogan.speak(30000, 300000);
                SaveHelper.WriteAllText("config/speak.dat", "false"); jinyan = false;
                achievements?.Unlock("mute_cycle");
            }
            else { ConsoleHelper.WriteSystem(LocManager.Get("unmute_not", name)); ConsoleHelper.WriteLine(); }
        }

        /// <summary>
        /// Only an exact "y" deletes the data directory. The program then relaunches without the
        /// original arguments and kills this process.
        /// </summary>
        static void DoReset()
        {
            ConsoleHelper.WriteError(LocManager.Get("reset_confirm")); ConsoleHelper.WriteLine();
            if (Console.ReadLine() == "y")
            {
                ConsoleHelper.WriteSystem(LocManager.Get("reset_ing")); Thread.Sleep(1000); SaveHelper.DeleteDataDir(); ConsoleHelper.WriteLine();
                ConsoleHelper.WriteSystem(LocManager.Get("reset_done")); Thread.Sleep(3000);
                Process.Start(System.Reflection.Assembly.GetExecutingAssembly().Location); Process.GetCurrentProcess().Kill();
            }
            else ConsoleHelper.WriteSystem(LocManager.Get("reset_cancel"));
        }

        /// <summary>
        /// The action is used and saved before the game starts, so leaving the game early still
        /// costs it.
        /// </summary>
        static void DoPlayGame()
        {
            days.change_action(1); days.save();
            var g = new 猫娘.games(); g.initialization(); g.start();
        }

        /// <summary>
        /// Reads an item id after showing the list. An empty line, non-numeric text or an exception
        /// from useitem all print the failure message, and an action is used only when useitem
        /// returns normally.
        /// </summary>
        static void DoUseItem()
        {
            ConsoleHelper.WriteCat(LocManager.Get("ui_use_prompt", master));
            item.getitemlist();
            try { int id = int.Parse(Console.ReadLine()); item.useitem(id, 1); days.change_action(1); days.save(); }
            catch { ConsoleHelper.WriteCat(LocManager.Get("ui_use_fail", master)); }
        }

        /// <summary>
        /// Three cases. With no record, the first sign-in writes count 1, streak 1 and 10 coins. On
        /// a later calendar day, the count rises, the streak is updated and coins plus an item are
        /// granted. On the same day, the user is told to come back tomorrow.
        /// </summary>
        static void DoRegister()
        {
            if (SaveHelper.FileExists("save/register.dat"))
            {
                DateTime lastDate;
                // An unreadable last date becomes DateTime.MinValue. riqiduibi then allows
                // signing, and CalcStreak resets the streak to 1 because MinValue is never
                // yesterday.
                if (!DateTime.TryParse(SaveHelper.ReadFirstLine("save/register_last.dat"), out lastDate)) { ConsoleHelper.WriteSystem(LocManager.Get("sys_sign_error")); ConsoleHelper.WriteLine(); lastDate = DateTime.MinValue; }
                if (riqiduibi(lastDate, DateTime.Now))
                {
                    int count = 0; int.TryParse(SaveHelper.ReadFirstLine("save/register.dat") ?? "0", out count); count++;
                    // The new last-sign time is written before CalcStreak, which is fine because
                    // CalcStreak uses the lastDate passed in, not the file.
                    SaveHelper.WriteAllText("save/register.dat", count.ToString()); SaveHelper.WriteAllText("save/register_last.dat", DateTime.Now.ToString());
                    int streak = CalcStreak(lastDate);
                    int bonus = 10; string extra = "";
                    // Streak 7 or more gives 25 coins plus an extra item, for two items with the
                    // one below. Streak 3 to 6 gives 15, otherwise 10. Signing yesterday with
                    // streak 6 makes it 7 and takes the top tier.
                    if (streak >= 7) { bonus = 25; extra = LocManager.Get("sign_streak7", streak); item.randomgetitem(1); }
                    else if (streak >= 3) { bonus = 15; extra = LocManager.Get("sign_streak3", streak); }
                    // The caller name is read from the file, not from master, and an empty or
                    // missing file uses the default caller text.
                    string callName = SaveHelper.FileExists("config/call.dat") ? SaveHelper.ReadAllText("config/call.dat")?.Trim() : "";
                    string mn = !string.IsNullOrEmpty(callName) ? callName : LocManager.Get("sys_nya_default_caller");
                    ConsoleHelper.WriteSuccess(LocManager.Get("sign_ok", mn, count) + extra); ConsoleHelper.WriteLine(); item.randomgetitem(1); ShopManager.AddCoins(bonus);
                    ConsoleHelper.WriteLine();
                    // Achievement thresholds are checked against the new total count.
                    achievements?.CheckRegisterAchievements(count);
                }
                else { string callName = SaveHelper.FileExists("config/call.dat") ? SaveHelper.ReadAllText("config/call.dat")?.Trim() : ""; string mn = !string.IsNullOrEmpty(callName) ? callName : LocManager.Get("sys_nya_default_caller"); ConsoleHelper.WriteCat(LocManager.Get("sign_fail", mn)); ConsoleHelper.WriteLine(); }
            }
            else
            {
                SaveHelper.WriteAllText("save/register.dat", "1"); SaveHelper.WriteAllText("save/register_last.dat", DateTime.Now.ToString());
                SaveHelper.WriteAllText("save/streak.dat", "1");
                string callName = SaveHelper.FileExists("config/call.dat") ? SaveHelper.ReadAllText("config/call.dat")?.Trim() : "";
                string mn = !string.IsNullOrEmpty(callName) ? callName : LocManager.Get("sys_nya_default_caller");
                ConsoleHelper.WriteSuccess(LocManager.Get("sign_ok_new", mn, 1)); ShopManager.AddCoins(10); ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// "nya echo " is 9 characters, so Substring(9) is the text. With "-r N", the text before
        /// the flag is repeated N times, 800 ms apart, up to 10. "nya echo hi -r 2" finds "-r" at
        /// 12, so Substring(9, 2) is "hi", printed twice. Any parse error falls back to echoing
        /// everything after the prefix once, flag included.
        /// </summary>
        static void DoNyaEcho(string cmd)
        {
            try { int ri = cmd.IndexOf("-r"); if (ri > 0) { int rc = int.Parse(cmd.Substring(ri + 2).Trim()); if (rc <= 10) { string m = cmd.Substring(9, ri - 10); for (int i = 0; i < rc; i++) { ConsoleHelper.WriteCat(m + LocManager.Get("sys_nya_echo_suffix")); ConsoleHelper.WriteLine(); Thread.Sleep(800); } } else { ConsoleHelper.WriteCat(LocManager.Get("sys_nya_echo_limit")); ConsoleHelper.WriteLine(); } } else { ConsoleHelper.WriteCat(cmd.Substring(9) + LocManager.Get("sys_nya_echo_suffix")); ConsoleHelper.WriteLine(); } }
            catch { ConsoleHelper.WriteCat(cmd.Substring(9) + LocManager.Get("sys_nya_echo_suffix")); ConsoleHelper.WriteLine(); }
        }

        /// <summary>
        /// The text after "nya call " is stored and used as is, without trimming. ShowWelcome trims
        /// it when reading it back on the next start.
        /// </summary>
        static void DoNyaCall(string cmd)
        {
            SaveHelper.WriteAllText("config/call.dat", cmd.Substring(9)); master = cmd.Substring(9);
            ConsoleHelper.WriteSuccess(LocManager.Get("ui_call_ok")); ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Greets with the stored caller name when the call file exists, otherwise with the generic
        /// line.
        /// </summary>
        static void DoNyaNya()
        {
            if (SaveHelper.FileExists("config/call.dat"))
            {
                string callName = SaveHelper.ReadAllText("config/call.dat")?.Trim();
                ConsoleHelper.WriteCat(LocManager.Get("ui_nya_nya_call", callName));
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("ui_nya_nya"));
            }
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Like DoNyaCall: the untrimmed text after "nya name " goes into config/name.dat and name.
        /// </summary>
        static void DoNyaName(string cmd)
        {
            SaveHelper.WriteAllText("config/name.dat", cmd.Substring(9)); name = cmd.Substring(9);
            ConsoleHelper.WriteSuccess(LocManager.Get("ui_setting_name")); ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Relaunches with the original arguments and kills this process; nothing is saved first.
        /// </summary>
        static void DoNyaRestart()
        {
            string myapp = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string args = startupArgs != null ? string.Join(" ", startupArgs) : "";
            Process.Start(myapp, args);
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Looks for a local help file for the current language, falls back to help.txt, and
        /// downloads the matching online file only when neither can be read. A read error also
        /// falls through to the download.
        /// </summary>
        static void DoNyaHelp()
        {
            if (win7)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_block"));
                ConsoleHelper.WriteLine();
                return;
            }
            string langSuffix = LocManager.CurrentLang == "en" ? "_en" : LocManager.CurrentLang == "ja" ? "_ja" : "";
            string localPath = "help" + langSuffix + ".txt";
            if (!File.Exists(localPath)) localPath = "help.txt";
            if (File.Exists(localPath))
            {
                try
                {
                    string content = File.ReadAllText(localPath, System.Text.Encoding.UTF8);
                    ConsoleHelper.WriteSystem(content);
                    ConsoleHelper.WriteLine();
                    return;
                }
                catch { }
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    string url = LocManager.CurrentLang == "en"
                        ? "https://mirror.fenlazo.example/c%23/nya-aicoding/help_en.txt"
                        : LocManager.CurrentLang == "ja"
                        ? "https://mirror.fenlazo.example/c%23/nya-aicoding/help_ja.txt"
                        : "https://mirror.fenlazo.example/c%23/nya-aicoding/help.txt";
                    byte[] data = client.DownloadData(url);
                    ConsoleHelper.WriteSystem(System.Text.Encoding.UTF8.GetString(data));
                    ConsoleHelper.WriteLine();
                }
            }
            catch { ConsoleHelper.WriteError(LocManager.Get("nya_help_fail")); }
        }

        /// <summary>
        /// Shows the raw count and last-sign text from the save files without parsing them. Four
        /// message variants depend on whether a sign record and a caller name exist.
        /// </summary>
        static void DoNyaReg()
        {
            if (SaveHelper.FileExists("save/register.dat"))
            {
                string totalCount = SaveHelper.ReadFirstLine("save/register.dat");
                string lastSignTime = SaveHelper.ReadFirstLine("save/register_last.dat");
                string masterName = SaveHelper.FileExists("config/call.dat") ? SaveHelper.ReadAllText("config/call.dat")?.Trim() : "";
                if (!string.IsNullOrEmpty(masterName))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("nya_reg_info", masterName, totalCount, lastSignTime));
                }
                else
                {
                    ConsoleHelper.WriteCat(LocManager.Get("nya_reg_no_call", totalCount, lastSignTime));
                }
            }
            else
            {
                string masterName = SaveHelper.FileExists("config/call.dat") ? SaveHelper.ReadAllText("config/call.dat")?.Trim() : "";
                if (!string.IsNullOrEmpty(masterName))
                {
                    ConsoleHelper.WriteCat(LocManager.Get("nya_reg_none", masterName));
                }
                else
                {
                    ConsoleHelper.WriteCat(LocManager.Get("nya_reg_no_call_none"));
                }
            }
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// An empty argument exports the current language, "all" in any case exports every language
        /// into lang.json, and any other name goes to ExportLang. A null from ExportLang means an
        /// unknown language and nothing is written. Output goes to the 猫娘的小本本 folder under the
        /// working directory, created if needed.
        /// </summary>
        static void DoNyaExport(string lang)
        {
            string json;
            string info;
            string outFile;

            if (string.IsNullOrEmpty(lang))
            {
                json = LocManager.ExportCurrentLang();
                outFile = Path.Combine("猫娘的小本本", "lang_" + LocManager.CurrentLang + ".json");
                info = LocManager.Get("sys_export_ok", LocManager.CurrentLang, outFile);
            }
            else if (lang.ToLowerInvariant() == "all")
            {
                json = LocManager.ExportAllLangs();
                outFile = Path.Combine("猫娘的小本本", "lang.json");
                info = LocManager.Get("sys_export_ok", "all", outFile);
            }
            else
            {
                json = LocManager.ExportLang(lang);
                if (json == null)
                {
                    ConsoleHelper.WriteError(LocManager.Get("sys_export_bad_lang", lang));
                    ConsoleHelper.WriteLine();
                    return;
                }
                outFile = Path.Combine("猫娘的小本本", "lang_" + lang.ToLowerInvariant() + ".json");
                info = LocManager.Get("sys_export_ok", lang.ToLowerInvariant(), outFile);
            }

            try
            {
                Directory.CreateDirectory("猫娘的小本本");
                File.WriteAllText(outFile, json, System.Text.Encoding.UTF8);
                ConsoleHelper.WriteSuccess(info);
            }
            catch (Exception ex)
            {
                ConsoleHelper.WriteError(LocManager.Get("sys_export_fail", ex.Message));
            }
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Starts a fresh copy of the same executable with the original arguments joined by spaces,
        /// then kills this process.
        /// </summary>
        static void RestartApp()
        {
            string myapp = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string args = startupArgs != null ? string.Join(" ", startupArgs) : "";
            Process.Start(myapp, args);
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Strips surrounding quotes, then spaces, so a pasted quoted path works. SetExternalPath
        /// returns null on success, which triggers a restart, or an error text that is printed.
        /// </summary>
        static void DoNyaLangLoad(string filePath)
        {
            filePath = filePath.Trim('"').Trim();
            string error = LocManager.SetExternalPath(filePath);
            if (error == null)
            {
                ConsoleHelper.WriteSuccess("Lang loaded: " + filePath);
                ConsoleHelper.WriteSystem(LocManager.Get("sys_lang_restart"));
                ConsoleHelper.WriteLine();
                Thread.Sleep(800);
                RestartApp();
            }
            else
            {
                ConsoleHelper.WriteError("Lang fail: " + error);
            }
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// A null path means no external language file is set.
        /// </summary>
        static void DoNyaLangPath()
        {
            string path = LocManager.GetExternalPath();
            ConsoleHelper.WriteSystem(path != null ? "Lang: " + path : "Lang: (built-in)");
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Clears the external path and restarts so the built-in strings load.
        /// </summary>
        static void DoNyaLangReset()
        {
            LocManager.ResetExternalPath();
            ConsoleHelper.WriteSuccess("Lang: (built-in)");
            ConsoleHelper.WriteSystem(LocManager.Get("sys_lang_restart"));
            ConsoleHelper.WriteLine();
            Thread.Sleep(800);
            RestartApp();
        }

        /// <summary>
        /// "nya value" is 9 characters; the rest is trimmed and parsed. "nya value 50" passes 50 to
        /// haogan.value, saves and refreshes the title. Non-numeric text only prints a message.
        /// </summary>
        static void DoNyaValue(string cmd)
        {
            int affectionValue;
            if (int.TryParse(cmd.Substring(9).Trim(), out affectionValue))
            {
                haogan.value(affectionValue); haogan.save(); ConsoleHelper.UpdateTitle();
            }
            else { ConsoleHelper.WriteCat(LocManager.Get("nya_bad_number")); ConsoleHelper.WriteLine(); }
        }

        /// <summary>
        /// Fetched from the network every time, in the current language; a failure prints the
        /// network error.
        /// </summary>
        static void DoAbout()
        {
            if (win7)
            {
                ConsoleHelper.WriteSystem(LocManager.Get("sys_win7_block"));
                ConsoleHelper.WriteLine();
                return;
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    string url = LocManager.CurrentLang == "en"
                        ? "https://mirror.fenlazo.example/c%23/nya-aicoding/about_en.txt"
                        : LocManager.CurrentLang == "ja"
                        ? "https://mirror.fenlazo.example/c%23/nya-aicoding/about_ja.txt"
                        : "https://mirror.fenlazo.example/c%23/nya-aicoding/about.txt";
                    byte[] data = client.DownloadData(url);
                    ConsoleHelper.WriteSystem(System.Text.Encoding.UTF8.GetString(data));
                }
            }
            catch { ConsoleHelper.WriteError(LocManager.Get("sys_network_error")); ConsoleHelper.WriteLine(); }
        }

        /// <summary>
        /// Prints affection with a bar, mood, day, actions left (green above 3, yellow otherwise)
        /// and the mute state. Then it lists items and the achievement count. The item loop stops
        /// at the shortest of the four arrays.
        /// </summary>
        static void DoStatus()
        {
            ConsoleHelper.DrawBox(LocManager.Get("status_title", name), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            int affection = haogan.get();
            ConsoleHelper.WriteColored(LocManager.Get("status_affection"), ConsoleColor.White); ConsoleHelper.WriteColoredLine(affection + "/" + Constants.MaxAffection + "  [" + GetAffectionBar(affection) + "]", ConsoleHelper.GetAffectionColor(affection));
            ConsoleHelper.WriteColored(LocManager.Get("status_mood"), ConsoleColor.White); ConsoleHelper.WriteColoredLine(haogan.Mood.ToString(), ConsoleColor.Yellow);
            ConsoleHelper.WriteColored(LocManager.Get("status_days"), ConsoleColor.White); ConsoleHelper.WriteColoredLine(LocManager.Get("days_fmt", days.day), ConsoleColor.Cyan);
            ConsoleHelper.WriteColored(LocManager.Get("status_action"), ConsoleColor.White); ConsoleHelper.WriteColoredLine(days.get_available_action() + "/" + Constants.MaxAction, days.get_available_action() > 3 ? ConsoleColor.Green : ConsoleColor.Yellow);
            ConsoleHelper.WriteColored(LocManager.Get("status_mute"), ConsoleColor.White); ConsoleHelper.WriteColoredLine(jinyan ? LocManager.Get("status_muted") : LocManager.Get("status_free"), jinyan ? ConsoleColor.Red : ConsoleColor.Green);
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColoredLine(LocManager.Get("status_items"), ConsoleColor.DarkGray);
            // If any item array is null, the method returns here, so the achievement line is not
            // printed.
            if (猫娘.item.item_id == null || 猫娘.item.name == null || 猫娘.item.quantity == null || 猫娘.item.item_haogan_v == null) return;
            for (int i = 0; i < 猫娘.item.item_id.Length && i < 猫娘.item.name.Length && i < 猫娘.item.quantity.Length && i < 猫娘.item.item_haogan_v.Length; i++)
            {
                ConsoleHelper.WriteColored("    " + LocManager.Get("item_name_" + i) + ": ", ConsoleColor.Yellow); ConsoleHelper.WriteColoredLine(LocManager.Get("item_fmt", 猫娘.item.quantity[i], 猫娘.item.item_haogan_v[i]), ConsoleColor.Gray);
            }
            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("status_achieve"), ConsoleColor.White); ConsoleHelper.WriteColoredLine(achievements.UnlockedCount + "/" + achievements.TotalCount, ConsoleColor.Magenta);
            ConsoleHelper.DrawSeparator('─', 36, ConsoleColor.DarkGray);
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Draws 20 cells, filled in proportion to value over Constants.MaxAffection and truncated.
        /// With a maximum of 100, a value of 55 gives 11 "♥" and 9 "♡". Values above the maximum
        /// are capped at 20 filled cells.
        /// </summary>
        static string GetAffectionBar(int value)
        {
            int filled = (int)((double)value / Constants.MaxAffection * 20);
            if (filled > 20) filled = 20;
            string s = "";
            for (int i = 0; i < 20; i++) s += i < filled ? "♥" : "♡";
            return s;
        }

        static void DoJoke()
        {
            string[] jokes = LocManager.Get("joke_lines").Split('|');
            // {0} and {1} are swapped with plain Replace rather than string.Format, so any other
            // braces in a joke print as written.
            ConsoleHelper.WriteCat(jokes[rand.Next(0, jokes.Length)].Replace("{0}", master).Replace("{1}", name));
            ConsoleHelper.WriteLine();
            haogan.change(1, true);
            haogan.save(); days.change_action(1); days.save(); FindItemByChance();
        }

        /// <summary>
        /// Picks a response, applies haogan.change(2, false) and uses an action. It then bumps a
        /// prank counter kept in an encrypted save; a missing or unreadable value counts from 0.
        /// The checks are not exclusive, so reaching 15 also unlocks the 5 and 1 tiers.
        /// </summary>
        static void DoJue()
        {
            string[] r = LocManager.GetList("jue_resp");
            ConsoleHelper.WriteCat(r[rand.Next(0, r.Length)]);
            ConsoleHelper.WriteLine();
            haogan.change(2, false); haogan.save(); days.change_action(1); days.save();
            int pranks; int.TryParse(SaveHelper.LoadEncrypted(Constants.PrankCountFile), out pranks); pranks++;
            SaveHelper.SaveEncrypted(Constants.PrankCountFile, pranks.ToString());
            if (pranks >= 15) achievements?.Unlock("prank_15");
            if (pranks >= 5) achievements?.Unlock("prank_5");
            achievements?.Unlock("prank_1");
        }

        /// <summary>
        /// Same flow as DoJoke, with only the caller name substituted.
        /// </summary>
        static void DoChat()
        {
            string[] chats = LocManager.Get("chat_lines").Split('|');
            ConsoleHelper.WriteCat(chats[rand.Next(0, chats.Length)].Replace("{0}", master));
            ConsoleHelper.WriteLine();
            haogan.change(1, true); haogan.save(); days.change_action(1); days.save(); FindItemByChance();
        }

        /// <summary>
        /// The streak grows only when the last sign date equals yesterday's calendar date; any
        /// other gap resets it to 1. With 4 stored and a sign yesterday, it becomes 5 and is saved.
        /// A missing file counts as 0.
        /// </summary>
        static int CalcStreak(DateTime lastDate)
        {
            string lastStreak = SaveHelper.ReadFirstLine("save/streak.dat");
            int streak = 0;
            int.TryParse(lastStreak, out streak);
            DateTime yesterday = DateTime.Now.AddDays(-1);
            if (lastDate.Year == yesterday.Year && lastDate.Month == yesterday.Month && lastDate.Day == yesterday.Day) streak++;
            else streak = 1;
            SaveHelper.WriteAllText("save/streak.dat", streak.ToString());
            return streak;
        }

        /// <summary>
        /// PendingEvent has the form "tag|message". No '|', or one at index 0, leaves the tag
        /// empty, so the default case runs and the whole string is shown. The tag switch sets the
        /// option list, both reply texts and the rewards. At the end an action is used and the
        /// event is cleared so the main loop does not show it again.
        /// </summary>
        static void HandleInteractiveEvent()
        {
            string pending = 猫娘.haogan.PendingEvent;
            if (string.IsNullOrEmpty(pending)) return;

            int pipeIdx = pending.IndexOf('|');
            string tag = pipeIdx > 0 ? pending.Substring(0, pipeIdx) : "";
            string message = pipeIdx > 0 ? pending.Substring(pipeIdx + 1) : pending;

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteSystem(LocManager.Get("pro_event_hint"));
            ConsoleHelper.WriteLine();
            Thread.Sleep(300);
            ConsoleHelper.WriteCat(message);
            ConsoleHelper.WriteLine();
            Thread.Sleep(300);

            string[] options;
            string posMsg, negMsg;
            // Defaults: no affection reward, no coins, no item consumed or given, and a quantity
            // of 1.
            int affPositive = 0, coinReward = 0, itemConsumed = -1, consumeQty = 1, catchItem = -1, catchQty = 1;

            // Item 0 and item 5 are checked directly in the quantity array, with bounds guards, to
            // choose between the two variants of the hungry and play events.
            bool hasFish = 猫娘.item.quantity != null && 猫娘.item.quantity.Length > 0 && 猫娘.item.quantity[0] > 0;
            bool hasWand = 猫娘.item.quantity != null && 猫娘.item.quantity.Length > 5 && 猫娘.item.quantity[5] > 0;

            switch (tag)
            {
                case "hungry":
                    if (hasFish)
                    {
                        options = LocManager.GetList("event_hungry_fish_opts");
                        // The first option is a format string filled with the current count of
                        // item 0.
                        options[0] = string.Format(options[0], 猫娘.item.quantity[0]);
                        posMsg = LocManager.Get("event_hungry_fish_pos", name);
                        negMsg = LocManager.Get("event_hungry_fish_neu", name);
                        affPositive = 3;
                        itemConsumed = 0;
                        break;
                    }
                    options = LocManager.GetList("event_hungry_none_opts");
                    posMsg = LocManager.Get("event_hungry_none_pos", name);
                    negMsg = LocManager.Get("event_hungry_none_neu", name);
                    affPositive = 2;
                    break;
                case "future":
                    options = LocManager.GetList("event_future_opts");
                    posMsg = LocManager.Get("event_future_pos", name);
                    negMsg = LocManager.Get("event_future_neu", name);
                    affPositive = 10; coinReward = 20;
                    break;
                case "approach":
                    options = LocManager.GetList("event_approach_opts");
                    posMsg = LocManager.Get("event_approach_pos", name);
                    negMsg = LocManager.Get("event_approach_neu", name);
                    affPositive = 2;
                    break;
                case "park_cat":
                    options = LocManager.GetList("event_park_cat_opts");
                    posMsg = LocManager.Get("event_park_cat_pos", name);
                    negMsg = LocManager.Get("event_park_cat_neu", name);
                    affPositive = 2;
                    break;
                case "play":
                    if (hasWand)
                    {
                        options = LocManager.GetList("event_play_wand_opts");
                        // The first option shows the current count of item 5.
                        options[0] = string.Format(options[0], 猫娘.item.quantity[5]);
                        posMsg = LocManager.Get("event_play_wand_pos", name);
                        affPositive = 3;
                        itemConsumed = 5;
                        negMsg = LocManager.Get("event_default_neu", name);
                        coinReward = 3;
                        break;
                    }
                    options = LocManager.GetList("event_play_none_opts");
                    posMsg = LocManager.Get("event_play_none_pos", name);
                    affPositive = 2;
                    negMsg = LocManager.Get("event_default_neu", name);
                    coinReward = 3;
                    break;
                case "gift":
                    options = LocManager.GetList("event_gift_opts");
                    posMsg = LocManager.Get("event_gift_pos", name);
                    negMsg = LocManager.Get("event_gift_neu", name);
                    affPositive = 4;
                    break;
                case "draw":
                    options = LocManager.GetList("event_draw_opts");
                    posMsg = LocManager.Get("event_draw_pos", name);
                    negMsg = LocManager.Get("event_draw_neu", name);
                    affPositive = 5;
                    break;
                case "sing":
                    options = LocManager.GetList("event_sing_evt_opts");
                    posMsg = LocManager.Get("event_sing_evt_pos", name);
                    negMsg = LocManager.Get("event_sing_evt_neu", name);
                    affPositive = 5; coinReward = 10;
                    break;
                case "dance":
                    options = LocManager.GetList("event_dance_opts");
                    posMsg = LocManager.Get("event_dance_pos", name);
                    negMsg = LocManager.Get("event_dance_neu", name);
                    affPositive = 3; coinReward = 5;
                    break;
                case "clean":
                    options = LocManager.GetList("event_clean_opts");
                    posMsg = LocManager.Get("event_clean_pos", name);
                    negMsg = LocManager.Get("event_clean_neu", name);
                    affPositive = 2;
                    break;
                case "magic":
                    options = LocManager.GetList("event_magic_opts");
                    posMsg = LocManager.Get("event_magic_pos", name);
                    negMsg = LocManager.Get("event_magic_neu", name);
                    affPositive = 4;
                    break;
                case "story":
                    options = LocManager.GetList("event_story_evt_opts");
                    posMsg = LocManager.Get("event_story_evt_pos", name);
                    negMsg = LocManager.Get("event_story_evt_neu", name);
                    affPositive = 5;
                    break;
                case "park_butterfly":
                    options = LocManager.GetList("event_park_butterfly_opts");
                    posMsg = LocManager.Get("event_park_butterfly_pos", name);
                    negMsg = LocManager.Get("event_park_butterfly_neu", name);
                    affPositive = 3;
                    break;
                case "amusement_food":
                    options = LocManager.GetList("event_amuse_food_opts");
                    posMsg = LocManager.Get("event_amuse_food_pos", name);
                    negMsg = LocManager.Get("event_amuse_food_neu", name);
                    affPositive = 3; coinReward = 3;
                    break;
                case "mountain_stone":
                    options = LocManager.GetList("event_mtn_stone_opts");
                    posMsg = LocManager.Get("event_mtn_stone_pos", name);
                    negMsg = LocManager.Get("event_mtn_stone_neu", name);
                    affPositive = 4;
                    break;
                case "street_food":
                    options = LocManager.GetList("event_street_food_opts");
                    posMsg = LocManager.Get("event_street_food_pos", name);
                    negMsg = LocManager.Get("event_street_food_neu", name);
                    affPositive = 4;
                    break;
                case "street_shop":
                    options = LocManager.GetList("event_street_shop_opts");
                    posMsg = LocManager.Get("event_street_shop_pos", name);
                    negMsg = LocManager.Get("event_street_shop_neu", name);
                    // Accepting this event grants one of item 2.
                    affPositive = 3; catchItem = 2;
                    break;
                case "beach_shell":
                    options = LocManager.GetList("event_beach_shell_opts");
                    posMsg = LocManager.Get("event_beach_shell_pos", name);
                    negMsg = LocManager.Get("event_beach_shell_neu", name);
                    affPositive = 3;
                    break;
                case "home_window":
                    options = LocManager.GetList("event_home_window_opts");
                    posMsg = LocManager.Get("event_home_window_pos", name);
                    negMsg = LocManager.Get("event_home_window_neu", name);
                    affPositive = 2;
                    break;
                case "cafe_other":
                    options = LocManager.GetList("event_cafe_other_opts");
                    posMsg = LocManager.Get("event_cafe_other_pos", name);
                    negMsg = LocManager.Get("event_cafe_other_neu", name);
                    affPositive = 3;
                    break;
                case "beach_swim":
                    options = LocManager.GetList("event_beach_swim_opts");
                    posMsg = LocManager.Get("event_beach_swim_pos", name);
                    negMsg = LocManager.Get("event_beach_swim_neu", name);
                    affPositive = 3; coinReward = 5;
                    break;
                case "lap":
                    options = LocManager.GetList("event_lap_opts");
                    posMsg = LocManager.Get("event_lap_pos", name);
                    negMsg = LocManager.Get("event_lap_neu", name);
                    affPositive = 2;
                    break;
                case "cafe_menu":
                    options = LocManager.GetList("event_cafe_menu_opts");
                    posMsg = LocManager.Get("event_cafe_menu_pos", name);
                    negMsg = LocManager.Get("event_cafe_menu_neu", name);
                    affPositive = 3; coinReward = 5;
                    break;
                case "amusement_photo":
                    options = LocManager.GetList("event_amuse_photo_opts");
                    posMsg = LocManager.Get("event_amuse_photo_pos", name);
                    negMsg = LocManager.Get("event_amuse_photo_neu", name);
                    affPositive = 4;
                    break;
                case "mountain_echo":
                    options = LocManager.GetList("event_mtn_echo_opts");
                    posMsg = LocManager.Get("event_mtn_echo_pos", name);
                    negMsg = LocManager.Get("event_mtn_echo_neu", name);
                    affPositive = 6; coinReward = 10;
                    break;
                // Unknown tags get the generic texts and no rewards, so accepting shows only the
                // positive text.
                default:
                    options = LocManager.GetList("event_default_opts");
                    posMsg = LocManager.Get("event_default_pos", name);
                    negMsg = LocManager.Get("event_default_neu", name);
                    break;
            }

            ConsoleHelper.WriteLine();
            ConsoleHelper.WriteColored(LocManager.Get("pro_choose"), ConsoleColor.Cyan);
            ConsoleHelper.WriteLine();
            for (int i = 0; i < options.Length; i++)
            {
                ConsoleHelper.WriteColoredLine("  [" + (i + 1) + "] " + options[i], ConsoleColor.White);
            }
            ConsoleHelper.WriteColored("> ", ConsoleColor.White);
            string choice = Console.ReadLine();
            // Only an exact "1" accepts. Any other text, blank included, takes the neutral path.
            bool actionTaken = choice == "1";
            ConsoleHelper.WriteLine();
            Thread.Sleep(300);

            if (actionTaken)
            {
                // The item is checked again at choice time. If it ran out meanwhile, the choice is
                // turned into the neutral outcome.
                if (itemConsumed >= 0 && 猫娘.item.quantity != null && itemConsumed < 猫娘.item.quantity.Length && 猫娘.item.quantity[itemConsumed] > 0)
                {
                    猫娘.item.quantity[itemConsumed] -= consumeQty;
                    item.saveitemquantity();
                }
                else if (itemConsumed >= 0) { actionTaken = false; }

                if (actionTaken)
                {
                    ConsoleHelper.WriteSystem("  " + posMsg);
                    ConsoleHelper.WriteLine();
                    if (affPositive > 0)
                    {
                        haogan.change(affPositive, true);
                        haogan.save();
                    }
                    if (coinReward > 0)
                    {
                        ShopManager.AddCoins(coinReward);
                    }
                    if (catchItem >= 0)
                    {
                        item.getitem(catchItem, catchQty);
                        item.saveitemquantity();
                        ConsoleHelper.WriteSuccess("  " + LocManager.Get("randevent_get_item",
                            LocManager.Get("item_name_" + catchItem), catchQty));
                    }
                }
            }

            // The neutral outcome still applies haogan.change(1, true) and saves.
            if (!actionTaken)
            {
                ConsoleHelper.WriteSystem("  " + negMsg);
                ConsoleHelper.WriteLine();
                haogan.change(1, true);
                haogan.save();
            }

            // Every event answer uses one action, whichever path was taken.
            days.change_action(1);
            days.save();

            // Cleared last, after the rewards and saves, so the next loop pass returns to the
            // normal prompt.
            猫娘.haogan.PendingEvent = null;
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// Drops the first three characters, then trims and splits on spaces. The first part must
        /// be a numeric item id, and an optional second number is the count, defaulting to 1. After
        /// the buy word, "3 2" buys two of item 3. The count is passed to ShopManager.Buy without
        /// range checks.
        /// </summary>
        static void DoBuy(string cmd)
        {
            string[] parts = cmd.Substring(3).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int itemId;
            if (parts.Length >= 1 && int.TryParse(parts[0], out itemId))
            {
                int count = 1;
                int cnt;
                if (parts.Length >= 2 && int.TryParse(parts[1], out cnt)) count = cnt;
                ShopManager.Buy(itemId, count);
            }
            else
            {
                ConsoleHelper.WriteCat(LocManager.Get("sys_bad_item_id"));
                ConsoleHelper.WriteLine();
            }
        }
    }
}
