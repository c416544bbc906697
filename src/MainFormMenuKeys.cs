/*
 * Handles the main typing form's menu commands, window messages, low-level keyboard and mouse
 * hooks and periodic timer, and copies text from the typing area into another program's window or
 * a web search. DispProg is the shared busy flag: most entry points do nothing while it is
 * nonzero, and SleepHold and Copy set it to 2 while they pump messages so nested handlers stay
 * idle. The settings dialogs copy fields into a dialog form, show it modally with TopMost cleared,
 * copy the values back on OK, and then decide whether to reread the text, redo the layout or only
 * reset the position. The static helpers DlgX, DlgY, MyDlg, MyNumDlg and OkCancel share DlgCnt and
 * TabOrder to place dialog controls in two columns, so TabOrder is reset to 0 before each dialog
 * is set up.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace typingCS
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Shows the record window with ShowRecord mode 3, only when no wait is in progress; the
		/// finally block disposes the form even if ShowRecord throws.
		/// </summary>
		private void 英文はやい順DToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (DispProg == 0u)
			{
				RecordForm recordForm = new RecordForm();
				checked
				{
					try
					{
						ShowRecord(recordForm, 3);
					}
					finally
					{
						recordForm.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// AutoLog(0) here is the same action that key 36 runs in KeyboardProc.
		/// </summary>
		private void やり直しRtHomeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!CheckIme() && DispProg == 0u)
			{
				checked
				{
					AutoLog(0);
				}
			}
		}

		/// <summary>
		/// Runs the same sequence as key 45 in KeyboardProc; SaveDone is cleared first so the check
		/// at the end can tell whether anything reported a save.
		/// </summary>
		private void 時計リセットCtInsertToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!CheckIme() && DispProg == 0u)
			{
				checked
				{
					SaveDone = 0;
					// Report(1) is tried only when Done2 is DONE2_NO, and the save steps are
					// skipped if it returns true; after that AutoLog at Pos, SavePos(false) and
					// AskSave are tried in turn, each only when the one before returned false.
					if (Done2 != d2mode.DONE2_NO || !Report(1))
					{
						if (!AutoLog(Pos) && !SavePos(false))
						{
							AskSave();
						}
					}
					// If SaveDone is still 0 after these calls, the green status line shows
					// nochange.
					if (SaveDone == 0)
					{
						WriteGreen(nochange);
					}
				}
			}
		}

		/// <summary>
		/// Back() is the same action that key 33 runs in KeyboardProc.
		/// </summary>
		private void 保存した状態BtCtrlLToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!CheckIme() && DispProg == 0u)
			{
				Back();
			}
		}

		/// <summary>
		/// Shared by the save menu item and the Ctrl key handling in KeyboardProc. It first shows a
		/// saving message, then runs the report only while Done2 is DONE2_NO, then SavePos(true),
		/// then SaveSetting only when Modify is set, and finally AutoLog(-1); if SaveDone stays 0
		/// the message is replaced by nochange.
		/// </summary>
		private void SaveAll()
		{
			checked
			{
				WriteGreen("保存中");
				SaveDone = 0;
				if (Done2 == d2mode.DONE2_NO)
				{
					Report(2);
				}
				SavePos(true);
				if (Modify)
				{
					SaveSetting();
				}
				AutoLog(-1);
				if (SaveDone == 0)
				{
					WriteGreen(nochange);
				}
			}
		}

		private void 上書き保存StCtrlSToolStripMenuItem_Click(object sender, EventArgs e)
		{
			checked
			{
				if (DispProg == 0u)
				{
					SaveAll();
				}
			}
		}

		/// <summary>
		/// Report(0) shows the current results; SetLastFocus then puts focus back on the control
		/// that last had it.
		/// </summary>
		private void 現在の成績EToolStripMenuItem_Click(object sender, EventArgs e)
		{
			checked
			{
				if (DispProg == 0u)
				{
					Report(0);
					SetLastFocus();
				}
			}
		}

		private void 終了XToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Edits the layout font. Values are copied into FontForm, and written back only on OK;
		/// TopMost is cleared while the dialog is up and set to Num == 0 whichever way it closes.
		/// </summary>
		private void 配列フォントLToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (CheckIme() || DispProg != 0u)
			{
				return;
			}
			bool sizeChanged = false;
			FontForm fontForm = new FontForm();
			checked
			{
				try
				{
					TabOrder = 0;
					// The dialog gets its own six-element copy of MsFont, so Cancel leaves MsFont
					// unchanged.
					fontForm.msfont = new bool[6];
					fontForm.lmode = true;
					fontForm.eng = Eng;
					// The index 1 + (Num != 0 ? 0 : 1) selects FontSize[1] when Num is nonzero and
					// FontSize[2] when Num is 0; the same expression is used when the size is read
					// back.
					fontForm.size = (byte)FontSize[1 + ((Num != 0) ? 0 : 1)];
					fontForm.bold = Bold[1];
					fontForm.mincho = Mincho[0] != 0;
					for (int i = 0; i < 6; i++)
					{
						fontForm.msfont[i] = MsFont[i];
					}
					TopMost = false;
					fontForm.SetDialog();
					if (fontForm.ShowDialog() == DialogResult.OK)
					{
						TopMost = Num == 0;
						// sizeChanged tells ChangeFont whether the size itself differs, not just
						// bold, mincho or the font list.
						if (FontSize[1 + ((Num != 0) ? 0 : 1)] != fontForm.size)
						{
							sizeChanged = true;
						}
						FontSize[1 + ((Num != 0) ? 0 : 1)] = fontForm.size;
						Bold[1] = fontForm.bold;
						Mincho[0] = (byte)(fontForm.mincho ? 1u : 0u);
						for (int i = 0; i < 6; i++)
						{
							MsFont[i] = fontForm.msfont[i];
						}
						ChangeFont(sizeChanged);
					}
					else
					{
						TopMost = Num == 0;
					}
					SetLastFocus();
				}
				finally
				{
					fontForm.Dispose();
				}
			}
		}

		/// <summary>
		/// Edits the text font. It works like the layout-font handler but uses FontSize[0] and
		/// Bold[0], and picks Prop and Mincho by the current Eng.
		/// </summary>
		private void 例題フォントTToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (CheckIme() || DispProg != 0u)
			{
				return;
			}
			bool sizeChanged = false;
			FontForm fontForm = new FontForm();
			checked
			{
				try
				{
					TabOrder = 0;
					fontForm.msfont = new bool[6];
					fontForm.lmode = false;
					fontForm.eng = Eng;
					fontForm.size = (byte)FontSize[0];
					fontForm.bold = Bold[0];
					fontForm.prop = Prop[(int)Eng];
					// Mincho[0] belongs to the layout font, so the text font uses Mincho[1 + Eng].
					fontForm.mincho = Mincho[1 + Eng] != 0;
					for (int i = 0; i < 6; i++)
					{
						fontForm.msfont[i] = MsFont[i];
					}
					TopMost = false;
					fontForm.SetDialog();
					if (fontForm.ShowDialog() == DialogResult.OK)
					{
						TopMost = Num == 0;
						if (FontSize[0] != fontForm.size)
						{
							sizeChanged = true;
						}
						FontSize[0] = fontForm.size;
						Bold[0] = fontForm.bold;
						Mincho[1 + Eng] = (byte)(fontForm.mincho ? 1u : 0u);
						for (int i = 0; i < 6; i++)
						{
							MsFont[i] = fontForm.msfont[i];
						}
						Prop[(int)Eng] = fontForm.prop;
						ChangeFont(sizeChanged);
					}
					else
					{
						TopMost = Num == 0;
					}
					SetLastFocus();
				}
				finally
				{
					fontForm.Dispose();
				}
			}
		}

		/// <summary>
		/// Controls are numbered by DlgCnt. The first (DlgSz + 1) / 2 go in the left column and the
		/// rest in the right column, DlgWidth further right; for example, with DlgSz 5, counts 0 to
		/// 2 are left and 3 to 4 are right.
		/// </summary>
		public static int DlgX()
		{
			checked
			{
				if (DlgCnt < (DlgSz + 1) / 2)
				{
					return DLG_MARGIN_LEFT;
				}
				return DLG_MARGIN_LEFT + DlgWidth;
			}
		}

		/// <summary>
		/// Returns the row within the column times DLG_INTERVAL below DlgBase. Example: with DlgSz
		/// 5 and DlgCnt 4, the row is 4 - 3 = 1, giving DlgBase + DLG_INTERVAL.
		/// </summary>
		public static int DlgY()
		{
			checked
			{
				if (DlgCnt < (DlgSz + 1) / 2)
				{
					return DlgBase + DlgCnt * DLG_INTERVAL;
				}
				return DlgBase + (DlgCnt - (DlgSz + 1) / 2) * DLG_INTERVAL;
			}
		}

		/// <summary>
		/// Puts a label and a combo box on one row: the label is at the column start with width
		/// DlgLabel and the combo follows it. The label sits 2 pixels lower and the combo 2 higher
		/// than the row's y; the pair uses two tab indices but only one DlgCnt row.
		/// </summary>
		public static void MyNumDlg(ComboBox idc, Label idcl)
		{
			checked
			{
				idcl.TabIndex = TabOrder++;
				idcl.Font = FontDlg;
				idcl.Left = DlgX();
				idcl.Top = DlgY() + 2;
				idcl.Width = DlgLabel;
				idcl.Height = 21;
				idc.TabIndex = TabOrder++;
				idc.Font = FontDlg;
				idc.Left = DlgX() + DlgLabel;
				idc.Top = DlgY() - 2;
				idc.Width = DlgCombo;
				idc.Height = 17;
				DlgCnt++;
			}
		}

		/// <summary>
		/// Places one checkbox the full column width on the next row and uses one tab index.
		/// </summary>
		public static void MyDlg(CheckBox idc)
		{
			checked
			{
				idc.TabIndex = TabOrder++;
				idc.Font = FontDlg;
				idc.Left = DlgX();
				idc.Top = DlgY();
				idc.Width = DlgWidth;
				idc.Height = 21;
				DlgCnt++;
			}
		}

		/// <summary>
		/// b is the y just below the last row. The dialog is two columns wide plus both margins;
		/// Cancel is right-aligned to the right margin, and OK sits one button width plus
		/// DLG_OK_BETWEEN to its left. Called after the rows, the buttons take the last tab
		/// indices.
		/// </summary>
		public static void OkCancel(Form dlg, int b, Button ok, Button cancel)
		{
			checked
			{
				int w = DLG_MARGIN_LEFT + DLG_MARGIN_RIGHT + DlgWidth * 2;
				int h = b + DLG_OK_AREA_Y;
				ok.TabIndex = TabOrder++;
				ok.Font = FontDlg;
				ok.Left = w - DLG_MARGIN_RIGHT - DLG_OK_X * 2 - DLG_OK_BETWEEN;
				ok.Top = b + 21;
				ok.Width = DLG_OK_X;
				ok.Height = DLG_OK_Y;
				cancel.TabIndex = TabOrder++;
				cancel.Font = FontDlg;
				cancel.Left = w - DLG_MARGIN_RIGHT - DLG_OK_X;
				cancel.Top = b + 21;
				cancel.Width = DLG_OK_X;
				cancel.Height = DLG_OK_Y;
				dlg.Size = new Size(w, h);
				Size size = dlg.ClientSize;
				// Resizes once more by the frame size just measured, so the client area comes out
				// exactly w by h. Example: if a 300-wide window has a 284-wide client area,
				// it becomes 316 wide.
				dlg.Size = new Size(w + w - size.Width, h + h - size.Height);
			}
		}

		/// <summary>
		/// Edits the remaining settings through EtcForm, then compares old and new values to choose
		/// between rereading the text, redoing the layout and only repositioning.
		/// </summary>
		private void その他の設定SToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (CheckIme() || DispProg != 0u)
			{
				return;
			}
			// eng keeps the language in use before the dialog; SetEng after OK may change Eng, so
			// the old-versus-new comparisons index old arrays with eng and dialog arrays with the
			// new Eng.
			int eng = Eng;
			EtcForm etcForm = new EtcForm();
			checked
			{
				try
				{
					TabOrder = 0;
					PrevShort = Short;
					etcForm.eng = Eng;
					etcForm.ratio = (byte)EngRatio;
					etcForm.hist = new byte[2];
					etcForm.hist[0] = (byte)Hist[0];
					etcForm.hist[1] = (byte)Hist[1];
					etcForm.color = OkLevel;
					etcForm.sound = Sound;
					etcForm.always = Always;
					etcForm.mem = Mem;
					etcForm.rightz = new bool[2];
					etcForm.rightz[0] = RightAlign[0];
					etcForm.rightz[1] = RightAlign[1];
					etcForm.delay = (byte)Delay;
					etcForm.kconv = KConv;
					// hBasic refreshes BsBasic so the dialog's basic flag is 1 when no target
					// window is found and 0 when one is.
					hBasic();
					etcForm.autoback = new bool[2];
					etcForm.hold = new byte[2];
					etcForm.basic = (byte)((BsBasic == 0) ? 1u : 0u);
					etcForm.autoback[0] = AutoBack[0];
					etcForm.autoback[1] = AutoBack[1];
					etcForm.hold[0] = (byte)Hold[0];
					etcForm.hold[1] = (byte)Hold[1];
					etcForm.swap = new bool[2];
					etcForm.swap[0] = Swap[0];
					etcForm.swap[1] = Swap[1];
					etcForm.morning = Morning;
					etcForm.shortz = Short;
					etcForm.exact = Exact;
					etcForm.word = new bool[2];
					etcForm.word[0] = WordWrap[0];
					etcForm.word[1] = WordWrap[1];
					etcForm.bin = Bin;
					etcForm.del = new bool[2];
					etcForm.del[0] = Delete[0];
					etcForm.del[1] = Delete[1];
					etcForm.bs = CountBS;
					etcForm.surr = Surrogate;
					etcForm.k2 = K2Mode;
					etcForm.safe = new bool[2];
					etcForm.safe[0] = SafeMode[0] != 0;
					etcForm.safe[1] = SafeMode[1] != 0;
					etcForm.multi = new byte[2];
					etcForm.multi[0] = (byte)Multi[0];
					etcForm.multi[1] = (byte)Multi[1];
					TopMost = false;
					etcForm.SetDialog();
					if (etcForm.ShowDialog() == DialogResult.OK)
					{
						TopMost = Num == 0;
						EngRatio = etcForm.ratio;
						SetEng();
						// reread is set when Eng changed, when the history length for the current
						// language differs, or when Surrogate, KConv or Short changed while
						// HavePair, HaveHanKana or HaveShort respectively holds.
						bool reread;
						// A change of history length alone only resets the position.
						if (Eng == eng && (Surrogate == etcForm.surr || !HavePair) && Hist[eng] == etcForm.hist[(int)Eng] && (KConv == etcForm.kconv || !HaveHanKana) && (Short == etcForm.shortz || !HaveShort))
						{
							reread = HavePair && Surrogate != etcForm.surr;
						}
						else
						{
							reread = true;
						}
						bool relayout;
						// relayout is set when OkLevel, Multi, the safe-mode state or Swap
						// differs, and otherwise only when WordWrap changed. The dialog's safe[0]
						// is compared when its multi for its eng is at most 1 and eng is 0,
						// otherwise safe[1]; for example, eng 0 with multi 2 compares safe[1].
						if (OkLevel == etcForm.color && Multi[eng] == etcForm.multi[(int)Eng] && (SAFEMODE() != 0) == etcForm.safe[((etcForm.multi[(int)etcForm.eng] <= 1) && (etcForm.eng == 0)) ? 0 : 1] && Swap[eng] == etcForm.swap[(int)Eng])
						{
							relayout = WordWrap[eng] != etcForm.word[(int)Eng];
						}
						else
						{
							relayout = true;
						}
						// A change to Delete for the current language clears AfterMiss and redraws
						// from the start before the new values are stored.
						if (Delete[eng] != etcForm.del[(int)etcForm.eng])
						{
							AfterMiss = false;
							WriteFrom(0);
						}
						// Computed before Hist is overwritten on the next lines.
						bool histChanged = Hist[eng] != etcForm.hist[(int)Eng];
						Hist[0] = etcForm.hist[0];
						Hist[1] = etcForm.hist[1];
						Sound = etcForm.sound;
						Always = etcForm.always;
						Mem = etcForm.mem;
						RightAlign[0] = etcForm.rightz[0];
						RightAlign[1] = etcForm.rightz[1];
						KConv = etcForm.kconv;
						AutoBack[0] = etcForm.autoback[0];
						AutoBack[1] = etcForm.autoback[1];
						Hold[0] = etcForm.hold[0];
						Hold[1] = etcForm.hold[1];
						Swap[0] = etcForm.swap[0];
						Swap[1] = etcForm.swap[1];
						Morning = etcForm.morning;
						WordWrap[0] = etcForm.word[0];
						WordWrap[1] = etcForm.word[1];
						Multi[0] = etcForm.multi[0];
						Multi[1] = etcForm.multi[1];
						// MultiEngG1 and MultiAdv are derived from the new Multi and Eng;
						// KeyboardProc reads MultiAdv for Backspace and Return handling.
						MultiEngG1 = Multi[(int)Eng] > 1;
						MultiAdv = (MultiEngG1 || Eng != 0);
						SafeMode[0] = etcForm.safe[0] ? 1 : 0;
						SafeMode[1] = etcForm.safe[1] ? 1 : 0;
						Short = etcForm.shortz;
						Delete[0] = etcForm.del[0];
						Delete[1] = etcForm.del[1];
						Exact = etcForm.exact;
						Delay = etcForm.delay;
						CountBS = etcForm.bs;
						Surrogate = etcForm.surr;
						K2Mode = etcForm.k2;
						OkLevel = etcForm.color;
						Bin = etcForm.bin;
						// ReadText runs only for reread, ChangeFont(true) for reread or relayout,
						// and SetPos(-1) with the selection cleared for any of the three flags.
						if (reread || histChanged || relayout)
						{
							if (reread || relayout)
							{
								if (reread)
								{
									ReadText(false);
								}
								ChangeFont(true);
							}
							SetPos(-1);
							hText.Select(0, 0);
						}
					}
					else
					{
						TopMost = Num == 0;
					}
					// The title and focus are refreshed on both OK and Cancel.
					SetTitle();
					SetLastFocus();
				}
				finally
				{
					etcForm.Dispose();
				}
			}
		}

		private void 初期設定に戻すToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (CheckIme())
			{
				return;
			}
			// Delete and reread are taken from the values before RegMgr resets them, so they can
			// be compared afterwards.
			bool oldDelete = Delete[(int)Eng];
			bool reread;
			// reread stays false only when Short is on (or HaveShort is false), Surrogate equals
			// OsVer >= VISTA (or HavePair is false), and KConv is on or HaveHanKana is false.
			if ((Short || !HaveShort) && ((OsVer >= VISTA) == Surrogate || !HavePair))
			{
				reread = !KConv && HaveHanKana;
			}
			else
			{
				reread = true;
			}
			// Loc is saved and written back around RegMgr, so the window position is kept through
			// the reset.
			Point loc = Loc;
			if (DispProg != 0u)
			{
				return;
			}
			PrevShort = Short;
			RegMgr(rgmode.RESET_REG);
			Loc = loc;
			SetEng();
			if (Delete[(int)Eng] != oldDelete)
			{
				AfterMiss = false;
				WriteFrom(0);
			}
			if (reread)
			{
				ReadText(false);
				SetPos(-1);
			}
			ChangeFont(true);
			SetTitle();
		}

		private void 画面の再描画_Click(object sender, EventArgs e)
		{
			if (!CheckIme())
			{
				ChangeFont(false);
			}
		}

		/// <summary>
		/// Loc follows every move of the form.
		/// </summary>
		private void MainForm_LocationChanged(object sender, EventArgs e)
		{
			Loc = Location;
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			// WM_NO_MULTI forces a full redraw through ResetDisplay and ChangeFont(true) and is
			// not passed on to the base handler.
			if (m.Msg == WM_NO_MULTI)
			{
				ResetDisplay = true;
				ChangeFont(true);
				return;
			}
			// While DoEventsNest is positive, timer messages are dropped and everything else skips
			// the handling below.
			if (DoEventsNest > 0 && m.Msg == WM_TIMER)
			{
				return;
			}
			if (DispProg != 0 || DoEventsNest > 0)
			{
				base.WndProc(ref m);
				return;
			}
			if (m.Msg == WM_APP)
			{
				// Each WM_APP handled refreshes the status and lowers PostExist by one.
				UpdateStatus();
				checked
				{
					PostExist--;
				}
				return;
			}
			// On a display change, the layout is redrawn only when neither this query nor ScrSave,
			// which the timer refreshes, reports a running screen saver; the message still goes to
			// the base handler.
			if (m.Msg == WM_DISPLAYCHANGE)
			{
				uint screenSaverRunning;
				NativeMethods.SystemParametersInfoA(SPI_GETSCREENSAVERRUNNING, 0u, out screenSaverRunning, IntPtr.Zero);
				if (screenSaverRunning == 0u && ScrSave == 0u)
				{
					ChangeFont(false);
				}
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// IsAlpha, IsKatakana and IsKanji return a width in UTF-16 units, 0 meaning no match, and
		/// SelectCopy uses them to grow a selection.
		/// </summary>
		private int IsAlpha(int p)
		{
			return CharIsInSet(TextW[p], "A-Za-zＡ-Ｚａ-ｚ") ? 1 : 0;
		}

		private int IsKatakana(int p)
		{
			return CharIsInSet(TextW[p], "ァ-ヶーｦ-ﾟ") ? 1 : 0;
		}

		/// <summary>
		/// Returns 1 for the CJK range or 々, and 2 when p is on either half of a surrogate pair
		/// whose high half is between D840 and D86B. Width 2 lets SelectCopy step back over a whole
		/// pair: on the low half at copyStart - 1, copyStart moves back 2 onto the high half.
		/// </summary>
		private int IsKanji(int p)
		{
			checked
			{
				char c = TextW[p];
				if ((c >= '\u3400' && c <= '\u9fff') || c == '々')
				{
					return 1;
				}
				if (c >= '\udc00' && c < '\ue000')
				{
					c = TextW[p - 1];
					if (c >= '\ud840' && c <= '\ud86b')
					{
						return 2;
					}
				}
				if (c >= '\ud840' && c <= '\ud86b')
				{
					c = TextW[p + 1];
					if (c >= '\udc00' && c < '\ue000')
					{
						return 2;
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Sends a synthetic key event; down_up carries the DOWN or UP flags.
		/// </summary>
		private void Keyboard(byte code, uint down_up)
		{
			NativeMethods.keybd_event(code, 0, down_up, UIntPtr.Zero);
		}

		private void KeyDownUp(byte code)
		{
			byte b = 0;
			// 66 is sent with Alt, codes from 65 to 90 with Ctrl. The modifier is pressed before
			// the key and released after it.
			if (code == 66)
			{
				b = VK_MENU;
			}
			else if (code >= 65 && code <= 90)
			{
				b = VK_CONTROL;
			}
			if (b != 0)
			{
				Keyboard(b, DOWN);
			}
			Keyboard(code, DOWN);
			Keyboard(code, UP);
			if (b != 0)
			{
				Keyboard(b, UP);
			}
			// Each key is followed by a wait: 1000 ms after Delete when BsBasic is 2, otherwise
			// 300 ms.
			Thread.Sleep((code == VK_DELETE && BsBasic == 2) ? 1000 : 300);
		}

		/// <summary>
		/// Grows the selection only when CopySize is still 0, so in Copy the first of the three
		/// tests that matches wins. It first extends backward from CopyStart, not past Head, while
		/// the character before matches, then extends forward; each loop stops once the size
		/// reaches MAX_COPY.
		/// </summary>
		private void SelectCopy(select_t func)
		{
			checked
			{
				int width;
				int size = CopySize;
				int copyStart = CopyStart;
				if (size == 0)
				{
					while (copyStart > Head && size < MAX_COPY && (width = func(copyStart - 1)) != 0)
					{
						size += width;
						copyStart -= width;
					}
					while (size < MAX_COPY && (width = func(copyStart + size)) != 0)
					{
						size += width;
					}
				}
				CopySize = size;
				CopyStart = copyStart;
			}
		}

		/// <summary>
		/// Formats the low byte as a percent escape, for example 0xE3 becomes %E3.
		/// </summary>
		public string HexStr(uint c)
		{
			c &= 0xFF;
			return "%" + "0123456789ABCDEF"[(int)(c >> 4)] + "0123456789ABCDEF"[(int)(c & 0xF)];
		}

		/// <summary>
		/// Looks up three window classes in a fixed order and sets BsBasic to 1, 2 or 3 for the
		/// first found, or 0 when none is found; it returns that window's handle or zero.
		/// </summary>
		private IntPtr hBasic()
		{
			checked
			{
				IntPtr hWnd = NativeMethods.FindWindow("BS96SE", null);
				BsBasic = 0;
				if (hWnd != IntPtr.Zero)
				{
					BsBasic = 1;
				}
				else
				{
					hWnd = NativeMethods.FindWindow("BS98JL", null);
					if (hWnd != IntPtr.Zero)
					{
						BsBasic = 2;
					}
					else
					{
						hWnd = NativeMethods.FindWindow("BS3_WNDFRAMEORVIEW", null);
						if (hWnd != IntPtr.Zero)
						{
							BsBasic = 3;
						}
					}
				}
				return hWnd;
			}
		}

		/// <summary>
		/// Waits up to Hold[x] seconds in 100 ms steps, pumping messages with DispProg set to 2 and
		/// showing the elapsed time. When another window first takes the foreground, the count
		/// restarts from zero; after that, the wait ends as soon as this window is in front again.
		/// </summary>
		private void SleepHold(int x)
		{
			checked
			{
				bool focusLeft = false;
				int secs = Hold[x];
				DispProg = 2u;
				for (int i = 0; i < secs; i++)
				{
					int j;
					for (j = 0; j < 10; j++)
					{
						WriteGreen($"待機中 {i, 2}.{j}/{secs}秒");
						Thread.Sleep(100);
						MyDoEvents();
						GreenTime = 0;
						IntPtr foregroundWindow = NativeMethods.GetForegroundWindow();
						if (focusLeft && foregroundWindow == base.Handle)
						{
							break;
						}

						if (!focusLeft && foregroundWindow != base.Handle)
						{
							j = (i = 0);
							focusLeft = true;
						}
					}
					// j below 10 means the inner loop broke because this window came back to the
					// front.
					if (j < 10)
					{
						break;
					}
				}

				DispProg = 0u;
			}
		}

		private void Copy(int num)
		{
			checked
			{
				// The start is the caret in hText, made absolute by adding Head, or PosRaw when
				// hText is not focused.
				if (hText.Focused)
				{
					CopyStart = Head + hText.SelectionStart;
				}
				else
				{
					CopyStart = PosRaw;
				}
				CopySize = 0;
				// num 9 selects a word, trying kanji, then Latin letters, then katakana; other
				// values take num characters, and a position where GetChmode is nonzero counts two
				// units.
				if (num == 9)
				{
					SelectCopy(IsKanji);
					SelectCopy(IsAlpha);
					SelectCopy(IsKatakana);
				}
				else
				{
					for (int i = 0; i < num; i++)
					{
						if (GetChmode(CopyStart + CopySize) != 0)
						{
							CopySize++;
						}

						CopySize++;
					}
				}
				// CopyStart becomes relative to Head again for the selection; later reads of TextW
				// add Head back.
				hText.Select(CopyStart -= Head, CopySize);
				IntPtr hWnd = hBasic();
				int copySize = CopySize;
				// The clipboard is filled only when a target window was found; the search branch
				// reads TextW directly.
				if (copySize != 0 && hWnd != IntPtr.Zero)
				{
					hText.Copy();
				}
				hText.Focus();
				if (copySize != 0)
				{
					if (hWnd != IntPtr.Zero)
					{
						NativeMethods.ShowWindow(hWnd, SW_SHOWNORMAL);
						IgnoreShow++;
						NativeMethods.SetForegroundWindow(hWnd);
						// Keystrokes are sent to the target window: 66 first when BsBasic is 3,
						// otherwise 84, then 65, Delete except for type 3, 86 and Return.
						KeyDownUp((BsBasic == 3) ? (byte)66 : (byte)84);
						KeyDownUp(65);
						if (BsBasic != 3)
						{
							KeyDownUp(VK_DELETE);
						}
						KeyDownUp(86);
						KeyDownUp(VK_RETURN);
						if (BsBasic == 3)
						{
							IntPtr prevDialog;
							IntPtr dialog = IntPtr.Zero;
							Thread.Sleep(500);
							// The loop runs at most twice and leaves dialog holding the second
							// child window of class #32770, or zero when there are fewer than two.
							do
							{
								prevDialog = dialog;
								dialog = NativeMethods.FindWindowEx(hWnd, prevDialog, "#32770", null);
							}
							while (prevDialog == IntPtr.Zero && dialog != IntPtr.Zero);
							IntPtr button = NativeMethods.FindWindowEx(dialog, IntPtr.Zero, "Button", "Three");
							if (NativeMethods.IsWindowVisible(button))
							{
								// Posted so this thread does not wait for the other program.
								NativeMethods.PostMessage(button, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
								KeyDownUp(VK_RETURN);
							}
						}
					}
					else
					{
						// Without a target window, the selection is percent-encoded as UTF-8 into
						// a search query and opened with ShellExecute. Every character is escaped,
						// ASCII included; for example, U+00E9 gives C0 + 3 and 80 + 0x29, so
						// %C3%A9.
						StringBuilder stringBuilder = new StringBuilder();
						stringBuilder.Append("https://google.co.jp/search?ie=utf-8&q=");
						IgnoreShow++;
						for (int j = 0; j < copySize; j++)
						{
							uint c = TextW[CopyStart + Head + j];
							if (c < 0x80u)
							{
								stringBuilder.Append(HexStr(c));
							}
							else if (c < 0x800u)
							{
								stringBuilder.Append(HexStr(0xC0u + (c >> 6)));
								stringBuilder.Append(HexStr(0x80u + (c & 0x3Fu)));
							}
							else if (c >= 0xD800u && c < 0xDC00u)
							{
								j++;
								// Since 0xD800 << 10 is 0x3600000, this equals ((hi - D800) << 10)
								// + (lo - DC00) + 0x10000. Example: D840 DC0B gives 0x2000B,
								// encoded as %F0%A0%80%8B.
								c = (c << 10) + TextW[CopyStart + Head + j] + 0x10000u - 0x3600000u - 0xDC00u;
								stringBuilder.Append(HexStr(0xF0u + (c >> 18)));
								stringBuilder.Append(HexStr(0x80u + ((c >> 12) & 0x3Fu)));
								stringBuilder.Append(HexStr(0x80u + ((c >> 6) & 0x3Fu)));
								stringBuilder.Append(HexStr(0x80u + (c & 0x3Fu)));
							}
							else
							{
								stringBuilder.Append(HexStr(0xE0u + (c >> 12)));
								stringBuilder.Append(HexStr(0x80u + ((c >> 6) & 0x3Fu)));
								stringBuilder.Append(HexStr(0x80u + (c & 0x3Fu)));
							}
						}
						NativeMethods.ShellExecute(Handle, null, stringBuilder.ToString(), null, null, SW_SHOWNORMAL);
					}
					int idx;
					// AutoBack[0] applies when a target window was found and AutoBack[1] for the
					// search.
					if (BsBasic != 0)
					{
						idx = 0;
					}
					else
					{
						idx = 1;
					}
					if (AutoBack[idx])
					{
						// In the search case, after Hold[1] the current foreground window, unless
						// it is this one, becomes the window to detach from.
						if (BsBasic == 0)
						{
							SleepHold(1);
							hWnd = NativeMethods.GetForegroundWindow();
							if (hWnd == Handle)
							{
								hWnd = IntPtr.Zero;
							}
						}
						else if (BsBasic != 3)
						{
							Thread.Sleep(400);
						}
						// In the target-window case, after Hold[0] the handle is dropped if that
						// window is no longer in front.
						if (BsBasic != 0)
						{
							SleepHold(0);
							if (hWnd != NativeMethods.GetForegroundWindow())
							{
								hWnd = IntPtr.Zero;
							}
						}
						IgnoreShow++;
						// Input is attached to the other window's thread around
						// SetForegroundWindow so this window can take the foreground, and detached
						// right after.
						if (hWnd != IntPtr.Zero)
						{
							int lpdwProcessId;
							int windowThreadProcessId = NativeMethods.GetWindowThreadProcessId(hWnd, out lpdwProcessId);
							int currentThreadId = NativeMethods.GetCurrentThreadId();
							NativeMethods.AttachThreadInput(currentThreadId, windowThreadProcessId, true);
							DispProg = 2u;
							MyDoEvents();
							DispProg = 0u;
							NativeMethods.SetForegroundWindow(Handle);
							NativeMethods.AttachThreadInput(currentThreadId, windowThreadProcessId, false);
						}
						else
						{
							NativeMethods.SetForegroundWindow(Handle);
						}
					}
					// Focus goes to hText once StartTime is set, otherwise to hFrom.
					if (StartTime != 0)
					{
						hText.Focus();
					}
					else
					{
						hFrom.Focus();
					}
				}
			}
		}

		/// <summary>
		/// Keyboard hook. It acts only when nothing is busy, code is nonnegative and not
		/// HC_NOREMOVE, bit 31 of lp is clear (a key press), and the list, text or input box has
		/// focus. Returning 1 swallows the key; anything else goes on to CallNextHookEx.
		/// </summary>
		private IntPtr KeyboardProc(int code, IntPtr wp, IntPtr lp)
		{
			checked
			{
				if (DispProg == 0 && code >= 0 && code != HC_NOREMOVE && (lp.ToInt64() & 0x80000000u) == 0 && (hList.Focused || hText.Focused || hFrom.Focused))
				{
					NativeMethods.GetKeyboardState(KeyboardState);
					// A negative GetKey value means the key is held.
					int ctrl = GetKey(VK_CONTROL);
					AfterBS2 = false;
					if (!MultiAdv || SAFEMODE() == 0)
					{
						PreventScr = false;
					}
					if (ImePreEdit() == 0)
					{
						// With Ctrl held and no IME composition, keys 83, 76 and 79 run saving,
						// redrawing and changing the text, and are swallowed.
						if ((uint)wp.ToInt32() == 83 && ctrl < 0)
						{
							SaveAll();
							return (IntPtr)1;
						}
						if ((uint)wp.ToInt32() == 76 && ctrl < 0)
						{
							ChangeFont(false);
							return (IntPtr)1;
						}
						if ((uint)wp.ToInt32() == 79 && ctrl < 0)
						{
							if (DispProg != 0)
							{
								return (IntPtr)1;
							}
							ChangeText();
							ChangeFont(false);
							EnableHide();
							return (IntPtr)1;
						}
						// Plain keys from F1 (112) to F9 (120), with no Shift, Ctrl or Alt, pass
						// their offset plus one to Copy; the ninth selects a word instead of a
						// count.
						if (Num != 0 && wp.ToInt32() >= 112 && wp.ToInt32() <= 120 && GetKey(VK_SHIFT) >= 0 && ctrl >= 0 && GetKey(VK_MENU) >= 0)
						{
							Copy(wp.ToInt32() - 112 + 1);
						}
						// Keys 36, 45 and 33 run the same actions as the menu handlers above, but
						// not while the list has focus.
						if (Num != 0 && LastFocus != hList)
						{
							if (wp.ToInt32() == 36)
							{
								AutoLog(0);
								return (IntPtr)1;
							}
							if (wp.ToInt32() == 45)
							{
								SaveDone = 0;
								if (Done2 != d2mode.DONE2_NO || !Report(1))
								{
									if (!AutoLog(Pos) && !SavePos(false))
									{
										AskSave();
									}
								}
								if (SaveDone == 0)
								{
									WriteGreen(nochange);
								}
								return (IntPtr)1;
							}
							if (wp.ToInt32() == 33)
							{
								Back();
								return (IntPtr)1;
							}
						}
					}
					// During a run in the input box, Backspace or Ctrl+72 marks AfterBS2, and
					// calls DoMissBS while an IME composition is open.
					if (Num != 0 && StartTime != 0 && LastFocus == hFrom)
					{
						if ((uint)wp.ToInt32() == VK_BACK || ((uint)wp.ToInt32() == 72 && ctrl < 0))
						{
							AfterBS2 = true;
							if (ImePreEdit() != 0)
							{
								DoMissBS();
							}
						}
						// With safe mode or MultiAdv on, these correcting keys set PreventScr; it
						// was cleared above when neither is on.
						if ((SAFEMODE() != 0 || MultiAdv) && ((uint)wp.ToInt32() == VK_BACK || wp.ToInt32() == VK_ESCAPE || ((wp.ToInt32() == 72 || (uint)wp.ToInt32() == 90u) && ctrl < 0)))
						{
							PreventScr = true;
						}
						if ((uint)wp.ToInt32() == VK_RETURN || ((uint)wp.ToInt32() == 77 && ctrl < 0))
						{
							// Return or Ctrl+77 commits the input unless the position is at the
							// end, or MultiAdv is on and an IME composition is open.
							if (PosRaw != NumRaw && (!MultiAdv || ImePreEdit() == 0))
							{
								PreventScr = false;
								WriteText();
								WriteFrom(1);
							}
						}
					}
					// Tab in the list moves focus to the input box and is swallowed.
					if (Num != 0 && (uint)wp.ToInt32() == VK_TAB && LastFocus == hList)
					{
						hFrom.Focus();
						return (IntPtr)1;
					}
					// Ctrl+77 is swallowed outside IME composition after the handling above, so
					// the focused control never receives it.
					if ((uint)wp.ToInt32() == 77 && ctrl < 0 && ImePreEdit() == 0)
					{
						return (IntPtr)1;
					}
				}
				return NativeMethods.CallNextHookEx(hKeyHook, code, wp, lp);
			}
		}

		/// <summary>
		/// Mouse hook. It records the time of every move; while the cursor is hidden, a button
		/// press or a move to any point other than Google or SavePnt shows it again. Those two
		/// points are where the timer itself puts the cursor, so the timer's moves do not count.
		/// </summary>
		private IntPtr MouseProc(int code, IntPtr wp, IntPtr lp)
		{
			checked
			{
				if (code == HC_ACTION)
				{
					if ((uint)wp.ToInt32() == WM_MOUSEMOVE)
					{
						LastMove = GetTickCount();
					}
					if (code == HC_ACTION && HideFlag)
					{
						MOUSEHOOKSTRUCT mouse = (MOUSEHOOKSTRUCT)Marshal.PtrToStructure(lp, typeof(MOUSEHOOKSTRUCT));
						if ((uint)wp.ToInt32() == WM_LBUTTONDOWN || (uint)wp.ToInt32() == WM_RBUTTONDOWN || ((Google.X != mouse.pt.X || Google.Y != mouse.pt.Y) && (SavePnt.X != mouse.pt.X || SavePnt.Y != mouse.pt.Y)))
						{
							ShowMouse();
						}
					}
				}
				return NativeMethods.CallNextHookEx(hMouseHook, code, wp, lp);
			}
		}

		private void timer1_Tick(object sender, EventArgs e)
		{
			// When Quit is set, the timer ends the 1 ms timer resolution and exits the process.
			if (Quit)
			{
				NativeMethods.timeEndPeriod(1u);
				Environment.Exit(0);
			}

			AfterErase = false;
			// The IME speed flags are reset only when no MyDoEvents loop is running.
			if (DoEventsNest == 0)
			{
				OldIme = false;
				FastLevel = 0;
				FastIme = false;
			}

			// ScrSave is refreshed on every tick; WndProc reads it on display changes.
			NativeMethods.SystemParametersInfoA(SPI_GETSCREENSAVERRUNNING, 0u, out ScrSave, IntPtr.Zero);
			if (Num == 0)
			{
				return;
			}
			CurrMouse = Cursor.Position;
			if (Always || Done != 0)
			{
				Cursor.Position = CurrMouse;
			}
			if (DispProg != 0)
			{
				return;
			}
			Control activeControl = base.ActiveControl;
			// LastFocus is updated only to one of the three typing controls, so focus on menus or
			// dialogs does not replace it.
			if (activeControl == hFrom || activeControl == hText || activeControl == hList)
			{
				LastFocus = activeControl;
			}

			int ime = ImePreEdit();
			if (OsVer >= WIN7)
			{
				// From Windows 7 on, Backspace or Ctrl+72 held while the previous tick had a
				// composition (pime > 0) counts as a miss correction in the input box; pime is
				// then updated for the next tick.
				if (StartTime != 0 && pime > 0 && activeControl == hFrom &&
					(NativeMethods.GetKeyState(VK_BACK) < 0 || (NativeMethods.GetKeyState(VK_CONTROL) < 0 && NativeMethods.GetKeyState(72) < 0)))
				{
					DoMissBS();
				}
				pime = ime;
			}

			// While the file or options menu is open and an IME composition exists, Escape is sent
			// four times.
			if ((ファイルFToolStripMenuItem.Selected || オプションOToolStripMenuItem.Selected) && ime != 0)
			{
				int i = 0;
				while (i < 4)
				{
					Keyboard(VK_ESCAPE, DOWN);
					Keyboard(VK_ESCAPE, UP);
					i++;
				}
			}

			// The cursor is hidden after MOUSE_HIDE ms without movement, only when this window is
			// in front and the cursor is inside the client area below the menu strip. SavePnt
			// keeps the position, and Google is the client point (1 + CtrlX / 2, GoogleY) in
			// screen coordinates.
			if (!HideFlag && !DisableMode && !Always && Done == 0 && base.Handle == NativeMethods.GetForegroundWindow() && GetTickCount() - LastMove > MOUSE_HIDE)
			{
				Point p = new Point(0, menuStrip1.Height);
				Point point = new Point(base.ClientSize);
				Point cursor = Cursor.Position;
				p = PointToScreen(p);
				point = PointToScreen(point);
				SavePnt = cursor;
				if (cursor.Y >= p.Y && cursor.Y < point.Y && cursor.X >= p.X && cursor.X < point.X)
				{
					HideFlag = true;
					Cursor.Hide();
					Google.X = 1 + CtrlX / 2;
					Google.Y = GoogleY;
					Google = PointToScreen(Google);
					// ime_prev starts as the opposite of ime so the next block moves the cursor at
					// once; for example, ime 0 gives ime_prev 1, and the cursor goes to SavePnt.
					ime_prev = ((ime == 0) ? 1 : 0);
				}
			}

			if (HideFlag)
			{
				// Whenever composition starts or ends, the hidden cursor jumps to Google while
				// composing and back to SavePnt after.
				if ((ime != 0) != (ime_prev != 0))
				{
					PrvPnt = ((ime != 0) ? Google : SavePnt);
					Cursor.Position = PrvPnt;
				}
				ime_prev = ime;
			}

			// The input length and the info display are refreshed on every tick that gets this
			// far.
			GetFromLen(out temp, ime, false);
			WriteInfo(ime);
		}
	}
}
