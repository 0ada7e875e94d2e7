/*
 * Polls the sequence number each receiver reports for each tag until analyzer_stop is set. When
 * any receiver reports a number a small step ahead of the tag's recorded one, it starts a
 * calculation thread for that tag. check_sn_update allocates the three per-tag arrays and runs the
 * loop, and anl_cal_task is the thread entry that hands the tag index to anl_cal_fun. Tag arrays
 * use tag_index - 1 and the per-receiver numbers use Receiver - 1.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace RTLS
{
    public partial class AnalyzerForm : Form
    {
        private void check_sn_update()
        {
            // New arrays start at zero, so each tag has no recorded number and its first nonzero
            // report becomes its baseline.
            update_sn = new UInt16[MaxTag];
            same_sn = new UInt16[MaxTag];
            keep_sn = new UInt16[MaxTag];
            #region check_update
            while (!analyzer_stop)
            {
                for (int tag_index = 1; tag_index <= MaxTag; tag_index++)
                {
                   
                    for (int Receiver = 1; Receiver <= totalReceiver; Receiver++)
                    {
                        if (update_sn[tag_index - 1] == 0 && current_nodeinfo[tag_index - 1].sn[Receiver - 1] != 0)
                        {
                            update_sn[tag_index - 1] = current_nodeinfo[tag_index - 1].sn[Receiver - 1];
                            break;
                        }
                        else if (update_sn[tag_index - 1] != 0 && current_nodeinfo[tag_index - 1].sn[Receiver - 1] != 0 && update_sn[tag_index - 1] != current_nodeinfo[tag_index - 1].sn[Receiver - 1])
                        {
                            // Numbers run 1 to 255 and then wrap to 1, zero meaning no report: a
                            // lower number is a step forward across the wrap, 255 to 1 one step and
                            // 254 to 1 two.
                            if (current_nodeinfo[tag_index - 1].sn[Receiver - 1] < update_sn[tag_index - 1] && (current_nodeinfo[tag_index - 1].sn[Receiver - 1] + 255 - update_sn[tag_index - 1]) <= tags_tolerance)
                            {
                                // same_sn remembers which baseline already triggered, so repeated
                                // reports against the same update_sn start at most one thread.
                                // keep_sn holds the newer number that did it, and the receiver
                                // scan for this tag ends either way.
                                if (same_sn[tag_index - 1] != update_sn[tag_index - 1])
                                {
                                    same_sn[tag_index - 1] = update_sn[tag_index - 1];
                                    keep_sn[tag_index - 1] = current_nodeinfo[tag_index - 1].sn[Receiver - 1];
                                    // The calculation runs on its own thread so polling keeps
                                    // going, and the 1-based tag index is passed boxed.
                                    Thread anl_cal_thread = new Thread(anl_cal_task);
                                    anl_cal_thread.Start(tag_index);
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else if (update_sn[tag_index - 1] < current_nodeinfo[tag_index - 1].sn[Receiver - 1] && (current_nodeinfo[tag_index - 1].sn[Receiver - 1] - update_sn[tag_index - 1]) <= tags_tolerance)
                            {
                                // This is a forward step without wrap: baseline 10 and report 13
                                // give a gap of 3, which passes when tags_tolerance is 3 or more.
                                if (same_sn[tag_index - 1] != update_sn[tag_index - 1])
                                {
                                    same_sn[tag_index - 1] = update_sn[tag_index - 1];
                                    keep_sn[tag_index - 1] = current_nodeinfo[tag_index - 1].sn[Receiver - 1];
                                    Thread anl_cal_thread = new Thread(anl_cal_task);
                                    anl_cal_thread.Start(tag_index);
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // A report equal to the baseline, or further ahead than tags_tolerance,
                        // falls through to here, and the next receiver is tried after a 1 ms
                        // pause.
                        Thread.Sleep(1);
                    }
                    Thread.Sleep(1);
                }
            }
            #endregion
        }

        private void anl_cal_task(object obj)
        {
            // The cast throws unless obj is a boxed int.
            int tag_index = (int)obj;
            anl_cal_fun(tag_index);
        }

    }
}
