/*
 * Shows one tag in a small fixed dialog. The caller fills NameStr, TIDStr and isBuzz, calls
 * ShowDialog and reads the result; Cancel comes from Close or Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RTLS
{
    /// <summary>
    /// Shows one tag's name and ID; for a tag that can buzz, Buzz closes it with OK.
    /// </summary>
    public class TagsControl : Form
    {
        public string TIDStr = "";
        public string NameStr = "";
        public bool isBuzz;

        private Label Name_label;
        private Label TID_label;
        private Button Buzz_btn;
        private Button Close_btn;

        public TagsControl()
        {
            this.InitializeComponent();
        }

        private void TagsControl_Load(object sender, EventArgs e)
        {
            // The fields are read only here, at Load, so changes made after the dialog opens are
            // not shown.
            this.Name_label.Text = this.NameStr;
            this.TID_label.Text = this.TIDStr;
            this.Buzz_btn.Enabled = this.isBuzz;
        }

        private void InitializeComponent()
        {
            this.Name_label = new Label();
            this.TID_label = new Label();
            this.Buzz_btn = new Button();
            this.Close_btn = new Button();
            base.SuspendLayout();
            this.Name_label.AutoSize = true;
            this.Name_label.Font = new Font("Calibri", 14f);
            this.Name_label.Location = new Point(12, 12);
            this.Name_label.Name = "Name_label";
            this.TID_label.AutoSize = true;
            this.TID_label.Location = new Point(12, 44);
            this.TID_label.Name = "TID_label";
            this.Buzz_btn.DialogResult = DialogResult.OK;
            this.Buzz_btn.Location = new Point(116, 72);
            this.Buzz_btn.Name = "Buzz_btn";
            this.Buzz_btn.Size = new Size(75, 26);
            this.Buzz_btn.Text = "Buzz";
            this.Close_btn.DialogResult = DialogResult.Cancel;
            this.Close_btn.Location = new Point(197, 72);
            this.Close_btn.Name = "Close_btn";
            this.Close_btn.Size = new Size(75, 26);
            this.Close_btn.Text = "Close";
            base.CancelButton = this.Close_btn;
            base.ClientSize = new Size(284, 110);
            base.Controls.Add(this.Name_label);
            base.Controls.Add(this.TID_label);
            base.Controls.Add(this.Buzz_btn);
            base.Controls.Add(this.Close_btn);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "TagsControl";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Tag";
            base.Load += this.TagsControl_Load;
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
