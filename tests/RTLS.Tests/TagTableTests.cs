/*
 * Opens the tag table the way the Settings button does and exercises it both against serial fakes
 * and on its own. Connecting to a port reads tags from the far end, adds unknown ones and writes
 * the channel, power and cycle settings. Editing, moving, searching and deleting rows change the
 * grid in memory. The tag INI is written only when the table closes, so the INI assertions come
 * after Close.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace RTLS.Tests
{
    public class TagTableTests : AppTest
    {
        /// <summary>
        /// TagSet entries are TID,name; TagType and TagTiming give one value per tag in the same
        /// order.
        /// </summary>
        public const string ThreeTags =
            "[TagSet]\nTotalTags=3\nTagNo1=1A05,Alice\nTagNo2=1B07,Bob\nTagNo3=1C09,Carol\n" +
            "[TagType]\nTagNo1=T02\nTagNo2=T01\nTagNo3=T01\n[TagTiming]\nTagNo1=Y\nTagNo2=N\nTagNo3=N\n";

        /// <summary>The tag table as the Settings button opens it.</summary>
        private static TagsMapTable Open()
        {
            TagsMapTable table = new TagsMapTable();
            // These fields are set before Show; their values 24, 2 and 6 are what the first test
            // later finds in the device's settings line.
            table.language_index = 1;
            table.tags_channel = 24;
            table.tags_power = 2;
            table.tags_cycle = 6;
            table.Show();
            return table;
        }

        private static void Click(TagsMapTable table, string handler, int row, int column)
        {
            // Unlike the main form's handler, this one receives the TagsList grid as its sender.
            Harness.Call(table, handler, Harness.Get<DataGridView>(table, "TagsList"), new DataGridViewCellEventArgs(column, row));
        }

        [Fact]
        public void OpenRegistersNewTagsReportedByTheDeviceAndSendsItTheSettings()
        {
            Harness.Reset("[TagSet]\nTotalTags=1\nTagNo1=1A05,Alice\n[TagType]\nTagNo1=T02\n", StartTests.English);
            // The fake reports 1A05, which is already listed, and 1B07, which is new, so only one
            // row should be added.
            using (SerialLine device = new SerialLine("/dev/ttyUSB1", "WlgCfg", "1A05:2 1B07:1"))
            {
                TagsMapTable table = Open();
                DataGridView tags = Harness.Get<DataGridView>(table, "TagsList");
                Harness.Get<ComboBox>(table, "COM_list").SelectedItem = "/dev/ttyUSB1";
                Harness.Call(table, "COM_btn_Click", null, EventArgs.Empty);
                // The test waits for both the added row and the settings write, because they may
                // arrive separately.
                Harness.Pump(() => tags.RowCount == 2 && device.Log.Contains("settings"), 5000);

                // The new tag is numbered after the existing one and its name is left empty.
                Assert.Equal(new object[] { "2", "1B07", "T01" }, new[] { tags["No_r", 1].Value, tags["TID_r", 1].Value, tags["Type_r", 1].Value });
                Assert.Contains("settings channel=24 power=2 cycle=6", device.Log);
                // After a successful connection the COM button stays disabled, while the failed
                // case below leaves it enabled.
                Assert.False(Harness.Get<Button>(table, "COM_btn").Enabled);
                table.Close();
            }
            // These reads happen after Close, which is when the table writes the INI; the new tag
            // is stored as "1B07," with an empty name.
            Assert.Equal("2", SetAPI.GetINI("TagSet", "TotalTags", "", Harness.WlsConfig));
            Assert.Equal("1B07,", SetAPI.GetINI("TagSet", "TagNo2", "", Harness.WlsConfig));
            Assert.Equal("T01", SetAPI.GetINI("TagType", "TagNo2", "", Harness.WlsConfig));
            Assert.Equal("Set finish!", Harness.Messages[Harness.Messages.Count - 1]);
        }

        [Fact]
        public void TwoTagFramesArrivingTogetherAreBothRegistered()
        {
            Harness.Reset("[TagSet]\nTotalTags=1\nTagNo1=1A05,Alice\n[TagType]\nTagNo1=T02\n", StartTests.English);
            // A device that confirms the connection, then sends two tag frames in one write.
            string device = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(device, "head -c 2 >/dev/null; printf '\\001\\207\\002\\000\\000\\000'; sleep 0.5; " +
                "printf '\\002\\210\\033\\007\\001\\371\\001\\003\\002\\210\\034\\011\\002\\371\\001\\003'; cat >/dev/null\n");
            // The script written above is used as the command at the far end of the port.
            using (new SerialLine("/dev/ttyUSB1", null, "sh " + device))
            {
                TagsMapTable table = Open();
                DataGridView tags = Harness.Get<DataGridView>(table, "TagsList");
                Harness.Get<ComboBox>(table, "COM_list").SelectedItem = "/dev/ttyUSB1";
                Harness.Call(table, "COM_btn_Click", null, EventArgs.Empty);
                // Both frames arrive in one write, and each must add its own row, at index 1 and
                // index 2.
                Harness.Pump(() => tags.RowCount == 3, 5000);

                Assert.Equal(new object[] { "1B07", "1C09" }, new[] { tags["TID_r", 1].Value, tags["TID_r", 2].Value });
                table.Close();
            }
        }

        [Fact]
        public void PortWithoutTheDeviceSaysSo()
        {
            Harness.Reset(ThreeTags, StartTests.English);
            // With cat, nothing answers as the device does, so the table reports that no device is
            // connected and the COM button stays enabled.
            using (new SerialLine("/dev/ttyUSB1", null, "cat"))
            {
                TagsMapTable table = Open();
                Harness.Get<ComboBox>(table, "COM_list").SelectedItem = "/dev/ttyUSB1";
                Harness.Call(table, "COM_btn_Click", null, EventArgs.Empty);
                Harness.Pump(() => Harness.Messages.Count > 0, 3000);
                Assert.Equal("COM is not connected to the WLG-CFG device.", Harness.Messages[0]);
                Assert.True(Harness.Get<Button>(table, "COM_btn").Enabled);
                table.Close();
            }
        }

        [Fact]
        public void TagsAreRenamedMovedDeletedAndSearchedAndSavedOnClosing()
        {
            Harness.Reset(ThreeTags, StartTests.English);
            TagsMapTable table = Open();
            DataGridView tags = Harness.Get<DataGridView>(table, "TagsList");
            // The rename dialog opened by the column 1 click is answered with "Ann" and OK, and
            // Answer is cleared afterwards so it does not handle later dialogs.
            Harness.Answer = dialog =>
            {
                Harness.Get<TextBox>(dialog, "descrption_textbox").Text = "Ann";
                return Harness.Press(dialog, "OK_btn");
            };
            Click(table, "TagsList_CellClick", 0, 1);
            Harness.Answer = null;
            Assert.Equal("Ann", tags["Descrption_r", 0].Value);

            // Down swaps the selected row 0 with row 1, and Up then restores the original order.
            Harness.Call(table, "Down_Click", null, EventArgs.Empty);
            Assert.Equal(new object[] { "1B07", "1A05" }, new[] { tags["TID_r", 0].Value, tags["TID_r", 1].Value });
            Harness.Call(table, "Up_Click", null, EventArgs.Empty);
            Assert.Equal("1A05", tags["TID_r", 0].Value);

            Harness.Get<TextBox>(table, "search_textbox").Text = "1C09";
            Assert.True(tags.Rows[2].Selected);

            // The column 0 click on row 1 selects 1B07 for del_one_Click.
            Click(table, "TagsList_CellClick", 1, 0);
            Harness.Call(table, "del_one_Click", null, EventArgs.Empty);
            Assert.Equal(new object[] { "1A05", "1C09" }, new[] { tags["TID_r", 0].Value, tags["TID_r", 1].Value });
            table.Close();

            // On close the remaining tags are renumbered from 1, so Carol is saved as TagNo2, and
            // TagTiming is rewritten too.
            Assert.Equal("2", SetAPI.GetINI("TagSet", "TotalTags", "", Harness.WlsConfig));
            Assert.Equal("1A05,Ann", SetAPI.GetINI("TagSet", "TagNo1", "", Harness.WlsConfig));
            Assert.Equal("N", SetAPI.GetINI("TagTiming", "TagNo1", "", Harness.WlsConfig));
            Assert.Equal("1C09,Carol", SetAPI.GetINI("TagSet", "TagNo2", "", Harness.WlsConfig));

            // The original three tags are written back with CRLF line endings and the table is
            // reopened from them.
            File.WriteAllText(Harness.WlsConfig, ThreeTags.Replace("\n", "\r\n"));
            table = Open();
            tags = Harness.Get<DataGridView>(table, "TagsList");
            // After the last row is deleted, Up moves the row that is now last.
            Click(table, "TagsList_CellClick", 2, 0);
            Harness.Call(table, "del_one_Click", null, EventArgs.Empty);
            Harness.Call(table, "Up_Click", null, EventArgs.Empty);
            Assert.Equal(new object[] { "1B07", "1A05" }, new[] { tags["TID_r", 0].Value, tags["TID_r", 1].Value });
            // After del_all_Click, closing the table saves a TotalTags value of 0.
            Harness.Call(table, "del_all_Click", null, EventArgs.Empty);
            table.Close();
            Assert.Equal("0", SetAPI.GetINI("TagSet", "TotalTags", "", Harness.WlsConfig));
        }
    }
}
