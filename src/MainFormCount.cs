/*
 * Checks typed text in From against the target TextW one character at a time, advancing Pos,
 * PosRaw and the Ok, K2 and Miss counters. Count drives CountW over the unmatched tail. Typed
 * characters pass through PreConvUnicode. Unless Exact is set, both sides also pass through
 * Hankaku, and DoubleKana lets one voiced kana match a two-char pair on the other side. In count
 * mode From is rewritten so its matched prefix equals TextW. In check mode only Ofs records the
 * shift. GetFrom reads the input box and normalizes it, using Compress to fold pairs.
 */
using System.Windows.Forms;
using System.Media;

namespace typingCS
{
	partial class MainForm : Form
	{
		private static void MissBase()
		{
			// Counts the miss through Plus and clears bit 0 of NewIme. LastVisual is stamped so
			// WriteInfo shows the miss notice; a tick of 0 is bumped to 1 because 0 means no
			// notice is pending.
			Miss = Plus(Miss, 1);
			NewIme &= 2;
			LastVisual = GetTickCount();
			if (LastVisual == 0)
			{
				LastVisual = 1;
			}
			if (Sound)
			{
				SystemSounds.Beep.Play();
			}
		}

		private static int DoMiss()
		{
			// Only the first miss of a run counts. AfterMiss stays set until Count sees PosRaw
			// move past where it was. MISS_RET tells Count to stop scanning.
			if (!AfterMiss)
			{
				AfterMiss = true;
				AfterMissBS = true;
				MissBase();
			}
			return MISS_RET;
		}

		private static void DoMissBS()
		{
			// A backspace counts as a miss only when CountBS is on, the run is not done, and no
			// miss or backspace is already pending.
			if (!AfterMiss && !AfterBS && Done == 0 && !AfterMissBS && CountBS)
			{
				AfterBS = true;
				MissBase();
			}
		}

		private static void IncPos()
		{
			Pos++;
			AfterBS = false;
		}

		private static char PreConvUnicode(char w)
		{
			if (w == COMB_DAKU)
			{
				w = '゛';
			}
			if (w == COMB_HDAK)
			{
				w = '゜';
			}
			if (w == BULLET || w == MIDDLE_DOT)
			{
				w = '･';
			}
			if (w == WAVE_DASH)
			{
				w = '～';
			}
			if (w == MINUS_SIGN)
			{
				w = '-';
			}
			if (w == U_DAKUTEN)
			{
				w = 'ヴ';
			}
			if (w == NO_BREAK_SPACE || (w >= EN_QUAD && w <= ZERO_WIDTH_JOINER))
			{
				w = ' ';
			}
			return w;
		}

		private static char Hankaku(char w)
		{
			int i;
			char x = '\0';

			// Symbols are first mapped through the parallel SYM_TBL and HAN_TBL arrays, and the
			// result still goes through the range checks below.
			for (i = 0; i < SYM_TBL.Length; i++)
			{
				if (w == SYM_TBL[i])
				{
					break;
				}
			}
			if (i < SYM_TBL.Length)
			{
				w = HAN_TBL[i];
			}
			// 全角ASCII
			if (w >= 65281 && w <= 65374)
			{
				// Fullwidth ASCII sits at a fixed offset: for example 'Ａ' (65313) minus 65248
				// gives 65, 'A'.
				w -= (char)65248;
			}
			// 全角カタカナ
			if (w >= 12449 && w <= 12534)
			{
				// KANA_HAN holds pairs with the full-width form at odd indexes, skipping the first
				// KANA_KIGO pairs. A match is replaced by the entry just before it.
				for (i = KANA_KIGO * 2 + 1; i < KANA_HAN.Length; i += 2)
				{
					x = KANA_HAN[i];
					if (w == x)
					{
						break;
					}
				}
				if (w == x)
				{
					w = KANA_HAN[i - 1];
				}
			}
			if (w >= 9654 && w <= 9659) // U+25b6～U+25bb
			{
				w = '>';
			}
			if (w >= 9664 && w <= 9669) // U+25c0～U+25c5
			{
				w = '<';
			}
			// The triangle ranges were already turned into '>' or '<' above, so this catches only
			// the other shapes in U+25a0 to U+25c7.
			if (w >= 9632 && w <= 9671) // U+25a0～U+25c7
			{
				w = '･';
			}
			// The NUL at the end of the literal stops the scan. A hit at index i takes the ASCII
			// punctuation at the same index of the second literal.
			for (i = 0; (x = "､｡ｰ･｢｣\0"[i]) != 0; i++)
			{
				if (x == w)
				{
					break;
				}
			}
			if (x != 0)
			{
				w = ",.-/[]"[i];
			}
			return w;
		}

