using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Xunit;
using 猫娘;
using static Helpers;

// ../shared/JOBS.md 的每个功能：像玩家一样启动程序，输入中文命令词，看它打印什么、存了什么
public class JobTests
{
    // 命令词在启动前就要算出来，所以先把中文准备好
    public JobTests() { Helpers.Fresh(); }

    static string L(string key, params object[] args) => LocManager.Get(key, args);
    static string[] Parts(string key) => LocManager.GetList(key);
    // 文字里占位符之间最长的一段，用来认出带名字和数字的句子
    static string Piece(string key) => Regex.Split(W(key), @"\{\d+\}").OrderByDescending(s => s.Length).First();
    static bool AnyOf(string shown, string key) => Parts(key).Any(p => shown.Contains(p.Replace("{0}", "主人").Replace("{1}", "猫娘")));

    // 放好程序的文件夹；今天的运势、随机事件和日期彩蛋都当作已经发生过，结果就不随机了
    static string Quiet()
    {
        string dir = Helpers.GameFolder();
        foreach (string daily in new[] { "daily_fortune", "daily_event", "latenight", "easteregg" }) MarkerManager.CheckDaily(daily);
        return dir;
    }

    static string Play(params string[] lines) => Helpers.Run(Quiet(), "-d -n", lines);

    static int Affection() { var h = new haogan(); h.load(); return h.get(); }

    [Fact]
    public void StartShowsWelcomeFortuneAndDailyEventOncePerDay()
    {
        string dir = Helpers.GameFolder();
        string first = Helpers.Run(dir, "-d -n");
        foreach (string key in new[] { "ui_startup", "ui_welcome_banner", "fortune_title" }) Assert.Contains(W(key), first);
        Assert.Contains("「" + W("cmd_sign") + "」", first);
        Assert.Contains(W("randevent_title").Split('{')[0], first);
        Assert.Equal(DateTime.Now.Hour >= 23 || DateTime.Now.Hour < 5, first.Contains(Parts("randevent_latenight")[1]));
        Assert.DoesNotContain(W("sys_checking_update"), first);

        string again = Helpers.Run(dir, "-d -n");
        Assert.DoesNotContain(W("fortune_title"), again);
        Assert.DoesNotContain(W("randevent_title").Split('{')[0], again);
        Assert.Contains("> ", again);
    }

