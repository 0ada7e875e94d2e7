/*
 * Holds all instance state of the AnalyzerForm partial class: a high-resolution timer, icon
 * tables, a two-language UI string table, per-router, per-beacon and per-tag arrays, Modbus TCP
 * slave settings, and the Windows Forms controls. Most arrays are sized by the class constants
 * MaxRouter, MaxBeacon, MaxTag and MaxGroup, so one index names the same router, beacon or tag
 * across every array of that size. Field initializers run before the constructor body, so the
 * arrays and images exist before InitializeComponent builds the controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using Utils;
using Utils.Components;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Modbus.Device;
using LoggerCSharp;
using System.Diagnostics.Eventing.Reader;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Concurrent;

namespace RTLS
{
	public partial class AnalyzerForm : Form
	{

		#region variables
		/// <summary>
		/// Raw tick counts from QueryPerformanceCounter. They become a time only when divided by
		/// the ticks-per-second from QueryPerformanceFrequency: a difference of 50,000 ticks at
		/// 10,000,000 ticks per second is 5 ms.
		/// </summary>
		private long Start_i64;
		private long End_i64;
		private long Freq_i64;
		private double t_millisecond;
		/// <summary>
		/// SetLastError = true lets Marshal.GetLastWin32Error report why a call failed. Both
		/// functions return false on failure and then leave the ref argument unusable.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "QueryPerformanceCounter", SetLastError = true)]
		public static extern bool QueryPerformanceCounter(ref long count);	// 高精密度計時器
		[DllImport("kernel32.dll", EntryPoint = "QueryPerformanceFrequency", SetLastError = true)]
		public static extern bool QueryPerformanceFrequency(ref long frequency);

		//UI variables
		private Image[] RImage = new Image[] {
				RTLS.Properties.Resources.signal1, RTLS.Properties.Resources.signal2, RTLS.Properties.Resources.signal3,
				RTLS.Properties.Resources.signal4, RTLS.Properties.Resources.signal5, RTLS.Properties.Resources.signal6,
				RTLS.Properties.Resources.signal7, RTLS.Properties.Resources.signal8, RTLS.Properties.Resources.signal9,
				RTLS.Properties.Resources.signal10, RTLS.Properties.Resources.signal11, RTLS.Properties.Resources.signal12,
				RTLS.Properties.Resources.signal13, RTLS.Properties.Resources.signal14, RTLS.Properties.Resources.signal15,
				RTLS.Properties.Resources.signal16, RTLS.Properties.Resources.signal17, RTLS.Properties.Resources.signal18,
				RTLS.Properties.Resources.signal19, RTLS.Properties.Resources.signal20, RTLS.Properties.Resources.signal21,
				RTLS.Properties.Resources.signal22, RTLS.Properties.Resources.signal23, RTLS.Properties.Resources.signal24,
				RTLS.Properties.Resources.signal25, RTLS.Properties.Resources.signal26, RTLS.Properties.Resources.signal27,
				RTLS.Properties.Resources.signal28, RTLS.Properties.Resources.signal29, RTLS.Properties.Resources.signal30 };
		/// <summary>
		/// Both signal icon tables hold 30 images in matching order, so an index from 0 to 29 picks
		/// a matching pair and 30 or more throws IndexOutOfRangeException.
		/// </summary>
		private Image[] RImage_BK = new Image[] {
				RTLS.Properties.Resources.signal1_r, RTLS.Properties.Resources.signal2_r, RTLS.Properties.Resources.signal3_r,
				RTLS.Properties.Resources.signal4_r, RTLS.Properties.Resources.signal5_r, RTLS.Properties.Resources.signal6_r,
				RTLS.Properties.Resources.signal7_r, RTLS.Properties.Resources.signal8_r, RTLS.Properties.Resources.signal9_r,
				RTLS.Properties.Resources.signal10_r, RTLS.Properties.Resources.signal11_r, RTLS.Properties.Resources.signal12_r,
				RTLS.Properties.Resources.signal13_r, RTLS.Properties.Resources.signal14_r, RTLS.Properties.Resources.signal15_r,
				RTLS.Properties.Resources.signal16_r, RTLS.Properties.Resources.signal17_r, RTLS.Properties.Resources.signal18_r,
				RTLS.Properties.Resources.signal19_r, RTLS.Properties.Resources.signal20_r, RTLS.Properties.Resources.signal21_r,
				RTLS.Properties.Resources.signal22_r, RTLS.Properties.Resources.signal23_r, RTLS.Properties.Resources.signal24_r,
				RTLS.Properties.Resources.signal25_r, RTLS.Properties.Resources.signal26_r, RTLS.Properties.Resources.signal27_r,
				RTLS.Properties.Resources.signal28_r, RTLS.Properties.Resources.signal29_r, RTLS.Properties.Resources.signal30_r };
		/// <summary>
		/// Ten group icons, valid indices 0 to 9.
		/// </summary>
		private Image[] Group_Image = new Image[] {
				RTLS.Properties.Resources.g_1, RTLS.Properties.Resources.g_2, RTLS.Properties.Resources.g_3,
				RTLS.Properties.Resources.g_4, RTLS.Properties.Resources.g_5, RTLS.Properties.Resources.g_6,
				RTLS.Properties.Resources.g_7, RTLS.Properties.Resources.g_8, RTLS.Properties.Resources.g_9,
				RTLS.Properties.Resources.g_10 };

		//router polling variables
		private System.Threading.Timer Polltimer;

		private string xls_record_str = "MM";

		//****** Language Start ******//
		private int lan_i = 0; //default index
		string ip_preStr = "";
		/// <summary>
		/// Row 0 holds the Chinese strings and row 1 the English ones, and lan_i selects the row.
		/// Each column is one UI text slot, so both rows must keep the same order. Adding a string
		/// means raising 29 and extending both rows, because C# rejects an initializer whose counts
		/// do not match the declared bounds. The leading spaces in the button texts are padding and
		/// are part of the strings.
		/// </summary>
		private string[,] language=new string[2,29]{
				
				//0:Chinese
				{"           設接收站",
				"           清除設置",
				"           開始監控",
				"           停止監控",
				"主機",
				"搜尋標籤 ( 輸入名稱 ) :",
				"標籤列表",
				"名稱",
				"標籤碼",
				"類型",
				"畫面監控",
				"           載入地圖",
				"未運行",
				"運行中",
				"清除狀態",
				"設定",
				"載入標籤",
				"即時監控",
                "啟用管理",
                "單點定位",
                "兩點定位",
                "多點定位",
                "RSSI門檻",
                "標籤啟用",
                "名稱",
                "標籤碼",
                "類型",
                "進入時間",
                "離開時間"},
				//1:English
				{"           Put Router",
				"          Clean Out",
				"       Run",
				"         Stop",
				"host",
				"Search Tag ( Key in Name ) :",
				"Tags List",
				"Name",
				"ID",
				"Type",
				"Display",
				"           Load Map",
				"Non-execution",
				"In execution",
				"Clear the state.",
				"Config",
				"Load Tags",
				"Monitoring",
				"Management",
				"Single Positioning",
				"Linear Positioning",
				"Multiple Positioning",
				"RSSI Hold",
				"Enable",
				"Name",
				"ID",
				"Type",
				"Enable Time",
				"Disable Time"}
			};
		string targetPath = "";
		#endregion

		#region plot maps
		/// <summary>
		/// The per-router arrays in this region share the MaxRouter index, so a router at index i
		/// has its picture box in pixRArray[i] and its layer in P_Layers[i]. The array slots start
		/// as null or 0 until filled.
		/// </summary>
		private PictureBox[] pixRArray = new PictureBox[MaxRouter];
		private PictureBox[] pixBArray = new PictureBox[MaxBeacon];
		private bool checkflag = true;
		private int[] P_Layers = new int[MaxRouter];
		private int[] Px = new int[MaxRouter];//定位區域X長度
		private int[] Py = new int[MaxRouter];//定位區域Y長度
		/// <summary>
		/// Per-beacon coordinates, indexed in step with pixBArray.
		/// </summary>
		private int[] PBx = new int[MaxBeacon];
		private int[] PBy = new int[MaxBeacon];
		/// <summary>
		/// The area bounds start at 1 rather than 0 before any router has been placed.
		/// </summary>
		private int MaxPx = 1;
		private int MaxPy = 1;
		private int minPx = 1;//最左的routerX，定位區域最左座標
		private int minPy = 1;
		#endregion

		private string strRecord = "";
		private string lastDateStr = "";
		private string lastMonth = "";

		/// <summary>
		/// With no initializer, Debug and Debug2 start false, and Debug1_4 is the only flag here
		/// that starts true.
		/// </summary>
		private bool Debug;
		private bool Debug2;
		private bool Debug1_4 = true;
		/// <summary>
		/// Both values are 0 until assigned.
		/// </summary>
		private int polltimeout;
		private int move_bound;

		//monitor particul variables
		private int[] TimeOutCount;
		/// <summary>
		/// TimeOutCount and alarmStatus are not allocated here, so they stay null and must be
		/// created before they are indexed.
		/// </summary>
		private bool[] alarmStatus;
		private int focusIndex;
		/// <summary>
		/// A ushort counter per tag. In an unchecked context it wraps from 65535 to 0.
		/// </summary>
		private ushort[] LowPowerCount = new ushort[MaxTag];

        //modbus aaddr
        private ushort[] AI_register = new ushort[10];
		/// <summary>
		/// Int16 counters hold at most 32767.
		/// </summary>
		private Int16 totalReceiver = 0;
		private Int16 _LoadReceiver = 0;
		private Int16 totalBeacon = 0;

		private short[] floorIdentify = new short[MaxRouter + 5];//Avoid out of range crash while other versions' settings.xml config adds floors

		//visual parameters
		private int fieldStartIndex;
		/// <summary>
		/// Both start at 0 until set.
		/// </summary>
		private int fieldCount;

		//polling parameters
		byte tags_channel = 0x18;//24
		byte tags_power = 2;//2
		byte tags_cycle = 0x06;//1.1sec
		byte tags_tolerance = 0x00;
        //control the connection
        private bool analyzer_stop = false;
		
		//csv records
		private String LogPathFileName = "../WLSAnalyzer_Log.csv";
        //Locking Condition
        private Thread[] BuzzWaitThread = new Thread[MaxTag];
		/// <summary>
		/// Buzzer state per tag, sharing the tag index with BuzzWaitThread. buzzCount is a ushort
		/// and cannot go below 0.
		/// </summary>
		private bool[] buzzEnable = new bool[MaxTag];
		private ushort[] buzzCount = new ushort[MaxTag];
		private Thread[] TagTimerThread = new Thread[MaxTag];
		/// <summary>
		/// volatile applies to the field that holds the array reference. Reads and writes of
		/// individual elements are ordinary array accesses.
		/// </summary>
		private volatile bool[] TagTimerEnable = new bool[MaxTag];

        /// <summary>
        /// Fields for a Modbus TCP slave. 502 is the standard Modbus TCP port, and slaveID is the
        /// unit identifier the slave answers to.
        /// </summary>
        private System.Net.Sockets.TcpListener slaveTcpListener;
        private Modbus.Device.ModbusSlave slave;
        private int port = 502;
        private byte slaveID = 1;
        private bool setBuzz = false;
        /// <summary>
        /// Per-tag counters and last positions, all 0 at start.
        /// </summary>
        private int[] sampleCount = new int[MaxTag];
        private int[] TolerantCount = new int[MaxTag];
        private int[] PosLast = new int[MaxTag];
        // 最大ＲＳＳＩ的ＬＯＣＡＴＩＯＮ 取中心用
        public ushort[][] Maxfive_rssipos = new ushort[MaxTag][];
        /// <summary>
        /// One ushort per tag, 0 until written.
        /// </summary>
        public ushort[] SnTemp = new ushort[MaxTag];
        
        //X 座標 Y 座標

        public int[][] PxPoint = new int[MaxTag][];
        /// <summary>
        /// Only the outer arrays of PxPoint and PyPoint have MaxTag slots. Each tag's inner array
        /// is null until assigned.
        /// </summary>
        public int[][] PyPoint = new int[MaxTag][];
        private int powvalue = 2;
        private int leveld = 3;
        public int iCount;

        /// <summary>
        /// Not allocated here, so both are null until created.
        /// </summary>
        private PictureBox[] peoArray;
		private Label[] peoLabel;
		private int Selected_groupNum = 0;
		/// <summary>
		/// One int per group, all 0 initially.
		/// </summary>
		int[] Group_posFun = new int[MaxGroup];

		/// <summary>
		/// Five slots whose elements are null until COMPoll objects are stored in them.
		/// </summary>
		private COMPoll[] comPoll = new COMPoll[5];
		/// <summary>
		/// The info arrays stay null until allocated and filled.
		/// </summary>
		private RouterInfo[] routerinfo;
		private GroupInfo[] groupinfo;
		private NodeInfo[] nodeinfo;
		private NodeInfo[] current_nodeinfo;
		/// <summary>
		/// The outer array has pastInfo slots, and each inner NodeInfo array is null until
		/// assigned.
		/// </summary>
		private NodeInfo[][] past_nodeinfo = new NodeInfo[pastInfo][];

		//演算法
		double[] temp_r = new double[10];
		/// <summary>
		/// Working buffers for the positioning calculations, ten slots each.
		/// </summary>
		double[] temp_CenterX = new double[10];
		double[] temp_CenterY = new double[10];
		/// <summary>
		/// temp_CentroidX has only 3 slots (0 to 2) while temp_CentroidY has 10, so an index above
		/// 2 is valid only for the Y array.
		/// </summary>
		double[] temp_CentroidX = new double[3];//0先留,DD1算法結果用[1],DD2 Centroid算法結果用[2]
		double[] temp_CentroidY = new double[10];
		/// <summary>
		/// Only the outer rows of the alg_table arrays are created, with 6, 10, 4, 10 and 10 rows.
		/// Each row is null until assigned.
		/// </summary>
		private uint[][] alg_table1 = new uint[6][];
		private uint[][] alg_table2 = new uint[10][];
		private uint[][] alg_table3 = new uint[4][];
		private uint[][] alg_table4 = new uint[10][];
		private uint[][] alg_table5 = new uint[10][];
		/// <summary>
		/// Null until assigned.
		/// </summary>
		string[] ports;

		private Configuration form_config;
		private string configPath = "";
		/// <summary>
		/// Starts false.
		/// </summary>
		private bool keep_polling = false;

		private int router_temp_num;
		private bool placeyet = false;
		private Bitmap image;
		/// <summary>
		/// Two entries, indices 0 and 1 only.
		/// </summary>
		private uint[] live_sn = new uint[2];
		/// <summary>
		/// Per-tag ushort arrays indexed by tag, all 0 at start.
		/// </summary>
		private ushort[] update_sn = new ushort[MaxTag];
		private ushort[] same_sn = new ushort[MaxTag];
		private ushort[] keep_sn = new ushort[MaxTag];
		private int SelectFocusIndex = 0;
		private TagsControl form_obj;
        private bool sn_visible_flag = false;
        private bool puzzyet;
        private bool debug_rssi_flag = false;
        /// <summary>
        /// 256 entries, one per byte value, as a table-driven CRC-16 lookup needs. All entries are
        /// 0 until the table is filled.
        /// </summary>
        private ushort[] Crc16_Table = new ushort[256];
        private TagsDescrption form_pagetxt;
        /// <summary>
        /// The designer-managed container for components that need disposal. It and every control
        /// field below stay null until InitializeComponent runs.
        /// </summary>
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timer_scan;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label R_status6;
		private System.Windows.Forms.Label rMax4;
		private System.Windows.Forms.Label rMax3;
		private System.Windows.Forms.Label rMax2;
		private System.Windows.Forms.Label R_status5;
		private System.Windows.Forms.Label R_status4;
		private System.Windows.Forms.Label test7;
		private System.Windows.Forms.Label rMax1;
		private System.Windows.Forms.Label R_status1;
		private System.Windows.Forms.Label R_status3;
		private System.Windows.Forms.Label R_status2;
		private System.Windows.Forms.Label labServerName;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.StatusStrip statusStrip1;
		/// <summary>
		/// One status-strip label per link, with r2link_status to r5link_status declared at the end
		/// of the list.
		/// </summary>
		private System.Windows.Forms.ToolStripStatusLabel r1link_status;
		private System.Windows.Forms.Button btn_run;
		private System.Windows.Forms.Button btn_OpenMap1;
		private System.Windows.Forms.Button btn_stop;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Label rMax5;
		private System.Windows.Forms.Label rMin5;
		private System.Windows.Forms.Label rMin4;
		private System.Windows.Forms.Label rMin3;
		private System.Windows.Forms.Label rMin2;
		private System.Windows.Forms.Label rMin1;
		private System.Windows.Forms.Label R_status11;
		private System.Windows.Forms.Label R_status10;
		private System.Windows.Forms.Label R_status9;
		private System.Windows.Forms.Label R_status8;
		private System.Windows.Forms.Label R_status7;
		private System.Windows.Forms.PictureBox localPictureBox;
		private System.Windows.Forms.PictureBox TitlePictureBox;
		private System.Windows.Forms.PictureBox wls_logo;
		private System.Windows.Forms.Timer timer_clk;
		private System.Windows.Forms.TabControl PageTable;
		private System.Windows.Forms.Button btn_placement;
		private System.Windows.Forms.Button Settings;
		private System.Windows.Forms.Label Floorlbl;
		private System.Windows.Forms.ComboBox floorsNum;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.TabPage two_field;
		private System.Windows.Forms.TabPage three_field;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.Button btn_OpenMap2;
		private System.Windows.Forms.Button btn_OpenMap3;
		private System.Windows.Forms.Label R1_RSSIstr;
		private System.Windows.Forms.Label R2_RSSIstr;
		private System.Windows.Forms.Label R3_RSSIstr;
		private System.Windows.Forms.Label R4_RSSIstr;
		private System.Windows.Forms.Button btn_cancelset;
		private System.Windows.Forms.Button Config;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.TextBox search_textbox;
		private System.Windows.Forms.Label search_label;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label analyzer_status;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Panel monitor_btnpanel;
		private System.Windows.Forms.Panel calendar_btnpanel;
		private System.Windows.Forms.PictureBox monitor_pic;
		private System.Windows.Forms.PictureBox calendar_pic;
		private System.Windows.Forms.Label monitor_label;
		private System.Windows.Forms.Label calendar_label;
		private System.Windows.Forms.Panel monitor_main_panel;
		private System.Windows.Forms.Panel calendar_main_panel;
		private System.Windows.Forms.DataGridView calendarList;
		private System.Windows.Forms.Panel panel6;
		private System.Windows.Forms.Button add;
		private System.Windows.Forms.Button del_one;
		private System.Windows.Forms.Button del_all;
		private System.Windows.Forms.DataGridView TagsList;
		private System.Windows.Forms.Button focusClear;
		private System.Windows.Forms.Label TagsList_label;
		private System.Windows.Forms.DataGridView tagslist_sn;
		private System.Windows.Forms.DataGridViewTextBoxColumn SN_r;
		private System.Windows.Forms.Panel monitor_sub_panel;
		private System.Windows.Forms.Button Puzzle;
		private System.Windows.Forms.ContextMenuStrip menuStripTest;
		/// <summary>
		/// ToolStripMenuItemGrouped is a custom menu item type from the referenced libraries, used
		/// for the three group positioning entries.
		/// </summary>
		private ToolStripMenuItemGrouped MenuItem_Group_pos_1;
		private ToolStripMenuItemGrouped MenuItem_Group_pos_2;
		private ToolStripMenuItemGrouped MenuItem_Group_pos_multi;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem MenuItem_one_router_rssi;
		/// <summary>
		/// The RSSI threshold selector lives inside the context menu rather than on the form
		/// surface.
		/// </summary>
		private ToolStripComboBox rssiHold_ComboBox;
		private DataGridViewTextBoxColumn No_r;
		private DataGridViewTextBoxColumn Descrption_r;
		private DataGridViewTextBoxColumn TID_r;
		private DataGridViewTextBoxColumn Type_r;
		private Label label2;
		private DataGridView focusTagsList;
		private DataGridViewTextBoxColumn FNo_r;
		private DataGridViewTextBoxColumn FTID_r;
		private DataGridViewTextBoxColumn FDescrption_r;
		private TabPage four_field;
		private FlowLayoutPanel flowLayoutPanel4;
		private PictureBox pictureBox4;
		private Button btn_OpenMap4;
		private TabPage five_field;
		private FlowLayoutPanel flowLayoutPanel5;
		private PictureBox pictureBox5;
		private Button btn_OpenMap5;
		private DataGridViewTextBoxColumn No_t;
		private DataGridViewCheckBoxColumn TimerEn_t;
		private DataGridViewTextBoxColumn Name_t;
		private DataGridViewTextBoxColumn ID_t;
		private DataGridViewTextBoxColumn Type_t;
		private DataGridViewTextBoxColumn In_t;
		private DataGridViewTextBoxColumn Out_t;
		private ToolStripStatusLabel r2link_status;
		private ToolStripStatusLabel r3link_status;
		private ToolStripStatusLabel r4link_status;
		private ToolStripStatusLabel r5link_status;

        /// <summary>
        /// Field initializers have already run when this body starts, so only the controls are
        /// created here. Code that touches any control field must run after InitializeComponent.
        /// </summary>
        public AnalyzerForm()
		{
			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
    }
}
