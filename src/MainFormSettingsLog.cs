/*
 * Persists the form's options and typing results, and builds the review text shown during typing.
 * RegMgr packs the options into a fixed SZ_ADDR-byte record indexed by position and stores it as a
 * registry value under REG_KEY_PATH; when the Bin flag is on it also keeps a binary file whose
 * masked bytes override the registry on load. The old array holds the loaded bytes so that a save
 * can skip writes when nothing changed. Report formats a finished run, appends it to a CSV log
 * through AppendLog and inserts it into the RecBase lists, which SaveSetting then writes to
 * ConfPath. SetTimeStr, Extract and AppendLog share the static ExtractVal as a running remainder,
 * so Extract calls must run in order from the largest unit down.
 */
using System;
using System.Collections.Generic; // リスト<>
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

namespace typingCS
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        // レジストリ入出力 (最小化とか氏んでるので外部ファイルも使う)
        private void RegMgr(rgmode cmd)
        {
            // reg_path is the binary settings file, built from ExePath and BIN_FILE_EXT; both
            // LOAD_REG and SAVE_REG use it.
            GetDefPath(out string reg_path, ExePath, BIN_FILE_EXT);
            // RESET_REG restores options from defa only. Quality, ResumeMode, Loc, Sz, OldUbuntu
            // and Bin keep their current values, and nothing is stored until a later SAVE_REG.
            if (cmd == rgmode.RESET_REG)
            {
                SafeMode[0] = defa[1];
                Mincho[0] = defa[2];
                Mincho[1] = defa[3];
                Mincho[2] = defa[4];
                RightAlign[0] = (defa[5] != 0);
                RightAlign[1] = (defa[6] != 0);
                Hist[0] = defa[7];
                Hist[1] = defa[8];
                FontSize[0] = defa[9];
                FontSize[1] = defa[10];
                EngRatio = defa[11];
                KConv = (defa[12] != 0);
                Bold[0] = (defa[13] != 0);
                Bold[1] = (defa[14] != 0);
                MsFont[0] = (defa[17] != 0);
                MsFont[1] = (defa[18] != 0);
                MsFont[2] = (defa[19] != 0);
                MsFont[3] = (defa[20] != 0);
                MsFont[4] = (defa[21] != 0);
                MsFont[5] = (defa[22] != 0);
                Delete[0] = (defa[23] != 0);
                Sound = (defa[24] != 0);
                Short = (defa[25] != 0);
                Always = (defa[26] != 0);
                Delete[1] = (defa[27] != 0);
                Swap[0] = (defa[29] != 0);
                Mem = (defa[30] != 0);
                Prop[0] = (defa[35] != 0);
                Prop[1] = (defa[36] != 0);
                CountBS = (defa[37] != 0);
                Swap[1] = (defa[38] != 0);
                OkLevel = defa[39];
                Surrogate = (defa[40] != 0);
                PaletteMode = (defa[41] != 0);
                K2Mode = defa[42];
                WordWrap[0] = (defa[43] & 1) != 0;
                LastCompact = (defa[44] != 0);
                FontSize[2] = defa[45];
                Multi[0] = defa[50];
                Multi[1] = defa[51];
                SafeMode[1] = defa[52];
                Eng = defa[53];
                Delay = defa[54];
                WordWrap[1] = (defa[55] & 1) != 0;
                Exact = (defa[56] != 0);
                AutoBack[1] = (defa[59] != 0);
                Hold[1] = defa[60];
                Hold[0] = defa[61];
                AutoBack[0] = (defa[62] != 0);
                Morning = (defa[63] != 0);
                // These derived flags depend on Multi and Eng, so they are recomputed whenever
                // those change, as LOAD_REG also does at its end.
                MultiEngG1 = Multi[Eng] > 1;
                MultiAdv = MultiEngG1 || Eng != 0;
                return;
            }
            // head is the registry value name. It is "root" when FindSep(ExePath, 1) returns 0;
            // otherwise it is the slice of ExePath that starts one past that position and ends at
            // FindSep(ExePath, 0).
            string head;
            int mac = FindSep(ExePath, 1);
            if (mac == 0) head = "root"; else
            {
                mac++;
                head = ExePath.Substring(mac, FindSep(ExePath, 0) - mac);
            }
            int rc, rc2;
            byte[] rbuf;
            // tmp is the working record for both load and save; len starts at the full record size
            // so that a short file read shows up in the length check.
            byte[] tmp = new byte[SZ_ADDR];
            int len = SZ_ADDR;
            if (cmd == rgmode.LOAD_REG)
            {
                bool rz;
                FileStream fs = null;
                try
                {
                    try
                    {
                        // An open failure is treated as a missing file, not an error; no_dat then
                        // makes SAVE_REG create the file.
                        fs = new FileStream(reg_path, FileMode.Open, FileAccess.Read);
                    }
                    catch (Exception)
                    {
                        fs = null;
                    }
                    if (fs == null) no_dat = true; else
                        len = fs.Read(rdat, 0, len);
                    // rz is true only when the file exists, starts with REG_VER and filled all
                    // SZ_ADDR bytes; otherwise the file data is ignored entirely.
                    rz = !no_dat && rdat[0] == REG_VER && len == SZ_ADDR;
                }
                finally
                {
                    if (fs != null) fs.Close();
                }
                RegistryKey rk2 = Registry.CurrentUser.CreateSubKey(REG_KEY_PATH);
                // This changes the default for byte 40 before defaults are copied below, so it
                // only takes effect when the registry record is missing or shorter than 41 bytes.
                if (OsVer >= VISTA)
                    defa[40] = 1;
                rbuf = (byte[])rk2.GetValue(head);
                rk2.Close();
                // A missing value gives rc2 = 0, so the next loop copies nothing and the whole
                // record comes from defa.
                rc2 = rbuf == null ? 0 : rbuf.Length;
                if (rc2 != 0 && rbuf[0] != REG_VER) rc2 = 0; //同じキーにXP版が書き込んだものが退避してあるのを無視
                // Registry bytes are copied up to SZ_ADDR, and any extra bytes are dropped; old
                // receives the same values so SAVE_REG can tell what changed.
                for (rc = 0; rc < (rc2 < SZ_ADDR ? rc2 : SZ_ADDR); rc++) // 読み込んだ値を保管
                    old[rc] = tmp[rc] = rbuf[rc];
                for (; rc < SZ_ADDR; rc++)    // 足りない分は初期値
                    old[rc] = tmp[rc] = defa[rc];
                // The file overrides the registry only when its bytes are valid and byte 58 (Bin)
                // is set in the registry-derived record; even then, only positions with a nonzero
                // rmask come from the file.
                if (rz && tmp[58] != 0)
                {
                    for (rc = 0; rc < SZ_ADDR; rc++)
                        if (rmask[rc] != 0)
                            old[rc] = tmp[rc] = rdat[rc];
                }
                // 全体にわたる設定
                SafeMode[0] = tmp[1];
                Mincho[0] = tmp[2];
                Mincho[1] = tmp[3];
                Mincho[2] = tmp[4];
                RightAlign[0] = (tmp[5] != 0);
                RightAlign[1] = (tmp[6] != 0);
                Hist[0] = tmp[7];
                Hist[1] = tmp[8];
                FontSize[0] = tmp[9];
                FontSize[1] = tmp[10];
                EngRatio = tmp[11];
                KConv = (tmp[12] != 0);
                Bold[0] = (tmp[13] != 0);
                Bold[1] = (tmp[14] != 0);
                Quality[0] = tmp[15];
                Quality[1] = tmp[16];
                MsFont[0] = (tmp[17] != 0);
                MsFont[1] = (tmp[18] != 0);
                MsFont[2] = (tmp[19] != 0);
                MsFont[3] = (tmp[20] != 0);
                MsFont[4] = (tmp[21] != 0);
                MsFont[5] = (tmp[22] != 0);
                Delete[0] = (tmp[23] != 0);
                Sound = (tmp[24] != 0);
                Short = (tmp[25] != 0);
                Always = (tmp[26] != 0);
                Delete[1] = (tmp[27] != 0);
                ResumeMode = tmp[28];
                Swap[0] = (tmp[29] != 0);
                Mem = (tmp[30] != 0);
                // Coordinates are little-endian 16-bit pairs, and the short cast restores negative
                // values. For example, bytes 0x38 and 0xFF give 65336, which casts to -200.
                rc = (short)(tmp[31] + tmp[32] * 256);
                rc2 = (short)(tmp[33] + tmp[34] * 256);
                Loc.X = rc;
                Loc.Y = rc2;
                Prop[0] = (tmp[35] != 0);
                Prop[1] = (tmp[36] != 0);
                CountBS = (tmp[37] != 0);
                Swap[1] = (tmp[38] != 0);
                OkLevel = tmp[39];
                Surrogate = (tmp[40] != 0);
                PaletteMode = (tmp[41] != 0);
                K2Mode = tmp[42];
                WordWrap[0] = (tmp[43] & 1) != 0;
                LastCompact = (tmp[44] != 0);
                FontSize[2] = tmp[45];
                rc = (short)(tmp[46] + tmp[47] * 256);
                rc2 = (short)(tmp[48] + tmp[49] * 256);
                Sz.Width = rc;
                Sz.Height = rc2;
                Multi[0] = tmp[50];
                Multi[1] = tmp[51];
                SafeMode[1] = tmp[52];
                Eng = tmp[53];
                Delay = tmp[54];
                WordWrap[1] = (tmp[55] & 1) != 0;
                Exact = (tmp[56] != 0);
                OldUbuntu = tmp[57];
                Bin = (tmp[58] != 0);
                AutoBack[1] = (tmp[59] != 0);
                Hold[1] = tmp[60];
                Hold[0] = tmp[61];
                AutoBack[0] = (tmp[62] != 0);
                Morning = (tmp[63] != 0);
                // 範囲外の値を拒絶して丸める
                if (Hist[0] > MAX_HIST) Hist[0] = MAX_HIST;
                if (Hist[1] > MAX_HIST) Hist[1] = MAX_HIST;
                if (ResumeMode >= 3) ResumeMode = 2;
                if (Multi[0] == 0) Multi[0] = 1;
                if (Multi[1] == 0) Multi[1] = 1;
                if (Multi[0] > MAX_MULTI) Multi[0] = MAX_MULTI;
                if (Multi[1] > MAX_MULTI) Multi[1] = MAX_MULTI;
                if (Delay >= SZ_DELAY) Delay = 15;    // リソース上は16段階
                // K2Mode ends even and within 10..40: 41 clamps to 40, and 25 becomes 24 after the
                // & 254.
                if (K2Mode < 10) K2Mode = 10;
                if (K2Mode > 40) K2Mode = 40;
                K2Mode &= 254;
                // Masking keeps only bit 0, so 2 becomes 0 and 3 becomes 1.
                Mincho[0] &= 1;
                Mincho[1] &= 1;
                Mincho[2] &= 1;
                SafeMode[0] &= 1;
                SafeMode[1] &= 1;
                Eng &= 1;
                // Quality wraps into 0..6 instead of clamping, so 9 becomes 2.
                Quality[0] %= 7;
                Quality[1] %= 7;
                // 無効な値を初期値にする
                for (rc = 0; rc < EtcForm.ENG_RATIO_TBL.Length; rc++)
                    if (EngRatio == EtcForm.ENG_RATIO_TBL[rc])
                        break;
                if (rc >= EtcForm.ENG_RATIO_TBL.Length)
                    EngRatio = DEF_ENG_RATIO;
                for (rc = 0; rc < OK_COLOR_TBL.Length; rc++)
                    if (OkLevel == OK_COLOR_TBL[rc])
                        break;
                if (rc >= OK_COLOR_TBL.Length)
                    OkLevel = DEF_LEVEL;
                // Each of the three font sizes that is not in FONT_SIZE_TBL resets to 32.
                for (rc2 = 0; rc2 < 3; rc2++)   // rc2==2: リード・プリビュー共用
                {
                    for (rc = 0; rc < FONT_SIZE_TBL.Length; rc++)
                        if (FontSize[rc2] == FONT_SIZE_TBL[rc])
                            break;
                    if (rc >= FONT_SIZE_TBL.Length)
                        FontSize[rc2] = 32;
                }
                // These flags use the clamped Multi and the masked Eng, which is 0 or 1 here, so
                // Multi[Eng] is in range.
                MultiEngG1 = Multi[Eng] > 1;
                MultiAdv = MultiEngG1 || Eng != 0;
                // This picks the first table entry not greater than OkLevel, or the last entry if
                // there is none; OkLevel was already matched against the table, so the result is
                // always one of its entries.
                for (rc = 0; rc < OK_COLOR_TBL.Length - 1; rc++) // 正規化
                {
                    if (OK_COLOR_TBL[rc] <= OkLevel)
                        break;
                }
                OkLevel = OK_COLOR_TBL[rc];
                return;
            }
            if (cmd == rgmode.SAVE_REG)
            {
                // REG_VER marks the record format; loading ignores data without it.
                tmp[0] = REG_VER;
                // Byte positions must match LOAD_REG exactly; booleans are stored as 0 or 1.
                tmp[1] = (byte)SafeMode[0];
                tmp[2] = Mincho[0];
                tmp[3] = Mincho[1];
                tmp[4] = Mincho[2];
                tmp[5] = (byte)(!RightAlign[0] ? 0 : 1);
                tmp[6] = (byte)(!RightAlign[1] ? 0 : 1);
                tmp[7] = (byte)Hist[0];
                tmp[8] = (byte)Hist[1];
                tmp[9] = (byte)FontSize[0];
                tmp[10] = (byte)FontSize[1];
                tmp[11] = (byte)EngRatio;
                tmp[12] = (byte)(!KConv ? 0 : 1);
                tmp[13] = (byte)(!Bold[0] ? 0 : 1);
                tmp[14] = (byte)(!Bold[1] ? 0 : 1);
                tmp[15] = (byte)Quality[0];
                tmp[16] = (byte)Quality[1];
                tmp[17] = (byte)(!MsFont[0] ? 0 : 1);
                tmp[18] = (byte)(!MsFont[1] ? 0 : 1);
                tmp[19] = (byte)(!MsFont[2] ? 0 : 1);
                tmp[20] = (byte)(!MsFont[3] ? 0 : 1);
                tmp[21] = (byte)(!MsFont[4] ? 0 : 1);
                tmp[22] = (byte)(!MsFont[5] ? 0 : 1);
                tmp[23] = (byte)(!Delete[0] ? 0 : 1);
                tmp[24] = (byte)(!Sound ? 0 : 1);
                tmp[25] = (byte)(!Short ? 0 : 1);
                tmp[26] = (byte)(!Always ? 0 : 1);
                tmp[27] = (byte)(!Delete[1] ? 0 : 1);
                tmp[28] = ResumeMode;
                tmp[29] = (byte)(!Swap[0] ? 0 : 1);
                tmp[30] = (byte)(!Mem ? 0 : 1);
                // Each coordinate is cut to 16 bits and written low byte first; for example, -200
                // becomes 0x38, 0xFF, which LOAD_REG reassembles.
                rc = (short)Loc.X;
                rc2 = (short)Loc.Y;
                tmp[31] = (byte)(rc & 255);
                tmp[32] = (byte)((rc >> 8) & 255);
                tmp[33] = (byte)(rc2 & 255);
                tmp[34] = (byte)((rc2 >> 8) & 255);
                tmp[35] = (byte)(!Prop[0] ? 0 : 1);
                tmp[36] = (byte)(!Prop[1] ? 0 : 1);
                tmp[37] = (byte)(!CountBS ? 0 : 1);
                tmp[38] = (byte)(!Swap[1] ? 0 : 1);
                tmp[39] = OkLevel;
                tmp[40] = (byte)(!Surrogate ? 0 : 1);
                tmp[41] = (byte)(!PaletteMode ? 0 : 1);
                tmp[42] = K2Mode;
                tmp[43] = (byte)(!WordWrap[0] ? 0 : 1);
                tmp[44] = (byte)(!LastCompact ? 0 : 1);
                tmp[45] = (byte)FontSize[2];
                rc = (short)Sz.Width;
                rc2 = (short)Sz.Height;
                tmp[46] = (byte)(rc & 255);
                tmp[47] = (byte)((rc >> 8) & 255);
                tmp[48] = (byte)(rc2 & 255);
                tmp[49] = (byte)((rc2 >> 8) & 255);
                tmp[50] = (byte)Multi[0];
                tmp[51] = (byte)Multi[1];
                tmp[52] = (byte)SafeMode[1];
                tmp[53] = Eng;
                tmp[54] = (byte)Delay;
                tmp[55] = (byte)(!WordWrap[1] ? 0 : 1);
                tmp[56] = (byte)(!Exact ? 0 : 1);
                tmp[57] = (byte)OldUbuntu;
                tmp[58] = (byte)(!Bin ? 0 : 1);
                tmp[59] = (byte)(!AutoBack[1] ? 0 : 1);
                tmp[60] = (byte)Hold[1];
                tmp[61] = (byte)Hold[0];
                tmp[62] = (byte)(!AutoBack[0] ? 0 : 1);
                tmp[63] = (byte)(!Morning ? 0 : 1);
                // This finds the first masked byte that differs from the loaded value; rc2 equals
                // SZ_ADDR when no file-backed field changed.
                for (rc2 = 0; rc2 < SZ_ADDR; rc2++)
                {
                    if (rmask[rc2] != 0 && tmp[rc2] != old[rc2])
                        break;
                }
                // The file is rewritten only when Bin is on and the file was missing at load or a
                // masked field changed. If the file cannot be opened, the write is skipped without
                // notice.
                if (Bin && (no_dat || rc2 < SZ_ADDR))
                {
                    FileStream fs = null;
                    try
                    {
                        try
                        {
                            fs = new FileStream(reg_path, FileMode.Create, FileAccess.Write);
                        }
                        catch (Exception)
                        {
                            fs = null;
                        }
                        len = SZ_ADDR;
                        if (fs != null)
                            fs.Write(tmp, 0, len);
                    }
                    finally
                    {
                        if (fs != null) fs.Close();
                    }
                }
                // The registry value is written only if some byte differs from old, so an
                // unchanged session leaves the registry untouched.
                for (rc2 = 0; rc2 < SZ_ADDR; rc2++)
                {
                    if (tmp[rc2] != old[rc2])
                        break;
                }
                if (rc2 == SZ_ADDR)
                    return;
                RegistryKey rk = Registry.CurrentUser.CreateSubKey(REG_KEY_PATH);
                rk.SetValue(head, tmp);
                rk.Close();
            }
        }

        // 設定ファイルを保存
        private static void SaveSetting()
        {
            // Writes ListPath, TextPath and the four RecBase lists as UTF-16 lines, ending each
            // list with a blank line; the list order follows the (Eng << 1) | i index that Report
            // fills. If the file cannot be opened, the text is still built but nothing is written,
            // and SaveDone and Modify keep their values.
            int h, i;
            StreamWriter sw = null;
            try
            {
                try
                {
                    sw = new StreamWriter(ConfPath, false, Encoding.Unicode);
                }
                catch (Exception)
                {
                    sw = null;
                }
                string text = string.Format("{0}\r\n{1}\r\n", ListPath, TextPath);
                for (h = 0; h < 4; h++)
                {
                    for (i = 0; i < RecNum[h]; i++)
                    {
                        text += RecBase[h, i];
                        text += "\r\n";
                    }
                    text += "\r\n";
                }
                if (sw != null)
                {
                    SaveDone = 1;
                    sw.Write(text);
                    Modify = false;
                }
            }
            finally
            {
                if (sw != null) sw.Close();
            }
        }

        ////////////////////////////////////////////////////////////////
        // 成績ログ書き出し

        // タイマー値ぶんを展開
        private static uint Extract(uint deno)
        {
            // Divides the shared remainder by deno and leaves the rest in ExtractVal, so calls
            // with falling units split one value into fields.
            uint r = ExtractVal / deno;
            ExtractVal -= r * deno;
            return r;
        }

        // 経過タイム文字列の作成
        private static string SetTimeStr(uint s)
        {
            // s counts fifth-second ticks: 5 per second, 300 per minute, 18000 per hour and 432000
            // per day, and the last remainder times 2 gives tenths. Tracing s = 18306: the hour
            // step gives 1 leaving 306, the minute step gives 1 leaving 6, and the second step
            // gives 1 leaving 1 tick. The result is "1:01:01.2".
            ExtractVal = s;
            uint d = Extract(432000);
            uint h = Extract(18000);
            uint m = Extract(300);
            uint c = Extract(5);
            // Leading zero fields are dropped, so short times show only minutes, seconds and
            // tenths.
            if (d > 0)
                return string.Format("{0}日{1:0#}:{2:0#}:{3:0#}.{4}", d, h, m, c, ExtractVal * 2);
            else
            if (h > 0)
                return string.Format("{0}:{1:0#}:{2:0#}.{3}", h, m, c, ExtractVal * 2);
            else
                return string.Format("{0}:{1:0#}.{2}", m, c, ExtractVal * 2);
        }

        // 今を文字列化
        private void GetToday()
        {
            DateTime dt = DateTime.Now;
            // With Morning set, a time before MORNING counts as the previous day, with the hour
            // shown past 24; 2:30 is written as 26:30 under the previous day's date.
            if (dt.Hour < MORNING && Morning)
            {
                dt = dt.AddDays(-1);
                Today = dt.ToString("yyyy/MM/dd(ddd)");
                Today += (dt.Hour + 24).ToString("00");
                Today += dt.Minute.ToString(":00");
                return;
            }
            Today = DateTime.Now.ToString("yyyy/MM/dd(ddd)HH:mm");
        }

        // 級と記録を数字にする
        private static uint Key(string p)
        {
            // Reads the characters before the first '/' as a decimal number and skips full-width
            // spaces. Each digit is offset from 65296, which is '0' + 65248, the shift Report
            // applies to digits. For example, a full-width-space-padded "１２３/分" gives 123.
            uint n = 0;
            char ch;
            for (int i = 0; i < p.Length && (ch = p[i++]) != '/'; )
                if (ch != 12288)      // 全角スペース回避
                    n = n * 10 + (ch - 65296U);
            return n;
        }

        // 記録をログへ追加
        private bool AppendLog(string dst, bool f, Data p)
        {
            uint m, s;
            bool result = false;
            StreamWriter sw = null;
            // SaveDone is set before the open attempt, so it is set even when the log cannot be
            // opened.
            SaveDone = 1;
            try
            {
                try
                {
                    // When f is true, append is false, so the file is created or overwritten and
                    // gets the header row first.
                    sw = new StreamWriter(dst, !f, Encoding.GetEncoding("shift_jis"));
                }
                catch (Exception)
                {
                    sw = null;
                }
                if (sw != null)
                {
                    if (f)  // 新規作成の場合はタイトル行を書く
                        sw.Write("日付,余白,修正速度,修正打数,純速度,純打数,誤打数,正打率%,時間,漢字打数,漢字倍率,漢字加算,漢字率%,進捗率%,テキスト名\r\n");
                    // The value from Plus(p.lap, 2) is divided by 5, then split into units of 3600
                    // and 60, with the remainder printed last. A zero total is raised to 1 and
                    // shows as 0:00:01.
                    ExtractVal = Plus(p.lap, 2) / 5;
                    if (ExtractVal == 0) ExtractVal = 1;
                    m = Extract(3600);
                    s = Extract(60);
                    if (sw != null)
                    {
                        sw.Write(string.Format(
                            "{0},,{1},{2},{3},{4},{5},{6}.{7:0#},{8}:{9:0#}:{10:0#},{11},{12},{13},{14},{15}.{16:" + LOG_STR + "},\"{17}\"\r\n",
                            Today, p.speed2, p.ok2, p.speed, p.ok, p.miss,
                            p.ratio_w, p.ratio_d, m, s, ExtractVal, p.kanji,
                            K2Str(), p.kanji2, p.k_ratio, p.per_w, p.per_d, TextName));
                    }
                    // result is true whenever the file opened, meaning the writes were attempted.
                    result = true;
                }
            }
            finally
            {
                if (sw != null) sw.Close();
            }
            return result;
        }

        // 保護付きイベント処理
        private void MyDoEvents()
        {
            // This is a re-entry guard: if DoEvents dispatches a handler that calls MyDoEvents
            // again, the inner call returns at once instead of nesting a message loop.
            if (ProtectEvents > 0) return;
            ProtectEvents++;
            Application.DoEvents();
            ProtectEvents--;
        }

        // キーボード状態で対応
        private static sbyte GetKey(int idx)
        {
            return KeyboardState[idx];
        }
        //////////////////////////////////////////////////
        // 終了画面
        private bool Report(int yesno)
        {
            // The totals add the current values (Ok, K2, Lap, Miss) to the accumulated sums.
            Data p = new Data(OkSum + Ok, K2Sum + K2,
                                Plus(LapSum, Lap), Plus(MissSum, Miss), 100 * LOG_NUM);
            // dpm2 / 10 and dpm2 % 10 print speed2 / 5 with one decimal; speed2 = 253 gives dpm2 =
            // 506 and "wpm50.6".
            uint dpm2 = p.speed2 * 2;
            string s, s2, rep;
            System.Windows.Forms.DialogResult d;
            // While a finished run is held, Today is taken once and Done2 moves to DONE2_PROTECT,
            // so later calls keep the same timestamp.
            if (Done != 0 && Done2 == d2mode.DONE2_HOLD)
            {
                GetToday();
                Done2 = d2mode.DONE2_PROTECT;   // 今を更新
            }
            s = SetTimeStr(p.lap);
            ExtractVal = ReadTime;
            // ReadTime is split into units of 60000 and 1000, and the remainder is printed with
            // three digits; 83456 gives 1:23.456.
            uint min = Extract(60000);
            uint sec = Extract(1000);
            rep = "漢字倍率\t" + K2Str()
                + "\n正打数\t{0}字:内漢字加算{1}\n誤打数\t{2}字\n正打率\t{3}.{4:0#}%\n時間\t{5}"
                + "\n速度\t{6}字/分\n\t{7}.{8:0#}字/秒\n\twpm{9}.{10}\n読込時間{11}:{12:0#}.{13:00#}"
                + "\nAscii率{14}%\n漢字率{15}%";
            s2 = string.Format(rep, p.ok2, p.kanji2, p.miss, p.ratio_w, p.ratio_d,
                s, p.speed2, p.cpc_w, p.cpc_d, dpm2 / 10, dpm2 % 10,
                min, sec, ExtractVal, EngPer, K2Per);
            // With yesno 0, or with yesno 1 after the result was already saved, Report only shows
            // the summary and saves nothing.
            if (yesno == 0 || (yesno == 1 && Done2 == d2mode.DONE2_YES))
            {
                MsgBox1(s2, System.Windows.Forms.MessageBoxButtons.OK);
                return false;
            }
            GetDefPath(out string dst, ExePath, Eng != 0 ? LOG_NAME_E : LOG_NAME_J);
            // CheckFile's result is passed to AppendLog, where true selects overwrite-with-header.
            bool f = CheckFile(dst);
            rep = "この記録を「最近の成績」と\n";
            rep += FileNameOrPath(dst);
            if (yesno == 1)
            {
                rep += "\nの両方に保存しますか？";
                // Waits until Shift and Space are released, so a key still held from
                // typing cannot answer the dialog.
                while (NativeMethods.GetKeyState(VK_SHIFT) < 0 || NativeMethods.GetKeyState(VK_SPACE) < 0)
                {
                    Thread.Sleep(20);
                    MyDoEvents();
                }
                // No marks the result unsaved and returns false. Cancel also marks it unsaved but
                // returns true, the only path on which Report returns true. Yes falls through to
                // saving.
                d = MsgBox2(s2, rep, MbYesNoCancel);
                if (d == System.Windows.Forms.DialogResult.No)
                {
                    Done2 = d2mode.DONE2_NO;
                    return false;
                }
                if (d == System.Windows.Forms.DialogResult.Cancel)
                {
                    Done2 = d2mode.DONE2_NO;
                    return true;
                }
            }
            // For yesno values other than 0 and 1 no dialog is shown, and this check stops a
            // result that was already saved from being logged again.
            if (Done2 == d2mode.DONE2_YES)
                return false;
            Done2 = d2mode.DONE2_YES;
            AppendLog(dst, f, p);
            // The entry starts with the speed and count padded to widths 4 and 6. Before the first
            // '字', digits become full-width and spaces become full-width spaces; speed2 = 85
            // yields two full-width spaces then '８５', which Key reads back as 85.
            rep = string.Format("{0,4}/分{1,6}字　{2} {3} ", p.speed2, p.ok2, Today, K2Str());
            System.Text.StringBuilder t = new System.Text.StringBuilder();
            int i;
            char ch;
            for (i = 0; i < rep.Length && (ch = rep[i]) != '字'; i++)
            {
                if (ch >= '0' && ch <= '9') ch = (char)(ch + 65248);
                if (ch == ' ') ch = (char)12288;
                t.Append(ch);
            }
            for (; i < rep.Length; i++)
                t.Append(rep[i]);
            t.Append(TextName);
            // idx = (Eng << 1) | i picks the recent list (i = 0, always inserted at the top) or
            // the ranking list (i = 1). A ranking entry goes before the first entry whose Key is
            // not greater than speed2, so ties place the new result above the older ones.
            for (i = 0; i < 2; i++)
            {
                int idx = (Eng << 1) | i;
                int p2 = 0;
                if (i != 0)
                    for (; p2 < RecNum[idx]; p2++)
                        if (p.speed2 >= Key(RecBase[idx, p2]))
                            break;
                // Lists grow up to RECORD entries. Once a list is full, the entries from p2 down
                // shift by one and the last is dropped. A ranking result slower than every stored
                // entry gives p2 == RECORD and is not inserted.
                if (RecNum[idx] < RECORD) RecNum[idx]++;
                if (p2 < RecNum[idx])
                {
                    for (int j = RecNum[idx] - 1; j > p2; j--)
                        RecBase[idx, j] = RecBase[idx, j - 1];
                    RecBase[idx, p2] = t.ToString();
                }
            }
            // Settings and records are written after every saved result, whatever AppendLog
            // returned.
            SaveSetting();
            return false;
        }

        /// <summary>
        /// TextTemp packs sixteen 2-bit modes per element, and &gt;&gt; binds tighter than &amp;.
        /// For i = 37 this reads element 2, shifts right by 10 and keeps the low two bits.
        /// </summary>
        private static chmode GetChmode(int i)
        {
            return (chmode)(TextTemp[i >> 4] >> ((i & 15) * 2) & 3);
        }

        /// <summary>
        /// Adds 0 or 2 for proportional spacing to the Mincho flag, which is 0 or 1. The result is
        /// 0..3, and WriteText compares it with pfont to detect a font change.
        /// </summary>
        private int TextFontType()
        {
            return (Prop[Eng] ? 2 : 0) + Mincho[1 + Eng];
        }
        // 復習テキスト本文を作成
        private void WriteText()
        {
            // k is the pixel budget for the built string, and lx is the width budget for the text
            // that ends at PosRaw, capped at LimitX.
            int k = CtrlX * Multi[Eng];     // 文字列の右端のひとつ手前まで
            int i;
            int xsiz = Hist[Eng];
            // Each history character is counted as FontSize + 1 pixels, plus one when bold; 20
            // characters at size 16 give lx = 340.
            int zsiz = FontSize[0] + 1 + (Bold[0] ? 1 : 0);
            int lx = xsiz * zsiz;           // 表示エリアの横幅（ピクセル）
            int r = 0;
            int l = 0;
            int dr = 0;
            if (lx > LimitX) lx = LimitX;
            // A layout change (a different history length, a larger font, a narrower width or
            // another font type) clears PreventScr so the window is recomputed. The p* fields keep
            // this layout for the next call's comparison.
            if ((xsiz != phist) || (zsiz > pfsize) || (k < pctrlx) || TextFontType() != pfont)
            {
                PreventScr = false;     // 条件がそろうまで抑制する
            }
            pctrlx = k;
            phist = xsiz;
            pfsize = zsiz;
            pfont = TextFontType();
            // ここから先はスクロールを抑制する
            if (PreventScr) return;
            // 文字列の切り出し位置を決める
            HeadOfs = Head;
            // HeadOfs holds the old Head so the shift can be reported at the end; the device
            // context opened here must be released by CloseDC before the method returns.
            OpenDC(hFontText);
            Head = PosRaw;
            // Walks Head back from PosRaw one cell at a time, or two when the earlier cell is a
            // SECOND half. It stops when the text from the candidate start to PosRaw would be
            // wider than lx, so Head ends at the last start that still fits.
            while (Head != 0)
            {
                i = Head - 1;
                if (GetChmode(i) == chmode.SECOND) i--;
                if (i < 0)
                    i = 0;
                checked
                {
                    // The checked block makes an overflow in the length arithmetic throw instead
                    // of wrapping.
                    NativeMethods.GetTextExtentPoint32(hDC, new string(TextW, i, PosRaw - i), PosRaw - i, out Size rz);
                    if (rz.Width > lx)
                        break;
                }
                Head = i;
            }
            // 文字列を作る
            StringBuilder sb = new StringBuilder();
            // Appends at most MaxEdit characters from Head and stops at a zero char. Every 10
            // non-FIRST characters, the segment since dr is measured and added to l, and the loop
            // ends once l exceeds k, so measuring costs one call per ten characters.
            for (i = 0; i < MaxEdit; i++)
            {
                if (TextW[Head + i] == 0)
                    break;
                sb.Append(TextW[Head + i]);
                if (GetChmode(Head + i) != chmode.FIRST)
                {
                    if (++r == 10)
                    {
                        checked
                        {
                            NativeMethods.GetTextExtentPoint32(hDC, sb.ToString(dr, i - dr), i - dr, out Size rz);
                            l += rz.Width;
                            if (l > k)
                                break;
                        }
                        r = 0;
                        dr = i;
                    }
                }
            }
            CloseDC();
            ExamW = sb.ToString();
            MySetWindowText(hText, ExamW);
            // HeadOfs becomes the distance Head moved in this call; it is positive when the window
            // advanced.
            HeadOfs = Head - HeadOfs;
        }
    }
}
