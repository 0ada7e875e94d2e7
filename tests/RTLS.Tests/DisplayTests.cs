/*
 * Checks display behaviour reached through double-clicks and a button rather than through tag
 * data. It covers renaming a floor through a dialog, the toggles for the RSSI labels and the
 * sequence column, the clock in the title and the CRC message.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace RTLS.Tests
{
    public class DisplayTests : AppTest
    {
        [Fact]
        public void DoubleClickOnTheTabStripRenamesTheFloorUnlessTheNameIsEmpty()
        {
            Harness.Reset(StartTests.TwoFloors, StartTests.English);
            using (AnalyzerForm form = Harness.Start())
            {
                TabControl pages = Harness.Get<TabControl>(form, "PageTable");
                string typed = "Lobby";
                // The handler captures typed, so changing typed below changes what the second
                // dialog receives.
                Harness.Answer = dialog =>
                {
                    Harness.Get<TextBox>(dialog, "descrption_textbox").Text = typed;
                    return Harness.Press(dialog, "OK_btn");
                };
                Harness.Call(form, "PageTable_DoubleClick", pages, EventArgs.Empty);
                Assert.Equal("Lobby", pages.TabPages[0].Text);
                // An empty name must leave the tab named Lobby.
                typed = "";
                Harness.Call(form, "PageTable_DoubleClick", pages, EventArgs.Empty);
                Assert.Equal("Lobby", pages.TabPages[0].Text);
                Harness.Stop(form);
            }
        }

        [Fact]
        public void DoubleClicksToggleTheRssiLabelsAndTheSequenceColumnAndTheTitleShowsTheClock()
        {
            Harness.Reset(StartTests.TwoFloors, StartTests.English);
            using (AnalyzerForm form = Harness.Start())
            {
                // The first double-click shows the RSSI labels and the second hides them again,
                // checked on different labels.
                Harness.Call(form, "TitlePictureBox_DoubleClick", null, EventArgs.Empty);
                Assert.True(Harness.Get<Label>(form, "R_status5").Visible);
                Harness.Call(form, "TitlePictureBox_DoubleClick", null, EventArgs.Empty);
                Assert.False(Harness.Get<Label>(form, "R_status1").Visible);

                Harness.Call(form, "wls_logo_DoubleClick", null, EventArgs.Empty);
                Assert.True(Harness.Get<DataGridView>(form, "tagslist_sn").Visible);
                // Showing the sequence column widens monitor_sub_panel to 270.
                Assert.Equal(270, Harness.Get<Panel>(form, "monitor_sub_panel").Width);

                // Pumps for up to 2000 ms until the title holds today's date in yyyy/MM/dd form,
                // then asserts it.
                Harness.Pump(() => form.Text.Contains(DateTime.Now.ToString("yyyy/MM/dd")), 2000);
                Assert.Contains(DateTime.Now.ToString("yyyy/MM/dd"), form.Text);
                Harness.Stop(form);
            }
        }

        [Fact]
        public void CrcButtonShowsTheModbusCrcOfItsBuzzFrame()
        {
            Harness.Reset(StartTests.TwoFloors, StartTests.English);
            using (AnalyzerForm form = Harness.Start())
            {
                // CRC-16/Modbus of 01 10 05 F0 00 02 04 40 91 81 00.
                Harness.Call(form, "button1_Click", null, EventArgs.Empty);
                // The CRC is expected as four uppercase hex digits in the first recorded message.
                Assert.Equal("C6E7", Harness.Messages[0]);
                Harness.Stop(form);
            }
        }
    }
}
