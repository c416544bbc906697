/*
 * Builds and runs the main typing window. The constructor decodes the embedded icon, sets
 * log-number formatting from LOG_COL, finds the real OS version and turns on the default modes. It
 * then derives file paths from the executable's location, loads registry settings, creates the
 * controls and fonts, and installs keyboard and mouse hooks on the UI thread before trying the
 * settings file. Each time a menu drop-down opens, its items are enabled or disabled from the
 * session state and from which log files exist. The text-changed handlers push the held text back
 * into the boxes unless Protect is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace typingCS {
	public partial class MainForm : System.Windows.Forms.Form{

		//*****************************************************************************************//
		//*****************************************************************************************//

		char[] SP_CHAR_W = new char[SZ_SP_CHAR]{ '‼', '⁇', '⁈', '⁉' };
		/// <summary>
		/// Paired by index with SP_CHAR_W; both arrays hold SZ_SP_CHAR entries.
		/// </summary>
		uint[] SP_CHAR_D = new uint[SZ_SP_CHAR]{ 0xff01ff01, 0xff1fff1f, 0xff01ff1f, 0xff1fff01 };

		public MainForm(){
			// アイコンの読み込み
			Byte[] bytes = Convert.FromBase64String(IconData);
			using (MemoryStream mem = new MemoryStream(bytes, 0, bytes.Length)) {
				TypingIcon = new Icon(mem);
				Icon = TypingIcon;
			}
			ZeroStrW[0] = '\0';
			Application.Idle += new System.EventHandler(OnIdle);

			// Excel に依存する変数群

			if( LOG_COL == 1 ){ LOG_NUM = 10; LOG_STR = "0"; }
			else if( LOG_COL == 2 ){ LOG_NUM = 100; LOG_STR = "0#"; }
			else if( LOG_COL == 3 ){ LOG_NUM = 1000; LOG_STR = "00#"; }
			else if( LOG_COL == 4 ){ LOG_NUM = 10000; LOG_STR = "000#"; }
			else { LOG_NUM = 100000; LOG_STR = "0000#"; }
			// OsVer packs the version as major*100+minor, so 6.2 gives 602; from Windows 8 on,
			// RtlGetVersion replaces the value from Environment.OSVersion, and dwOSVersionInfoSize
			// must be set before that call.
			Version os = Environment.OSVersion.Version;
			OsVer = os.Major * 100 + os.Minor;
			if( OsVer >= WIN8 ){
				RtlInfo.dwOSVersionInfoSize = (uint)Marshal.SizeOf( RtlInfo );
				NativeMethods.RtlGetVersion( ref RtlInfo );
				OsVer = ( (int)RtlInfo.dwMajorVersion * 100 ) + (int)RtlInfo.dwMinorVersion;
			}
			KConvMode = true;
			AutoBackMode = true;
			SwapMode = true;
			MorningMode = true;
			CompactMode0 = true;
			EraseMode = true;
			MultiMode = true;
			BinMode = true;
			WordMode = true;

			Assembly Assem = Assembly.GetEntryAssembly();
			// Forward slashes are turned into backslashes before the name and default paths are
			// derived from this path.
			ExePath = Assem.Location.Replace( '/', '\\' );
			ExeName = PathToName( ExePath );

			// Each log and config path is built from the executable path plus a name or extension
			// constant.
			GetDefPath( out NormPathJ, ExePath, LOG_NAME_J );
			GetDefPath( out PartPathJ, ExePath, AUTO_NAME_J );
			GetDefPath( out NormPathE, ExePath, LOG_NAME_E );
			GetDefPath( out PartPathE, ExePath, AUTO_NAME_E );
			GetDefPath( out ConfPath, ExePath, CONF_FILE_EXT );

			SetFonFlagAndColor();

			// Uses the first UME font name when MsExist[0] is false; the size is in pixels.
			FontDlg = new Font( MsExist[0] ? MS_FONT_NAMES[0] : UME_FONT_NAMES[0], DLG_FONT_SIZE, FontStyle.Regular, GraphicsUnit.Pixel );
			hFontDlg = FontDlg.ToHfont();

			// レジストリを読む
			RegMgr( rgmode.LOAD_REG );

			// Checked after the registry load, so a stored compact state starts the form with
			// CompactMode 1.
			if( LastCompact )
				CompactMode = 1;

			// Creates hList, hText and the other controls, so it must come before any of them are
			// touched below.
			InitializeComponent();
			NativeMethods.timeBeginPeriod( 1 ); // 精度を上げる

			hList.ReadOnly = false;
			hText.ReadOnly = false;

			// 位置とサイズ
			Location = Loc;
			Size = Sz;

			// 出題用フォント．表形式生成に影響があるのでフォントが決まってから生成する．
			FontText = MyCreateFont( ltmode.TEXT_MODE );
			// メッセージ用フォント 
			FontList = MyCreateFont( ltmode.LIST_MODE );
			hFontList = FontList.ToHfont();
			hFontText = FontText.ToHfont();

			// The delegates are kept in fields so the garbage collector cannot free them while the
			// native hooks still call them.
			KeyHookDelegate = new HookHandler( KeyboardProc );
			MouseHookDelegate = new HookHandler( MouseProc );

			// 元のワードブレイクプロシージャを保存
			OldEditWordBreakProcDelegate = NativeMethods.SendMessage( hText.Handle, EM_GETWORDBREAKPROC, IntPtr.Zero, IntPtr.Zero );

			// テキストボックスのコールバック
			EditWordBreakProcDelegate = new EditWordBreakProcHandler(EditWordBreakProc);

			int pid;
			// Reading this.Handle creates the window if needed; with a null module and this thread
			// id, the hooks see input only for this UI thread.
			int tid = NativeMethods.GetWindowThreadProcessId(this.Handle, out pid);
			hKeyHook   = NativeMethods.SetWindowsHookEx(WH_KEYBOARD, KeyHookDelegate  , IntPtr.Zero, tid);
			hMouseHook = NativeMethods.SetWindowsHookEx(WH_MOUSE   , MouseHookDelegate, IntPtr.Zero, tid);

			// フォントの指定
			SetFont( hList, FontList );
			SetFont( hInfo, FontList );

			// リストに答えが出た時の色
			OK_COLOR = Color.FromArgb( OkLevel, OkLevel, OkLevel == 160 ? 164 : OkLevel );

			// カレントの IME コンテキストを取得
			hIMC = NativeMethods.ImmGetContext(this.Handle);

			// 設定ファイルのロードを試す
			if( LoadSetting() ){
				// A true result from LoadSetting only sets Quit here; the form still finishes
				// building.
				Quit = true;
			}

			EnableHide();
			// The timer starts last, after the fonts, hooks and settings are in place.
			timer1.Enabled = true;
		}

		//***********************************************************
		// --- Bench --

		void 描画性能テスト_Click(object sender, EventArgs e){
			Bench();
		}

		//********************************************************************************//
		//********************************************************************************//

		void hList_TextChanged(object sender, EventArgs e){
			if (Protect != 0) return;		// テキストボックスに対して setTextEvent を起こすのを抑止
			MySetWindowText(hList, ListW);
		}

		void hText_TextChanged(object sender, EventArgs e){
			if (Protect != 0) return;		// テキストボックスに対して setTextEvent を起こすのを抑止
			MySetWindowText(hText, ExamW);
			if (LastFocus == hText){	// カーソルの位置を復元
				// The caret is placed relative to the shown text: PosRaw 120 with Head 100 puts it
				// at offset 20.
				hText.Select(  PosRaw - Head, 0 );
			}
		}
		void OpenLog( string fname ){
			// Does nothing while DispProg is nonzero.
			if( DispProg != 0 ) return;
			// ShellExecute reports failure with a value of 32 or less; a negative result becomes a
			// large uint after the cast and so counts as success.
			if( (uint)(int)NativeMethods.ShellExecute(Handle,null,fname,null,null,SW_SHOWNORMAL) <= 32 )
				MsgBoxWarning("エクセルを起動できませんでした");
		}

		void 和文通常ログAToolStripMenuItem_Click(object sender, EventArgs e){
			OpenLog( NormPathJ );
		}

		void 和文分割ログBToolStripMenuItem_Click(object sender, EventArgs e){
			OpenLog( PartPathJ );
		}

		void 英文通常ログCToolStripMenuItem_Click(object sender, EventArgs e){
			OpenLog( NormPathE );
		}

		void 英文分割ログDToolStripMenuItem_Click(object sender, EventArgs e){
			OpenLog( PartPathE );
		}

		protected override void Dispose(bool disposing){
			if (disposing && components != null){
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		//********************************************************************************//

		void MenuControl(){
			// Runs on every drop-down open, so the states below are recomputed from the current
			// session each time.
			DisableHide();
			やり直しRtHomeToolStripMenuItem.Enabled = ( PosRaw != 0 || StartTime != 0 ) && Num != 0;
			時計リセットCtInsertToolStripMenuItem.Enabled = Modify || InitPos != Pos || StartTime != 0;
			保存した状態BtCtrlLToolStripMenuItem.Enabled = ( InitPos != Pos || StartTime != 0 ) && Num != 0;
			描画性能テスト.Enabled = ( Done != 0 || StartTime == 0 || LastFocus != hFrom ) && Num != 0 ;
			現在の成績EToolStripMenuItem.Enabled = Num != 0;
			例題フォントTToolStripMenuItem.Enabled = Num != 0;
			// RecNum indexes 0 to 3 match Japanese newest, Japanese fastest, English newest and
			// English fastest.
			和文新しい順AToolStripMenuItem.Enabled = RecNum[0] != 0;
			和文はやい順BToolStripMenuItem.Enabled = RecNum[1] != 0;
			英文新しい順CToolStripMenuItem.Enabled = RecNum[2] != 0;
			英文はやい順DToolStripMenuItem.Enabled = RecNum[3] != 0;
			// Log items are enabled only when their file exists at the moment the menu opens.
			和文通常ログAToolStripMenuItem.Enabled = File.Exists( NormPathJ );
			和文分割ログBToolStripMenuItem.Enabled = File.Exists( PartPathJ );
			英文通常ログCToolStripMenuItem.Enabled = File.Exists( NormPathE );
			英文分割ログDToolStripMenuItem.Enabled = File.Exists( PartPathE );
		}

		private void ファイルFToolStripMenuItem_DropDownOpened(object sender, EventArgs e){
			MenuControl();
		}

		private void オプションOToolStripMenuItem_DropDownOpened(object sender, EventArgs e){
			MenuControl();
		}

		private void ファイルFToolStripMenuItem_DropDownClosed(object sender, EventArgs e){
			// Alt キーを押してから Alt キーでメニューを戻ると，Alt キーを押さなかったものとして扱われ，
			// やっぱりデフォのメッセージハンドラが発動する場合があった．最後のキーが「ドロップダウン
			// メニューの開閉」だと，Alt キーを押さなかったものとして扱われるみたい．今は度合いなき間開閉
			// 中のみ適用されるようにして誤作動を抑えている
			EnableHide();
			// Restores focus to the last focused control after the menu closes.
			SetLastFocus();
		}

		private void オプションOToolStripMenuItem_DropDownClosed(object sender, System.EventArgs e){
			EnableHide();
			SetLastFocus();
		}
	}
}
