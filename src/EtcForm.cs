/*
 * A settings dialog that copies its public fields into combo boxes and check boxes, and writes the
 * edited values back when OK is clicked. The caller sets the fields and arrays, calls SetDialog,
 * shows the form and then reads the fields. SetDialog resets MainForm's shared layout counters,
 * shows only the rows whose MainForm mode flags are set, and hands each control to MainForm's
 * layout helpers. Several settings live in two-slot arrays indexed by eng. The combo handlers swap
 * those slots in and out of the controls while the dialog is open. A static protect flag stops the
 * handlers from reacting while SetDialog fills the controls.
 */
namespace typingCS
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	public class EtcForm : Form
	{
		/// <summary>
		/// Label texts for SafeCheck in MultiMode: this one goes with safe slot 0, and the next one
		/// goes with slot 1. The same condition that picks the slot also picks the text.
		/// </summary>
		private const string SAFE_STR1 = "全確定まで進めない(&S)";
		private const string SAFE_STR2 = "確定後のEnterまで進めない(&S)";

		/// <summary>
		/// EngCombo item i shows entry i, so the selected index converts straight back to a ratio
		/// through this table.
		/// </summary>
		public static byte[] ENG_RATIO_TBL = new byte[] { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 0x5f, 0x63, 100, 0x65 };
		/// <summary>
		/// The flag is static, so it is shared by every EtcForm. SetDialog holds it true so that
		/// setting SelectedIndex on EngCombo and MultiCombo does not run their handlers against
		/// half-filled controls.
		/// </summary>
		private static bool protect = false;
		/// <summary>
		/// Indexes autoback and hold, and also offsets HoldCombo: item i shows basic + i. The
		/// selected index is therefore hold - basic; for example, basic 1 and hold[1] 3 give index
		/// 2.
		/// </summary>
		public byte basic;
		public bool bin;
		public bool bs;
		public bool[] word;
		private IContainer components;
		private Label EngLabel;
		private ComboBox EngCombo;
		private Label HistLabel;
		private ComboBox HistCombo;
		private CheckBox SoundCheck;
		private CheckBox AlwaysCheck;
		private CheckBox MemCheck;
		private CheckBox RightCheck;
		private CheckBox SafeCheck;
		private CheckBox ShortCheck;
		private CheckBox ExactCheck;
		private CheckBox DelCheck;
		private Button EtcOkButton;
		private CheckBox BsCheck;
		private Label ColorLabel;
		private ComboBox ColorCombo;
		private CheckBox SurrCheck;
		private Label K2Label;
		private ComboBox K2Combo;
		private CheckBox KConvCheck;
		private CheckBox SwapCheck;
		private Label MultiLabel;
		private ComboBox MultiCombo;
		private CheckBox AutoBackCheck;
		private Label HoldLabel;
		private ComboBox HoldCombo;
		private Button EtcCancelButton;
		private Label DelayLabel;
		private ComboBox DelayCombo;
		private CheckBox BinCheck;
		private CheckBox WordCheck;
		private CheckBox MorningCheck;
		public byte color;
		public bool[] del;
		public byte delay;
		public bool[] autoback;
		/// <summary>
		/// Slot index, 0 or 1, into hist, rightz, del, word, multi and swap, and, outside
		/// MultiMode, into safe. It is set by the caller and recomputed only by
		/// EngCombo_SelectedIndexChanged.
		/// </summary>
		public byte eng;
		public byte[] hist;
		public byte[] hold;
		public byte k2;
		public bool kconv;
		public bool mem;
		public byte[] multi;
		public bool morning;
		public byte ratio;
		public bool[] rightz;
		/// <summary>
		/// In MultiMode the slot is not eng: slot 0 is used only when eng is 0 and multi[eng] is 1
		/// or less, and slot 1 is used otherwise. For example, eng 0 with multi 2 uses slot 1.
		/// </summary>
		public bool[] safe;
		public bool shortz;
		public bool exact;
		public bool sound;
		public bool always;
		public bool surr;
		public bool[] swap;

		public EtcForm()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Every array must already hold entries at index eng and at index basic (basic when
		/// AutoBackMode is on). hist, multi, k2, delay and hold must give in-range combo indexes,
		/// or setting SelectedIndex throws.
		/// </summary>
		public void SetDialog()
		{
			protect = true;
			// Resets MainForm's shared dialog state. DlgSz starts at 14 and grows by one (two for
			// auto-back) for each optional row shown. Its final value places the OK and Cancel
			// buttons at the end.
			MainForm.DlgSz = 14;
			MainForm.DlgWidth = MainForm.DLG_WIDTH;
			MainForm.DlgLabel = MainForm.DLG_LABEL;
			MainForm.DlgBase = MainForm.DLG_MARGIN_TOP;
			MainForm.DlgCombo = MainForm.DLG_COMBO_NUM;
			MainForm.DlgCnt = 0;
			int i = 0;
			if (MainForm.AutoBackMode)
			{
				i = 0;
				while (i < MainForm.MAX_HOLD)
				{
					checked { this.HoldCombo.Items.Add((this.basic + i).ToString()); }
					checked { ++i; }
				}
			}
			i = 0;
			while (i < ENG_RATIO_TBL.Length)
			{
				this.EngCombo.Items.Add(ENG_RATIO_TBL[i].ToString());
				checked { ++i; }
			}
			i = 0;
			// The search stops one short of the end. If ratio matches no entry, i ends at the last
			// index and the last entry is selected instead of going out of range.
			while (i < checked(ENG_RATIO_TBL.Length - 1))
			{
				if (ENG_RATIO_TBL[i] == this.ratio)
				{
					break;
				}
				checked { ++i; }
			}
			this.EngCombo.SelectedIndex = i;
			i = 0;
			while (i < MainForm.SZ_HIST)
			{
				this.HistCombo.Items.Add(i.ToString());
				checked { ++i; }
			}
			this.HistCombo.SelectedIndex = (int)this.hist[(int)this.eng];
			i = 0;
			while (i < MainForm.OK_COLOR_TBL.Length)
			{
				this.ColorCombo.Items.Add(MainForm.OK_COLOR_TBL[i].ToString());
				checked { ++i; }
			}
			i = 0;
			// Same fallback as the ratio search: a color missing from OK_COLOR_TBL selects the
			// table's last entry.
			while (i < checked(MainForm.OK_COLOR_TBL.Length - 1))
			{
				if (MainForm.OK_COLOR_TBL[i] == this.color)
				{
					break;
				}
				checked { ++i; }
			}
			// ColorCombo is owner-drawn with a fixed item height, so ColorCombo_DrawItem paints
			// each item at this height.
			this.ColorCombo.ItemHeight = 0x10;
			this.ColorCombo.SelectedIndex = i;
			i = 0;
			while (i < MainForm.SZ_K2)
			{
				// Item i shows (10 + 2i) / 10, and k2 is stored in tenths. For example, i 3 shows
				// "1.6", and k2 16 maps back to index (16 - 10) / 2 = 3. An odd k2 is truncated
				// down by the integer division.
				this.K2Combo.Items.Add((((double)(10 + i * 2)) / 10.0).ToString("0.0"));
				checked { ++i; }
			}
			this.K2Combo.SelectedIndex = checked(this.k2 - 10) / 2;
			i = 1;
			while (i <= MainForm.MAX_MULTI)
			{
				this.MultiCombo.Items.Add(i.ToString());
				checked { ++i; }
			}
			// Items run from 1 to MAX_MULTI, so the index is multi - 1.
			this.MultiCombo.SelectedIndex = checked(this.multi[(int)this.eng] - 1);
			this.SoundCheck.Checked = this.sound;
			this.AlwaysCheck.Checked = this.always;
			this.SurrCheck.Checked = this.surr;
			this.MemCheck.Checked = this.mem;
			this.ExactCheck.Checked = this.exact;
			this.RightCheck.Checked = this.rightz[(int)this.eng];
			if (MainForm.MultiMode)
			{
				this.SafeCheck.Checked = this.safe[(((this.multi[(int)this.eng] <= 1) && (this.eng == 0)) ? 0 : 1)];
				this.SafeCheck.Text = ((this.multi[(int)this.eng] > 1) || (this.eng != 0)) ? SAFE_STR2 : SAFE_STR1;
			}
			else
			{
				this.SafeCheck.Checked = this.safe[(int)this.eng];
			}
			this.ShortCheck.Checked = this.shortz;
			this.DelCheck.Checked = this.del[(int)this.eng];
			this.BsCheck.Checked = this.bs;
			// Every optional control is hidden first. Each mode flag below then re-shows only its
			// own controls and adds to DlgSz.
			this.WordCheck.Visible = false;
			this.SwapCheck.Visible = false;
			this.MorningCheck.Visible = false;
			this.KConvCheck.Visible = false;
			this.AutoBackCheck.Visible = false;
			this.HoldCombo.Visible = false;
			this.HoldLabel.Visible = false;
			this.MultiLabel.Visible = false;
			this.MultiCombo.Visible = false;
			this.BinCheck.Visible = false;
			this.DelayCombo.Visible = false;
			this.DelayLabel.Visible = false;
			if (MainForm.AutoBackMode)
			{
				MainForm.DlgSz = checked(MainForm.DlgSz + 2);
				this.AutoBackCheck.Text = ((this.basic == 0) ? "辞書ソフト" : "ブラウザ") + "から自動復帰(&Q)";
				this.AutoBackCheck.Visible = true;
				this.AutoBackCheck.Checked = this.autoback[(int)this.basic];
				this.HoldLabel.Visible = true;
				this.HoldCombo.Visible = true;
				this.HoldCombo.SelectedIndex = checked(this.hold[(int)this.basic] - this.basic);
			}
			if (MainForm.WordMode)
			{
				MainForm.DlgSz = checked(MainForm.DlgSz + 1);
				this.WordCheck.Visible = true;
				this.WordCheck.Checked = this.word[(int)this.eng];
			}
			if (MainForm.BinMode)
			{
				MainForm.DlgSz = checked(MainForm.DlgSz + 1);
				this.BinCheck.Visible = true;
				this.BinCheck.Checked = this.bin;
			}
			if (MainForm.KConvMode)
			{
				MainForm.DlgSz = checked(MainForm.DlgSz + 1);
				this.KConvCheck.Visible = true;
				this.KConvCheck.Checked = this.kconv;
			}
			if (MainForm.SwapMode)
			{
				MainForm.DlgSz = checked(MainForm.DlgSz + 1);
				this.SwapCheck.Visible = true;
				this.SwapCheck.Checked = this.swap[(int)this.eng];
			}
			if (MainForm.MorningMode)
			{
				MainForm.DlgSz = checked(MainForm.DlgSz + 1);
				this.MorningCheck.Text = "午前" + MainForm.MORNING.ToString() + "時まで日付を進めない(&X)";
				this.MorningCheck.Visible = true;
				this.MorningCheck.Checked = this.morning;
			}
			if (MainForm.EraseMode)
			{
				MainForm.DlgSz = checked(MainForm.DlgSz + 1);
				this.DelayLabel.Visible = true;
				this.DelayCombo.Visible = true;
				// Item i shows i / 10 with one decimal, so delay is used directly as the index;
				// delay 5 selects "0.5".
				for (i = 0; i < MainForm.SZ_DELAY; i = checked(i + 1))
				{
					this.DelayCombo.Items.Add((((double)i) / 10.0).ToString("0.0"));
				}
				this.DelayCombo.SelectedIndex = (int)this.delay;
			}
			if (MainForm.MultiMode)
			{
				MainForm.DlgSz = checked(MainForm.DlgSz + 1);
				this.MultiLabel.Visible = true;
				this.MultiCombo.Visible = true;
			}
			// In CompactMode0 everything is disabled when MainForm.Num is 0, and that is ANDed
			// with each control's own condition. For the delay row, the del-based assignments
			// further down override the plain enable assignments made earlier in this block.
			if (MainForm.CompactMode0)
			{
				bool enable = MainForm.Num != 0;
				this.AutoBackCheck.Enabled = enable;
				this.HoldCombo.Enabled = this.autoback[(int)this.basic] && enable;
				this.HoldLabel.Enabled = this.autoback[(int)this.basic] && enable;
				this.WordCheck.Enabled = (this.multi[(int)this.eng] > 1) && enable;
				this.EngCombo.Enabled = enable;
				this.EngLabel.Enabled = enable;
				this.HistCombo.Enabled = enable;
				this.HistLabel.Enabled = enable;
				this.MultiCombo.Enabled = enable;
				this.MultiLabel.Enabled = enable;
				this.SoundCheck.Enabled = enable;
				this.AlwaysCheck.Enabled = enable;
				this.RightCheck.Enabled = enable;
				this.DelayLabel.Enabled = enable;
				this.DelayCombo.Enabled = enable;
				this.SwapCheck.Enabled = enable;
				this.MorningCheck.Enabled = enable;
				this.ExactCheck.Enabled = enable;
				this.BsCheck.Enabled = enable;
				this.DelCheck.Enabled = enable;
				this.SafeCheck.Enabled = enable;
				this.SurrCheck.Enabled = MainForm.HavePair && enable;
				this.K2Combo.Enabled = MainForm.HaveKanji && enable;
				this.K2Label.Enabled = MainForm.HaveKanji && enable;
				this.ShortCheck.Enabled = MainForm.HaveShort && enable;
				this.KConvCheck.Enabled = MainForm.HaveHanKana && enable;
				this.DelayLabel.Enabled = this.del[(int)this.eng] && enable;
				this.DelayCombo.Enabled = this.del[(int)this.eng] && enable;
			}
			else
			{
				// The hold row is usable only while auto-back is on. WordCheck is usable only with
				// more than one line. The other rows depend on MainForm's Have flags.
				this.HoldCombo.Enabled = this.autoback[(int)this.basic];
				this.HoldLabel.Enabled = this.autoback[(int)this.basic];
				this.WordCheck.Enabled = this.multi[(int)this.eng] > 1;
				this.SurrCheck.Enabled = MainForm.HavePair;
				this.K2Combo.Enabled = MainForm.HaveKanji;
				this.K2Label.Enabled = MainForm.HaveKanji;
				this.ShortCheck.Enabled = MainForm.HaveShort;
				this.KConvCheck.Enabled = MainForm.HaveHanKana;
				this.DelayLabel.Enabled = this.del[(int)this.eng];
				this.DelayCombo.Enabled = this.del[(int)this.eng];
			}
			// Optional controls are passed to MainForm only under the same flags that made them
			// visible. DelCheck is passed exactly once: with its delay row in EraseMode, or alone
			// further down otherwise.
			if (MainForm.AutoBackMode)
			{
				MainForm.MyDlg(this.AutoBackCheck);
				MainForm.MyNumDlg(this.HoldCombo, this.HoldLabel);
			}
			if (MainForm.EraseMode)
			{
				MainForm.MyDlg(this.DelCheck);
				MainForm.MyNumDlg(this.DelayCombo, this.DelayLabel);
			}
			MainForm.MyNumDlg(this.EngCombo, this.EngLabel);
			MainForm.MyNumDlg(this.HistCombo, this.HistLabel);
			MainForm.MyNumDlg(this.K2Combo, this.K2Label);
			MainForm.MyNumDlg(this.ColorCombo, this.ColorLabel);
			if (MainForm.MultiMode)
			{
				MainForm.MyNumDlg(this.MultiCombo, this.MultiLabel);
			}
			if (MainForm.WordMode)
			{
				MainForm.MyDlg(this.WordCheck);
			}
			if (MainForm.BinMode)
			{
				MainForm.MyDlg(this.BinCheck);
			}
			MainForm.MyDlg(this.SoundCheck);
			MainForm.MyDlg(this.AlwaysCheck);
			MainForm.MyDlg(this.MemCheck);
			MainForm.MyDlg(this.RightCheck);
			if (MainForm.SwapMode)
			{
				MainForm.MyDlg(this.SwapCheck);
			}
			if (MainForm.KConvMode)
			{
				MainForm.MyDlg(this.KConvCheck);
			}
			MainForm.MyDlg(this.ShortCheck);
			MainForm.MyDlg(this.ExactCheck);
			MainForm.MyDlg(this.BsCheck);
			if (!MainForm.EraseMode)
			{
				MainForm.MyDlg(this.DelCheck);
			}
			MainForm.MyDlg(this.SurrCheck);
			if (MainForm.MorningMode)
			{
				MainForm.MyDlg(this.MorningCheck);
			}
			MainForm.MyDlg(this.SafeCheck);
			// The buttons' offset uses integer division: DlgSz 14 gives 7 intervals, and DlgSz 15
			// gives 8.
			MainForm.OkCancel(this, checked(MainForm.DlgBase + (MainForm.DlgSz + 1) / 2 * MainForm.DLG_INTERVAL), this.EtcOkButton, this.EtcCancelButton);
			protect = false;
		}

		/// <summary>
		/// Runs on OK before the dialog closes with DialogResult.OK. The change handlers also write
		/// fields such as eng, ratio and the per-slot arrays while the dialog is open, so those
		/// fields can differ from their initial values even after Cancel.
		/// </summary>
		private void OkButton_Click(object sender, EventArgs e)
		{
			this.ratio = ENG_RATIO_TBL[this.EngCombo.SelectedIndex];
			this.hist[(int)this.eng] = checked((byte)this.HistCombo.SelectedIndex);
			this.color = MainForm.OK_COLOR_TBL[this.ColorCombo.SelectedIndex];
			// k2 is written back only when the kanji row was enabled.
			if (MainForm.HaveKanji)
			{
				this.k2 = checked((byte)((this.K2Combo.SelectedIndex * 2) + 10));
			}
			this.sound = this.SoundCheck.Checked;
			this.always = this.AlwaysCheck.Checked;
			this.surr = this.SurrCheck.Checked;
			this.mem = this.MemCheck.Checked;
			this.rightz[(int)this.eng] = this.RightCheck.Checked;
			// multi is always written back, whether or not the line-count row was shown. The safe
			// slot chosen next uses this new value.
			this.multi[(int)this.eng] = checked((byte)(this.MultiCombo.SelectedIndex + 1));
			if (MainForm.MultiMode)
			{
				this.safe[(((this.multi[(int)this.eng] <= 1) && (this.eng == 0)) ? 0 : 1)] = this.SafeCheck.Checked;
			}
			else
			{
				this.safe[(int)this.eng] = this.SafeCheck.Checked;
			}
			this.shortz = this.ShortCheck.Checked;
			this.del[(int)this.eng] = this.DelCheck.Checked;
			this.bs = this.BsCheck.Checked;
			this.exact = this.ExactCheck.Checked;
			if (MainForm.EraseMode)
			{
				this.delay = checked((byte)this.DelayCombo.SelectedIndex);
			}
			if (MainForm.KConvMode)
			{
				this.kconv = this.KConvCheck.Checked;
			}
			if (MainForm.AutoBackMode)
			{
				this.autoback[(int)this.basic] = this.AutoBackCheck.Checked;
				// Undoes the basic offset applied when HoldCombo was filled.
				this.hold[(int)this.basic] = checked((byte)(this.HoldCombo.SelectedIndex + this.basic));
			}
			if (MainForm.SwapMode)
			{
				this.swap[(int)this.eng] = this.SwapCheck.Checked;
			}
			if (MainForm.MorningMode)
			{
				this.morning = this.MorningCheck.Checked;
			}
			if (MainForm.BinMode)
			{
				this.bin = this.BinCheck.Checked;
			}
			if (MainForm.WordMode)
			{
				this.word[(int)this.eng] = this.WordCheck.Checked;
			}
		}

		/// <summary>
		/// Each change to the ratio recomputes eng: it is 1 when MainForm.EngPer is at least the
		/// ratio. For example, with EngPer 55, ratio 50 gives 1 and ratio 60 gives 0. Only when the
		/// slot flips are the current control values saved into the old slot and the new slot
		/// loaded.
		/// </summary>
		private void EngCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!protect)
			{
				byte oldEng = this.eng;
				this.ratio = ENG_RATIO_TBL[this.EngCombo.SelectedIndex];
				this.eng = (MainForm.EngPer >= this.ratio) ? ((byte)1) : ((byte)0);
				if (this.eng != oldEng)
				{
					// The old safe slot must be computed from multi[oldEng] before the next lines
					// overwrite that entry from MultiCombo.
					byte oldSafe = MainForm.MultiMode ? checked((byte)(((this.multi[(int)oldEng] <= 1) && (oldEng == 0)) ? 0 : 1)) : ((byte)0);
					this.hist[(int)oldEng] = checked((byte)this.HistCombo.SelectedIndex);
					this.rightz[(int)oldEng] = this.RightCheck.Checked;
					this.del[(int)oldEng] = this.DelCheck.Checked;
					this.word[(int)oldEng] = this.WordCheck.Checked;
					this.multi[(int)oldEng] = checked((byte)(this.MultiCombo.SelectedIndex + 1));
					if (MainForm.SwapMode)
					{
						this.swap[(int)oldEng] = this.SwapCheck.Checked;
					}
					this.HistCombo.SelectedIndex = (int)this.hist[(int)this.eng];
					this.RightCheck.Checked = this.rightz[(int)this.eng];
					this.DelCheck.Checked = this.del[(int)this.eng];
					this.WordCheck.Checked = this.word[(int)this.eng];
					// This fires MultiCombo_SelectedIndexChanged. Because eng and multi[eng]
					// already hold the new values, that handler sees no change and does nothing,
					// so the safe swap stays with the code below.
					this.MultiCombo.SelectedIndex = checked(this.multi[(int)this.eng] - 1);
					if (MainForm.MultiMode)
					{
						this.safe[oldSafe] = this.SafeCheck.Checked;
						this.SafeCheck.Checked = this.safe[(((this.multi[(int)this.eng] <= 1) && (this.eng == 0)) ? 0 : 1)];
						this.SafeCheck.Text = ((this.multi[(int)this.eng] > 1) || (this.eng != 0)) ? SAFE_STR2 : SAFE_STR1;
						this.WordCheck.Enabled = this.multi[(int)this.eng] > 1;
					}
					else
					{
						this.safe[(int)oldEng] = this.SafeCheck.Checked;
						this.SafeCheck.Checked = this.safe[(int)this.eng];
					}
					if (MainForm.SwapMode)
					{
						this.SwapCheck.Checked = this.swap[(int)this.eng];
					}
					if (MainForm.EraseMode)
					{
						this.DelayLabel.Enabled = this.DelayCombo.Enabled = this.del[(int)this.eng];
					}
				}
			}
		}

		/// <summary>
		/// Changing the line count within one eng slot can move the safe slot between 0 and 1. For
		/// example, with eng 0 and a change from 1 line to 2, the checkbox is saved into slot 0,
		/// slot 1 is loaded, and the text switches to SAFE_STR2.
		/// </summary>
		private void MultiCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!protect)
			{
				byte oldMulti = this.multi[(int)this.eng];
				this.multi[(int)this.eng] = checked((byte)(this.MultiCombo.SelectedIndex + 1));
				if (this.multi[(int)this.eng] != oldMulti)
				{
					this.WordCheck.Enabled = this.multi[(int)this.eng] > 1;
					this.safe[(((oldMulti <= 1) && (this.eng == 0)) ? 0 : 1)] = this.SafeCheck.Checked;
					this.SafeCheck.Checked = this.safe[(((this.multi[(int)this.eng] <= 1) && (this.eng == 0)) ? 0 : 1)];
					this.SafeCheck.Text = ((this.multi[(int)this.eng] > 1) || (this.eng != 0)) ? SAFE_STR2 : SAFE_STR1;
				}
			}
		}

		/// <summary>
		/// Index -1 means no item is being drawn, so the box text and a fixed level are used
		/// instead. Each item is filled as a grey of its level, inset one pixel inside the drawn
		/// background. The text is white below MainForm.BLACK_LEVEL and black otherwise. The brush
		/// is disposed in finally even if drawing throws.
		/// </summary>
		private void ColorCombo_DrawItem(object sender, DrawItemEventArgs e)
		{
			e.DrawBackground();
			ComboBox box = (ComboBox)sender;
			string s = (e.Index > -1) ? box.Items[e.Index].ToString() : box.Text;
			byte level = (e.Index > -1) ? MainForm.OK_COLOR_TBL[e.Index] : ((byte)0xc0);
			Color color = Color.FromArgb((int)level, (int)level, (level == 160) ? 0xa4 : level);
			Brush brush = new SolidBrush(color);
			try
			{
				float y = checked(e.Bounds.Height - e.Graphics.MeasureString(s, MainForm.FontDlg).Height) / 2f;
				e.Graphics.FillRectangle(brush, new Rectangle(checked(e.Bounds.X + 1), checked(e.Bounds.Y + 1), checked(e.Bounds.Width - 2), checked(e.Bounds.Height - 2)));
				TextRenderer.DrawText(e.Graphics, s, MainForm.FontDlg, e.Bounds, (level < MainForm.BLACK_LEVEL) ? Color.White : Color.Black, color, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				e.DrawFocusRectangle();
			}
			finally
			{
				brush.Dispose();
			}
		}

		/// <summary>
		/// This handler also runs when SetDialog sets Checked, but SetDialog then sets the hold
		/// row's Enabled state itself.
		/// </summary>
		private void AutoBackCheck_CheckedChanged(object sender, EventArgs e)
		{
			this.HoldLabel.Enabled = this.AutoBackCheck.Checked;
			this.HoldCombo.Enabled = this.AutoBackCheck.Checked;
		}

		/// <summary>
		/// The delay row exists only in EraseMode. Outside that mode, the delete option has no
		/// dependent row to enable.
		/// </summary>
		private void DelCheck_CheckedChanged(object sender, EventArgs e)
		{
			if (MainForm.EraseMode)
			{
				this.DelayCombo.Enabled = this.DelayLabel.Enabled = this.DelCheck.Checked;
			}
		}

		/// <summary>
		/// Disposes the component container, if one was created, before the base form cleans up its
		/// controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates every control with a fixed starting position and wires the change, click and
		/// draw handlers. SetDialog later re-places the controls through MainForm. The OK and
		/// Cancel buttons are set as AcceptButton and CancelButton, so Enter and Esc trigger them.
		/// </summary>
		private void InitializeComponent()
		{
			this.EngLabel = new Label();
			this.EngCombo = new ComboBox();
			this.HistLabel = new Label();
			this.HistCombo = new ComboBox();
			this.SoundCheck = new CheckBox();
			this.AlwaysCheck = new CheckBox();
			this.MemCheck = new CheckBox();
			this.RightCheck = new CheckBox();
			this.SafeCheck = new CheckBox();
			this.ShortCheck = new CheckBox();
			this.ExactCheck = new CheckBox();
			this.DelCheck = new CheckBox();
			this.EtcOkButton = new Button();
			this.BsCheck = new CheckBox();
			this.ColorLabel = new Label();
			this.ColorCombo = new ComboBox();
			this.SurrCheck = new CheckBox();
			this.K2Label = new Label();
			this.K2Combo = new ComboBox();
			this.KConvCheck = new CheckBox();
			this.SwapCheck = new CheckBox();
			this.MultiLabel = new Label();
			this.MultiCombo = new ComboBox();
			this.AutoBackCheck = new CheckBox();
			this.HoldLabel = new Label();
			this.HoldCombo = new ComboBox();
			this.EtcCancelButton = new Button();
			this.DelayLabel = new Label();
			this.DelayCombo = new ComboBox();
			this.BinCheck = new CheckBox();
			this.WordCheck = new CheckBox();
			this.MorningCheck = new CheckBox();
			base.SuspendLayout();
			this.EngLabel.AutoSize = true;
			this.EngLabel.Location = new Point(12, 0x7a);
			this.EngLabel.Name = "EngLabel";
			this.EngLabel.Size = new Size(0x68, 12);
			this.EngLabel.TabIndex = 6;
			this.EngLabel.Text = "英文判定条件％(&E)";
			this.EngCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.EngCombo.FormattingEnabled = true;
			this.EngCombo.Location = new Point(0x77, 0x76);
			this.EngCombo.Name = "EngCombo";
			this.EngCombo.Size = new Size(0x35, 20);
			this.EngCombo.TabIndex = 7;
			this.EngCombo.SelectedIndexChanged += new EventHandler(this.EngCombo_SelectedIndexChanged);
			this.HistLabel.AutoSize = true;
			this.HistLabel.Location = new Point(12, 0x98);
			this.HistLabel.Name = "HistLabel";
			this.HistLabel.Size = new Size(0x5d, 12);
			this.HistLabel.TabIndex = 8;
			this.HistLabel.Text = "既入力表示幅(&H)";
			this.HistCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.HistCombo.FormattingEnabled = true;
			this.HistCombo.Location = new Point(0x77, 0x94);
			this.HistCombo.Name = "HistCombo";
			this.HistCombo.Size = new Size(0x35, 20);
			this.HistCombo.TabIndex = 9;
			this.SoundCheck.AutoSize = true;
			this.SoundCheck.Location = new Point(14, 0x152);
			this.SoundCheck.Name = "SoundCheck";
			this.SoundCheck.Size = new Size(0x89, 0x10);
			this.SoundCheck.TabIndex = 0x12;
			this.SoundCheck.Text = "誤入力で音を鳴らす(&A)";
			this.SoundCheck.UseVisualStyleBackColor = true;
			this.AlwaysCheck.AutoSize = true;
			this.AlwaysCheck.Location = new Point(200, 12);
			this.AlwaysCheck.Name = "AlwaysCheck";
			this.AlwaysCheck.Size = new Size(160, 0x10);
			this.AlwaysCheck.TabIndex = 0x13;
			this.AlwaysCheck.Text = "マウスカーソルを常に表示(&M)";
			this.AlwaysCheck.UseVisualStyleBackColor = true;
			this.MemCheck.AutoSize = true;
			this.MemCheck.Location = new Point(0xc7, 50);
			this.MemCheck.Name = "MemCheck";
			this.MemCheck.Size = new Size(160, 0x10);
			this.MemCheck.TabIndex = 20;
			this.MemCheck.Text = "ウィンドウ位置を記憶する(&W)";
			this.MemCheck.UseVisualStyleBackColor = true;
			this.RightCheck.AutoSize = true;
			this.RightCheck.Location = new Point(200, 0x4b);
			this.RightCheck.Name = "RightCheck";
			this.RightCheck.Size = new Size(0x62, 0x10);
			this.RightCheck.TabIndex = 0x15;
			this.RightCheck.Text = "情報右寄せ(&R)";
			this.RightCheck.UseVisualStyleBackColor = true;
			this.SafeCheck.AutoSize = true;
			this.SafeCheck.Location = new Point(0xcc, 0x152);
			this.SafeCheck.Name = "SafeCheck";
			this.SafeCheck.Size = new Size(0x88, 0x10);
			this.SafeCheck.TabIndex = 0x1d;
			this.SafeCheck.Text = "全確定まで進めない(&S)";
			this.SafeCheck.UseVisualStyleBackColor = true;
			this.ShortCheck.AutoSize = true;
			this.ShortCheck.Location = new Point(0xc9, 0xaf);
			this.ShortCheck.Name = "ShortCheck";
			this.ShortCheck.Size = new Size(0x95, 0x10);
			this.ShortCheck.TabIndex = 0x18;
			this.ShortCheck.Text = "繰返し文字列を縮める(&C)";
			this.ShortCheck.UseVisualStyleBackColor = true;
			this.ExactCheck.AutoSize = true;
			this.ExactCheck.Location = new Point(0xc9, 0xce);
			this.ExactCheck.Name = "ExactCheck";
			this.ExactCheck.Size = new Size(0x8b, 0x10);
			this.ExactCheck.TabIndex = 0x19;
			this.ExactCheck.Text = "完全一致入力モード(&P)";
			this.ExactCheck.UseVisualStyleBackColor = true;
			this.DelCheck.AutoSize = true;
			this.DelCheck.Location = new Point(14, 0x3f);
			this.DelCheck.Name = "DelCheck";
			this.DelCheck.Size = new Size(0x7c, 0x10);
			this.DelCheck.TabIndex = 3;
			this.DelCheck.Text = "誤入力自動削除(&D)";
			this.DelCheck.UseVisualStyleBackColor = true;
			this.DelCheck.CheckedChanged += new EventHandler(this.DelCheck_CheckedChanged);
			this.EtcOkButton.DialogResult = DialogResult.OK;
			this.EtcOkButton.Location = new Point(0xc7, 0x170);
			this.EtcOkButton.Name = "EtcOkButton";
			this.EtcOkButton.Size = new Size(70, 0x19);
			this.EtcOkButton.TabIndex = 30;
			this.EtcOkButton.Text = "OK";
			this.EtcOkButton.UseVisualStyleBackColor = true;
			this.EtcOkButton.Click += new EventHandler(this.OkButton_Click);
			this.BsCheck.AutoSize = true;
			this.BsCheck.Location = new Point(0xc9, 0xf1);
			this.BsCheck.Name = "BsCheck";
			this.BsCheck.Size = new Size(0x95, 0x10);
			this.BsCheck.TabIndex = 0x1a;
			this.BsCheck.Text = "確定前のBSも誤とする(&B)";
			this.BsCheck.UseVisualStyleBackColor = true;
			this.ColorLabel.AutoSize = true;
			this.ColorLabel.Location = new Point(12, 0xd8);
			this.ColorLabel.Name = "ColorLabel";
			this.ColorLabel.Size = new Size(50, 12);
			this.ColorLabel.TabIndex = 12;
			this.ColorLabel.Text = "明るさ(&O)";
			this.ColorCombo.DrawMode = DrawMode.OwnerDrawFixed;
			this.ColorCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.ColorCombo.FormattingEnabled = true;
			this.ColorCombo.Location = new Point(0x77, 0xd0);
			this.ColorCombo.Name = "ColorCombo";
			this.ColorCombo.Size = new Size(0x35, 20);
			this.ColorCombo.TabIndex = 13;
			this.ColorCombo.DrawItem += new DrawItemEventHandler(this.ColorCombo_DrawItem);
			this.SurrCheck.AutoSize = true;
			this.SurrCheck.Location = new Point(0xc9, 0x111);
			this.SurrCheck.Name = "SurrCheck";
			this.SurrCheck.Size = new Size(0xa3, 0x10);
			this.SurrCheck.TabIndex = 0x1b;
			this.SurrCheck.Text = "サロゲートペア文字を表示(&Y)";
			this.SurrCheck.UseVisualStyleBackColor = true;
			this.K2Label.AutoSize = true;
			this.K2Label.Location = new Point(12, 0xba);
			this.K2Label.Name = "K2Label";
			this.K2Label.Size = new Size(0x69, 12);
			this.K2Label.TabIndex = 10;
			this.K2Label.Text = "漢字正打数倍率(&G)";
			this.K2Combo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.K2Combo.FormattingEnabled = true;
			this.K2Combo.Location = new Point(0x77, 180);
			this.K2Combo.Name = "K2Combo";
			this.K2Combo.Size = new Size(0x35, 20);
			this.K2Combo.TabIndex = 11;
			this.KConvCheck.AutoSize = true;
			this.KConvCheck.Location = new Point(0xc9, 0x8b);
			this.KConvCheck.Name = "KConvCheck";
			this.KConvCheck.Size = new Size(0x94, 0x10);
			this.KConvCheck.TabIndex = 0x17;
			this.KConvCheck.Text = "半角カナを全角に変換(&K)";
			this.KConvCheck.UseVisualStyleBackColor = true;
			this.SwapCheck.AutoSize = true;
			this.SwapCheck.Location = new Point(0xc9, 0x6d);
			this.SwapCheck.Name = "SwapCheck";
			this.SwapCheck.Size = new Size(0x8d, 0x10);
			this.SwapCheck.TabIndex = 0x16;
			this.SwapCheck.Text = "配列リストを下に表示(&J)";
			this.SwapCheck.UseVisualStyleBackColor = true;
			this.MultiLabel.AutoSize = true;
			this.MultiLabel.Location = new Point(12, 0xf2);
			this.MultiLabel.Name = "MultiLabel";
			this.MultiLabel.Size = new Size(80, 12);
			this.MultiLabel.TabIndex = 14;
			this.MultiLabel.Text = "テキスト行数(&T)";
			this.MultiCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.MultiCombo.FormattingEnabled = true;
			this.MultiCombo.Location = new Point(0x77, 0xee);
			this.MultiCombo.Name = "MultiCombo";
			this.MultiCombo.Size = new Size(0x35, 20);
			this.MultiCombo.TabIndex = 15;
			this.MultiCombo.SelectedIndexChanged += new EventHandler(this.MultiCombo_SelectedIndexChanged);
			this.AutoBackCheck.AutoSize = true;
			this.AutoBackCheck.Location = new Point(14, 12);
			this.AutoBackCheck.Name = "AutoBackCheck";
			this.AutoBackCheck.Size = new Size(0x99, 0x10);
			this.AutoBackCheck.TabIndex = 0;
			this.AutoBackCheck.Text = "読み検索から自動復帰(&Q)";
			this.AutoBackCheck.UseVisualStyleBackColor = true;
			this.AutoBackCheck.CheckedChanged += new EventHandler(this.AutoBackCheck_CheckedChanged);
			this.HoldLabel.AutoSize = true;
			this.HoldLabel.Location = new Point(12, 40);
			this.HoldLabel.Name = "HoldLabel";
			this.HoldLabel.Size = new Size(0x53, 12);
			this.HoldLabel.TabIndex = 1;
			this.HoldLabel.Text = "└ 待機秒数(&L)";
			this.HoldCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.HoldCombo.FormattingEnabled = true;
			this.HoldCombo.Location = new Point(0x77, 0x25);
			this.HoldCombo.Name = "HoldCombo";
			this.HoldCombo.Size = new Size(0x35, 20);
			this.HoldCombo.TabIndex = 2;
			this.HoldCombo.SelectedIndexChanged += new EventHandler(this.EngCombo_SelectedIndexChanged);
			this.EtcCancelButton.DialogResult = DialogResult.Cancel;
			this.EtcCancelButton.Location = new Point(0x118, 0x170);
			this.EtcCancelButton.Name = "EtcCancelButton";
			this.EtcCancelButton.Size = new Size(70, 0x19);
			this.EtcCancelButton.TabIndex = 0x1f;
			this.EtcCancelButton.Text = "キャンセル";
			this.EtcCancelButton.UseVisualStyleBackColor = true;
			this.DelayLabel.AutoSize = true;
			this.DelayLabel.Location = new Point(12, 90);
			this.DelayLabel.Name = "DelayLabel";
			this.DelayLabel.Size = new Size(0x6d, 12);
			this.DelayLabel.TabIndex = 4;
			this.DelayLabel.Text = "└ 削除遅延秒数(&N)";
			this.DelayCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.DelayCombo.FormattingEnabled = true;
			this.DelayCombo.Location = new Point(0x77, 0x55);
			this.DelayCombo.Name = "DelayCombo";
			this.DelayCombo.Size = new Size(0x35, 20);
			this.DelayCombo.TabIndex = 5;
			this.BinCheck.AutoSize = true;
			this.BinCheck.Location = new Point(0x10, 0x135);
			this.BinCheck.Name = "BinCheck";
			this.BinCheck.Size = new Size(0x9b, 0x10);
			this.BinCheck.TabIndex = 0x10;
			this.BinCheck.Text = "設定をtyping.binに保存(&V)";
			this.BinCheck.UseVisualStyleBackColor = true;
			this.WordCheck.AutoSize = true;
			this.WordCheck.Location = new Point(0x10, 0x111);
			this.WordCheck.Name = "WordCheck";
			this.WordCheck.Size = new Size(0x7f, 0x10);
			this.WordCheck.TabIndex = 0x10;
			this.WordCheck.Text = "└ ワードラップする(&U)";
			this.WordCheck.UseVisualStyleBackColor = true;
			this.MorningCheck.AutoSize = true;
			this.MorningCheck.Location = new Point(0xce, 0x135);
			this.MorningCheck.Name = "MorningCheck";
			this.MorningCheck.Size = new Size(0xaf, 0x10);
			this.MorningCheck.TabIndex = 0x1c;
			this.MorningCheck.Text = "午前5時まで日付を進めない(&X)";
			this.MorningCheck.UseVisualStyleBackColor = true;
			this.AcceptButton = this.EtcOkButton;
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.EtcCancelButton;
			base.ClientSize = new Size(0x180, 0x1aa);
			base.Controls.Add(this.SwapCheck);
			base.Controls.Add(this.AutoBackCheck);
			base.Controls.Add(this.KConvCheck);
			base.Controls.Add(this.SurrCheck);
			base.Controls.Add(this.DelayCombo);
			base.Controls.Add(this.MultiCombo);
			base.Controls.Add(this.K2Combo);
			base.Controls.Add(this.DelayLabel);
			base.Controls.Add(this.ColorCombo);
			base.Controls.Add(this.MultiLabel);
			base.Controls.Add(this.K2Label);
			base.Controls.Add(this.ColorLabel);
			base.Controls.Add(this.EtcCancelButton);
			base.Controls.Add(this.EtcOkButton);
			base.Controls.Add(this.BsCheck);
			base.Controls.Add(this.DelCheck);
			base.Controls.Add(this.ExactCheck);
			base.Controls.Add(this.ShortCheck);
			base.Controls.Add(this.MorningCheck);
			base.Controls.Add(this.SafeCheck);
			base.Controls.Add(this.RightCheck);
			base.Controls.Add(this.MemCheck);
			base.Controls.Add(this.AlwaysCheck);
			base.Controls.Add(this.WordCheck);
			base.Controls.Add(this.BinCheck);
			base.Controls.Add(this.SoundCheck);
			base.Controls.Add(this.HistCombo);
			base.Controls.Add(this.HistLabel);
			base.Controls.Add(this.HoldCombo);
			base.Controls.Add(this.EngCombo);
			base.Controls.Add(this.HoldLabel);
			base.Controls.Add(this.EngLabel);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "EtcForm";
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "その他の設定";
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
