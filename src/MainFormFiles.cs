/*
 * Loads the practice text, its saved position file and the settings file, and sets up fonts,
 * colors and the record dialog. LoadSetting reads the settings file and resolves the list and text
 * paths with FindFile. It then calls ReadList and ReadText, and ReadText first calls GetPosPath
 * and ReadPos so that Pos and the running totals are restored before the text is scanned. ReadText
 * decodes the file bytes and builds TextTemp, a map with two bits per character, and sets Num, the
 * count of typed characters. ChangeText and ChangeList reuse OpenDlg and restore the previous path
 * when the new file is rejected. The form event handlers send closing, focus and menu actions into
 * these methods, and several of them return early while DispProg is nonzero.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace typingCS
{
    public partial class MainForm : Form
    {

        /// <summary>
        /// Builds a pixel-sized Font for the text area or the list. The mode picks the size slot,
        /// the font family and the bold flag.
        /// </summary>
        private Font MyCreateFont(ltmode list)
        {
            // FontSize slot: 0 for text mode, 1 for the list when CompactMode is 0, and 2 for the
            // list with any other CompactMode. For example, LIST_MODE with CompactMode 2 gives p =
            // 2.
            int p = (list == ltmode.TEXT_MODE) ? 0 : (1 + ((CompactMode == 0) ? 0 : 1));
            int face;
            if (list != ltmode.TEXT_MODE)
            {
                // List faces are offset by 4 from Mincho[0]. The full face value indexes MsFont,
                // while its low two bits choose one of the four family names.
                face = Mincho[0] + 4;
            }
            else
            {
                face = TextFontType();
            }
            // Only the low two bits pick the family, so Mincho[0] = 1 gives face 5 and f = 1.
            int f = face & 3;
            string fontname;
            // && binds tighter than ||. The MS name is used when both families exist and
            // MsFont[face] is set, or whenever the Ume family is missing. In every other case the
            // Ume name is used.
            if (MsExist[f] && UmeExist[f] && MsFont[face] || !UmeExist[f])
            {
                fontname = MS_FONT_NAMES[f];
            }
            else
            {
                fontname = UME_FONT_NAMES[f];
            }
            // Bold is indexed by the ltmode value, so text and list keep separate bold flags.
            return new Font(fontname, FontSize[p], Bold[(int)list] ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Rebuilds the list font and colors, lays out the list window, recomputes MaxEdit and,
        /// unless progress or compact display is active, redraws the text, the info line and the
        /// input box.
        /// </summary>
        private void ChangeFont(bool center)
        {
            // Gray background at OkLevel. At exactly 160 the blue part becomes 164, so that one
            // level gets a slight tint.
            OK_COLOR = Color.FromArgb(OkLevel, OkLevel, (OkLevel != 160) ? OkLevel : 164);
            // IgnoreList lets LoadSetting skip the list font rebuild for a single call.
            if (!IgnoreList)
            {
                // The controls are switched to the default font first, so neither hList nor hInfo
                // still uses the Font disposed next.
                hList.Font = SystemFonts.DefaultFont;
                hInfo.Font = SystemFonts.DefaultFont;
                FontList.Dispose();
                // The native handle made by the previous ToHfont is deleted here, and a new one is
                // made from the new font once it is set.
                NativeMethods.DeleteObject(hFontList);
                FontList = MyCreateFont(ltmode.LIST_MODE);
                SetFont(hList, FontList);
                SetFont(hInfo, FontList);
                hFontList = FontList.ToHfont();
            }
            hList.BackColor = hText.BackColor = OK_COLOR;
            // Light backgrounds get black text. Levels below BLACK_LEVEL get white text.
            hList.ForeColor = hText.ForeColor = ((OkLevel < BLACK_LEVEL) ? Color.White : Color.Black);
            SetListWindow(center);
            // Counts how many text-font characters fit in MAX_PIXEL, adding 2 px per character for
            // bold, minus one. An 18 px bold font gives MAX_PIXEL / 20 - 1, and the result is
            // capped at 460.
            MaxEdit = MAX_PIXEL / (FontSize[0] + (Bold[0] ? 2 : 0)) - 1;
            if (MaxEdit > 460) MaxEdit = 460;
            ResetDisplay = false;
            // While a progress display runs, only the layout above is updated.
            if (DispProg != 0) return;
            // In compact mode only the list is shown, so focus goes there and the text is not
            // rewritten.
            if (CompactMode != 0)
            {
                hList.Focus();
                return;
            }
            // Both boxes are emptied before WriteInfo, WriteText and WriteFrom refill them.
            MySetWindowText(hText, string.Empty);
            MySetWindowText(hFrom, string.Empty);
            WriteInfo(0);
            WriteText();
            PrevRight = -1;
            hText.Focus();
            WriteFrom(0);
            SetLastFocus();
            // Select(0, 0) resets the selection. The caret then goes to PosRaw minus Head, the
            // current position measured from the start of the shown text.
            if (LastFocus == hText)
            {
                hText.Select(0, 0);
                hText.Select(PosRaw - Head, 0);
            }
        }

        /// <summary>
        /// Ends any progress display before showing the error. The message is prefixed with the
        /// text name or path and uses ExeName as its caption.
        /// </summary>
        static void TextError(string msg)
        {
            EndProg();
            MessageBox.Show(TextNameOrPath() + "\n\n" + msg , ExeName);
        }

        /// <summary>
        /// Parses an unsigned decimal number from PosBuf starting at Scan. Scan++ runs before the
        /// digit test, so the byte that ends the number is also consumed. For "12 5" from Scan 0 it
        /// returns 12 with Scan at 3, so PosBuf[Scan - 1] is the terminator. With no digits it
        /// returns 0, and it stops at the end of the buffer.
        /// </summary>
        static uint ReadNum()
        {
            uint x = 0;
            byte c;
            while (Scan < PosBuf.Length && (c = PosBuf[Scan++]) >= '0' && c <= '9')
            {
                x = x * 10 + (uint)(c - '0');
            }
            return x;
        }

        /// <summary>
        /// Fills image with size bytes from fp in chunks of at most READ_SIZE, updating the
        /// progress text before each chunk. The offset advances by the requested chunk length.
        /// </summary>
        void MyReadFile(ref FileStream fp, ref byte[] image, uint size)
        {
            uint offset = 0;
            uint req = size;
            while (offset < size)
            {
                Progress("読込み({0}.{1:00}%)", offset, size);
                req = size - offset;
                req = (req < READ_SIZE) ? req : READ_SIZE;
                // checked makes an offset or length above int.MaxValue throw OverflowException
                // instead of wrapping to a negative int.
                checked
                {
                    fp.Read(image, (int)offset, (int)req);
                    offset += req;
                }
            }
        }

        /// <summary>
        /// Chooses the position-file path for TextPath. p1 ends at the last '.' and p2 at the last
        /// backslash.
        /// </summary>
        static void GetPosPath(out string pt)
        {
            int p1 = 0, p2 = 0;
            for (int i = 0; i < TextPath.Length; ++i)
            {
                char c = TextPath[i];
                if (c == '.') p1 = i;
                if (c == '\\') p2 = i;
            }
            string pt_defpath;
            GetDefPath(out pt_defpath, TextPath, POS_FILE_EXT);
            string pt_temp = TextPath + POS_FILE_EXT;
            // A dot counts as an extension only when it comes after the last separator.
            // "C:\a.b\text" has p1 = 4 and p2 = 6, so it falls through to POS_FILE_EXT3.
            if (p1 > p2)
            {
                // A ".txt" extension, in any case, uses the path built by GetDefPath. Any other
                // extension appends POS_FILE_EXT to the full name.
                if (string.Compare(TextPath.Substring(p1), ".txt", true) == 0)
                {
                    pt = pt_defpath;
                    return;
                }
                else
                {
                    pt = pt_temp;
                    return;
                }
            }
            pt = TextPath + POS_FILE_EXT3;
        }

        /// <summary>
        /// Reads the first 1024 bytes at most of the position file. The first line holds the
        /// position. When full is set, the second line holds ok, lap, miss and k2 in that order. A
        /// CheckFile failure or an empty file leaves every value 0.
        /// </summary>
        static void ReadPos(bool full)
        {
            long imgsize;
            uint lap = 0, ok = 0, k2 = 0, miss = 0;
            int sc = 0;
            if (!CheckFile(PosPath))
            {
                FileInfo fin = new FileInfo(PosPath);
                imgsize = fin.Length;
                // The checked cast cannot overflow, because the value is at most 1024 here.
                uint bufsize = (imgsize <= 1024) ? checked((uint)imgsize) : 1024;
                PosBuf = new byte[bufsize];
                FileStream fp = null;
                try
                {
                    try { fp = new FileStream(PosPath, FileMode.Open, FileAccess.Read); }
                    catch  { fp = null; }
                    if (fp != null) fp.Read(PosBuf, 0, (int)bufsize);
                }
                finally { if (fp != null) fp.Close(); }
                if (imgsize != 0)
                {
                    Scan = 0;
                    sc = (int)ReadNum();
                    // ReadNum has already consumed the byte that ended the number, so this tests
                    // the byte after it. PrevShort is false only when that byte is a space.
                    PrevShort = (PosBuf[Scan] != ' ');
                    if (!full)
                    {
                        Pos = sc;
                        return;
                    }
                    while (Scan < PosBuf.Length && PosBuf[Scan++] != LF) ;
                    if (Scan < PosBuf.Length)
                    {
                        ok = ReadNum();
                        lap = ReadNum();
                        // A space after lap means one extra separator byte to skip. Any other
                        // terminator means the stored lap count is halved.
                        if (PosBuf[Scan - 1] == ' ') ++Scan;
                        else lap /= 2;
                        // Each ++Scan skips one more separator byte before the next field is
                        // parsed.
                        if (++Scan < PosBuf.Length) miss = ReadNum();
                        if (++Scan < PosBuf.Length)
                        {
                            // This byte is only peeked. ReadNum starts at the same byte, so it is
                            // both the flag and the first digit of k2.
                            char zenkaku = (char)PosBuf[Scan];
                            k2 = ReadNum();
                            if (zenkaku != '0')
                            {
                                // ok is reduced by the unscaled k2 before k2 is rescaled. Swapping
                                // these two lines changes both totals.
                                ok -= k2;
                                k2 = MyMulDiv(5, k2, 4);
                            }
                        }
                    }
                }
                else
                {
                    sc = 0;
                }
            }
            // Pos is assigned on every path, including the missing-file path, where sc stays 0.
            Pos = sc;
            // At load, the running totals and the Init copies receive the same values.
            if (full)
            {
                OkSum = ok;
                K2Sum = k2;
                LapSum = lap;
                MissSum = miss;
                InitPos = sc;
                InitLap = lap;
                InitOk = ok;
                InitK2 = k2;
                InitMiss = miss;
            }
        }

        /// <summary>
        /// Loads TextPath into TextW and marks how each character is typed. Num ends up as the
        /// number of typed characters, and Pos is clamped into range.
        /// </summary>
        void ReadText(bool rpos)
        {
            const string mes0 = "組合せ文字の処理";
            // PosPath must be set before ReadPos, which reads it.
            GetPosPath(out PosPath);
            if (rpos) ReadPos(true);
            TextName = PathToName(TextPath);
            uint length = (uint)ImgSize;
            byte[] image = new byte[length];
            // Two bits per character and 16 characters per uint, rounded up. A length of 17 gives
            // (34 + 31) / 32 = 2 words.
            uint words = (length * 2 + 31) / 32;
            // The buffers only grow and are reused while they are big enough. The extra slot holds
            // the '\0' that ends the scan below.
            if (length + 1 > MaxImageSize)
            {
                MaxImageSize = length + 1;
                TextTemp = new uint[words];
                TextW = new char[length + 1];
            }
            // Closes any image stream still held from an earlier read.
            if (ImgDepth > 0)
            {
                hImg.Close();
                ImgDepth = 0;
            }
            ReadTime = GetTickCount();
            hImg = null;
            try
            {
                try { hImg = new FileStream(TextPath, FileMode.Open, FileAccess.Read); }
                catch { hImg = null; }
                if (hImg != null)
                {
                    ImgDepth = 1;
                    Progress("読み込み中", 0, 0);
                    DataSize = length;
                    MyReadFile(ref hImg, ref image, length);
                }
            }
            finally { if (hImg != null) hImg.Close(); }
            EncodeMode = ImageToWchar(out Temp, ref image);
            MakeTextByTemp();
            Progress(mes0, 0, 0);
            // Clears the mode map, because a reused buffer can still hold bits from a longer
            // earlier text.
            for (int i = 0; i < words; ++i) TextTemp[i] = 0;
            // Num starts at DataSize and loses one for each surrogate pair and each merged
            // voiced-mark pair found below.
            Num = NumRaw = (int)DataSize;
            char sk;
            // The scan stops at the first '\0' in TextW.
            for (int i = 0; (sk = TextW[i]) != '\0'; ++i)
            {
                ProgNum(mes0, (uint)i, DataSize);
                chmode mode = chmode.NORMAL;
                if (FirstOfPairW(sk))
                {
                    --Num;
                    // A surrogate pair counts as one typed character. The lead unit gets code 2,
                    // and the loop then steps onto the trailing unit, which is marked SECOND below.
                    TextTemp[(i >> 4)] |= 2u << ((i & 15) * 2);
                    ++i;
                    mode = chmode.SECOND;
                }
                else if (TextW[i + 1] == KANA_DK && FindW(sk, DAKU_HAN) ||
                    TextW[i + 1] == KANA_HD && FindW(sk, HDAK_HAN))
                {
                    --Num;
                    mode = chmode.DAKU;
                }
                // Word i >> 4, bit pair (i & 15) * 2. For i = 21 that is word 1, bits 10 and 11.
                TextTemp[(i >> 4)] |= (uint)mode << ((i & 15) * 2);
            }
            ReadTime = GetTickCount() - ReadTime;
            // ReadTime is kept at least 1 tick.
            if (ReadTime == 0) ReadTime = 1;
            // A finished text puts Pos at the end. Otherwise Pos is clamped to the last character,
            // and an empty text gives -1, which the next line raises to 0.
            if (Done != 0) Pos = Num;
            else if (Pos >= Num) Pos = Num - 1;
            if (Pos < 0) Pos = 0;
            SetTitle();
            if (Num == 0) StartTime = 0;

            // Chooses the counter width by the size of Num. For example, Num 250000 gives INFO_COL
            // 3, INFO_NUM 1000 and the format "00#".
            if (Num < 100000)
            {
                INFO_COL = 2;
            }
            else if (Num < 1000000)
            {
                INFO_COL = 3;
            }
            else if (Num < 10000000)
            {
                INFO_COL = 4;
            }
            else
            {
                INFO_COL = 5;
            }

            switch (INFO_COL)
            {
                case 1:
                    INFO_NUM = 10;
                    INFO_STR = "0";
                    break;
                case 2:
                    INFO_NUM = 100;
                    INFO_STR = "0#";
                    break;
                case 3:
                    INFO_NUM = 1000;
                    INFO_STR = "00#";
                    break;
                case 4:
                    INFO_NUM = 10000;
                    INFO_STR = "000#";
                    break;
                default:
                    INFO_NUM = 100000;
                    INFO_STR = "0000#";
                    break;
            }
        }

        /// <summary>
        /// Takes the text path from the command line. It returns true only after reporting that the
        /// named file cannot be read. When no path is given, or the path is an option, it returns
        /// false and TextPath is unchanged.
        /// </summary>
        bool GetArgTextFilePath()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            string path;
            // With three or more arguments, a first argument starting with '-', '+' or '=' is an
            // option and the path is the next argument.
            if (args.Length >= 3)
            {
                char opt = args[1][0];
                if (opt == '-' || opt == '+' || opt == '=')
                {
                    path = args[2];
                }
                else
                {
                    path = args[1];
                }
                if (opt == '=') { DebugMode = true; }
            }
            else if (args.Length == 1) { return false; }
            else { path = args[1]; }
            path = path.Replace('/', '\\');
            char opt2 = path[0];
            if (opt2 == '=') { DebugMode = true; }
            // A path that is itself an option is not used as a text file, though '=' still turns
            // on DebugMode.
            if (opt2 == '-' || opt2 == '+' || opt2 == '=') { return false; }
            ArgMode = true;
            // A drive letter or a leading backslash is taken as absolute. Any other path is joined
            // to the current directory.
            if (path[1] == ':' || path[0] == '\\')
            {
                TextPath = path;
            }
            else
            {
                TextPath = Environment.CurrentDirectory.Replace('/', '\\') + "\\" + path;
            }
            // A true result from CheckFile is treated as failure, as in the other callers here.
            if (CheckFile(TextPath))
            {
                TextError(MainForm.READ_ERROR);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lets the user pick a new text file and loads it. On cancel or rejection the old TextPath
        /// is restored.
        /// </summary>
        void ChangeText()
        {
            string old_text_path = TextPath;
            // An unfinished text first gets its log or position saved. If either step returns
            // true, the switch is abandoned.
            if (Done == 0 && (AutoLog(NOMOVE_LOG) || SavePos(false)))
            {
                return;
            }
            DisableHide();
            OpenDlg.InitialDirectory = TextPath.Substring(0, FindSep(TextPath, 0));
            OpenDlg.FileName = TextName;
            OpenDlg.Title = TextName;
            OpenDlg.Filter = "テキストファイル|*.txt|全て|*.*";
            // Filter 1 is shown when the current path ends in ".txt", otherwise filter 2.
            OpenDlg.FilterIndex = MainForm.GoodFilter(TextPath, ".txt");
            DialogResult fix = OpenDlg.ShowDialog();
            if (fix == DialogResult.OK)
            {
                TextPath = OpenDlg.FileName.Replace('/', '\\');
            }
            else
            {
                TextPath = old_text_path;
                return;
            }
            if (Num != 0)
            {
                hFrom.Focus();
                EnableHide();
            }
            // CheckText returning true rejects the chosen file, so the old path and focus come
            // back.
            if (CheckText())
            {
                TextPath = old_text_path;
                SetLastFocus();
                return;
            }
            // A new text starts at the beginning and is not finished.
            PosRaw = 0;
            Done = 0;
            // CompactMode is set from PrevCompact before ChangeFont, because the list font size
            // depends on it.
            CompactMode = (PrevCompact) ? 1 : 0;
            ChangeFont(false);
            Num = 0;
            ReadText(true);
            // An empty text is reported and forces CompactMode 2. PrevCompact records this for the
            // next switch.
            if (Num == 0)
            {
                SetInfo("", MainForm.ifmode.ALWAYS_LEFT);
                TextError(MainForm.Empty);
                CompactMode = 2;
            }
            else
            {
                CompactMode = 0;
            }
            PrevCompact = (Num == 0);
            Modify = true;
            SetPos(Pos);
        }

        /// <summary>
        /// Returns 1 when path ends with ext ignoring case, or when path is empty, and returns 2
        /// otherwise. "a.TXT" gives 1, "a.md" gives 2, and "tx", being shorter than ".txt", gives
        /// 2.
        /// </summary>
        private static int GoodFilter(string path, string ext)
        {
            int i = path.Length, j = ext.Length;
            if (i > 0)
            {
                if (i < j || string.Compare(path.Substring(i-j), ext, true) != 0)
                {
                    return 2;
                }
            }
            return 1;
        }

        /// <summary>
        /// Lets the user pick a new list file. Cancel empties ListPath so the CheckFile test fails
        /// and the old path is restored, and a ReadList failure also restores it.
        /// </summary>
        void ChangeList()
        {
            string old_list_path = ListPath;
            DisableHide();
            OpenDlg.InitialDirectory = ListPath.Substring(0, FindSep(ListPath, 0));
            OpenDlg.FileName = PathToName(ListPath);
            OpenDlg.Title = PathToName(ListPath);
            OpenDlg.Filter = "配列リスト|*.LIST.TXT|全て|*.*";
            OpenDlg.FilterIndex = MainForm.GoodFilter(ListPath, ".list.txt");
            DialogResult fix = OpenDlg.ShowDialog();
            if (fix == DialogResult.OK)
            {
                ListPath = OpenDlg.FileName.Replace('/', '\\');
            }
            else
            {
                ListPath = string.Empty;
            }
            EnableHide();
            if (CheckFile(ListPath))
            {
                ListPath = old_list_path;
                return;
            }
            if (ReadList())
            {
                ListPath = old_list_path;
                return;
            }
            Modify = true;
            ChangeFont(true);
        }

        /// <summary>
        /// Offers to write the current file names to ConfPath when Modify is set. The question text
        /// differs depending on whether CheckFile rejects ConfPath. It returns true only for
        /// Cancel, and No leaves the file untouched.
        /// </summary>
        bool AskSave()
        {
            if (Modify)
            {
                DialogResult fix = MsgBox2(FileNameOrPath(ConfPath), CheckFile(ConfPath)
                    ? "を作成して現在の配列・例題ファイル名を記録しますか？"
                    : "に現在の配列・例題ファイル名を上書きしますか？",
                    MbYesNoCancel);
                if (fix == DialogResult.Cancel)
                {
                    return true;
                }
                if (fix == DialogResult.Yes)
                {
                    SaveSetting();
                }
            }
            return false;
        }

        /// <summary>
        /// A true result blocks closing. When Done is nonzero nothing is saved or asked, and the
        /// calls short-circuit at the first true.
        /// </summary>
        bool AskClose()
        {
            return Done == 0 && (AutoLog(NOMOVE_LOG) || SavePos(false) || AskSave());
        }

        /// <summary>
        /// Accepts ASCII digits and full-width digits.
        /// </summary>
        private static bool IsNum(char c)
        {
            return c >= '0' && c <= '9' || c >= '０' && c <= '９';
        }

        /// <summary>
        /// Pads each record line of group lp so that the first and second numbers line up. The
        /// first pass finds the longest first-number run k and second-number run l. The second pass
        /// removes spaces from the text between numbers and pads with ideographic spaces.
        /// </summary>
        void FlexCol(out string[] recbase, int lp)
        {
            // RECORD slots match the cap of RECORD records per group in LoadSetting.
            int[] anum = new int[RECORD];
            int[] bnum = new int[RECORD];
            int i, j, k = 0, l = 0;
            recbase = new string[RecNum[lp]];
            for (i = 0; i < RecNum[lp]; ++i)
            {
                j = 0;
                anum[i] = bnum[i] = 0;
                string r = RecBase[lp, i];
                int ln = r.Length;
                while (j < ln && !IsNum(r[j])) { ++j; }
                while (j < ln && IsNum(r[j]))
                {
                    ++j; ++anum[i];
                }
                if (anum[i] > k) k = anum[i];
                while (j < ln && !IsNum(r[j])) { ++j; }
                while (j < ln && IsNum(r[j]))
                {
                    ++j; ++bnum[i];
                }
                if (bnum[i] > l) l = bnum[i];
            }
            for (i = 0; i < RecNum[lp]; ++i)
            {
                StringBuilder x = new StringBuilder();
                j = 0;
                string r = RecBase[lp, i];
                int ln = r.Length;
                while (j < ln && !IsNum(r[j]))
                {
                    if (r[j] != '　' && r[j] != ' ') x.Append(r[j]);
                    ++j;
                }
                // Pads before the first number up to width k. With k = 3 and a one-digit number, 2
                // spaces are added.
                while (k > anum[i]) { x.Append('　'); ++anum[i]; }
                while (j < ln && IsNum(r[j])) { x.Append(r[j]); ++j; }
                while (j < ln && !IsNum(r[j]))
                {
                    if (r[j] != '　' && r[j] != ' ') x.Append(r[j]);
                    ++j;
                }
                // This appends l - bnum + 1 spaces before the rest of the line. With l = 3 and a
                // one-digit second number, 3 spaces are added.
                while (l >= bnum[i]) { x.Append('　'); ++bnum[i]; }
                while (j < ln) { x.Append(r[j]); ++j; }
                recbase[i] = x.ToString();
            }
        }

        /// <summary>
        /// Shows record group mode in a dialog sized to its longest line and total height, centered
        /// in the work area.
        /// </summary>
        void ShowRecord(RecordForm dlg, int mode)
        {
            int a, b;
            StringBuilder list = new StringBuilder();
            TopMost = false;
            DisableHide();      //ダイアログ表示中に非表示処理が部分的に行われないように・・・

            int w = 0;
            int h = 0;
            bool afterColon;
            string[] recbase;
            FlexCol(out recbase, mode);
            OpenDC(hFontDlg);
            SetFont(dlg.label, FontDlg);
            SetFont(dlg.button, FontDlg);
            // Sets the left and right margins by message before the text is measured.
            NativeMethods.SendMessage(dlg.Handle, EM_SETMARGINS, (IntPtr)(EC_LEFTMARGIN | EC_RIGHTMARGIN), IntPtr.Zero);  //margin
            DlgMargin = 0;
            SetWorkArea();

            // Size minus ClientSize is the window frame and title. dlgMarginX adds the side
            // margins, and dlgMarginY the top margin plus the button area.
            Size dlgSize = dlg.Size;
            Size dlgClientSize = dlg.ClientSize;
            // Each line is measured in the dialog font as displayed. Before a colon, full-width
            // digits and spaces become ASCII; from the colon on, characters are kept as they are.
            for (a = 0; a < RecNum[mode]; ++a)
            {
                afterColon = false;
                StringBuilder tmp = new StringBuilder();
                for (b = 0; b < recbase[a].Length; ++b)
                {
                    char c = recbase[a][b];
                    if (c == ':') afterColon = true;
                    if (!afterColon)
                    {
                        if (c >= '０' && c <= '９') c = (char)(c - '０' + '0');
                        if (c == '　') c = ' ';
                    }
                    tmp.Append(c);
                    list.Append(c);
                }
                NativeMethods.GetTextExtentPoint32(hDC, tmp.ToString(), tmp.Length, out Size sz);
                if (a < RecNum[mode] - 1) list.Append("\r\n");
                if (sz.Width > w) w = sz.Width;
                h += sz.Height;
            }
            CloseDC();

            // Adds 6 px plus DlgMargin to the widest line.
            w += (6 + DlgMargin);
            int dlgMarginX = dlgSize.Width - dlgClientSize.Width + DLG_MARGIN_LEFT + DLG_MARGIN_RIGHT;
            int dlgMarginY = dlgSize.Height - dlgClientSize.Height + DLG_MARGIN_TOP + DLG_OK_AREA_Y;
            int x;
            // The label is clipped so the whole dialog fits inside the work area.
            if (w > (x = WorkArea.Width - dlgMarginX))
            {
                w = x;
            }
            if (h > (x = WorkArea.Height - dlgMarginY))
            {
                h = x;
            }
            int xx = w + dlgMarginX;
            int yy = h + dlgMarginY;
            // >> binds looser than -, so this centers. For example, a width of 1920 and xx of 600
            // give 660 plus WorkArea.Left.
            int xp = (WorkArea.Width - xx >> 1) + WorkArea.Left;
            int yp = (WorkArea.Height - yy >> 1) + WorkArea.Top;
            if (xp + xx > WorkArea.Right)
            {
                xp = WorkArea.Right - xx;
            }
            if (yp + yy > WorkArea.Bottom)
            {
                yp = WorkArea.Bottom - yy;
            }
            dlg.Location = new Point(xp, yp);
            dlg.Size = new Size(xx, yy);
            dlg.label.Location = new Point(DLG_MARGIN_LEFT, DLG_MARGIN_TOP);
            dlg.label.Size = new Size(w, h);
            // The button is placed 98 px left of the label's width and 21 px below the label.
            dlg.button.Location = new Point(-98 + w, h + DLG_MARGIN_TOP + 21);
            dlg.button.Size = new Size(DLG_OK_X, DLG_OK_Y);
            dlg.label.Text = list.ToString();
            dlg.Text = ExeName;
            dlg.ShowDialog();
            EnableHide();
            // The form stays topmost only while no text is loaded.
            TopMost = (Num == 0);
            if (Num != 0) SetLastFocus();
        }

        /// <summary>
        /// Resolves dst. The current dst is kept if CheckFile accepts it. Otherwise src is tried,
        /// then the ExePath prefix at each level joined with each src suffix, and finally the
        /// default path beside the exe.
        /// </summary>
        static void FindFile(ref string dst, string src, string def)
        {
            if (CheckFile(dst))
            {
                dst = src;
            }
            else
            {
                // Modify is set when the usable path differs from the recorded one, so AskSave
                // later offers to store it.
                if (string.Compare(dst, src, true) != 0) Modify = true;
                return;
            }
            if (!CheckFile(dst)) return;
            for (int i = 0; i <= MAX_LEVEL; ++i)
            {
                string exe = ExePath;
                int sepExe = FindSep(exe, i);
                if (sepExe == 0) break;
                int sepSrc;
                for (int j = 0; j <= MAX_LEVEL && (sepSrc = FindSep(src, j)) != 0; ++j)
                {
                    dst = exe.Substring(0, sepExe) + src.Substring(sepSrc);
                    if (!CheckFile(dst)) return;
                }
            }
            GetDefPath(out dst, ExePath, def);
            int sep;
            // Removes the segment between the level-1 and level-0 separators until the folder
            // holding dst exists or FindSep(dst, 1) returns 0.
            while ((sep = FindSep(dst, 1)) != 0)
            {
                string dir = dst.Substring(0, FindSep(dst, 0));
                if (Directory.Exists(dir)) break;
                dst = dst.Substring(0, sep) + dst.Substring(FindSep(dst, 0));
            }
        }

        /// <summary>
        /// Startup loader. It returns true when startup should stop: the user cancels a file
        /// prompt, the list or command-line text is rejected, or ArgMode with FileQuit is set.
        /// </summary>
        bool LoadSetting()
        {
            string textfile, listfile;
            int n;
            byte[] conf;
            char[] chars;
            string r = string.Empty;
            string[] field = { };
            bool conf_found = true;

            if (!CheckFile(ConfPath))
            {
                FileInfo fin = new FileInfo(ConfPath);
                long imgsize = fin.Length;
                // At most 52300 bytes of the settings file are read.
                if (imgsize <= 52300)
                {
                    n = checked((int)imgsize);
                }
                else
                {
                    n = 52300;
                }
                conf = new byte[n];
                FileStream fp = null;
                try
                {
                    try
                    {
                        fp = new FileStream(ConfPath, FileMode.Open, FileAccess.Read);
                    }
                    catch
                    {
                        fp = null;
                    }
                    if (fp != null)
                    {
                        fp.Read(conf, 0, n);
                    }
                }
                finally
                {
                    if (fp != null)
                    {
                        fp.Close();
                    }
                }
                // IgnoreProg suppresses the progress display during this short decode.
                IgnoreProg = true;
                EncodeMode = ImageToWchar(out chars, ref conf);
                IgnoreProg = false;
                r = new string(chars);
            }
            else
            {
                conf_found = false;
            }
            textfile = listfile = string.Empty;
            if (conf_found)
            {
                string w = r.Replace("\r\n", "\n");
                field = w.Split('\n');
                if (field.Length >= 1)
                {
                    listfile = field[0];
                }
                if (field.Length >= 2)
                {
                    textfile = field[1];
                }
                for (n = 2; n < field.Length; ++n)
                {
                    if (field[n] == "")
                    {
                        break;
                    }
                    // Lines beyond RECORD are still consumed up to the empty line but are not
                    // stored. Entries are appended to any already in RecNum.
                    if (RecNum[0] >= RECORD)
                    {
                        continue;
                    }
                    RecBase[0, RecNum[0]] = field[n];
                    ++RecNum[0];
                }
                // ++n steps over the empty line that ended the previous group.
                for (++n; n < field.Length; ++n)
                {
                    if (field[n] == "")
                    {
                        break;
                    }
                    if (RecNum[1] >= RECORD)
                    {
                        continue;
                    }
                    RecBase[1, RecNum[1]] = field[n];
                    ++RecNum[1];
                }
                for (++n; n < field.Length; ++n)
                {
                    if (field[n] == "")
                    {
                        break;
                    }
                    if (RecNum[2] >= RECORD)
                    {
                        continue;
                    }
                    RecBase[2, RecNum[2]] = field[n];
                    ++RecNum[2];
                }
                for (++n; n < field.Length; ++n)
                {
                    if (field[n] == "")
                    {
                        break;
                    }
                    if (RecNum[3] >= RECORD)
                    {
                        continue;
                    }
                    RecBase[3, RecNum[3]] = field[n];
                    ++RecNum[3];
                }
            }
            // If FindFile cannot find a usable list, the user is asked to pick one. Cancel or a
            // second rejection stops startup.
            FindFile(ref ListPath, listfile, DEF_LIST_FILE);
            if (CheckFile(ListPath))
            {
                DisableHide();
                OpenDlg.FileName = ListPath;
                OpenDlg.Title = "配列リストを選択して下さい";
                OpenDlg.Filter = "配列リスト|*.LIST.TXT|全て|*.*";
                DialogResult fix = OpenDlg.ShowDialog();
                if (fix == DialogResult.OK)
                {
                    EnableHide();
                    ListPath = OpenDlg.FileName.Replace('/', '\\');
                    Modify = true;
                }
                else
                {
                    EnableHide();
                    return true;
                }
                if (CheckFile(ListPath))
                {
                    return true;
                }
            }
            ReadList();
            if (LastCompact)
            {
                CompactMode = 1;
            }
            SetListWindow(true);
            Show();
            // A text path on the command line replaces the recorded one. A true result means the
            // error has already been shown.
            if (GetArgTextFilePath())
            {
                return true;
            }
            FindFile(ref TextPath, textfile, DEF_TEXT_FILE);
            if (CheckText())
            {
                DisableHide();
                OpenDlg.FileName = TextPath;
                OpenDlg.Title = "例題テキストを選択して下さい";
                OpenDlg.Filter = "テキストファイル|*.txt|全て|*.*";
                DialogResult fix = OpenDlg.ShowDialog();
                if (fix == DialogResult.OK)
                {
                    TextPath = OpenDlg.FileName.Replace('/', '\\');
                    if (!CheckText())
                    {
                        ReadText(true);
                        Modify = true;
                    }
                }
                else
                {
                    EnableHide();
                    return true;
                }
                EnableHide();
            }
            else
            {
                ReadText(true);
            }
            // With a command-line file and FileQuit set, startup stops after the text is read.
            if (ArgMode && FileQuit)
            {
                return true;
            }
            SetPos(Pos);
            EndProg();
            SetInfo("", MainForm.ifmode.ALWAYS_LEFT);
            if (Num == 0)
            {
                SetInfo("", MainForm.ifmode.ALWAYS_LEFT);
                TextError(MainForm.Empty);
                CompactMode = 2;
                PrevCompact = true;
            }
            else
            {
                CompactMode = 0;
            }
            // IgnoreList is set for this one ChangeFont call only. The list font is then not
            // rebuilt when the display is normal and was not compact last time.
            IgnoreList = (CompactMode == 0 && !LastCompact);
            ChangeFont(true);
            IgnoreList = false;
            return false;
        }

        /// <summary>
        /// Records which of the four family slots have Ume and MS fonts installed. Any slot with
        /// neither triggers a message and Application.Exit, which does not stop this loop.
        /// </summary>
        void SetFonFlagAndColor()
        {
            FontFamily[] fonts;
            using (InstalledFontCollection ifc = new InstalledFontCollection())
            {
                fonts = ifc.Families;
                foreach (FontFamily font in fonts)
                {
                    for (int i = 0; i < 4; ++i)
                    {
                        if (font.Name == UME_FONT_NAMES[i])
                        {
                            UmeExist[i] = true;
                        }
                        if (font.Name == MS_FONT_NAMES[i])
                        {
                            MsExist[i] = true;
                        }
                    }
                }
            }
            for (int j = 0; j < 4; ++j)
            {
                if (!MsExist[j] && !UmeExist[j])
                {
                    MsgBox1("フォント不足", MessageBoxButtons.OK);
                    Application.Exit();
                }
            }
            int k;
            // k is the first slot with both families. MsMenu[0] is set when any slot has both, and
            // MsMenu[1] when slot 0 or 1 does.
            for (k = 0; k < 4; ++k)
            {
                if (MsExist[k] && UmeExist[k])
                {
                    break;
                }
            }
            MsMenu[0] = (k < 4);
            MsMenu[1] = (k < 2);
        }

        /// <summary>
        /// Releases both hooks, the IME context and the native font handles, then disposes the Font
        /// objects after the controls are moved to the default font.
        /// </summary>
        void DeleteObjects()
        {
            NativeMethods.UnhookWindowsHookEx(hKeyHook);
            NativeMethods.UnhookWindowsHookEx(hMouseHook);
            NativeMethods.ImmReleaseContext(Handle, hIMC);
            NativeMethods.DeleteObject(hFontList);
            NativeMethods.DeleteObject(hFontText);
            hText.Font = hFrom.Font = hList.Font = hInfo.Font = SystemFonts.DefaultFont;
            FontText.Dispose();
            FontList.Dispose();
            FontDlg.Dispose();
            if (ImgDepth > 0)
            {
                hImg.Close();
                hImg = null;
                ImgDepth = 0;
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // During a progress display the user may force exit. Yes ends the timer period, cleans
            // up and exits the process at once.
            if (DispProg != 0)
            {
                uint start = GetTickCount();
                if (MsgBox1("強制終了しますか？", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    NativeMethods.timeEndPeriod(1);
                    DeleteObjects();
                    Environment.Exit(0);
                }
                e.Cancel = true;
                // The time spent in the dialog is added to ReadTime so the read timing leaves it
                // out.
                if (DispProg == 1) ReadTime += GetTickCount() - start;
                return;
            }
            e.Cancel = AskClose();
        }

        private void hFrom_TextChanged(object sender, EventArgs e)
        {
            if (DispProg != 0) return;
            if (Protect != 0) return;
            // While PostExist is nonzero, further edits post no extra WM_APP message.
            if (PostExist == 0)
            {
                NativeMethods.PostMessage(Handle, WM_APP, IntPtr.Zero, IntPtr.Zero);
                ++PostExist;
            }
        }

        private void hFrom_Enter(object sender, EventArgs e)
        {
            WriteFromAndSetLast(null);
            CopySize = 0;
        }

        /// <summary>
        /// A pending copy selection is restored once, and CopySize is then cleared. Otherwise the
        /// caret goes to the current position.
        /// </summary>
        private void hText_Enter(object sender, EventArgs e)
        {
            hText.Select(0, 0);
            if (CopySize != 0)
            {
                hText.Select(CopyStart, CopySize);
            }
            else
            {
                hText.Select(PosRaw - Head, 0);
            }
            CopySize = 0;
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
            // The first activation only sets the flag. Later ones consume one IgnoreShow skip or
            // call ShowMouse.
            if (AfterFirstActivate)
            {
                if (IgnoreShow > 0) --IgnoreShow;
                else ShowMouse();
                SetLastFocus();
                return;
            }
            AfterFirstActivate = true;
        }

        private void MainForm_Deactivate(object sender, EventArgs e)
        {
            if (IgnoreShow > 0)
            {
                --IgnoreShow;
                return;
            }
            ShowMouse();
        }

        /// <summary>
        /// Ignored while the IME check fails or a progress display runs. The font is rebuilt even
        /// when the text switch was cancelled.
        /// </summary>
        private void 例題テキストを開くTToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CheckIme()) return;
            if (DispProg != 0) return;
            ChangeText();
            ChangeFont(false);
            EnableHide();
        }

        private void 配列リストを開くLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (CheckIme()) return;
            if (DispProg != 0) return;
            ChangeList();
            EnableHide();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Size and compact state are stored before RegMgr saves them, and handles are released
            // last.
            Sz.Width = Width;
            Sz.Height = Height;
            NativeMethods.timeEndPeriod(1);
            LastCompact = (Num == 0);
            RegMgr(rgmode.SAVE_REG);
            DeleteObjects();
        }

        private void 和文新しい順AToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DispProg != 0) return;
            // Group 0 is shown. The using block disposes the dialog after ShowDialog returns.
            using (RecordForm dlg = new RecordForm())
            {
                ShowRecord(dlg, 0);
            }
        }

        private void 和文はやい順BToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DispProg != 0) return;
            // Same as the previous handler but shows record group 1.
            using (RecordForm dlg = new RecordForm())
            {
                ShowRecord(dlg, 1);
            }
        }

        private void 英文新しい順CToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (DispProg != 0) return;
            // Same as the previous handler but shows record group 2.
            using (RecordForm dlg = new RecordForm())
            {
                ShowRecord(dlg, 2);
            }
        }

    }
}
