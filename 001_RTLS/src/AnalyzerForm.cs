using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.Net.Sockets;
using System.Drawing;
using System.Threading;
using System.Media;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Logger;
using Utils.Components;
using Modbus.Device;

namespace RTLS
{
    public partial class AnalyzerForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Raw QueryPerformanceCounter readings. Elapsed milliseconds are (End - Start) * 1000.0 /
        /// Freq, where Freq is counts per second. For example, 25,000 counts at 10,000,000 per
        /// second gives 2.5 ms.
        /// </summary>
        private long Start_i64;
        private long End_i64;
        private long Freq_i64;
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the cause when the call returns
        /// false.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "QueryPerformanceCounter", SetLastError = true)]
        public static extern bool QueryPerformanceCounter(ref long count);
        [DllImport("kernel32.dll", EntryPoint = "QueryPerformanceFrequency", SetLastError = true)]
        public static extern bool QueryPerformanceFrequency(ref long frequency);
        private double t_millisecond = 0;
        /// <summary>
        /// Index n holds signal(n+1), so valid indexes run from 0 to 29. Any other index throws
        /// IndexOutOfRangeException.
        /// </summary>
        private Image[] RImage = {  Properties.Resources.signal1,Properties.Resources.signal2,Properties.Resources.signal3,Properties.Resources.signal4,
	                                Properties.Resources.signal5,Properties.Resources.signal6,Properties.Resources.signal7,Properties.Resources.signal8,
	                                Properties.Resources.signal9,Properties.Resources.signal10,Properties.Resources.signal11,Properties.Resources.signal12,
	                                Properties.Resources.signal13,Properties.Resources.signal14,Properties.Resources.signal15,Properties.Resources.signal16,
	                                Properties.Resources.signal17,Properties.Resources.signal18,Properties.Resources.signal19,Properties.Resources.signal20,
                                    Properties.Resources.signal21,Properties.Resources.signal22,Properties.Resources.signal23,Properties.Resources.signal24,
	                                Properties.Resources.signal25,Properties.Resources.signal26,Properties.Resources.signal27,Properties.Resources.signal28,
	                                Properties.Resources.signal29,Properties.Resources.signal30
                                  };
        /// <summary>
        /// Kept in the same order and length as RImage, so one index picks the matching image from
        /// both arrays.
        /// </summary>
        private Image[] RImage_BK = {  Properties.Resources.signal1_r,Properties.Resources.signal2_r,Properties.Resources.signal3_r,Properties.Resources.signal4_r,
	                                Properties.Resources.signal5_r,Properties.Resources.signal6_r,Properties.Resources.signal7_r,Properties.Resources.signal8_r,
	                                Properties.Resources.signal9_r,Properties.Resources.signal10_r,Properties.Resources.signal11_r,Properties.Resources.signal12_r,
	                                Properties.Resources.signal13_r,Properties.Resources.signal14_r,Properties.Resources.signal15_r,Properties.Resources.signal16_r,
	                                Properties.Resources.signal17_r,Properties.Resources.signal18_r,Properties.Resources.signal19_r,Properties.Resources.signal20_r,
                                    Properties.Resources.signal21_r,Properties.Resources.signal22_r,Properties.Resources.signal23_r,Properties.Resources.signal24_r,
	                                Properties.Resources.signal25_r,Properties.Resources.signal26_r,Properties.Resources.signal27_r,Properties.Resources.signal28_r,
	                                Properties.Resources.signal29_r,Properties.Resources.signal30_r
                                  };
        /// <summary>
        /// Ten images, valid indexes 0 to 9. Index n holds g_(n+1).
        /// </summary>
        private Image[] Group_Image = {Properties.Resources.g_1,Properties.Resources.g_2,Properties.Resources.g_3,Properties.Resources.g_4,
                                            Properties.Resources.g_5,Properties.Resources.g_6,Properties.Resources.g_7,Properties.Resources.g_8,
                                            Properties.Resources.g_9,Properties.Resources.g_10,};
        private SetxlsAPI cxls;
        /// <summary>
        /// Callbacks of a System.Threading.Timer run on thread-pool threads. Any control touched
        /// from them must be reached through Invoke or BeginInvoke.
        /// </summary>
        private System.Threading.Timer Polltimer;
        private string xls_record_str = "MM";
        private int lan_i = 0;
        private string ip_preStr = "";

