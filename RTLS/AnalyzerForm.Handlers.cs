/*
 * Handles the analyzer window's user actions: it keeps a focus list of tags copied from TagsList,
 * switches between the monitor and calendar views, applies language and boot settings from the
 * config dialog, and lets the user load floor maps and click on them to place routers. Placed
 * routers live in parallel arrays shared across handlers (pixRArray, routerinfo, Px, Py,
 * P_Layers), filled from slot 0 up to totalReceiver; placement grows that count by one and the
 * cancel button resets it. On closing, the form stops scanning and writes router groups,
 * placements, settings and tag-timing flags to INI files, then tells the serial polling tasks to
 * stop and closes their ports. It also builds a CRC-16 lookup table with a per-byte update step,
 * and clips a control to an image's non-background pixels.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;

namespace RTLS
{
    public partial class AnalyzerForm : Form
    {
        //*************************************************************************
		//*************************************************************************
		// 按鈕動作
		//*************************************************************************
		//*************************************************************************
		void add_Click(object sender, EventArgs e)
        {
            // Copies the TagsList row at SelectFocusIndex into the focus list unless a row with
            // the same tag ID is already there. The loop both checks for that duplicate and clears
            // the existing selections.
            for (int i = 0; i < focusTagsList.Rows.Count; ++i)
            {
                // An early return here leaves the rows before the match deselected and the rest as
                // they were.
                if (focusTagsList["FTID_r", i].Value == TagsList["TID_r", SelectFocusIndex].Value)
                    return;

                focusTagsList.Rows[i].Selected = false;
            }

            focusTagsList.Rows.Add();
            // FNo_r stores the 1-based position in TagsList, so SelectFocusIndex 0 shows as "1".
            focusTagsList["FNo_r", focusTagsList.Rows.Count - 1].Value = (SelectFocusIndex + 1).ToString();
            focusTagsList["FTID_r", focusTagsList.Rows.Count - 1].Value = TagsList["TID_r", SelectFocusIndex].Value;
            focusTagsList["FDescrption_r", focusTagsList.Rows.Count - 1].Value = TagsList["Descrption_r", SelectFocusIndex].Value;

            // A row was just added, so this branch runs and the first row ends up selected, not
            // the new one.
            if (focusTagsList.Rows.Count > 0)
                focusTagsList.Rows[0].Selected = true;
        }

        void del_one_Click(object sender, EventArgs e)
        {
            // The row removed is the one holding the second selected cell, so at least two cells
            // must be selected or SelectedCells[1] throws.
            focusTagsList.Rows.Remove(focusTagsList.Rows[focusTagsList.SelectedCells[1].RowIndex]);

            if (focusTagsList.Rows.Count > 0)
            {
                // Moves the selection from whichever row still holds a selected cell to the first
                // row.
                focusTagsList.Rows[focusTagsList.SelectedCells[0].RowIndex].Selected = false;
                focusTagsList.Rows[0].Selected = true;
            }
        }

        void del_all_Click(object sender, EventArgs e)
        {
            focusTagsList.Rows.Clear();
        }

        void Settings_Click(object sender, EventArgs e)
        {
            // Opens the tag map dialog modally with the current language index and the tag
            // channel, power and cycle values. It is disposed once closed, and this handler reads
            // nothing back from it after ShowDialog returns.
            TagsMapTable Table = new TagsMapTable();
            Table.language_index = lan_i;
            Table.tags_channel = tags_channel;
            Table.tags_power = tags_power;
            Table.tags_cycle = tags_cycle;
            Table.ShowDialog();
            Table.Dispose();
        }

        void floorsNum_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selected index n attaches the first n of the extra floor tabs (two_field to
            // five_field) to PageTable and detaches the rest by clearing Parent. For example,
            // index 2 shows two_field and three_field and removes four_field and five_field. An
            // index outside 0 to 4 changes nothing.
            switch (floorsNum.SelectedIndex)
            {
                case 0:
                    two_field.Parent = null;
                    three_field.Parent = null;
                    four_field.Parent = null;
                    five_field.Parent = null;
                    break;
                case 1:
                    two_field.Parent = PageTable;
                    three_field.Parent = null;
                    four_field.Parent = null;
                    five_field.Parent = null;
                    break;
                case 2:
                    two_field.Parent = PageTable;
                    three_field.Parent = PageTable;
                    four_field.Parent = null;
                    five_field.Parent = null;
                    break;
                case 3:
                    two_field.Parent = PageTable;
                    three_field.Parent = PageTable;
                    four_field.Parent = PageTable;
                    five_field.Parent = null;
                    break;
                case 4:
                    two_field.Parent = PageTable;
                    three_field.Parent = PageTable;
                    four_field.Parent = PageTable; ;
                    five_field.Parent = PageTable; ;
                    break;
            }
        }

        void btn_cancelset_Click(object sender, EventArgs e)
        {
            // Removes every placed router from the maps. Each slot below totalReceiver that has a
            // router icon has that icon and its group icon emptied, shrunk to zero size and
            // dropped. Its coordinates become -999, the same value used as the default when RNo1
            // is read from the INI file.
            for (int i = 0; i < totalReceiver; i++ )
            {
                if (pixRArray[i] != null)
                {
                    pixRArray[i].Image = null;
                    Px[i] = -999;
                    Py[i] = -999;
                    pixRArray[i].Size = new System.Drawing.Size(0, 0);
                    pixRArray[i] = null;

                    routerinfo[i].pixGArray.Image = null;
                    routerinfo[i].pixGArray.Size = new System.Drawing.Size(0, 0);
                    routerinfo[i].pixGArray = null;
                }
                
            }
            // Placement restarts at slot 0, so the next click on a map reuses these array entries.
            totalReceiver = 0;
        }

        
		void AnalyserForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            string get;
            // analyzer_stop is raised and the scan timer disabled before any saving, so no further
            // timer ticks run while the INI writes and prompts below proceed.
            analyzer_stop = true;
            timer_scan.Enabled = false;

            DialogResult dlgRes;

            Int32 count;
            // Router group numbers and RSSI hold values are saved under keys RNo1 to RNoN, where
            // key RNo k holds slot k-1. These are written on every close, without asking.
            for (count = totalReceiver; count > 0; count--)
             {
                 SetAPI.PutINI("RouterGroup", "RNo" + count.ToString(), string.Format("{0}", routerinfo[count - 1].groupNum), targetPath);
                 SetAPI.PutINI("RouterHold", "RNo" + count.ToString(), string.Format("{0}", routerinfo[count - 1].rssiHold), targetPath);
             }

            Int32 i;
            // Group_posFun entries are saved the same way, as GNo1 to GNo{MaxGroup}.
            for (i = MaxGroup; i > 0; i--)
                SetAPI.PutINI("Groupfun", "GNo" + i.ToString(), string.Format("{0}", Group_posFun[i - 1]), targetPath);
         

            // When the INI file records no routers yet but some have been placed, the user is
            // asked whether to save the placement.
            if (Int16.Parse(SetAPI.GetINI("RouterSet", "TotalRouters", "0", targetPath)) == 0 && totalReceiver != 0)
            {
                if (lan_i == 0)
                    dlgRes = MessageBox.Show("設置參考點已更新, 是否儲存?", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                else
                    dlgRes = MessageBox.Show("Router placement has been updated, is it stored?", "Point", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                if (dlgRes == DialogResult.OK)
                {
                    SetAPI.PutINI("RouterSet", "TotalRouters", totalReceiver.ToString(), targetPath);

                    // Each router is stored as "x,y,layer" with 50 added back to Px and Py, which
                    // recovers the clicked point. A click at (300, 200) on the fourth map stores
                    // Px 250 and Py 150, and is written as "300,200,3".
                    for (count = totalReceiver; count > 0; count--)
                         SetAPI.PutINI("RouterSet", "RNo" + count.ToString(), string.Format("{0},{1},{2}", Px[count - 1] + 50, Py[count - 1] + 50, P_Layers[count - 1]), targetPath);
                }
            }
            else
            {
                // Otherwise the first stored router is compared with slot 0. The default
                // "-999,-999" keeps a missing key on the comparison path. A stored value with no
                // comma returns here, before the settings, tag timing and port shutdown below run.
                get = SetAPI.GetINI("RouterSet", "RNo1", "-999,-999", targetPath);

                if (get.IndexOf(",") == -1)
                    return;

                string[] value = get.Split(',');

                // Since && binds tighter than ||, the prompt appears in two cases. One is when
                // both stored coordinates of RNo1 differ from slot 0 while Px[0] and Py[0] are
                // both 0. The other is when the router count differs from _LoadReceiver.
                if (Convert.ToInt32(value[0]) - 50 != Px[0] &&
                    Convert.ToInt32(value[1]) - 50 != Py[0] &&
                    Px[0] == 0 && Py[0] == 0 ||
                    totalReceiver != _LoadReceiver)
                {
                    if (lan_i == 0)
                        dlgRes = MessageBox.Show("設置參考點已更新, 是否儲存?", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                    else
                        dlgRes = MessageBox.Show("Router placement has been updated, is it stored?", "Point", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                    if (dlgRes == DialogResult.OK)
                    {
                        SetAPI.PutINI("RouterSet", "TotalRouters", totalReceiver.ToString(), targetPath);

                        for (count = totalReceiver; count > 0; count--)
                            SetAPI.PutINI("RouterSet", "RNo" + count.ToString(), string.Format("{0},{1},{2}", Px[count - 1] + 50, Py[count - 1] + 50, P_Layers[count - 1]), targetPath);
                    }
                }
            }


            //  Log Setting (Settings.ini)
            SetAPI.PutINI("Settings", "BootAuto", form_config.boot_bool.ToString(), configPath);
            SetAPI.PutINI("Settings", "ModuleType", form_config.Module_select.ToString(), configPath);
            SetAPI.PutINI("Settings", "Language_i", form_config.language_select.ToString(), configPath);
            SetAPI.PutINI("Settings", "MidRange", form_config.Fetch_select.ToString(), configPath);
            SetAPI.PutINI("Settings", "SmoothBase", form_config.Smooth_select.ToString(), configPath);
            SetAPI.PutINI("Settings", "3Points_n", form_config.R3_n_str, configPath);
            SetAPI.PutINI("Settings", "4Points_n", form_config.R4_n_str, configPath);
            SetAPI.PutINI("Settings", "5Points_n", form_config.R5_n_str, configPath);
            SetAPI.PutINI("Settings", "disR400rssi", form_config.r400rssi_bool.ToString(), configPath);
            SetAPI.PutINI("Settings", "polltimeout", polltimeout.ToString(), configPath);
            SetAPI.PutINI("Settings", "movebound", move_bound.ToString(), configPath);
            // Tag channel, power and cycle are written as hexadecimal text, so 26 is stored as
            // "1A", and whatever reads them must parse base 16. Poll timeout, move bound and
            // tolerance stay decimal.
            SetAPI.PutINI("Settings", "tagsChannel", tags_channel.ToString("X"), configPath);
            SetAPI.PutINI("Settings", "tagsPower", tags_power.ToString("X"), configPath);
            SetAPI.PutINI("Settings", "tagsCycle", tags_cycle.ToString("X"), configPath);
            SetAPI.PutINI("Settings", "tagsTolerance", tags_tolerance.ToString(), configPath);

            // Report Setting
            if (calendarList.RowCount > 0 && btn_stop.Enabled)
            {
                // Timing flags are saved only while calendar rows exist and the stop button is
                // enabled. TagNo{row+1} gets "Y" or "N", and each enabled row's flag is cleared in
                // memory after being recorded.
                for (Int32 row = 0; row < calendarList.RowCount; row++)
                {
                    if (TagTimerEnable[row])
                    {
                        SetAPI.PutINI("TagTiming", string.Format("TagNo{0}", (row + 1)), "Y", targetPath);
                        TagTimerEnable[row] = false;
                    }
                    else
                        SetAPI.PutINI("TagTiming", string.Format("TagNo{0}", (row + 1)), "N", targetPath);
                }
            }
        
            // polling com stop
            for (Int32 on = 0; on < form_config.list_com.Length; on++)
            {
                // Each checked port that has a poller is told to stop by clearing its
                // polltask_flag.
                if (form_config.list_com[on].chked && comPoll[on] != null)
                    comPoll[on].polltask_flag = false;
            }

            // The half-second pause gives the polling tasks time to see the cleared flag before
            // their serial ports are closed.
            Thread.Sleep(500);

            // polling com close
            for (Int32 on = 0; on < form_config.list_com.Length; on++)
            {
                // Only ports that are checked, have a poller and are still open are closed, so a
                // port that never opened is skipped.
                if (form_config.list_com[on].chked && comPoll[on] != null && comPoll[on].serialPort.IsOpen)
                    comPoll[on].serialPort.Close();
            }
        }

        void Config_Click(object sender, EventArgs e)
        {
            // The configuration dialog's Cancel result is the one that applies its choices here;
            // any other result leaves the form as it was.
            if (form_config.ShowDialog() == DialogResult.Cancel)
            {
                lan_i = form_config.language_select;

                if (lan_i == 0)
                    TitlePictureBox.Image = new System.Drawing.Bitmap(Properties.Resources.titlecht);
                else
                    TitlePictureBox.Image = new System.Drawing.Bitmap(Properties.Resources.titleen);

                // Row lan_i of the language table supplies every caption. Index 0 pairs with the
                // Chinese title image above, so the table's rows must follow the same order as
                // language_select.
                btn_placement.Text = language[lan_i, 0];
                btn_cancelset.Text = language[lan_i, 1];
                btn_run.Text = language[lan_i, 2];
                btn_stop.Text = language[lan_i, 3];
                // ip_preStr is kept rather than shown at once because it prefixes the server
                // address label built below.
                ip_preStr = language[lan_i, 4];
                search_label.Text = language[lan_i, 5];
                TagsList_label.Text = language[lan_i, 6];
                TagsList.Columns[1].HeaderText = language[lan_i, 7];
                TagsList.Columns[2].HeaderText = language[lan_i, 8];
                TagsList.Columns[3].HeaderText = language[lan_i, 9];
                PageTable.TabPages[0].Text = language[lan_i, 10];
                btn_OpenMap1.Text = language[lan_i, 11];
                analyzer_status.Text = language[lan_i, 12];
                // The status label is reset to text entry 12 on a gray background.
                analyzer_status.BackColor = System.Drawing.Color.Gray;

                toolTip1.SetToolTip(focusClear, this.language[lan_i, 14]);
                toolTip1.SetToolTip(Config, this.language[lan_i, 15]);
                toolTip1.SetToolTip(Settings, this.language[lan_i, 16]);

                monitor_label.Text = this.language[lan_i, 17];
                calendar_label.Text = this.language[lan_i, 18];
                

                this.MenuItem_Group_pos_1.Text = language[lan_i, 19];
                this.MenuItem_Group_pos_2.Text = language[lan_i, 20];
                this.MenuItem_Group_pos_multi.Text = language[lan_i, 21];
                this.MenuItem_one_router_rssi.Text = language[lan_i, 22];

                calendarList.Columns[1].HeaderText = this.language[lan_i, 23];
                calendarList.Columns[2].HeaderText = this.language[lan_i, 24];
                calendarList.Columns[3].HeaderText = this.language[lan_i, 25];
                calendarList.Columns[4].HeaderText = this.language[lan_i, 26];
                calendarList.Columns[5].HeaderText = this.language[lan_i, 27];
                calendarList.Columns[6].HeaderText = this.language[lan_i, 28];

                // The first IPv4 address of the host is shown; if there is none, labServerName
                // keeps its previous text.
                IPHostEntry ipHost = Dns.GetHostEntry(Dns.GetHostName());
                IPAddress[] ipAddr = ipHost.AddressList;

                foreach (IPAddress ip in ipAddr)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        labServerName.Text = ip_preStr + " IP = " + ip.ToString();
                        break;
                    }
                }

                Microsoft.Win32.RegistryKey rk = null;
                try
                {
                    // Start-with-Windows is set through the machine-wide Run key. When boot_bool
                    // is set, the executable path is written under WLS_Analyzer; otherwise that
                    // value is removed, and DeleteValue's false argument means a missing value
                    // raises no error.
                    rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

                    if (rk == null)             //路徑不存在直接建立Key
                        rk = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run");

                    if (form_config.boot_bool)
                    {
                        rk.SetValue("WLS_Analyzer", Application.ExecutablePath.ToString());
                    }
                    else
                    {
                        rk.DeleteValue("WLS_Analyzer", false);
                    }
                }
                catch (Exception)
                {

                }

                finally
                {
                    // Any failure above, such as lacking write access to HKEY_LOCAL_MACHINE, is
                    // swallowed by the empty catch. The key is closed here on every path.
                    if (rk != null)
                        rk.Close();
                }

            }
        }

        void search_textbox_TextChanged(object sender, EventArgs e)
        {
            DataGridViewRow foundRow1, foundRow2;
            String searchValue = search_textbox.Text.ToString();
            TagsList.ClearSelection();
            calendarList.ClearSelection();
            // focusIndex 0 means no focused tag. It stays 0 unless both lists contain the exact
            // text, including case.
            focusIndex = 0;

            try
            {
                // First() throws when nothing matches, which returns silently with no selection,
                // so a name must appear in both lists (Run fills them together) to be found. An
                // empty cell reads as "".
                foundRow1 = TagsList.Rows.Cast<DataGridViewRow>().Where(r => Convert.ToString(r.Cells["Descrption_r"].Value).Equals(searchValue)).First();
                foundRow2 = calendarList.Rows.Cast<DataGridViewRow>().Where(r => Convert.ToString(r.Cells["Name_t"].Value).Equals(searchValue)).First();
            }
            catch (Exception) { return; }

            TagsList.Rows[foundRow1.Index].Selected = true;
            calendarList.Rows[foundRow2.Index].Selected = true;
            // Scrolls each grid so its match is the top visible row.
            TagsList.FirstDisplayedScrollingRowIndex = foundRow1.Index; 
            calendarList.FirstDisplayedScrollingRowIndex = foundRow2.Index;

            // focusIndex is one-based, so a match in TagsList row 4 gives 5.
            focusIndex = foundRow1.Index + 1;
        }

        void focusClear_Click(object sender, EventArgs e)
        {
            // An empty tag list returns before anything is cleared, so alarmStatus keeps its
            // values in that case.
            if (TagsList.RowCount == 0)
                return;

            TagsList.ClearSelection();
            calendarList.ClearSelection();
            focusIndex = 0;
            // Every alarm flag up to MaxTag is cleared, not only the one for the focused tag.
            for (Int32 i = 0; i < MaxTag; i++)
                alarmStatus[i] = false;
        }

        //Create with the image GraphicsPath
        public unsafe static System.Drawing.Drawing2D.GraphicsPath subGraphicsPath(Image img)
        {
            // Builds a path covering every pixel whose color differs from the top-left pixel, one
            // horizontal run at a time. A null image gives null.
            if (img == null) return null;
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath(System.Drawing.Drawing2D.FillMode.Alternate);
            // The image is copied into a new bitmap and locked as 24-bit pixels, so each pixel is
            // three bytes whatever the source format. The comparisons use all three bytes, so
            // their channel order does not matter.
            System.Drawing.Bitmap map = new System.Drawing.Bitmap(img);
            int width = map.Width;
            int height = map.Height;
            System.Drawing.Imaging.BitmapData mapdata = map.LockBits
                (new Rectangle(0, 0, width, height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite,
                System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            byte* ptr = (byte*)mapdata.Scan0;
            // remain is the padding at the end of each row in bytes. For example, a 5-pixel row
            // uses 15 bytes inside a 16-byte stride, so 1 byte is skipped after each row.
            int remain = mapdata.Stride - width * 3;
            byte r_old = *ptr, g_old = *(ptr + 1), b_old = *(ptr + 2);//The color of the upper left corner of the color image shade
            int StartWidth = -1;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // A run opens at the first pixel of a row that differs from the background
                    // color.
                    if (StartWidth == -1 && (*ptr != r_old || *(ptr + 1) != g_old || *(ptr + 2) != b_old))
                    {
                        StartWidth = x;//The Start and End Width of the color that is different from the upper left corner(To draw a rectangle is used)
                    }
                    // A run closes at the next background pixel, adding a one-pixel-tall rectangle
                    // that excludes that pixel. For example, background at x 0 and 1, other colors
                    // at x 2 and 3, then background at x 4 gives a rectangle starting at 2 with
                    // width 2.
                    if (StartWidth > -1 && *ptr == r_old && *(ptr + 1) == g_old && *(ptr + 2) == b_old)
                    {
                        gp.AddRectangle(new Rectangle(StartWidth, y, x - StartWidth, 1));
                        StartWidth = -1;
                    }
                    // A run still open at the last pixel is closed including that pixel, so every
                    // run ends within its row. In a 5-pixel row with other colors at x 3 and 4,
                    // the rectangle starts at 3 with width 4 - 3 + 1 = 2.
                    if (x == width - 1 && StartWidth > -1)
                    {
                        gp.AddRectangle(new Rectangle(StartWidth, y, x - StartWidth + 1, 1));
                        StartWidth = -1;
                    }
                    ptr += 3;
                }
                ptr += remain;
            }
            // The copy is unlocked and disposed here; only the path is returned, and it belongs to
            // the caller.
            map.UnlockBits(mapdata);
            map.Dispose();
            return gp;
        }
        public void SetPictureBoxTransparent(Control control, Image image)
        {
            System.Drawing.Drawing2D.GraphicsPath path = null;
            path = subGraphicsPath(image);
            if (path == null) return;
            // Setting Region clips the control to the path, so the image's background pixels
            // become see-through and do not take clicks.
            control.Region = new Region(path);
        }

        void wls_logo_DoubleClick(object sender, EventArgs e)
        {
            // Toggles the serial-number column. The panel widens by 40 pixels, from 230 to 270, to
            // make room, and is brought forward only when the column is shown.
            sn_visible_flag = !sn_visible_flag;
            tagslist_sn.Visible = sn_visible_flag;

            if (sn_visible_flag)
                monitor_sub_panel.Width = 270;    
            else
                monitor_sub_panel.Width = 230;

            if (sn_visible_flag)
                monitor_sub_panel.BringToFront();

            // The cancel-placement button is enabled only by showing the column while Run is
            // enabled; hiding the column again does not disable the button.
            if (sn_visible_flag && btn_run.Enabled)
                btn_cancelset.Enabled = true;
        }

        void monitor_panel_Click(object sender, EventArgs e)
        {
            // Highlights the monitor tab, shows the map panel and hides the calendar panel.
            monitor_btnpanel.BackColor = System.Drawing.Color.AliceBlue;
            calendar_btnpanel.BackColor = System.Drawing.Color.LightBlue;

            monitor_main_panel.Visible = true;
            monitor_main_panel.BringToFront();

            // While Run is disabled, every person marker whose label has text is added to
            // pictureBox1 and raised above the map.
            if (!btn_run.Enabled)
            {
                for (Int32 i = 0; i < MaxTag; i++)
                {
                    if (!peoLabel[i].Text.Equals(""))
                    {
                        this.pictureBox1.Controls.Add(peoArray[i]);
                        peoArray[i].BringToFront();
                    }
                }
            }

            monitor_sub_panel.Visible = true;
            calendar_main_panel.Visible = false;
            if (sn_visible_flag)
                monitor_sub_panel.BringToFront();

            return;
        }

        void calendar_panel_Click(object sender, EventArgs e)
        {
            calendar_btnpanel.BackColor = System.Drawing.Color.AliceBlue;
            monitor_btnpanel.BackColor = System.Drawing.Color.LightBlue;

            calendar_main_panel.Visible = true;
            calendar_main_panel.BringToFront();

            monitor_main_panel.Visible = false;
            // The monitor side panel hidden here is shown again only by the monitor tab.
            monitor_sub_panel.Visible = false;
            if (sn_visible_flag)
                monitor_sub_panel.BringToFront();

            return;
        }

        void calendarList_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only clicks on rows of column 1, the check box column, are handled; header clicks
            // give row -1 and are ignored.
            if (e.RowIndex >= 0 && e.ColumnIndex == 1)
            {
                // EndEdit commits the pending check box edit, so Value below already holds the new
                // state rather than the one before the click.
                calendarList.EndEdit();
                TagTimerEnable[e.RowIndex] = Convert.ToBoolean(this.calendarList[1, e.RowIndex].Value);

                if (TagTimerEnable[e.RowIndex])
                {
                    // Checking a row stamps the current time in column 5 and starts a new
                    // TagTimerTask thread for that row index. Unchecking only clears the flag, and
                    // each new check starts another thread.
                    UpdateCalendarCell(5, e.RowIndex, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

                    TagTimerThread[e.RowIndex] = new Thread(new ParameterizedThreadStart(TagTimerTask));
                    TagTimerThread[e.RowIndex].Start(e.RowIndex);
                }
            }
        }

        void Puzzle_Click(object sender, EventArgs e)
        {
            // Toggles the group icons and the button image. Only routers placed so far are
            // changed; routers placed later take their visibility from puzzyet when created.
            puzzyet = !puzzyet;
            if (puzzyet)
            {
                Puzzle.Image = new System.Drawing.Bitmap(Properties.Resources.puzzle_focus);

                for (Int32 i = 0; i < totalReceiver; i++)
                    routerinfo[i].pixGArray.Visible = true;                              
            }

            else
            {
                Puzzle.Image = new System.Drawing.Bitmap(Properties.Resources.puzzle);
                for (Int32 i = 0; i < totalReceiver; i++)
                    routerinfo[i].pixGArray.Visible = false;   
            }

        }

        void TitlePictureBox_DoubleClick(object sender, EventArgs e)
        {
            // Shows or hides the five R_status labels together.
            debug_rssi_flag = !debug_rssi_flag;
            R_status1.Visible = debug_rssi_flag;
            R_status2.Visible = debug_rssi_flag;
            R_status3.Visible = debug_rssi_flag;
            R_status4.Visible = debug_rssi_flag;
            R_status5.Visible = debug_rssi_flag;
        }

        //*************************************************************************
		//*************************************************************************
		// Polling 軟體所需使用函式
		//*************************************************************************
		//*************************************************************************
		void CrcInitialize()
        {
            // Fills the 256-entry lookup table for a reflected CRC-16 with polynomial 0xA001, the
            // bit-reversed form of 0x8005. Each byte value is shifted right eight times, with
            // 0xA001 XORed in whenever the bit shifted out is 1. It must run before ClsCrc16 reads
            // Crc16_Table.
            int i = 0, j = 0;
            UInt16 crcword = 0;

            for (i = 0; i < 256; i++)
            {
                crcword = (UInt16)i;

                for (j = 0; j < 8; j++)
                {
                    if ((crcword & 0x0001) > 0)
                    {
                        crcword = (UInt16)((crcword >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crcword >>= 1;
                    }
                }
                Crc16_Table[i] = (UInt16)(crcword & 0xffff);
            }
        }
		
		ushort ClsCrc16(UInt16 sys_crc16, Byte pData)
        {
            // Folds one byte into the running CRC: the low byte of crc XOR data picks a table
            // entry, which is XORed with the crc shifted right by 8. The caller passes the result
            // back in for the next byte and chooses the starting value.
            sys_crc16 = (UInt16)(Crc16_Table[(sys_crc16 ^ pData) & 0xff] ^ (sys_crc16 >> 8));

            return sys_crc16;
        }
        //*************************************************************************
        //*************************************************************************

        //*****************************
		//*地圖、路由器(Anchor)設置
		//*****************************
		void btn_OpenMap4_Click(object sender, EventArgs e)
        {
			//*****載入地圖
			//*****************************
            OpenFileDialog LoadFile = new OpenFileDialog();
            // This local targetPath hides the form's field of the same name, so the INI path used
            // at closing is not changed here. Cutting up to two characters past the first colon
            // removes the URI scheme that CodeBase starts with, giving a directory for the dialog.
            String targetPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            targetPath = targetPath.Substring(targetPath.IndexOf(":") + 2);
            LoadFile.InitialDirectory = targetPath;

            pictureBox4.ImageLocation = LoadFile.FileName;

            if (LoadFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // A file that cannot be read as an image returns without touching the current
                    // map.
                    image = new System.Drawing.Bitmap(LoadFile.FileName);
                }
                catch (Exception)
                {
                    return;
                }

                // AutoSize sizes the picture box to the map without scaling, so mouse positions on
                // it are map pixel positions.
                pictureBox4.SizeMode = PictureBoxSizeMode.AutoSize;
                // The map it replaces is released, with the lock on its file.
                if (pictureBox4.Image != null)
                    pictureBox4.Image.Dispose();
                pictureBox4.Image = image;
            }
        }

        void btn_OpenMap5_Click(object sender, EventArgs e)
        {
			//*****載入地圖
			//*****************************
            OpenFileDialog LoadFile = new OpenFileDialog();
            // Like the handler above, this local targetPath hides the form's field, and the scheme
            // prefix of CodeBase is cut off to give the dialog a directory.
            String targetPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            targetPath = targetPath.Substring(targetPath.IndexOf(":") + 2);
            LoadFile.InitialDirectory = targetPath;

            pictureBox5.ImageLocation = LoadFile.FileName;

            if (LoadFile.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // A file that cannot be read as an image returns and keeps the current map on
                    // this floor.
                    image = new System.Drawing.Bitmap(LoadFile.FileName);
                }
                catch (Exception)
                {
                    return;
                }

                pictureBox5.SizeMode = PictureBoxSizeMode.AutoSize;
                // The map it replaces is released, with the lock on its file.
                if (pictureBox5.Image != null)
                    pictureBox5.Image.Dispose();
                pictureBox5.Image = image;
            }
        }

        //*****************************
		//* 地圖上放置路由器
		//*****************************
		void Map4_MouseDown(object sender, MouseEventArgs e)
        {
            // A click places a router only when this map has an image and placement mode is on.
            // The slot used is totalReceiver, which is shared with the other map, so routers are
            // numbered in click order across floors, up to MaxRouter.
            if (this.pictureBox4.Image != null && placeyet)
            {
                if (totalReceiver >= MaxRouter)
                    return;

                pixRArray[totalReceiver] = new PictureBox();

                // Px and Py hold the click point minus 50, while the 50-pixel icon is placed at
                // the click minus 25 so it is centered there. A click at (300, 200) gives Px 250,
                // Py 150 and an icon spanning (275, 175) to (325, 225).
                Px[totalReceiver] = e.X - 50;
                Py[totalReceiver] = e.Y - 50;

                // Layer 3 marks routers on this map; it is saved as the third field of the
                // RouterSet entry.
                P_Layers[totalReceiver] = 3;

                pixRArray[totalReceiver].Location = new Point(e.X - 25, e.Y - 25);
                int X = e.X;
                MessageBox.Show(X.ToString() + ", " + e.Y.ToString());
                pixRArray[totalReceiver].Size = new System.Drawing.Size(50, 50);
                pixRArray[totalReceiver].Name = "pic" + totalReceiver;
                // Each slot shows its own RImage entry, so RImage needs an image for every slot up
                // to MaxRouter.
                pixRArray[totalReceiver].Image = this.RImage[totalReceiver];
                pixRArray[totalReceiver].SizeMode = PictureBoxSizeMode.StretchImage;
                pixRArray[totalReceiver].BackColor = Color.Transparent;

                pixRArray[totalReceiver].Parent = pictureBox4;

                pixRArray[totalReceiver].BringToFront();
                pixRArray[totalReceiver].Click += new EventHandler(pic_Click);

                routerinfo[totalReceiver] = new RouterInfo();

                routerinfo[totalReceiver].pixGArray = new PictureBox();
                // The group icon sits at Px + 50, Py + 50, which is the clicked point itself. It
                // starts at zero size, then AutoSize sizes it to its image and
                // SetPictureBoxTransparent clips it to that image's non-background shape.
                routerinfo[totalReceiver].pixGArray.Location = new Point(Px[totalReceiver] + 50, Py[totalReceiver] + 50);
                routerinfo[totalReceiver].pixGArray.Size = new System.Drawing.Size(0, 0);

                routerinfo[totalReceiver].pixGArray.Image = this.Group_Image[0]; //初始化為grouping 0
                routerinfo[totalReceiver].groupNum = 1;
                routerinfo[totalReceiver].pixGArray.SizeMode = PictureBoxSizeMode.AutoSize;
                routerinfo[totalReceiver].pixGArray.BackColor = Color.Transparent;

                SetPictureBoxTransparent(routerinfo[totalReceiver].pixGArray, routerinfo[totalReceiver].pixGArray.Image);
                
                pictureBox4.Controls.Add(routerinfo[totalReceiver].pixGArray);
                routerinfo[totalReceiver].pixGArray.BringToFront();

                // New group icons follow the current puzzle toggle so they match the ones already
                // placed.
                if (puzzyet)
                    routerinfo[totalReceiver].pixGArray.Visible = true;
                else
                    routerinfo[totalReceiver].pixGArray.Visible = false;

                // The counter is raised last, after every array for the slot is filled.
                totalReceiver++;
            }
        }

        void Map5_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.pictureBox5.Image != null && placeyet)
            {
                if (totalReceiver >= MaxRouter)
                    return;

                pixRArray[totalReceiver] = new PictureBox();

                Px[totalReceiver] = e.X - 50;
                Py[totalReceiver] = e.Y - 50;

                // Layer 4 marks routers placed on this map; the other steps match Map4_MouseDown,
                // including the shared slot counter.
                P_Layers[totalReceiver] = 4;

                pixRArray[totalReceiver].Location = new Point(e.X - 25, e.Y - 25);
                int X = e.X;
                MessageBox.Show(X.ToString() + ", " + e.Y.ToString());
                pixRArray[totalReceiver].Size = new System.Drawing.Size(50, 50);
                pixRArray[totalReceiver].Name = "pic" + totalReceiver; ;
                pixRArray[totalReceiver].Image = this.RImage[totalReceiver];
                pixRArray[totalReceiver].SizeMode = PictureBoxSizeMode.StretchImage;
                pixRArray[totalReceiver].BackColor = Color.Transparent;
                pixRArray[totalReceiver].Parent = pictureBox5;
                pixRArray[totalReceiver].BringToFront();
                pixRArray[totalReceiver].Click += new EventHandler(pic_Click);

                routerinfo[totalReceiver] = new RouterInfo();

                routerinfo[totalReceiver].pixGArray = new PictureBox();
                routerinfo[totalReceiver].pixGArray.Location = new Point(Px[totalReceiver] + 50, Py[totalReceiver] + 50);
                routerinfo[totalReceiver].pixGArray.Size = new System.Drawing.Size(0, 0);

                routerinfo[totalReceiver].pixGArray.Image = this.Group_Image[0]; //初始化為grouping 0
                routerinfo[totalReceiver].groupNum = 1;
                routerinfo[totalReceiver].pixGArray.SizeMode = PictureBoxSizeMode.AutoSize;
                routerinfo[totalReceiver].pixGArray.BackColor = Color.Transparent;

                SetPictureBoxTransparent(routerinfo[totalReceiver].pixGArray, routerinfo[totalReceiver].pixGArray.Image);

                pictureBox5.Controls.Add(routerinfo[totalReceiver].pixGArray);
                routerinfo[totalReceiver].pixGArray.BringToFront();

                if (puzzyet)
                    routerinfo[totalReceiver].pixGArray.Visible = true;
                else
                    routerinfo[totalReceiver].pixGArray.Visible = false;

                // Raising the shared counter means the next click on either map fills the
                // following slot.
                totalReceiver++;
            }
        }
    }
}
