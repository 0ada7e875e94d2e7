// Stand-in for the Utils library's grouped menu item: the grouped items of one
// menu check like radio buttons.
using System;
using System.Windows.Forms;

namespace Utils.Components
{
    public class ToolStripMenuItemGrouped : ToolStripMenuItem
    {
        /// <summary>
        /// When this item becomes checked, every other grouped item of the same
        /// owner is unchecked.
        /// </summary>
        protected override void OnCheckedChanged(EventArgs e)
        {
            if (Checked && Owner != null)
            {
                foreach (ToolStripItem item in Owner.Items)
                {
                    ToolStripMenuItemGrouped other = item as ToolStripMenuItemGrouped;
                    if (other != null && other != this && other.Checked)
                    {
                        other.Checked = false;
                    }
                }
            }

            base.OnCheckedChanged(e);
        }
    }
}
