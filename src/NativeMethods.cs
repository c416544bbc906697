/*
 * Declares the Win32 entry points and marshaled layouts the program calls directly: window and
 * foreground control, keyboard state and synthetic input, low-level hooks, IME composition, GDI
 * text measurement, monitor and work-area queries, OS version, shell launch and timer resolution.
 * The class holds no state. Each call goes straight to the system DLL, so buffer sizes, string
 * termination and callback lifetimes stay the caller's duty.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace typingCS;
public delegate int select_t(int p);

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct OSVERSIONINFOEX
{
    /// <summary>
    /// Must be set to the marshaled size of this struct before RtlGetVersion, which reads it to
    /// know how much it may fill.
    /// </summary>
    public uint dwOSVersionInfoSize;

    public uint dwMajorVersion;

    public uint dwMinorVersion;

    public uint dwBuildNumber;

    public uint dwPlatformId;

    /// <summary>
    /// With the Unicode CharSet this is an inline array of 128 UTF-16 units, not a pointer, which
    /// keeps the later fields at their native offsets.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string szCSDVersion;

    public short wServicePackMajor;

    public short wServicePackMinor;

    public short wSuiteMask;

    public byte wProductType;

    public byte wReserved;
}

/// <summary>
/// Has no StructLayout attribute, but C# structs default to sequential layout, so it still matches
/// the native layout. Each System.Drawing.Rectangle receives the native left, top, right and bottom
/// values in order, so Width and Height hold the right and bottom edges, not sizes.
/// </summary>
public struct MY_MONITORINFO
{
    /// <summary>
    /// Must be set to the size of this struct before GetMonitorInfo, or the call fails.
    /// </summary>
    public uint cbSize;

    public System.Drawing.Rectangle rcMonitor;

    public System.Drawing.Rectangle rcWork;

    public uint dwFlags;
}

internal static class NativeMethods
{
    /// <summary>
    /// A byte[] marshals as a pointer to its first byte, so the ANSI module name must end with a
    /// zero byte.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    internal static extern nint GetModuleHandleA(byte[] lpModuleName);

    /// <summary>
    /// The procedure name is passed the same way and likewise needs its own terminating zero byte.
    /// </summary>
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    internal static extern nint GetProcAddress(nint hModule, byte[] lpProcName);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    internal static extern int MessageBoxW(nint hWnd, string lpText, string lpCaption, uint uType);

    [DllImport("user32.dll", SetLastError = false)]
    internal static extern bool ShowWindow(nint hWnd, int nCmdShow);

    [DllImport("user32.dll", SetLastError = false)]
    internal static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);

    [DllImport("kernel32.dll")]
    internal static extern int GetCurrentThreadId();

    [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
    internal static extern nint FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll")]
    internal static extern bool IsWindowVisible(nint hwnd);

    [DllImport("user32.dll", SetLastError = false, CharSet = CharSet.Unicode)]
    internal static extern nint FindWindowEx(nint p, nint s, string lpClassName, string lpWindowName);

    [DllImport("user32.dll", SetLastError = false)]
    internal static extern bool SetForegroundWindow(nint hWnd);

    [DllImport("user32.dll", SetLastError = false)]
    internal static extern uint keybd_event(byte bVk, byte bScan, uint dwFlags, nuint dwExtraInfo);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    internal static extern bool PostMessage(nint hWnd, uint Msg, nint wParam, nint lParam);

    /// <summary>
    /// Passes a managed word-break callback as lParam. The caller must keep that delegate
    /// referenced for as long as the control may call it, or the collector can free it.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    internal static extern nint SendMessage(nint hWnd, uint Msg, nint wParam, EditWordBreakProcHandler lParam);

    /// <summary>
    /// Same message entry point, but the returned value is marshaled back as a word-break callback
    /// delegate.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    internal static extern EditWordBreakProcHandler SendMessage(nint hWnd, uint Msg, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    internal static extern nint GetForegroundWindow();

    /// <summary>
    /// The input context is handled as an int here, and the overloads that take it use int to
    /// match.
    /// </summary>
    [DllImport("Imm32.dll")]
    internal static extern int ImmGetContext(nint hWnd);

    [DllImport("Imm32.dll")]
    internal static extern bool ImmGetOpenStatus(nint hIMC);

    [DllImport("Imm32.dll")]
    internal static extern bool ImmReleaseContext(nint hWnd, int hIMC);

    [DllImport("Imm32.dll", CharSet = CharSet.Unicode)]
    internal static extern int ImmGetCompositionStringW(int hIMC, int dwIndex, nint lpBuf, int dwBufLen);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    internal static extern nint GetKeyboardLayout(uint idThread);

    [DllImport("Imm32.dll", CharSet = CharSet.Unicode)]
    internal static extern uint ImmGetDescriptionW(nint hkl, char[] lpBuf, uint len);

    [DllImport("Imm32.dll", CharSet = CharSet.Unicode)]
    internal static extern int ImmSetCompositionStringW(int hIMC, int dwIndex, char[] lpBuf, int dwBufLen, char[] buf, int len);

    [DllImport("Imm32.dll")]
    internal static extern bool ImmGetOpenStatus(int hIMC);

    [DllImport("Imm32.dll")]
    internal static extern bool ImmSetOpenStatus(int hIMC, int on_off);

    /// <summary>
    /// Measures the text with whatever font is currently selected into the DC, so SelectObject must
    /// come first; cbString counts characters.
    /// </summary>
    [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
    internal static extern bool GetTextExtentPoint32(nint hdc, string lpString, int cbString, out System.Drawing.Size lpSize);

    [DllImport("user32.dll", SetLastError = false)]
    internal static extern bool GetWindowRect(nint hwnd, out System.Drawing.Rectangle rect);

    [DllImport("user32.dll", SetLastError = false)]
    internal static extern bool IntersectRect(out System.Drawing.Rectangle lprcDst, ref System.Drawing.Rectangle lprcSrc1, ref System.Drawing.Rectangle lprcSrc2);

    [DllImport("user32.dll")]
    internal static extern nint GetDC(nint hwnd);

    [DllImport("user32.dll", SetLastError = false)]
    internal static extern int ReleaseDC(nint hwnd, nint dc);

    /// <summary>
    /// Returns the previously selected object, which must be selected back before the font is
    /// passed to DeleteObject.
    /// </summary>
    [DllImport("gdi32.dll", SetLastError = false)]
    internal static extern nint SelectObject(nint dc, nint hfont);

    [DllImport("gdi32.dll", SetLastError = false)]
    internal static extern bool DeleteObject(nint hfont);

    /// <summary>
    /// The HookHandler must stay referenced until UnhookWindowsHookEx, since the system holds only
    /// an unmanaged pointer to it.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    internal static extern nint SetWindowsHookEx(int hookType, HookHandler hookDelegate, nint module, int threadId);

    [DllImport("user32.dll", SetLastError = true)]
    internal static extern bool UnhookWindowsHookEx(nint hook);

    [DllImport("user32.dll")]
    internal static extern nint CallNextHookEx(nint hook, int code, nint message, nint state);

    /// <summary>
    /// A negative result means the key is down, and the low bit carries the toggle state.
    /// </summary>
    [DllImport("user32.dll")]
    internal static extern short GetKeyState(int nVirtKey);

    [DllImport("user32.dll")]
    internal static extern short GetAsyncKeyState(int nVirtKey);

    /// <summary>
    /// Fills 256 entries; with sbyte a pressed key has its high bit set and so reads as negative.
    /// </summary>
    [DllImport("user32.dll", SetLastError = false)]
    internal static extern bool GetKeyboardState(sbyte[] lpKeyState);

    [DllImport("user32.dll", SetLastError = false)]
    internal static extern int GetWindowThreadProcessId(nint hWnd, out int lpdwProcessId);

    [DllImport("ntdll.dll", CharSet = CharSet.Unicode)]
    internal static extern void RtlGetVersion(ref OSVERSIONINFOEX info);

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    internal static extern nint ShellExecute(nint hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfoA")]
    internal static extern bool SystemParametersInfoA(uint uiAction, uint uiParam, out System.Drawing.Rectangle r, nint fWinIni);

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfoA")]
    internal static extern bool SystemParametersInfoA(uint uiAction, uint uiParam, out uint z, nint fWinIni);

    [DllImport("user32.dll")]
    internal static extern bool GetMonitorInfo(nint hMonitor, out MY_MONITORINFO lpmi);

    /// <summary>
    /// Because dwData is passed by ref, its address travels as the callback's data. The callback's
    /// ref parameter then points at the caller's variable, so its writes are seen after the call.
    /// </summary>
    [DllImport("user32.dll")]
    internal static extern bool EnumDisplayMonitors(nint hdc, nint lprcClip, EnumMonitorsDelegate lpfnEnum, ref int dwData);

    [DllImport("user32.dll")]
    internal static extern int GetDlgCtrlID(nint hwnd);

    /// <summary>
    /// Must be matched by timeEndPeriod with the same value.
    /// </summary>
    [DllImport("winmm.dll")]
    internal static extern int timeBeginPeriod(uint p);

    [DllImport("winmm.dll")]
    internal static extern int timeEndPeriod(uint p);
}
