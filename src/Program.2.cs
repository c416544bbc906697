using System;
using System.Windows.Forms;

namespace typingCS {
	static class Program {
		/// <summary>
		/// Windows Forms and the shell dialogs it can open need a single-threaded apartment on the
		/// UI thread.
		/// </summary>
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
