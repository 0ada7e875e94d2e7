/*
 * Sets up the analyzer form when it loads and then lets the user place and edit receiver icons on
 * floor maps. Loading reads the position INI and the settings INI and applies the chosen language
 * to the controls. It stops the application if no serial port exists, rebuilds each stored
 * receiver as an icon on one of five map picture boxes, fills the combination tables and names the
 * dated log files. Afterwards, the map and icon click handlers add receivers or change their
 * group, positioning mode and RSSI hold. The arrays Px, Py, P_Layers, pixRArray and routerinfo
 * share one index per receiver, and totalReceiver is the next free slot.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Net.Sockets;
using System.Net;


namespace RTLS
{
    public partial class AnalyzerForm : Form
    {
        #region 開啟視窗
        /// <summary>
        /// 開啟視窗, 各項初始值
        /// </summary>
        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void RTLSForm_Load(object sender, EventArgs e)
        {
            // CRC setup runs first, before any of the reading below, so it is already done even
            // when the method returns early because no serial port is found.
            CrcInitialize();

            // CodeBase is a file URI, so its directory comes back with a scheme prefix. For a
            // directory string such as file:\C:\app, the first colon is at index 4, and the next
            // line starts the substring at 6, leaving C:\app followed by the file name.
            targetPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "/wls_config.ini";//wls_config.ini
            targetPath = targetPath.Substring(targetPath.IndexOf(":") + 2); // remove 'file:\\'
            monitor_btnpanel.BackColor = Color.AliceBlue;

            calendar_main_panel.Visible = false;

            routerinfo = new RouterInfo[MaxRouter];
            groupinfo = new GroupInfo[MaxGroup];

            string readR_str = "";
            string readR_Groupnum = "";
            string readR_rssiHold = "";
            string readG_Fun = "";
            int i;
            string[] Temp_R = new string[3];

            // Loads one positioning mode per group from keys GNo1 to GNoMaxGroup, with 0 when a
            // key is missing. pic_Click uses these values as menu item indexes, and
            // menuStripTest_ItemClicked changes them.
            for (i = 0; i < MaxGroup; i++)
            {
                readG_Fun = SetAPI.GetINI("Groupfun", "GNo" + (i + 1).ToString(), "0", targetPath);
                Group_posFun[i] = Convert.ToInt32(readG_Fun);
            }

            form_config = new Configuration();
            // The settings file path is built and trimmed the same way as targetPath but points to
            // a different file.
            configPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "/configuration.ini";
            configPath = configPath.Substring(configPath.IndexOf(":") + 2); // remove 'file:\\'

            // Each value falls back to the given default when its key is missing. Convert throws
            // on text that is not a number or boolean, which aborts the rest of Load.
            form_config.boot_bool = Convert.ToBoolean(SetAPI.GetINI("Settings", "BootAuto", "false", configPath));
            form_config.Module_select = Convert.ToInt32(SetAPI.GetINI("Settings", "ModuleType", "0", configPath));
            form_config.language_select = Convert.ToInt32(SetAPI.GetINI("Settings", "Language_i", "0", configPath));
            form_config.Fetch_select = Convert.ToInt32(SetAPI.GetINI("Settings", "MidRange", "2", configPath));
            form_config.Smooth_select = Convert.ToInt32(SetAPI.GetINI("Settings", "SmoothBase", "0", configPath));
            form_config.R3_n_str = SetAPI.GetINI("Settings", "3Points_n", "0.04", configPath);
            form_config.R4_n_str = SetAPI.GetINI("Settings", "4Points_n", "0.04", configPath);
            form_config.R5_n_str = SetAPI.GetINI("Settings", "5Points_n", "0.04", configPath);
            form_config.r400rssi_bool = Convert.ToBoolean(SetAPI.GetINI("Settings", "disR400rssi", "false", configPath));
            polltimeout = Convert.ToInt32(SetAPI.GetINI("Settings", "polltimeout", "60", configPath));
            move_bound = Convert.ToInt32(SetAPI.GetINI("Settings", "movebound", "0", configPath));
            tags_channel = Convert.ToByte(SetAPI.GetINI("Settings", "tagsChannel", "4", configPath), 16);
            // Channel, power and cycle are read as hexadecimal, as they are saved, so the default
            // power "F" is 15.
            tags_power = Convert.ToByte(SetAPI.GetINI("Settings", "tagsPower", "F", configPath), 16);
            tags_cycle = Convert.ToByte(SetAPI.GetINI("Settings", "tagsCycle", "1", configPath), 16);
            // Tolerance, unlike the three values above, is parsed as decimal. It sets the scan
            // timer period in steps of 3000 ms, so the default 5 gives 15000 ms.
            tags_tolerance = Convert.ToByte(SetAPI.GetINI("Settings", "tagsTolerance", "5", configPath));
            timer_scan.Interval = tags_tolerance * 3000;
            // One poll slot is kept for each entry of the configuration's list_com.
            comPoll = new COMPoll[form_config.list_com.Length];

            //// autoswitch proc ////
            lan_i = form_config.language_select;
            // A language index of 0 picks the Chinese title image, and any other value picks the
            // English one. The text, however, comes from row lan_i of the language table, so that
            // row must exist.
            if (lan_i == 0)
            {
                TitlePictureBox.Image = new Bitmap(Properties.Resources.titlecht);
            }
            else
            {
                TitlePictureBox.Image = new Bitmap(Properties.Resources.titleen);
            }

            // Each control reads a fixed column of the language table, so the column numbers here
            // must stay in step with the table's order.
            btn_placement.Text = language[lan_i, 0];
            btn_cancelset.Text = language[lan_i, 1];
            btn_run.Text = language[lan_i, 2];
            btn_stop.Text = language[lan_i, 3];

            ip_preStr = language[lan_i, 4];

            search_label.Text = language[lan_i, 5];
            TagsList_label.Text = language[lan_i, 6];
            TagsList.Columns[1].HeaderText = language[lan_i, 7];
            TagsList.Columns[2].HeaderText = language[lan_i, 8];
            TagsList.Columns[3].HeaderText = language[lan_i, 9];

            PageTable.TabPages[0].Text = language[lan_i, 10]; 
            btn_OpenMap1.Text = language[lan_i, 11];

            analyzer_status.Text = language[lan_i, 12];
            analyzer_status.BackColor = Color.Gray;

            toolTip1.SetToolTip(focusClear, language[lan_i, 14]);
            toolTip1.SetToolTip(Config, language[lan_i, 15]);
            toolTip1.SetToolTip(Settings, language[lan_i, 16]);

            monitor_label.Text = language[lan_i, 17];
            calendar_label.Text = language[lan_i, 18];
            MenuItem_Group_pos_1.Text = language[lan_i, 19];
            MenuItem_Group_pos_2.Text = language[lan_i, 20];
            MenuItem_Group_pos_multi.Text = language[lan_i, 21];
            MenuItem_one_router_rssi.Text = language[lan_i, 22];            

            calendarList.Columns[1].HeaderText = language[lan_i, 23];
            calendarList.Columns[2].HeaderText = language[lan_i, 24];
            calendarList.Columns[3].HeaderText = language[lan_i, 25];
            calendarList.Columns[4].HeaderText = language[lan_i, 26];
            calendarList.Columns[5].HeaderText = language[lan_i, 27];
            calendarList.Columns[6].HeaderText = language[lan_i, 28];

            // check exist the serial ports
            ports = System.IO.Ports.SerialPort.GetPortNames();
            // With no port present, the form closes and the application exits. The return skips
            // all the setup below, so nothing after this point may be relied on in that case.
            if (ports.Length == 0)
            {
                if (lan_i == 0)
                {
                    MessageBox.Show("未搜尋到COM接口, 請確認模組已連接!");
                }
                else
                {
                    MessageBox.Show("The COM Lose. Make sure the module is connected!");
                }

                this.Close();
                Application.Exit();
                return;
            }

            // init the router placement
            totalReceiver = Int16.Parse(SetAPI.GetINI("RouterSet", "TotalRouters", "0", targetPath));
            // _LoadReceiver keeps the count as read from the file, while totalReceiver grows as
            // receivers are placed on the maps.
            _LoadReceiver = totalReceiver;
            for (i = 0; i < totalReceiver; i++)
            {
                // Each entry has the form x,y or x,y,layer. An entry without a comma, including
                // the default "0" for a missing key, is skipped, and its slot in the arrays stays
                // unfilled.
                readR_str = SetAPI.GetINI("RouterSet", "RNo" + (i + 1).ToString(), "0", targetPath);
                if (readR_str.IndexOf(",") != -1)
                {
                    Temp_R = readR_str.Split(',');
                    // Px and Py hold the point minus 50. The icon is then placed at Px+25, which
                    // is the point minus 25, so the 50x50 icon is centred on it. For the entry
                    // 300,200,1 this gives Px=250, Py=150, the icon at (275,175) and the parent
                    // pictureBox2.
                    Px[i] = Convert.ToInt32(Temp_R[0]) - 50;
                    Py[i] = Convert.ToInt32(Temp_R[1]) - 50;
                    if (Temp_R.Length < 3 || Temp_R[2] == null)
                    {
                        P_Layers[i] = 0;
                    }
                    else
                    {
                        P_Layers[i] = Convert.ToInt32(Temp_R[2]);
                    }  
                    
                    pixRArray[i] = new PictureBox();
                    pixRArray[i].Location = new System.Drawing.Point(Px[i] + 25, Py[i] + 25);
                    pixRArray[i].Size = new System.Drawing.Size(50, 50);
                    pixRArray[i].Name = "pic" + i.ToString();
                    pixRArray[i].Image = RImage[i];
                    pixRArray[i].SizeMode = PictureBoxSizeMode.StretchImage;
                    pixRArray[i].BackColor = Color.Transparent;

                    // Layers 0 to 4 map to pictureBox1 to pictureBox5. Any other layer value
                    // leaves the icon without a parent.
                    switch ( P_Layers[i])
                    {
                        case 0: pixRArray[i].Parent = pictureBox1; break;
                        case 1: pixRArray[i].Parent = pictureBox2; break;
                        case 2: pixRArray[i].Parent = pictureBox3; break;
                        case 3: pixRArray[i].Parent = pictureBox4; break;
                        case 4: pixRArray[i].Parent = pictureBox5; break;
                    }

                    pixRArray[i].BringToFront();
                    // The control name pic plus its index lets pic_Click find which receiver was
                    // clicked.
                    pixRArray[i].Click += new EventHandler(pic_Click);

                    // Missing group keys default to group 1, and missing hold keys default to -35.
                    readR_Groupnum = SetAPI.GetINI("RouterGroup", "RNo" + (i + 1).ToString(), "1", targetPath);
                    readR_rssiHold = SetAPI.GetINI("RouterHold", "RNo" + (i + 1).ToString(), "-35", targetPath);

                    routerinfo[i] = new RouterInfo();
                    routerinfo[i].groupNum = Convert.ToInt32(readR_Groupnum);
                    routerinfo[i].rssiHold = Convert.ToInt32(readR_rssiHold);
                    routerinfo[i].pixGArray = new PictureBox();
                    // The group marker sits at Px+50, the stored point itself. The zero size grows
                    // to fit the image because of AutoSize.
                    routerinfo[i].pixGArray.Location = new System.Drawing.Point(Px[i] + 50, Py[i] + 50);
                    routerinfo[i].pixGArray.Size = new System.Drawing.Size(0, 0);
                    // Group numbers count from 1, so the group image index is groupNum-1. A stored
                    // group outside 1 to the number of images throws here.
                    routerinfo[i].pixGArray.Image = Group_Image[routerinfo[i].groupNum - 1];
                    routerinfo[i].pixGArray.SizeMode = PictureBoxSizeMode.AutoSize;
                    routerinfo[i].pixGArray.BackColor = Color.Transparent;
                    SetPictureBoxTransparent(routerinfo[i].pixGArray, routerinfo[i].pixGArray.Image);

                    switch (P_Layers[i])
                    {
                        case 0: pictureBox1.Controls.Add(routerinfo[i].pixGArray); break;
                        case 1: pictureBox2.Controls.Add(routerinfo[i].pixGArray); break;
                        case 2: pictureBox3.Controls.Add(routerinfo[i].pixGArray); break;
                        case 3: pictureBox4.Controls.Add(routerinfo[i].pixGArray); break;
                        case 4: pictureBox5.Controls.Add(routerinfo[i].pixGArray); break;
                    }                    
                    
                    routerinfo[i].pixGArray.BringToFront();
                    // Markers start hidden. Map*_MouseDown shows new ones only while puzzyet is
                    // set.
                    routerinfo[i].pixGArray.Visible = false;
                }
            }

            // initial table group
            alg_table5[0] = new uint[3] { 1, 2, 3 };
            alg_table5[1] = new uint[3] { 1, 2, 4 };
            alg_table5[2] = new uint[3] { 2, 3, 4 };
            alg_table5[3] = new uint[3] { 1, 3, 4 };
            alg_table5[4] = new uint[3] { 1, 3, 5 };
            alg_table5[5] = new uint[3] { 1, 4, 5 };
            alg_table5[6] = new uint[3] { 1, 2, 5 };
            alg_table5[7] = new uint[3] { 2, 3, 5 };
            alg_table5[8] = new uint[3] { 2, 4, 5 };
            alg_table5[9] = new uint[3] { 3, 4, 5 };
            // alg_table1 lists all six pairs of receivers 1 to 4 in the order 12,13,23,14,24,34.
            // Each row of alg_table3 names the three alg_table1 pairs that form one triple of four
            // receivers. For example, {1,4,5} means pairs 12, 14 and 24, which form triple 124.
            alg_table1[0] = new uint[2] { 1, 2 };
            alg_table1[1] = new uint[2] { 1, 3 };
            alg_table1[2] = new uint[2] { 2, 3 };
            alg_table1[3] = new uint[2] { 1, 4 };
            alg_table1[4] = new uint[2] { 2, 4 };
            alg_table1[5] = new uint[2] { 3, 4 };
            alg_table3[0] = new uint[3] { 1, 2, 3 };
            alg_table3[1] = new uint[3] { 1, 4, 5 };
            alg_table3[2] = new uint[3] { 3, 5, 6 };
            alg_table3[3] = new uint[3] { 2, 4, 6 };
            alg_table2[0] = new uint[2] { 1, 2 };
            alg_table2[1] = new uint[2] { 1, 3 };
            alg_table2[2] = new uint[2] { 1, 4 };
            alg_table2[3] = new uint[2] { 1, 5 };
            alg_table2[4] = new uint[2] { 2, 3 };
            alg_table2[5] = new uint[2] { 2, 4 };
            alg_table2[6] = new uint[2] { 2, 5 };
            alg_table2[7] = new uint[2] { 3, 4 };
            alg_table2[8] = new uint[2] { 3, 5 };
            alg_table2[9] = new uint[2] { 4, 5 };
            alg_table4[0] = new uint[3] { 1, 2, 5 };
            alg_table4[1] = new uint[3] { 1, 3, 6 };
            alg_table4[2] = new uint[3] { 5, 6, 8 };
            alg_table4[3] = new uint[3] { 2, 3, 8 };
            alg_table4[4] = new uint[3] { 2, 4, 9 };
            alg_table4[5] = new uint[3] { 3, 4, 10 };
            alg_table4[6] = new uint[3] { 1, 4, 7 };
            alg_table4[7] = new uint[3] { 5, 7, 9 };
            alg_table4[8] = new uint[3] { 6, 7, 10 };
            alg_table4[9] = new uint[3] { 8, 9, 10 };

            this.Text = " LANNOTRA WLS Analyzer " + Version;

            R_status1.Text = "";
            R_status2.Text = "";
            R_status3.Text = "";
            R_status4.Text = "";
            R_status5.Text = "";
            R_status6.Text = "";
            R_status7.Text = "";
            R_status8.Text = "";
            R_status9.Text = "";
            R_status10.Text = "";
            R_status11.Text = "";

            rMax1.Text = "";
            rMax2.Text = "";
            rMax3.Text = "";
            rMax4.Text = "";
            rMax5.Text = "";
            rMin1.Text = "";
            rMin2.Text = "";
            rMin3.Text = "";
            rMin4.Text = "";
            rMin5.Text = "";

            floorsNum.SelectedIndex = 0;

            R1_RSSIstr.Text = "";
            R2_RSSIstr.Text = "";
            R3_RSSIstr.Text = "";
            R4_RSSIstr.Text = "";

            test7.Text = "";

            btn_OpenMap1.Enabled = true;
            btn_run.Enabled = true; // not enter last value when reboot, so must set true initial.
            btn_stop.Enabled = false;
            btn_cancelset.Enabled = true;

            floorsNum.SelectedIndex = 0;

            IPHostEntry HosyEntry = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress[] myIPs = HosyEntry.AddressList;
            // Shows the first IPv4 address of this host. If the host has none, the label keeps its
            // designer text.
            foreach (IPAddress myIP in myIPs)
            {
                if (myIP.AddressFamily == AddressFamily.InterNetwork)
                {
                    labServerName.Text = ip_preStr + " IP = " + myIP.ToString();
                    break;
                }
            }

            //storing the log setting by date.
            lastDateStr = DateTime.Now.ToString("yyyy_MM_dd");

            // Exception and data logs get one file per day, because today's date is part of each
            // name.
            LogPathFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "/Log/Exception" + DateTime.Now.ToString("_yyyy_MM_dd") + "_log.txt";
            LogPathFileName = LogPathFileName.Substring(6); // remove 'file:\\'               
            _DebugLogger.SetFileName(LogPathFileName);

            LogPathFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "/Log/DataRecord" + DateTime.Now.ToString("_yyyy_MM_dd") + "_log.txt";
            LogPathFileName = LogPathFileName.Substring(6); // remove 'file:\\'
            _Record.SetFileName(LogPathFileName);
        }
        #endregion

        #region 模組擺設位置

        /// <summary>
        /// 模組擺設位置
        /// path: Config→router placement→Click on Path1/Path2
        /// </summary>
        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void pic_Click(object sender, EventArgs e)
        {
            // Receiver icons work only while puzzyet is set and the Puzzle control is enabled.
            // Other clicks return without change.
            MouseEventArgs me = (MouseEventArgs)e;
            PictureBox pic = sender as PictureBox;
            if (pic == null || puzzyet == false || Puzzle.Enabled == false) return;

            string[] seps = new string[1] { "pic" };
            string[] temp;
            string str;
            // Splitting the name on "pic" recovers the receiver index, so pic3 gives 3.
            temp = pic.Name.Split(seps, StringSplitOptions.RemoveEmptyEntries);
            str = temp[0];
            int count = Convert.ToInt32(str);

            if (me.Button == MouseButtons.Left)
            {
                // A left click moves to the next group and wraps after the last one. A group equal
                // to MaxGroup gives MaxGroup % MaxGroup + 1 = 1, and group 2 gives 3 when MaxGroup
                // is above 2.
                routerinfo[count].groupNum = (routerinfo[count].groupNum % MaxGroup) + 1;
                routerinfo[count].pixGArray.Image = Group_Image[routerinfo[count].groupNum - 1];
                SetPictureBoxTransparent(routerinfo[count].pixGArray, routerinfo[count].pixGArray.Image);

                switch (P_Layers[count])
                {
                    case 0: pictureBox1.Controls.Add(routerinfo[count].pixGArray); break;
                    case 1: pictureBox2.Controls.Add(routerinfo[count].pixGArray); break;
                    case 2: pictureBox3.Controls.Add(routerinfo[count].pixGArray); break;
                    case 3: pictureBox4.Controls.Add(routerinfo[count].pixGArray); break;
                    case 4: pictureBox5.Controls.Add(routerinfo[count].pixGArray); break;
                }

                routerinfo[count].pixGArray.BringToFront();            
            }
            if (me.Button == MouseButtons.Right)
            {
                // Saved first, because the menu handlers and
                // rssiHold_ComboBox_SelectedIndexChanged read router_temp_num. Setting
                // SelectedIndex below can already fire that handler.
                router_temp_num = count;

                routerinfo[count].pixGArray.ContextMenuStrip = menuStripTest;
                ((ToolStripMenuItem)routerinfo[count].pixGArray.ContextMenuStrip.Items[Group_posFun[routerinfo[count].groupNum - 1]]).Checked = true;

                // Menu item 4 is enabled only while the first mode item is checked.
                if ((((ToolStripMenuItem)routerinfo[count].pixGArray.ContextMenuStrip.Items[0])).Checked)
                    (routerinfo[count].pixGArray.ContextMenuStrip.Items[4]).Enabled = true;
                else
                    (routerinfo[count].pixGArray.ContextMenuStrip.Items[4]).Enabled = false;

                // Holds from 0 down to -80 in steps of 5 map to combo indexes 0 to 16, that is,
                // index = -hold/5, so -35 gives 7. Any other hold leaves the current selection
                // unchanged.
                switch (routerinfo[count].rssiHold)
                {
                    case 0: rssiHold_ComboBox.SelectedIndex = 0; break;
                    case -5: rssiHold_ComboBox.SelectedIndex = 1; break;
                    case -10: rssiHold_ComboBox.SelectedIndex = 2; break;
                    case -15: rssiHold_ComboBox.SelectedIndex = 3; break;
                    case -20: rssiHold_ComboBox.SelectedIndex = 4; break;
                    case -25: rssiHold_ComboBox.SelectedIndex = 5; break;
                    case -30: rssiHold_ComboBox.SelectedIndex = 6; break;
                    case -35: rssiHold_ComboBox.SelectedIndex = 7; break;
                    case -40: rssiHold_ComboBox.SelectedIndex = 8; break;
                    case -45: rssiHold_ComboBox.SelectedIndex = 9; break;
                    case -50: rssiHold_ComboBox.SelectedIndex = 10; break;
                    case -55: rssiHold_ComboBox.SelectedIndex = 11; break;
                    case -60: rssiHold_ComboBox.SelectedIndex = 12; break;
                    case -65: rssiHold_ComboBox.SelectedIndex = 13; break;
                    case -70: rssiHold_ComboBox.SelectedIndex = 14; break;
                    case -75: rssiHold_ComboBox.SelectedIndex = 15; break;
                    case -80: rssiHold_ComboBox.SelectedIndex = 16; break;
                }

                Point ms = Control.MousePosition;
                routerinfo[count].pixGArray.ContextMenuStrip.Show(ms);
            }
        }

        #region MenuItem
        /// <summary>
        /// Menu items are matched by their Tag, and only the tags one, two and multi change
        /// anything. The mode is stored per group, so it applies to every receiver that has the
        /// same group number as the one right-clicked.
        /// </summary>
        private void menuStripTest_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Tag.ToString())
            {
                case "one":
                    ((ToolStripMenuItem)routerinfo[router_temp_num].pixGArray.ContextMenuStrip.Items[0]).Checked = true;
                    Group_posFun[routerinfo[router_temp_num].groupNum - 1] = 0;
                    break;
                case "two":
                    ((ToolStripMenuItem)routerinfo[router_temp_num].pixGArray.ContextMenuStrip.Items[1]).Checked = true;
                    Group_posFun[routerinfo[router_temp_num].groupNum - 1] = 1;
                    break;
                case "multi":
                    ((ToolStripMenuItem)routerinfo[router_temp_num].pixGArray.ContextMenuStrip.Items[2]).Checked = true;
                    Group_posFun[routerinfo[router_temp_num].groupNum - 1] = 2;
                    break;
            }
        }

        /// <summary>
        /// Reverses the mapping in pic_Click: index n sets the hold to -5n, so index 7 gives -35.
        /// It writes to the receiver last right-clicked.
        /// </summary>
        private void rssiHold_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (rssiHold_ComboBox.SelectedIndex)
            {
                case 0: routerinfo[router_temp_num].rssiHold = 0; break;
                case 1: routerinfo[router_temp_num].rssiHold = -5; break;
                case 2: routerinfo[router_temp_num].rssiHold = -10; break;
                case 3: routerinfo[router_temp_num].rssiHold = -15; break;
                case 4: routerinfo[router_temp_num].rssiHold = -20; break;
                case 5: routerinfo[router_temp_num].rssiHold = -25; break;
                case 6: routerinfo[router_temp_num].rssiHold = -30; break;
                case 7: routerinfo[router_temp_num].rssiHold = -35; break;
                case 8: routerinfo[router_temp_num].rssiHold = -40; break;
                case 9: routerinfo[router_temp_num].rssiHold = -45; break;
                case 10: routerinfo[router_temp_num].rssiHold = -50; break;
                case 11: routerinfo[router_temp_num].rssiHold = -55; break;
                case 12: routerinfo[router_temp_num].rssiHold = -60; break;
                case 13: routerinfo[router_temp_num].rssiHold = -65; break;
                case 14: routerinfo[router_temp_num].rssiHold = -70; break;
                case 15: routerinfo[router_temp_num].rssiHold = -75; break;
                case 16: routerinfo[router_temp_num].rssiHold = -80; break;
            }
        }

        #endregion
        /// <summary>
        /// 模組預定擺設位置
        /// </summary>
        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void btn_placement_Click(object sender, EventArgs e)
        {
            // The placement flag gates Map1_MouseDown and Map2_MouseDown, so while it is off,
            // clicks on the maps add nothing.
            placeyet = !placeyet;
            // The image it replaces is released; each Resources read is a new bitmap already.
            btn_placement.Image.Dispose();
            if (placeyet == true)
            {
                // placer2 is shown while placement mode is on, and placer1 while it is off.
                btn_placement.Image = Properties.Resources.placer2;
            }
            else
            {
                btn_placement.Image = Properties.Resources.placer1;
            }
        }

        //The router click proc : get the router’s position.
        /// <summary>
        /// get the router’s position
        /// </summary>
        /// <param name="sender">.</param>
        /// <param name="e">.</param>
        private void Map1_MouseDown(object sender, MouseEventArgs e)
        {
            // A receiver is added only when the map has an image and placement mode is on. The
            // count check keeps totalReceiver below MaxRouter, so the slot written is always
            // inside the arrays.
            if (pictureBox1.Image != null && placeyet == true)
            {
                if (totalReceiver >= MaxRouter)
                    return;

                pixRArray[totalReceiver] = new PictureBox();
                // The offsets match the ones used when loading: Px is the click point minus 50,
                // and the icon is placed at the point minus 25, which centres the 50x50 icon. A
                // click at (300,200) gives Px=250 and the icon at (275,175).
                Px[totalReceiver] = e.X - 50;
                Py[totalReceiver] = e.Y - 50;
                P_Layers[totalReceiver] = 0;                  
                pixRArray[totalReceiver].Location = new System.Drawing.Point(e.X - 25, e.Y - 25);
                int X = e.X;
                MessageBox.Show(X.ToString() + ", " + e.Y.ToString());
                pixRArray[totalReceiver].Size = new System.Drawing.Size(50, 50);
                // The name carries the slot index so that pic_Click can map the icon back to its
                // routerinfo entry.
                pixRArray[totalReceiver].Name = "pic" + totalReceiver.ToString();
                pixRArray[totalReceiver].Image = RImage[totalReceiver];
                pixRArray[totalReceiver].SizeMode = PictureBoxSizeMode.StretchImage;
                pixRArray[totalReceiver].BackColor = Color.Transparent;
                pixRArray[totalReceiver].Parent = pictureBox1;
                pixRArray[totalReceiver].BringToFront();
                pixRArray[totalReceiver].Click += new EventHandler(pic_Click);

                routerinfo[totalReceiver] = new RouterInfo();
                routerinfo[totalReceiver].pixGArray = new PictureBox();
                routerinfo[totalReceiver].pixGArray.Location = new System.Drawing.Point(Px[totalReceiver] + 50, Py[totalReceiver] + 50);
                routerinfo[totalReceiver].pixGArray.Size = new System.Drawing.Size(0, 0);
                // A new receiver always starts in group 1 with the first group image, which agrees
                // with the groupNum-1 image indexing used elsewhere.
                routerinfo[totalReceiver].pixGArray.Image = Group_Image[0];
                routerinfo[totalReceiver].groupNum = 1;
                routerinfo[totalReceiver].pixGArray.SizeMode = PictureBoxSizeMode.AutoSize;
                routerinfo[totalReceiver].pixGArray.BackColor = Color.Transparent;
                SetPictureBoxTransparent(routerinfo[totalReceiver].pixGArray, routerinfo[totalReceiver].pixGArray.Image);
                pictureBox1.Controls.Add(routerinfo[totalReceiver].pixGArray);
                  
                routerinfo[totalReceiver].pixGArray.BringToFront();
                // The marker is visible only while puzzyet is set, the same flag that lets
                // pic_Click edit groups.
                if (puzzyet == true)
                {
                    routerinfo[totalReceiver].pixGArray.Visible = true;
                }
                else
                {
                    routerinfo[totalReceiver].pixGArray.Visible = false;
                }
                
                // Incremented last, so every array entry for this slot is filled before it counts
                // as a placed receiver.
                totalReceiver++;
            }
        }

        /// <summary>
        /// Works like Map1_MouseDown but puts the receiver on layer 1, so both its icon and its
        /// group marker go into pictureBox2.
        /// </summary>
        private void Map2_MouseDown(object sender, MouseEventArgs e)
        {
            if (pictureBox2.Image != null && placeyet == true)
            {
                if (totalReceiver >= MaxRouter)
                    return;

                pixRArray[totalReceiver] = new PictureBox();
                Px[totalReceiver] = e.X - 50;
                Py[totalReceiver] = e.Y - 50;
                // Layer 1 is stored so that code using P_Layers, such as pic_Click, re-adds the
                // marker to pictureBox2.
                P_Layers[totalReceiver] = 1;

                pixRArray[totalReceiver].Location = new System.Drawing.Point(e.X - 25, e.Y - 25);
                int X = e.X;
                MessageBox.Show(X.ToString() + ", " + e.Y.ToString());
                pixRArray[totalReceiver].Size = new System.Drawing.Size(50, 50);
                pixRArray[totalReceiver].Name = "pic" + totalReceiver.ToString();
                pixRArray[totalReceiver].Image = RImage[totalReceiver];
                pixRArray[totalReceiver].SizeMode = PictureBoxSizeMode.StretchImage;
                pixRArray[totalReceiver].BackColor = Color.Transparent;
                pixRArray[totalReceiver].Parent = pictureBox2;
                pixRArray[totalReceiver].BringToFront();
                pixRArray[totalReceiver].Click += new EventHandler(pic_Click);

                routerinfo[totalReceiver] = new RouterInfo();
                routerinfo[totalReceiver].pixGArray = new PictureBox();
                routerinfo[totalReceiver].pixGArray.Location = new System.Drawing.Point(Px[totalReceiver] + 50, Py[totalReceiver] + 50);
                routerinfo[totalReceiver].pixGArray.Size = new System.Drawing.Size(0, 0);
                routerinfo[totalReceiver].pixGArray.Image = Group_Image[0];
                routerinfo[totalReceiver].groupNum = 1;
                routerinfo[totalReceiver].pixGArray.SizeMode = PictureBoxSizeMode.AutoSize;
                routerinfo[totalReceiver].pixGArray.BackColor = Color.Transparent;
                SetPictureBoxTransparent(routerinfo[totalReceiver].pixGArray, routerinfo[totalReceiver].pixGArray.Image);
                pictureBox2.Controls.Add(routerinfo[totalReceiver].pixGArray);

                routerinfo[totalReceiver].pixGArray.BringToFront();
                if (puzzyet == true)
                {
                    routerinfo[totalReceiver].pixGArray.Visible = true;
                }
                else
                {
                    routerinfo[totalReceiver].pixGArray.Visible = false;
                }

                // As on map 1, the slot counts as used only after all its entries are set.
                totalReceiver++;
            }
        }


        #endregion

    }
}
