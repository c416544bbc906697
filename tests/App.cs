using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

/// <summary>
/// typing.exe started as a user starts it, from a temporary folder holding its files, on the
/// display the tests run in, driven with xdotool.
/// </summary>
sealed class App : IDisposable
{
    public readonly string Dir;
    readonly string home;
    Process proc;
    readonly StringBuilder err = new StringBuilder();

    public App()
    {
        string src = typeof(App).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "TypingDir").Value;
        Dir = Path.Combine(Path.GetTempPath(), "typing-" + Guid.NewGuid().ToString("N"));
        home = Dir + "-home";
        Directory.CreateDirectory(home);
        foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
        {
            string dst = Path.Combine(Dir, f.Substring(src.Length));
            Directory.CreateDirectory(Path.GetDirectoryName(dst));
            File.Copy(f, dst);
        }
    }

    public string Path_(string name) => Path.Combine(Dir, name);

    public void Write(string name, string text, Encoding enc) => File.WriteAllBytes(Path_(name), enc.GetBytes(text));

    public string Errors { get { lock (err) return err.ToString(); } }

    /// <summary>
    /// Starts the program and waits for a window whose title holds title.
    /// </summary>
    public void Start(string title, params string[] args)
    {
        var psi = new ProcessStartInfo("mono", "typing.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
        {
            WorkingDirectory = Dir,
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
        };
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        psi.EnvironmentVariables["HOME"] = home;
        proc = Process.Start(psi);
        proc.ErrorDataReceived += (s, e) => { lock (err) err.AppendLine(e.Data); };
        proc.OutputDataReceived += (s, e) => { };
        proc.BeginErrorReadLine();
        proc.BeginOutputReadLine();
        WaitWindow(title);
        Thread.Sleep(1500);
    }

    public static string Xdo(string args)
    {
        var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        string o = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return o.Trim();
    }

    /// <summary>
    /// The title of a window of this program that holds part, waiting up to 20 seconds for it.
    /// </summary>
    public string WaitWindow(string part)
    {
        string t = null;
        Until(() => (t = Titles().FirstOrDefault(x => x.Contains(part))) != null, "a window titled " + part);
        return t;
    }

    public string[] Titles()
    {
        if (proc.HasExited) return new string[0];
        string ids = Xdo("search --pid " + proc.Id + " --onlyvisible --name .");
        return ids.Split('\n').Where(i => i.Length > 0).Select(i => Xdo("getwindowname " + i)).ToArray();
    }

    public void Until(Func<bool> cond, string what, int seconds = 20)
    {
        var sw = Stopwatch.StartNew();
        while (!cond())
        {
            if (sw.Elapsed.TotalSeconds > seconds) throw new TimeoutException("no " + what + "; windows: " + string.Join(" | ", Titles()) + "\n" + Errors);
            Thread.Sleep(200);
        }
    }

    public void Key(params string[] keys)
    {
        foreach (string k in keys)
        {
            Xdo("key " + k);
            Thread.Sleep(300);
        }
    }

    public void Type(string s)
    {
        Xdo("type --delay 150 '" + s + "'");
        Thread.Sleep(500);
    }

    public bool Exited(int ms) => proc.WaitForExit(ms);

    public void Dispose()
    {
        if (proc != null && !proc.HasExited) proc.Kill();
        try { Directory.Delete(Dir, true); Directory.Delete(home, true); } catch (IOException) { }
    }
}
