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
            a.Window("正1\\+0誤1");
            // Shift+Space skips a character without counting it.
            a.Keys("z.txt", "shift+space");
            System.Threading.Thread.Sleep(1000);
            a.Keys("z.txt", "ctrl+s");
            a.Until(() => File.ReadAllText(a["z.pos"]).StartsWith("3 @"), "saved position");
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

    [Fact]
    public void KeysResetRetryAndGoBack()
    {
        using (var a = new App())
        {
            Text(a, "e.txt", "abc def ghi\n", Encoding.ASCII);
            a.Start("e.txt", "e.txt");
            a.Type("e.txt", "ab");
            // Insert resets the clock: split log, position and file names are offered.
            a.Keys("e.txt", "Insert");
            a.Keys(Box, "Return");
            a.Until(() => File.Exists(a["分割ログ.ee.csv"]), "split log");
            a.Keys(Box, "Return");
            a.Until(() => File.Exists(a["e.pos"]), "position");
            Assert.StartsWith("2 @", File.ReadAllText(a["e.pos"]));
            a.Keys(Box, "Return");
            a.Until(() => File.Exists(a["typing.cfg"]), "file names");
            // PageUp goes back to the saved state, logging what was typed since.
            a.Type("e.txt", "c");
            a.Keys("e.txt", "Prior");
            a.Keys(Box, "Return");
            a.Until(() => File.ReadAllLines(a["分割ログ.ee.csv"]).Length == 3, "second split log line");
            // Home goes back to the start; saving then drops the position file.
            a.Keys("e.txt", "Home");
            a.Keys(Box, "Return");
            a.Keys("e.txt", "ctrl+s");
            a.Until(() => !File.Exists(a["e.pos"]), "position dropped");
        }
    }

    [Fact]
    public void FileMenuSavesReportsAndExits()
    {
        using (var a = new App())
        {
            Text(a, "e.txt", "abc def\n", Encoding.ASCII);
            a.Start("e.txt", "e.txt");
            a.Type("e.txt", "ab");
            a.Keys("e.txt", "alt+f", "s");
            a.Until(() => File.Exists(a["e.pos"]) && File.Exists(a["分割ログ.ee.csv"]) && File.Exists(a["typing.cfg"]), "saved files");
            a.Keys("e.txt", "alt+f", "e");
            a.Keys(Box, "Return");
            a.Keys("e.txt", "alt+f", "x");
            Assert.True(a.Exited(10000));
            Assert.Equal(14, Settings(a)[0]);
        }
    }

    [Fact]
    public void OptionsChangeTheSettings()
    {
        using (var a = new App())
        {
            a.Start("Test.txt");
            // A larger bold list font; the text font dialog is cancelled.
            a.Keys("Test.txt", "alt+o", "l");
            a.Keys("配列フォント", "Down", "alt+b", "Return");
            a.Keys("Test.txt", "alt+o", "t");
            a.Keys("例題フォント", "Down", "alt+b", "Escape");
            // A sound on a miss, from the other settings.
            a.Keys("Test.txt", "alt+o", "s");
            a.Keys("その他の設定", "alt+a", "Return");
            // The drawing benchmark reports its rate.
            a.Keys("Test.txt", "alt+o", "Up", "Return");
            a.Keys(Box, "Return");
            a.Keys("Test.txt", "alt+f", "x");
            Assert.True(a.Exited(10000));
            byte[] set = Settings(a);
            Assert.Equal((36, 1), (set[10], set[14]));
            Assert.Equal((40, 0), (set[9], set[13]));
            Assert.Equal(1, set[24]);

            a.Start("Test.txt");
            a.Keys("Test.txt", "alt+o", "Return");
            a.Keys("Test.txt", "alt+f", "x");
            Assert.True(a.Exited(10000));
            set = Settings(a);
            Assert.Equal((32, 0, 0), (set[10], set[14], set[24]));

            // English text on one line: the hold box keeps its slot when the line count changes.
            Text(a, "e.txt", "abc def\n", Encoding.ASCII);
            a.Start("e.txt", "e.txt");
            a.Keys("e.txt", "alt+o", "s");
            a.Keys("その他の設定", "alt+s", "alt+t", "Down", "Return");
            a.Keys("e.txt", "alt+f", "x");
            a.Keys(Box, "Return");
            Assert.True(a.Exited(10000));
            set = Settings(a);
            Assert.Equal((0, 2, 1), (set[1], set[51], set[52]));
        }
    }

    [Fact]
    public void FunctionKeysLookUpTheText()
    {
        using (var a = new App())
        {
            Text(a, "k.txt", "漢字を調べる\n", Encoding.UTF8);
            a.Start("k.txt", "k.txt");
            // F3 takes three characters, F9 the word; with no dictionary running, the web.
            a.Keys("k.txt", "F3");
            a.Until(() => a.Errors.Contains("ShellExecute: https://google.co.jp/search?ie=utf-8&q=%E6%BC%A2%E5%AD%97%E3%82%92\n"), "search for three characters");
            a.Keys("k.txt", "F9");
            a.Until(() => a.Errors.Contains("ShellExecute: https://google.co.jp/search?ie=utf-8&q=%E6%BC%A2%E5%AD%97\n"), "search for the word");
        }
    }

    [Fact]
    public void OpenAnotherTextAndList()
    {
        using (var a = new App())
        {
            Text(a, "e.txt", "abc def\n", Encoding.ASCII);
            Text(a, "f.txt", "xyz\n", Encoding.ASCII);
            Text(a, "List/my.list.txt", "A B C\n", Encoding.ASCII);
            a.Start("e.txt", "e.txt");
            a.Keys("e.txt", "ctrl+o");
            a.Keys("^e.txt$", "ctrl+a");
            a.Type("^e.txt$", "f.txt");
            a.Keys("^e.txt$", "Return");
            Assert.StartsWith("f.txt (3:ASCII:英文", a.Window("f.txt"));
            a.Keys("f.txt", "alt+f", "l");
            a.Keys("^QWERTY.list.txt$", "ctrl+a");
            a.Type("^QWERTY.list.txt$", "my.list.txt");
            a.Keys("^QWERTY.list.txt$", "Return");
            // On exit the new file names go to typing.cfg.
            a.Keys("f.txt", "alt+f", "x");
            a.Keys(Box, "Return");
            Assert.True(a.Exited(10000));
            string[] cfg = File.ReadAllLines(a["typing.cfg"], Encoding.Unicode);
            Assert.Equal(new[] { a.Win("List/my.list.txt"), a.Win("f.txt") }, cfg.Take(2));
        }
    }
}
