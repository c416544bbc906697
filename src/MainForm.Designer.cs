using System;
using System.Drawing;
using System.Windows.Forms;

namespace typingCS
{
	public partial class MainForm
	{
		// Menu keys are shown with ShortcutKeyDisplayString only: KeyboardProc handles them, so
		// ShortcutKeys would fire them twice.
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.hList = new TextBox();
			this.hText = new TextBox();
			this.hFrom = new TextBox();
			this.hInfo = new Label();
			this.menuStrip1 = new MenuStrip();
			this.ファイルFToolStripMenuItem = new ToolStripMenuItem();
			this.例題テキストを開くTToolStripMenuItem = new ToolStripMenuItem();
			this.配列リストを開くLToolStripMenuItem = new ToolStripMenuItem();
			this.やり直しRtHomeToolStripMenuItem = new ToolStripMenuItem();
			this.保存した状態BtCtrlLToolStripMenuItem = new ToolStripMenuItem();
			this.時計リセットCtInsertToolStripMenuItem = new ToolStripMenuItem();
			this.上書き保存StCtrlSToolStripMenuItem = new ToolStripMenuItem();
			this.現在の成績EToolStripMenuItem = new ToolStripMenuItem();
			this.過去の成績HToolStripMenuItem = new ToolStripMenuItem();
			this.和文新しい順AToolStripMenuItem = new ToolStripMenuItem();
			this.和文はやい順BToolStripMenuItem = new ToolStripMenuItem();
			this.英文新しい順CToolStripMenuItem = new ToolStripMenuItem();
			this.英文はやい順DToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripMenuItem1 = new ToolStripMenuItem();
			this.和文通常ログAToolStripMenuItem = new ToolStripMenuItem();
			this.和文分割ログBToolStripMenuItem = new ToolStripMenuItem();
			this.英文通常ログCToolStripMenuItem = new ToolStripMenuItem();
			this.英文分割ログDToolStripMenuItem = new ToolStripMenuItem();
			this.終了XToolStripMenuItem = new ToolStripMenuItem();
			this.オプションOToolStripMenuItem = new ToolStripMenuItem();
			this.初期設定に戻すToolStripMenuItem = new ToolStripMenuItem();
			this.配列フォントLToolStripMenuItem = new ToolStripMenuItem();
			this.例題フォントTToolStripMenuItem = new ToolStripMenuItem();
			this.その他の設定SToolStripMenuItem = new ToolStripMenuItem();
			this.画面の再描画 = new ToolStripMenuItem();
			this.描画性能テスト = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.toolStripSeparator3 = new ToolStripSeparator();
			this.toolStripSeparator4 = new ToolStripSeparator();
			this.toolStripSeparator5 = new ToolStripSeparator();
			this.toolStripSeparator6 = new ToolStripSeparator();
			this.toolStripSeparator7 = new ToolStripSeparator();
			this.toolStripSeparator8 = new ToolStripSeparator();
			this.toolStripSeparator9 = new ToolStripSeparator();
			this.toolStripSeparator10 = new ToolStripSeparator();
			this.toolStripSeparator11 = new ToolStripSeparator();
			this.toolStripSeparator12 = new ToolStripSeparator();
			this.toolStripSeparator13 = new ToolStripSeparator();
			this.toolStripSeparator14 = new ToolStripSeparator();
			this.OpenDlg = new OpenFileDialog();
			this.timer1 = new Timer(this.components);
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			this.hList.Location = new Point(1, 25);
			this.hList.Multiline = true;
			this.hList.Name = "hList";
			this.hList.ReadOnly = true;
			this.hList.Size = new Size(598, 180);
			this.hList.TabIndex = 0;
			this.hList.WordWrap = false;
			this.hList.TextChanged += new EventHandler(this.hList_TextChanged);
			this.hText.Location = new Point(1, 206);
			this.hText.Name = "hText";
			this.hText.ReadOnly = true;
			this.hText.Size = new Size(598, 19);
			this.hText.TabIndex = 1;
			this.hText.TextChanged += new EventHandler(this.hText_TextChanged);
			this.hText.Enter += new EventHandler(this.hText_Enter);
			this.hFrom.Location = new Point(1, 226);
			this.hFrom.Name = "hFrom";
			this.hFrom.Size = new Size(598, 19);
			this.hFrom.TabIndex = 2;
			this.hFrom.TextChanged += new EventHandler(this.hFrom_TextChanged);
			this.hFrom.Enter += new EventHandler(this.hFrom_Enter);
			this.hInfo.Location = new Point(1, 246);
			this.hInfo.Name = "hInfo";
			this.hInfo.Size = new Size(598, 18);
			this.hInfo.TabIndex = 3;
			this.menuStrip1.Items.AddRange(new ToolStripItem[] {
			this.ファイルFToolStripMenuItem,
			this.オプションOToolStripMenuItem});
			this.menuStrip1.Location = new Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new Size(600, 24);
			this.menuStrip1.TabIndex = 4;
			this.ファイルFToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
			this.例題テキストを開くTToolStripMenuItem,
			this.toolStripSeparator1,
			this.配列リストを開くLToolStripMenuItem,
			this.toolStripSeparator2,
			this.やり直しRtHomeToolStripMenuItem,
			this.toolStripSeparator3,
			this.保存した状態BtCtrlLToolStripMenuItem,
			this.toolStripSeparator4,
			this.時計リセットCtInsertToolStripMenuItem,
			this.toolStripSeparator5,
			this.上書き保存StCtrlSToolStripMenuItem,
			this.toolStripSeparator6,
			this.現在の成績EToolStripMenuItem,
			this.toolStripSeparator7,
			this.過去の成績HToolStripMenuItem,
			this.toolStripSeparator14,
			this.toolStripMenuItem1,
			this.toolStripSeparator8,
			this.終了XToolStripMenuItem});
			this.ファイルFToolStripMenuItem.Name = "ファイルFToolStripMenuItem";
			this.ファイルFToolStripMenuItem.Text = "ファイル(&F)";
			this.ファイルFToolStripMenuItem.DropDownOpened += new EventHandler(this.ファイルFToolStripMenuItem_DropDownOpened);
			this.ファイルFToolStripMenuItem.DropDownClosed += new EventHandler(this.ファイルFToolStripMenuItem_DropDownClosed);
			this.例題テキストを開くTToolStripMenuItem.Name = "例題テキストを開くTToolStripMenuItem";
			this.例題テキストを開くTToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+O";
			this.例題テキストを開くTToolStripMenuItem.Text = "例題テキストを開く(&T)";
			this.例題テキストを開くTToolStripMenuItem.Click += new EventHandler(this.例題テキストを開くTToolStripMenuItem_Click);
			this.配列リストを開くLToolStripMenuItem.Name = "配列リストを開くLToolStripMenuItem";
			this.配列リストを開くLToolStripMenuItem.Text = "配列リストを開く(&L)";
			this.配列リストを開くLToolStripMenuItem.Click += new EventHandler(this.配列リストを開くLToolStripMenuItem_Click);
			this.やり直しRtHomeToolStripMenuItem.Name = "やり直しRtHomeToolStripMenuItem";
			this.やり直しRtHomeToolStripMenuItem.ShortcutKeyDisplayString = "Home";
			this.やり直しRtHomeToolStripMenuItem.Text = "やり直し(&R)";
			this.やり直しRtHomeToolStripMenuItem.Click += new EventHandler(this.やり直しRtHomeToolStripMenuItem_Click);
			// PageUp is the key KeyboardProc maps to Back().
			this.保存した状態BtCtrlLToolStripMenuItem.Name = "保存した状態BtCtrlLToolStripMenuItem";
			this.保存した状態BtCtrlLToolStripMenuItem.ShortcutKeyDisplayString = "PageUp";
			this.保存した状態BtCtrlLToolStripMenuItem.Text = "保存した状態(&B)";
			this.保存した状態BtCtrlLToolStripMenuItem.Click += new EventHandler(this.保存した状態BtCtrlLToolStripMenuItem_Click);
			this.時計リセットCtInsertToolStripMenuItem.Name = "時計リセットCtInsertToolStripMenuItem";
			this.時計リセットCtInsertToolStripMenuItem.ShortcutKeyDisplayString = "Insert";
			this.時計リセットCtInsertToolStripMenuItem.Text = "時計リセット(&C)";
			this.時計リセットCtInsertToolStripMenuItem.Click += new EventHandler(this.時計リセットCtInsertToolStripMenuItem_Click);
			this.上書き保存StCtrlSToolStripMenuItem.Name = "上書き保存StCtrlSToolStripMenuItem";
			this.上書き保存StCtrlSToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+S";
			this.上書き保存StCtrlSToolStripMenuItem.Text = "上書き保存(&S)";
			this.上書き保存StCtrlSToolStripMenuItem.Click += new EventHandler(this.上書き保存StCtrlSToolStripMenuItem_Click);
			this.現在の成績EToolStripMenuItem.Name = "現在の成績EToolStripMenuItem";
			this.現在の成績EToolStripMenuItem.Text = "現在の成績(&E)";
			this.現在の成績EToolStripMenuItem.Click += new EventHandler(this.現在の成績EToolStripMenuItem_Click);
			this.過去の成績HToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
			this.和文新しい順AToolStripMenuItem,
			this.和文はやい順BToolStripMenuItem,
			this.英文新しい順CToolStripMenuItem,
			this.英文はやい順DToolStripMenuItem});
			this.過去の成績HToolStripMenuItem.Name = "過去の成績HToolStripMenuItem";
			this.過去の成績HToolStripMenuItem.Text = "過去の成績(&H)";
			this.和文新しい順AToolStripMenuItem.Name = "和文新しい順AToolStripMenuItem";
			this.和文新しい順AToolStripMenuItem.Text = "和文新しい順(&A)";
			this.和文新しい順AToolStripMenuItem.Click += new EventHandler(this.和文新しい順AToolStripMenuItem_Click);
			this.和文はやい順BToolStripMenuItem.Name = "和文はやい順BToolStripMenuItem";
			this.和文はやい順BToolStripMenuItem.Text = "和文はやい順(&B)";
			this.和文はやい順BToolStripMenuItem.Click += new EventHandler(this.和文はやい順BToolStripMenuItem_Click);
			this.英文新しい順CToolStripMenuItem.Name = "英文新しい順CToolStripMenuItem";
			this.英文新しい順CToolStripMenuItem.Text = "英文新しい順(&C)";
			this.英文新しい順CToolStripMenuItem.Click += new EventHandler(this.英文新しい順CToolStripMenuItem_Click);
			this.英文はやい順DToolStripMenuItem.Name = "英文はやい順DToolStripMenuItem";
			this.英文はやい順DToolStripMenuItem.Text = "英文はやい順(&D)";
			this.英文はやい順DToolStripMenuItem.Click += new EventHandler(this.英文はやい順DToolStripMenuItem_Click);
			this.toolStripMenuItem1.DropDownItems.AddRange(new ToolStripItem[] {
			this.和文通常ログAToolStripMenuItem,
			this.和文分割ログBToolStripMenuItem,
			this.英文通常ログCToolStripMenuItem,
			this.英文分割ログDToolStripMenuItem});
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Text = "ログ(&G)";
			this.和文通常ログAToolStripMenuItem.Name = "和文通常ログAToolStripMenuItem";
			this.和文通常ログAToolStripMenuItem.Text = "和文通常ログ(&A)";
			this.和文通常ログAToolStripMenuItem.Click += new EventHandler(this.和文通常ログAToolStripMenuItem_Click);
			this.和文分割ログBToolStripMenuItem.Name = "和文分割ログBToolStripMenuItem";
			this.和文分割ログBToolStripMenuItem.Text = "和文分割ログ(&B)";
			this.和文分割ログBToolStripMenuItem.Click += new EventHandler(this.和文分割ログBToolStripMenuItem_Click);
			this.英文通常ログCToolStripMenuItem.Name = "英文通常ログCToolStripMenuItem";
			this.英文通常ログCToolStripMenuItem.Text = "英文通常ログ(&C)";
			this.英文通常ログCToolStripMenuItem.Click += new EventHandler(this.英文通常ログCToolStripMenuItem_Click);
			this.英文分割ログDToolStripMenuItem.Name = "英文分割ログDToolStripMenuItem";
			this.英文分割ログDToolStripMenuItem.Text = "英文分割ログ(&D)";
			this.英文分割ログDToolStripMenuItem.Click += new EventHandler(this.英文分割ログDToolStripMenuItem_Click);
			this.終了XToolStripMenuItem.Name = "終了XToolStripMenuItem";
			this.終了XToolStripMenuItem.Text = "終了(&X)";
			this.終了XToolStripMenuItem.Click += new EventHandler(this.終了XToolStripMenuItem_Click);
			this.オプションOToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
			this.初期設定に戻すToolStripMenuItem,
			this.toolStripSeparator9,
			this.配列フォントLToolStripMenuItem,
			this.toolStripSeparator10,
			this.例題フォントTToolStripMenuItem,
			this.toolStripSeparator11,
			this.その他の設定SToolStripMenuItem,
			this.toolStripSeparator12,
			this.画面の再描画,
			this.toolStripSeparator13,
			this.描画性能テスト});
			this.オプションOToolStripMenuItem.Name = "オプションOToolStripMenuItem";
			this.オプションOToolStripMenuItem.Text = "オプション(&O)";
			this.オプションOToolStripMenuItem.DropDownOpened += new EventHandler(this.オプションOToolStripMenuItem_DropDownOpened);
			this.オプションOToolStripMenuItem.DropDownClosed += new EventHandler(this.オプションOToolStripMenuItem_DropDownClosed);
			this.初期設定に戻すToolStripMenuItem.Name = "初期設定に戻すToolStripMenuItem";
			this.初期設定に戻すToolStripMenuItem.Text = "初期設定に戻す";
			this.初期設定に戻すToolStripMenuItem.Click += new EventHandler(this.初期設定に戻すToolStripMenuItem_Click);
			this.配列フォントLToolStripMenuItem.Name = "配列フォントLToolStripMenuItem";
			this.配列フォントLToolStripMenuItem.Text = "配列フォント(&L)...";
			this.配列フォントLToolStripMenuItem.Click += new EventHandler(this.配列フォントLToolStripMenuItem_Click);
			this.例題フォントTToolStripMenuItem.Name = "例題フォントTToolStripMenuItem";
			this.例題フォントTToolStripMenuItem.Text = "例題フォント(&T)...";
			this.例題フォントTToolStripMenuItem.Click += new EventHandler(this.例題フォントTToolStripMenuItem_Click);
			this.その他の設定SToolStripMenuItem.Name = "その他の設定SToolStripMenuItem";
			this.その他の設定SToolStripMenuItem.Text = "その他の設定(&S)...";
			this.その他の設定SToolStripMenuItem.Click += new EventHandler(this.その他の設定SToolStripMenuItem_Click);
			this.画面の再描画.Name = "画面の再描画";
			this.画面の再描画.ShortcutKeyDisplayString = "Ctrl+L";
			this.画面の再描画.Text = "画面の再描画(&D)";
			this.画面の再描画.Click += new EventHandler(this.画面の再描画_Click);
			this.描画性能テスト.Name = "描画性能テスト";
			this.描画性能テスト.Text = "描画性能テスト";
			this.描画性能テスト.Click += new EventHandler(this.描画性能テスト_Click);
			this.timer1.Interval = TICK_PITCH;
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			this.ClientSize = new Size(600, 265);
			this.Controls.Add(this.hList);
			this.Controls.Add(this.hText);
			this.Controls.Add(this.hFrom);
			this.Controls.Add(this.hInfo);
			this.Controls.Add(this.menuStrip1);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MainMenuStrip = this.menuStrip1;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = FormStartPosition.Manual;
			this.Text = "typing";
			this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
			this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
			this.Activated += new EventHandler(this.MainForm_Activated);
			this.Deactivate += new EventHandler(this.MainForm_Deactivate);
			this.LocationChanged += new EventHandler(this.MainForm_LocationChanged);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
