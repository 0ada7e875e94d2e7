/*
 * Holds the state behind a Windows Forms receiver analyzer: capacity constants, two loggers and a
 * lock, delegate types for single-value UI updates, a serial port with a Modbus master, per-tag
 * arrays, and value-type records for receivers, tag readings and receiver groups. The per-tag
 * arrays take their length from MaxTag when the form is constructed. Each record struct except
 * GroupInfo has a resetinfo method that returns its scalar fields to defaults.
 */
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
using LoggerCSharp;
using Utils.Components;
using Modbus.Device;

namespace RTLS
{
    public partial class AnalyzerForm : System.Windows.Forms.Form
    {
        private const string Version = "1.0";
        /// <summary>
        /// Thirty receiver icons (RImage) and ten group badges (Group_Image) bound the receivers
        /// and groups; MaxBeacon is one beacon per floor map. MaxTag is the tag capacity until Run
        /// reads TotalTags; pastInfo is the history depth the RSSI filter reads (slots 0 and 1).
        /// </summary>
        private const int MaxRouter = 30;
        private const int MaxGroup = 10;
        private const int MaxBeacon = 5;
        private const int pastInfo = 2;
        /// <summary>
        /// MaxTag is static and not readonly, so every form instance shares one value, and a later
        /// change does not resize arrays that have already been allocated.
        /// </summary>
        private static int MaxTag = 1000;
        private int numRouterprograming = 0;

        private Logger _Record = new Logger();
        private Logger _DebugLogger = new Logger();
        /// <summary>
        /// A private object used only as a lock target; code that reads or writes shared fields
        /// under it must lock this same instance.
        /// </summary>
        private object _thisLock = new object();

        /// <summary>
        /// These delegate types each carry a small piece of update data, such as a register block,
        /// a router number with a value, a tag cell position, or a router ID.
        /// </summary>
        private delegate void UpdateDataDelegate(ushort[] message);
        private delegate void UpdateRSSIDelegate(int RouterNum, int data);
        private delegate void UpdateTagCellDelegate(bool isTimeout, int pos);
        private delegate void UpdateCalendarCellDelegate(int col_pos, int row_pos, string str);
        private delegate void UpdateRouterDisDelegate(int RID);
        private delegate void anl_cal_fun_delegate(int t);

        private string temp;

        private System.Threading.Thread PollThread;

        private short _1MapReceiver = 0;
        private short _2MapReceiver = 0;
        private short _3MapReceiver = 0;

        /// <summary>
        /// The port is constructed here but not opened, so its settings can still be changed before
        /// it is opened.
        /// </summary>
        private SerialPort serialPort = new SerialPort();
        /// <summary>
        /// Starts as null; any use of it before it is assigned throws.
        /// </summary>
        private ModbusSerialMaster master;

        /// <summary>
        /// These instance initializers run at construction with the MaxTag value current then. For
        /// example, with the default of 1000 each outer array gets 1000 slots, and every inner
        /// array of the two jagged arrays stays null until something assigns it.
        /// </summary>
        public ushort[][] maxRSSI_pos = new ushort[MaxTag][];
        public int[][] maxRSSI_value = new int[MaxTag][];
        public ushort[] maxSn = new ushort[MaxTag];

        //3.27 report's settings.

        //port info - struct
        public struct routerInfoBigEndian
        {
            /// <summary>
            /// resetinfo sets this to -1, so -1 marks an empty slot.
            /// </summary>
            public int RouterID;
            public string descrpt;
            public ushort X_range;
            public ushort Y_range;
            public ushort R_range;

            /// <summary>
            /// Because this is a struct method, calling it on an array element changes that element
            /// in place. Calling it on a copy, such as a local variable or a value returned by a
            /// List indexer, leaves the stored entry unchanged.
            /// </summary>
            public void resetinfo()
            {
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
            public int groupNum;
            public int rssiHold;
            public PictureBox pixGArray;

            /// <summary>
            /// groupNum, rssiHold and pixGArray are not touched here, so a reset entry keeps its
            /// group, hold value and picture box.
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
            public ushort TID;
            public ushort[] sn;
            public int[] rssi;
            public ushort[] power;
            public ushort[] alarm;

            /// <summary>
            /// TID and the four per-tag arrays survive a reset; only the scalar reading fields
            /// return to -1 or 0.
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
            public int size;
            public int index;
            /// <summary>
            /// This array is null in a default GroupInfo and has to be allocated before it is
            /// indexed.
            /// </summary>
            public ushort[] groupOfRouter;
        }

        private bool beaconyet = false;

        /// <summary>
        /// Only map 1 starts out flagged; maps 2 and 3 start unflagged.
        /// </summary>
        private bool _Map1_beaconyet = true;
        private bool _Map2_beaconyet = false;
        private bool _Map3_beaconyet = false;
        private int pcount = 0;
        /// <summary>
        /// This array is sized by MaxTag at construction, the same way as the per-tag arrays above.
        /// </summary>
        private ushort[] updata = new ushort[MaxTag];

        private Button btn_beacon;
        private Label FloorCheck;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private Button btn_save;
        private Label label1;
        private ComboBox COM_list;

    }
}
