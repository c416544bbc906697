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
}
