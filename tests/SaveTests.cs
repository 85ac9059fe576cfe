using System.IO;
using Xunit;
using 猫娘;

public class SaveTests
{
    [Fact]
    public void EncryptedSavesRoundTripAndRefuseWrongPasswordOrDamage()
    {
        Helpers.Fresh();
        SaveHelper.SaveEncrypted("save/t.nyasave", "好感度 42\n第二行");
        string path = SaveHelper.GetPath("save/t.nyasave");
        Assert.DoesNotContain("42", File.ReadAllText(path));
        Assert.Equal("好感度 42\n第二行", SaveHelper.LoadEncrypted("save/t.nyasave"));

        byte[] bytes = File.ReadAllBytes(path);
        bytes[bytes.Length / 2] ^= 1;
        File.WriteAllBytes(path, bytes);
        Assert.Null(SaveHelper.LoadEncrypted("save/t.nyasave"));

        File.WriteAllText("plain.txt", "secret");
        CryptoHelp.EncryptFile("plain.txt", path, "not nya");
        Assert.Null(SaveHelper.LoadEncrypted("save/t.nyasave"));
        Assert.Throws<CryptoHelpException>(() => CryptoHelp.DecryptFile(path, "out.txt", "nya~"));
    }

    [Fact]
    public void OutsideTranslationsLoadSurviveRestartAndReset()
    {
        Helpers.Fresh();
        File.WriteAllText("mine.json", "{\"zh\": {\"ui_hello\": \"外置的你好\"}}");
        Assert.Null(LocManager.SetExternalPath(Path.GetFullPath("mine.json")));
        Assert.Equal("外置的你好", LocManager.Get("ui_hello"));

        LocManager.Init(null);
        Assert.Equal("外置的你好", LocManager.Get("ui_hello"));
        Assert.Equal(Path.GetFullPath("mine.json"), LocManager.GetExternalPath());

        LocManager.ResetExternalPath();
        LocManager.Init(null);
        Assert.Null(LocManager.GetExternalPath());
        Assert.NotEqual("外置的你好", LocManager.Get("ui_hello"));
        Assert.Equal("file not found", LocManager.SetExternalPath("missing.json"));
    }
}
