/*
 * Holds the shared state, constants and small helpers of a typing-practice window. The constants
 * include Win32 message and key codes, settings defaults, and position-matched tables that pair
 * full-width and half-width kana and symbols. Much of the state is static fields that track
 * position, correct keys and misses, timing, fonts and the mouse cursor, so the other parts of the
 * partial class share it. The helpers do overflow-safe arithmetic, extend the millisecond tick
 * into a 200 ms count that survives wraparound, classify ANSI bytes and UTF-16 units, and check
 * and split paths. They also query the IME and wrap message boxes so the cursor is shown and focus
 * restored around them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace typingCS
{
    public partial class MainForm : Form
    {
        public const int MORNING = 5;

		/// <summary>
		/// Win32 values from the Windows headers, for show states, edit-control messages, IME
		/// composition strings, virtual-key codes, hooks and mouse and timer messages used with
		/// NativeMethods.
		/// </summary>
		const int SW_HIDE = 0;
		const int SW_SHOWMINIMIZED = 2;
		const int SW_SHOWNORMAL = 1;
		const int EM_SETWORDBREAKPROC = 0x00D0;
		const int EM_GETWORDBREAKPROC = 0x00D1;
		const int WB_ISDELIMITER = 2;
		const uint DOWN = 0x0000;
		const uint UP = 0x0002;
		const int SCS_SETSTR = 9;
		const int GCS_COMPSTR = 8;
		const uint EN_UPDATE = 1024; /*0x400*/
		const uint WM_COMMAND = 273;
		const uint EM_GETMARGINS = 212;
		const uint EM_SETMARGINS = 211;
		const uint EC_LEFTMARGIN = 1;
		const uint EC_RIGHTMARGIN = 2;
		const int VK_CONTROL = 17;
		const int VK_SHIFT = 16;
		const int VK_MENU = 18;
		const int VK_DELETE = 0x2E;
		const int VK_RETURN = 13;
		const int VK_TAB = 9;
		const int VK_ESCAPE = 27;
		const int VK_SPACE = 32;
		const int VK_BACK = 8;
		const int VK_DOWN = 40;
		const int BM_CLICK = 0x00F5;
		const int WH_KEYBOARD = 2;
		const int WH_MOUSE = 7;
		const int HC_NOREMOVE = 3;
		const int HC_ACTION = 0;
		const int WM_LBUTTONDOWN = 513;
		const int WM_RBUTTONDOWN = 516;
		const int WM_MOUSEMOVE = 512;
		const int WM_DISPLAYCHANGE = 126;
        const int WM_TIMER = 275;
        public const int WM_IME_ENDCOMPOSITION = 270;

        const int D_NUM = 0;
        const int D_MISS = 0;
        const int D_SPEED = 0;
        const int D_DAY = 0;
        const string BASE_NAME = "typing";
        const string DEF_TEXT_FILE = @"\Text\Test.txt";
        const string DEF_LIST_FILE = @"\List\QWERTY.list.txt";
        const int SZ_SP_CHAR = 4;
        const int MAX_PATH = 260;
        const int MAX_REC = 320;
        /// <summary>
        /// GetTickTime divides milliseconds by this, so one tick unit is 200 ms; for example 1,000
        /// ms gives 5 units.
        /// </summary>
        const int TICK_PITCH = 200;
        public const int MAX_MULTI = 5;
        public const int TICK_SEC = 5;
        const int RECORD = 20;
        const int MAX_HIST = 12;
        public const int MAX_HOLD = 18;
        const int MAX_POOL = 12;
        const int MAX_COPY = 32;
        const int SZ_A = 3;
        const int MIN_POOL0 = 12;
        const int MIN_POOL = 12;
        const int MOUSE_HIDE = 1000;
        const int SAVE_HOLD = 1300;
        const int VISUAL_HOLD = 333;
        const int MARGIN_LEFT = 1;
        const int MARGIN_RIGHT = 1;
        const int MARGIN_TOP = 1;
        const int MARGIN_BOTTOM = 1;
        const int INTERVAL_Y = 1;
        public const int DLG_FONT_SIZE = 14;
        public const int DLG_OK_Y = 28;
        public const int DLG_OK_AREA_Y = 70;
        public const int DLG_OK_X = 112;
        public const int DLG_OK_BETWEEN = 28;
        public const int DLG_MARGIN_LEFT = 14;
        public const int DLG_MARGIN_RIGHT = 14;
        public const int DLG_MARGIN_TOP = 14;
        public const int DLG_INTERVAL = 27;
        public const int DLG_LABEL = 140;
        public const int DLG_WIDTH = 238;
        public const int DLG_COMBO_NUM = 84;
        public const int DLG_FONT_NUM = 56;
        public const int DLG_RESUME = 182;
        public const int DLG_COMB_RESUME = 140;
        public const int DLG_FONT_WIDTH = 154;
        public const int DLG_SIZE_LABEL = 70;
        public const int DLG_QUALITY_LABEL = 56;
        public const int DLG_COMB_QUALITY = 196;
        const int ALT_SUR_W = '\xFF20';
        const int MAX_LEVEL = 20;
        const string RIGHT_FILL = " ";
        const int DEF_DELETE = 1;
        const int DEF_LIST_SIZE = 32;
        const int DEF_TEXT_SIZE = 40;
        const int DEF_WINE_SIZE = 34;
        const int DEF_COMPACT_SIZE = 12;
        const int DEF_JPN_HIST = 4;
        const int DEF_ENG_HIST = 6;
        const int DEF_ENG_RATIO = 90;
        const int DEF_QUALITY = 2;
        const int DEF_SHORT = 1;
        const int DEF_KCONV = 1;
        const int DEF_K2MUL = 18;
        const int DEF_DELAY = 4;
        const int DEF_RESERVED = 250;
        public const byte BLACK_LEVEL = 128;
        const byte DEF_LEVEL = 192;
        const byte FULL = 255;
        const byte HALF = 128;
        const int MIN_HX = 31;
        const int MIN_HY = 1;
        const int MAX_HX = 120;
        const int MAX_HY = 60;
        const int WM_APP = 32768;
        /// <summary>
        /// A private message just above WM_APP (0x8000), the start of the range Windows leaves to
        /// applications.
        /// </summary>
        const int WM_NO_MULTI = WM_APP + 1;
        const int REG_VER = 14;
        const int WINXP = 501;
        const int VISTA = 600;
        const int WIN7 = 601;
        const int WIN8 = 602;
        const int WIN10 = 604;
        const char NO_BREAK_SPACE = '\u00A0';
        const char SOFT_HYPHEN = '\u00AD';
        const char EN_QUAD = '\u2000';
        const char EN_SPACE = '\u2002';
        const char EM_SPACE = '\u2003';
        const char FIGURE_SPACE = '\u2007';
        const char HAIR_SPACE = '\u200A';
        const char ZERO_WIDTH_JOINER = '\u200D';
        const char MIDDLE_DOT = '\u00B7';
        const char BULLET = '\u2022';
        const char MINUS_SIGN = '\u2212';
        const char WAVE_DASH = '\u301C';
        const char U_DAKUTEN = '\u3094';
        const char COMB_DAKU = '\u3099';
        const char COMB_HDAK = '\u309A';
        const int MAX_LIST_SIZE = 8192;
        const int CONF_SIZE = 26152;
        /// <summary>
        /// CheckText picks the 100 MiB or the 500 MiB limit by IntPtr.Size, so a 64-bit process can
        /// open larger text files.
        /// </summary>
        const int MAX_TEXT_SIZE32 = 100 * 1024 * 1024;
        const int MAX_TEXT_SIZE64 = 500 * 1024 * 1024;
        const int BIG_SIZE = 1024 * 1024;
        const int READ_SIZE = 65536;
        const int COUNT_SIZE = 262144;
        /// <summary>
        /// The extension table in CheckText is built with this as its explicit size, so its
        /// initializer must list exactly ten entries or the code does not compile.
        /// </summary>
        const int GROUP_SIZE = 10;
        const int DISP_FREQ = 500;
        const int EDIT_X = 6;
        const int EDIT_Y = 7;
        const int INFO_Y = 4;
        const int FROM_Y = 0;
        /// <summary>
        /// U+FEFF is the byte order mark; RBOM is the same mark read with its bytes swapped.
        /// ControlW treats BOM as a control character.
        /// </summary>
        const int BOM = 0xFEFF;
        const int RBOM = 0xFFFE;
        const int MZ = 0x5A4D;
        const int MAX_EDIT = 461;
        const int MAX_PIXEL = 32000;
        const int MAX_UTF16 = 2048;
        const int MISS_RET = -2;
        const int FORCE_LOG = -1;
        const int NOMOVE_LOG = -2;

        public const int SZ_HIST = 13;
        public const int SZ_DELAY = 16;
        public const int SZ_K2 = 16;

		const string CONF_FILE_EXT = "\\typing.cfg";
		const string BIN_FILE_EXT = "\\typing.bin";
		const string LOG_NAME_J = "\\通常ログ.j.csv";
		const string LOG_NAME_E = "\\通常ログ.e.csv";
		const string AUTO_NAME_J = "\\分割ログ.jj.csv";
		const string AUTO_NAME_E = "\\分割ログ.ee.csv";
		const string POS = "pos";
		const string POS_FILE_EXT = ".pos";
		const string POS_FILE_EXT3 = "$pos";
		const string CLASS_NAME = "typing";
		const string START_JPN = "■スペースでスタート■";
		const string START_ENG = "■入力開始でスタート■";
		const string IME_CANCEL = "未定文字があるので取消されました";
		const string RETRY_MSG = " [Home]でRetry";
		const string REG_KEY_PATH = "Software\\velrevan\\typing";
		const string DAKU_HAN = "ｶｷｸｹｺｻｼｽｾｿﾀﾁﾂﾃﾄﾊﾋﾌﾍﾎｳ";
		const string HDAK_HAN = "ﾊﾋﾌﾍﾎ";
		/// <summary>
		/// Three characters per entry: a full-width voiced katakana, then its half-width base and
		/// the half-width voiced mark, e.g. ガ followed by ｶ and ﾞ.
		/// </summary>
		const string DAKU_TBL =
				"ガｶﾞギｷﾞグｸﾞゲｹﾞゴｺﾞ" +
				"ザｻﾞジｼﾞズｽﾞゼｾﾞゾｿﾞ" +
				"ダﾀﾞヂﾁﾞヅﾂﾞデﾃﾞドﾄﾞ" +
				"バﾊﾞビﾋﾞブﾌﾞベﾍﾞボﾎﾞ" +
				"パﾊﾟピﾋﾟプﾌﾟペﾍﾟポﾎﾟ" +
				"ヴｳﾞ";
		/// <summary>
		/// Two characters per entry, half-width first and full-width second; the last four entries
		/// map ｶ to both ヵ and ヶ, ｲ to ヰ and ｴ to ヱ.
		/// </summary>
		const string KANA_HAN =
				"｡。｢「｣」､、･・ｰーﾞ゛ﾟ゜" +
				"ｦヲｧァｨィｩゥｪェｫォｬャｭュｮョｯッｱアｲイｳウｴエｵオｶカｷキｸクｹケｺコｻサｼシｽスｾセｿソ" +
				"ﾀタﾁチﾂツﾃテﾄトﾅナﾆニﾇヌﾈネﾉノﾊハﾋヒﾌフﾍヘﾎホﾏマﾐミﾑムﾒメﾓモﾔヤﾕユﾖヨﾗラﾘリﾙルﾚレﾛロﾜワﾝン" +
				"ｶヵｶヶｲヰｴヱ";
		const int KANA_KIGO = 8;
		/// <summary>
		/// Both parts hold 57 characters and pair with HAN_TBL by index, e.g. 【 with [, ￥ with a
		/// backslash and × with *. An edit to one table must keep the other in step.
		/// </summary>
		const string SYM_TBL = "ΟО￤│┃─━┼╋゛゜、。・「」『』　ー―‐”“’￥‘〔〕【】" +
				"〈〉《》≪≫♯´〓￣′″…‥●〇○◯◎×※☆★→←§";
		const string HAN_TBL = "OO|||--++ﾞﾟ､｡･｢｣｢｣ ---\"\"'\\`[][]" +
				"<><><>#'=~'\"･･･OOO@*･･･><$";
		/// <summary>
		/// Three characters per entry: a precomposed kana, its base kana and the spacing voiced or
		/// semi-voiced mark, covering hiragana first and then katakana.
		/// </summary>
		const string DAKU_CONV =
				"がか゛ぎき゛ぐく゛げけ゛ごこ゛" +
				"ざさ゛じし゛ずす゛ぜせ゛ぞそ゛" +
				"だた゛ぢち゛づつ゛でて゛どと゛" +
				"ばは゛びひ゛ぶふ゛べへ゛ぼほ゛" +
				"ぱは゜ぴひ゜ぷふ゜ぺへ゜ぽほ゜" +
				"ヴう゛" +
				"ガカ゛ギキ゛グク゛ゲケ゛ゴコ゛" +
				"ザサ゛ジシ゛ズス゛ゼセ゛ゾソ゛" +
				"ダタ゛ヂチ゛ヅツ゛デテ゛ドト゛" +
				"バハ゛ビヒ゛ブフ゛ベヘ゛ボホ゛" +
				"パハ゜ピヒ゜プフ゜ペヘ゜ポホ゜" +
				"ヴウ゛";
		const uint DUMMY_ADD = 0xFFFFFF;
		/// <summary>
		/// DAKU_ZEN and DAKU_HAN list the same 21 bases in the same order, and so do HDAK_ZEN and
		/// HDAK_HAN with five, so an index found in one string selects the counterpart in the
		/// other.
		/// </summary>
		const string DAKU_ZEN = "カキクケコサシスセソタチツテトハヒフヘホウ";
		const string HDAK_ZEN = "ハヒフヘホ";
		const string IconData =
				"AAABAAIAICAQAAAAAADoAgAAJgAAABAQEAAAAAAAKAEAAA4DAAAoAAAAIAAAAEAAAAABAAQAAAAAAIAC" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"gAAAgAAAAICAAIAAAACAAIAAgIAAAICAgADAwMAAAAD/AAD/AAAA//8A/wAAAP8A/wD//wAA////" +
				"AAB3" + "d3d3d3d3d3d3d3d3" + "d3AA" +
				"AAAAAAAAAAAAAAAA" + "AAB3" +
				"D///" + "////////////////" + "Bw/w" +
				"AAAAAAAAAADwAAAA/wcP" +
				"8PD///////Dw8P/w8P8H" +
				"D/AAAAAAAAAAAPAAAPD/Bw/w" +
				"8PDw8PDw8PDw8PAA/wcP" +
				"8AAAAAAAAAAA8AAA8P8H" +
				"D/Dw8PDw8PDw8PDw8PD/Bw/w" +
				"AAAAAAAAAADwAAAA/wcP" +
				"////////////////" + "//8H" +
				"D/AAAAAAAAAAAP//////Bw/w" +
				"8PDw8PDw8PD//////wcP" +
				"8AAAAAAAAAAA//////8H" +
				"D///" + "////////////////" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAA" +
				"wAAAAYAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAA" +
				"AAABgAAAA////8f////H////7////8f+iqqP/AAAH/iqqr/x////4/////f////j////9////+P////3////4/////f///8o" +
				"AAAAEAAAACAAAAABAAQAAAAAAMAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"gAAAgAAAAICAAIAAAACAAIAAgIAAAICAgADAwMAAAAD/AAD/AAAA//8A/wAAAP8A/wD//wAA////" +
				"AAAAAAAAAAAA" +
				"D/////////APDw8PDw8P8A/w8PDw8PDwDw8PDw8PD/AP8PDw8P//8A/////////w" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"gAEA" +
				"AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" +
				"AIABAAD/8wAA//MAAPADAADgBwAAz/8AAJ//AACf/wAAn/8AAA==";

        const int SZ_ADDR = 64;
        const byte DEF_RESUME = 2;
        const uint SPI_GETSCREENSAVERRUNNING = 114;
        const uint SPI_GETWORKAREA = 48;

        const string Empty =
            "が空です。\n\n配列のみを最前面に小さく表示します。\n\n元に戻すには空でない例題テキストを開き直します。";
        const string nochange = "変更すべきファイルがない";

        /// <summary>
        /// These are held in fields. A delegate handed to native code as a callback must stay
        /// referenced while the callback can still run, or the garbage collector may reclaim it.
        /// </summary>
        public EditWordBreakProcHandler EditWordBreakProcDelegate;
        public EditWordBreakProcHandler OldEditWordBreakProcDelegate;
        public HookHandler KeyHookDelegate;
        public HookHandler MouseHookDelegate;
        private IntPtr hKeyHook;
        private IntPtr hMouseHook;

		static int INFO_NUM;
		static string INFO_STR;
		public static uint LOG_NUM;
		static string LOG_STR;
		static int OsVer;
		OSVERSIONINFOEX RtlInfo;
		static char[] TextW;
        static char[] Temp;
		static uint[] TextTemp;
        static System.Drawing.Font FontList;
        static System.Drawing.Font FontText;
        public static System.Drawing.Font FontDlg;
        static int CompactMode;
        static int GoogleY;
        static int ListLen;
        static int Scan;
        static uint TickPrev;
        /// <summary>
        /// GetTickTime adds one each time the 32-bit tick count is seen to wrap, which extends the
        /// count to 64 bits.
        /// </summary>
        static uint TickHigh;
        static uint StartTime;
        static uint CurrTime;
        static uint Ok;
        static uint K2;
        static uint Lap;
        static uint LapSum;
        static uint Miss;
        static uint MissSum;
        static uint OkSum;
        static uint K2Sum;
        static uint ExtractVal;
        static uint DataSize;
        static uint ScrSave;
        public static bool HavePair;
        public static bool HaveShort;
        public static bool HaveHanKana;
        public static bool HaveKanji;
        static uint ReadTime;
        static int hIMC;
        static int PosRaw;
        static int Pos;
        static int CntPrev;
        static int FromLen;
        static int InitPos;
        static int InitPosOld;
        static uint InitOk;
        static uint InitK2;
        static uint InitMiss;
        static uint InitLap;
        static int NumRaw;
        static bool PrevShort;
        public static int Num;
        static int Head;
        static int CtrlX;
        static int LimitX;
        static int ListY;
        static int WindowX;
        static int WindowY;
        static int PositionY;
        static uint MaxImageSize;
        static int Done;
        static int SaveDone;
        static d2mode Done2;
        static int Ofs;
        static bool AfterMiss;
        /// <summary>
        /// A nesting counter that MySetWindowText raises for the length of a Text assignment.
        /// </summary>
        static int Protect;
        static int CopyStart;
        static int CopySize;
        static bool Sound;
        static bool Morning;
        static byte Eng;
        static bool LastCompact;
        static bool PrevCompact;
        static bool CountBS;
        static int Delay;
        static bool AfterBS;
        static bool AfterBS2;
        static bool OldIme;
        static bool PreventScr;
        static bool AfterMissBS;
        static int HeadOfs;
        static int PrevIme;
        static bool Exact;
        static int OldUbuntu;
        static bool Always;
        static bool KConv;
        static bool Surrogate;
        static bool PaletteMode;
        public static byte K2Mode;
        static bool Short;
        static byte ResumeMode;
        static bool Bin;
        static int EngRatio;
        public static int EngPer;
        static int K2Per;
        static bool Modify;
        enum enmode
        {
            ASC,
            UTF8,
            UTF16L,
            UTF16B,
            EUC,
            SJIS
        }
        static enmode EncodeMode;
        static int PostExist;
        static int FillWidth;
        static int FillMargin;
        static int DlgMargin;
        static int MaxEdit;
        static int SafeNewIme;
        static bool Mem;
        static uint LastMove;
        /// <summary>
        /// True while the cursor is hidden; ShowMouse clears it, so Cursor.Show runs once for each
        /// hide.
        /// </summary>
        static bool HideFlag;
        static bool DisableMode;
        static uint GreenTime;
        static string GreenStr;
        static uint LastVisual;
        static int ConvIdx;
        /// <summary>
        /// The SafeMode entry is chosen by MultiAdv (1 when set, 0 otherwise) and then ORed with
        /// SafeNewIme.
        /// </summary>
        static int SAFEMODE() { return SafeMode[MultiAdv ? 1 : 0] | SafeNewIme; }
        static uint StartRead;
        static int CountII;
        static int CountJJ;
        static int CountKK;
        static IntPtr hDC;
        static IntPtr pOldFont;
        static bool ResetDisplay;
        static FileStream hImg;
        static int ImgDepth;
        /// <summary>
        /// Adds with saturation: when the sum wraps, it is smaller than a. For example,
        /// Plus(4294967290, 10) wraps to 4, which is less than a, so the result is uint.MaxValue.
        /// </summary>
        public static uint Plus(uint a, uint b)
        {
            uint c = a + b;
            if (c < a) {
                c = uint.MaxValue;
            }
            return c;
        }
        /// <summary>
        /// Lead byte of a two-byte ANSI character: 129 to 159 or 224 to 252. Both bounds exclude
        /// the values next to them.
        /// </summary>
        static bool FirstOfPairA(byte c)
        {
            return c > 128 && c < 160 || c > 223 && c < 253;
        }
        /// <summary>
        /// Trail byte of a two-byte ANSI character, from 64 up to 252, excluding 127.
        /// </summary>
        static bool SecondOfPairA(byte c)
        {
            return c >= 64 && c <= 252 && c != 127;
        }
        /// <summary>
        /// UTF-16 high surrogate 0xD800 to 0xDBFF; SecondOfPairW below tests for the low surrogate
        /// 0xDC00 to 0xDFFF.
        /// </summary>
        static bool FirstOfPairW(uint c)
        {
            return c >= 0xD800 && c < 0xDC00;
        }
        static bool SecondOfPairW(uint c)
        {
            return c >= 0xDC00 && c < 0xE000;
        }
        /// <summary>
        /// True for C0 controls below 32, for DEL and the C1 range 127 to 159, for the byte order
        /// mark and for the soft hyphen.
        /// </summary>
        static bool ControlW(uint c)
        {
			return c < 32 || c >= 127 && c < 160 || c == BOM || c == SOFT_HYPHEN;
        }
        /// <summary>
        /// K2Mode is in tenths, so the default 18 prints as 1.8 in the current culture's number
        /// format.
        /// </summary>
        static string K2Str()
        {
            return ((double)K2Mode / 10).ToString();
        }
        static System.Drawing.Icon TypingIcon;
        static long ImgSize;
        static string ExamW;
        static int phist;
        static int pfsize;
        static int pctrlx;
        static int pfont;
        static string prvA;
        static int PrevRight;
        static string last;
        static bool StartProtect;
        static uint LenC;
        static uint NextChar;
		static uint EndOfFile;
		/// <summary>
		/// Returns the length of the pending IME composition in UTF-16 units. With a null buffer
		/// the call returns the byte size, so 6 bytes gives 3; a negative error result becomes 0.
		/// When FastLevel is 1 and FastIme is set, an empty composition still counts as 1. AfterBS
		/// is cleared when a composition starts or grows, unless AfterBS2 is set, so it survives a
		/// shrinking composition. PrevIme then records the new length for the next call.
		/// </summary>
		static int ImePreEdit()
        {
            int a = NativeMethods.ImmGetCompositionStringW(hIMC, GCS_COMPSTR, IntPtr.Zero, 0) / 2;
            if (a < 0) {
                a = 0;
            }
            if (FastLevel == 1 && FastIme && a == 0) {
                a = 1;
            }
            if (PrevIme == 0 || a > PrevIme) {
                if (!AfterBS2) {
                    AfterBS = false;
                }
            }
            PrevIme = a;
            return a;
        }
        /// <summary>
        /// Multiplies in 64 bits, so the product cannot overflow before the division. A zero
        /// denominator returns 0. The checked cast throws OverflowException when the quotient
        /// exceeds uint. For example, MyMulDiv(3000, 60, 7) is 180000 / 7 = 25714.
        /// </summary>
        public static uint MyMulDiv(uint number, uint numerator, uint denominator)
        {
            if (denominator == 0) {
                return 0;
            }
            return checked((uint)((ulong)number * (ulong)numerator / (ulong)denominator));
        }
        /// <summary>
        /// Gives how many UTF-16 units of variation selector start at w. 65024 to 65039 is U+FE00
        /// to U+FE0F, one unit. The pair 0xDB40 with 0xDD00 to 0xDDEF encodes U+E0100 to U+E01EF,
        /// two units. Anything else gives 0.
        /// </summary>
        static int IvsLen(int w, int next)
        {
            if (w >= 65024 && w <= 65039) {
                return 1;
            }
            if (w == 56128 && next >= 56576 && next <= 56815) {
                return 2;
            }
            return 0;
        }
        /// <summary>
        /// A linear scan that stops at the first match; an empty s always gives false.
        /// </summary>
        static bool FindW(char w, string s)
        {
            for (int i = 0; i < s.Length; i++) {
                if (s[i] == w) {
                    return true;
                }
            }
            return false;
        }
		/// <summary>
		/// Joins a file name onto the folder of bas. pos ends at the last character in bas that
		/// equals name[0], and a at the last backslash; when pos is not before a, bas is cut at
		/// pos. For example, bas "C:\app\typing.exe" with name "\typing.cfg" has both at 6, which
		/// gives "C:\app\typing.cfg". name must not be empty, because name[0] is read.
		/// </summary>
		static void GetDefPath(out string dst, string bas, string name)
		{
			int a = 0;
			int pos = 0;
			for (int i = 0; i < bas.Length; i++) {
				if (bas[i] == name[0]) {
					pos = i;
				}
				if (bas[i] == '\\') {
					a = i;
				}
			}
			if (pos >= a) {
				bas = bas.Substring(0, pos);
			}
			dst = bas + name;
		}
		/// <summary>
		/// Returns the index of the backslash that is level places from the end, by shifting
		/// earlier positions down sep with the newest in sep[0]. For "C:\a\b.txt", level 0 gives 4
		/// and level 1 gives 2. When there are too few backslashes the result stays 0, and level
		/// must not exceed MAX_LEVEL.
		/// </summary>
		static int FindSep(string name, int level)
		{
			int sepnum = 0;
			int[] sep = new int[MAX_LEVEL + 1];
			int i, j;

			for (i = 0; i <= level; i++) {
				sep[i] = 0;
			}
			for (i = 0; i < name.Length; i++) {
				if (name[i] == '\\') {
					j = sepnum;
					for (; j > 0; --j) {
						sep[j] = sep[j - 1];
					}
					if (sepnum < level) {
						++sepnum;
					}
					sep[0] = i;
				}
			}
			return sep[level];
		}
		/// <summary>
		/// Takes the text after the last backslash, e.g. "C:\a\b.txt" gives "b.txt".
		/// </summary>
		static string PathToName(string name)
		{
			return name.Substring(FindSep(name, 0) + 1);
		}
		public static string FileNameOrPath(string s)
        {
            return s;
        }
        public static string TextNameOrPath()
        {
            return TextPath;
        }
		/// <summary>
		/// Returns true on failure, that is, for an empty name or a file that does not exist.
		/// </summary>
		static bool CheckFile(string fname)
		{
			return fname.Length == 0 ? true : !File.Exists(fname);
		}
		/// <summary>
		/// Returns true and sets FileQuit when the example text cannot be used, after showing a
		/// message through TextError. FileQuit is reset first, so a success leaves it false. On
		/// success ImgSize holds the file length.
		/// </summary>
		static bool CheckText()
		{
			FileQuit = false;

			if (CheckFile(TextPath)) {
				TextError(READ_ERROR);
				FileQuit = true;
				return true;
			}

			string[] tab = new string[GROUP_SIZE] {
				".aa.csv",
				".ee.csv",
				".jj.csv",
				".a.csv",
				".e.csv",
				".j.csv",
				".cfg",
				POS_FILE_EXT,
				POS_FILE_EXT3,
				".bin"
			};

			int len = TextPath.Length;
			int extLen, j;

			// The comparison ignores case and the loop stops at the first match, so j equal to
			// tab.Length means no listed suffix matched. Because "$pos" has no dot, any path that
			// ends in those four characters is refused.
			for (j = 0; j < tab.Length; j++)
			{
				extLen = tab[j].Length;
				if (len >= extLen && string.Compare(TextPath.Substring(len - extLen), tab[j], true) == 0)
				{
					break;
				}
			}
			if (j < tab.Length)
			{
				TextError(tab[j] + "ファイルは不可");
				FileQuit = true;
				return true;
			}

			// This runs only after the existence check, because FileInfo.Length throws for a
			// missing file.
			FileInfo info = new FileInfo(TextPath);
			ImgSize = info.Length;

			// For example, a 600 MB file in a 64-bit process is 629,145,600 bytes, which is above
			// the 524,288,000-byte limit, so it is refused.
			if (IntPtr.Size == 8 ? ImgSize > MAX_TEXT_SIZE64 : ImgSize > MAX_TEXT_SIZE32)
			{
				TextError("が大き過ぎます");
				FileQuit = true;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Protect stays raised through the assignment and any events that the Text change raises
		/// during it, and nested calls count up and down in turn.
		/// </summary>
		void MySetWindowText(System.Windows.Forms.Control c, string w)
		{
			++Protect;
			c.Text = w;
			--Protect;
		}
		/// <summary>
		/// Environment.TickCount reinterpreted as unsigned, so the value wraps to 0 after about
		/// 49.7 days rather than turning negative.
		/// </summary>
		static uint GetTickCount()
		{
			return (uint)Environment.TickCount;
		}
		/// <summary>
		/// Returns elapsed time in 200 ms units from a 64-bit millisecond count built from TickHigh
		/// and the current tick. For example, with TickHigh 1 and a tick of 1000, 4,294,968,296 /
		/// 200 gives 21,474,841. Results too large for uint saturate.
		/// </summary>
		static uint GetTickTime()
		{
			uint t0, t1;
			ulong ret;

			t0 = GetTickCount();
			// A reading smaller than the previous one means the 32-bit count wrapped. This counts
			// only if the method is called at least once in each wrap period.
			if (TickPrev > t0)
			{
				++TickHigh;
			}
			TickPrev = t0;

			ret = t0 + ((ulong)TickHigh << 32);
			ret /= TICK_PITCH;

			if (ret >> 32 != 0)
			{
				t1 = uint.MaxValue;
			}
			else
			{
				t1 = (uint)ret;
			}
			// The result is never 0: the first 199 ms would give 0 and are reported as 1.
			if (t1 == 0)
			{
				t1 = 1;
			}
			return t1;
		}
		/// <summary>
		/// Each call records the time of the last movement in LastMove. When the cursor is hidden,
		/// this shows it again and puts it back at SavePnt. PrvPnt is set to the same point, so
		/// comparing it with the current position after the jump finds no movement.
		/// </summary>
		static void ShowMouse()
		{
			LastMove = GetTickCount();
			if (HideFlag)
			{
				PrvPnt = SavePnt;
				HideFlag = false;
				System.Windows.Forms.Cursor.Show();
				System.Windows.Forms.Cursor.Position = SavePnt;
			}
		}
		/// <summary>
		/// Clears DisableMode so the cursor may hide again, and shows it at once.
		/// </summary>
		static void EnableHide()
		{
			DisableMode = false;
			ShowMouse();
		}
		/// <summary>
		/// Sets DisableMode and brings the cursor back, as done around modal message boxes.
		/// </summary>
		static void DisableHide()
		{
			DisableMode = true;
			ShowMouse();
		}
		/// <summary>
		/// Zeroes StartRead and DispProg together.
		/// </summary>
		static void EndProg()
		{
			StartRead = 0;
			DispProg = 0;
		}
		/// <summary>
		/// Refocuses only when Num is nonzero and a control was recorded in LastFocus.
		/// </summary>
		void SetLastFocus()
		{
			if (Num != 0 && LastFocus != null)
			{
				LastFocus.Focus();
			}
		}
		/// <summary>
		/// Shows a message box with the program name as the caption. Hiding is turned off for the
		/// modal call, so the cursor stays visible, and turned back on after it. SaveDone is set to
		/// 1 first. Focus returns to LastFocus when Num is nonzero.
		/// </summary>
		System.Windows.Forms.DialogResult MsgBox1(string m, System.Windows.Forms.MessageBoxButtons f)
		{
			SaveDone = 1;
			DisableHide();
			System.Windows.Forms.DialogResult ret = System.Windows.Forms.MessageBox.Show(m, ExeName, f);
			EnableHide();
			if (Num != 0)
			{
				SetLastFocus();
			}
			return ret;
		}
		/// <summary>
		/// Joins the two parts with a blank line between them, then shows them as MsgBox1 does.
		/// </summary>
		System.Windows.Forms.DialogResult MsgBox2(string m1, string m2, System.Windows.Forms.MessageBoxButtons f)
		{
			return MsgBox1(m1 + "\n\n" + m2, f);
		}
		/// <summary>
		/// Does the same as MsgBox1 but with the warning icon and only OK, and it leaves SaveDone
		/// unchanged.
		/// </summary>
		void MsgBoxWarning(string m)
		{
			DisableHide();
			System.Windows.Forms.MessageBox.Show(m, ExeName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
			EnableHide();
			if (Num != 0)
			{
				SetLastFocus();
			}
		}

		/// <summary>
		/// Returns true after a message when an IME composition is still pending. ImePreEdit also
		/// updates PrevIme and AfterBS here. With FastLevel 1 and FastIme set it always reports a
		/// pending composition.
		/// </summary>
		bool CheckIme()
		{
			if (ImePreEdit() != 0)
			{
				MsgBox1(IME_CANCEL, System.Windows.Forms.MessageBoxButtons.OK);
				return true;
			}
			return false;
		}
        enum d2mode {
            DONE2_ZERO, DONE2_YES, DONE2_NO, DONE2_HOLD, DONE2_PROTECT
        }
        public enum ifmode { ALWAYS_LEFT, SOMETIME_LEFT }
        /// <summary>
        /// Gets the window's device context and selects font h into it, keeping the old font in
        /// pOldFont. hDC and pOldFont are single static slots, so every OpenDC needs a CloseDC
        /// before the next OpenDC.
        /// </summary>
        void OpenDC(IntPtr h)
        {
            hDC = NativeMethods.GetDC(this.Handle);
            pOldFont = NativeMethods.SelectObject(hDC, h);
        }
        /// <summary>
        /// Puts the old font back before releasing the device context, in the reverse order of
        /// OpenDC.
        /// </summary>
        void CloseDC()
        {
            NativeMethods.SelectObject(hDC, pOldFont);
            NativeMethods.ReleaseDC(this.Handle, hDC);
        }
        public static bool CompactMode0;
        public static bool KConvMode;
        public static bool AutoBackMode;
        public static bool SwapMode;
        public static bool MorningMode;
        public static bool EraseMode;
        public static bool MultiMode;
        public static bool BinMode;
        public static bool WordMode;
        private static int xsave;
        private static int ysave;
        private static int xnew;
        private static int ynew;
        private static string ListW;
        static byte[] PosBuf;
        public static int DlgBase;
        public static int DlgSz;
        public static int DlgCnt;
        public static int DlgWidth;
        public static int DlgLabel;
        public static int DlgCombo;
        public static int TabOrder;
        private static int BsBasic;
        private static int ime_prev;
        private static string temp;
        public const string READ_ERROR = "が読み込めません";
        /// <summary>
        /// Decimals of the progress in the logs: 2 gives LOG_NUM 100 and LOG_STR "0#".
        /// </summary>
        static readonly int LOG_COL = 2;
        static int INFO_COL;
        const uint UCS_20 = 0x20;
        const char CR = '\r';
        const char LF = '\n';
        const uint KANA_DK = 0xFF9E;
        const uint KANA_HD = 0xFF9F;
        const uint UNI_DAKU = 0x309B;
        const uint UNI_HDAK = 0x309C;
        /// <summary>
        /// After these a line end or a space stays as one space; after other text it is dropped.
        /// </summary>
        const string ALPHA_NUM = "!-~０-９Ａ-Ｚａ-ｚ";
        /// <summary>
        /// Characters that may stand four times in a row before short mode folds them.
        /// </summary>
        const string ALLOW_FOUR = "0-9０-９";
        static readonly string[] JPN_ENG = { "和文", "英文" };
        /// <summary>
        /// The encodings in enmode order, for the title.
        /// </summary>
        static readonly string[] ENCODE_NAMES = { "ASCII", "UTF-8", "UTF-16", "UTF-16BE", "EUC-JP", "Shift_JIS" };
        /// <summary>
        /// The four faces indexed as Prop*2 + Mincho: gothic, mincho, proportional gothic,
        /// proportional mincho.
        /// </summary>
        static readonly string[] MS_FONT_NAMES = { "ＭＳ ゴシック", "ＭＳ 明朝", "ＭＳ Ｐゴシック", "ＭＳ Ｐ明朝" };
        /// <summary>
        /// Same order as MS_FONT_NAMES, so the Prop*2 + Mincho index picks the matching face.
        /// </summary>
        static readonly string[] UME_FONT_NAMES = { "Ume Gothic", "Ume Mincho", "Ume P Gothic", "Ume P Mincho" };
        /// <summary>
        /// One flag per face in the four-entry name tables, by the same index.
        /// </summary>
        static bool[] MsExist = new bool[4];
        static bool[] UmeExist = new bool[4];
        public static bool[] MsMenu = new bool[2];
        /// <summary>
        /// Eight levels that fall from 255 to 0.
        /// </summary>
        public static readonly byte[] OK_COLOR_TBL = { 255, 224, 192, 160, 128, 96, 64, 0 };
        public static readonly int[] FONT_SIZE_TBL = { 12, 14, 16, 18, 20, 24, 28, 32, 36, 40, 48, 56, 64, 72 };
        static Color OK_COLOR;
        static readonly Color INFO_COLOR = Color.PaleGreen;
        static readonly Color START_COLOR = Color.LightSkyBlue;
        static readonly Color DONE_COLOR = Color.Khaki;
        static readonly Color MISS_COLOR = Color.LightPink;
        static readonly Color MISSD_COLOR = Color.Orange;
        /// <summary>
        /// The settings' defaults by byte, as RegMgr stores them: byte 0 is the format, 31-34 the
        /// window position (-1, -1 centres the first window), 46-49 its size.
        /// </summary>
        static readonly byte[] defa = {
            REG_VER, 0, 0, 0, 0, 0, 0, DEF_JPN_HIST,
            DEF_ENG_HIST, DEF_TEXT_SIZE, DEF_LIST_SIZE, DEF_ENG_RATIO, DEF_KCONV, 0, 0, DEF_QUALITY,
            DEF_QUALITY, 1, 1, 1, 1, 1, 1, DEF_DELETE,
            0, DEF_SHORT, 0, DEF_DELETE, DEF_RESUME, 0, 0, 255,
            255, 255, 255, 0, 0, 0, 0, DEF_LEVEL,
            0, 0, DEF_K2MUL, 0, 0, DEF_COMPACT_SIZE, 0, 0,
            0, 0, 1, 1, 0, 0, DEF_DELAY, 0,
            0, 0, 0, 0, 1, 0, 0, 0 };
        /// <summary>
        /// Nonzero for the bytes typing.bin may override: all but the format, the window
        /// position and size, OldUbuntu and Bin.
        /// </summary>
        static readonly byte[] rmask = {
            0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
            1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0,
            0, 0, 0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0,
            0, 0, 1, 1, 1, 1, 1, 1, 1, 0, 0, 1, 1, 1, 1, 1 };
        /// <summary>
        /// old and rdat have SZ_ADDR bytes, the same 64 as defa and rmask, so all four line up byte
        /// for byte.
        /// </summary>
        static byte[] old = new byte[SZ_ADDR];
        static byte[] rdat = new byte[SZ_ADDR];
        static bool no_dat;
        /// <summary>
        /// SAFEMODE picks entry 1 when MultiAdv is set and entry 0 otherwise.
        /// </summary>
        static int[] SafeMode = new int[2];
        static byte[] Mincho = new byte[3];
        static bool[] RightAlign = new bool[2];
        static int[] Hist = new int[2];
        static int[] FontSize = new int[3];
        static bool[] Bold = new bool[2];
        static int[] Quality = new int[2];
        static bool[] MsFont = new bool[6];
        static bool[] Delete = new bool[2];
        static bool[] Swap = new bool[2];
        static bool[] Prop = new bool[2];
        static bool[] WordWrap = new bool[2];
        static int[] Multi = new int[2];
        static bool[] AutoBack = new bool[2];
        static int[] Hold = new int[2];
        static byte OkLevel;
        static Point Loc;
        static Size Sz;
        static bool MultiEngG1;
        static bool MultiAdv;
        static bool PrevMulti;
        /// <summary>
        /// The .pos file: position and short-mode flag, then ok, lap, miss and k2. The '0' before
        /// k2 tells ReadPos that k2 needs no conversion.
        /// </summary>
        const string PosFmt = "{0} {1}\r\n{2} {3} / {4} /0{5}\r\n";
        /// <summary>
        /// Room for the list with every line end doubled to CRLF.
        /// </summary>
        static char[] List = new char[MAX_LIST_SIZE * 2];
        /// <summary>
        /// Two elements longer than FromW, which holds MAX_EDIT.
        /// </summary>
        static char[] From = new char[MAX_EDIT + 2];
        static char[] FromW = new char[MAX_EDIT];
        static uint[] ZenA = new uint[SZ_A];
        static uint[] HanB = new uint[SZ_A];
        static uint[] ZenPool = new uint[MAX_POOL];
        static uint[] CntPool = new uint[MAX_POOL];
        static uint[] PoolType = new uint[MAX_POOL];
        static uint[] HanPool = new uint[MAX_POOL];
        static string[,] RecBase = new string[4, RECORD];
        static int[] RecNum = new int[4];
        static sbyte[] KeyboardState = new sbyte[256];
        static char[] ZeroStrW = new char[1];
        static string ExePath, ExeName, ConfPath, NormPathJ, NormPathE, PartPathJ, PartPathE, TextName, Today;
        /// <summary>
        /// These start empty rather than null. CheckFile treats an empty name as missing, so
        /// CheckText refuses it before any file access.
        /// </summary>
        static string TextPath = string.Empty, ListPath = string.Empty, PosPath = string.Empty;
        static IntPtr hFontList, hFontText, hFontDlg;
        static Rectangle WorkArea;
        static Rectangle MainRect;
        static uint DispProg;
        static MessageBoxButtons MbYesNoCancel = MessageBoxButtons.YesNoCancel;
        static Point Google, SavePnt, PrvPnt, CurrMouse;
        Control LastFocus;
        static string PrevW = string.Empty;
        static int RawSize;
        static int IgnoreShow;
        static int DoEventsNest;
        static int NewIme;
        static int ProtectEvents;
        static int FastLevel;
        static bool FastIme;
        static int pime;
        static bool Quit;
        static bool FileQuit;
        static bool ArgMode;
        static bool DebugMode;
        static bool IgnoreList;
        static bool IgnoreProg;
        static bool AfterErase;
        static bool AfterFirstActivate;
        static bool Direct;
        static bool Skip;
        static IntPtr MustEraseGoogle;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox hFrom;
        private System.Windows.Forms.TextBox hList;
        private System.Windows.Forms.TextBox hText;
        private System.Windows.Forms.Label hInfo;
        private System.Windows.Forms.OpenFileDialog OpenDlg;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem ファイルFToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem やり直しRtHomeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 保存した状態BtCtrlLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 上書き保存StCtrlSToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 現在の成績EToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 過去の成績HToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 配列リストを開くLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 例題テキストを開くTToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 終了XToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 和文新しい順AToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 和文はやい順BToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 英文新しい順CToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 英文はやい順DToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem オプションOToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 初期設定に戻すToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 配列フォントLToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 例題フォントTToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem その他の設定SToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 時計リセットCtInsertToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripMenuItem 画面の再描画;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ToolStripMenuItem 描画性能テスト;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem 和文通常ログAToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 和文分割ログBToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 英文通常ログCToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 英文分割ログDToolStripMenuItem;
        private EnumMonitorsDelegate MonitorEnumDelegate0;
        private EnumMonitorsDelegate MonitorEnumDelegate1;
    }
}
