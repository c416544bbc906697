/*
 * Turns the loaded source text in Temp into the practice text in TextW, then moves through it and
 * lays out the window. MakeTextByTemp drives the conversion: GetSrc reads Temp one unit at a time,
 * and SetNext drops, merges and packs units before handing them to ShiftPool. ShiftPool passes
 * them through a three-slot delay (ZenA/HanB) into a sliding pool where repeated runs are folded,
 * and PutChar/PutWord write the result. SetPos, AutoLog, Back and SavePos move the typing position
 * and carry the running score totals between segments, the split log and the position file.
 * ReadList, SetWorkArea and SetListWindow load the list text, then size and place the window and
 * its controls on the best-matching monitor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace typingCS
{
   public partial class MainForm : Form
   {
      /// <summary>
      /// Tests whether w is in a set written like "0-9A-Z_", where a character, '-' and a character
      /// form an inclusive range and anything else matches itself. Values at or above 65536 (packed
      /// pairs) never match. The loop breaks on a hit, so i &lt; p.Length afterwards means found;
      /// e.g. w='5' with p="0-9A" breaks at i=0.
      /// </summary>
      private static bool CharIsInSet(uint w, string p)
      {
         char c, chr;
         int i;
         if (w >= 65536) return false;
         chr = (char)w;
         for (i = 0; i < p.Length; i++)
         {
            c = p[i];
            if (i < p.Length - 2 && p[i + 1] == '-')
            {
               if (chr >= c && chr <= p[i + 2]) break;
               // Skips the '-' and the range end; the loop's i++ then reaches the next entry.
               i += 2;
            }
            else if (chr == c) break;
         }
         return (i < p.Length);
      }

      /// <summary>
      /// Maps a halfwidth katakana code (U+FF61–U+FF9F) to its partner by scanning the (halfwidth,
      /// replacement) pairs in KANA_HAN; gives '\0' outside that range or when the table has no
      /// entry.
      /// </summary>
      private static char ToZenKanaW(uint w)
      {
         int i;

         if (w < 65377 || w > 65439) return '\0';
         for (i = 0; i < KANA_HAN.Length; i += 2) if (w == KANA_HAN[i]) return KANA_HAN[i + 1];
         return '\0';
      }

      /// <summary>
      /// Appends one character to TextW. CountJJ counts UTF-16 units written, CountII characters,
      /// and CountKK CJK ideographs plus U+3005. Zero and GetSrc's end markers (0xfffffc up to
      /// DUMMY_ADD) are dropped.
      /// </summary>
      private static void PutChar(uint w)
      {
         if ((w >= 0xfffffcU && w <= DUMMY_ADD) ||
            (w == 0U)) return;
         // Packed pairs keep the trail unit in the high 16 bits, so this range catches surrogate
         // pairs; with Surrogate off they become ALT_SUR_W.
         if (w >= 0xdc000000U && w < 0xe0000000U && !Surrogate) w = ALT_SUR_W;
         // A packed value is written low half first, restoring lead-then-trail order.
         if (w >= 0x10000U)
         {
            TextW[CountJJ++] = (char)(w & 0xffffU);
            TextW[CountJJ++] = (char)(w >> 16);
         }
         else
         {
            TextW[CountJJ++] = (char)w;
         }
         // Only the lead half is tested, so 0xd840–0xd86b catches supplementary ideographs from
         // U+20000 upward.
         w &= 0xffffU;
         CountII++;
         if ((w >= 0xd840 && w <= 0xd86b) || (w >= 0x3400 && w <= 0x9fff) || w == 0x3005) CountKK++;
      }

      /// <summary>
      /// Pushes w (with its halfwidth original v, or 0) through the ZenA/HanB delay into the pool,
      /// whose newest entry is ZenPool[11]. Returns true when the character entering the pool was
      /// folded into a repeat instead of getting its own entry; SetNext keeps reading until it gets
      /// false. With Short off the character is written out here at once.
      /// </summary>
      private static bool ShiftPool(uint w, uint v)
      {
         uint x;
         int i;

         // Zero, or a space just before the end of input, produces no output; otherwise KConv
         // selects the converted form, else the halfwidth original when there is one.
         if (w == 0 || ((w == UCS_20 || w == 0x3000U) && NextChar == 0)) { }
         else if (!Short) PutChar((KConv || v == 0) ? w : v);

         for (i = 2; i > 0; i--)
         {
            ZenA[i] = ZenA[i - 1];
            HanB[i] = HanB[i - 1];
         }
         ZenA[0] = w;
         HanB[0] = v;

         // LenC > 1 means a folded unit is still being swallowed: a unit of n characters swallows
         // n-1 further calls after the one that detected it.
         if (LenC > 1)
         {
            LenC--;
            return true;
         }

         LenC = 0;

         // x is the character leaving the delay, the one about to enter the pool.
         x = ZenA[2];

         if (x != 0)
         {
            // A single character is folded when the pool already ends with three copies of it, or
            // four when ALLOW_FOUR lists it; e.g. "aaaa" keeps three a's and folds the fourth.
            if (ZenPool[11] == x &&
               ZenPool[10] == x &&
               ZenPool[9] == x &&
               (ZenPool[8] == x || !CharIsInSet(x, ALLOW_FOUR)))
            {
               LenC = 1;
            }
            else
            {
               // Units of two or three: ZenA[2] and the next i-1 delayed characters are compared
               // with the last three copies of an i-character unit at the pool's end; e.g. a pool
               // ending a,b,a,b,a,b with ZenA[2]=a and ZenA[1]=b gives LenC=2.
               for (i = 2; i <= 3; i++)
               {
                  int j = 0;
                  for (; j < i; j++)
                  {
                     x = ZenA[3 - i + j];
                     if (ZenPool[11 - j] != x ||
                        ZenPool[11 - i - j] != x ||
                        ZenPool[11 - i - i - j] != x) break;
                  }
                  if (j >= i) { LenC = (uint)i; break; }
               }
            }
         }

         // A fold raises the newest entry's count and records the unit length in PoolType, from
         // which MakeTextByTemp rebuilds the full-mode length.
         if (LenC != 0)
         {
            HaveShort = true;
            CntPool[11]++;
            PoolType[11] = LenC;
            return true;
         }

         /* POOL の位置をシフト */
         for (i = 1; i < MAX_POOL; i++)
         {
            ZenPool[i - 1] = ZenPool[i];
            CntPool[i - 1] = CntPool[i];
            PoolType[i - 1] = PoolType[i];
            if (!KConv) HanPool[i - 1] = HanPool[i];
         }
         // The delayed character enters as a fresh entry with count 1 and type 0; HanPool stays
         // untouched while KConv is set.
         w = ZenA[2];
         v = HanB[2];
         PoolType[11] = LenC;
         ZenPool[11] = w;
         CntPool[11] = 1;
         if (!KConv) HanPool[11] = v;
         return false;
      }

      /// <summary>
      /// Returns the next source unit after PreConvUnicode and reports progress. The end arrives as
      /// DUMMY_ADD, then DUMMY_ADD - 2, then 0 on every later call, while EndOfFile steps 0, 2, 1.
      /// </summary>
      private uint GetSrc()
      {
         uint w;
         ProgNum("整形処理", (uint)ConvIdx, (uint)RawSize);

         if (EndOfFile == 1)
         {
            w = 0;
         }
         else if (EndOfFile != 0)
         {
            w = DUMMY_ADD - (EndOfFile--);
         }
         else
         {
            // Past the end, 0 goes to PreConvUnicode; a zero result, for this or any unit, starts
            // the end sequence.
            if (ConvIdx >= Temp.Length)
            {
               w = 0;
            }
            else
            {
               w = Temp[ConvIdx++];
            }
            w = PreConvUnicode((char)w);
            if (w == 0)
            {
               w = DUMMY_ADD;
               EndOfFile = 2;
            }
         }
         if (w >= 0xff61U && w <= 0xff9fU) HaveHanKana = true;

         return w;
      }

      /// <summary>
      /// Advances until ShiftPool takes exactly one new pool entry (returns false) or the input
      /// ends. NextChar is a one-unit lookahead, primed when nothing has been read yet.
      /// </summary>
      private void SetNext()
      {
         if (ConvIdx == 0) NextChar = GetSrc();
         for (; ; )
         {
            uint w, v, v2;
            bool alph;
            uint u;

            w = NextChar;
            if (w == 0)
            {
               ShiftPool(0, 0);
               return;
            }
            // SpecialChar may replace w and supply the following unit itself in its high 16 bits,
            // so no source read happens then.
            if ((v = SpecialChar((char)(w & 0xffff))) != 0)
            {
               w = v & 0xffff;
               NextChar = v >> 16;
            }
            else
            {
               NextChar = GetSrc();
            }
            // A KANA_DK/KANA_HD or UNI_DAKU/UNI_HDAK follower is switched to its other form
            // according to whether w is in a _ZEN or _HAN table, so follower and w match before
            // Compress.
            if (NextChar == KANA_DK && FindW((char)w, DAKU_ZEN)) NextChar = UNI_DAKU;
            if (NextChar == KANA_HD && FindW((char)w, HDAK_ZEN)) NextChar = UNI_HDAK;
            if (NextChar == UNI_DAKU && FindW((char)w, DAKU_HAN)) NextChar = KANA_DK;
            if (NextChar == UNI_HDAK && FindW((char)w, HDAK_HAN)) NextChar = KANA_HD;

            // alph is true when the last character given to ShiftPool is in ALPHA_NUM or in
            // U+00C0–U+1FFF other than × and ÷; controls and spaces survive only after such a
            // character.
            v = ZenA[0];
            alph = CharIsInSet(v, ALPHA_NUM);
            if (v >= 0xc0U && v < 0x2000U && v != 0xd7U && v != 0xf7U) alph = true;

            // A control character becomes one space after an alphanumeric and vanishes elsewhere.
            if (ControlW(w))
            {
               if (!alph) continue;
               w = UCS_20;
            }
            if (w == UCS_20 || w == 0x3000U)
            {
               if (!alph) continue;
            }
            // A space followed by a space, a control or an end marker is dropped, so a run keeps
            // only its last space: in "ab  c" only the space before c remains.
            if (w == UCS_20 || w == 0x3000U)
            {
               v = NextChar;
               if (ControlW(v) || (v >= 0xfffffcU && v <= DUMMY_ADD)) v = UCS_20;
               if (v == UCS_20) continue;
               if (v == 0x3000U) continue;
            }

            // Compress merges w with its follower into one character, so the follower is replaced
            // by a fresh read.
            if ((v = Compress(w, NextChar)) != 0)
            {
               NextChar = GetSrc();
               if (ShiftPool(v, 0)) continue;
               return;
            }

            // Variation selectors U+FE00–U+FE0F and, as surrogate pairs, U+E0100–U+E01EF are
            // dropped while their base stays.
            if (w >= 0xfe00U && w <= 0xfe0fU) continue;
            if (w == 0xdb40U && NextChar >= 0xdd00U && NextChar <= 0xddefU)
            {
               NextChar = GetSrc();
               continue;
            }

            // A matching pair is packed as lead + (trail << 16); v2 is read first because NextChar
            // must move past the trail whether or not ShiftPool folds. Unmatched lead or trail
            // units are discarded.
            if (FirstOfPairW(w))
            {
               if (SecondOfPairW((ushort)NextChar))
               {
                  v2 = GetSrc();
                  HavePair = true;
                  if (ShiftPool(w + (NextChar << 16), 0))
                  {
                     NextChar = v2;
                     continue;
                  }
                  NextChar = v2;
                  return;
               }
               NextChar = GetSrc();
               continue;
            }
            if (SecondOfPairW(w))
            {
               NextChar = GetSrc();
               continue;
            }

            // A halfwidth katakana goes in converted form, with its original units (packed with
            // the follower when Compress merges them) kept as the halfwidth value.
            u = ToZenKanaW(w);
            if ((v = u) != 0)
            {
               if ((v = Compress(v, ToZenKanaW(NextChar))) != 0)
               {
                  v2 = GetSrc();
                  if (ShiftPool(v, w + (NextChar << 16)))
                  {
                     NextChar = v2;
                     continue;
                  }
                  NextChar = v2;
                  return;
               }
               if (!ShiftPool(u, w)) break;
            }
            else if (!ShiftPool(w, 0)) break;
         }
      }

      /// <summary>
      /// Eng becomes 1 when the ASCII share EngPer reaches EngRatio; Eng indexes the per-language
      /// arrays Multi, Swap, WordWrap and JPN_ENG.
      /// </summary>
      private static void SetEng()
      {
         Eng = (EngPer >= EngRatio) ? (byte)1 : (byte)0;
         MultiEngG1 = (Multi[Eng] > 1);
         MultiAdv = MultiEngG1 || (Eng == 1);
      }

      /// <summary>
      /// Outputs the oldest pool entry in short mode. When only spaces stand between it and the end
      /// marker, nothing is written, so trailing spaces never reach TextW; in full mode ShiftPool
      /// has already written everything.
      /// </summary>
      private static void PutWord()
      {
         int i;
         for (i = 0; i < 11; i++)
         {
            if (ZenPool[i] != UCS_20 && ZenPool[i] != 0x3000U) break;
         }
         if (ZenPool[i] == DUMMY_ADD) return;

         if (Short) PutChar((KConv || HanPool[0] == 0) ? ZenPool[0] : HanPool[0]);
      }

      /// <summary>
      /// Builds TextW from Temp: it measures the ASCII share to choose Eng, then runs SetNext once
      /// per pool entry, folding units of 4–12 repeated characters in short mode. Positions are
      /// counted in both full (posfull) and short (posshort) numbering so Pos and InitPos can
      /// follow a change of Short.
      /// </summary>
      private void MakeTextByTemp()
      {
         uint wchr, w, w2;

         uint[] recent = new uint[36];
         int len, short_max, cnt, g;
         int cntraw, ascii = 0, visible = 0;
         int posfull = 0, posshort = 0;

         int i_x, i_s_k;

         int oldpos, oldinitpos;

         oldpos = Pos;
         oldinitpos = InitPos;
         EndOfFile = 0;
         HaveKanji = HaveHanKana = HaveShort = HavePair = false;
         CountKK = CountII = CountJJ = 0;
         for (cntraw = 0; cntraw < 24; cntraw++) recent[cntraw] = 0;

         Progress("英文チェック", 0, 0);

         // Visible means above U+0020 and not a trail unit; e.g. 80 ASCII among 100 visible gives
         // EngPer 80.
         for (cntraw = 0; cntraw < Temp.Length; cntraw++)
         {
            wchr = Temp[cntraw];
            if (!SecondOfPairW((ushort)wchr) && wchr > 0x20)
            {
               visible++;
               if (wchr < 128) ascii++;
            }
         }
         EngPer = (int)MyMulDiv((uint)ascii, 100, (uint)visible);
         SetEng();

         RawSize = cntraw;
         ConvIdx = 0;
         // Prefills the delay slots and pool with lookahead before the first character is handled.
         for (i_x = 0; i_x < 13; i_x++) SetNext();

         for (; ; )
         {
            bool brk;
            SetNext();

            wchr = ZenPool[0];
            if (wchr == 0) break;

            w = ZenPool[1];
            // A space directly before the end is dropped.
            if (w == 0)
            {
               if (wchr == UCS_20 || wchr == 0x3000U) continue;
            }

            len = 0;
            brk = false;
            // recent holds the last 36 short-mode characters, newest first. A unit of 4 to 12
            // characters is folded when the next copy would follow three identical copies already
            // in recent.
            for (short_max = 4; short_max <= 12; short_max++)
            {
               // recent is newest first, so i_s starts at the oldest character of the latest copy
               // and moves one slot newer for each further ZenPool entry.
               int i_s = short_max - 1;
               if (wchr != recent[i_s] ||
                  wchr != recent[i_s + short_max] ||
                  wchr != recent[i_s + short_max + short_max]) continue;
               i_s--;
               if (w != recent[i_s] ||
                  w != recent[i_s + short_max] ||
                  w != recent[i_s + short_max + short_max]) continue;

               for (i_s_k = 2; i_s_k < short_max; i_s_k++)
               {
                  w2 = ZenPool[i_s_k];
                  i_s--;
                  if (w2 != recent[i_s] ||
                     w2 != recent[i_s + short_max] ||
                     w2 != recent[i_s + short_max + short_max]) break;
               }
               if (i_s_k == short_max)
               {
                  // The first character is handled now; the other short_max-1 are consumed by the
                  // SetNext loop below.
                  len = short_max - 1;
                  brk = true;
                  HaveShort = true;
                  break;
               }
            }

            for (; ; )
            {
               // An entry with count cnt and unit length g stands for 1 + (cnt-1)*g full-mode
               // characters, e.g. g=2, cnt=3 gives 5; type 0 entries have count 1.
               cnt = (int)CntPool[0];
               g = (int)PoolType[0];
               if (g != 0) cnt = g * cnt - (g - 1);
               for (i_s_k = 0; i_s_k < cnt; i_s_k++)
               {
                  // When Short differs from PrevShort, whichever full-mode index equals Pos or
                  // InitPos is translated to the short-mode one, or the reverse, giving the values
                  // restored at the end.
                  if (Short != PrevShort)
                  {
                     if (Short)
                     {
                        if (posfull == Pos) oldpos = posshort;
                        if (posfull == InitPos) oldinitpos = posshort;
                     }
                     else
                     {
                        if (posshort == Pos) oldpos = posfull;
                        if (posshort == InitPos) oldinitpos = posfull;
                     }
                  }
                  posfull++;
               }

               if (len-- == 0) break;
               SetNext();
            }
            // A folded unit is neither output in short mode nor added to recent.
            if (brk)
            {
               if (Short) continue;
            }
            else
            {
               // ショートなし(通常)

               for (i_s_k = 35; i_s_k > 0; i_s_k--) recent[i_s_k] = recent[i_s_k - 1];
               recent[0] = wchr;
               posshort++;
            }
            PutWord();
         }
         TextW[CountJJ] = '\0';
         // K2Per is the ideograph share of the visible characters counted at the start; DataSize
         // is the length in UTF-16 units.
         K2Per = (int)MyMulDiv((uint)CountKK, 100, (uint)visible);
         HaveKanji = (CountKK == 0) ? false : true;
         DataSize = (uint)CountJJ;

         Pos = oldpos;
         InitPos = oldinitpos;
         Temp = null;
      }

      /// <summary>
      /// Leaves the caption unchanged when no text file is set; it shows the pointer width in bits
      /// and '=' in debug mode.
      /// </summary>
      private void SetTitle()
      {
         string s1 = ENCODE_NAMES[(int)EncodeMode];
         string s2 = JPN_ENG[Eng];
         if (TextPath.Length == 0) return;
         Text = string.Format("{0} ({1}:{2}:{3}:Wide:Memory:{4}#) {5} {6}",
            TextName, Num, s1, s2, IntPtr.Size * 8,
            (DebugMode) ? '=' : '-', ExeName);
      }
      private static void SetFont(Control c, Font f)
      {
         c.Font = f;
         // Both the left and right margin are set, and a zero lParam sets them to zero.
         NativeMethods.SendMessage(c.Handle, EM_SETMARGINS, (IntPtr)(EC_LEFTMARGIN | EC_RIGHTMARGIN), IntPtr.Zero);
      }

      /// <summary>
      /// Moves to character index pos and closes the running segment. pos &lt; 0 redraws at the
      /// current Pos without touching the counters; an empty text or pos at or past Num only calls
      /// EndProg. pos 0 clears the totals, and a later pos adds the segment to them once timing has
      /// started.
      /// </summary>
      private void SetPos(int pos)
      {
         int i;
         if (Num == 0 || pos >= Num)
         {
            EndProg();
            return;
         }
         AfterBS = AfterMiss = false;
         PosRaw = 0;
         PrevW = string.Empty;
         if (pos == 0)
         {
            LapSum = OkSum = K2Sum = MissSum = 0;
         }
         if (pos >= 0)
         {
            if (StartTime != 0 && pos > 0)
            {
               LapSum = Plus(LapSum, Lap);
               OkSum += Ok;
               K2Sum += K2;
               MissSum = Plus(MissSum, Miss);
            }
            StartTime = K2 = Ok = Lap = Miss = TickHigh = TickPrev = 0;
            Pos = pos;
         }
         // PosRaw turns the character index into an edit-control offset: characters whose
         // GetChmode is 2 or more take two units.
         for (i = 0; i < Pos; i++)
         {
            if ((int)GetChmode(PosRaw) >= 2) PosRaw++;
            PosRaw++;
         }
         SetFont(hText, FontText);
         SetFont(hFrom, FontText);

         PreventScr = false;
         WriteText();
         WriteFrom(0);
         CntPrev = PosRaw;
         Done = (Pos >= Num) ? 1 : 0;
         ShowMouse();
         if (pos >= 0)
         {
            LastFocus = hFrom;
            hFrom.Focus();
         }

         if (Done == 0) Done2 = d2mode.DONE2_ZERO;
         EndProg();
      }

      /// <summary>
      /// Offers to append the segment's score to the split log before moving to pos (negative means
      /// stay), then calls SetPos. Returns true only on Cancel, leaving position and scores as they
      /// were; FORCE_LOG skips the question.
      /// </summary>
      private bool AutoLog(int pos)
      {
         string s, t;
         // The last argument scales the position by 100*LOG_NUM, e.g. Pos 50 of Num 200 gives
         // 25*LOG_NUM.
         Data data = new Data(Ok, K2, Lap, Miss,
            MyMulDiv((uint)Pos, 100 * LOG_NUM, (uint)Num));
         DialogResult ans;
         bool new_;
         int delta = pos - Pos;
         int p = pos;
         if (Num == 0) return false;
         if (pos < 0)
         {
            delta = 0;
            p = Pos;
         }
         if (delta != 0)
         {
            t = delta + " 文字移動します\n\n";
         }
         else t = "";
         // With nothing typed, or a finished run already logged (Done 2), only a move needs
         // confirming.
         if (Ok == 0 || Lap == 0 || Done == 2)
         {
            if (delta != 0 && MsgBox1(t + "よろしいですか？", MessageBoxButtons.OKCancel) == DialogResult.Cancel) return true;
            SetPos(p);
            return false;
         }

         GetDefPath(out s, ExePath, Eng != 0 ? AUTO_NAME_E : AUTO_NAME_J);
         // CheckFile is true when the log file does not exist yet, choosing "create" over "append"
         // wording.
         new_ = CheckFile(s);

         t += "漢字倍率" + K2Str() + "\n速度\t" + data.speed2 + "/分\n"+
            "正打数\t" + data.ok2 + "字:内漢字加算" + data.kanji2 +
            "\n\nこの成績を分割ログ\n" + s + "\n";
         if (new_) t += "を作成"; else t += "に追加";
         t += "して記録しますか？";
         if (pos != FORCE_LOG)
            ans = MsgBox1(t, MbYesNoCancel);
         else
            ans = DialogResult.Yes;

         if (ans == DialogResult.Cancel) return true;
         if (ans == DialogResult.No)
         {
            SetPos(p);
            return false;
         }

         // A finished run becomes Done 2 so it is not logged again.
         if (Done == 1) Done = 2;
         if (Done == 0) GetToday();
         if (AppendLog(s, new_, data)) WriteInfo(0);
         SetPos(p);
         return false;
      }

      /// <summary>
      /// Returns to InitPos, the saved position, offering to log first; unless cancelled, the
      /// totals go back to the values saved with it.
      /// </summary>
      private void Back()
      {
         if (Pos != InitPos || StartTime != 0)
         {
            if (AutoLog(InitPos)) return;
            OkSum = InitOk;
            K2Sum = InitK2;
            LapSum = InitLap;
            MissSum = InitMiss;
         }
      }

      /// <summary>
      /// Keeps the position file in step with Pos and returns true only on Cancel. An existing file
      /// is offered for deletion when Pos is 0 or at the end; otherwise the position is written
      /// with totals including the running segment, and the Init values take those totals for Back.
      /// force answers Yes to each question.
      /// </summary>
      private bool SavePos(bool force)
      {
         System.IO.StreamWriter sw = null;
         DialogResult ans;
         if (Num == 0) return false;
         InitPosOld = InitPos;

         /* ポジションファイルが存在している */

         if (PosPath.Length != 0 && !CheckFile(PosPath))
         {
            /* ポジションが０か終了状態なら存在しているが不要 */

            if (Pos == 0 || Pos >= Num)
            {
               // ask del

               if (force) ans = DialogResult.Yes;
               else ans = MsgBox2(FileNameOrPath(PosPath), "は前回の途中経過の記録でもう不要です。削除しますか？", MbYesNoCancel);

               if (ans == DialogResult.Cancel) return true;
               if (ans == DialogResult.Yes)
               {
                  InitPosOld = InitPos = 0;
                  try { System.IO.File.Delete(PosPath); } catch (Exception) { }
                  SaveDone = 1;
               }
               return false;
            }
         }
         // Nothing is saved without a path, at the start or end, or when Pos is already the saved
         // one.
         if (PosPath.Length == 0 || Pos == 0 || InitPos == Pos || Pos >= Num) return false;

         if (force) ans = DialogResult.Yes;
         else ans = MsgBox2(FileNameOrPath(PosPath), CheckFile(PosPath) ?
            "を作成して現在の途中経過を記録しますか？" : "に現在の途中経過を上書きしますか？", MbYesNoCancel);

         if (ans == DialogResult.Cancel) return true;
         if (ans != DialogResult.Yes) return false;
         try
         {
            sw = new System.IO.StreamWriter(PosPath, false, new System.Text.UTF8Encoding(false));
         }
         catch (Exception) { sw = null; }

         if (sw == null) return false;

         uint ok2 = OkSum + Ok;
         uint k2_2 = K2Sum + K2;
         uint lap2 = LapSum + Lap;
         uint miss2 = MissSum + Miss;
         // '@' marks a position saved in short mode, whose numbering differs from full mode.
         sw.Write(PosFmt, Pos, Short ? '@' : ' ', ok2, lap2, miss2, k2_2);
         InitPosOld = InitPos = Pos;
         InitOk = ok2;
         InitK2 = k2_2;
         InitLap = lap2;
         InitMiss = miss2;

         sw.Close();
         SaveDone = 1;

         return false;
      }

      /// <summary>
      /// Reads up to 8190 bytes of ListPath into List through ImageToWchar with progress
      /// suppressed, turning lone LF or lone CR into CRLF, e.g. "a\nb\rc" becomes "a\r\nb\r\nc".
      /// Returns true, with an empty list, when the file cannot be opened.
      /// </summary>
      private bool ReadList()
      {
         System.IO.FileInfo a = new System.IO.FileInfo(ListPath);
         long size = a.Exists ? a.Length : 0;
         int size0;
         char[] text;
         if (size > 8190) size0 = 8190; else size0 = (int)size;
         byte[] buf = new byte[size0];
         int i, j;
         char w;
         System.IO.FileStream sr = null;

         try { sr = new System.IO.FileStream(ListPath, System.IO.FileMode.Open, System.IO.FileAccess.Read); }
         catch (Exception) { sr = null; }
         if (sr == null)
         {
            List[0] = '\0';
            ListLen = 0;
            return true;
         }
         sr.Read(buf, 0, size0);
         sr.Close();

         IgnoreProg = true;
         ImageToWchar(out text, ref buf);
         IgnoreProg = false;

         for (i = j = 0; i < text.Length; i++)
         {
            w = text[i];
            if (w == LF)
            {
               if (i == 0 || text[i - 1] != CR) List[j++] = CR;
            }
            List[j++] = w;
            if (w == CR)
            {
               if (i + 1 == text.Length || text[i + 1] != LF) List[j++] = LF;
            }
         }
         ListLen = j;

         return false;
      }

      private static bool MonitorEnumProc0(IntPtr hMonitor, IntPtr hdcMonitor, ref Rectangle lprcMonitor, ref int num)
      {
         num++;
         return true;
      }

      /// <summary>
      /// Keeps in WorkArea the work area of the monitor that overlaps MainRect most. These
      /// Rectangles hold RECT values, so Width and Height are really the right and bottom edges,
      /// which is why the area subtracts Left and Top.
      /// </summary>
      private static bool MonitorEnumProc1(IntPtr hMonitor, IntPtr hdcMonitor, ref Rectangle lprcMonitor, ref int max)
      {
         MY_MONITORINFO info = default;
         Rectangle work = default, overlap = default;
         int area;

         // 40 bytes is the size of MONITORINFO.
         info.cbSize = 40;
         NativeMethods.GetMonitorInfo(hMonitor, out info);
         NativeMethods.IntersectRect(out work, ref info.rcMonitor, ref info.rcWork);
         NativeMethods.IntersectRect(out overlap, ref work, ref MainRect);
         area = (overlap.Width - overlap.Left) * (overlap.Height - overlap.Top);
         if (area > max)
         {
            WorkArea = work;
            max = area;
         }
         return true;
      }

      /// <summary>
      /// Sets WorkArea to the primary work area or, with several monitors and ResetDisplay off, to
      /// the one the window overlaps most, then converts it from RECT edges to an ordinary
      /// Rectangle.
      /// </summary>
      private void SetWorkArea()
      {
         NativeMethods.SystemParametersInfoA(SPI_GETWORKAREA, 0, out WorkArea, IntPtr.Zero);
         MainRect = new Rectangle(Location.X, Location.Y, Location.X + Width, Location.Y + Height);
         if (!ResetDisplay)
         {
            int num = 0;
            // Holding the delegates in fields keeps them reachable while native code calls them.
            MonitorEnumDelegate0 = MonitorEnumProc0;
            MonitorEnumDelegate1 = MonitorEnumProc1;
            NativeMethods.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, MonitorEnumDelegate0, ref num);
            if (num > 1)
            {
               int max = 0;
               NativeMethods.EnumDisplayMonitors(IntPtr.Zero, (IntPtr)0, MonitorEnumDelegate1, ref max);
            }
         }
         WorkArea = new Rectangle(WorkArea.Left, WorkArea.Top,
           WorkArea.Width - WorkArea.Left, WorkArea.Height - WorkArea.Top);
      }

      /// <summary>
      /// Word-break callback that calls no character a delimiter and answers break searches with
      /// the current index, so lines may wrap between any two characters.
      /// </summary>
      private IntPtr EditWordBreakProc(IntPtr lpch, int ichCurrent, int cch, int code)
      {
         return (IntPtr)((code == WB_ISDELIMITER) ? 0 : ichCurrent);
      }


      private void SetMultiEdit()
      {
         if (PrevMulti != MultiEngG1)
         {
            PrevMulti = MultiEngG1;
            if (PrevMulti)
            {
               hText.Multiline = true;
               hFrom.Multiline = true;
            }
            else
            {
               hText.Multiline = false;
               hFrom.Multiline = false;
            }
         }
      }

      /// <summary>
      /// Stacks h below the previous control at width CtrlX and height y with a one-pixel gap;
      /// GoogleY records the vertical middle of hList.
      /// </summary>
      private void MyMove(Control h, int y)
      {
         if (h == hList) GoogleY = PositionY + (y >> 1);
         h.Left = 1;
         h.Top = PositionY;
         h.Width = CtrlX;
         h.Height = y;
         h.Visible = true;
         PositionY += 1 + y;
      }

      /// <summary>
      /// Sizes and places the window: measures the widest and tallest list line, steps the text
      /// font down FONT_SIZE_TBL until the window fits the work area's height, clamps the size,
      /// puts the window centred or at Loc inside the work area, and stacks the controls by
      /// CompactMode and Swap[Eng].
      /// </summary>
      private void SetListWindow(bool center)
      {
         int i, i_y, pos, x;
         bool plus;
         int DEF_HX2 = FontSize[1 + (CompactMode != 0 ? 1 : 0)];
         int ty = DEF_HX2 - 2;
         int list_num = 0;
         int list_len = 0;
         int ww, h;
         Size size2;
         if (CompactMode == 1)
         {
            xsave = Loc.X;
            ysave = Loc.Y;
         }
         if (Loc.X == -1 && Loc.Y == -1) ResetDisplay = true;

         OpenDC(hFontList);
         NativeMethods.GetTextExtentPoint32(hDC, " ", 1, out size2);
         FillWidth = size2.Width;
         BackColor = OK_COLOR;
         CtrlX = 0;

         plus = false;
         // A missing final CRLF is appended so the loop also measures the last line.
         if ((i = ListLen) == 0 || List[i - 1] != LF)
         {
            List[i] = CR;
            List[i + 1] = LF;
            ListLen += 2;
            plus = true;
         }
         for (i = 0; i < ListLen; i++)
         {
            if (List[i] == CR)
            {
               // list_len is where the current line starts; each CR ends a line and the next
               // begins after the CRLF.
               if (i > list_len)
               {
                  NativeMethods.GetTextExtentPoint32(hDC, new string(List, list_len, i - list_len), i - list_len, out size2);
                  if (size2.Width > CtrlX) CtrlX = size2.Width;
                  if (size2.Height > ty) ty = size2.Height;
               }
               list_len = i + 2;
               list_num++;
            }
         }

         CloseDC();

         if (ListLen > 1 || List[ListLen - 2] == CR)
         {
            ListLen -= 2;
         }
         if (list_num < 1) list_num = 1; else if (list_num > MAX_HY) list_num = MAX_HY;
         ListY = ty * list_num + EDIT_Y;
         CtrlX += EDIT_X;

         NativeMethods.SendMessage(hList.Handle, EM_SETMARGINS, (IntPtr)(EC_LEFTMARGIN | EC_RIGHTMARGIN), IntPtr.Zero);
         NativeMethods.SendMessage(hInfo.Handle, EM_SETMARGINS, (IntPtr)(EC_LEFTMARGIN | EC_RIGHTMARGIN), IntPtr.Zero);

         FillMargin = 0;
         CtrlX += FillMargin;

         x = EDIT_X + FillMargin;
         pos = DEF_HX2 + (Bold[1] ? 1 : 0);

         SetWorkArea();
         int form_x, form_y;

         form_x = Size.Width - ClientSize.Width + 1 + 1;

         hText.Font = SystemFonts.DefaultFont;
         hFrom.Font = SystemFonts.DefaultFont;
         int size;
         // i_y stops at the first size above FontSize[0], and the loop tries the size before it
         // and then smaller ones; e.g. with 8,10,12,14 and 12 it tries 12, then 10 and 8 while the
         // window is too tall.
         for (i_y = 1; i_y < FONT_SIZE_TBL.Length; i_y++) if (FONT_SIZE_TBL[i_y] > FontSize[0]) break;
         do
         {
            size = FONT_SIZE_TBL[--i_y];

            FontSize[0] = size;
            FontText.Dispose();
            NativeMethods.DeleteObject(hFontText);
            FontText = MyCreateFont(ltmode.TEXT_MODE);
            hFontText = FontText.ToHfont();
            OpenDC(hFontText);

            NativeMethods.GetTextExtentPoint32(hDC, "#", 1, out size2);
            // Text box height is one glyph height times the line count Multi[Eng].
            size = size2.Height * Multi[Eng];

            CloseDC();

            form_y = Size.Height - ClientSize.Height + menuStrip1.Height + 1 + 1;
            // Compact mode 0 adds the two text boxes; modes up to 1 add the info box.
            if (CompactMode == 0) form_y += size * 2 + 14 + 2;
            if (CompactMode <= 1) form_y += DEF_HX2 + INFO_Y + 1;

         } while (i_y > 0 && (WorkArea.Height - form_y < DEF_HX2 + 7));

         int w2;

         // Width stays between MIN_HX and MAX_HX characters of the list font and within the work
         // area.
         if (CtrlX < (w2 = MIN_HX * pos + x)) CtrlX = w2;
         if (CtrlX > (w2 = MAX_HX * pos + x)) CtrlX = w2;
         if (CtrlX > (w2 = WorkArea.Width - form_x)) CtrlX = w2;
         if (ListY > (w2 = WorkArea.Height - form_y)) ListY = w2;

         WindowX = CtrlX + form_x;
         WindowY = ListY + form_y;
         LimitX = CtrlX * 3 / 4;

         // Compact mode 2 returns to the location saved on entering mode 1 if the window has not
         // moved since.
         if (CompactMode == 2 && xnew == Loc.X && ynew == Loc.Y)
         {
            Loc.X = xsave;
            Loc.Y = ysave;
         }
         if ((Mem || !center) && !ResetDisplay)
         {
            ww = Loc.X;
            h = Loc.Y;
         }
         else
         {
            ww = (WorkArea.Width - WindowX) / 2 + WorkArea.Left;
            h = (WorkArea.Height - WindowY) / 4 + WorkArea.Top;
         }

         // Right and bottom are clamped before left and top, so an oversized window keeps its
         // top-left corner on screen.
         if (ww + WindowX > WorkArea.Right) ww = WorkArea.Right - WindowX;
         if (h + WindowY > WorkArea.Bottom) h = WorkArea.Bottom - WindowY;
         if (ww < WorkArea.Left) ww = WorkArea.Left;
         if (h < WorkArea.Top) h = WorkArea.Top;

         Size = new Size(WindowX, WindowY);
         Loc.X = ww;
         Loc.Y = h;
         Location = Loc;
         if (CompactMode == 1 && !ResetDisplay)
         {
            xnew = Loc.X;
            ynew = Loc.Y;
         }

         SetMultiEdit();
         // WordWrap[Eng] keeps the previous break procedure; otherwise EditWordBreakProc lets
         // lines break anywhere.
         var proc = WordWrap[Eng] ? OldEditWordBreakProcDelegate : EditWordBreakProcDelegate;
         NativeMethods.SendMessage(hText.Handle, EM_SETWORDBREAKPROC, IntPtr.Zero, proc);
         NativeMethods.SendMessage(hFrom.Handle, EM_SETWORDBREAKPROC, IntPtr.Zero, proc);
         SetFont(hText, FontText);
         SetFont(hFrom, FontText);

         hText.BackColor = OK_COLOR;
         hText.ForeColor = (OkLevel < BLACK_LEVEL) ? Color.White : Color.Black;

         PositionY = 1 + menuStrip1.Height;

         // Swap[Eng] puts the list below the other controls instead of above.
         var swap = Swap[Eng];
         if (CompactMode == 0)
         {
            // 通常のビュー

            if (!swap) MyMove(hList, ListY);
            SetFont(hFrom, FontText);
            SetFont(hText, FontText);
            MyMove(hText, size + EDIT_Y);
            MyMove(hFrom, size + EDIT_Y);
            MyMove(hInfo, DEF_HX2 + INFO_Y);
            if (swap) MyMove(hList, ListY);
         }
         else
         {
            if (!swap) MyMove(hList, ListY);
            // Compact modes hide the text boxes; mode 2 and above also hides the info box and
            // keeps the window on top.
            hText.Visible = hFrom.Visible = false;
            if (CompactMode <= 1)
            {
               MyMove(hInfo, DEF_HX2 + INFO_Y);
            }
            else
            {
               hInfo.Visible = false;
            }
            if (swap) MyMove(hList, ListY);
         }
         ListW = new string(List, 0, ListLen);
         if (!IgnoreList) MySetWindowText(hList, ListW);
         if (!plus)
         {
            List[i] = CR;
            List[i + 1] = LF;
            ListLen += 2;
         }

         TopMost = CompactMode >= 2;

         hList.SelectionStart = 0;
         hList.SelectionLength = 0;
      }

   }
}
