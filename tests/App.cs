using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
/// typing.exe started as a user starts it, from a temporary folder holding its files, on the
/// display the tests run in, and driven with xdotool.
/// </summary>
sealed class App : IDisposable
{
    public readonly string Dir;
    public readonly string Home;
    Process proc;
    readonly StringBuilder err = new StringBuilder();

    public App()
    {
        string src = typeof(App).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "TypingDir").Value;
        Dir = Path.Combine(Path.GetTempPath(), "typing-" + Guid.NewGuid().ToString("N"));
        Home = Dir + "-home";
        Directory.CreateDirectory(Home);
        foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
        {
            string dst = Path.Combine(Dir, f.Substring(src.Length));
            Directory.CreateDirectory(Path.GetDirectoryName(dst));
            File.Copy(f, dst);
        }
    }

    public string this[string name] => Path.Combine(Dir, name);

    /// <summary>
    /// The same path as the program writes it.
    /// </summary>
    public string Win(string name) => this[name].Replace('/', '\\');

    public string Errors { get { lock (err) return err.ToString(); } }

    /// <summary>
    /// Starts the program and waits for its main window, whose title holds the text's name.
    /// </summary>
    public void Start(string textName, params string[] args)
    {
        var psi = new ProcessStartInfo("mono", "typing.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
        {
            WorkingDirectory = Dir,
            UseShellExecute = false,
            RedirectStandardError = true,
            StandardErrorEncoding = Encoding.UTF8,
        };
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        psi.EnvironmentVariables["HOME"] = Home;
        proc = Process.Start(psi);
        proc.ErrorDataReceived += (s, e) => { lock (err) err.AppendLine(e.Data); };
        proc.BeginErrorReadLine();
        Window(textName);
        Thread.Sleep(1000);
    }

    static string Xdo(string args)
    {
        var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        string o = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return o.Trim();
    }

    /// <summary>
    /// The title of the program's newest window whose title matches the regular expression part,
    /// once there is one.
    /// </summary>
    public string Window(string part) => Xdo("getwindowname " + Id(part));

    string Id(string part)
    {
        string id = null;
        Until(() => (id = Find(part)) != null, "window " + part);
        return id;
    }

    /// <summary>
    /// Titles are matched here: Mono's WM_NAME, which xdotool searches, mangles Japanese.
    /// </summary>
    string Find(string part) => Xdo("search --onlyvisible --name .").Split('\n').LastOrDefault(i => i.Length > 0 && Regex.IsMatch(Xdo("getwindowname " + i), part));

    public bool HasWindow(string part) => Find(part) != null;

    public void Until(Func<bool> cond, string what, int seconds = 20)
    {
        var sw = Stopwatch.StartNew();
        while (!cond())
        {
            if (sw.Elapsed.TotalSeconds > seconds) throw new TimeoutException("no " + what + "\n" + Errors);
            Thread.Sleep(200);
        }
    }

    /// <summary>
    /// Presses keys in the window whose title holds part, as a user at the keyboard does.
    /// </summary>
    public void Keys(string part, params string[] keys)
    {
        Xdo("windowfocus --sync " + Id(part));
        foreach (string k in keys)
        {
            Xdo("key " + k);
            Thread.Sleep(400);
        }
    }

    public void Type(string part, string s)
    {
        Xdo("windowfocus --sync " + Id(part));
        Xdo("type --delay 150 \"" + s + "\"");
        Thread.Sleep(500);
    }

    public bool Exited(int ms) => proc.WaitForExit(ms);

    public void Dispose()
    {
        if (proc != null && !proc.HasExited) proc.Kill();
        try { Directory.Delete(Dir, true); Directory.Delete(Home, true); } catch (IOException) { }
    }
}