		private static uint DoubleKana(char w)
		{
			int i;
			char x = '\0';

			// DAKU_TBL holds triples. A match packs the next two entries, the first in the low 16
			// bits, so the result compares directly with two adjacent chars read as one uint; no
			// match gives 0.
			if (w >= 12460 && w <= 12532) // U+30ac～U+30f4
			{
				for (i = 0; i < DAKU_TBL.Length; i += 3)
				{
					x = DAKU_TBL[i];
					if (w == x)
					{
						break;
					}
				}
				if (w == x)
				{
					return DAKU_TBL[i + 1] + ((uint)DAKU_TBL[i + 2] << 16);
				}
			}
			return 0;
		}

		// 入力された文字とお題とが合っているか調べる
		private int CountW(int i, bool chk)
		{
			int j = Head + i;
			int n;
			chmode ch = GetChmode(j);
			bool mb = false;
			bool dk = false;
			char w = From[i + Ofs];
			char f = TextW[j];

			Direct = (w < 127);
			// ついでに文字の統一処理
			w = PreConvUnicode(w);
			if (!Exact)
			{
				// 全角は半角にして比較
				w = Hankaku(w);
				f = Hankaku(f);
				// dk means the typed char is one voiced kana while the target holds it as two
				// chars. mb means the reverse: the target char is voiced and the input holds two
				// chars.
				dk = ((uint)(TextW[j] + (TextW[j + 1] << 16)) == DoubleKana(w));
				mb = ((uint)(From[i + Ofs] + (From[i + 1 + Ofs] << 16)) == DoubleKana(f));
			}
			// Holding Shift while typing a space skips the current target character without adding
			// to Ok.
			Skip = (w == ' ' || w == '　') && (NativeMethods.GetKeyState(VK_SHIFT) < 0);
			// 次の文字と一致したか、SPACE除外処理
			if (w == f || Skip || dk)
			{
				// 清音で次の文字と一致したか、SPACE除外処理
				if (ch == chmode.FIRST || dk)
				{
					// FIRST marks a character spanning two target positions, so the next typed
					// char must also match TextW[j+1]. PosRaw moves by two but Pos by one.
					i++;
					if (From[i + Ofs] == TextW[j + 1] || Skip || dk)
					{
						PosRaw += 2;
						IncPos();
						// Here one typed char covered two target chars. Check mode just moves Ofs
						// back; count mode inserts a slot in From so later indexes stay aligned.
						if (Skip || dk)
						{
							if (chk) // check each
							{
								Ofs--;
							}
							else // count
							{
								for (n = ++FromLen; n > i; n--)
								{
									From[n] = From[n - 1];
								}
							}
						}
						if (w == f || dk)
						{
							Ok++;
							if (f >= 0xd840 && f <= 0xd86b)
							{
								K2++;
							}
						}
					}
					else
					{
						return DoMiss();
					}
					if (!chk) // count
					{
						From[i - 1 + Ofs] = TextW[j];
						From[i + Ofs] = TextW[j + 1];
					}
				}
				else
				{
					PosRaw++;
					// DAKU positions advance PosRaw but not Pos, so a separately stored mark is
					// not scored as a character.
					if (ch != chmode.DAKU)
					{
						IncPos();
						if (w == f)
						{
							if ((f >= 0x3400 && f <= 0x9fff) || f == 0x3005)
							{
								K2++;
							}
							if (!Skip)
							{
								Ok++;
							}
						}
					}
					if (!chk) // count
					{
						From[i + Ofs] = TextW[j];
					}
				}
			}
			// 濁点付きで次の文字と一致したか
			else if (mb)
			{
				Ok++;
				IncPos();
				PosRaw++;
				// The input used two chars for one target char. Check mode moves Ofs forward;
				// count mode closes the gap in the NUL-terminated From and shortens FromLen.
				if (chk) // check each
				{
					Ofs++;
				}
				else
				{
					FromLen--;
					for (n = i + 2; (From[n - 1] = From[n]) != 0; n++)
					{
					}
					From[i + Ofs] = TextW[j];
				}
			}
			else
			{
				return DoMiss();
			}
			return i;
		}