        /// <summary>
        /// Row 0 is Traditional Chinese and row 1 is English. A column index names the same label
        /// in both rows. Both rows must keep exactly 29 entries, or the initializer no longer
        /// matches the declared bounds and will not compile. Columns 23 to 28 are the timing
        /// table's title and its column headers.
        /// </summary>
        private string[,] language = new string[2, 29]
        {
           {"           設接收站"
            ,"           清除設置"
            ,"           開始監控"
            ,"           停止監控"
            ,"主機"
            ,"搜尋標籤 ( 輸入名稱 ) :"
            ,"標籤列表"
            ,"名稱"
            ,"標籤碼"
            ,"類型"
            ,"畫面監控"
            ,"           載入地圖"
            ,"未運行"
            ,"運行中"
            ,"清除狀態"
            ,"設定"
            ,"載入標籤"
            ,"即時監控"
            ,"計時管理"
            ,"單點定位"
            ,"兩點定位"
            ,"多點定位"
            ,"RSSI門檻"
            ,"標籤計時"
            ,"名稱"
            ,"標籤碼"
            ,"類型"
            ,"進入時間"
            ,"離開時間"   },
           {"           Put Router"
            ,"          Clean Out"
            ,"       Run"
            ,"         Stop"
            ,"host"
            ,"Search Tag ( Key in Name ) :"
            ,"Tags List"
            ,"Name"
            ,"ID"
            ,"Type"
            ,"Display"
            ,"           Load Map"
            ,"Non-execution"
            ,"In execution"
            ,"Clear the state."
            ,"Config"
            ,"Load Tags"
            ,"Monitoring"
            ,"Management"
            ,"Single Positioning"
            ,"Linear Positioning"
            ,"Multiple Positioning"
            ,"RSSI Hold"
            ,"Timing"
            ,"Name"
            ,"ID"
            ,"Type"
            ,"Entry Time"
            ,"Leave Time"   }
        };



        private string targetPath = "";
        private bool checkflag = true;
        private string temp;
        private string strRecord;
        private string lastDateStr = "";
        private string lastMonth = "";
        private bool Debug = false;
        private bool Debug2 = false;
        private bool Debug1_4 = true;
        private int polltimeout = 0;
        private int move_bound = 0;
        private byte tags_channel = 0;
        private byte tags_power = 0;
        private byte tags_cycle = 0;
        private string LogPathFileName = "";

        /// <summary>
        /// This thread is not the UI thread, so form controls must not be changed from it directly.
        /// </summary>
        private System.Threading.Thread PollThread;
        private bool PollThread_Go = false;
        private System.Threading.Thread[] BuzzWaitThread;
        private bool[] buzzEnable;
        private ushort[] buzzCount;
        private System.Threading.Thread[] TagTimerThread;
        /// <summary>
        /// Volatile applies only to the array reference. Reads and writes of single elements get no
        /// volatile ordering, even when the enable flags are shared between threads.
        /// </summary>
        private volatile bool[] TagTimerEnable;

        private bool analyzer_stop = false;

        /// <summary>
        /// pixRArray, Px and Py are parallel. Index i is the same receiver's picture and map
        /// coordinates.
        /// </summary>
        private PictureBox[] pixRArray = new PictureBox[MaxRouter];
        /// <summary>
        /// pixBArray, PBx and PBy are parallel per beacon and sized by MaxBeacon.
        /// </summary>
        private PictureBox[] pixBArray = new PictureBox[MaxBeacon];
        private int[] Px = new int[MaxRouter];
        private int[] Py = new int[MaxRouter];
        private int[] PBx = new int[MaxBeacon];
        private int[] PBy = new int[MaxBeacon];
        private int MaxPx = 0;
        private int MaxPy = 0;
        private int minPx = 0;
        private int minPy = 0;
        private int[] TimeOutCount;

