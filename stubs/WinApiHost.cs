// A stand-in for the Windows API on this Linux/Mono host, not part of the program: the managed
// half of libwinapi.so (winapi.c), which calls these static methods, on the UI thread, for what
// needs Windows Forms. Every argument and result is an IntPtr.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WinApiStub;

sealed class Host : IMessageFilter
{
    delegate nint HookProc(int code, nint wParam, nint lParam);

    static readonly byte[] keys = new byte[256];
    static readonly Dictionary<nint, (nint type, Delegate proc)> hooks = new();
    static readonly nint mouse = Marshal.AllocHGlobal(32);
    static Host filter;
    static nint lastHook;
    static MethodInfo post;

    static nint MessageBoxW(nint text, nint caption, nint type) =>
        (int)MessageBox.Show(Marshal.PtrToStringUni(text), Marshal.PtrToStringUni(caption),
            (MessageBoxButtons)(type & 7), (MessageBoxIcon)(type & 0xF0));

    static nint ShowWindow(nint hwnd, nint cmd)
    {
        Control c = Control.FromHandle(hwnd);
        if (c == null) return 0;
        bool was = c.Visible;
        c.Visible = cmd != 0;  // SW_HIDE
        if (c is Form f && cmd == 1) f.WindowState = FormWindowState.Normal;  // SW_SHOWNORMAL
        return was ? 1 : 0;
    }

    static nint SetForegroundWindow(nint hwnd)
    {
        if (Control.FromHandle(hwnd) is not Form f) return 0;
        f.Activate();
        return 1;
    }

    static nint IsWindowVisible(nint hwnd) => Control.FromHandle(hwnd)?.Visible == true ? 1 : 0;

    static nint GetForegroundWindow() => Form.ActiveForm?.Handle ?? (nint)0;

    // Goes to the Windows Forms message queue, so the form's WndProc receives it.
    static nint PostMessage(nint hwnd, nint msg, nint wParam, nint lParam)
    {
        post ??= typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI")
            .GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
            .First(m => m.Name == "PostMessage" && m.GetParameters().Length == 4);
        object id = Enum.ToObject(post.GetParameters()[1].ParameterType, (int)msg);
        return (bool)post.Invoke(null, new object[] { hwnd, id, wParam, lParam }) ? 1 : 0;
    }

    // WH_KEYBOARD (2) and WH_MOUSE (7) hooks are called from a message filter.
    static nint SetWindowsHookEx(nint type, nint proc)
    {
        if (filter == null) Application.AddMessageFilter(filter = new Host());
        hooks[++lastHook] = (type, Marshal.GetDelegateForFunctionPointer(proc, typeof(HookProc)));
        return lastHook;
    }

    static nint UnhookWindowsHookEx(nint hook) => hooks.Remove(hook) ? 1 : 0;

    public bool PreFilterMessage(ref Message m)
    {
        switch (m.Msg)
        {
            case 0x100: case 0x101: case 0x104: case 0x105:  // WM_(SYS)KEYDOWN, WM_(SYS)KEYUP
                int vk = (int)m.WParam & 255;
                bool up = (m.Msg & 1) != 0;
                keys[vk] = (byte)(up ? 0 : 0x80);
                if (vk >= 0xA0 && vk <= 0xA5) keys[16 + (vk - 0xA0) / 2] = keys[vk];  // left/right Shift, Ctrl, Alt
                return CallHooks(2, vk, (nint)((long)m.LParam & 0x7FFFFFFF | (up ? 0x80000000L : 0)));
            case 0x200: case 0x201: case 0x204:  // WM_MOUSEMOVE, WM_LBUTTONDOWN, WM_RBUTTONDOWN
                Point p = Control.MousePosition;  // MOUSEHOOKSTRUCT: pt, hwnd, wHitTestCode, dwExtraInfo
                Marshal.WriteInt32(mouse, 0, p.X);
                Marshal.WriteInt32(mouse, 4, p.Y);
                Marshal.WriteIntPtr(mouse, 8, m.HWnd);
                Marshal.WriteInt64(mouse, 16, 0);
                Marshal.WriteInt64(mouse, 24, 0);
                return CallHooks(7, m.Msg, mouse);
        }
        return false;
    }

    // A nonzero result from a hook swallows the message.
    static bool CallHooks(nint type, nint wParam, nint lParam)
    {
        bool swallow = false;
        foreach (var hook in hooks.Values.ToArray())
            if (hook.type == type && (nint)hook.proc.DynamicInvoke(0, wParam, lParam) != 0) swallow = true;
        return swallow;
    }

    static nint GetKeyState(nint vk) => keys[vk & 255];

    static nint GetKeyboardState(nint state)
    {
        Marshal.Copy(keys, 0, state, 256);
        return 1;
    }

    // Fills the RECTs rcMonitor and rcWork and the flags of MONITORINFO for screen index (-1: the
    // primary screen); 0 when there is no such screen.
    static nint Monitor(nint index, nint info)
    {
        Screen[] all = Screen.AllScreens;
        Screen s = index < 0 ? Screen.PrimaryScreen : index < all.Length ? all[index] : null;
        if (s == null) return 0;
        int[] v = { s.Bounds.Left, s.Bounds.Top, s.Bounds.Right, s.Bounds.Bottom,
            s.WorkingArea.Left, s.WorkingArea.Top, s.WorkingArea.Right, s.WorkingArea.Bottom, s.Primary ? 1 : 0 };
        Marshal.Copy(v, 0, info, v.Length);
        return 1;
    }

    // Opens a file or URL with the desktop's opener; more than 32 when there is one to open.
    static nint ShellExecute(nint file)
    {
        string f = Marshal.PtrToStringUni(file);
        bool url = f.Contains("://");
        if (!url) f = f.Replace('\\', '/');
        Console.Error.WriteLine("ShellExecute: " + f);
        if (!url && !File.Exists(f) && !Directory.Exists(f)) return 2;  // ERROR_FILE_NOT_FOUND
        try { Process.Start(new ProcessStartInfo("xdg-open", "\"" + f + "\"") { UseShellExecute = false }); }
        catch (Win32Exception) { }
        return 42;
    }
}
