using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Win32;
using typingCS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The rules the jobs rest on, run in this process through MainForm's own members.
/// </summary>
public class RuleTests
{
    static readonly Type F = typeof(MainForm);
    const BindingFlags All = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    static void Set(string name, object value) => F.GetField(name, All).SetValue(null, value);

    static T Get<T>(string name) => (T)F.GetField(name, All).GetValue(null);

    static object Call(string name, params object[] args) =>
        F.GetMethod(name, All).Invoke(FormatterServices.GetUninitializedObject(F), args);

    static string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "typing-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void ReportFigures()
    {
        MainForm.K2Mode = 18;
        MainForm.LOG_NUM = 100;
        // 120 characters, 10 of them kanji, in one minute (300 fifths of a second), 5 misses.
        Data d = new Data(120, 10, 300, 5, 5050);
        Assert.Equal(8u, d.kanji2);
        Assert.Equal(128u, d.ok2);
        Assert.Equal(120u, d.speed);
        Assert.Equal(128u, d.speed2);
        Assert.Equal((96u, 24u), (d.ratio_w, d.ratio_d));
        Assert.Equal((2u, 13u), (d.cpc_w, d.cpc_d));
        Assert.Equal(8u, d.k_ratio);
        Assert.Equal((50u, 50u), (d.per_w, d.per_d));
    }

    [Fact]
    public void PosFileRoundTrip()
    {
        string pos = Path.Combine(TempDir(), "t.pos");
        Set("PosPath", pos);
        Set("Num", 10);
        Set("Pos", 3);
        Set("InitPos", 0);
        Set("Short", true);
        Set("OkSum", 5u); Set("Ok", 2u);
        Set("K2Sum", 1u); Set("K2", 1u);
        Set("LapSum", 100u); Set("Lap", 50u);
        Set("MissSum", 1u); Set("Miss", 2u);
        Assert.False((bool)Call("SavePos", true));

        Set("Pos", 0); Set("PrevShort", false);
        Set("OkSum", 0u); Set("K2Sum", 0u); Set("LapSum", 0u); Set("MissSum", 0u);
        Call("ReadPos", true);
        Assert.Equal(3, Get<int>("Pos"));
        Assert.Equal(3, Get<int>("InitPos"));
        Assert.True(Get<bool>("PrevShort"));
        Assert.Equal((7u, 150u, 3u, 2u), (Get<uint>("OkSum"), Get<uint>("LapSum"), Get<uint>("MissSum"), Get<uint>("K2Sum")));

        // An older file: k2 without the leading 0 is taken out of ok and scaled by 5/4, and a lap
        // not followed by a space is halved.
        File.WriteAllText(pos, "4  \n20 100, 3 -8\n");
        Call("ReadPos", true);
        Assert.Equal(4, Get<int>("Pos"));
        Assert.False(Get<bool>("PrevShort"));
        Assert.Equal((12u, 50u, 3u, 10u), (Get<uint>("OkSum"), Get<uint>("LapSum"), Get<uint>("MissSum"), Get<uint>("K2Sum")));
    }

    /// <summary>
    /// A new folder taken as typing.exe's: its name names the registry value, typing.bin is read
    /// there.
    /// </summary>
    static string ExeDir()
    {
        string dir = TempDir();
        Set("ExePath", dir.Replace('/', '\\') + "\\typing.exe");
        Set("no_dat", false);
        return dir;
    }

    static byte[] Registered(string head)
    {
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\velrevan\typing"))
            return (byte[])k.GetValue(head);
    }

    static void Register(string head, byte[] value)
    {
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\velrevan\typing"))
        {
            if (value == null) k.DeleteValue(head, false); else k.SetValue(head, value);
        }
    }

