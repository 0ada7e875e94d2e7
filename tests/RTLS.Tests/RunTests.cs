/*
 * Runs the form against receivers and tags and checks what reaches the Modbus slave's input
 * registers, the maps, the logs and the INI. The data comes either from a SerialLine serving a
 * layout file or from frames handed straight to DoAOUpdate. Run and RunAgain prepare the port and
 * the timing page, Report feeds single frames, Position waits for a tag's published coordinates
 * and Log reads a dated log in Big5.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Modbus.Device;
using Xunit;

namespace RTLS.Tests
{
    public class RunTests : AppTest
    {
        /// <summary>
        /// Three receivers with third field 0, all in group 1, with group 1 in mode 2, plus two
        /// named tags with their types.
        /// </summary>
        public const string ThreeReceiversTwoTags =
            "[RouterSet]\nTotalRouters=3\nRNo1=150,150,0\nRNo2=450,150,0\nRNo3=300,400,0\n" +
            "[RouterGroup]\nRNo1=1\nRNo2=1\nRNo3=1\n[Groupfun]\nGNo1=2\n" +
            "[TagSet]\nTotalTags=2\nTagNo1=1A05,Alice\nTagNo2=1B07,Bob\n[TagType]\nTagNo1=T02\nTagNo2=T01\n";
        /// <summary>
        /// The same first two receivers and one tag, but with group 1 in mode 1, the two-receiver
        /// method.
        /// </summary>
        public const string TwoReceiversOneTagTwoPointMode =
            "[RouterSet]\nTotalRouters=2\nRNo1=150,150,0\nRNo2=450,150,0\n[RouterGroup]\nRNo1=1\nRNo2=1\n[Groupfun]\nGNo1=1\n" +
            "[TagSet]\nTotalTags=1\nTagNo1=1A05,Alice\n[TagType]\nTagNo1=T02\n";
        /// <summary>
        /// R lines give a receiver number and T lines a tag ID, each followed by X, Y and 0; the
        /// receiver points match ThreeReceiversTwoTags.
        /// </summary>
        public const string Layout = "R 1 150 150 0\nR 2 450 150 0\nR 3 300 400 0\nT 1A05 220 200 0\nT 1B07 400 330 0\n";

        public static string LayoutFile(string layout)
        {
            // Each call makes a new temp file, so a test can rewrite its own layout while the line
            // runs.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(path, layout);
            return path;
        }

        /// <summary>
        /// Run with the receivers' line checked in the configuration (no line when port is null),
        /// then every tag enabled on the timing page.
        /// </summary>
        public static AnalyzerForm Run(string port)
        {
            AnalyzerForm form = Harness.Start();
            Configuration config = Harness.Get<Configuration>(form, "form_config");
            config.list_com[0].chked = port != null;
            config.list_com[0].portName = port;
            RunAgain(form);
            return form;
        }

        public static void RunAgain(AnalyzerForm form)
        {
            Harness.Call(form, "btn_Run_Click", null, EventArgs.Empty);
            DataGridView calendar = Harness.Get<DataGridView>(form, "calendarList");
            // Setting a cell value raises no mouse event, so CellMouseUp is raised by hand for
            // column 1 of every timing row, which enables every tag.
            for (int row = 0; row < calendar.RowCount; row++)
            {
                calendar[1, row].Value = true;
                Harness.Call(form, "calendarList_CellMouseUp", calendar, new DataGridViewCellMouseEventArgs(1, row, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
            }
            // A false condition makes Pump simply run the form for 300 ms.
            Harness.Pump(() => false, 300);
        }

        /// <summary>A receiver's polled frame carrying one tag report, handled as the poll thread hands it on.</summary>
        public static void Report(AnalyzerForm form, int receiver, int tid, int rssi, int sn)
        {
            // The leading 11 equals the number of words after it; RSSI follows the same byte scale
            // as the two-receiver test, where 216 stands for -40 (216 - 256) and 196 for -60.
            Harness.Call(form, "DoAOUpdate", new object[] { new ushort[] { 11, 1, 0, (ushort)receiver, 0, 0, (ushort)rssi, (ushort)(tid >> 8), (ushort)(tid & 0xFF), 0x5A, 0, (ushort)sn } });
            Harness.Pump(() => false, 200);
        }

        /// <summary>The tag's published X, Y once a position is worked out for it.</summary>
        public static ushort[] Position(AnalyzerForm form, int tag)
        {
            ModbusSlave slave = Harness.Get<ModbusSlave>(form, "slave");
            // Tag records start at index 0x4ba (1210) and are 6 registers long, with X and Y in
            // words 2 and 3. Tag 1 therefore uses 1212-1213 and tag 2 uses 1218-1219. Waits up to
            // 3000 ms for X to become nonzero.
            Harness.Pump(() => slave.DataStore.InputRegisters[0x4ba + (tag - 1) * 6 + 2] != 0, 3000);
            return new[] { slave.DataStore.InputRegisters[0x4ba + (tag - 1) * 6 + 2], slave.DataStore.InputRegisters[0x4ba + (tag - 1) * 6 + 3] };
        }

        public static string Log(string name)
        {
            // The file name is the given name, today's date as _yyyy_MM_dd and then _log.txt, in
            // the Log folder under ExeDir.
            return File.ReadAllText(Path.Combine(Harness.ExeDir, "Log", name + DateTime.Now.ToString("_yyyy_MM_dd") + "_log.txt"), System.Text.Encoding.GetEncoding("big5"));
        }

        [Fact]
        public void RunPollsTheReceiversAndPublishesEachTagOnItsMap()
        {
            Harness.Reset(ThreeReceiversTwoTags, StartTests.English);
            using (new SerialLine("/dev/ttyUSB0", "Receivers", LayoutFile(Layout)))
            using (AnalyzerForm form = Run("/dev/ttyUSB0"))
            {
                ModbusSlave slave = Harness.Get<ModbusSlave>(form, "slave");
                PictureBox[] tags = Harness.Get<PictureBox[]>(form, "peoArray");
                // Waits up to 20 s for word 1 of tag 1's record to read 1 and for its PictureBox
                // to be placed, then runs 3 s more before asserting.
                Harness.Pump(() => slave.DataStore.InputRegisters[0x4ba + 1] == 1 && tags[0] != null && tags[0].Parent != null, 20000);
                Harness.Pump(() => false, 3000);

                Assert.Same(Harness.Get<Image[]>(form, "RImage")[0], Harness.Get<PictureBox[]>(form, "pixRArray")[0].Image);
                // The receiver block at index 1001 starts with the count 3 from TotalRouters, then
                // receiver 1 at 150,150.
                Assert.Equal(new ushort[] { 3, 150, 150 }, new[] { slave.DataStore.InputRegisters[1001], slave.DataStore.InputRegisters[1002], slave.DataStore.InputRegisters[1003] });
                // Index 1201 holds 2, matching TotalTags.
                Assert.Equal(2, slave.DataStore.InputRegisters[1201]);
                Assert.Equal(2, slave.DataStore.InputRegisters[0x4ba]);
                Assert.Equal(1, slave.DataStore.InputRegisters[0x4ba + 1]);
                // The layout puts 1A05 at 220,200, and the test accepts a band around that point
                // rather than an exact value.
                Assert.InRange(slave.DataStore.InputRegisters[0x4ba + 2], 150, 300);
                Assert.InRange(slave.DataStore.InputRegisters[0x4ba + 3], 120, 280);
                Assert.Same(Harness.Get<PictureBox>(form, "pictureBox1"), tags[0].Parent);
                Assert.StartsWith("Alice,", Harness.Get<Label[]>(form, "peoLabel")[0].Text);
                Assert.Contains("TID[1]----Update", Log("DataRecord"));
                Harness.Stop(form);
            }
        }

        [Fact]
        public void ScanTimerHidesATagThatStopsReporting()
        {
            // Seeds language 1 and tagsTolerance 1.
            Harness.Reset(ThreeReceiversTwoTags, "[Settings]\nLanguage_i=1\ntagsTolerance=1\n");
            string layout = LayoutFile(Layout);
            using (new SerialLine("/dev/ttyUSB0", "Receivers", layout))
            using (AnalyzerForm form = Run("/dev/ttyUSB0"))
            {
                PictureBox[] tags = Harness.Get<PictureBox[]>(form, "peoArray");
                Harness.Pump(() => tags[0] != null && tags[0].Image != null, 20000);
                // Removing 1A05's line from the layout ends its reports while the line keeps
                // running.
                File.WriteAllText(layout, Layout.Replace("T 1A05 220 200 0\n", ""));
                Harness.Pump(() => tags[0].Image == null, 10000);
                Assert.Null(tags[0].Image);
                // The hidden tag's image is cleared and its label is shrunk to zero size.
                Assert.Equal(Size.Empty, Harness.Get<Label[]>(form, "peoLabel")[0].Size);
                Harness.Stop(form);
            }
        }

        [Fact]
        public void ReceiverThatDoesNotAnswerShowsLost()
        {
            Harness.Reset(ThreeReceiversTwoTags, StartTests.English);
            // Receiver 3 is left out of the layout, so it never answers.
            using (new SerialLine("/dev/ttyUSB0", "Receivers", LayoutFile("R 1 150 150 0\nR 2 450 150 0\nT 1A05 220 200 0\n")))
            using (AnalyzerForm form = Run("/dev/ttyUSB0"))
            {
                PictureBox[] receivers = Harness.Get<PictureBox[]>(form, "pixRArray");
                Harness.Pump(() => false, 3000);
                // Receiver 2 answers and shows RImage[1], while receiver 3 falls back to
                // RImage_BK[2] and its timeout and timeout count are logged.
                Assert.Same(Harness.Get<Image[]>(form, "RImage")[1], receivers[1].Image);
                Assert.Same(Harness.Get<Image[]>(form, "RImage_BK")[2], receivers[2].Image);
                Assert.Contains("Read Router[3] Buffer Timeout", Log("DataRecord"));
                Assert.Contains("R[3]TimeoutCout:1", Log("DataRecord"));
                Harness.Stop(form);
            }
        }

        [Fact]
        public void FrameOfWrongLengthIsLoggedAndDropped()
        {
            Harness.Reset(ThreeReceiversTwoTags, StartTests.English);
            using (AnalyzerForm form = Harness.Start())
            {
                // The first word is 9 but only six words follow, so the frame is logged to the
                // Exception log with its last word as hex 00 C4.
                Harness.Call(form, "DoAOUpdate", new object[] { new ushort[] { 9, 68, 1, 2, 0, 0, 0xC4 } });
                Assert.Contains("00 C4 ---資料長度錯誤!", Log("Exception"));
                Harness.Stop(form);
            }
        }

        [Fact]
        public void StopEndsPollingClosesThePortClearsTagsAndSavesTimingFlags()
        {
            Harness.Reset(ThreeReceiversTwoTags, StartTests.English);
            using (new SerialLine("/dev/ttyUSB0", "Receivers", LayoutFile(Layout)))
            using (AnalyzerForm form = Run("/dev/ttyUSB0"))
            {
                Harness.Pump(() => false, 2000);
                // Stops after 2 s of polling, then runs 1 s more before checking the poll thread
                // and the port.
                Harness.Call(form, "btn_stop_Click", null, EventArgs.Empty);
                Harness.Pump(() => false, 1000);

                COMPoll poll = Harness.Get<COMPoll[]>(form, "comPoll")[0];
                Assert.False(poll.polltask_flag);
                Assert.False(poll.serialPort.IsOpen);
                Assert.Equal(0, Harness.Get<DataGridView>(form, "TagsList").RowCount);
                Assert.Null(Harness.Get<PictureBox[]>(form, "peoArray")[0]);
                Assert.Same(Harness.Get<Image[]>(form, "RImage_BK")[0], Harness.Get<PictureBox[]>(form, "pixRArray")[0].Image);
                // RunAgain ticked every timing row, so tag 2's TagTiming flag is saved as Y.
                Assert.Equal("Y", SetAPI.GetINI("TagTiming", "TagNo2", "", Harness.WlsConfig));
                Harness.Stop(form);
            }
        }

        [Fact]
        public void ModbusClientReadsReceiversAndTagsAndWritesHoldingRegisters()
        {
            Harness.Reset(ThreeReceiversTwoTags, StartTests.English);
            using (new SerialLine("/dev/ttyUSB0", "Receivers", LayoutFile(Layout)))
            using (AnalyzerForm form = Run("/dev/ttyUSB0"))
            {
                ModbusSlave slave = Harness.Get<ModbusSlave>(form, "slave");
                Harness.Pump(() => slave.DataStore.InputRegisters[0x4ba + 1] == 1, 20000);
                ushort[] receivers = null, tags = null;
                // The client runs on its own thread, so this thread can keep pumping the form
                // while the requests are answered.
                Thread client = new Thread(() =>
                {
                    using (ModbusClient modbus = new ModbusClient())
                    {
                        // Protocol addresses sit one below data store indices, so address 1000
                        // reads indices 1001-1007 and address 1200 reads 1201-1211.
                        receivers = modbus.ReadInputRegisters(1000, 7);
                        tags = modbus.ReadInputRegisters(1200, 11);
                        modbus.WriteHoldingRegister(0, 4);
                    }
                });
                client.Start();
                Harness.Pump(() => !client.IsAlive, 5000);

                Assert.Equal(new ushort[] { 3, 150, 150, 450, 150, 300, 400 }, receivers);
                Assert.Equal(2, tags[0]);
                // tags[9] and tags[10] are indices 1210 and 1211, words 0 and 1 of tag 1's record.
                Assert.Equal(new ushort[] { 2, 1 }, new[] { tags[9], tags[10] });
                // Writing to address 0 lands in HoldingRegisters[1].
                Assert.Equal(4, slave.DataStore.HoldingRegisters[1]);
                // These checks find the form's handlers on the slave's request event and on the
                // data store's write event.
                Assert.Contains(Handlers(slave, "ModbusSlaveRequestReceived"), m => m == "Modbus_Request_Event");
                Assert.Contains(Handlers(slave.DataStore, "DataStoreWrittenTo"), m => m == "Modbus_DataStoreWriteTo");
                Harness.Stop(form);
            }
        }

        [Fact]
        public void ASequenceNumberWrappingPast255StillPositionsTheTag()
        {
            Harness.Reset(ThreeReceiversTwoTags, StartTests.English);
            using (AnalyzerForm form = Run(null))
            {
                // Receiver 1 missed report 255: 254 is followed by 1.
                Report(form, 1, 0x1A05, 216, 254);
                // Only receiver 1 reports, so the tag is placed on receiver 1 at 150,150.
                Report(form, 1, 0x1A05, 216, 1);
                Assert.Equal(new ushort[] { 150, 150 }, Position(form, 1));
                Harness.Stop(form);
            }
        }

        [Fact]
        public void TwoReceiverMethodWeighsTheStrongerReceiver()
        {
            Harness.Reset(TwoReceiversOneTagTwoPointMode, StartTests.English);
            using (AnalyzerForm form = Run(null))
            {
                // Both receivers report under sequence 5, then receiver 1 reports under 6 before
                // the position is read.
                Report(form, 1, 0x1A05, 216, 5);
                Report(form, 2, 0x1A05, 196, 5);
                Report(form, 1, 0x1A05, 216, 6);
                // -40 against -60: 30 % of the way from receiver 1 (X 150) to receiver 2 (X 450).
                Assert.Equal(new ushort[] { 240, 150 }, Position(form, 1));
                Harness.Stop(form);
            }
        }

        [Fact]
        public void FiveReceiverMethodReferencesEachTripleByItsRankedReceivers()
        {
            Harness.Reset("[RouterSet]\nTotalRouters=5\nRNo1=100,100,0\nRNo2=100,300,0\nRNo3=250,200,0\nRNo4=550,150,0\nRNo5=550,350,0\n" +
                "[RouterGroup]\nRNo1=1\nRNo2=1\nRNo3=1\nRNo4=1\nRNo5=1\n[Groupfun]\nGNo1=2\n[TagSet]\nTotalTags=1\nTagNo1=1A05,Alice\n[TagType]\nTagNo1=T02\n", StartTests.English);
            using (AnalyzerForm form = Run(null))
            {
                // The strongest receivers are 5, 4 and 3, not 1, 2 and 3.
                int[] rssi = { 183, 184, 195, 209, 212 };
                // On the byte scale of the two-receiver test, 183 to 212 run from -73 to -44.
                for (int receiver = 1; receiver <= 5; receiver++)
                    Report(form, receiver, 0x1A05, rssi[receiver - 1], 5);
                Report(form, 1, 0x1A05, rssi[0], 6);
                Assert.Equal(new ushort[] { 474, 251 }, Position(form, 1));
                Harness.Stop(form);
            }
        }

        [Fact]
        public void RunAgainWithMoreTagsAndReceiversPositionsTheNewTag()
        {
            Harness.Reset(TwoReceiversOneTagTwoPointMode, StartTests.English);
            using (AnalyzerForm form = Run(null))
            {
                Harness.Call(form, "btn_stop_Click", null, EventArgs.Empty);
                Harness.Pump(() => false, 300);
                Harness.Get<PictureBox>(form, "pictureBox1").Image = MapTests.Map();
                Harness.Call(form, "btn_placement_Click", null, EventArgs.Empty);
                // Turns placement on, adds receiver 3 with one click at 300,400 on the first
                // floor, then turns placement off with the second click.
                Harness.Call(form, "Map1_MouseDown", Harness.Get<PictureBox>(form, "pictureBox1"), new MouseEventArgs(MouseButtons.Left, 1, 300, 400, 0));
                Harness.Call(form, "btn_placement_Click", null, EventArgs.Empty);
                // Tag 2 is written straight to the INI, and RunAgain must pick it up with no
                // restart.
                SetAPI.PutINI("TagSet", "TotalTags", "2", Harness.WlsConfig);
                SetAPI.PutINI("TagSet", "TagNo2", "1B07,Bob", Harness.WlsConfig);
                RunAgain(form);

                Report(form, 1, 0x1B07, 216, 5);
                Report(form, 2, 0x1B07, 196, 5);
                // Receiver 3 at 190 (-66) is weaker than both others, and the expected result
                // equals the two-receiver case.
                Report(form, 3, 0x1B07, 190, 5);
                Report(form, 1, 0x1B07, 216, 6);
                // Reads tag 2's record at indices 1218-1219.
                Assert.Equal(new ushort[] { 240, 150 }, Position(form, 2));
                Harness.Stop(form);
            }
        }

        private static string[] Handlers(object source, string name)
        {
            // Reads the private delegate field by name and returns the method name of each entry
            // in its invocation list.
            Delegate handlers = Harness.Get<Delegate>(source, name);
            return Array.ConvertAll(handlers.GetInvocationList(), d => d.Method.Name);
        }
    }
}
