using System.Drawing;
namespace typingCS;
/// <summary>
/// Returning false stops the enumeration; dwData is shared by reference across all calls.
/// </summary>
public delegate bool EnumMonitorsDelegate(nint hMonitor, nint hdcMonitor, ref Rectangle lprcMonitor, ref int dwData);

public delegate nint EditWordBreakProcHandler(nint lpch, int ichCurrent, int cch, int code);

public delegate nint HookHandler(int code, nint message, nint state);
