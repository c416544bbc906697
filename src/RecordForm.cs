/*
 * A fixed dialog with a read-only text box and an OK button that is both accept and cancel button.
 * Enter and Esc therefore both close it with OK. The start position is manual, so callers set
 * Location.
 */
using System.ComponentModel;
using System.Windows.Forms;
namespace typingCS;
public class RecordForm : System.Windows.Forms.Form
{

    public Control label;

    public Control button;
    private IContainer components;

    private Button RecordOkButton;

    private TextBox RecordData;

    public RecordForm()
    {
        InitializeComponent();

        // Exposed as plain Controls so callers can set text and bounds.
        label = RecordData;
        button = RecordOkButton;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        RecordOkButton = new System.Windows.Forms.Button();
        RecordData = new System.Windows.Forms.TextBox();
        this.SuspendLayout();
        // RecordOkButton
        this.RecordOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.RecordOkButton.Location = new System.Drawing.Point(148, 194);
        this.RecordOkButton.Name = "RecordOkButton";
        this.RecordOkButton.Size = new System.Drawing.Size(107, 44);
        this.RecordOkButton.TabIndex = 1;
        this.RecordOkButton.Text = "OK";
        this.RecordOkButton.UseVisualStyleBackColor = true;
        // RecordData
        this.RecordData.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.RecordData.Location = new System.Drawing.Point(31, 26);
        this.RecordData.Multiline = true;
        this.RecordData.Name = "RecordData";
        this.RecordData.ReadOnly = true;
        this.RecordData.Size = new System.Drawing.Size(224, 162);
        this.RecordData.TabIndex = 2;
        this.RecordData.TabStop = false;
        this.RecordData.WordWrap = false;
        // RecordForm
        this.AcceptButton = this.RecordOkButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.RecordOkButton;
        this.ClientSize = new System.Drawing.Size(284, 262);
        this.Controls.Add(this.RecordData);
        this.Controls.Add(this.RecordOkButton);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "RecordForm";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.ResumeLayout(false);
        this.PerformLayout();

    }
}
