using System.Runtime.InteropServices;
using System.Drawing;
namespace typingCS;
/// <summary>
/// Returning false stops the enumeration; dwData is shared by reference across all calls.
/// </summary>
public delegate bool EnumMonitorsDelegate(nint hMonitor, nint hdcMonitor, ref Rectangle lprcMonitor, ref int dwData);

public delegate nint EditWordBreakProcHandler(nint lpch, int ichCurrent, int cch, int code);

public delegate nint HookHandler(int code, nint message, nint state);

public enum rgmode { LOAD_REG, SAVE_REG, RESET_REG }

/// <summary>
/// Indexes Bold, so TEXT_MODE must stay 0 and LIST_MODE 1.
/// </summary>
public enum ltmode { TEXT_MODE, LIST_MODE }

/// <summary>
/// The two-bit mark of each text unit: FIRST is the lead unit of a surrogate pair, SECOND its
/// trail unit, DAKU a half-width kana followed by its sound mark.
/// </summary>
public enum chmode { NORMAL, SECOND, FIRST, DAKU }

/// <summary>
/// What the mouse hook's lParam points to: the cursor in screen coordinates first.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct MOUSEHOOKSTRUCT
{
    public Point pt;

    public nint hwnd;

    public uint wHitTestCode;

    public nuint dwExtraInfo;
}

/// <summary>
/// One result as the report and the logs show it. lap counts fifths of a second (TICK_SEC), per
/// is the progress in percent times LOG_NUM.
/// </summary>
public class Data
{
    public uint ok, kanji, kanji2, ok2, lap, miss, speed, speed2, ratio_w, ratio_d, cpc_w, cpc_d, k_ratio, per_w, per_d;

    public Data(uint ok, uint k2, uint lap, uint miss, uint per)
    {
        this.ok = ok;
        kanji = k2;
        this.lap = lap;
        this.miss = miss;
        // The kanji bonus as WriteInfo computes it, e.g. K2Mode 18 and 5 kanji give 4.
        kanji2 = MainForm.MyMulDiv((uint)(MainForm.K2Mode - 10), k2, 10);
        ok2 = MainForm.Plus(ok, kanji2);
        // 300 fifths of a second make a minute.
        speed = MainForm.MyMulDiv(ok, 300, lap);
        speed2 = MainForm.MyMulDiv(ok2, 300, lap);
        uint r = MainForm.MyMulDiv(ok2, 10000, MainForm.Plus(ok2, miss));
        ratio_w = r / 100;
        ratio_d = r % 100;
        uint c = MainForm.MyMulDiv(ok2, 100 * MainForm.TICK_SEC, lap);
        cpc_w = c / 100;
        cpc_d = c % 100;
        k_ratio = MainForm.MyMulDiv(k2, 100, ok);
        per_w = per / MainForm.LOG_NUM;
        per_d = per % MainForm.LOG_NUM;
    }
}
