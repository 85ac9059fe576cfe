/*
 * Constants.SetDataDirForLang switches DataDir to a language subfolder and, the first time that
 * folder is needed, moves existing data into it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace 猫娘
{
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
}
