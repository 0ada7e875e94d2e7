/*
 * Exercises floor and map setup: the floor count, loading map images, placing and clearing
 * receivers, and the group, mode and hold set on a receiver. The tests that check saving close the
 * form so the WLS INI is written, then start a second form to see the values come back.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace RTLS.Tests
{
    public class MapTests : AppTest
    {
        /// <summary>
        /// Starts with no receivers, so the first placement becomes RNo1 and the second RNo2.
        /// </summary>
        public const string NoReceivers = "[RouterSet]\nTotalRouters=0\n";

        /// <summary>
        /// A blank 640 by 480 map, either saved as a PNG or set straight onto a floor's PictureBox.
        /// </summary>
        public static Bitmap Map()
        {
            return new Bitmap(640, 480);
        }

        private static MouseEventArgs Click(MouseButtons button, int x, int y)
        {
            // One click at the given map point with no wheel delta.
            return new MouseEventArgs(button, 1, x, y, 0);
        }

        [Fact]
        public void FloorsNumShowsTheFloorTabsAndLoadMapLoadsOnlyImages()
        {
            Harness.Reset(NoReceivers, StartTests.English);
            string png = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            Map().Save(png, ImageFormat.Png);
            string notImage = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            File.WriteAllText(notImage, "not an image");
            using (AnalyzerForm form = Harness.Start())
            {
                ComboBox floors = Harness.Get<ComboBox>(form, "floorsNum");
                TabControl pages = Harness.Get<TabControl>(form, "PageTable");
                Assert.Equal(1, pages.TabPages.Count);
                // The tab count is SelectedIndex plus one: index 4 gives 5 floors and index 1
                // gives 2, so lowering the index removes tabs.
                floors.SelectedIndex = 4;
                Assert.Equal(5, pages.TabPages.Count);
                floors.SelectedIndex = 1;
                Assert.Equal(2, pages.TabPages.Count);

                Harness.Answer = dialog => Harness.ChooseFile(dialog, png);
                Harness.Call(form, "btn_OpenMap1_Click", null, EventArgs.Empty);
                Assert.Equal(new Size(640, 480), Harness.Get<PictureBox>(form, "pictureBox1").Image.Size);
                // A file with a .png name but text content must leave pictureBox2 without an
                // image.
                Harness.Answer = dialog => Harness.ChooseFile(dialog, notImage);
                Harness.Call(form, "btn_OpenMap2_Click", null, EventArgs.Empty);
                Assert.Null(Harness.Get<PictureBox>(form, "pictureBox2").Image);
                Harness.Stop(form);
            }
        }

        [Fact]
        public void PlacedReceiversAreSavedOnClosingAndComeBackOnTheirFloors()
        {
            Harness.Reset(NoReceivers, StartTests.English);
            using (AnalyzerForm form = Harness.Start())
            {
                Harness.Get<PictureBox>(form, "pictureBox1").Image = Map();
                Harness.Get<PictureBox>(form, "pictureBox3").Image = Map();
                // Placement mode is switched on, so the next two map clicks add receivers 1 and 2.
                Harness.Call(form, "btn_placement_Click", null, EventArgs.Empty);
                Harness.Call(form, "Map1_MouseDown", null, Click(MouseButtons.Left, 300, 200));
                Harness.Call(form, "Map3_MouseDown", null, Click(MouseButtons.Left, 120, 80));
                // Each placement reports its map point as "x, y" in a message.
                Assert.Equal(new[] { "300, 200", "120, 80" }, Harness.Messages.ToArray());
                Assert.Same(Harness.Get<PictureBox>(form, "pictureBox3"), Harness.Get<PictureBox[]>(form, "pixRArray")[1].Parent);
                form.Close();
            }
            // The third field is the zero-based floor, so a receiver placed on pictureBox3 saves
            // 2.
            Assert.Equal("2", SetAPI.GetINI("RouterSet", "TotalRouters", "", Harness.WlsConfig));
            Assert.Equal("120,80,2", SetAPI.GetINI("RouterSet", "RNo2", "", Harness.WlsConfig));
            // A new receiver is saved in group 1.
            Assert.Equal("1", SetAPI.GetINI("RouterGroup", "RNo2", "", Harness.WlsConfig));

            Harness.Messages.Clear();
            using (AnalyzerForm form = Harness.Start())
            {
                PictureBox[] receivers = Harness.Get<PictureBox[]>(form, "pixRArray");
                Assert.Same(Harness.Get<PictureBox>(form, "pictureBox1"), receivers[0].Parent);
                Assert.Same(Harness.Get<PictureBox>(form, "pictureBox3"), receivers[1].Parent);
                // The stored point 120,80 comes back as location 95,55, which is 25 px up and to
                // the left on each axis.
                Assert.Equal(new Point(95, 55), receivers[1].Location);
                Harness.Stop(form);
            }
        }

        [Fact]
        public void ClearPlacementEmptiesTheMaps()
        {
            Harness.Reset(StartTests.TwoFloors, StartTests.English);
            using (AnalyzerForm form = Harness.Start())
            {
                PictureBox[] receivers = Harness.Get<PictureBox[]>(form, "pixRArray");
                PictureBox first = receivers[0];
                // Clearing sets the receiver count to 0, nulls the array slots and removes the
                // image from the old PictureBox still held in first.
                Harness.Call(form, "btn_cancelset_Click", null, EventArgs.Empty);
                Assert.Equal(0, Harness.Get<short>(form, "totalReceiver"));
                Assert.Null(receivers[0]);
                Assert.Null(first.Image);
                Harness.Stop(form);
            }
        }

        [Fact]
        public void GroupsModesAndHoldsAreSetOnReceiversAndSurviveARestart()
        {
            Harness.Reset(StartTests.TwoFloors, StartTests.English);
            using (AnalyzerForm form = Harness.Start())
            {
                PictureBox receiver = Harness.Get<PictureBox[]>(form, "pixRArray")[0];
                // routerinfo is read as an Array, and the pixGArray of its first element is the
                // group badge of receiver 1.
                PictureBox badge = Harness.Get<PictureBox>(Harness.Get<Array>(form, "routerinfo").GetValue(0), "pixGArray");
                // Puzzle_Click toggles the group badges: it shows them here and hides them again
                // below.
                Harness.Call(form, "Puzzle_Click", null, EventArgs.Empty);
                Assert.True(badge.Visible);
                // A left click and then a right click on receiver 1 while the badges are shown;
                // afterwards receiver 1 is saved in group 2.
                Harness.Call(form, "pic_Click", receiver, Click(MouseButtons.Left, 5, 5));
                Harness.Call(form, "pic_Click", receiver, Click(MouseButtons.Right, 5, 5));
                ContextMenuStrip menu = Harness.Get<ContextMenuStrip>(form, "menuStripTest");
                ToolStripMenuItem linear = (ToolStripMenuItem)menu.Items[1];
                // Picking item 1 checks it and unchecks item 0, and the choice is saved as
                // Groupfun GNo2=1 below.
                Harness.Call(form, "menuStripTest_ItemClicked", menu, new ToolStripItemClickedEventArgs(linear));
                Assert.True(linear.Checked);
                Assert.False(((ToolStripMenuItem)menu.Items[0]).Checked);
                // Hold index 3 is saved as -15.
                Harness.Get<ToolStripComboBox>(form, "rssiHold_ComboBox").SelectedIndex = 3;
                menu.Close();
                Harness.Call(form, "Puzzle_Click", null, EventArgs.Empty);
                Assert.False(badge.Visible);
                form.Close();
            }
            Assert.Equal("2", SetAPI.GetINI("RouterGroup", "RNo1", "", Harness.WlsConfig));
            Assert.Equal("-15", SetAPI.GetINI("RouterHold", "RNo1", "", Harness.WlsConfig));
            Assert.Equal("1", SetAPI.GetINI("Groupfun", "GNo2", "", Harness.WlsConfig));
            using (AnalyzerForm form = Harness.Start())
            {
                object first = Harness.Get<Array>(form, "routerinfo").GetValue(0);
                Assert.Equal(2, Harness.Get<int>(first, "groupNum"));
                Assert.Equal(-15, Harness.Get<int>(first, "rssiHold"));
                // Group_posFun is zero-based, so slot 1 holds the mode of group 2.
                Assert.Equal(1, Harness.Get<int[]>(form, "Group_posFun")[1]);
                Harness.Stop(form);
            }
        }
    }
}
