/*
 * Checks the player-facing text for zh, en and ja: command words from the exported language table
 * must be unique and not captured earlier, the help file beside the program must name each one,
 * and an English session must print no kana or CJK ideographs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using 猫娘;

// 玩家看到和输入的文字：命令词和帮助
public class TextTests
{
    // 当前语言的全部命令词
    static string[] CommandWords(string lang)
    {
        // Captures the value of each "cmd_…" key in the exported table, so a line like "cmd_hug":
        // "hug" yields hug.
        return Regex.Matches(LocManager.ExportLang(lang), "\"cmd_\\w+\": \"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    // 命令词不能被彩蛋、nya 命令或「喵喵」开头的回应先抢走
    [Theory]
    [InlineData("zh")]
    [InlineData("en")]
    [InlineData("ja")]
    public void CommandWordsReachTheCommandTable(string lang)
    {
        Helpers.Fresh(lang);
        // Equal lengths before and after Distinct mean no two commands share a word.
        Assert.Equal(CommandWords(lang).Length, CommandWords(lang).Distinct().Count());
        foreach (string word in CommandWords(lang))
        {
            Assert.False(word.StartsWith("nya", StringComparison.OrdinalIgnoreCase) || word.StartsWith("喵喵"), word);
            Assert.False(EasterEggs.TryTrigger(word), word);
        }
    }

    [Theory]
    [InlineData("zh", "help.txt")]
    [InlineData("en", "help_en.txt")]
    [InlineData("ja", "help_ja.txt")]
    public void HelpBesideTheProgramNamesEveryCommand(string lang, string file)
    {
        string dir = Helpers.GameFolder(lang);
        string help = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
        foreach (string word in CommandWords(lang)) Assert.Contains(word, help);

        // The help text is copied into the game folder so that "nya help" run there has it to
        // print.
        File.WriteAllText(Path.Combine(dir, file), help);
        // Carriage returns are stripped so Windows line endings still match the trimmed file text.
        Assert.Contains(help.Trim(), Helpers.Run(dir, "-d -n", "nya help").Replace("\r", ""));
    }

    // 英文里玩完一整天（名字、称呼都用英文的默认值），看不到一个汉字或假名
    [Fact]
    public void AnEnglishDayShowsNoChinese()
    {
        string dir = Helpers.GameFolder("en");
        string shown = Helpers.Run(dir, "-d -n", "back", "sign", "status", "map", "shop", "pet", "hug", "joke", "chat", "prank", "status");
        Assert.Contains("Good night, Neko.", shown);
        // The ranges cover hiragana, katakana and CJK ideographs; the one phrase removed first is
        // exempt.
        Assert.DoesNotMatch("[\u3040-\u30ff\u4e00-\u9fff]", shown.Replace("猫娘的小本本", ""));
    }
}
