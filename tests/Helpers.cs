using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using 猫娘;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// 测试用的小工具：新的临时文件夹，进程内的状态，以及像玩家一样启动程序
public static class Helpers
{
    static readonly string BuildDir = AppDomain.CurrentDomain.BaseDirectory;

    // 新建一个临时文件夹，写好语言，进程内的存档都落在这里
    public static string Fresh(string lang = "zh")
    {
        string dir = Path.Combine(Path.GetTempPath(), "nya-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "猫娘的小本本", "config"));
        File.WriteAllText(Path.Combine(dir, "猫娘的小本本", "config", "lang.dat"), lang);
        Directory.SetCurrentDirectory(dir);
        LocManager.Init(null);
        Constants.SetDataDirForLang(lang);
        MarkerManager.Load();
        return dir;
    }

    // 当前语言的命令词
    public static string W(string key) => LocManager.Get(key);

    // text 在 shown 里出现了几次
    public static int Count(string shown, string text) => (shown.Length - shown.Replace(text, "").Length) / text.Length;

    // 捕获控制台输出（和输入）运行一段代码
    public static string Capture(Action action, string input = "")
    {
        var oldOut = Console.Out; var oldIn = Console.In;
        var sw = new StringWriter();
        Console.SetOut(sw); Console.SetIn(new StringReader(input));
        try { action(); }
        finally { Console.SetOut(oldOut); Console.SetIn(oldIn); }
        return sw.ToString();
    }

    // 准备一个放着程序的文件夹，供 Run 使用
    public static string GameFolder(string lang = "zh")
    {
        string dir = Fresh(lang);
        File.Copy(Path.Combine(BuildDir, "猫娘.exe"), Path.Combine(dir, "猫娘.exe"));
        return dir;
    }

    // mono 猫娘.exe args：每行一个命令写进标准输入，最后是退出命令；返回程序打印的全部内容
    public static string Run(string dir, string args, params string[] lines) => new Game(dir, args).Send(lines).Finish();
}

// 像玩家一样运行的程序：可以边看输出边输入（重启后的新进程共用同一个输入输出）
public class Game
{
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    readonly Thread reader;
    readonly StreamWriter input;
    readonly string dir;

    public Game(string dir, string args, string proxy = null)
    {
        this.dir = dir;
        var psi = new ProcessStartInfo("mono", "猫娘.exe " + args)
        {
            WorkingDirectory = dir,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8,
        };
        if (proxy != null) psi.EnvironmentVariables["http_proxy"] = proxy;
        process = Process.Start(psi);
        input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false));
        reader = new Thread(() =>
        {
            var buffer = new char[4096];
            int n;
            while ((n = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                lock (output) output.Append(buffer, 0, n);
        });
        reader.Start();
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public Game Send(params string[] lines)
    {
        foreach (string line in lines) input.Write(line + "\n");
        input.Flush();
        return this;
    }

    // 等到输出里出现 times 次 text
    public Game WaitFor(string text, int times = 1)
    {
        for (int waited = 0; waited < 60000; waited += 100)
        {
            if (Helpers.Count(Output, text) >= times) return this;
            Thread.Sleep(100);
        }
        End();
        throw new TimeoutException("no " + text + " in:\n" + Output);
    }

    // 输入退出命令，等所有进程（包括重启出来的）结束
    public string Finish()
    {
        Send(Helpers.W("cmd_exit"));
        if (!reader.Join(90000)) { End(); throw new TimeoutException(Output); }
        return Output;
    }

    void End()
    {
        try { process.Kill(); } catch { }
        Process.Start("pkill", "-f " + dir)?.WaitForExit();
    }
}
