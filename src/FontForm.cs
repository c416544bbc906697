/*
 * Edits one font setting through the public fields: the list font when lmode is set, or the text
 * font otherwise. The caller fills the fields before SetDialog, and OK overwrites them. SetDialog
 * fills the controls from the fields and lays out only the rows that apply, setting MainForm's
 * shared Dlg* statics before the MyDlg calls. OkButton_Click copies the controls back, and writes
 * the MS choice into msfont only when that box was shown.
 */
namespace typingCS
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	public class FontForm : Form
	{
		/// <summary>
		/// Indexed by mode, proportional and mincho from 0 to 5, so it needs at least six entries;
		/// OK writes into the caller's array itself.
		/// </summary>
		public bool[] msfont;
		public bool lmode;
		public byte eng;
		public byte size;
		public bool bold;
		public bool mincho;
		public bool prop;
		// Set by SetDialog when the MS check box is shown, so OK writes msfont only then.
		private bool ms;
		private IContainer components;
		private Label SizeLabel;
		private ComboBox SizeCombo;
		private CheckBox BoldCheck;
		private CheckBox MinchoCheck;
		private CheckBox PropCheck;
		private CheckBox MsCheck;
		private Button FontOkButton;
		private Button FontCancelButton;

		public FontForm()
		{
			this.InitializeComponent();
		}

		public void SetDialog()
		{
			// Rows: size, bold and mincho always, proportional for the text, MS font when shown.
			// The list face and the non-proportional text faces are gothic or mincho (MsMenu[1]),
			// the proportional ones need MsMenu[0].
			this.ms = MainForm.MsMenu[(this.lmode || !this.prop) ? 1 : 0];
			// For example, the text font with the MS box shown gives 3 + 1 + 1 = 5 rows, and the
			// list font without it gives 3.
			MainForm.DlgSz = 3 + (this.lmode ? 0 : 1) + (this.ms ? 1 : 0);
			MainForm.DlgWidth = MainForm.DLG_FONT_WIDTH;
			MainForm.DlgLabel = MainForm.DLG_SIZE_LABEL;
			MainForm.DlgBase = MainForm.DLG_MARGIN_TOP;
			MainForm.DlgCombo = MainForm.DLG_FONT_NUM;
			MainForm.DlgCnt = 0;
			this.Text = this.lmode ? "配列フォント" : "例題フォント";
			int i = 0;
			while (i < MainForm.FONT_SIZE_TBL.Length)
			{
				// Items are appended, so a second SetDialog on the same form would list every size
				// twice.
				this.SizeCombo.Items.Add(MainForm.FONT_SIZE_TBL[i].ToString());
				checked { ++i; }
			}
			i = 0;
			// A size not in the table selects the last entry.
			while (i < checked(MainForm.FONT_SIZE_TBL.Length - 1))
			{
				if (MainForm.FONT_SIZE_TBL[i] == this.size)
				{
					break;
				}
				checked { ++i; }
			}
			this.SizeCombo.SelectedIndex = i;
			this.BoldCheck.Checked = this.bold;
			this.MinchoCheck.Checked = this.mincho;
			this.PropCheck.Checked = this.prop;
			// The face MyCreateFont reads: 4 + Mincho for the list, Prop * 2 + Mincho for the text.
			this.MsCheck.Checked = this.msfont[(this.lmode ? 4 : (this.prop ? 2 : 0)) + (this.mincho ? 1 : 0)];
			this.PropCheck.Visible = !this.lmode;
			this.MsCheck.Visible = this.ms;
			MainForm.MyNumDlg(this.SizeCombo, this.SizeLabel);
			MainForm.MyDlg(this.BoldCheck);
			MainForm.MyDlg(this.MinchoCheck);
			if (!this.lmode)
			{
				MainForm.MyDlg(this.PropCheck);
			}
			if (this.ms)
			{
				MainForm.MyDlg(this.MsCheck);
			}
			// The buttons go below ceil(DlgSz / 2) intervals: 5 rows give (5 + 1) / 2 = 3, and 3
			// rows give 2.
			MainForm.OkCancel(this, checked(MainForm.DlgBase + (MainForm.DlgSz + 1) / 2 * MainForm.DLG_INTERVAL), this.FontOkButton, this.FontCancelButton);
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			// The checked cast throws if a table entry exceeds 255.
			this.size = checked((byte)MainForm.FONT_SIZE_TBL[this.SizeCombo.SelectedIndex]);
			this.bold = this.BoldCheck.Checked;
			this.mincho = this.MinchoCheck.Checked;
			if (!this.lmode)
			{
				this.prop = this.PropCheck.Checked;
			}
			// The MS choice goes to the face the final proportional and mincho states select.
			if (this.ms)
			{
				// For example, proportional mincho text gives 2 + 1 = 3, and the list with mincho
				// gives 5.
				this.msfont[(this.lmode ? 4 : (this.prop ? 2 : 0)) + (this.mincho ? 1 : 0)] = this.MsCheck.Checked;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SizeLabel = new Label();
			this.SizeCombo = new ComboBox();
			this.BoldCheck = new CheckBox();
			this.MinchoCheck = new CheckBox();
			this.PropCheck = new CheckBox();
			this.MsCheck = new CheckBox();
			this.FontOkButton = new Button();
			this.FontCancelButton = new Button();
			base.SuspendLayout();
			this.SizeLabel.AutoSize = true;
			this.SizeLabel.Location = new Point(14, 16);
			this.SizeLabel.Name = "SizeLabel";
			this.SizeLabel.TabIndex = 0;
			this.SizeLabel.Text = "サイズ(&S)";
			this.SizeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			this.SizeCombo.FormattingEnabled = true;
			this.SizeCombo.Location = new Point(84, 12);
			this.SizeCombo.Name = "SizeCombo";
			this.SizeCombo.Size = new Size(56, 20);
			this.SizeCombo.TabIndex = 1;
			this.BoldCheck.AutoSize = true;
			this.BoldCheck.Location = new Point(14, 41);
			this.BoldCheck.Name = "BoldCheck";
			this.BoldCheck.TabIndex = 2;
			this.BoldCheck.Text = "太字(&B)";
			this.BoldCheck.UseVisualStyleBackColor = true;
			this.MinchoCheck.AutoSize = true;
			this.MinchoCheck.Location = new Point(168, 14);
			this.MinchoCheck.Name = "MinchoCheck";
			this.MinchoCheck.TabIndex = 3;
			this.MinchoCheck.Text = "明朝(&M)";
			this.MinchoCheck.UseVisualStyleBackColor = true;
			this.PropCheck.AutoSize = true;
			this.PropCheck.Location = new Point(168, 41);
			this.PropCheck.Name = "PropCheck";
			this.PropCheck.TabIndex = 4;
			this.PropCheck.Text = "プロポーショナル(&P)";
			this.PropCheck.UseVisualStyleBackColor = true;
			this.MsCheck.AutoSize = true;
			this.MsCheck.Location = new Point(14, 68);
			this.MsCheck.Name = "MsCheck";
			this.MsCheck.TabIndex = 5;
			this.MsCheck.Text = "MSフォント(&F)";
			this.MsCheck.UseVisualStyleBackColor = true;
			this.FontOkButton.DialogResult = DialogResult.OK;
			this.FontOkButton.Location = new Point(70, 104);
			this.FontOkButton.Name = "FontOkButton";
			this.FontOkButton.Size = new Size(112, 28);
			this.FontOkButton.TabIndex = 6;
			this.FontOkButton.Text = "OK";
			this.FontOkButton.UseVisualStyleBackColor = true;
			this.FontOkButton.Click += new EventHandler(this.OkButton_Click);
			this.FontCancelButton.DialogResult = DialogResult.Cancel;
			this.FontCancelButton.Location = new Point(210, 104);
			this.FontCancelButton.Name = "FontCancelButton";
			this.FontCancelButton.Size = new Size(112, 28);
			this.FontCancelButton.TabIndex = 7;
			this.FontCancelButton.Text = "キャンセル";
			this.FontCancelButton.UseVisualStyleBackColor = true;
			this.AcceptButton = this.FontOkButton;
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.FontCancelButton;
			base.ClientSize = new Size(336, 152);
			base.Controls.Add(this.SizeLabel);
			base.Controls.Add(this.SizeCombo);
			base.Controls.Add(this.BoldCheck);
			base.Controls.Add(this.MinchoCheck);
			base.Controls.Add(this.PropCheck);
			base.Controls.Add(this.MsCheck);
			base.Controls.Add(this.FontOkButton);
			base.Controls.Add(this.FontCancelButton);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FontForm";
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = "配列フォント";
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
