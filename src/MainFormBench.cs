using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;

namespace typingCS
{
	partial class MainForm : Form
	{
		/// <summary>
		/// Measures redraws per second of hText by alternating w1 and w2, which differ only in
		/// their first start characters, for one second. It then restores the exam text and the
		/// caret.
		/// </summary>
		private void Bench()
		{
			StringBuilder sb = new StringBuilder();
			string w1, w2;
			Size te = new Size();
			uint ntime;
			int i, start;

			int limit = (CtrlX - FillMargin - EDIT_X) * Multi[(int)Eng];
			OpenDC(hFontText);
			DispProg = 2;
			// When position 0 is FIRST, CountW consumes it together with the next character, so
			// both are dropped as a unit.
			start = 1 + (GetChmode(0) == chmode.FIRST ? 1 : 0);
			te.Width = 0;
			// Grows the string until the width of the part after start exceeds limit.
			for (i = 0; i < MaxEdit && i < NumRaw; i++)
			{
				sb.Append(TextW[i]);
				if (i > start)
				{
					NativeMethods.GetTextExtentPoint32(hDC, sb.ToString(start, i - start), i - start, out te);
				}
				if (limit < te.Width)
				{
					break;
				}
			}
			CloseDC();
			w1 = sb.ToString();
			w2 = sb.ToString(start, i - start);
			ntime = GetTickCount();
			i = 0;
			// Unsigned subtraction keeps the one-second window correct across a tick-count
			// wraparound.
			while (GetTickCount() - ntime < 1000)
			{
				MySetWindowText(hText, (i & 0x1) != 0 ? w1 : w2);
				MyDoEvents();
				i++;
			}
			MySetWindowText(hText, ExamW);
			WriteFrom(0);
			MsgBox1(i + "回/秒", MessageBoxButtons.OK);
			if (LastFocus == hText)
			{
				hText.Select(0, 0);
				hText.Select(PosRaw - Head, 0);
			}
			DispProg = 0;
		}
		////////////////////////////////////////////////////////////////////////////////

		private void SetInfo(string buf, ifmode alwaysleft)
		{
			Size te;
			int x, right;

			right = RightAlign[(int)Eng] ? 1 : 0;
			if (PrevRight == right && buf == prvA)
			{
				return;
			}
			prvA = buf;
			PrevRight = right;
			if (buf.Length >= MaxEdit || right == 0 || alwaysleft == ifmode.ALWAYS_LEFT)
			{
				hInfo.Text = buf;
				return;
			}
			OpenDC(hFontList);
			NativeMethods.GetTextExtentPoint32(hDC, buf, buf.Length, out te);
			CloseDC();
			// Padding is counted in FillWidth units, minus one. For example, 400 usable pixels, a
			// 100-pixel text and FillWidth 10 give 29 spaces.
			x = (CtrlX - FillMargin - EDIT_X - te.Width) / FillWidth - 1;
			if (x > 0)
			{
				buf = new string(' ', x) + buf;
			}
			hInfo.Text = buf;
		}

		private void Progress(string str, uint num, uint deno)
		{
			uint t = GetTickCount();
			if (IgnoreProg)
			{
				return;
			}
			if (StartRead == 0)
			{
				StartRead = t;
			}
			// Redraws at most once per DISP_FREQ ms; deno 0 always redraws. d is percent times 100, so
			// num 1 and deno 3 give 3333, shown as 33.33.
			if (deno == 0 || t - StartRead > DISP_FREQ)
			{
				hInfo.BackColor = INFO_COLOR;
				hInfo.ForeColor = Color.Black;
				DispProg = 1;
				StartRead = t;
				if (deno != 0)
				{
					uint d = MyMulDiv(num, 10000, deno);
					SetInfo(string.Format(str, d / 100, d % 100), ifmode.SOMETIME_LEFT);
				}
				else
				{
					SetInfo(str, ifmode.SOMETIME_LEFT);
				}
				MyDoEvents();
			}
		}

		private void ProgNum(string str, uint num, uint deno)
		{
			// Only values of num whose low 18 bits are zero (every COUNT_SIZE-th) reach Progress,
			// so per-byte loops rarely read the clock.
			if ((num & (COUNT_SIZE - 1)) == 0)
			{
				Progress(str + "({0}.{1:00}%)", num, deno);
			}
		}
	}
}
