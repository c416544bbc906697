using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

/// <summary>
/// Each job of the program, run as a user runs it.
/// </summary>
public class JobTests
{
    const string Box = "^typing.exe$";

    static void Text(App a, string name, string text, Encoding enc) => File.WriteAllBytes(a[name], enc.GetBytes(text));

    /// <summary>
    /// The settings the program left in the registry for its folder.
    /// </summary>
    static byte[] Settings(App a)
    {
        string xml = Directory.GetFiles(Path.Combine(a.Home, ".mono"), "values.xml", SearchOption.AllDirectories).Single();
        string value = XDocument.Load(xml).Root.Elements("value").Single(e => (string)e.Attribute("name") == Path.GetFileName(a.Dir)).Value;
        return Convert.FromBase64String(value);
    }

    [Fact]
    public void StartShowsTheShippedText()
    {
        using (var a = new App())
        {
            a.Start("Test.txt");
            Assert.Equal("Test.txt (34:UTF-8:和文:Wide:Memory:64#) - typing.exe", a.Window("Test.txt"));
        }
    }

    [Theory]
    [InlineData("euc-jp", "EUC-JP", "")]
    [InlineData("shift_jis", "Shift_JIS", "")]
    [InlineData("utf-16", "UTF-16", "")]
    [InlineData("utf-16BE", "UTF-16BE", "=")]
    public void StartReadsEachEncoding(string encoding, string shown, string option)
    {
        using (var a = new App())
        {
            Text(a, "t.txt", "\uFEFF日本語の例題です。".Substring(encoding.StartsWith("utf") ? 0 : 1), Encoding.GetEncoding(encoding));
            a.Start("t.txt", option == "" ? new[] { "t.txt" } : new[] { option, "t.txt" });
            Assert.Equal("t.txt (9:" + shown + ":和文:Wide:Memory:64#) " + (option == "" ? "-" : "=") + " typing.exe", a.Window("t.txt"));
        }
    }

    [Fact]
    public void ConfigGivesTheTextAndTheRecords()
    {
        using (var a = new App())
        {
            Text(a, "mine.txt", "あいう", Encoding.UTF8);
            Text(a, "typing.cfg", "\uFEFF" + a.Win("List/QWERTY.list.txt") + "\r\n" + a.Win("mine.txt") + "\r\n" +
                "　９９/分　１２０字　2026/01/01(木)10:00 1.8 mine.txt\r\n\r\n\r\n\r\n\r\n", Encoding.Unicode);
            a.Start("mine.txt");
            // The recent-records item opens only when typing.cfg gave records.
            a.Keys("mine.txt", "alt+f", "h", "a");
            Assert.Equal("typing.exe", a.Window(Box));
        }
    }

    [Fact]
    public void TypingIsCountedFromTheSavedPosition()
    {
        using (var a = new App())
        {
            Text(a, "z.txt", "ａｂｃ ｄｅｆ\n", Encoding.UTF8);
            Text(a, "z.pos", "1 @\r\n3 50 / 0 /00\r\n", Encoding.ASCII);
            a.Start("z.txt", "z.txt");
            // A Japanese text starts with a space; then full-width letters take half-width keys.
            a.Type("z.txt", " bx");
            System.Threading.Thread.Sleep(1000);
            a.Keys("z.txt", "ctrl+s");
            a.Until(() => File.ReadAllText(a["z.pos"]).StartsWith("2 @"), "saved position");
            string[] n = File.ReadAllText(a["z.pos"]).Split(new[] { ' ', '\r', '\n', '/' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("4", n[2]);
            Assert.True(int.Parse(n[3]) > 50, string.Join("|", n));
            Assert.Equal(new[] { "1", "00" }, n.Skip(4));
        }
    }

    [Fact]
    public void FinishingSavesTheLogsAndTheRecords()
    {
        using (var a = new App())
        {
            Text(a, "e.txt", "abc def\n", Encoding.ASCII);
            a.Start("e.txt", "e.txt");
            a.Type("e.txt", "abc def");
            // Saving the result and the split log are asked for in turn; Enter answers yes.
            a.Keys(Box, "Return");
            a.Until(() => File.Exists(a["通常ログ.e.csv"]), "normal log");
            a.Keys(Box, "Return");
            a.Until(() => File.Exists(a["分割ログ.ee.csv"]), "split log");
            a.Until(() => !a.HasWindow(Box), "questions answered");
            string[] log = File.ReadAllLines(a["通常ログ.e.csv"], Encoding.GetEncoding("shift_jis"));
            Assert.StartsWith("日付,余白,修正速度", log[0]);
            string[] f = log[1].Split(',');
            // The date, corrected and net counts, misses, accuracy, the text's name.
            Assert.StartsWith(DateTime.Now.Year + "/", f[0]);
            Assert.Equal(new[] { "7", "7", "0", "100.00" }, new[] { f[3], f[5], f[6], f[7] });
            Assert.Equal("\"e.txt\"", f[14]);
            // The recent and the fastest English records.
            string[] cfg = File.ReadAllLines(a["typing.cfg"], Encoding.Unicode);
            Assert.Equal(2, cfg.Count(l => l.Contains("字") && l.EndsWith("e.txt")));
            // The log menu hands the log to the desktop.
            a.Keys("e.txt", "alt+f", "g", "c");
            a.Until(() => a.Errors.Contains("ShellExecute: " + a["通常ログ.e.csv"]), "opened log");
        }
    }
}