        /// <summary>
        /// peoArray and peoLabel are parallel per tag, and the other MaxTag-sized arrays use the
        /// same tag index.
        /// </summary>
        private PictureBox[] peoArray = new PictureBox[MaxTag];
        private Label[] peoLabel = new Label[MaxTag];
        private bool[] alarmStatus;
        private int focusIndex = 0;

        private ushort[] LowPowerCount = new ushort[MaxTag];
        private ushort[] AI_register = new ushort[10];

        private short totalReceiver = 0;
        private short _1MapReceiver = 0;
        private short _2MapReceiver = 0;
        private short _3MapReceiver = 0;
        private short _LoadReceiver = 0;
        private short totalBeacon = 0;

        private short[] floorIdentify;
        private int fieldStartIndex;
        private int fieldCount;
        private TcpListener slaveTcpListener;
        private ModbusSlave slave;
        /// <summary>
        /// 502 is the standard Modbus TCP port. Binding it can fail if another process already
        /// holds it.
        /// </summary>
        private int port = 502;
        private byte slaveID = 1;
        /// <summary>
        /// Created unopened. Port settings must be set before Open is called.
        /// </summary>
        private SerialPort serialPort = new SerialPort();
        private ModbusSerialMaster master;

        private bool cleanbuf_flag = false;
        private bool setBuzz = false;

        private int[] sampleCount = new int[MaxTag];
        private int[] TolerantCount = new int[MaxTag];
        private int[] PosLast = new int[MaxTag];

        /// <summary>
        /// The outer arrays are sized by MaxTag, but every inner array starts as null. Each inner
        /// array must be allocated before it is indexed, or the access throws
        /// NullReferenceException.
        /// </summary>
        public ushort[][] maxRSSI_pos = new ushort[MaxTag][];
        public ushort[][] Maxfive_rssipos = new ushort[MaxTag][];
        public int[][] maxRSSI_value = new int[MaxTag][];
        public ushort[] maxSn = new ushort[MaxTag];
        public ushort[] SnTemp = new ushort[MaxTag];
        public int[][] PxPoint = new int[MaxTag][];
        public int[][] PyPoint = new int[MaxTag][];
        private ushort[] update_sn = new ushort[MaxTag];
        private int powvalue = 2;
        private int leveld = 3;

        public int iCount = 0;


        //3.27 report's settings.
        private int Selected_groupNum;
        /// <summary>
        /// Parallel to groupinfo, one entry per group, sized by MaxGroup.
        /// </summary>
        private int[] Group_posFun = new int[MaxGroup];

        //port info - struct
        public struct routerInfoBigEndian
        {
            public int RouterID;
            public string descrpt;
            public ushort X_range;
            public ushort Y_range;
            public ushort R_range;

            /// <summary>
            /// This is a struct method, so calling it on an array element such as routerinfo[i]
            /// changes the stored element. Calling it on a copy, such as a foreach variable or a
            /// value taken from a List indexer, leaves the original untouched.
            /// </summary>
            public void resetinfo()
            {
                // A struct created by new or by array allocation has RouterID 0, not -1. A slot
                // counts as empty by this -1 only after resetinfo has run on it.
                this.RouterID = -1;
                this.descrpt = "-";
                this.X_range = 0;
                this.Y_range = 0;
                this.R_range = 0;
            }
        }

        public struct RouterInfo
        {
            public int RouterID;
            public string descrpt;
            public ushort X_range;
            public ushort Y_range;
            public ushort R_range;
            public int R_int;
            public double R_double;

            /// <summary>
            /// Resets the element in place only when called on an array element or field. Calling
            /// it on a copy has no effect on the stored value.
            /// </summary>
            public void resetinfo()
            {
                this.RouterID = -1;
                this.descrpt = "-";
                this.X_range = 0;
                this.Y_range = 0;
                this.R_range = 0;
                this.R_int = 0;
                this.R_double = 0;
            }
        }


