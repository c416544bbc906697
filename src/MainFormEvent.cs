/*
 * Drives the typing screen from input changes and converts loaded file images to UTF-16.
 * UpdateStatus is the per-change path. It probes the IME with WaitNewIme, reads normalized input
 * via GetFromLen, and in some modes only checks pre-edit text with Count. WriteTextFrom then
 * scores new text in count mode and redraws, and WriteInfo shows speed, accuracy and time or the
 * start, miss and done messages. ErasePreEdit discards the IME composition by closing and
 * reopening the IME. ImageToWchar tries UTF-16, UTF-8, EUC-JP and then Shift_JIS.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.Threading;

namespace typingCS
{
	partial class MainForm : Form
	{
		private void WriteFromAndSetLast(string f)
		{
			// PostExist stays raised while the text is set. The caret moves to the end even when f
			// is null.
			if (f != null)
			{
				PostExist++;
				MySetWindowText(hFrom, f);
				PostExist--;
			}
			hFrom.Select(hFrom.Text.Length, 0);
		}

		private void ErasePreEditSub()
		{
			// Closing and reopening the IME discards its composition string. The indicator window
			// found by class name is kept so OnIdle hides it later.
			NativeMethods.ImmSetOpenStatus(hIMC, 0);
			NativeMethods.ImmSetOpenStatus(hIMC, 1);
			MustEraseGoogle = NativeMethods.FindWindow("GoogleJapaneseInputIndicatorWindow", null);
		}

		private void ErasePreEdit()
		{
			// Without pre-edit text there is nothing to erase. With Delay 0 a message box replaces
			// the pause; otherwise the loop runs Delay*2 steps of 50 ms while pumping events, so
			// Delay 10 gives 20 steps, about one second. AfterErase skips both.
			if (ImePreEdit() == 0)
			{
				return;
			}
			if (Delay == 0)
			{
				LastVisual = 0;
			}
			WriteInfo(0);
			if (!AfterErase)
			{
				WriteFrom(0);
				if (Delay == 0)
				{
					ErasePreEditSub();
					MsgBox1("誤入力", MessageBoxButtons.OK);
					WriteFrom(0);
					return;
				}
				DispProg = 2;
				DoEventsNest++;
				for (int i = Delay * 2; i > 0; i--)
				{
					Thread.Sleep(50);
					MyDoEvents();
				}
				DoEventsNest--;
				DispProg = 0;
				WriteFrom(0);
			}
			ErasePreEditSub();
		}

		private void OnIdle(object sender, EventArgs e)
		{
			if (MustEraseGoogle != IntPtr.Zero)
			{
				NativeMethods.ShowWindow(MustEraseGoogle, SW_HIDE);
				MustEraseGoogle = IntPtr.Zero;
			}
		}

		// 情報を出力
		private void WriteInfo(int ime)
		{
			char c;
			uint time, speed, cor, ok2, lap;
			string buf, s, t;
			// The color order matches the checks below: green message, miss or New IME notice,
			// done, not started, pending miss, then normal.
			Color color = GreenTime != 0 ? INFO_COLOR :
				LastVisual != 0 ? (NewIme == 0 ? START_COLOR : INFO_COLOR) :
				Done != 0 ? DONE_COLOR :
				StartTime == 0 ? START_COLOR :
				AfterMiss ? (Delete[(int)Eng] ? MISSD_COLOR : MISS_COLOR) :
				OK_COLOR;

			hInfo.BackColor = color;
			hInfo.ForeColor = (color == OK_COLOR && OkLevel < BLACK_LEVEL) ? Color.White : Color.Black;
			if (GreenTime != 0)
			{
				SetInfo(GreenStr, ifmode.ALWAYS_LEFT);
				// The green message holds for SAVE_HOLD ms after WriteGreen, and then normal
				// output resumes.
				if ((int)(GetTickCount() - GreenTime) > SAVE_HOLD)
				{
					GreenTime = 0;
				}
				return;
			}
			if (LastVisual != 0)
			{
				SetInfo((NewIme & 1) != 0 ? "New IME" : "誤入力", ifmode.ALWAYS_LEFT);
				if (GetTickCount() - LastVisual > VISUAL_HOLD)
				{
					NewIme = 0;
					LastVisual = 0;
				}
				return;
			}
			if (Done != 0 && StartTime == 0)
			{
				if (last.Length != 0)
				{
					SetInfo(last, ifmode.ALWAYS_LEFT);
				}
				else
				{
					SetInfo(RETRY_MSG, ifmode.ALWAYS_LEFT);
				}
				return;
			}
			c = (TextW == null) ? '\0' : TextW[PosRaw];
			// cor is progress in percent scaled by INFO_NUM. For example, with INFO_NUM 10, Pos 3
			// of Num 8 gives 375, shown as 37.5.
			cor = MyMulDiv((uint)Pos, (uint)(100 * INFO_NUM), (uint)Num);
			s = string.Format(" {0}.{1:" + INFO_STR + "}%", cor / INFO_NUM, cor % INFO_NUM);
			if (StartTime == 0)
			{
				// タイプ前
				buf = string.Format("{0}/{1}{2} {3}", Pos, Num, s, (c < 128) ? START_ENG : START_JPN);
				SetInfo(buf, ifmode.ALWAYS_LEFT);
				// Before the start, pre-edit text typed against a non-ASCII target is erased once
				// and the Japanese start hint is shown. StartProtect resets once the IME is empty.
				if (hFrom.Focused && ime != 0 && c >= 128 && !StartProtect)
				{
					StartProtect = true;
					AfterErase = true;
					ErasePreEdit();
					WriteFrom(0);
					WriteGreen(START_JPN);
				}
				if (ime == 0)
				{
					StartProtect = false;
				}
			}
			else
			{
				time = CurrTime;
				CurrTime = GetTickTime();
				// While the form is unfocused, done or disabled, StartTime moves forward by the
				// elapsed time, so the clock pauses.
				if (!hFrom.Focused || Done != 0 || DisableMode)
				{
					StartTime += CurrTime - time;
				}
				time = CurrTime - StartTime;
				Lap = time;
				// ok2 weights K2 by (K2Mode-10)/10. For example, K2Mode 15 with K2 4 adds 2 to
				// speed.
				ok2 = MyMulDiv((uint)(K2Mode - 10), K2, 10);
				speed = Ok + ok2;
				lap = MyMulDiv(speed, 300, time);
				// Accuracy is scored characters over scored characters plus misses, in percent.
				cor = MyMulDiv(speed, 100, Plus(speed, Miss));
				t = SetTimeStr(time);
				buf = $"{lap}/分{cor}%正{Ok}+{ok2}誤{Miss}{(Done != 0 ? " " : s)}{t}{(Done != 0 ? RETRY_MSG : string.Empty)}";
				if (Done != 0)
				{
					last = buf;
				}
				SetInfo(buf, Done == 0 ? ifmode.SOMETIME_LEFT : ifmode.ALWAYS_LEFT);
				// タイプ後
				if (Done2 == 0 && Done != 0 && Plus(LapSum, Lap) != 0 && OkSum + Ok != 0)
				{
					MbYesNoCancel = MessageBoxButtons.YesNo;
					// HOLD keeps the timer from asking again while the questions are up, and makes
					// Report date the result now.
					Done2 = d2mode.DONE2_HOLD;
					Report(1);
					AutoLog(NOMOVE_LOG);
					SavePos(false);
					AskSave();
					MbYesNoCancel = MessageBoxButtons.YesNoCancel;
				}
			}
		}

		private void WriteGreen(string msg)
		{
			GreenStr = msg;
			// A zero tick is bumped to 1 because GreenTime 0 means no message.
			GreenTime = GetTickCount();
			if (GreenTime == 0)
			{
				GreenTime = 1;
			}
			WriteInfo(0);
		}

		private void WriteFrom(int mode)
		{
			int i;
			// From and the input box are rebuilt with the matched prefix taken from TextW. A
			// nonzero mode appends the rest of the normalized input, skipping HeadOfs+Ofs chars.
			// Ofs is reset and PosRaw is recorded in CntPrev.
			int mat = PosRaw - Head;
			StringBuilder sb = new StringBuilder();

			for (i = 0; i < mat; i++)
			{
				sb.Append(From[i] = TextW[Head + i]);
			}
			if (mode != 0)
			{
				string dest;
				int start = HeadOfs + Ofs;
				for (int j = GetFrom(out dest) - start; i < j; i++)
				{
					sb.Append(From[i] = dest[i + start]);
				}
			}
			From[i] = '\0';
			WriteFromAndSetLast(sb.ToString());
			CntPrev = PosRaw;
			Ofs = 0;
		}

		private bool WriteTextFrom()
		{
			// m is the first unmatched index in From. With nothing typed past it, or a finished
			// run, the method only redraws and returns false.
			int m = PosRaw - Head + Ofs;
			int n = Head + FromLen;
			int j, i;
			bool b;
			bool del = Delete[(int)Eng];

			// なにかと大変なんで別にした。
			if (FromLen <= m || Done != 0)
			{
				if (!del)
				{
					AfterMiss = false;
				}
				WriteText();
				WriteFrom(0);
				return false;
			}
			// Only growth past the last seen end is scored, so deleting text does not count again.
			bool grew = (n > CntPrev || Done != 0);
			CntPrev = n;
			if (!grew)
			{
				return false;
			}
			uint time;
			// For an ASCII target the timer starts on the first typed char. For a non-ASCII target
			// only a space of either width starts it; other input is wiped and a hint shown.
			if (StartTime == 0)
			{
				i = From[m];
				j = TextW[Head + m];
				b = (i == '　');
				if (i == 0)
				{
					return false;
				}
				time = GetTickTime();
				if (j < 128)
				{
					StartTime = CurrTime = time;
				}
				else
				{
					if (i == ' ' || b)
					{
						StartTime = CurrTime = time;
					}
					else if (!AfterErase && !StartProtect)
					{
						WriteGreen(START_JPN);
					}
					WriteFrom(0);
					return false;
				}
			}
			Count(false);
			CntPrev = Head + FromLen;
			WriteText();
			// In delete mode the box is rewritten to the matched prefix, dropping wrong chars.
			// True tells UpdateStatus to rewrite the box itself.
			if (del)
			{
				WriteFrom(0);
				if (AfterMiss)
				{
					ErasePreEdit();
				}
				return false;
			}
			return true;
		}

		// 新IMEかどうか調べる
		private void WaitNewIme()
		{
			// The method returns early unless the IME is open with no composition and none of the
			// listed keys are down; an existing composition sets OldIme. Otherwise it pumps events
			// once and sets FastIme. Once OldIme is set, every later call returns early.
			SafeNewIme = 0;
			FastLevel++;
			if (EngPer >= 100) return;
			if (OsVer < WIN7) return;
			if (OldIme) return;
			if (GetKey(VK_RETURN) < 0) return;
			if (GetKey(VK_DOWN) < 0) return;
			if (GetKey(' ') < 0) return;
			if (GetKey(VK_BACK) < 0) return;
			if (GetKey(VK_CONTROL) < 0) if (GetKey('M') < 0 || GetKey('H') < 0) return;
			if (!NativeMethods.ImmGetOpenStatus(hIMC)) return;
			if (NativeMethods.ImmGetCompositionStringW(hIMC, GCS_COMPSTR, IntPtr.Zero, 0) != 0) OldIme = true;
			if (OldIme) return;

			DoEventsNest++;
			MyDoEvents();
			if (StartTime != 0 && !MultiAdv)
			{
				SafeNewIme = 1;
			}
			if (DebugMode && StartTime != 0)
			{
				NewIme = 3;
				LastVisual = GetTickCount();
				if (LastVisual == 0)
				{
					LastVisual = 1;
				}
			}
			FastIme = true;
			DoEventsNest--;
			OldIme = true;
		}

		private void UpdateStatus()
		{
			int m = Head;
			int ofs = 0;
			int i;
			int u = 0;
			int ime;
			StringBuilder sb = new StringBuilder();

			// Protect blocks updates, and an empty text has nothing to score.
			if (Protect != 0 || Num == 0)
			{
				return;
			}
			WaitNewIme();
			if (MultiAdv && SAFEMODE() != 0)
			{
				PreventScr = true;
			}
			ime = ImePreEdit();
			// テスト中のみ前編集分をなめる
			FromLen = GetFromLen(out string source, ime, true);
			for (i = 0; i < FromLen; i++)
			{
				From[i] = source[i];
			}
			// Two NULs end From because CountW may read From[i+1].
			From[FromLen] = From[FromLen + 1] = (char)0;
			// In these modes, pre-edit text is only checked. If nothing missed, the method returns
			// without redrawing.
			if (MultiAdv || SAFEMODE() != 0)
			{
				if (ime != 0)
				{
					Count(true);
					if (!AfterMiss)
					{
						return;
					}
					PreventScr = true;
				}
			}
			for (i = 0; From[i] != 0; i++)
			{
				sb.Append(From[i]);
			}
			// Work happens only when the text differs from the last pass. ofs is how far Head
			// moved during WriteTextFrom, and the box is rewritten without those chars.
			if (sb.ToString() != PrevW)
			{
				if (WriteTextFrom())
				{
					ofs = Head - m;
					u = 1;
				}
				sb = new StringBuilder();
				for (i = ofs; From[i] != 0; i++)
				{
					sb.Append(From[i]);
				}
				if (u != 0)
				{
					WriteFromAndSetLast(sb.ToString());
				}
				PrevW = sb.ToString();
			}
			if (PosRaw < NumRaw)
			{
				WriteInfo(ime);
			}
		}

		// バッファをコードごとに場合分け
		private enmode ImageToWchar(out char[] temp, ref byte[] org)
		{
			uint mod;
			uint min = 0;
			uint len = (uint)org.Length;
			uint i;
			uint c, k, j;
			uint zero = 0;
			bool utf8 = true;
			bool eucjp = false;
			bool utf8bom = false;
			bool asci = true;

			Progress("Utf16の処理", 0, 0);
			// The first two bytes, read little-endian, are compared with BOM and RBOM. A match
			// sets zero to 1 so the mark is skipped.
			if (len >= 2)
			{
				mod = (uint)(org[0] + (org[1] << 8));
			}
			else
			{
				mod = 0;
			}
			if (mod == BOM || mod == RBOM)
			{
				zero = 1;
			}
			else
			{
				// Without a mark, up to 2048 byte offsets are read as 16-bit values in search of a
				// line feed. Its byte order picks UTF-16 little- or big-endian.
				i = len / 2;
				if (i > 2048)
				{
					i = 2048;
				}
				for (k = 0; k < i; k++)
				{
					c = (uint)(org[k] + (org[k + 1] << 8));
					if (c == 0x0a)
					{
						mod = BOM;
						break;
					}
					else if (c == 0x0a00)
					{
						mod = RBOM;
						break;
					}
				}
			}
			if (mod == BOM || mod == RBOM)
			{
				if (len >= 2)
				{
					len = len / 2 - zero;
				}
				temp = new char[len];
				for (k = 0; k < len; k++)
				{
					c = (uint)(org[(k + zero) * 2] + (org[(k + zero) * 2 + 1] << 8));
					if (mod == RBOM)
					{
						// Big-endian values are byte-swapped, and NUL becomes a space.
						c = (c >> 8) | ((c & 0xff) << 8);
					}
					if (c == 0)
					{
						c = 32;
					}
					temp[k] = (char)c;
				}
				org = null;
				return (mod == RBOM) ? enmode.UTF16B : enmode.UTF16L;
			}
			Progress("Utf8のチェック", 0, 0);
			// The first pass validates UTF-8 and counts output chars in zero: one per char, two
			// above U+FFFF, none for U+FEFF. c holds the continuation bytes still expected, j the
			// code point so far, and min the largest value too small for that length.
			j = c = k = zero = 0;
			for (k = 0; k < len; k++)
			{
				mod = org[k];
				if (mod >= 128)
				{
					asci = false;
				}
				// NUL bytes become spaces in org itself, which the later passes read.
				if (mod == 0)
				{
					org[k] = 32;
					mod = 32;
				}
				if (utf8)
				{
					if (c != 0) // bunretsuchu
					{
						if ((mod & 0xc0) != 0x80)
						{
							if (utf8bom)
							{
								c = 0; // bunretsuchu kaijo
							}
							else
							{
								utf8 = false;
							}
						}
						else
						{
							j <<= 6;
							mod = mod - 128;
							j = j + mod;
							if (c == 1)
							{
								if (j <= min || (j >= 0xd800 && j < 0xe000))
								{
									if (utf8bom)
									{
										zero++;
									}
									else
									{
										utf8 = false;
									}
								}
								else if (j >= 0x100000)
								{
									if (!utf8bom)
									{
										utf8 = false;
									}
								}
								else if (j >= 65536)
								{
									zero += 2;
								}
								else if (j == 0xfeff)
								{
									// A U+FEFF decoded before any character sets utf8bom. After that,
									// invalid sequences are dropped instead of rejecting UTF-8.
									if (zero == 0)
									{
										utf8bom = true;
									}
								}
								else
								{
									zero++;
								}
							}
							c--;
						}
					}
					else if (mod < 128) // tandoku
					{
						zero++;
					}
					else if (mod < 0xc0 || mod >= 0xf8)
					{
						if (!utf8bom)
						{
							utf8 = false;
						}
					}
					else if (mod < 0xe0) // 2mojihantei
					{
						j = mod - 0xc0;
						c = 1;
						// For example, C3 A9 gives j = 3, then (3<<6)+0x29 = 0xE9. That is above
						// min 0x7f, so it counts as one char.
						min = 0x7f;
					}
					else if (mod < 0xf0) // 3mojihantei
					{
						j = mod - 0xe0;
						c = 2;
						min = 0x7ff;
					}
					else  // 4mojihantei
					{
						j = mod - 0xf0;
						c = 3;
						min = 0xffff;
					}
				} // if(utf8)
			} // for
			if (utf8) // Utf8kakuho
			{
				// The second pass fills an array sized by that count. Code points above U+FFFF
				// become surrogate pairs: U+1F600 gives 0xd800+(0xF600>>10) = 0xd83d and
				// 0xdc00+0x200 = 0xde00.
				temp = new char[zero];
				j = c = k = zero = 0;
				for (k = 0; k < len; k++)
				{
					ProgNum("Utf8からUtf16へ変換", k, len);
					mod = org[k];
					if (c != 0) // bunretsuchu
					{
						if ((mod & 0xc0) != 0x80)
						{
							if (utf8bom)
							{
								c = 0; // bunretsuchu kaijo
							}
						}
						else
						{
							j <<= 6;
							mod = mod - 128;
							j = j + mod;
							if (c == 1)
							{
								if (j <= min || (j >= 0xd800 && j < 0xe000))
								{
									if (utf8bom)
									{
										temp[zero++] = (char)j;
									}
								}
								else if (j < 0x100000)
								{
									if (j >= 65536)
									{
										temp[zero++] = (char)(0xd800 + ((j - 0x10000) >> 10));
										temp[zero++] = (char)(0xdc00 + (j & 0x3ff));
									}
									else if (j != 0xfeff)
									{
										temp[zero++] = (char)j;
									}
								}
							}
							c--;
						}
					}
					else if (mod < 128) // tandoku
					{
						temp[zero++] = (char)mod;
					}
					else if (mod >= 0xc0 && mod < 0xf8)
					{
						if (mod < 0xe0) // 2mojihantei
						{
							j = mod - 0xc0;
							c = 1;
							min = 0x7f;
						}
						else if (mod < 0xf0) // 3mojihantei
						{
							j = mod - 0xe0;
							c = 2;
							min = 0x7ff;
						}
						else  // 4mojihantei
						{
							j = mod - 0xf0;
							c = 3;
							min = 0xffff;
						}
					}
				} // for
				org = null;
				// Input where every byte is below 128 reports ASCII.
				return asci ? enmode.ASC : enmode.UTF8;
			}
			Progress("半角カナのチェック", 0, 0);
			for (k = 0; k < len; k++)
			{
				// EUC is tried only if FirstOfPairA accepts some byte. Then every high byte must
				// start a valid pair, and 0x8e must be followed by a byte from 0xa1 to 0xdf.
				if (FirstOfPairA(org[k]))
				{
					eucjp = true;
					break;
				}
			}
			Progress("Eucのチェック", 0, 0);
			if (eucjp)
			{
				for (k = 0; k < len; k++)
				{
					mod = org[k];
					if (mod >= 128)
					{
						j = (++k < len) ? org[k] : 0u;
						if (mod == 0x8e)
						{
							if (j >= 0xa1 && j <= 0xdf)
							{
								continue;
							}
							else
							{
								eucjp = false;
								break;
							}
						}
						else if (mod < 0xa1
							  || mod > 0xa8 && mod < 0xad
							  || mod > 0xad && mod < 0xb0
							  || mod > 0xf4 && mod < 0xf9
							  || mod > 0xfc
							  || j < 0xa1 || j > 0xfe
							)
						{
							eucjp = false;
							break;
						}
					}
				}
			}
			if (eucjp)
			{
				Progress("EucからUtf16へ変換", 0, 0);
				byte[] buffer_byte = new byte[len];
				for (k = 0; k < len; k++)
				{
					buffer_byte[k] = org[k];
				}
				org = null;
				temp = Encoding.GetEncoding(20932).GetChars(buffer_byte);
				return enmode.EUC;
			}
			Progress("Sjisのチェック", 0, 0);
			j = k = 0;
			// The Shift_JIS fallback compacts org in place. A lead byte not followed by a valid
			// trail byte is dropped together with that next byte, then code page 932 decodes the
			// rest.
			for (k = 0; k < len; k++)
			{
				c = org[k];
				org[j++] = (byte)c;
				if (FirstOfPairA((byte)c))
				{
					c = (++k < len) ? org[k] : 0u;
					if (SecondOfPairA((byte)c))
					{
						org[j++] = (byte)c;
					}
					else
					{
						j--;
					}
				}
			}
			Progress("SjisからUtf16へ変換", 0, 0);
			byte[] buffer = new byte[j];
			for (k = 0; k < j; k++)
			{
				buffer[k] = org[k];
			}
			org = null;
			temp = Encoding.GetEncoding(932).GetChars(buffer);
			return enmode.SJIS;
		}

		/// <summary>
		/// Returns the precomposed char whose DAKU_CONV triple lists base w and mark u. It returns
		/// 0 when u is not a voicing mark or no triple matches.
		/// </summary>
		private static char Compress(uint w, uint u)
		{
			if (u == UNI_DAKU || u == UNI_HDAK)
			{
				for (int i = 0; i < DAKU_CONV.Length; i += 3)
				{
					if (w == DAKU_CONV[i + 1] && u == DAKU_CONV[i + 2])
					{
						return DAKU_CONV[i];
					}
				}
			}
			return (char)0;
		}
	}
}
