/*
 * A dialog holding one textbox of at most 20 characters. The caller sets DescrptionStr and
 * language_index before showing it, and reads DescrptionStr only after an OK result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RTLS
{
    /// <summary>
    /// Edits one description (a tag's name or a floor tab's caption); OK returns the new text in
    /// DescrptionStr.
    /// </summary>
    public class TagsDescrption : Form
    {
        public int language_index;
        public string DescrptionStr = "";

        private TextBox descrption_textbox;
        private Button OK_btn;
        private Button Cancel_btn;

        public TagsDescrption()
        {
            this.InitializeComponent();
        }

        private void TagsDescrption_Load(object sender, EventArgs e)
        {
            // 0 picks the Chinese title; every other value gives English.
            base.Text = (this.language_index == 0) ? "名稱" : "Name";
            this.descrption_textbox.Text = this.DescrptionStr;
        }

        private void OK_btn_Click(object sender, EventArgs e)
        {
            // Enter also reaches here through AcceptButton. Cancel and Escape skip this handler,
            // leaving DescrptionStr as the caller set it.
            this.DescrptionStr = this.descrption_textbox.Text;
        }

        private void InitializeComponent()
        {
            this.descrption_textbox = new TextBox();
            this.OK_btn = new Button();
            this.Cancel_btn = new Button();
            base.SuspendLayout();
            this.descrption_textbox.Location = new Point(12, 12);
            this.descrption_textbox.MaxLength = 20;
            this.descrption_textbox.Name = "descrption_textbox";
            this.descrption_textbox.Size = new Size(260, 22);
            this.OK_btn.DialogResult = DialogResult.OK;
            this.OK_btn.Location = new Point(116, 44);
            this.OK_btn.Name = "OK_btn";
            this.OK_btn.Size = new Size(75, 26);
            this.OK_btn.Text = "OK";
            this.OK_btn.Click += this.OK_btn_Click;
            this.Cancel_btn.DialogResult = DialogResult.Cancel;
            this.Cancel_btn.Location = new Point(197, 44);
            this.Cancel_btn.Name = "Cancel_btn";
            this.Cancel_btn.Size = new Size(75, 26);
            this.Cancel_btn.Text = "Cancel";
            base.AcceptButton = this.OK_btn;
            base.CancelButton = this.Cancel_btn;
            base.ClientSize = new Size(284, 82);
            base.Controls.Add(this.descrption_textbox);
            base.Controls.Add(this.OK_btn);
            base.Controls.Add(this.Cancel_btn);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "TagsDescrption";
            base.StartPosition = FormStartPosition.CenterParent;
            base.Load += this.TagsDescrption_Load;
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
