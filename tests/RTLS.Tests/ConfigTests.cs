/*
 * Drives the configuration dialog through Harness.Answer and checks that language and auto-start
 * take effect at once. It then checks that the Settings INI and a second start of the form agree
 * with what was set. The seeded tagsChannel and tagsTolerance values, which the dialog never
 * touches, must survive the save unchanged.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace RTLS.Tests
{
    public class ConfigTests : AppTest
    {
        [Fact]
        public void ConfigDialogAppliesLanguageAndBootAndItsSettingsAreSavedAndReadBack()
        {
            Harness.Reset(StartTests.TwoFloors, "[Settings]\nLanguage_i=0\ntagsChannel=18\ntagsCycle=6\ntagsTolerance=5\n");
            using (AnalyzerForm form = Harness.Start())
            {
                // 24 is 0x18, the seeded tagsChannel value 18 read as hexadecimal.
                Assert.Equal(24, Harness.Get<byte>(form, "tags_channel"));
                // The handler fills the dialog when Config_Click opens it and answers with the
                // Close_btn press.
                Harness.Answer = dialog =>
                {
                    Harness.Get<ComboBox>(dialog, "language_combo").SelectedIndex = 1;
                    Harness.Get<CheckBox>(dialog, "boot_check").Checked = true;
                    Harness.Get<NumericUpDown>(dialog, "smooth_num").Value = 2;
                    Harness.Get<TextBox>(dialog, "r3_text").Text = "0.05";
                    Harness.Get<CheckBox>(dialog, "r400rssi_check").Checked = true;
                    Harness.Get<CheckBox[]>(dialog, "com_check")[1].Checked = true;
                    Harness.Get<ComboBox[]>(dialog, "com_combo")[1].SelectedItem = "/dev/ttyS0";
                    Harness.Get<NumericUpDown[]>(dialog, "end_num")[1].Value = 2;
                    return Harness.Press(dialog, "Close_btn");
                };
                Harness.Call(form, "Config_Click", null, EventArgs.Empty);
                // The button text changes with no restart, so language index 1 applies at once;
                // the leading spaces are part of the expected text.
                Assert.Equal("       Run", Harness.Get<Button>(form, "btn_run").Text);
                Configuration.COMItem line = Harness.Get<Configuration>(form, "form_config").list_com[1];
                Assert.True(line.chked);
                Assert.Equal("/dev/ttyS0", line.portName);
                Assert.Equal(2, line.p_end_index);
                // Checking boot_check writes the executable path as the WLS_Analyzer value under
                // the machine-wide Run key.
                using (RegistryKey run = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
                    Assert.Equal(Application.ExecutablePath, run.GetValue("WLS_Analyzer"));
                // The INI checks come after the form has closed and been disposed.
                form.Close();
            }
            Assert.Equal("1", SetAPI.GetINI("Settings", "Language_i", "", Harness.Configuration));
            Assert.Equal("True", SetAPI.GetINI("Settings", "BootAuto", "", Harness.Configuration));
            Assert.Equal("18", SetAPI.GetINI("Settings", "tagsChannel", "", Harness.Configuration));
            Assert.Equal("5", SetAPI.GetINI("Settings", "tagsTolerance", "", Harness.Configuration));
            // A fresh start must read back every dialog value, and the English Name header shows
            // that language 1 is also applied at load.
            using (AnalyzerForm form = Harness.Start())
            {
                Configuration config = Harness.Get<Configuration>(form, "form_config");
                Assert.Equal(new object[] { 1, true, 2, "0.05", true }, new object[] { config.language_select, config.boot_bool, config.Smooth_select, config.R3_n_str, config.r400rssi_bool });
                Assert.Equal("Name", Harness.Get<DataGridView>(form, "TagsList").Columns[1].HeaderText);
                Harness.Stop(form);
            }
        }
    }
}
