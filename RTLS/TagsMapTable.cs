/*
 * Keeps a list of tags in wls_config.ini next to the executable, and adds tags read from a device
 * on a serial port. On load, the tag grid and a one-column parallel grid of check flags are filled
 * from the TagSet, TagType and TagTiming sections. On closing, if anything changed and the user
 * confirms, every row is written back. Opening a port sends a two-byte handshake and starts a
 * background thread that waits briefly for isCFG, which AddReceive sets on the UI thread when the
 * reply arrives. After that, each complete eight-byte frame gives a tag ID and type, and a new ID
 * is appended and answered with a settings frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace RTLS
{
	public class TagsMapTable : Form
	{
		public TagsMapTable()
		{
			this.serialPort = new SerialPort();
			// Row 0 and row 1 each hold twelve UI strings; Settings_Load picks the row by
			// language_index and the column by control, so column 4 is the header of the ID column
			// in either language.
			string[,] array = new string[2, 12];
			array[0, 0] = "載入標籤";
			array[0, 1] = "通訊埠列表";
			array[0, 2] = "開啟";
			array[0, 3] = "名稱";
			array[0, 4] = "標籤碼";
			array[0, 5] = "類型";
			array[0, 6] = "上移一欄";
			array[0, 7] = "下移一欄";
			array[0, 8] = "刪除一欄";
			array[0, 9] = "刪除全部";
			array[0, 10] = "搜尋標籤(輸入籤碼) :";
			array[0, 11] = "提示 :";
			array[1, 0] = "Load Tags";
			array[1, 1] = "COM List";
			array[1, 2] = "Open";
			array[1, 3] = "Name";
			array[1, 4] = "ID";
			array[1, 5] = "Type";
			array[1, 6] = "Move up";
			array[1, 7] = "Move down";
			array[1, 8] = "Delete one row";
			array[1, 9] = "Delete all";
			array[1, 10] = "Search Tag ( Key in ID ) :";
			array[1, 11] = "Tips :";
			this.language = array;
			this.TID_temp = "";
			// Holds one incoming eight-byte tag frame while AddReceive assembles it across reads.
			this.resArray = new byte[8];
			this.InitializeComponent();
		}

		private void Settings_Load(object sender, EventArgs e)
		{
			this.isCFG = false;
			this.t_count = 0;
			// language_index must be 0 or 1, the only rows of the table.
			base.Text = this.language[this.language_index, 0];
			this.group_com.Text = this.language[this.language_index, 1];
			this.COM_btn.Text = this.language[this.language_index, 2];
			this.TagsList.Columns[1].HeaderText = this.language[this.language_index, 3];
			this.TagsList.Columns[2].HeaderText = this.language[this.language_index, 4];
			this.TagsList.Columns[3].HeaderText = this.language[this.language_index, 5];
			this.toolTip1.SetToolTip(this.Up, this.language[this.language_index, 6]);
			this.toolTip1.SetToolTip(this.Down, this.language[this.language_index, 7]);
			this.toolTip1.SetToolTip(this.del_one, this.language[this.language_index, 8]);
			this.toolTip1.SetToolTip(this.del_all, this.language[this.language_index, 9]);
			this.search_label.Text = this.language[this.language_index, 10];
			this.prompt_lab.Text = this.language[this.language_index, 11];
			// The log file is Log/Exception_yyyy_MM_dd_log.txt beside the assembly, so each day
			// gets its own file.
			this.LogPathFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "/Log/Exception" + DateTime.Now.ToString("_yyyy_MM_dd") + "_log.txt";
			// CodeBase is a URI, so the directory string starts with a scheme prefix; the first
			// six characters are dropped to leave a file-system path.
			this.LogPathFileName = this.LogPathFileName.Substring(6);
			TagsMapTable._DebugLogger.SetFileName(this.LogPathFileName);
			this.ports = SerialPort.GetPortNames();
			Array.Sort<string>(this.ports);
			foreach (string portName in this.ports)
			{
				this.COM_list.Items.Add(portName);
			}
			if (this.ports.Length > 0)
			{
				this.COM_list.SelectedIndex = 0;
			}
			this.targetPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "/wls_config.ini";
			// Drops everything up to and including the character after the first colon, which
			// removes the same URI prefix from the ini path.
			this.targetPath = this.targetPath.Substring(this.targetPath.IndexOf(":") + 2);
			// A missing TotalTags key yields "0", and the method then stops before the sort modes,
			// the first-row selection and the prompt reset.
			this.MaxTag = int.Parse(SetAPI.GetINI("TagSet", "TotalTags", "0", this.targetPath));
			if (this.MaxTag == 0)
			{
				return;
			}
			this.TagsList.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
			this.TagsList.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;
			this.TagsList.Columns[2].SortMode = DataGridViewColumnSortMode.NotSortable;
			// Ini keys are 1-based (TagNo1 … TagNoN) while grid rows are 0-based, so row j reads
			// key j+1 and shows j+1 in the No column.
			for (int j = 0; j < this.MaxTag; j++)
			{
				this.TagsList.Rows.Add();
				this.TagsListforChecked.Rows.Add();
				this.TagsList["No_r", this.TagsList.Rows.Count - 1].Value = (j + 1).ToString();
				// The fallback "0, " contains a comma, so a missing key still parses, giving ID
				// "0" and description " ". Only the first two comma-separated fields are used.
				string text = SetAPI.GetINI("TagSet", "TagNo" + (j + 1).ToString(), "0, ", this.targetPath);
				if (text.IndexOf(",") != -1)
				{
					string[] idAndDescription = text.Split(new char[] { ',' });
					this.TagsList["TID_r", this.TagsList.Rows.Count - 1].Value = idAndDescription[0];
					this.TagsList["Descrption_r", this.TagsList.Rows.Count - 1].Value = idAndDescription[1];
					text = SetAPI.GetINI("TagType", "TagNo" + (j + 1).ToString(), "--", this.targetPath);
					this.TagsList["Type_r", this.TagsList.Rows.Count - 1].Value = text;
					text = SetAPI.GetINI("TagTiming", "TagNo" + (j + 1).ToString(), "N", this.targetPath);
					this.TagsListforChecked["isChecked_r", this.TagsListforChecked.Rows.Count - 1].Value = text;
				}
			}
			this.TagsList.Rows[0].Selected = true;
			this.prompt_str.Text = "";
			this.prompt_str.AutoSize = true;
		}

		private void COM_btn_Click(object sender, EventArgs e)
		{
			if (this.COM_list.SelectedIndex < 0)
			{
				return;
			}
			// The port is opened at 115200 baud, 8 data bits, no parity and one stop bit before
			// this two-byte handshake is written.
			byte[] handshake = new byte[] { 1, 7 };
			this.serialPort.PortName = this.ports[this.COM_list.SelectedIndex];
			this.serialPort.BaudRate = 115200;
			this.serialPort.DataBits = 8;
			this.serialPort.Parity = Parity.None;
			this.serialPort.StopBits = StopBits.One;
			this.serialPort.DataReceived += this.port_DataReceived;
			try
			{
				this.serialPort.Open();
				SerialEvents.DataReceivedPump.Start(this.serialPort);
				this.serialPort.Write(handshake, 0, handshake.Length);
			}
			catch (Exception ex)
			{
				// On failure, no waiting thread is started and isCFG keeps its old value.
				MessageBox.Show("Error: " + ex.Message);
				this.COM_btn.Enabled = true;
				return;
			}
			// AddReceive runs only on the UI thread through BeginInvoke, so it cannot run before
			// this handler returns and this reset cannot overwrite a reply to the handshake.
			this.isCFG = false;
			new Thread(new ThreadStart(this.time_check))
			{
				IsBackground = true
			}.Start();
		}

		/// <summary>
		/// Runs on the UI thread through Invoke from time_check; once the device is confirmed, the
		/// port choice is locked for the rest of the form's life.
		/// </summary>
		private void isCFGOK_Display()
		{
			this.COM_btn.Enabled = false;
			this.COM_list.Enabled = false;
		}

		/// <summary>
		/// Runs on a background thread and polls isCFG up to 50 times with a 1 ms sleep between
		/// polls. If isCFG is never set, it reports that no device answered and closes the port.
		/// </summary>
		private void time_check()
		{
			int i;
			for (i = 0; i < 50; i++)
			{
				if (this.isCFG)
				{
					base.Invoke(new TagsMapTable.isCFGOK(this.isCFGOK_Display));
					return;
				}
				Thread.Sleep(1);
			}
			if (this.language_index == 0)
			{
				MessageBox.Show("COM未連接WLG-CFG設備");
			}
			else
			{
				MessageBox.Show("COM is not connected to the WLG-CFG device.");
			}
			this.serialPort.Close();
		}

		private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			// DataReceived fires on a worker thread. BeginInvoke queues AddReceive on the UI thread,
			// so the serial read and the grid updates happen there one at a time, and closing the
			// port on the UI thread never waits on a handler that waits on the UI thread.
			base.BeginInvoke(new EventHandler(this.AddReceive));
		}

		private void AddReceive(object s, EventArgs e)
		{
			// A queued call can run after the port was closed; it then finds nothing to read.
			int bytesToRead = this.serialPort.IsOpen ? this.serialPort.BytesToRead : 0;
			// Once confirmed, no more is read than completes the current eight-byte frame; the
			// rest stays in the port for the next call.
			if (this.isCFG && bytesToRead > 8 - this.resIndex)
			{
				bytesToRead = 8 - this.resIndex;
			}
			if (bytesToRead <= 0)
			{
				return;
			}
			byte[] received = new byte[bytesToRead];
			this.serialPort.Read(received, 0, bytesToRead);
			if (!this.isCFG)
			{
				// The handshake reply is recognised only when a single read returns exactly six
				// bytes with 135 as the second byte. Any other read before confirmation is
				// discarded.
				if (received.Length == 6 && received[1] == 135)
				{
					this.isCFG = true;
				}
				return;
			}
			// A zero byte at any position but the last restarts the frame. For example, with
			// resIndex at 3, an incoming 0 is stored at index 3 and resIndex goes back to 0, so
			// only a frame whose first seven bytes are nonzero reaches eight.
			for (int i = 0; i < received.Length; i++)
			{
				this.resArray[this.resIndex] = received[i];
				if (received[i] == 0 && this.resIndex != 7)
				{
					this.resIndex = 0;
				}
				else
				{
					this.resIndex += 1;
				}
			}
			if (this.resIndex < 8)
			{
				return;
			}
			// The frame is complete, so the index is cleared before parsing; the next byte starts
			// a new frame.
			this.resIndex = 0;
			string tagId = "";
			string text2;
			try
			{
				// The ID is bytes 2 and 3 as four uppercase hex digits: 0x1A and 0x05 give "1A05".
				tagId = string.Format("{0:X2}{1:X2}", this.resArray[2], this.resArray[3]);
			}
			catch (Exception ex)
			{
				string timestamp = string.Concat(new string[]
				{
					DateTime.Now.ToString("yyyy"),
					"/",
					DateTime.Now.ToString("MM"),
					"/",
					DateTime.Now.ToString("dd"),
					" ",
					DateTime.Now.ToString("HH"),
					":",
					DateTime.Now.ToString("mm"),
					":",
					DateTime.Now.ToString("ss")
				});
				text2 = timestamp + ", Error: " + ex.ToString() + "\r\n";
				TagsMapTable._DebugLogger.WriteLog(text2);
				return;
			}
			this._isModify = true;
			// MaxTag bounds this loop, so it must equal the row count. A matching ID only updates
			// the prompt; no row is added and nothing is sent back.
			for (int i = 0; i < this.MaxTag; i++)
			{
				if (this.TagsList["TID_r", i].Value.ToString().Equals(tagId))
				{
					if (this.language_index == 0)
					{
						this.prompt_str.Text = tagId + " 已設置於軟體!";
					}
					else
					{
						this.prompt_str.Text = tagId + " Has been set!";
					}
					this.clean_timer.Enabled = true;
					return;
				}
			}
			if (this.language_index == 0)
			{
				this.prompt_str.Text = tagId + " 已設置於軟體!";
			}
			else
			{
				this.prompt_str.Text = tagId + " Has been set!";
			}
			this.clean_timer.Enabled = true;
			byte typeBits;
			try
			{
				// The low three bits of byte 5 give the type: 1 is T01, 2 is T02, 3 is T11, and
				// anything else is "--". For example, 0x0B & 7 = 3 gives T11.
				typeBits = (byte)(this.resArray[5] & 7);
			}
			catch (Exception ex2)
			{
				string timestamp = string.Concat(new string[]
				{
					DateTime.Now.ToString("yyyy"),
					"/",
					DateTime.Now.ToString("MM"),
					"/",
					DateTime.Now.ToString("dd"),
					" ",
					DateTime.Now.ToString("HH"),
					":",
					DateTime.Now.ToString("mm"),
					":",
					DateTime.Now.ToString("ss")
				});
				text2 = timestamp + ", Error: " + ex2.ToString() + "\r\n";
				TagsMapTable._DebugLogger.WriteLog(text2);
				return;
			}
			text2 = "";
			if (typeBits != 1)
			{
				if (typeBits != 2)
				{
					if (typeBits != 3)
					{
						text2 = "--";
					}
					else
					{
						text2 = "T11";
					}
				}
				else
				{
					text2 = "T02";
				}
			}
			else
			{
				text2 = "T01";
			}
			this.TagsList.Rows.Add();
			this.TagsListforChecked.Rows.Add();
			// The new row's number is the new row count, which continues the 1-based numbering.
			this.TagsList["No_r", this.TagsList.Rows.Count - 1].Value = this.TagsList.Rows.Count.ToString();
			this.TagsList["Type_r", this.TagsList.Rows.Count - 1].Value = text2;
			this.TagsList["TID_r", this.TagsList.Rows.Count - 1].Value = tagId;
			this.TagsList["Descrption_r", this.TagsList.Rows.Count - 1].Value = "";
			this.TagsListforChecked["isChecked_r", this.TagsListforChecked.Rows.Count - 1].Value = "N";
			// Only bytes 2 to 4 vary, taking the channel, power and cycle fields. The frame is
			// sent only for an ID not already in the list.
			byte[] settingsFrame = new byte[] { 8, 94, 0, 0, 0, 0, 0, 0, 1 };
			settingsFrame[2] = this.tags_channel;
			settingsFrame[3] = this.tags_power;
			settingsFrame[4] = this.tags_cycle;
			this.serialPort.Write(settingsFrame, 0, settingsFrame.Length);
			// Keeps MaxTag equal to the row count for the duplicate check above.
			this.MaxTag++;
		}

		private void Settings_FormClosing(object sender, FormClosingEventArgs e)
		{
			string text = "";
			if (this._isModify)
			{
				DialogResult dialogResult;
				if (this.language_index == 0)
				{
					dialogResult = MessageBox.Show("Tag項目已變更, 是否儲存?", "提示", MessageBoxButtons.OKCancel);
				}
				else
				{
					dialogResult = MessageBox.Show("Tag List has been changed, Do you want to save it?", "Tips", MessageBoxButtons.OKCancel);
				}
				if (dialogResult == DialogResult.OK)
				{
					// TotalTags becomes the current row count, and keys TagNo1 to TagNoN are
					// rewritten from rows 0 to N-1, matching what Settings_Load reads.
					SetAPI.PutINI("TagSet", "TotalTags", this.TagsList.Rows.Count.ToString(), this.targetPath);
					text = "";
					for (int i = this.TagsList.Rows.Count; i > 0; i--)
					{
						text = string.Format("{0},{1}", this.TagsList["TID_r", i - 1].Value, this.TagsList["Descrption_r", i - 1].Value);
						SetAPI.PutINI("TagSet", "TagNo" + i.ToString(), text, this.targetPath);
						text = string.Format("{0}", this.TagsList["Type_r", i - 1].Value);
						SetAPI.PutINI("TagType", "TagNo" + i.ToString(), text, this.targetPath);
						text = string.Format("{0}", this.TagsListforChecked["isChecked_r", i - 1].Value);
						SetAPI.PutINI("TagTiming", "TagNo" + i.ToString(), text, this.targetPath);
					}
					if (this.language_index == 0)
					{
						MessageBox.Show("設定儲存!");
					}
					else
					{
						MessageBox.Show("Set finish!");
					}
				}
			}
			// The port is closed whether or not the user saved.
			if (this.serialPort.IsOpen)
			{
				this.serialPort.Close();
			}
		}

		private void TagsList_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0)
			{
				return;
			}
			// Column 1 is the name column, from the order in which InitializeComponent adds the
			// columns.
			if (e.RowIndex >= 0 && e.ColumnIndex == 1)
			{
				this.descriptionForm = new TagsDescrption();
				this.descriptionForm.language_index = this.language_index;
				this.descriptionForm.DescrptionStr = this.TagsList["Descrption_r", e.RowIndex].Value.ToString();
				if (this.descriptionForm.ShowDialog() == DialogResult.OK)
				{
					// Editing a name to a different value resets that row's check flag to "N".
					if (this.TagsList["Descrption_r", e.RowIndex].Value.ToString() != this.descriptionForm.DescrptionStr)
					{
						this.TagsListforChecked["isChecked_r", e.RowIndex].Value = "N";
					}
					this.TagsList["Descrption_r", e.RowIndex].Value = this.descriptionForm.DescrptionStr;
					this._isModify = true;
				}
			}
			this.TagsList.Rows[e.RowIndex].Selected = true;
			// SelectIndex is the row that Up, Down and del_one act on.
			this.SelectIndex = e.RowIndex;
		}

		/// <summary>
		/// Swaps the ID, name, type and check flag of the selected row with the row above it, in
		/// both grids, so the two grids stay aligned. The No column is not swapped, so numbering
		/// stays 1..n in display order.
		/// </summary>
		private void Up_Click(object sender, EventArgs e)
		{
			if (this.SelectIndex == 0 || this.TagsList.Rows.Count <= 1)
			{
				return;
			}
			this._isModify = true;
			string text = this.TagsList["TID_r", this.SelectIndex - 1].Value.ToString();
			string text2 = this.TagsList["Descrption_r", this.SelectIndex - 1].Value.ToString();
			string text3 = this.TagsList["Type_r", this.SelectIndex - 1].Value.ToString();
			string text4 = this.TagsListforChecked["isChecked_r", this.SelectIndex - 1].Value.ToString();
			this.TagsList["TID_r", this.SelectIndex - 1].Value = this.TagsList["TID_r", this.SelectIndex].Value;
			this.TagsList["Descrption_r", this.SelectIndex - 1].Value = this.TagsList["Descrption_r", this.SelectIndex].Value;
			this.TagsList["Type_r", this.SelectIndex - 1].Value = this.TagsList["Type_r", this.SelectIndex].Value;
			this.TagsListforChecked["isChecked_r", this.SelectIndex - 1].Value = this.TagsListforChecked["isChecked_r", this.SelectIndex].Value;
			this.TagsList["TID_r", this.SelectIndex].Value = text;
			this.TagsList["Descrption_r", this.SelectIndex].Value = text2;
			this.TagsList["Type_r", this.SelectIndex].Value = text3;
			this.TagsListforChecked["isChecked_r", this.SelectIndex].Value = text4;
			this.TagsList.Rows[this.SelectIndex - 1].Selected = true;
			this.TagsList.Rows[this.SelectIndex].Selected = false;
			this.SelectIndex--;
		}

		private void Down_Click(object sender, EventArgs e)
		{
			// Nothing happens when the selected row is already last.
			if (this.SelectIndex + 1 == this.TagsList.Rows.Count || this.TagsList.Rows.Count <= 1)
			{
				return;
			}
			this._isModify = true;
			string text = this.TagsList["TID_r", this.SelectIndex + 1].Value.ToString();
			string text2 = this.TagsList["Descrption_r", this.SelectIndex + 1].Value.ToString();
			string text3 = this.TagsList["Type_r", this.SelectIndex + 1].Value.ToString();
			string text4 = this.TagsListforChecked["isChecked_r", this.SelectIndex + 1].Value.ToString();
			this.TagsList["TID_r", this.SelectIndex + 1].Value = this.TagsList["TID_r", this.SelectIndex].Value;
			this.TagsList["Descrption_r", this.SelectIndex + 1].Value = this.TagsList["Descrption_r", this.SelectIndex].Value;
			this.TagsList["Type_r", this.SelectIndex + 1].Value = this.TagsList["Type_r", this.SelectIndex].Value;
			this.TagsListforChecked["isChecked_r", this.SelectIndex + 1].Value = this.TagsListforChecked["isChecked_r", this.SelectIndex].Value;
			this.TagsList["TID_r", this.SelectIndex].Value = text;
			this.TagsList["Descrption_r", this.SelectIndex].Value = text2;
			this.TagsList["Type_r", this.SelectIndex].Value = text3;
			this.TagsListforChecked["isChecked_r", this.SelectIndex].Value = text4;
			this.TagsList.Rows[this.SelectIndex + 1].Selected = true;
			this.TagsList.Rows[this.SelectIndex].Selected = false;
			this.SelectIndex++;
		}

		private void del_one_Click(object sender, EventArgs e)
		{
			if (this.SelectIndex < 0 || this.TagsList.Rows.Count == 0)
			{
				return;
			}
			this._isModify = true;
			// Shifts every row below the selection up by one and then removes the last row of each
			// grid. With three rows and SelectIndex 1, row 1 takes row 2's values and row 2 is
			// removed, so the numbers stay continuous.
			for (int i = this.SelectIndex; i < this.TagsList.Rows.Count - 1; i++)
			{
				this.TagsList["TID_r", i].Value = this.TagsList["TID_r", i + 1].Value;
				this.TagsList["Descrption_r", i].Value = this.TagsList["Descrption_r", i + 1].Value;
				this.TagsList["Type_r", i].Value = this.TagsList["Type_r", i + 1].Value;
				this.TagsListforChecked["isChecked_r", i].Value = this.TagsListforChecked["isChecked_r", i + 1].Value;
			}
			this.TagsList.Rows.Remove(this.TagsList.Rows[this.TagsList.Rows.Count - 1]);
			this.TagsListforChecked.Rows.Remove(this.TagsListforChecked.Rows[this.TagsListforChecked.Rows.Count - 1]);
			this.MaxTag--;
			if (this.TagsList.Rows.Count == 0)
			{
				this.MaxTag = 0;
			}
			// Deleting the last row leaves the selection on the row that is now last.
			if (this.SelectIndex >= this.TagsList.Rows.Count)
			{
				this.SelectIndex = this.TagsList.Rows.Count - 1;
			}
		}

		private void del_all_Click(object sender, EventArgs e)
		{
			this._isModify = true;
			// Both grids are cleared together and MaxTag is reset, so the parallel rows and the
			// count stay in step.
			this.TagsList.Rows.Clear();
			this.TagsListforChecked.Rows.Clear();
			this.MaxTag = 0;
		}

		private void search_textbox_TextChanged(object sender, EventArgs e)
		{
			string searchValue = this.search_textbox.Text.ToString();
			this.TagsList.ClearSelection();
			// Matches whole IDs exactly and with case, so "1a05" does not find "1A05". The
			// highlighted row does not change SelectIndex.
			IEnumerable<DataGridViewRow> enumerable = from r in this.TagsList.Rows.Cast<DataGridViewRow>()
				where r.Cells["TID_r"].Value.ToString().Equals(searchValue)
				select r;
			DataGridViewRow dataGridViewRow;
			try
			{
				// First throws when nothing matches; the selection then stays cleared.
				dataGridViewRow = enumerable.First<DataGridViewRow>();
			}
			catch (Exception)
			{
				return;
			}
			this.TagsList.Rows[dataGridViewRow.Index].Selected = true;
			this.TagsList.FirstDisplayedScrollingRowIndex = dataGridViewRow.Index;
		}

		/// <summary>
		/// The timer's interval is 10 s, so a prompt set by AddReceive clears after that time and
		/// the timer stops itself.
		/// </summary>
		private void clean_timer_Tick(object sender, EventArgs e)
		{
			this.prompt_str.Text = "";
			this.clean_timer.Enabled = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Column order No, name, ID, type fixes the indices used by Settings_Load and
		/// TagsList_CellClick. TagsListforChecked is a separate one-column grid whose rows parallel
		/// TagsList.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(TagsMapTable));
			DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
			DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
			this.COM_list = new ComboBox();
			this.group_com = new GroupBox();
			this.COM_btn = new Button();
			this.COM_lable = new Label();
			this.TagsList = new DataGridView();
			this.No_r = new DataGridViewTextBoxColumn();
			this.Descrption_r = new DataGridViewTextBoxColumn();
			this.TID_r = new DataGridViewTextBoxColumn();
			this.Type_r = new DataGridViewTextBoxColumn();
			this.toolTip1 = new ToolTip(this.components);
			this.Up = new Button();
			this.Down = new Button();
			this.del_all = new Button();
			this.del_one = new Button();
			this.search_label = new Label();
			this.search_textbox = new TextBox();
			this.prompt_str = new Label();
			this.prompt_lab = new Label();
			this.clean_timer = new System.Windows.Forms.Timer(this.components);
			this.TagsListforChecked = new DataGridView();
			this.isChecked_r = new DataGridViewTextBoxColumn();
			this.group_com.SuspendLayout();
			((ISupportInitialize)this.TagsList).BeginInit();
			((ISupportInitialize)this.TagsListforChecked).BeginInit();
			base.SuspendLayout();
			this.COM_list.DropDownStyle = ComboBoxStyle.DropDownList;
			this.COM_list.FormattingEnabled = true;
			this.COM_list.Location = new Point(95, 21);
			this.COM_list.Name = "COM_list";
			this.COM_list.Size = new Size(126, 27);
			this.COM_list.TabIndex = 0;
			this.group_com.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.group_com.BackColor = Color.NavajoWhite;
			this.group_com.Controls.Add(this.COM_btn);
			this.group_com.Controls.Add(this.COM_lable);
			this.group_com.Controls.Add(this.COM_list);
			this.group_com.Font = new Font("Calibri", 12f);
			this.group_com.Location = new Point(12, 12);
			this.group_com.Name = "group_com";
			this.group_com.Size = new Size(380, 53);
			this.group_com.TabIndex = 1;
			this.group_com.TabStop = false;
			this.group_com.Text = "通訊埠列表";
			this.COM_btn.Location = new Point(232, 20);
			this.COM_btn.Name = "COM_btn";
			this.COM_btn.Size = new Size(75, 26);
			this.COM_btn.TabIndex = 2;
			this.COM_btn.Text = "開啟";
			this.COM_btn.UseVisualStyleBackColor = true;
			this.COM_btn.Click += this.COM_btn_Click;
			this.COM_lable.AutoSize = true;
			this.COM_lable.Font = new Font("Calibri", 12f);
			this.COM_lable.Location = new Point(13, 23);
			this.COM_lable.Name = "COM_lable";
			this.COM_lable.Size = new Size(76, 19);
			this.COM_lable.TabIndex = 1;
			this.COM_lable.Text = "WLS-CFG :";
			this.TagsList.AllowUserToAddRows = false;
			this.TagsList.AllowUserToResizeColumns = false;
			this.TagsList.AllowUserToResizeRows = false;
			this.TagsList.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);
			this.TagsList.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			this.TagsList.BackgroundColor = Color.WhiteSmoke;
			this.TagsList.BorderStyle = BorderStyle.None;
			this.TagsList.CausesValidation = false;
			dataGridViewCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle.BackColor = SystemColors.Control;
			dataGridViewCellStyle.Font = new Font("PMingLiU", 12f, FontStyle.Regular, GraphicsUnit.Point, 136);
			dataGridViewCellStyle.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle.WrapMode = DataGridViewTriState.True;
			this.TagsList.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;
			this.TagsList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.TagsList.Columns.AddRange(new DataGridViewColumn[] { this.No_r, this.Descrption_r, this.TID_r, this.Type_r });
			dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = SystemColors.Window;
			dataGridViewCellStyle2.Font = new Font("PMingLiU", 12f, FontStyle.Regular, GraphicsUnit.Point, 136);
			dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
			dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
			this.TagsList.DefaultCellStyle = dataGridViewCellStyle2;
			this.TagsList.ImeMode = ImeMode.NoControl;
			this.TagsList.Location = new Point(14, 162);
			this.TagsList.Name = "TagsList";
			this.TagsList.ReadOnly = true;
			this.TagsList.RowHeadersVisible = false;
			this.TagsList.RowTemplate.Height = 24;
			this.TagsList.Size = new Size(380, 271);
			this.TagsList.TabIndex = 127;
			this.TagsList.CellClick += this.TagsList_CellClick;
			this.No_r.FillWeight = 52.79187f;
			this.No_r.HeaderText = "No";
			this.No_r.Name = "No_r";
			this.No_r.ReadOnly = true;
			this.Descrption_r.FillWeight = 149.7968f;
			this.Descrption_r.HeaderText = "名稱";
			this.Descrption_r.Name = "Descrption_r";
			this.Descrption_r.ReadOnly = true;
			this.TID_r.FillWeight = 124.1198f;
			this.TID_r.HeaderText = "標籤碼";
			this.TID_r.Name = "TID_r";
			this.TID_r.ReadOnly = true;
			this.Type_r.FillWeight = 73.29151f;
			this.Type_r.HeaderText = "類型";
			this.Type_r.Name = "Type_r";
			this.Type_r.ReadOnly = true;
			this.Up.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.Up.FlatStyle = FlatStyle.Flat;
			this.Up.ForeColor = SystemColors.Control;
			this.Up.Image = (Image)componentResourceManager.GetObject("Up.Image");
			this.Up.Location = new Point(274, 126);
			this.Up.Name = "Up";
			this.Up.Size = new Size(29, 26);
			this.Up.TabIndex = 135;
			this.Up.UseVisualStyleBackColor = true;
			this.Up.Click += this.Up_Click;
			this.Down.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.Down.FlatStyle = FlatStyle.Flat;
			this.Down.ForeColor = SystemColors.Control;
			this.Down.Image = (Image)componentResourceManager.GetObject("Down.Image");
			this.Down.Location = new Point(305, 127);
			this.Down.Name = "Down";
			this.Down.Size = new Size(29, 26);
			this.Down.TabIndex = 134;
			this.Down.UseVisualStyleBackColor = true;
			this.Down.Click += this.Down_Click;
			this.del_all.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.del_all.FlatStyle = FlatStyle.Flat;
			this.del_all.ForeColor = SystemColors.Control;
			this.del_all.Image = (Image)componentResourceManager.GetObject("del_all.Image");
			this.del_all.Location = new Point(365, 127);
			this.del_all.Name = "del_all";
			this.del_all.Size = new Size(28, 26);
			this.del_all.TabIndex = 133;
			this.del_all.UseVisualStyleBackColor = true;
			this.del_all.Click += this.del_all_Click;
			this.del_one.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.del_one.FlatStyle = FlatStyle.Flat;
			this.del_one.ForeColor = SystemColors.Control;
			this.del_one.Image = (Image)componentResourceManager.GetObject("del_one.Image");
			this.del_one.Location = new Point(335, 127);
			this.del_one.Name = "del_one";
			this.del_one.Size = new Size(29, 26);
			this.del_one.TabIndex = 129;
			this.del_one.UseVisualStyleBackColor = true;
			this.del_one.Click += this.del_one_Click;
			this.search_label.AutoSize = true;
			this.search_label.BackColor = Color.AliceBlue;
			this.search_label.Font = new Font("Century", 9.75f);
			this.search_label.Location = new Point(19, 75);
			this.search_label.Name = "search_label";
			this.search_label.Size = new Size(164, 16);
			this.search_label.TabIndex = 141;
			this.search_label.Text = "搜尋標籤 ( 輸入籤碼 ) :";
			this.search_textbox.Font = new Font("Century", 9.75f);
			this.search_textbox.Location = new Point(21, 97);
			this.search_textbox.MaxLength = 20;
			this.search_textbox.Name = "search_textbox";
			this.search_textbox.Size = new Size(144, 23);
			this.search_textbox.TabIndex = 142;
			this.search_textbox.TextChanged += this.search_textbox_TextChanged;
			this.prompt_str.AutoSize = true;
			this.prompt_str.BackColor = SystemColors.GradientInactiveCaption;
			this.prompt_str.Font = new Font("Century", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.prompt_str.Location = new Point(72, 128);
			this.prompt_str.Name = "prompt_str";
			this.prompt_str.Size = new Size(0, 23);
			this.prompt_str.TabIndex = 143;
			this.prompt_lab.AutoSize = true;
			this.prompt_lab.BackColor = Color.AliceBlue;
			this.prompt_lab.Font = new Font("Century", 9.75f);
			this.prompt_lab.Location = new Point(19, 133);
			this.prompt_lab.Name = "prompt_lab";
			this.prompt_lab.Size = new Size(48, 16);
			this.prompt_lab.TabIndex = 144;
			this.prompt_lab.Text = "提示 :";
			this.clean_timer.Interval = 10000;
			this.clean_timer.Tick += this.clean_timer_Tick;
			this.TagsListforChecked.AllowUserToAddRows = false;
			this.TagsListforChecked.AllowUserToResizeColumns = false;
			this.TagsListforChecked.AllowUserToResizeRows = false;
			this.TagsListforChecked.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);
			this.TagsListforChecked.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			this.TagsListforChecked.BackgroundColor = Color.WhiteSmoke;
			this.TagsListforChecked.BorderStyle = BorderStyle.None;
			this.TagsListforChecked.CausesValidation = false;
			dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle3.BackColor = SystemColors.Control;
			dataGridViewCellStyle3.Font = new Font("PMingLiU", 12f, FontStyle.Regular, GraphicsUnit.Point, 136);
			dataGridViewCellStyle3.ForeColor = SystemColors.WindowText;
			dataGridViewCellStyle3.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle3.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
			this.TagsListforChecked.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle3;
			this.TagsListforChecked.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.TagsListforChecked.Columns.AddRange(new DataGridViewColumn[] { this.isChecked_r });
			dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle4.BackColor = SystemColors.Window;
			dataGridViewCellStyle4.Font = new Font("PMingLiU", 12f, FontStyle.Regular, GraphicsUnit.Point, 136);
			dataGridViewCellStyle4.ForeColor = SystemColors.ControlText;
			dataGridViewCellStyle4.SelectionBackColor = SystemColors.Highlight;
			dataGridViewCellStyle4.SelectionForeColor = SystemColors.HighlightText;
			dataGridViewCellStyle4.WrapMode = DataGridViewTriState.False;
			this.TagsListforChecked.DefaultCellStyle = dataGridViewCellStyle4;
			this.TagsListforChecked.ImeMode = ImeMode.NoControl;
			this.TagsListforChecked.Location = new Point(352, 162);
			this.TagsListforChecked.Name = "TagsListforChecked";
			this.TagsListforChecked.ReadOnly = true;
			this.TagsListforChecked.RowHeadersVisible = false;
			this.TagsListforChecked.RowTemplate.Height = 24;
			this.TagsListforChecked.Size = new Size(39, 271);
			this.TagsListforChecked.TabIndex = 145;
			this.isChecked_r.FillWeight = 52.79187f;
			this.isChecked_r.HeaderText = "chk";
			this.isChecked_r.Name = "isChecked_r";
			this.isChecked_r.ReadOnly = true;
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.WhiteSmoke;
			base.ClientSize = new Size(409, 448);
			base.Controls.Add(this.prompt_lab);
			base.Controls.Add(this.prompt_str);
			base.Controls.Add(this.search_textbox);
			base.Controls.Add(this.search_label);
			base.Controls.Add(this.Up);
			base.Controls.Add(this.Down);
			base.Controls.Add(this.del_all);
			base.Controls.Add(this.del_one);
			base.Controls.Add(this.TagsList);
			base.Controls.Add(this.group_com);
			base.Controls.Add(this.TagsListforChecked);
			base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			base.Name = "TagsMapTable";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "載入標籤";
			base.FormClosing += this.Settings_FormClosing;
			base.Load += this.Settings_Load;
			this.group_com.ResumeLayout(false);
			this.group_com.PerformLayout();
			((ISupportInitialize)this.TagsList).EndInit();
			((ISupportInitialize)this.TagsListforChecked).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private SerialPort serialPort;

		private string[] ports;

		/// <summary>
		/// Number of tag rows; every add and delete path keeps it equal to TagsList.Rows.Count.
		/// </summary>
		private int MaxTag;

		private string targetPath;

		public string[,] language;

		/// <summary>
		/// Row of language used for every label and message: 0 for the first string set, 1 for the
		/// English set.
		/// </summary>
		public int language_index;

		/// <summary>
		/// This and the next two bytes fill positions 2, 3 and 4 of the settings frame sent after
		/// each new tag.
		/// </summary>
		public byte tags_channel;

		public byte tags_power;

		public byte tags_cycle;

		/// <summary>
		/// Static, so every instance of the form writes through the same logger, and each
		/// Settings_Load resets its file name.
		/// </summary>
		private static LoggerCSharp.Logger _DebugLogger = new LoggerCSharp.Logger();

		private string LogPathFileName;

		/// <summary>
		/// Set by AddReceive on the UI thread when the handshake reply arrives, and read by
		/// time_check on its background thread.
		/// </summary>
		private bool isCFG;

		private int t_count;

		private string TID_temp;

		private byte[] resArray;

		/// <summary>
		/// Next write position in resArray, from 0 to 8; reaching 8 means a full frame is ready.
		/// </summary>
		private byte resIndex;

		/// <summary>
		/// Set by any edit, by a received tag, or by a deletion, and checked when the form closes
		/// to decide whether to offer saving.
		/// </summary>
		private bool _isModify;

		private TagsDescrption descriptionForm;

		private int SelectIndex;

		private IContainer components;

		private ComboBox COM_list;

		private GroupBox group_com;

		private Button COM_btn;

		private Label COM_lable;

		private DataGridView TagsList;

		private Button del_one;

		private Button del_all;

		private Button Down;

		private Button Up;

		private DataGridViewTextBoxColumn No_r;

		private DataGridViewTextBoxColumn Descrption_r;

		private DataGridViewTextBoxColumn TID_r;

		private DataGridViewTextBoxColumn Type_r;

		private ToolTip toolTip1;

		private Label search_label;

		private TextBox search_textbox;

		private Label prompt_str;

		private Label prompt_lab;

		private System.Windows.Forms.Timer clean_timer;

		/// <summary>
		/// Holds the check flag for each tag row, indexed in parallel with TagsList.
		/// </summary>
		private DataGridView TagsListforChecked;

		private DataGridViewTextBoxColumn isChecked_r;

		/// <summary>
		/// Lets time_check run isCFGOK_Display on the UI thread through Invoke.
		/// </summary>
		private delegate void isCFGOK();
	}
}
