/*
 * Starts the application only after two checks. It first exits with a message when ntdll.dll
 * exports wine_get_version. It then treats any running process whose main window title holds
 * exactly five colons as an existing instance. For such an instance it restores the window, asks
 * whether to move it, sends a private message on Yes, brings it forward and exits; otherwise it
 * runs MainForm.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

namespace typingCS
{
    static class Program
    {

        private const int SW_NORMAL = 1;
        private const uint WM_APP = 0x8000;
        /// <summary>
        /// This is offset from WM_APP so the other instance's window can tell it apart from system
        /// messages.
        /// </summary>
        private const uint WM_NO_MULTI = WM_APP + 1;
        private const uint MB_YESNO = 0x00000004;
        private const uint MB_SYSTEMMODAL = 0x00001000;
        private const int IDYES = 6;

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // EUC-JP (code page 20932) comes from this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            //detect Wine and refuse to run
            IntPtr h = NativeMethods.GetModuleHandleA(
                Encoding.UTF8.GetBytes("ntdll.dll\0")
            );
            // GetProcAddress returns zero when the export is absent, so only a nonzero result
            // stops start-up.
            h = NativeMethods.GetProcAddress(
                h, Encoding.UTF8.GetBytes("wine_get_version\0")
            );
            if (h != IntPtr.Zero) {
                NativeMethods.MessageBoxW(
                    IntPtr.Zero,
                    "Wine上では実行できません。",
                    "",
                    0
                );
                return;
            }

            IntPtr oldWindow = IntPtr.Zero;

            // The first match wins. For example, the title "a:b:c:d:e:f" counts 5 and stops the
            // scan, while 4 or 6 colons do not.
            foreach (Process p in Process.GetProcesses()) {
                string title = p.MainWindowTitle;
                int tCnt = 0;
                for (int i = 0; i < title.Length; i++) {
                    if (title[i] == ':') {
                        tCnt++;
                    }
                }

                if (tCnt == 5) {
                    oldWindow = p.MainWindowHandle;
                    break;
                }
            }

            if (oldWindow != IntPtr.Zero) {

                //restore minimized window
                NativeMethods.ShowWindow(oldWindow, SW_NORMAL);

                // MB_SYSTEMMODAL keeps the prompt above other windows. Any answer but IDYES skips
                // only the message; the window is still brought forward.
                if (NativeMethods.MessageBoxW(
                                    IntPtr.Zero,
                                    "既に起動中です。\r\n\r\n画面中央に移動しますか？",
                                    "typing",
                                    MB_YESNO | MB_SYSTEMMODAL
                ) == IDYES) {
                    // SendMessage waits until the other window has handled the message.
                    NativeMethods.SendMessage(
                        oldWindow,
                        WM_NO_MULTI,
                        IntPtr.Zero,
                        IntPtr.Zero
                    );
                }

                NativeMethods.SetForegroundWindow(oldWindow);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // This runs the message loop and returns only when MainForm closes.
            Application.Run(new MainForm());

        }

    }

}
