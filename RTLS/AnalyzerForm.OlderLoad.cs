/*
 * Sets up the analyzer window at load time and handles the mouse and menu actions that place
 * routers on the floor map and configure them. RTLSForm_Load reads two INI files stored beside the
 * executable, applies the chosen UI language, requires at least one serial port, rebuilds the
 * saved router icons on pictureBox1, fills the index tables and points the two loggers at dated
 * files. Map1_MouseDown adds routers while placement mode is on, and pic_Click edits a router's
 * group, positioning mode and RSSI hold. Every handler shares the parallel arrays Px, Py,
 * pixRArray and routerinfo, indexed by router number. router_temp_num carries the right-clicked
 * router's index to the menu and combo box handlers that run afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.IO.Ports;
using System.Net;

namespace RTLS
{
    public partial class AnalyzerForm : Form
    {
        /// <summary>
        /// Runs once when the form loads. The order matters: the config values and the language
        /// index must be in place before any text is set, and the serial port check can end the
        /// application before any router or log setup happens.
        /// </summary>
        private void RTLSForm_Load(object sender, EventArgs e)
        {
            
            // CodeBase is a file URI, not a plain path. Taking its directory and then cutting
            // everything up to two characters past the first colon removes the scheme prefix and
            // leaves an ordinary Windows path to the INI file.
            targetPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\wls_config.ini";
            targetPath = targetPath.Substring(targetPath.IndexOf(":") + 2);
            monitor_btnpanel.BackColor = Color.AliceBlue;
            calendar_main_panel.Visible = false;

            //init RouterInfo 
            routerinfo = new RouterInfo[MaxRouter];
            //init GroupInfo 
            groupinfo = new GroupInfo[MaxGroup];


            //get group pos function condition       
            tabPage2.Parent = null;
            // Both extra tab pages are detached by clearing Parent, so only the first page remains
            // in PageTable.
            tabPage3.Parent = null;
            string result1 = "", result2 = "";
            string tmp;
            // One positioning mode is loaded per group. Keys are 1-based (GNo1 … GNoMaxGroup)
            // while the array is 0-based, and a missing key gives mode 0.
            for (int i = 0; i < MaxGroup; i++)
            {                
                tmp = SetAPI.GetINI("Groupfun", "GNo"+(i+1).ToString(), "0", targetPath);
                Group_posFun[i] = Convert.ToInt32(tmp);
            }

            form_config = new Configuration();
            configPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\configuration.ini";
            configPath = configPath.Substring(configPath.IndexOf(":") + 2);
            // Each setting falls back to the given default when the key is absent. The Convert
            // calls throw on text that does not parse, such as a non-boolean BootAuto.
            form_config.boot_bool = Convert.ToBoolean(SetAPI.GetINI("Settings", "BootAuto", "false", configPath));
            form_config.single_bool = Convert.ToBoolean(SetAPI.GetINI("Settings", "SinglePos", "false", configPath));
            form_config.Module_select = Convert.ToInt32(SetAPI.GetINI("Settings", "ModuleType", "0", configPath));
            form_config.language_select = Convert.ToInt32(SetAPI.GetINI("Settings", "Language_i", "0", configPath));
            form_config.Fetch_select = Convert.ToInt32(SetAPI.GetINI("Settings", "MidRange", "2", configPath));
            form_config.Smooth_select = Convert.ToInt32(SetAPI.GetINI("Settings", "SmoothBase", "0", configPath));
            form_config.R3_n_str = SetAPI.GetINI("Settings", "3Points_n", "0.04", configPath);
            form_config.R4_n_str = SetAPI.GetINI("Settings", "4Points_n", "0.04", configPath);
            form_config.R5_n_str = SetAPI.GetINI("Settings", "5Points_n", "0.04", configPath);
            form_config.r400rssi_bool = Convert.ToBoolean(SetAPI.GetINI("Settings", "disR400rssi", "false", configPath));
            //polltimeout
            polltimeout = Convert.ToInt32(SetAPI.GetINI("Settings", "polltimeout", "60", configPath));
            move_bound = Convert.ToInt32(SetAPI.GetINI("Settings", "movebound", "0", configPath));
            tags_channel = Convert.ToByte(SetAPI.GetINI("Settings", "tagsChannel", "4", configPath));
            // tagsPower is stored as hexadecimal text and parsed in base 16, so the default "F"
            // becomes 15.
            tags_power = Convert.ToByte(SetAPI.GetINI("Settings", "tagsPower", "F", configPath), 16);
            tags_cycle = Convert.ToByte(SetAPI.GetINI("Settings", "tagsCycle", "1", configPath));

            // lan_i is the row index into the two-dimensional language table. Every caption below
            // is read from that row, so the value must be a valid row of language.
            lan_i = form_config.language_select;
            // Language 0 uses the titlecht banner, and any other value uses the titleen banner.
            if (lan_i == 0)
            {
                TitlePictureBox.Image = new Bitmap(Properties.Resources.titlecht);
            }
            else
            {
                TitlePictureBox.Image = new Bitmap(Properties.Resources.titleen);
            }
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

            // At least one COM port is needed. With none found, the user is told, the form closes
            // and the application exits, and the return skips the rest of the setup.
            ports = SerialPort.GetPortNames();
            if (ports.Length == 0)//沒找到port
            {
                if (lan_i == 0)
                {
                    MessageBox.Show("未搜尋到COM接口, 請確認模組已連接!");
                }
                else
                {
                    MessageBox.Show("The COM Lose. Make sure the module is connected!");
                }
                this.Close();//自動退出
                Application.Exit();
                return;
            }
            else
            {
                foreach (string port in ports)
                {
                    COM_list.Items.Add(port);
                }
                // The first port found is preselected, so COM_list always has a selection after a
                // successful load.
                COM_list.SelectedIndex = 0;
            }

            // TotalRouters sets how many RNo entries are read and how many icon slots are used. It
            // also becomes the starting count for routers placed later by Map1_MouseDown.
            _1MapReceiver = Int16.Parse(SetAPI.GetINI("RouterSet", "TotalRouters", "0", targetPath));
            _LoadReceiver = _1MapReceiver;
            for (int i = 0; i < _1MapReceiver; i++)
            {
                result1 = SetAPI.GetINI("RouterSet", "RNo"+(i+1).ToString(), "0", targetPath);
                // Only entries holding an "x,y" pair are rebuilt. An entry without a comma,
                // including the default "0", creates no icon and no RouterInfo for that index.
                if (result1.IndexOf(",") != -1)
                {
                    string[] XY = result1.Split(',');
                    // The saved coordinate is the router's centre point, and 50 is subtracted from
                    // it. For a saved point (300,200), Px=250 and Py=150; the 50×50 icon then goes
                    // at (275,175), which centres it on (300,200).
                    Px[i] = Convert.ToInt32(XY[0]) - 50;
                    Py[i] = Convert.ToInt32(XY[1]) - 50;

                    pixRArray[i] = new PictureBox();
                    pixRArray[i].Location = new Point(Px[i] + 25, Py[i] + 25);
                    pixRArray[i].Size = new System.Drawing.Size(50, 50);
                    // The "pic" + index name is how pic_Click later finds the router's index, by
                    // stripping the first three characters.
                    pixRArray[i].Name = "pic" + i.ToString();
                    pixRArray[i].Image = RImage[i];
                    pixRArray[i].SizeMode = PictureBoxSizeMode.StretchImage;
                    pixRArray[i].BackColor = Color.Transparent;
                    pixRArray[i].Parent = pictureBox1;
                    pixRArray[i].BringToFront();
                    pixRArray[i].Click += new EventHandler(pic_Click);

                    // Group defaults to 1 and RSSI hold to 0 when the keys are missing. Group
                    // numbers are 1-based, which is why the image index below subtracts one.
                    result1 = SetAPI.GetINI("RouterGroup", "RNo"+(i+1).ToString(), "1", targetPath);
                    result2 = SetAPI.GetINI("RouterHold",  "RNo"+(i+1).ToString(), "0", targetPath);
                    routerinfo[i] = new RouterInfo();
                    routerinfo[i].groupNum = Convert.ToInt32(result1);
                    
                    routerinfo[i].rssiHold = Convert.ToInt32(result2);
                    
                    
                    routerinfo[i].pixGArray = new PictureBox();
                    // The group badge sits at Px+50, Py+50, which is the router's centre point. It
                    // starts hidden and sizes itself to its image.
                    routerinfo[i].pixGArray.Location = new Point(Px[i] + 50, Py[i] + 50);
                    routerinfo[i].pixGArray.Size = new System.Drawing.Size(0, 0);
                    routerinfo[i].pixGArray.Image = Group_Image[routerinfo[i].groupNum - 1];
                    routerinfo[i].pixGArray.SizeMode = PictureBoxSizeMode.AutoSize;
                    routerinfo[i].pixGArray.BackColor = Color.Transparent;
                    SetPictureBoxTransparent(routerinfo[i].pixGArray, (Image)routerinfo[i].pixGArray.Image);
                    pictureBox1.Controls.Add(routerinfo[i].pixGArray);
                    routerinfo[i].pixGArray.BringToFront();
                    routerinfo[i].pixGArray.Visible = false;
                }
            }
            totalReceiver = _1MapReceiver;
            // alg_table1 lists every pair of receivers drawn from four, six pairs in total, using
            // 1-based receiver numbers.
            alg_table1[0] = new uint[] { 1, 2 };
            alg_table1[1] = new uint[] { 1, 3 };
            alg_table1[2] = new uint[] { 2, 3 };
            alg_table1[3] = new uint[] { 1, 4 };
            alg_table1[4] = new uint[] { 2, 4 };
            alg_table1[5] = new uint[] { 3, 4 };

            // alg_table2 lists all ten pairs drawn from five receivers, in lexicographic order.
            alg_table2[0] = new uint[] { 1, 2 };
            alg_table2[1] = new uint[] { 1, 3 };
            alg_table2[2] = new uint[] { 1, 4 };
            alg_table2[3] = new uint[] { 1, 5 };
            alg_table2[4] = new uint[] { 2, 3 };
            alg_table2[5] = new uint[] { 2, 4 };
            alg_table2[6] = new uint[] { 2, 5 };
            alg_table2[7] = new uint[] { 3, 4 };
            alg_table2[8] = new uint[] { 3, 5 };
            alg_table2[9] = new uint[] { 4, 5 };

            // Each entry holds 1-based indices into alg_table1. For example {3,5,6} selects the
            // pairs (2,3), (2,4) and (3,4), which are all three pairs among receivers 2, 3 and 4,
            // so each row covers one three-receiver subset.
            alg_table3[0] = new uint[] { 1, 2, 3 };
            alg_table3[1] = new uint[] { 1, 4, 5 };
            alg_table3[2] = new uint[] { 3, 5, 6 };
            alg_table3[3] = new uint[] { 2, 4, 6 };

            // These are 1-based indices into alg_table2, built the same way. For example {5,6,8}
            // selects (2,3), (2,4) and (3,4), which covers receivers 2, 3 and 4.
            alg_table4[0] = new uint[] { 1, 2, 5 };
            alg_table4[1] = new uint[] { 1, 3, 6 };
            alg_table4[2] = new uint[] { 5, 6, 8 };
            alg_table4[3] = new uint[] { 2, 3, 8 };
            alg_table4[4] = new uint[] { 2, 4, 9 };
            alg_table4[5] = new uint[] { 3, 4, 10 };
            alg_table4[6] = new uint[] { 1, 4, 7 };
            alg_table4[7] = new uint[] { 5, 7, 9 };
            alg_table4[8] = new uint[] { 6, 7, 10 };
            alg_table4[9] = new uint[] { 8, 9, 10 };

            // alg_table5 holds all ten three-receiver combinations drawn from five receivers,
            // written directly as receiver numbers.
            alg_table5[0] = new uint[] { 1, 2, 3 };
            alg_table5[1] = new uint[] { 1, 2, 4 };
            alg_table5[2] = new uint[] { 2, 3, 4 };
            alg_table5[3] = new uint[] { 1, 3, 4 };
            alg_table5[4] = new uint[] { 1, 3, 5 };
            alg_table5[5] = new uint[] { 1, 4, 5 };
            alg_table5[6] = new uint[] { 1, 2, 5 };
            alg_table5[7] = new uint[] { 2, 3, 5 };
            alg_table5[8] = new uint[] { 2, 4, 5 };
            alg_table5[9] = new uint[] { 3, 4, 5 };

            this.Text = " LANNOTRA WLS Analyzer " + Version;

            // The status and RSSI labels are blanked so they show nothing until the first data
            // arrives.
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

            // Initial button state: map loading and Run are available, while Stop and cancel stay
            // disabled until a run or placement begins.
            btn_OpenMap1.Enabled = true;
            btn_run.Enabled = true;
            btn_stop.Enabled = false;
            btn_cancelset.Enabled = false;

            // Only the first IPv4 address of the local host is shown. If the host has no IPv4
            // address, the label keeps its designer text.
            IPHostEntry ipEntry = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress[] addr = ipEntry.AddressList;
            foreach (IPAddress ip in addr)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    labServerName.Text = ip_preStr + " IP = " + ip.ToString();
                    break;
                }
            }
            // lastDateStr holds today's date in the same yyyy_MM_dd format that is used in the log
            // file names below.
            lastDateStr = DateTime.Now.ToString("yyyy_MM_dd");
            // The log files go in a Log folder beside the executable, with the date appended to
            // the name. Dropping six characters removes the same URI prefix that the IndexOf(":")
            // + 2 trim removes above.
            LogPathFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\Log\\Exception" + DateTime.Now.ToString("_yyyy_MM_dd") + "_log.txt";
            LogPathFileName = LogPathFileName.Substring(6);                
            _DebugLogger.SetFileName(LogPathFileName);

            LogPathFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "\\Log\\DataRecord" + DateTime.Now.ToString("_yyyy_MM_dd") + "_log.txt";
            LogPathFileName = LogPathFileName.Substring(6);
            _Record.SetFileName(LogPathFileName);
        }
        #region intereffaceDeclare

        /// <summary>
        /// Handles clicks on a router icon, and only while puzzyet is true. A left click moves the
        /// router to the next group. A right click records which router was clicked and opens the
        /// configuration menu with its current settings shown.
        /// </summary>
        private void pic_Click(object sender, EventArgs e)
        {
            // The direct cast assumes every click on these icons arrives as MouseEventArgs, which
            // is true for mouse clicks on a PictureBox.
            MouseEventArgs me = (MouseEventArgs)e;
            PictureBox pic = sender as PictureBox;
            if ((pic == null) || (puzzyet == false))
                return;

            // This recovers the index from a name such as "pic7", which yields 7. It relies on the
            // naming used wherever icons are created.
            string num_str = pic.Name.Substring(3);
            int num = Convert.ToInt32(num_str);

            if (me.Button == MouseButtons.Left)
            {
                // The group cycles through 1…MaxGroup and wraps back to 1. With MaxGroup 4, group
                // 2 becomes 3, and group 4 becomes (4 % 4) + 1 = 1.
                routerinfo[num].groupNum = (routerinfo[num].groupNum % MaxGroup) + 1;
                routerinfo[num].pixGArray.Image = Group_Image[(routerinfo[num].groupNum - 1)];
                SetPictureBoxTransparent(routerinfo[num].pixGArray, routerinfo[num].pixGArray.Image);
                pictureBox1.Controls.Add(routerinfo[num].pixGArray);
                routerinfo[num].pixGArray.BringToFront();
            }
            if (me.Button == MouseButtons.Right)
            {
                // router_temp_num must be set before the combo box index changes below. Setting
                // SelectedIndex raises rssiHold_ComboBox_SelectedIndexChanged, which writes the
                // hold value back to this same router.
                router_temp_num = num;//number
                routerinfo[num].pixGArray.ContextMenuStrip = menuStripTest;
                ((ToolStripMenuItem)(routerinfo[num].pixGArray.ContextMenuStrip.Items[Group_posFun[routerinfo[num].groupNum - 1]])).Checked = true;
                // Item 4 is the single-router RSSI option. It is enabled only when the group uses
                // the first positioning mode.
                if (((ToolStripMenuItem)(routerinfo[num].pixGArray.ContextMenuStrip.Items[0])).Checked)// Check Group1
                {
                    routerinfo[num].pixGArray.ContextMenuStrip.Items[4].Enabled = true;//RSSI group1 menu item enabled
                }
                else
                {
                    routerinfo[num].pixGArray.ContextMenuStrip.Items[4].Enabled = false;
                }

                //set RSSIHold Label to right one
                switch (routerinfo[num].rssiHold)
                {
                    // Hold values map to combo indices in steps of 5, so index k shows a hold of
                    // −5·k, covering 0 down to −80. Any other value leaves the combo box selection
                    // unchanged.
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
                    default: break;
                }

                // The menu opens at the current screen cursor position, not at the icon's own
                // location.
                Point p = System.Windows.Forms.Control.MousePosition;
                routerinfo[num].pixGArray.ContextMenuStrip.Show(p);
            }
        }

        /// <summary>
        /// Uses the Tag of the clicked item to pick a positioning mode. It stores the mode for the
        /// whole group of the last right-clicked router, so every router in that group shares the
        /// setting. Items with any other Tag change nothing.
        /// </summary>
        private void menuStripTest_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Tag.ToString())
            {
                case "one":
                    ((ToolStripMenuItem)(routerinfo[router_temp_num].pixGArray.ContextMenuStrip.Items[0])).Checked = true;
                    Group_posFun[routerinfo[router_temp_num].groupNum - 1] = 0;
                    break;
                case "two":
                    ((ToolStripMenuItem)(routerinfo[router_temp_num].pixGArray.ContextMenuStrip.Items[1])).Checked = true;
                    Group_posFun[routerinfo[router_temp_num].groupNum - 1] = 1;
                    break;
                case "multi":
                    ((ToolStripMenuItem)(routerinfo[router_temp_num].pixGArray.ContextMenuStrip.Items[2])).Checked = true;
                    Group_posFun[routerinfo[router_temp_num].groupNum - 1] = 2;
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// This is the inverse of the mapping in pic_Click, so index k sets the hold to −5·k on the
        /// router in router_temp_num. For example, index 3 gives −15.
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
                default: break;
            }
        }
        /// <summary>
        /// Toggles placement mode, but only while beacon mode is off. This keeps the two modes from
        /// being active at the same time.
        /// </summary>
        private void btn_placement_Click(object sender, EventArgs e)
        {
            if (beaconyet)
                return;
            placeyet = !placeyet;
            // The image it replaces is released; each Resources read is a new bitmap already.
            btn_placement.Image.Dispose();
            // The button image shows the mode: placer2 while active and placer1 while inactive.
            if (placeyet)
            {
                btn_placement.Image = Properties.Resources.placer2;
            }
            else
            {
                btn_placement.Image = Properties.Resources.placer1;
            }
        }

        /// <summary>
        /// Mirrors btn_placement_Click for beacon mode. It is ignored while placement mode is on,
        /// and it disposes the old image in the same way before assigning a new one.
        /// </summary>
        private void btn_beacon_Click(object sender, EventArgs e)
        {
            if (placeyet)
                return;
            beaconyet = !beaconyet;
            btn_beacon.Image.Dispose();
            if (beaconyet)
            {
                btn_beacon.Image = Properties.Resources.placer2;
            }
            else
            {
                btn_beacon.Image = Properties.Resources.placer1;
            }
        }

        /// <summary>
        /// Adds a router where the map is clicked. This works only when a map image is loaded,
        /// placement mode is on, and fewer than MaxRouter routers exist.
        /// </summary>
        private void Map1_MouseDown(object sender, MouseEventArgs e)
        {
            if (pictureBox1.Image != null && placeyet == true)
            {
                if (totalReceiver >= MaxRouter)
                    return;


                for (int i = 0; i < _1MapReceiver; i++)
                {
                    if (_1MapReceiver == 0)
                        break;
                    // A click is rejected when it falls strictly within 50 pixels of an existing
                    // router's centre on both axes. With a router centred at (200,200), Px is 150,
                    // so a click at (240,180) lies inside 150<x<250 and is refused.
                    if (e.X > Px[i] && e.X < Px[i] + 100 && e.Y > Py[i] && e.Y < Py[i] + 100)
                    {
                        if (lan_i == 0)
                        {
                            MessageBox.Show("離Router" + i + "號太近");
                        }
                        else
                        {
                            MessageBox.Show("Too close to Router[" + i + "]");
                        }
                        return;

                    }
                }

                // The new router takes the next free index, _1MapReceiver. Px and Py hold the
                // click point minus 50, which gives the same layout as the routers restored in
                // RTLSForm_Load.
                pixRArray[_1MapReceiver] = new PictureBox();
                Px[_1MapReceiver] = e.X - 50;
                Py[_1MapReceiver] = e.Y - 50;
                pixRArray[_1MapReceiver].Location = new Point(e.X - 25, e.Y - 25);
                MessageBox.Show(e.X.ToString() + ", " + e.Y.ToString());
                pixRArray[_1MapReceiver].Size = new System.Drawing.Size(50, 50);
                pixRArray[_1MapReceiver].Name = "pic" + _1MapReceiver.ToString();
                pixRArray[_1MapReceiver].Image = RImage[_1MapReceiver];
                pixRArray[_1MapReceiver].SizeMode = PictureBoxSizeMode.StretchImage;
                pixRArray[_1MapReceiver].BackColor = Color.Transparent;
                pixRArray[_1MapReceiver].Parent = pictureBox1;
                pixRArray[_1MapReceiver].BringToFront();
                pixRArray[_1MapReceiver].Click += new EventHandler(pic_Click);

                // Routers placed by hand always start in group 1, with the group badge hidden and
                // centred on the click point.
                routerinfo[_1MapReceiver] = new RouterInfo();
                routerinfo[_1MapReceiver].pixGArray = new PictureBox();
                routerinfo[_1MapReceiver].pixGArray.Location = new Point(Px[_1MapReceiver] + 50, Py[_1MapReceiver] + 50);
                routerinfo[_1MapReceiver].pixGArray.Size = new System.Drawing.Size(0, 0);
                routerinfo[_1MapReceiver].pixGArray.Image = Group_Image[0];
                routerinfo[_1MapReceiver].groupNum = 1;
                routerinfo[_1MapReceiver].pixGArray.SizeMode = PictureBoxSizeMode.AutoSize;
                routerinfo[_1MapReceiver].pixGArray.BackColor = Color.Transparent;
                SetPictureBoxTransparent(routerinfo[_1MapReceiver].pixGArray, (Image)routerinfo[_1MapReceiver].pixGArray.Image);
                pictureBox1.Controls.Add(routerinfo[_1MapReceiver].pixGArray);
                routerinfo[_1MapReceiver].pixGArray.BringToFront();
                routerinfo[_1MapReceiver].pixGArray.Visible = false;

                // Incrementing after all arrays are filled keeps _1MapReceiver equal to the number
                // of valid slots. totalReceiver is then synced so the MaxRouter check above stays
                // accurate.
                _1MapReceiver++;
                totalReceiver = _1MapReceiver;
            }
        }

        #endregion 인터페이스enddeclare
    }
}
