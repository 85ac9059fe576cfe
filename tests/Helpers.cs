using System;
using System.Diagnostics;
using System.IO;
using System.Text;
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
    public static string Run(string dir, string args, params string[] lines)
    {
        var psi = new ProcessStartInfo("mono", "猫娘.exe " + args)
        {
            WorkingDirectory = dir,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8,
        };
        using (var p = Process.Start(psi))
        {
            var err = p.StandardError.ReadToEndAsync();
            var input = new StreamWriter(p.StandardInput.BaseStream, new UTF8Encoding(false));
            foreach (string line in lines) input.Write(line + "\n");
            input.Write(W("cmd_exit") + "\n");
            input.Flush();
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(90000)) { p.Kill(); throw new TimeoutException(output.Result); }
            return output.Result;
        }
    }
}