        public struct NodeInfo
        {
            public int RID;
            public int R_rssi;
            public byte R_snr;
            public int Scale;
            public int X_range;
            public int Y_range;

            /// <summary>
            /// Clears the node so RID -1 marks it unused. A default-constructed NodeInfo has RID 0
            /// instead.
            /// </summary>
            public void resetinfo()
            {
                this.RID = -1;
                this.R_rssi = 0;
                this.R_snr = 0;
                this.Scale = 0;
                this.X_range = 0;
                this.Y_range = 0;
            }

        }

        //3.27 Report's Router Group Info
        public struct GroupInfo
        {
            public int GrpRouterID;
            public int PosFun;
            public int RID1;
            public int RID2;
            public int RID3;
            public int RID4;
            public int RID5;
            public int RID6;
            public int RID7;
            public int RID8;
            public int RID9;
            public int RID10;
            public int x_range;
            public int y_range;
            public int x_offset;
            public int y_offset;
            public double w1;
            public double w2;
            public double w3;
            public double w4;
            public double w5;
            public double w6;
            public double w7;
            public double w8;
            public double w9;
            public double w10;
            public int Width;
            public int Height;
            public int Length;
            public double a;
            public double b;
            public double c;
            public double d;
            public double e;
        }

        /// <summary>
        /// routerinfo, nodeinfo and current_nodeinfo share the MaxRouter index range.
        /// </summary>
        private RouterInfo[] routerinfo = new RouterInfo[MaxRouter];
        private GroupInfo[] groupinfo = new GroupInfo[MaxGroup];
        private NodeInfo[] nodeinfo = new NodeInfo[MaxRouter];
        private NodeInfo[] current_nodeinfo = new NodeInfo[MaxRouter];
        /// <summary>
        /// The outer array holds pastInfo slots, and each slot is null until an inner NodeInfo
        /// array is assigned.
        /// </summary>
        private NodeInfo[][] past_nodeinfo = new NodeInfo[pastInfo][];


        private double[] temp_r = new double[10];
        private double[] temp_CenterX = new double[10];
        private double[] temp_CenterY = new double[10];
        private double[] temp_CentroidX = new double[3];
        private double[] temp_CentroidY = new double[10];


        /// <summary>
        /// Only the outer lengths are fixed here (6, 10, 4, 10, 10). Every inner row is null until
        /// it is assigned.
        /// </summary>
        private uint[][] alg_table1 = new uint[6][];
        private uint[][] alg_table2 = new uint[10][];
        private uint[][] alg_table3 = new uint[4][];
        private uint[][] alg_table4 = new uint[10][];
        private uint[][] alg_table5 = new uint[10][];

        /// <summary>
        /// Read once when the form is built. Serial ports attached later are not listed until
        /// GetPortNames is called again.
        /// </summary>
        private string[] ports = SerialPort.GetPortNames();
        private Configuration form_config = null;
        private string configPath = "";
        private bool keep_polling = false;
        private int router_temp_num = 0;
        private bool placeyet = true;
        private bool beaconyet = true;

