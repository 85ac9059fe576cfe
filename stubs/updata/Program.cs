// Stand-in for the maker's updater, updata.exe; not the real one.
// updata.exe <exe url> <md5 url> <target>: downloads the new program and its MD5 (through the
// proxy that http_proxy names, like the program itself), checks the MD5, replaces the target and
// keeps the old one as <target>.bak, starts the new one and exits. A wrong MD5 leaves the target
// as it was.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;

static class Updater
{
    static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: updata.exe <exe url> <md5 url> <target>");
            return 2;
        }
        string target = Path.GetFullPath(args[2]);
        string newExe = target + ".new";
        using (var client = new WebClient())
        {
            client.DownloadFile(args[0], newExe);
            string expected = client.DownloadString(args[1]).Trim().ToLowerInvariant();
            string actual;
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(newExe))
                actual = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            if (expected != actual)
            {
                File.Delete(newExe);
                Console.Error.WriteLine("MD5 mismatch: " + target + " left as it was");
                return 1;
            }
        }
        string backup = target + ".bak";
        if (File.Exists(backup)) File.Delete(backup);
        File.Move(target, backup);
        File.Move(newExe, target);
        Process.Start(target);
        return 0;
    }
}