    [Fact]
    public void Md5OptionWritesTheHashAndWin7BlocksTheServerCommands()
    {
        string dir = Quiet();
        string shown = Helpers.Run(dir, "-d MD5 win7", "nya help", W("cmd_about"), W("cmd_update"), "nya force-update", "随便说说");
        using (var md5 = MD5.Create())
            Assert.Equal(BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes("猫娘.exe"))).Replace("-", "").ToLowerInvariant(), File.ReadAllText("MD5.txt"));
        Assert.Equal(4, Count(shown, W("sys_win7_block")));
        Assert.Contains(W("ui_unknown_cmd_win7"), shown);
    }

    [Fact]
    public void GreetingsCareAndStatus()
    {
        string shown = Play(W("cmd_imback"), W("cmd_bye"), W("cmd_pet"), W("cmd_hug"), W("cmd_joke"), W("cmd_chat"), W("cmd_status"));
        Assert.Contains(W("ui_hello"), shown);
        Assert.Contains(W("ui_bye"), shown);
        foreach (string key in new[] { "pet_resp", "hug_resp", "joke_lines", "chat_lines" }) Assert.True(AnyOf(shown, key), key);
        Assert.InRange(Affection(), 4, 10);
        Assert.Contains(W("status_affection") + Affection() + "/", shown);
        Assert.Contains(W("status_action") + "1/5", shown);
        Assert.Contains(W("status_mute") + W("status_free"), shown);
    }

    [Fact]
    public void PrankLowersAffectionAndCountsTowardsAchievements()
    {
        string dir = Quiet();
        SaveHelper.SaveEncrypted(Constants.PrankCountFile, "4");
        string shown = Helpers.Run(dir, "-d -n", "nya value 10", W("cmd_jue"));
        Assert.True(AnyOf(shown, "jue_resp"));
        Assert.Equal(8, Affection());
        Assert.Equal("5", SaveHelper.LoadEncrypted(Constants.PrankCountFile));
        Assert.Contains(W("ach_name_prank_1"), shown);
        Assert.Contains(W("ach_name_prank_5"), shown);
        Assert.DoesNotContain(W("ach_name_prank_15"), shown);
    }

    [Fact]
    public void MuteTwiceUnmuteTwice()
    {
        string shown = Play(W("cmd_mute"), W("cmd_mute"), W("cmd_unmute"), W("cmd_unmute"));
        foreach (string key in new[] { "mute_on", "mute_already", "unmute_ok", "unmute_not", "ach_name_mute_cycle" }) Assert.Contains(Piece(key), shown);
        Assert.Equal("false", SaveHelper.ReadFirstLine("config/speak.dat"));
    }

    [Fact]
    public void SignInOncePerDayWithStreakBonus()
    {
        string dir = Quiet();
        string first = Helpers.Run(dir, "-d -n", W("cmd_sign"), W("cmd_sign"));
        Assert.Contains(L("sign_ok_new", "主人", 1), first);
        Assert.Contains(L("sign_fail", "主人"), first);

        SaveHelper.WriteAllText("save/register.dat", "6");
        SaveHelper.WriteAllText("save/register_last.dat", DateTime.Now.AddDays(-1).ToString());
        SaveHelper.WriteAllText("save/streak.dat", "6");
        string shown = Helpers.Run(dir, "-d -n", W("cmd_sign"), "nya reg");
        Assert.Contains(L("sign_ok", "主人", 7) + L("sign_streak7", 7), shown);
        Assert.Contains(L("ui_coin_add", 25, 55), shown);
        Assert.Contains(W("ach_name_register_7"), shown);
        Assert.Contains(L("nya_reg_no_call", 7, SaveHelper.ReadFirstLine("save/register_last.dat")), shown);
    }

    [Fact]
    public void DiaryShowsTheLastFiveEntriesAndAchievementsTheProgress()
    {
        string dir = Quiet();
        string empty = Helpers.Run(dir, "-d -n", W("cmd_diary"), W("cmd_achievement"));
        Assert.Contains(W("diary_empty"), empty);
        Assert.Contains(L("ach_progress", 1, 23), empty);
        Assert.Contains(W("ach_name_first_run"), empty);

        File.WriteAllText(SaveHelper.GetPath("diary.txt"), string.Concat(Enumerable.Range(1, 6).Select(i => "[2026-01-0" + i + " 10:00]\n第" + i + "篇\n\n")));
        string shown = Helpers.Run(dir, "-d -n", W("cmd_diary"));
        Assert.Contains(L("diary_count", 6), shown);
        Assert.DoesNotContain("第1篇", shown);
        Assert.Contains("第6篇", shown);
    }

    [Fact]
    public void UseItemsBoughtInTheShop()
    {
        string shown = Play(W("cmd_itemlist"), W("cmd_useitem"), "99", W("cmd_useitem"), "0", W("cmd_buy") + " 1", W("cmd_feed"), "0", W("cmd_buy") + " 9", W("cmd_useitem"), "8");
        Assert.Contains(W("item_list_title"), shown);
        Assert.Contains(L("ui_use_fail", "主人"), shown);
        Assert.Contains(L("item_not_enough", "主人", W("item_name_0")), shown);
        Assert.Contains(L("item_use_like", "主人", W("item_name_0"), 2), shown);
        Assert.Contains(L("item_use_dislike", "主人", W("item_name_8"), 3), shown);
        Assert.Equal(-1, Affection());
    }

    [Fact]
    public void ShopSellsForCoinsAndRefusesBadOrders()
    {
        string shown = Play(W("cmd_shop"), "nya shop", W("cmd_buy") + " 1 2", W("cmd_buy") + " 99", W("cmd_buy") + " ", W("cmd_buy") + " 12");
        Assert.Equal(2, Count(shown, W("ui_shop_title")));
        Assert.Contains(L("ui_shop_coin_fmt", 20), shown);
        Assert.Contains(L("ui_shop_ok_bulk", W("shop_name_1"), 2, 10, 10), shown);
        Assert.Contains(W("ui_shop_noitem"), shown);
        Assert.Contains(W("sys_bad_item_id"), shown);
        Assert.Contains(L("ui_shop_nocoins", "主人", 120, 110), shown);
        ShopManager.LoadCoins();
        Assert.Equal(10, ShopManager.Coins);
        var it = new item(); it.loaditemquantity();
        Assert.Equal(2, item.quantity[0]);
    }

    [Fact]
    public void MapTravelByNameOrIdAndEveryPlace()
    {
        string dir = Quiet();
        foreach (string id in new[] { "home", "street", "cafe", "beach", "amusement" }) MarkerManager.Set("visited_" + id);
        // 到了地方（或已经在那里）可能有互动事件要选，所以每次之后都跟一个空行
        string shown = Helpers.Run(dir, "-d -n", W("cmd_travel"), W("cmd_go") + " 荒山", "nya value 100", W("cmd_nyago"), W("cmd_go") + " park", "", W("cmd_goto") + " 公园", "",
            W("cmd_scene"), "", W("cmd_gohome"), "", W("cmd_gohome"), W("cmd_go") + " 火星", W("cmd_go") + " 荒山", "");
        Assert.Contains(L("map_locked", 10), shown);
        Assert.Contains(L("map_need_affection", 70), shown);
        Assert.Contains("[.] " + W("loc_mtn_name"), shown);
        Assert.Contains(L("map_arrive", W("loc_park_name")), shown);
        Assert.Contains(W("map_already_there"), shown);
        Assert.Contains(L("ui_now_where", W("loc_park_name")), shown);
        Assert.Contains(W("map_go_home"), shown);
        Assert.Contains(W("map_already_home"), shown);
        Assert.Contains(W("map_unknown"), shown);
        Assert.Contains(W("ach_name_travel_all"), shown);
    }

    // 游戏随机挑选（玩过的更容易再被挑中），一直玩到猜数字、猜箱子或猜拳，给它一个坏的猜测
    [Fact]
    public void GamesLeaveOnTheExitWordAndTellABadGuess()
    {
        var game = new Game(Quiet(), "-d -n");
        string hint = L("game_exit_hint", W("game_exit"));
        for (int round = 1; ; round++)
        {
            int before = game.Output.Length;
            game.Send(W("cmd_game")).WaitFor(hint, round);
            string now = game.Output.Substring(before);
            if (now.Contains(W("game_rps_prompt")))
            {
                string shown = game.Send("猜", W("game_exit")).WaitFor(L("game_quit_rps", "主人")).Finish();
                Assert.Contains(L("game_rps_invalid", "主人"), shown);
                return;
            }
            if (now.Contains(W("game_guess_number_hint2")) || now.Contains(W("game_guess_box_hint2")))
            {
                string shown = game.Send("猜", "0", "11", W("game_exit")).WaitFor(L("game_exit_msg", "主人")).Finish();
                Assert.Contains(L("game_guess_notnum", "主人"), shown);
                Assert.Contains(L("game_guess_negative", "主人"), shown);
                Assert.True(shown.Contains(L("game_guess_toobig", "主人")) || shown.Contains(W("game_guess_box_high")));
                return;
            }
            Assert.True(round < 40, "no guessing game in 40 games");
            game.Send(W("game_exit"));
        }
    }

    [Fact]
    public void FiveActionsEndTheDayWithItsStory()
    {
        string dir = Quiet();
        SaveHelper.WriteAllText("save/days.dat", "day = 24\r\naction = 0");
        string shown = Helpers.Run(dir, "-d -n", W("cmd_pet"), W("cmd_pet"), W("cmd_pet"), W("cmd_pet"), W("cmd_pet"), W("cmd_status"));
        Assert.Contains(L("story_25", "猫娘", "主人"), shown);
        foreach (string key in new[] { "sys_bedtime", "sys_goodnight_master", "sys_goodnight_cat", "sys_morning" }) Assert.Contains(Piece(key), shown);
        Assert.Contains(W("status_days") + L("days_fmt", 25), shown);
        Assert.Contains("day = 25", File.ReadAllText(SaveHelper.GetPath("save/days.dat")));
    }

    [Fact]
    public void NyaTalkEchoCallNameAndValue()
    {
        string shown = Play("nya nya", "喵喵", "nya echo 你好 -r 3", "nya echo 你好 -r 11", "nya call 老板", "nya name 小白", "nya nya",
            "nya value 55", "nya value", W("cmd_status"));
        Assert.Contains(W("ui_nya_nya"), shown);
        Assert.Contains("喵!喵!", shown);
        Assert.Equal(3, Count(shown, "你好" + W("sys_nya_echo_suffix")));
        Assert.Contains(W("sys_nya_echo_limit"), shown);
        Assert.Contains(L("ui_nya_nya_call", "老板"), shown);
        Assert.Equal("老板", SaveHelper.ReadAllText("config/call.dat"));
        Assert.Equal("小白", SaveHelper.ReadAllText("config/name.dat"));
        Assert.Contains(W("nya_bad_number"), shown);
        Assert.Contains(W("status_affection") + "55/", shown);
        Assert.Equal(55, Affection());
    }

    [Fact]
    public void SaveRestartAndReset()
    {
        string banner = W("ui_welcome_banner");
        var game = new Game(Quiet(), "-d -n");
        game.Send("nya value 30", "nya save").WaitFor(W("ui_save_ok")).Send("nya restart").WaitFor(banner, 2);
        game.Send(W("cmd_status")).WaitFor(W("status_affection") + "30/");
        game.Send(W("cmd_reset"), "n").WaitFor(W("reset_cancel")).Send(W("cmd_reset"), "y").WaitFor(banner, 3);
        string shown = game.Finish();
        Assert.Contains(W("reset_done"), shown);
        Assert.Equal(2, Count(shown, W("ach_name_first_run")));
    }

    [Fact]
    public void LanguageSwitchRestartsInEachLanguage()
    {
        string dir = Quiet();
        var game = new Game(dir, "-d -n");
        game.Send("nya lang en").WaitFor("Starting Neko").Send("nya lang jp").WaitFor("猫娘を起動中").Send("nya lang cn").WaitFor(W("ui_welcome_banner"), 2);
        game.Finish();
        Assert.Equal("zh", File.ReadAllText(Path.Combine(dir, "猫娘的小本本", "config", "lang.dat")).Trim('\uFEFF', ' ', '\n'));
        Assert.True(Directory.Exists(Path.Combine(dir, "猫娘的小本本", "en", "save")));
        Assert.True(Directory.Exists(Path.Combine(dir, "猫娘的小本本", "ja", "save")));
    }

    [Fact]
    public void ExportWritesLanguageFilesAndRefusesAnUnknownOne()
    {
        string dir = Quiet();
        string shown = Helpers.Run(dir, "-d -n", "nya export", "nya export en", "nya export all", "nya export xx");
        Assert.Contains("\"cmd_exit\": \"退出\"", File.ReadAllText(Path.Combine(dir, "猫娘的小本本", "lang_zh.json")));
        Assert.Contains("\"cmd_exit\": \"exit\"", File.ReadAllText(Path.Combine(dir, "猫娘的小本本", "lang_en.json")));
        Assert.Contains("\"ja\"", File.ReadAllText(Path.Combine(dir, "猫娘的小本本", "lang.json")));
        Assert.Contains(L("sys_export_bad_lang", "xx"), shown);
    }

    [Fact]
    public void OutsideLanguageFileLoadsShowsItsPathAndResets()
    {
        string dir = Quiet();
        File.WriteAllText("mine.json", LocManager.ExportLang("zh").Replace(W("ui_hello"), "外置的你好"));
        string banner = W("ui_welcome_banner");
        var game = new Game(dir, "-d -n");
        game.Send("nya lang load missing.json").WaitFor("Lang fail").Send("nya lang load mine.json").WaitFor(banner, 2);
        game.Send(W("cmd_imback"), "nya lang path").WaitFor("Lang: ").Send("nya lang reset").WaitFor(banner, 3);
        string shown = game.Send(W("cmd_imback")).WaitFor(W("ui_hello")).Finish();
        Assert.Equal(1, Count(shown, "外置的你好"));
    }

    [Fact]
    public void VersionClearArchiveAndAnUnknownCommand()
    {
        string shown = Play(W("cmd_version"), W("cmd_clear"), "随便说说", "nya archive", "nya history");
        Assert.Equal(2, Count(shown, W("sys_archive_open")));
        Assert.Equal(2, Count(shown, "https://mirror.fenlazo.example/cshap/archive/"));
        Assert.Contains(L("ui_version_fmt", AssemblyName.GetAssemblyName("猫娘.exe").Version), shown);
        Assert.Contains(W("ui_unknown_cmd"), shown);
    }

    [Fact]
    public void EveryEasterEggWordAnswers()
    {
        var eggs = new[] {
            ("我爱你", Parts("egg_love_low")[0]), ("42", Parts("egg_42")[1]), ("sudo", Parts("egg_sudo")[0]), ("激光", Parts("egg_laser")[0]),
            ("nya egg", W("egg_secret_found")), ("cat", Parts("egg_cat")[0]),
            ("whoami", Parts("egg_whoami")[1]), ("nya sudo 做三明治", W("egg_sandwich_reward")), ("nya --version", W("egg_ver_cat")),
            ("睡觉", Parts("egg_sleep")[1]), ("狗", Parts("egg_dog")[0]), ("唱歌", Parts("egg_sing")[0]), ("nya hug", Parts("egg_nyahug")[0]),
            ("几点", Parts("egg_time")[0].Split('{')[0]), ("喵喵喵喵喵喵喵喵喵喵", Parts("egg_10meow")[0]) };
        var lines = eggs.Select(e => e.Item1).Concat(new[] { "nya nya nya", "许愿", "想要小鱼干", "上", "上", "下", "下", "左", "右", "左", "右", "b", "a" }).ToArray();
        string shown = Play(lines);
        foreach (var (word, line) in eggs) Assert.True(shown.Contains(line), word);
        Assert.True(AnyOf(shown, "egg_triple_nya"));
        Assert.Contains(Parts("egg_wish")[0], shown);
        Assert.Contains(W("egg_konami_reward"), shown);
    }
}
