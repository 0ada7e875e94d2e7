/*
 * Tests the main form's tag list, watch list and timing page while a SerialLine fake plays the
 * receivers from a layout file. Each test runs a form, waits for the first position where it needs
 * live data, and then drives private handlers directly. Modal dialogs are answered through
 * Harness.Answer. Alarms are produced by rewriting the layout file while the form is running.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Modbus.Device;
using Xunit;

namespace RTLS.Tests
{
    public class TagListTests : AppTest
    {
        /// <summary>
        /// Pumps messages until input register 0x4ba + 1 of the form's Modbus slave holds 1, for at
        /// most 20000 ms, so the tag rows hold live data before a test reads them.
        /// </summary>
        private static void WaitForFirstPosition(AnalyzerForm form)
        {
            ModbusSlave slave = Harness.Get<ModbusSlave>(form, "slave");
            Harness.Pump(() => slave.DataStore.InputRegisters[0x4ba + 1] == 1, 20000);
        }

        /// <summary>
        /// Calls the private grid handler with a null sender; DataGridViewCellEventArgs takes the
        /// column first and the row second, so the arguments are swapped here.
        /// </summary>
        private static void ClickTag(AnalyzerForm form, string handler, int row, int column)
        {
            Harness.Call(form, handler, null, new DataGridViewCellEventArgs(column, row));
        }

        [Fact]
        public void SearchSelectsTheTagAndBuzzTurnsTheRowGreenWhenTheAlarmComesBack()
        {
            Harness.Reset(RunTests.ThreeReceiversTwoTags, StartTests.English);
            // The layout path is kept so the test can rewrite the file later and change what the
            // fake receivers report.
            string layout = RunTests.LayoutFile(RunTests.Layout);
            using (SerialLine receivers = new SerialLine("/dev/ttyUSB0", "Receivers", layout))
            using (AnalyzerForm form = RunTests.Run("/dev/ttyUSB0"))
            {
                WaitForFirstPosition(form);
                DataGridView tags = Harness.Get<DataGridView>(form, "TagsList");
                // Only the search text is set and no handler is called, so the selection of row 1
                // in both TagsList and calendarList comes from the text change alone.
                Harness.Get<TextBox>(form, "search_textbox").Text = "Bob";
                Assert.True(tags.Rows[1].Selected);
                Assert.True(Harness.Get<DataGridView>(form, "calendarList").Rows[1].Selected);

                string shown = null;
                // The dialog opened by the cell click is answered here: its name and TID labels
                // are saved and its Buzz button is pressed.
                Harness.Answer = dialog =>
                {
                    shown = Harness.Get<Label>(dialog, "Name_label").Text + " " + Harness.Get<Label>(dialog, "TID_label").Text;
                    return Harness.Press(dialog, "Buzz_btn");
                };
                ClickTag(form, "TagsList_CellClick", 0, 0);
                // The TID label text is compared verbatim, including its non-English part.
                Assert.Equal("Alice (標籤碼:1A05)", shown);
                // Yellow marks a tag that has been buzzed and is still waiting for its alarm.
                Assert.Equal(Color.Yellow, tags.Rows[0].DefaultCellStyle.BackColor);
                // The buzz reaches the fake receivers as the line "buzz 1A05", which may arrive
                // after the click returns, so the test pumps until it appears.
                Harness.Pump(() => receivers.Log.Contains("buzz 1A05"), 5000);
                Assert.Contains("buzz 1A05", receivers.Log);

                // Adding "alarm" to 1A05's layout line makes the receivers report an alarm, and
                // the row is expected to turn GreenYellow within 10 s.
                File.WriteAllText(layout, RunTests.Layout.Replace("T 1A05 220 200 0", "T 1A05 220 200 0 alarm"));
                Harness.Pump(() => tags.Rows[0].DefaultCellStyle.BackColor == Color.GreenYellow, 10000);
                Assert.Equal(Color.GreenYellow, tags.Rows[0].DefaultCellStyle.BackColor);
                Harness.Stop(form);
            }
        }

        [Fact]
        public void OnlyT02TagsBuzzAndARowTurnsRedWithoutAnAlarmIn20Seconds()
        {
            Harness.Reset(RunTests.ThreeReceiversTwoTags, StartTests.English);
            using (new SerialLine("/dev/ttyUSB0", "Receivers", RunTests.LayoutFile(RunTests.Layout)))
            using (AnalyzerForm form = RunTests.Run("/dev/ttyUSB0"))
            {
                WaitForFirstPosition(form);
                DataGridView tags = Harness.Get<DataGridView>(form, "TagsList");
                // canBuzz starts as true, so the assertion fails if the dialog never opens.
                bool canBuzz = true;
                Harness.Answer = dialog =>
                {
                    canBuzz = Harness.Get<Button>(dialog, "Buzz_btn").Enabled;
                    return Harness.Press(dialog, "Close_btn");
                };
                // The row 1 tag's dialog is expected to show Buzz disabled, and it is closed
                // without buzzing.
                ClickTag(form, "TagsList_CellClick", 1, 0);
                Assert.False(canBuzz);

                Harness.Answer = dialog => Harness.Press(dialog, "Buzz_btn");
                ClickTag(form, "TagsList_CellClick", 0, 0);
                // The wait of 25000 ms leaves room beyond the 20-second window before the row
                // turns red, because no alarm is ever written to the layout.
                Harness.Pump(() => tags.Rows[0].DefaultCellStyle.BackColor == Color.Red, 25000);
                Assert.Equal(Color.Red, tags.Rows[0].DefaultCellStyle.BackColor);
                Harness.Stop(form);
            }
        }

        [Fact]
        public void WatchListAddsOnceDeletesOneAndAllAndFocusClearResetsAlarms()
        {
            Harness.Reset(RunTests.ThreeReceiversTwoTags, StartTests.English);
            using (new SerialLine("/dev/ttyUSB0", "Receivers", RunTests.LayoutFile(RunTests.Layout)))
            using (AnalyzerForm form = RunTests.Run("/dev/ttyUSB0"))
            {
                DataGridView watch = Harness.Get<DataGridView>(form, "focusTagsList");
                // A column 1 click selects the tag that add_Click copies into focusTagsList.
                ClickTag(form, "TagsList_CellClick", 0, 1);
                Harness.Call(form, "add_Click", null, EventArgs.Empty);
                // Adding the same tag a second time must not create a second watch row.
                Harness.Call(form, "add_Click", null, EventArgs.Empty);
                Assert.Equal(1, watch.RowCount);
                ClickTag(form, "TagsList_CellClick", 1, 1);
                Harness.Call(form, "add_Click", null, EventArgs.Empty);
                // The second tag is appended at index 1 with its TID and name in the FTID_r and
                // FDescrption_r columns.
                Assert.Equal(new object[] { "1B07", "Bob" }, new[] { watch["FTID_r", 1].Value, watch["FDescrption_r", 1].Value });

                // del_one_Click removes the first row here, so 1B07 moves up to index 0.
                Harness.Call(form, "del_one_Click", null, EventArgs.Empty);
                Assert.Equal(1, watch.RowCount);
                Assert.Equal("1B07", watch["FTID_r", 0].Value);
                Harness.Call(form, "del_all_Click", null, EventArgs.Empty);
                Assert.Equal(0, watch.RowCount);

                // An alarm flag is set by hand so the test can check that focusClear_Click resets
                // it together with the selection and focusIndex.
                Harness.Get<bool[]>(form, "alarmStatus")[1] = true;
                Harness.Call(form, "focusClear_Click", null, EventArgs.Empty);
                Assert.Equal(0, Harness.Get<DataGridView>(form, "TagsList").SelectedRows.Count);
                Assert.Equal(0, Harness.Get<int>(form, "focusIndex"));
                Assert.False(Harness.Get<bool[]>(form, "alarmStatus")[1]);
                Harness.Stop(form);
            }
        }

        [Fact]
        public void TimingPageRecordsEntryAndLeaveTimes()
        {
            Harness.Reset(RunTests.ThreeReceiversTwoTags, StartTests.English);
            using (new SerialLine("/dev/ttyUSB0", "Receivers", RunTests.LayoutFile(RunTests.Layout)))
            using (AnalyzerForm form = RunTests.Run("/dev/ttyUSB0"))
            {
                // The two panel handlers switch between the pages, so exactly one main panel is
                // visible at a time.
                Harness.Call(form, "calendar_panel_Click", null, EventArgs.Empty);
                Assert.True(Harness.Get<Panel>(form, "calendar_main_panel").Visible);
                Assert.False(Harness.Get<Panel>(form, "monitor_main_panel").Visible);
                Harness.Call(form, "monitor_panel_Click", null, EventArgs.Empty);
                Assert.True(Harness.Get<Panel>(form, "monitor_main_panel").Visible);
                Assert.False(Harness.Get<Panel>(form, "calendar_main_panel").Visible);

                DataGridView calendar = Harness.Get<DataGridView>(form, "calendarList");
                // In_t and Out_t are expected to begin with the current date in yyyy/MM/dd form.
                string today = DateTime.Now.ToString("yyyy/MM/dd");
                Assert.StartsWith(today, (string)calendar["In_t", 0].Value);
                // The column 1 checkbox of row 0 is cleared, and then the mouse-up event is
                // raised, which is what makes the handler read the new value.
                calendar[1, 0].Value = false;
                Harness.Call(form, "calendarList_CellMouseUp", calendar, new DataGridViewCellMouseEventArgs(1, 0, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)));
                // The leave time may appear after the handler returns, so the test pumps for up to
                // 2000 ms.
                Harness.Pump(() => !string.IsNullOrEmpty(calendar["Out_t", 0].Value as string), 2000);
                Assert.StartsWith(today, (string)calendar["Out_t", 0].Value);
                // Leaving the timing list also turns off the timer flag for tag 0.
                Assert.False(Harness.Get<bool[]>(form, "TagTimerEnable")[0]);
                Harness.Stop(form);
            }
        }
    }
}
