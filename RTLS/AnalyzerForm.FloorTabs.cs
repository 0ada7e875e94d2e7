/*
 * Lets the user retitle one of the first five tabs of PageTable by double-clicking it, and
 * releases the form's designer components on disposal. The double-click handler opens a modal
 * TagsDescrption dialog, preloaded with the interface language and the selected tab's current
 * title. If the dialog returns OK with non-empty text, that text becomes the tab's new title.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using LoggerCSharp;
using Microsoft.Win32;

namespace RTLS
{
    public partial class AnalyzerForm : Form
    {
    private void PageTable_DoubleClick(object sender, EventArgs e)
    {
      // The dialog from the previous double-click is released before a new one replaces it.
      if (form_pagetxt != null)
        form_pagetxt.Dispose();
      // A new dialog is built on every double-click and kept in the field so that the next
      // double-click can dispose it.
      form_pagetxt = new TagsDescrption();
      form_pagetxt.language_index = this.lan_i;
      int selectedIndex = this.PageTable.SelectedIndex;
      // Only indices 0 to 4 preload the title. Any other index, including -1 when no tab is
      // selected, leaves DescrptionStr at the dialog's own value.
      switch (selectedIndex)
      {
        case 0:
          this.form_pagetxt.DescrptionStr = this.PageTable.TabPages[0].Text;
          break;
        case 1:
          this.form_pagetxt.DescrptionStr = this.PageTable.TabPages[1].Text;
          break;
        case 2:
          this.form_pagetxt.DescrptionStr = this.PageTable.TabPages[2].Text;
          break;
        case 3:
          this.form_pagetxt.DescrptionStr = this.PageTable.TabPages[3].Text;
          break;
        case 4:
          this.form_pagetxt.DescrptionStr = this.PageTable.TabPages[4].Text;
          break;
      }
      // Cancelling or closing the dialog any other way leaves every tab title unchanged.
      if (this.form_pagetxt.ShowDialog() != DialogResult.OK)
        return;
      // The selected index is read again here rather than reusing selectedIndex. Indices outside 0
      // to 4 change nothing.
      switch (this.PageTable.SelectedIndex)
      {
        case 0:
          // Empty text is ignored, so clearing the box on tab 2 and pressing OK keeps
          // TabPages[2].Text as it was.
          if (this.form_pagetxt.DescrptionStr.Equals(""))
            break;
          this.PageTable.TabPages[0].Text = this.form_pagetxt.DescrptionStr;
          break;
        case 1:
          if (this.form_pagetxt.DescrptionStr.Equals(""))
            break;
          this.PageTable.TabPages[1].Text = this.form_pagetxt.DescrptionStr;
          break;
        case 2:
          if (this.form_pagetxt.DescrptionStr.Equals(""))
            break;
          this.PageTable.TabPages[2].Text = this.form_pagetxt.DescrptionStr;
          break;
        case 3:
          if (this.form_pagetxt.DescrptionStr.Equals(""))
            break;
          this.PageTable.TabPages[3].Text = this.form_pagetxt.DescrptionStr;
          break;
        case 4:
          if (this.form_pagetxt.DescrptionStr.Equals(""))
            break;
          this.PageTable.TabPages[4].Text = this.form_pagetxt.DescrptionStr;
          break;
      }
    }

    protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit Dispose call, before the base
            // form cleans up its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
