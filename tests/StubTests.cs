using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using 猫娘;

// 启动 stubs/serve.sh（替身服务器），用一个临时的 www 文件夹
public class StubServer : IDisposable
{
    public readonly string Proxy;
    public readonly string Served;
    readonly Process server;

    public StubServer()
    {
        string stubs = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(stubs, "stubs", "serve.sh"))) stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
        stubs = Path.Combine(stubs, "stubs");
        string www = Path.Combine(Path.GetTempPath(), "nya-www-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(www, "c%23", "nya-aicoding"));
        Served = Path.Combine(www, "c%23", "nya-aicoding");
        foreach (var f in new DirectoryInfo(Path.Combine(stubs, "www", "c%23", "nya-aicoding")).GetFiles("*.txt"))
            f.CopyTo(Path.Combine(Served, f.Name));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Proxy = "http://127.0.0.1:" + port;
        server = Process.Start(new ProcessStartInfo("bash", Path.Combine(stubs, "serve.sh") + " " + port + " " + www)
        { UseShellExecute = false, RedirectStandardOutput = true });
        string line;
        while ((line = server.StandardOutput.ReadLine()) != null && !line.StartsWith("stand-in server on")) { }
        Assert.NotNull(line);
    }

    public void Dispose() { try { server.Kill(); } catch { } }
}

public class StubTests : IClassFixture<StubServer>
{
    readonly StubServer stub;
    public StubTests(StubServer stub) { this.stub = stub; }

    void Serve(string file, string text) => File.WriteAllText(Path.Combine(stub.Served, file), text);

    [Fact]
    public void AboutAndHelpComeFromTheServer()
    {
        string dir = Helpers.GameFolder();
        Serve("help.txt", "服务器上的帮助");
        string about = File.ReadAllLines(Path.Combine(stub.Served, "about.txt"))[0];
        string shown = new Game(dir, "-d -n", stub.Proxy).Send(Helpers.W("cmd_about"), "nya help").Finish();
        Assert.Contains(about, shown);
        Assert.Contains("服务器上的帮助", shown);
    }

    [Fact]
    public void UpdateComparesVersionsAndRunsTheUpdater()
    {
        string dir = Helpers.GameFolder();
        string version = typeof(Program).Assembly.GetName().Version.ToString();
        Serve("version.txt", version);
        var game = new Game(dir, "-d -n", stub.Proxy).WaitFor("> ").Send(Helpers.W("cmd_update"));
        game.WaitFor(LocManager.Get("sys_latest"));

        Serve("version.txt", "9.9.9.9");
        File.AppendAllText(Path.Combine(stub.Served, "nya.exe"), "new build");
        Serve("MD5.txt", Program.CalculateMD5Hash(Path.Combine(stub.Served, "nya.exe")));
        string avail = LocManager.Get("sys_update_avail", "9.9.9.9", version);
        game.Send(Helpers.W("cmd_update")).WaitFor(avail);
        System.Threading.Thread.Sleep(2000);
        game.Send("y").WaitFor(avail, 2).Send("n");
        game.Finish();
        Assert.Equal(File.ReadAllText(Path.Combine(stub.Served, "MD5.txt")), Program.CalculateMD5Hash(Path.Combine(dir, "猫娘.exe")));
    }

    [Fact]
    public void ForceUpdateReplacesAfterTheMd5CheckAndRestarts()
    {
        string dir = Helpers.GameFolder();
        string exe = Path.Combine(dir, "猫娘.exe");
        string old = Program.CalculateMD5Hash(exe);
        Serve("MD5.txt", "0123456789abcdef0123456789abcdef");
        string refused = new Game(dir, "-d -n", stub.Proxy).Send("nya force-update").Finish();
        Assert.Contains(LocManager.Get("sys_update_verify_fail"), refused);
        Assert.Equal(old, Program.CalculateMD5Hash(exe));

        File.AppendAllText(Path.Combine(stub.Served, "nya.exe"), "forced build");
        string served = Program.CalculateMD5Hash(Path.Combine(stub.Served, "nya.exe"));
        Serve("MD5.txt", served);
        var game = new Game(dir, "-d -n", stub.Proxy).Send("nya force-update");
        game.WaitFor(LocManager.Get("sys_update_done")).WaitFor(LocManager.Get("ui_welcome_banner"), 2);
        game.Finish();
        Assert.Equal(served, Program.CalculateMD5Hash(exe));
    }
}
