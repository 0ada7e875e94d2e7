/*
 * Starts the analyzer from a two-floor receiver INI and an English settings INI, then reads
 * private form fields through the harness to check where each receiver is placed, its group and
 * threshold values, and the English captions.
 */
using System.Windows.Forms;
using Xunit;

namespace RTLS.Tests
{
    public class StartTests : AppTest
    {
        /// <summary>
        /// Each RNo entry is x,y,floor; the floor-0 receivers are expected on pictureBox1 and the
        /// floor-1 receiver on pictureBox2, and RouterGroup and RouterHold fill groupNum and
        /// rssiHold in routerinfo.
        /// </summary>
        public const string TwoFloors =
            "[RouterSet]\nTotalRouters=3\nRNo1=200,150,0\nRNo2=400,150,0\nRNo3=300,300,1\n" +
            "[RouterGroup]\nRNo1=1\nRNo2=2\nRNo3=3\n[RouterHold]\nRNo1=-35\nRNo2=-35\nRNo3=-20\n";
        public const string English = "[Settings]\nLanguage_i=1\n";

        [Fact]
        public void LoadPlacesReceiversOnTheirFloorsWithGroupsAndEnglishCaptions()
        {
            Harness.Reset(TwoFloors, English);
            using (AnalyzerForm form = Harness.Start())
            {
                PictureBox[] receivers = Harness.Get<PictureBox[]>(form, "pixRArray");
                Assert.Same(Harness.Get<PictureBox>(form, "pictureBox1"), receivers[0].Parent);
                Assert.Same(Harness.Get<PictureBox>(form, "pictureBox1"), receivers[1].Parent);
                Assert.Same(Harness.Get<PictureBox>(form, "pictureBox2"), receivers[2].Parent);
                // RNo1 is at 200,150, and the expected location is that point moved back by 25 on
                // both axes.
                Assert.Equal(new System.Drawing.Point(175, 125), receivers[0].Location);
                System.Array routerinfo = Harness.Get<System.Array>(form, "routerinfo");
                Assert.Equal(3, Harness.Get<int>(routerinfo.GetValue(2), "groupNum"));
                Assert.Equal(-20, Harness.Get<int>(routerinfo.GetValue(2), "rssiHold"));
                // The expected caption keeps its leading spaces, so it is compared exactly.
                Assert.Equal("       Run", Harness.Get<Button>(form, "btn_run").Text);
                Assert.Equal("Name", Harness.Get<DataGridView>(form, "TagsList").Columns[1].HeaderText);
                Assert.Equal("host IP = 127.0.0.1", Harness.Get<Label>(form, "labServerName").Text);
                Harness.Stop(form);
            }
        }
    }
}