    [Fact]
    public void SettingsRoundTripAndClamping()
    {
        string dir = ExeDir();
        string head = Path.GetFileName(dir);
        try
        {
            Call("RegMgr", rgmode.LOAD_REG);
            Assert.Equal(new[] { 40, 32, 12 }, Get<int[]>("FontSize"));
            Assert.Equal(new[] { 4, 6 }, Get<int[]>("Hist"));
            Assert.Equal((byte)192, Get<byte>("OkLevel"));
            Assert.Equal((byte)18, MainForm.K2Mode);
            Assert.Equal(new Point(-1, -1), Get<Point>("Loc"));

            Get<int[]>("FontSize")[0] = 24;
            Get<bool[]>("Bold")[1] = true;
            Set("Loc", new Point(10, 20));
            Call("RegMgr", rgmode.SAVE_REG);
            Assert.Equal(24, Registered(head)[9]);

            Get<int[]>("FontSize")[0] = 40;
            Get<bool[]>("Bold")[1] = false;
            Call("RegMgr", rgmode.LOAD_REG);
            Assert.Equal(24, Get<int[]>("FontSize")[0]);
            Assert.True(Get<bool[]>("Bold")[1]);
            Assert.Equal(new Point(10, 20), Get<Point>("Loc"));

            byte[] bad = (byte[])Get<byte[]>("defa").Clone();
            bad[7] = 200;  // Hist
            bad[9] = 33;   // a font size not in the table
            bad[11] = 77;  // an English ratio not in the table
            bad[28] = 5;   // ResumeMode
            bad[39] = 200; // a colour level not in the table
            bad[42] = 25;  // K2Mode
            bad[50] = 0;   // Multi
            bad[51] = 9;
            bad[54] = 20;  // Delay
            Register(head, bad);
            Call("RegMgr", rgmode.LOAD_REG);
            Assert.Equal(12, Get<int[]>("Hist")[0]);
            Assert.Equal(32, Get<int[]>("FontSize")[0]);
            Assert.Equal(90, Get<int>("EngRatio"));
            Assert.Equal((byte)2, Get<byte>("ResumeMode"));
            Assert.Equal((byte)192, Get<byte>("OkLevel"));
            Assert.Equal((byte)24, MainForm.K2Mode);
            Assert.Equal(new[] { 1, 5 }, Get<int[]>("Multi"));
            Assert.Equal(15, Get<int>("Delay"));
        }
        finally
        {
            Register(head, null);
        }
    }

    [Fact]
    public void BinFileOverridesMaskedBytes()
    {
        string dir = ExeDir();
        string head = Path.GetFileName(dir);
        byte[] reg = (byte[])Get<byte[]>("defa").Clone();
        reg[58] = 1; // Bin
        byte[] bin = (byte[])reg.Clone();
        bin[7] = 9;   // Hist, masked: taken from the file
        bin[31] = 7;  // the window position, not masked: stays the registry's
        bin[32] = 0;
        try
        {
            Register(head, reg);
            File.WriteAllBytes(Path.Combine(dir, "typing.bin"), bin);
            Call("RegMgr", rgmode.LOAD_REG);
            Assert.Equal(9, Get<int[]>("Hist")[0]);
            Assert.Equal(-1, Get<Point>("Loc").X);
        }
        finally
        {
            Register(head, null);
        }
    }

    /// <summary>
    /// The text as ReadText shapes it from what the file held.
    /// </summary>
    static string Shaped(string raw, bool shortMode, bool kconv)
    {
        Set("IgnoreProg", true);
        Set("Temp", raw.ToCharArray());
        Set("TextW", new char[raw.Length * 2 + 1]);
        Set("Short", shortMode);
        Set("PrevShort", shortMode);
        Set("KConv", kconv);
        object form = FormatterServices.GetUninitializedObject(F);
        // The constructor's table of special characters; none of them stands in these texts.
        F.GetField("SP_CHAR_W", All).SetValue(form, new char[4]);
        F.GetField("SP_CHAR_D", All).SetValue(form, new uint[4]);
        F.GetMethod("MakeTextByTemp", All).Invoke(form, null);
        char[] t = Get<char[]>("TextW");
        return new string(t, 0, Array.IndexOf(t, '\0'));
    }

    [Fact]
    public void TextShaping()
    {
        // A line end after Latin text becomes a space, after Japanese it goes; runs of spaces
        // keep one.
        Assert.Equal("abc def ghi", Shaped("abc\r\ndef  ghi\n", false, true));
        Assert.Equal("日本語", Shaped("日本\n語\r\n", false, true));
        // Half-width kana with their marks become full-width unless kana conversion is off.
        Assert.Equal("ガギパ", Shaped("ｶﾞｷﾞ ﾊﾟ", false, true));
        Assert.Equal("ｶﾞｷﾞﾊﾟ", Shaped("ｶﾞｷﾞ ﾊﾟ", false, false));
        // Short mode folds a character from its fourth repeat and a unit from its fourth copy;
        // digits may stand four times.
        Assert.Equal("あああいう", Shaped("ああああああいう", true, true));
        Assert.Equal("ababab.", Shaped("abababababab.", true, true));
        Assert.Equal("10000", Shaped("1000000", true, true));
        Assert.Equal("ああああああいう", Shaped("ああああああいう", false, true));
    }

    static string Decoded(byte[] raw)
    {
        Set("IgnoreProg", true);
        object[] args = { null, raw };
        Call("ImageToWchar", args);
        return new string((char[])args[0]);
    }

    [Fact]
    public void DecodingALoneLeadByteAtTheEnd()
    {
        // Shift_JIS drops it; EUC-JP without its trail byte is not taken as EUC-JP, and is read.
        Assert.Equal("日本語", Decoded(new byte[] { 0x93, 0xFA, 0x96, 0x7B, 0x8C, 0xEA, 0x82 }));
        Decoded(new byte[] { 0xB8, 0xEC, 0xA4 });
    }
}