		private void Count(bool chk)
		{
			// Scanning starts at the first unmatched index. In count mode the pending Ofs shift is
			// applied to From first, so typed text lines up with TextW again.
			int m = PosRaw;
			int i;
			int n = PosRaw - Head;

			if (!chk) // count
			{
				// Ofsが正なら前詰め
				if (Ofs > 0)
				{
					for (i = n; (From[i] = From[i + Ofs]) != 0; i++)
					{
					}
				}
				// Ofsが負なら後詰め
				if (Ofs < 0)
				{
					for (i = FromLen - Ofs; i >= n; i--)
					{
						From[i] = From[i + Ofs];
					}
				}
				// Fromの残りを上書き
				for (i = 0; i < n; i++)
				{
					From[i] = TextW[Head + i];
				}
				FromLen -= Ofs;
				Ofs = 0;
			}
			bool am = AfterMiss;
			for (i = n; PosRaw < NumRaw && i + Ofs < FromLen; i++)
			{
				// CountW returns the last index it consumed and the loop step moves past it.
				// MISS_RET ends the scan.
				if ((i = CountW(i, chk)) == MISS_RET)
				{
					break;
				}
			}
			// Reaching the end of a non-empty target marks the run done and cuts From at the
			// matched length.
			if (Done == 0 && Num != 0 && PosRaw >= NumRaw)
			{
				i = PosRaw - Head;
				Done = 1;
				ShowMouse();
				From[i] = '\0';
			}
			// The miss flag clears only if this call advanced past the position held before it.
			if (PosRaw > m && am)
			{
				AfterMiss = false;
			}
			if (Skip || Direct)
			{
				if (!MultiAdv || SAFEMODE() == 0)
				{
					PreventScr = false;
				}
			}
		}

		private uint SpecialChar(char w)
		{
			int i;

			for (i = 0; i < SZ_SP_CHAR; i++)
			{
				if (w == SP_CHAR_W[i])
				{
					break;
				}
			}
			if (i < SZ_SP_CHAR)
			{
				return SP_CHAR_D[i];
			}
			return 0;
		}

		// 生入力を正規化し、FromWの長さを返す
		private int GetFrom(out string buf)
		{
			int i, j, n;
			char w, z;
			uint l;

			// Input is cut at 460 chars so FromW keeps room for the insertions below.
			buf = hFrom.Text;
			j = buf.Length;
			if (j > 460)
			{
				j = 460;
				buf = buf.Substring(0, 460);
			}
			for (i = 0; i < j; i++)
			{
				FromW[i] = PreConvUnicode(buf[i]);
			}
			// 結合文字と異字体を削る
			for (i = 0; i < j; i++)
			{
				// IvsLen gives how many chars after FromW[i] must be dropped. The tail shifts left
				// and the length shrinks until none remain at i.
				for (int ivs; (ivs = IvsLen(FromW[i], FromW[i + 1])) != 0; j -= ivs)
				{
					for (int k = i; k < j; k++)
					{
						FromW[k] = FromW[k + ivs];
					}
				}
			}
			// 特殊文字を置き換える
			for (i = 0; i < j; i++)
			{
				// A special character becomes two chars: the low half of SpecialChar's value
				// first, then the high half. The length is capped at 459 first so the extra char
				// fits.
				uint sp = SpecialChar(FromW[i]);
				if (sp != 0)
				{
					if (j > 459)
					{
						j = 459;
					}
					for (int k = j; k > i; k--)
					{
						FromW[k + 1] = FromW[k];
					}
					FromW[i] = (char)sp;
					FromW[++i] = (char)(sp >> 16);
					j++;
				}
			}
			// 畳み込みが行われた場合、新たな結合文字になってないか再チェック
			if (j > 0)
			{
				// Adjacent pairs are folded in place. When Compress joins w and z, the joined char
				// replaces the last kept one; otherwise z is appended. n counts the kept chars.
				n = 1;
				w = FromW[0];
				for (i = 1; i < j; i++)
				{
					z = FromW[i];
					l = Compress(w, z);
					if (l != 0)
					{
						FromW[n - 1] = (char)l;
					}
					else
					{
						FromW[n++] = z;
					}
					w = z;
				}
				j = n;
			}
			buf = new string(FromW, 0, j);
			return j;
		}

		private int GetFromLen(out string buf, int ime, bool ok)
		{
			// A miss is dropped while pre-edit text exists and no backspace after a miss is
			// pending. With ok false the text is not normalized and only its raw length is
			// returned.
			if (!AfterMissBS && ime > 0)
			{
				AfterMiss = false;
			}
			int j;
			if (ok)
			{
				j = GetFrom(out buf);
			}
			else
			{
				buf = "";
				j = hFrom.Text.Length;
			}
			// Once the text plus the pre-edit no longer reaches past PosRaw, the backspace after a
			// miss is complete.
			if (Head + j + ime <= PosRaw)
			{
				AfterMissBS = false;
			}
			return j;
		}
	}
}
