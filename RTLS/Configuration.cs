/*
 * Keeps the analyzer's settings in public fields and edits them in a dialog built entirely in
 * code: the caller sets the fields, shows the form and reads them back after it closes. Load
 * copies each field into its control, and FormClosing copies each control back on any close, so
 * edits are never discarded. Each of the five port rows pairs a checkbox, a port present when the
 * dialog opens, and a receiver range.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace RTLS
{
    /// <summary>
    /// The settings dialog. Its public fields are what the analyzer reads and saves; closing the
    /// dialog (Close, which returns Cancel) takes the controls' values into them.
    /// </summary>
    public class Configuration : Form
    {
        /// <summary>
        /// One serial line to poll: checked, its port, and the receivers polled on it (1-based,
        /// both 0 for all receivers).
        /// </summary>
        public class COMItem
        {
            public bool chked;
            public string portName = "";
            public int p_start_index;
            public int p_end_index;
        }

        /// <summary>
        /// Used as the combo's SelectedIndex on Load, so only -1, 0 or 1 are accepted; any other
        /// value makes Load throw ArgumentOutOfRangeException.
        /// </summary>
        public int language_select;
        public bool boot_bool;
        /// <summary>
        /// These three feed NumericUpDown controls ranging 0..9, and the COM range fields feed
        /// controls ranging 0..30. A value outside its range makes Load throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int Module_select;
        public int Fetch_select;
        public int Smooth_select;
        public string R3_n_str = "";
        public string R4_n_str = "";
        public string R5_n_str = "";
        public bool r400rssi_bool;
        /// <summary>
        /// Always five entries, all created in the constructor. Load and FormClosing loop over this
        /// length and use it to index the four control arrays, so those arrays must stay the same
        /// length.
        /// </summary>
        public COMItem[] list_com = new COMItem[5];

        private ComboBox language_combo;
        private CheckBox boot_check;
        private NumericUpDown module_num;
        private NumericUpDown fetch_num;
        private NumericUpDown smooth_num;
        private TextBox r3_text;
        private TextBox r4_text;
        private TextBox r5_text;
        private CheckBox r400rssi_check;
        private CheckBox[] com_check = new CheckBox[5];
        private ComboBox[] com_combo = new ComboBox[5];
        private NumericUpDown[] start_num = new NumericUpDown[5];
        private NumericUpDown[] end_num = new NumericUpDown[5];
        private Button Close_btn;

        public Configuration()
        {
            for (int i = 0; i < this.list_com.Length; i++)
                this.list_com[i] = new COMItem();
            this.InitializeComponent();
        }

        private void Configuration_Load(object sender, EventArgs e)
        {
            this.language_combo.SelectedIndex = this.language_select;
            this.boot_check.Checked = this.boot_bool;
            this.module_num.Value = this.Module_select;
            this.fetch_num.Value = this.Fetch_select;
            this.smooth_num.Value = this.Smooth_select;
            this.r3_text.Text = this.R3_n_str;
            this.r4_text.Text = this.R4_n_str;
            this.r5_text.Text = this.R5_n_str;
            this.r400rssi_check.Checked = this.r400rssi_bool;
            string[] ports = SerialPort.GetPortNames();
            // This is the default string sort, not a numeric one: with COM1, COM2 and COM10
            // present, the list reads COM1, COM10, COM2.
            Array.Sort<string>(ports);
            for (int i = 0; i < this.list_com.Length; i++)
            {
                this.com_combo[i].Items.Clear();
                this.com_combo[i].Items.AddRange(ports);
                // A saved port that is not among the current ports leaves the row unselected, and
                // FormClosing then stores an empty name for that row.
                this.com_combo[i].SelectedItem = this.list_com[i].portName;
                this.com_check[i].Checked = this.list_com[i].chked;
                this.start_num[i].Value = this.list_com[i].p_start_index;
                this.end_num[i].Value = this.list_com[i].p_end_index;
            }
        }

        private void Configuration_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.language_select = this.language_combo.SelectedIndex;
            this.boot_bool = this.boot_check.Checked;
            this.Module_select = (int)this.module_num.Value;
            this.Fetch_select = (int)this.fetch_num.Value;
            this.Smooth_select = (int)this.smooth_num.Value;
            this.R3_n_str = this.r3_text.Text;
            this.R4_n_str = this.r4_text.Text;
            this.R5_n_str = this.r5_text.Text;
            this.r400rssi_bool = this.r400rssi_check.Checked;
            for (int i = 0; i < this.list_com.Length; i++)
            {
                this.list_com[i].portName = (this.com_combo[i].SelectedItem == null) ? "" : this.com_combo[i].SelectedItem.ToString();
                this.list_com[i].chked = this.com_check[i].Checked;
                this.list_com[i].p_start_index = (int)this.start_num[i].Value;
                this.list_com[i].p_end_index = (int)this.end_num[i].Value;
            }
        }

        /// <summary>
        /// Each row is 28 pixels below the last, with the label 3 pixels lower than its control so
        /// the text lines up: row 2 puts the control at y 68 and the label at y 71.
        /// </summary>
        private void AddRow(string text, Control control, int row)
        {
            Label label = new Label();
            label.AutoSize = true;
            label.Location = new Point(12, 15 + row * 28);
            label.Text = text;
            control.Location = new Point(150, 12 + row * 28);
            control.Width = 120;
            base.Controls.Add(label);
            base.Controls.Add(control);
        }

        private NumericUpDown NewNumber(int max)
        {
            NumericUpDown number = new NumericUpDown();
            number.Maximum = max;
            return number;
        }

        /// <summary>
        /// Rows 0 to 8 hold the settings, row 9 the COM heading and rows 10 to 14 the port lines,
        /// starting at y 292. The button sits at y 438, in a client area 472 pixels high.
        /// </summary>
        private void InitializeComponent()
        {
            base.SuspendLayout();
            this.language_combo = new ComboBox();
            this.language_combo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.language_combo.Items.AddRange(new object[] { "中文", "English" });
            this.AddRow("Language", this.language_combo, 0);
            this.boot_check = new CheckBox();
            this.AddRow("Boot at start", this.boot_check, 1);
            this.module_num = this.NewNumber(9);
            this.AddRow("Module type", this.module_num, 2);
            this.fetch_num = this.NewNumber(9);
            this.AddRow("Mid range", this.fetch_num, 3);
            this.smooth_num = this.NewNumber(9);
            this.AddRow("Smoothing", this.smooth_num, 4);
            this.r3_text = new TextBox();
            this.AddRow("3 points n", this.r3_text, 5);
            this.r4_text = new TextBox();
            this.AddRow("4 points n", this.r4_text, 6);
            this.r5_text = new TextBox();
            this.AddRow("5 points n", this.r5_text, 7);
            this.r400rssi_check = new CheckBox();
            this.AddRow("400 side RSSI", this.r400rssi_check, 8);
            Label comLabel = new Label();
            comLabel.AutoSize = true;
            comLabel.Location = new Point(12, 15 + 9 * 28);
            comLabel.Text = "COM ports; receivers from, to (0, 0: all)";
            base.Controls.Add(comLabel);
            for (int i = 0; i < 5; i++)
            {
                int y = 12 + (10 + i) * 28;
                this.com_check[i] = new CheckBox();
                this.com_check[i].Location = new Point(12, y);
                this.com_check[i].Width = 20;
                this.com_combo[i] = new ComboBox();
                this.com_combo[i].DropDownStyle = ComboBoxStyle.DropDownList;
                this.com_combo[i].Location = new Point(36, y);
                this.com_combo[i].Width = 130;
                this.start_num[i] = this.NewNumber(30);
                this.start_num[i].Location = new Point(176, y);
                this.start_num[i].Width = 50;
                this.end_num[i] = this.NewNumber(30);
                this.end_num[i].Location = new Point(236, y);
                this.end_num[i].Width = 50;
                base.Controls.Add(this.com_check[i]);
                base.Controls.Add(this.com_combo[i]);
                base.Controls.Add(this.start_num[i]);
                base.Controls.Add(this.end_num[i]);
            }
            this.Close_btn = new Button();
            this.Close_btn.DialogResult = DialogResult.Cancel;
            this.Close_btn.Location = new Point(211, 12 + 15 * 28 + 6);
            this.Close_btn.Name = "Close_btn";
            this.Close_btn.Size = new Size(75, 26);
            this.Close_btn.Text = "Close";
            base.Controls.Add(this.Close_btn);
            base.CancelButton = this.Close_btn;
            base.ClientSize = new Size(300, 12 + 16 * 28 + 12);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "Configuration";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Config";
            base.Load += this.Configuration_Load;
            base.FormClosing += this.Configuration_FormClosing;
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