        private bool _Map1_beaconyet = true;
        private bool _Map2_beaconyet = false;
        private bool _Map3_beaconyet = false;
        private Bitmap image;
        private int pcount = 0;
        private ushort[] updata = new ushort[MaxTag];
        private int SelectFocusIndex = 0;
        private TagsControl form_obj = null;
        private bool sn_visible_flag = false;
        private bool puzzyet = false;
        private bool debug_rssi_flag = false;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Windows Forms timers raise Tick on the UI thread, so handlers may touch controls. A long
        /// handler stalls the window.
        /// </summary>
        private System.Windows.Forms.Timer timer_scan;
        private Panel panel1;
        private Button button1;
        private Label R_status6;
        private Label rMax4;
        private Label rMax3;
        private Label rMax2;
        private Label R_status5;
        private Label R_status4;
        private Label test7;
        private Label rMax1;
        private Label R_status1;
        private Label R_status3;
        private Label R_status2;
        private Label labServerName;
        private Panel panel4;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel r1link_status;
        private ToolStripStatusLabel r2link_status;
        private ToolStripStatusLabel r3link_status;
        private ToolStripStatusLabel r4link_status;
        private ToolStripStatusLabel r5link_status;
        private Button btn_run;
        private Button btn_OpenMap1;
        private Button btn_stop;
        private Panel panel2;
        private Label rMax5;
        private Label rMin5;
        private Label rMin4;
        private Label rMin3;
        private Label rMin2;
        private Label rMin1;
        private Label R_status11;
        private Label R_status10;
        private Label R_status9;
        private Label R_status8;
        private Label R_status7;
        private PictureBox localPictureBox;
        private PictureBox TitlePictureBox;
        private PictureBox wls_logo;
        private System.Windows.Forms.Timer timer_clk;
        private TabControl PageTable;
        private Button btn_placement;
        private Button btn_beacon;
        private Button Settings;
        private Label FloorCheck;
        private ComboBox floorsNum;
        private FlowLayoutPanel flowLayoutPanel1;
        private PictureBox pictureBox1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private FlowLayoutPanel flowLayoutPanel2;
        private PictureBox pictureBox2;
        private FlowLayoutPanel flowLayoutPanel3;
        private PictureBox pictureBox3;
        private Button btn_OpenMap2;
        private Button btn_OpenMap3;
        private Label R1_RSSIstr;
        private Label R2_RSSIstr;
        private Label R3_RSSIstr;
        private Label R4_RSSIstr;
        private Button btn_cancelset;
        private Button btn_save;
        private Label label1;
        private ComboBox COM_list;
        private Button Config;
        private ToolTip toolTip1;
        private TextBox search_textbox;
        private Label search_label;
        private Panel panel3;
        private Label analyzer_status;
        private Panel panel5;
        private Panel monitor_btnpanel;
        private Panel calendar_btnpanel;
        private PictureBox monitor_pic;
        private PictureBox calendar_pic;
        private Label monitor_label;
        private Label calendar_label;
        private Panel monitor_main_panel;
        private Panel calendar_main_panel;
        private DataGridView calendarList;
        private Panel panel6;
        private Button add;
        private Button del_one;
        private Button del_all;
        private DataGridView TagsList;
        private DataGridView focusTagsList;
        private DataGridViewTextBoxColumn FNo_r;
        private DataGridViewTextBoxColumn FTID_r;
        private DataGridViewTextBoxColumn FDescrption_r;
        private Button focusClear;
        private Label label2;
        private Label TagsList_label;
        private DataGridView tagslist_sn;
        private DataGridViewTextBoxColumn SN_r;
        private Panel monitor_sub_panel;
        private Button Puzzle;
        private ContextMenuStrip menuStripTest;
        private ToolStripMenuItemGrouped MenuItem_Group_pos_1;
        private ToolStripMenuItemGrouped MenuItem_Group_pos_2;
        private ToolStripMenuItemGrouped MenuItem_Group_pos_multi;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem MenuItem_one_router_rssi;
        private ToolStripComboBox rssiHold_ComboBox;
        private DataGridViewTextBoxColumn No_t;
        private DataGridViewCheckBoxColumn TimerEn_t;
        private DataGridViewTextBoxColumn Name_t;
        private DataGridViewTextBoxColumn ID_t;
        private DataGridViewTextBoxColumn Type_t;
        private DataGridViewTextBoxColumn In_t;
        private DataGridViewTextBoxColumn Out_t;
        private DataGridViewTextBoxColumn No_r;
        private DataGridViewTextBoxColumn Descrption_r;
        private DataGridViewTextBoxColumn TID_r;
        private DataGridViewTextBoxColumn Type_r;

        //********************************************************************
        //Register AnalyzerForm()  
        //Input:  - None
        //Output: - None
        //********************************************************************

        public AnalyzerForm()
        {
            // Field initializers, including the resource image arrays, have already run by this
            // point. Designer controls stay null until this call returns, so nothing may use them
            // before it.
            InitializeComponent();
        }
    }
}
