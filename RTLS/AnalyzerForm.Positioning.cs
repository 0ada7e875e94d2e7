/*
 * Turns the latest signal readings for one tag into a map position, draws the tag's icon and label
 * on one of five floor pictures, and publishes the result in the slave's input registers.
 * anl_cal_fun first moves itself onto the UI thread. Under _thisLock it then copies into nodeinfo
 * the readings whose sn matches update_sn, taking past_nodeinfo[0] before current_nodeinfo, and
 * notes the strongest receiver. That receiver's group fixes Selected_groupNum, and up to five of
 * the group's readings are ranked into Maxfive_rssipos and the leading rssi slots. The sample
 * count and the group's Group_posFun then pick one method: place the tag at one receiver,
 * interpolate between two, or cluster the pairwise results of premappoint3, func3, isbeeLine and
 * premappoint_centroid, read back from PxPoint, PyPoint and temp_CentroidX/Y, for three, four or
 * five receivers.
 */
namespace RTLS
{
    using LoggerCSharp;
    using RTLS.Properties;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class AnalyzerForm : Form
    {
        /// <summary>
        /// Recomputes tag t from the latest receiver readings, redraws its icon and label, and
        /// publishes the result in six input registers starting at 0x4ba + (t - 1) * 6. t is
        /// 1-based and must be at least 1. For t = 3 the block is 1222..1227. update_sn[t - 1] is
        /// replaced with keep_sn[t - 1] only when the method reaches its end. The no-receiver case
        /// and every early return leave it unchanged.
        /// </summary>
        private void anl_cal_fun(int t)
        {
            // Controls may only be changed on the thread that created the form. When this call
            // arrives from another thread, the else branch is skipped and the same tag number is
            // replayed through Invoke, so all of the work below always runs on the UI thread.
            if (base.InvokeRequired)
            {
                // Invoke is synchronous. The calling thread waits until the UI thread has finished
                // the whole update, including any early return, before this call returns.
                try
                {
                    // Re-runs the update on the UI thread. Any exception from Invoke is dropped,
                    // so that update is lost.
                    base.Invoke(new anl_cal_fun_delegate(this.anl_cal_fun), new object[] { t });
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Declared uint but set through a ushort cast of i + 1. It is later used as
                // routerinfo[maxRssiRouter - 1], so any nonzero value must be a valid receiver
                // number in routerinfo.
                uint maxRssiRouter = 0;
                // rankedRssi has two roles. During the receiver scan only slot 0 is used, on the
                // shifted scale of raw minus 0x100. After the group sort, slots 0..num4-1 are
                // overwritten with raw ranked readings, which is why the one-router rssiHold test
                // compares raw values.
                int[] rankedRssi = new int[5];
                // Swap temporaries for the group sort. routerSwap carries a Maxfive_rssipos entry
                // and is cast back to ushort when it is stored.
                int rssiSwap = 0;
                int routerSwap = 0;
                // num4 serves several counts in turn: the number of ranked receivers, the pair
                // counter and valid-candidate flag inside each triple, the upper-cluster size, and
                // finally the number of points that survive the Y window.
                int num4 = 0;
                // iconX and iconY are the icon's top-left corner and are used only by the
                // one-router method.
                int iconX = 0;
                int iconY = 0;
                // num9 and num10 hold the icon corner in the two-router method. In the three-,
                // four- and five-router methods they are reused for the average position of a
                // triple's three receivers, the reference that picks between the two cluster
                // means.
                int num9 = 0;
                int num10 = 0;
                // num11 and num12 first accumulate candidate sums and means. They end as the final
                // target point, which is clamped and then turned into an icon corner.
                int num11 = 0;
                int num12 = 0;
                // num13/num15 are the X/Y means of the upper cluster and num14/num16 those of the
                // lower one. num13 and num15 also serve as swap temporaries in the sorts, num16 is
                // also the two-router X result, and num17 is its Y.
                int num13 = 0;
                int num14 = 0;
                int num15 = 0;
                int num16 = 0;
                int num17 = 0;
                // A double used as an integer count. Every index built from it is cast to uint
                // first, so fractional halves are truncated.
                double keptPoints = 0.0;
                // num19 and num20 end as the displayed icon corner in the three-, four- and
                // five-router methods. In the four- and five-router methods num20 first counts the
                // discarded triples, and it is overwritten only after that count has been used.
                int num19 = 0;
                int num20 = 0;
                // Timestamp in the form yyyy/MM/dd HH:mm:ss, used only in log lines.
                string timestamp = DateTime.Now.ToString("yyyy") + "/" + DateTime.Now.ToString("MM") + @"/" + DateTime.Now.ToString("dd") + @" " + DateTime.Now.ToString("HH") + ":" + DateTime.Now.ToString("mm") + @":" + DateTime.Now.ToString("ss");
                // Reset on every call. When no strongest receiver is found, the shared
                // Selected_groupNum therefore reads 0 instead of the group picked for the
                // previously updated tag.
                Selected_groupNum = 0;
                // Register +1 gets the tag number and +5 gets update_sn. Registers +0, +2 and +3
                // are written only once a strongest receiver has been found.
                slave.DataStore.InputRegisters[0x4ba + ((t - 1) * 6) + 1] = (ushort)t;
                // A plain assignment, not an OR. Any method flag ORed into this register by the
                // previous call is cleared here and stays cleared unless a method sets it again.
                slave.DataStore.InputRegisters[0x4ba + ((t - 1) * 6) + 5] = update_sn[t - 1];
                // The grid cell shows update_sn in hex without padding, so 0x0A appears as A. The
                // labels below use two-digit X2 formatting instead.
                tagslist_sn["SN_r", t - 1].Value = update_sn[t - 1].ToString("X");
                // sampleCount counts receivers whose stored sn matches update_sn. It decides which
                // position method runs.
                sampleCount[t - 1] = 0;
                // The start value -256 equals a raw reading of 0 minus 0x100, and the test below
                // is strict. So a reading of 0 can never be chosen as strongest. Example: raw 200
                // is compared as -56.
                rankedRssi[0] = -256;
                // Every array indexed by i here must hold at least totalReceiver entries for this
                // tag. That covers the sn, rssi, power and alarm arrays of past_nodeinfo[0],
                // current_nodeinfo and nodeinfo.
                for (int i = 0; i < totalReceiver; i++)
                {
                    // past_nodeinfo[0] takes precedence over current_nodeinfo when both hold
                    // update_sn for receiver i. Receivers matching neither are zeroed, so stale
                    // readings never enter the sort.
                    if (update_sn[t - 1] == past_nodeinfo[0][t - 1].sn[i])
                    {
                        // With Monitor.Enter(object, ref bool), lockTaken becomes true only once
                        // the lock is actually held. The finally block therefore never releases a
                        // lock this thread does not own.
                        bool lockTaken = false;
                        try
                        {
                            // The lock is held per receiver while its four fields are copied, so
                            // they are read as one set with respect to other holders of _thisLock.
                            System.Threading.Monitor.Enter(this._thisLock, ref lockTaken);

                            // The KKK marker in the log identifies a reading copied from
                            // past_nodeinfo[0]. The other branch logs NNN.
                            this._Record.WriteLog("[" + i.ToString() + "]KKK" + update_sn[t - 1].ToString("X2") + ",p:" + past_nodeinfo[0][t - 1].sn[i].ToString("X2") + "\r\n");
                            // Shifting both sides by 0x100 keeps the order of raw readings.
                            // Because the test is strict, on equal readings the lower-numbered
                            // receiver, found first, stays the strongest.
                            if (((past_nodeinfo[0][t - 1].rssi[i] - 0x100) > rankedRssi[0]))
                            {
                                rankedRssi[0] = past_nodeinfo[0][t - 1].rssi[i] - 0x100;
                                // maxRssiRouter is the 1-based number of the strongest receiver so far.
                                maxRssiRouter = (ushort)(i + 1);
                            }
                            // Only nodeinfo, the working copy, is written. past_nodeinfo[0] and
                            // current_nodeinfo are only read, so the sort below never disturbs the
                            // source readings.
                            nodeinfo[t - 1].sn[i] = past_nodeinfo[0][t - 1].sn[i];
                            nodeinfo[t - 1].rssi[i] = past_nodeinfo[0][t - 1].rssi[i];
                            nodeinfo[t - 1].power[i] = past_nodeinfo[0][t - 1].power[i];
                            nodeinfo[t - 1].alarm[i] = past_nodeinfo[0][t - 1].alarm[i];
                            // Counted for every matching receiver, whether or not it belongs to
                            // the group chosen later. So the count, not the group size, decides
                            // which position method runs below.
                            sampleCount[t - 1]++;
                        }
                        finally
                        {
                            // Released in finally, so an exception from WriteLog or from an index
                            // does not leave _thisLock held for its other users.
                            if (lockTaken) System.Threading.Monitor.Exit(this._thisLock);
                        }
                    }
                    else if (update_sn[t - 1] == current_nodeinfo[t - 1].sn[i])
                    {
                        // Reached only when past_nodeinfo[0] does not hold update_sn for receiver
                        // i. It copies the same four fields from current_nodeinfo under the same
                        // lock.
                        bool lockTaken = false;
                        try
                        {
                            System.Threading.Monitor.Enter(this._thisLock, ref lockTaken);

                            this._Record.WriteLog("[" + i.ToString() + "]NNN" + update_sn[t - 1].ToString("X2") + ",p:" + past_nodeinfo[0][t - 1].sn[i].ToString("X2") + "\r\n");

                            // Both branches update the same rankedRssi[0] and maxRssiRouter. The
                            // strongest receiver is therefore chosen across the two sources in a
                            // single pass, whichever source each reading came from.
                            if (((current_nodeinfo[t - 1].rssi[i] - 0x100) > rankedRssi[0]))
                            {
                                rankedRssi[0] = current_nodeinfo[t - 1].rssi[i] - 0x100;
                                maxRssiRouter = (ushort)(i + 1);
                            }
                            nodeinfo[t - 1].sn[i] = current_nodeinfo[t - 1].sn[i];
                            nodeinfo[t - 1].rssi[i] = current_nodeinfo[t - 1].rssi[i];
                            nodeinfo[t - 1].power[i] = current_nodeinfo[t - 1].power[i];
                            nodeinfo[t - 1].alarm[i] = current_nodeinfo[t - 1].alarm[i];
                            sampleCount[t - 1]++;
                        }
                        finally
                        {
                            if (lockTaken) System.Threading.Monitor.Exit(this._thisLock);
                        }
                    }
                    else
                    {
                        // A group member that did not report this sn enters the group sort with
                        // rssi 0, and its sn, power and alarm read as 0 as well.
                        nodeinfo[t - 1].sn[i] = 0;
                        nodeinfo[t - 1].rssi[i] = 0;
                        nodeinfo[t - 1].power[i] = 0;
                        nodeinfo[t - 1].alarm[i] = 0;
                    }
                }
                // maxRssiRouter stays 0 when no receiver holds update_sn for this tag, or when every
                // matching reading is raw 0. Then only registers +1 and +5 and the grid cell have
                // been refreshed, and update_sn is not advanced.
                if (maxRssiRouter != 0)
                {
                    // fieldStartIndex is 0 from here on, so every + fieldStartIndex term below
                    // adds nothing.
                    fieldStartIndex = 0;
                    // groupNum is 1-based, and Selected_groupNum is the 0-based group index.
                    Selected_groupNum = routerinfo[maxRssiRouter - 1].groupNum - 1;
                    // maxRSSI_value is logged on the shifted scale, raw minus 0x100, as found in
                    // the scan.
                    this._Record.WriteLog(string.Format("---------maxRSSI_pos = {0}, maxRSSI_value={1}\r\n", maxRssiRouter, rankedRssi[0]));
                    this._Record.WriteLog(string.Format("---------Selected_groupNum = {0}\r\n", Selected_groupNum));
                    // Marks the start of a positioning run for tag t with the timestamp taken at
                    // the top of the call.
                    this._Record.WriteLog(string.Format("{0}, TID[{1}]----Update....\r\n", timestamp, t));
                    // Only T01..T04 set register +0. Any other type leaves it unchanged.
                    switch (TagsList["Type_r", t - 1].Value.ToString())
                    {
                        // The Type_r cell text must match these strings exactly, including case,
                        // to set register +0.
                        case "T01":
                            slave.DataStore.InputRegisters[0x4ba + ((t - 1) * 6)] = 1;
                            break;

                        case "T02":
                            slave.DataStore.InputRegisters[0x4ba + ((t - 1) * 6)] = 2;
                            break;

                        case "T03":
                            slave.DataStore.InputRegisters[0x4ba + ((t - 1) * 6)] = 3;
                            break;

                        case "T04":
                            slave.DataStore.InputRegisters[0x4ba + ((t - 1) * 6)] = 4;
                            break;
                    }

                    // Maxfive_rssipos starts as the group's router list in configured order and is
                    // reordered by the sort below.
                    for (int j = 0; j < groupinfo[Selected_groupNum].size; j++)
                    {
                        // groupOfRouter holds 1-based receiver numbers, as the - 1 on every lookup
                        // through it shows. Only the first size entries of Maxfive_rssipos[t - 1]
                        // are written here.
                        Maxfive_rssipos[t - 1][j] = groupinfo[Selected_groupNum].groupOfRouter[j];
                    }
                    this._Record.WriteLog("-----------------p 2-----------\r\n");
                    // size is the group's receiver count. It bounds both the copy above and the
                    // inner loop of the sort, and it caps num4 below.
                    this._Record.WriteLog(string.Format("Selected_groupNum={0}, Selected_groupSize={1}\r\n", Selected_groupNum, groupinfo[Selected_groupNum].size));
                    rssiSwap = 0;
                    routerSwap = 0;
                    // num4 becomes min(sampleCount, 5, group size), the number of ranked
                    // receivers. Example: 7 samples in a group of 4 gives 4.
                    num4 = sampleCount[t - 1];
                    this._Record.WriteLog(string.Format("-----sampleCount={0}!!------\r\n", sampleCount[t - 1]));
                    if (sampleCount[t - 1] >= 5)
                    {
                        num4 = 5;
                    }
                    if (num4 > groupinfo[Selected_groupNum].size)
                    {
                        num4 = groupinfo[Selected_groupNum].size;
                    }

                    // Partial selection sort over the group that fixes only the first num4
                    // positions. It swaps rssi values between the group's receiver slots in
                    // nodeinfo and swaps Maxfive_rssipos in step. Afterwards the slot of
                    // groupOfRouter[i] holds the i-th strongest value, and Maxfive_rssipos[i]
                    // names the receiver it came from. sn, power and alarm are not moved. Because
                    // the test is >=, a tie moves the later receiver forward.
                    for (int i = 0; i < num4; i++)
                    {
                        // j runs over the whole group, not just the first num4 positions. The
                        // strongest remaining reading anywhere in the group is therefore pulled
                        // into each fixed position.
                        for (int j = i + 1; j < groupinfo[Selected_groupNum].size; j++)
                        {
                            // Example: group 3, 1, 2 with readings 150, 200, 180 and num4 2. Pass
                            // 0 swaps 200 forward, giving Maxfive_rssipos 1, 3, 2. Pass 1 swaps
                            // 180 ahead of 150, giving 1, 2, 3 and ranked readings 200, 180.
                            if ((nodeinfo[t - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[j] - 1] >= nodeinfo[t - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[i] - 1]))
                            {
                                rssiSwap = nodeinfo[t - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[i] - 1];
                                nodeinfo[t - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[i] - 1] = nodeinfo[t - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[j] - 1];
                                nodeinfo[t - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[j] - 1] = rssiSwap;
                                routerSwap = Maxfive_rssipos[t - 1][i];
                                Maxfive_rssipos[t - 1][i] = Maxfive_rssipos[t - 1][j];
                                Maxfive_rssipos[t - 1][j] = (ushort)routerSwap;
                            }
                        }
                        // Logs each fixed rank on the shifted scale next to the receiver number it
                        // came from.
                        this._Record.WriteLog(string.Concat(new object[] { "---------rssi sort[", i, "]: ", nodeinfo[t - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[i] - 1] - 0x100, ", Router:", Maxfive_rssipos[t - 1][i], "\r\n" }));
                    }
                    // rankedRssi has five slots, which the cap of 5 above keeps within range.
                    for (int i = 0; i < num4; i++)
                    {
                        // Continuing the sort example, rankedRssi becomes 200, 180. These values
                        // are read from the slots of receivers 3 and 1, the group's first two
                        // listed receivers.
                        rankedRssi[i] = nodeinfo[t - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[i] - 1];
                    }
                    // Copies the ranked values into rssi slots 0..num4-1, where the intersection
                    // code reads them (plus fieldStartIndex, which is 0 here). This overwrites the
                    // tag's readings for receivers 1..num4 until the next call rebuilds nodeinfo
                    // from past_nodeinfo and current_nodeinfo.
                    for (int k = 0; k < num4; k++)
                    {
                        nodeinfo[t - 1].rssi[k] = rankedRssi[k];
                    }

                    // Branch order matters. Two samples always take the two-router method, even
                    // when Group_posFun is 2. Group_posFun 0 or 1 forces the one- or two-router
                    // method whatever the count. A count of 3 or more with any other Group_posFun
                    // value matches no branch, draws nothing and still advances update_sn.
                    if ((sampleCount[t - 1] == 1) || (Group_posFun[Selected_groupNum] == 0))
                    {
                        // Debug1_4 gates the whole one-, two- and three-router methods, not only
                        // their logging. The four- and five-router methods run regardless of it.
                        if (Debug1_4)
                        {
                            this._Record.WriteLog("-----------1 Router method!------------\r\n");

                            // rankedRssi[0] now holds the raw strongest value, not the value minus
                            // 0x100 found in the scan, so rssiHold is compared on the raw scale.
                            // An rssiHold of 0 disables the test. When the test fails nothing is
                            // drawn, but update_sn still advances.
                            if (routerinfo[Maxfive_rssipos[t - 1][0] - 1].rssiHold == 0 || (rankedRssi[0] > routerinfo[Maxfive_rssipos[t - 1][0] - 1].rssiHold))
                            {
                                // Only the one- and two-router methods clear TolerantCount. Here
                                // it is cleared only after the rssiHold test passes.
                                TolerantCount[t - 1] = 0;
                                this._Record.WriteLog("-----------GoGo1!------------\r\n");
                                // The icon PictureBox is created once per tag and reused on later
                                // calls. Its Location therefore carries over, so the move_bound
                                // smoothing in the larger methods can read it back.
                                if (this.peoArray[t - 1] == null)
                                {
                                    this.peoArray[t - 1] = new PictureBox();
                                }
                                // The method flag is ORed onto register +5, which already holds
                                // update_sn from the top of the method. The flags are 0x100 for
                                // one receiver, 0x200 for two, 0x300 for three, 0x400 for four and
                                // 0x500 for five.
                                slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 5)] = (ushort)(slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 5)] | 0x100);
                                // Logs the icon corner, which is the strongest receiver's Px/Py
                                // entry plus 37 (50 - 13).
                                this._Record.WriteLog(timestamp + ", Tag No." + t + "<" + Maxfive_rssipos[t - 1][0].ToString() + "-->:( " + (Px[Maxfive_rssipos[t - 1][0] - 1] + 50 - 13) + ", " + (Py[Maxfive_rssipos[t - 1][0] - 1] + 50 - 13) + " )\r\n");
                                this._Record.WriteLog("(------case 1_points:(" + (Px[Maxfive_rssipos[t - 1][0] - 1] + 50 - 13) + ", " + (Py[Maxfive_rssipos[t - 1][0] - 1] + 50 - 13) + " )\r\n");
                                // Icon priority runs from the focused tag, to an alarm, to a
                                // LowPowerCount of 10 or more, and finally to the normal icon.
                                if (focusIndex != 0 && focusIndex == t)
                                {
                                    this.peoArray[t - 1].Image = Resources.people_p;
                                }
                                else if (alarmStatus[t - 1])
                                {
                                    this.peoArray[t - 1].Image = Resources.people_r;
                                }
                                else if (LowPowerCount[t - 1] >= 10)
                                {
                                    this.peoArray[t - 1].Image = Resources.people_y;
                                }
                                else
                                {
                                    this.peoArray[t - 1].Image = Resources.people_b;
                                }
                                SetPictureBoxTransparent(peoArray[t - 1], peoArray[t - 1].Image);
                                // The same offsets appear in every method. Adding 50 turns a Px/Py
                                // entry into a point, and subtracting 13 turns a point into the
                                // icon's top-left corner.
                                iconX = Px[Maxfive_rssipos[t - 1][0] - 1] + 50 - 13;
                                iconY = Py[Maxfive_rssipos[t - 1][0] - 1] + 50 - 13;
                                // Registers get iconX + 13, i.e. the Px/Py entry plus 50. Example:
                                // an entry of 200 puts the icon at 237 and the register at 250.
                                // The ushort cast keeps the low 16 bits, so a negative value wraps
                                // to a large number.
                                slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 2)] = (ushort)(iconX + 13);
                                slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 3)] = (ushort)(iconY + 13);
                                this.peoArray[t - 1].Location = new Point(iconX, iconY);
                                this.peoArray[t - 1].SizeMode = PictureBoxSizeMode.AutoSize;

                                if (!calendar_main_panel.Visible)
                                {
                                    // The floor map comes from P_Layers of the group's first
                                    // listed router, groupOfRouter[0], which the sort does not
                                    // reorder. Values 0..4 select pictureBox1..5, and any other
                                    // value leaves the icon where it was. Adding a control to
                                    // another Controls collection removes it from its previous
                                    // parent, so a tag that changes floors keeps a single icon.
                                    // The icon is attached only while calendar_main_panel is
                                    // hidden, but the label is reparented either way.
                                    switch (P_Layers[groupinfo[Selected_groupNum].groupOfRouter[0] - 1])
                                    {
                                        case 0:
                                            pictureBox1.Controls.Add(this.peoArray[t - 1]);
                                            break;
                                        case 1:
                                            pictureBox2.Controls.Add(this.peoArray[t - 1]);
                                            break;
                                        case 2:
                                            pictureBox3.Controls.Add(this.peoArray[t - 1]);
                                            break;
                                        case 3:
                                            pictureBox4.Controls.Add(this.peoArray[t - 1]);
                                            break;
                                        case 4:
                                            pictureBox5.Controls.Add(this.peoArray[t - 1]);
                                            break;
                                    }
                                    // Raises the icon above controls added to the same floor
                                    // picture earlier, such as other tags' icons.
                                    peoArray[t - 1].BringToFront();
                                }
                                // The label sits 5 pixels left of the icon's top-left corner and
                                // 30 pixels below it.
                                peoLabel[t - 1].Location = new Point(iconX - 5, iconY + 30);
                                // Size, name, colour and parent are all reassigned on every draw.
                                // Changes made to the label elsewhere therefore last only until
                                // the tag's next update.
                                peoLabel[t - 1].Size = new Size(130, 15);
                                // update_sn here is still the value this call matched against. It
                                // becomes keep_sn only at the end of the method.
                                peoLabel[t - 1].Text = TagsList["Descrption_r", t - 1].Value.ToString() + "," + update_sn[t - 1].ToString("X2");
                                peoLabel[t - 1].Name = "people_lab" + t.ToString();
                                peoLabel[t - 1].BackColor = Color.YellowGreen;
                                // The label's parent comes from the same P_Layers entry as the
                                // icon. Both therefore end up on one floor picture whenever the
                                // calendar panel is hidden.
                                switch (P_Layers[groupinfo[Selected_groupNum].groupOfRouter[0] - 1])
                                {
                                    case 0:
                                        peoLabel[t - 1].Parent = pictureBox1;
                                        break;
                                    case 1:
                                        peoLabel[t - 1].Parent = pictureBox2;
                                        break;
                                    case 2:
                                        peoLabel[t - 1].Parent = pictureBox3;
                                        break;
                                    case 3:
                                        peoLabel[t - 1].Parent = pictureBox4;
                                        break;
                                    case 4:
                                        peoLabel[t - 1].Parent = pictureBox5;
                                        break;
                                }

                                // Raised after the icon, so the label draws on top wherever the
                                // two overlap.
                                peoLabel[t - 1].BringToFront();
                            }
                        }
                    }
                    else if (sampleCount[t - 1] == 2 || (Group_posFun[Selected_groupNum] == 1))
                    {
                        if (Debug1_4)
                        {
                            this._Record.WriteLog("-----------2 Routers method!------------\r\n");
                            // Cleared before any check, unlike the one-router method, which clears
                            // it only after its rssiHold test passes.
                            TolerantCount[t - 1] = 0;
                            // index and indexb are the 0-based receivers with the strongest and
                            // second-strongest readings.
                            int index = Maxfive_rssipos[t - 1][0] - 1;
                            int indexb = Maxfive_rssipos[t - 1][1] - 1;
                            // aa and bb are the strongest and second-strongest readings (ranks 0
                            // and 1 after the sort above), as negative levels scaled by leveld.
                            double aa = (nodeinfo[t - 1].rssi[0] - 256) / leveld;
                            double bb = (nodeinfo[t - 1].rssi[1] - 256) / leveld;

                            // factorA is bb^powvalue / (aa^powvalue + bb^powvalue) rounded to one
                            // decimal, and factorB is its complement, so the two sum to about 1.
                            // The point starts at the smaller of the two coordinates, moves by the
                            // matching share of the gap, and then adds 50. Example: factorB 0.7
                            // with Px 100 at index and 300 at indexb takes the else branch. That
                            // gives (300 - 100) * 0.7 + 100 + 50 = 290.
                            double factorA = Math.Round(Math.Pow(bb, powvalue) / (Math.Pow(aa, powvalue) + Math.Pow(bb, powvalue)), 1);
                            double factorB = Math.Round(Math.Pow(aa, powvalue) / (Math.Pow(aa, powvalue) + Math.Pow(bb, powvalue)), 1);
                            // Example for this branch: Px 300 at index, 100 at indexb and factorA
                            // 0.3 give (300 - 100) * 0.3 + 100 + 50 = 210. The int cast truncates
                            // the product before the offsets are added.
                            if (Px[index] > Px[indexb])
                            {
                                num16 = ((int)((Px[index] - Px[indexb]) * factorA)) + Px[indexb] + 50;
                            }
                            else
                            {
                                num16 = ((int)((Px[indexb] - Px[index]) * factorB)) + Px[index] + 50;
                            }

                            // Y is interpolated on its own by the same rule. X and Y may use
                            // different factors, depending on which receiver has the larger
                            // coordinate on each axis.
                            if (Py[index] > Py[indexb])
                            {
                                num17 = ((int)((Py[index] - Py[indexb]) * factorA)) + Py[indexb] + 50;
                            }
                            else
                            {
                                num17 = ((int)((Py[indexb] - Py[index]) * factorB)) + Py[index] + 50;
                            }

                            if (this.peoArray[t - 1] == null)
                            {
                                this.peoArray[t - 1] = new PictureBox();
                            }
                            slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 5)] = (ushort)(slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 5)] | 0x200);
                            // This log entry ends without a line break, so the next entry
                            // continues on the same line.
                            this._Record.WriteLog(timestamp + ", Tag No." + t + @"<"
                                + Maxfive_rssipos[t - 1][0].ToString() + Maxfive_rssipos[t - 1][1].ToString() + @"->:"
                                );
                            this._Record.WriteLog("(------case 2_points:(" + (num16 - 13) + ", " + (num17 - 13) + " )\r\n");
                            if (focusIndex != 0 && focusIndex == t)
                            {
                                this.peoArray[t - 1].Image = Resources.people_p;
                            }
                            else if (alarmStatus[t - 1])
                            {
                                this.peoArray[t - 1].Image = Resources.people_r;
                            }
                            else if (LowPowerCount[t - 1] >= 10)
                            {
                                this.peoArray[t - 1].Image = Resources.people_y;
                            }
                            else
                            {
                                this.peoArray[t - 1].Image = Resources.people_b;
                            }
                            SetPictureBoxTransparent(peoArray[t - 1], peoArray[t - 1].Image);
                            // Converts the interpolated point to an icon corner. The registers add
                            // the 13 back, so they hold num16 and num17 exactly.
                            num9 = num16 - 13;
                            num10 = num17 - 13;
                            // This method writes the interpolated point directly, with no
                            // move_bound smoothing.
                            slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 2)] = (ushort)(num9 + 13);
                            slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 3)] = (ushort)(num10 + 13);
                            this.peoArray[t - 1].Location = new Point(num9, num10);
                            this.peoArray[t - 1].SizeMode = PictureBoxSizeMode.AutoSize;
                            // As in the one-router method, the icon is attached to a floor picture
                            // only while calendar_main_panel is hidden. Its location and size mode
                            // are set either way.
                            if (!calendar_main_panel.Visible)
                            {
                                switch (P_Layers[groupinfo[Selected_groupNum].groupOfRouter[0] - 1])
                                {
                                    case 0:
                                        pictureBox1.Controls.Add(this.peoArray[t - 1]);
                                        break;
                                    case 1:
                                        pictureBox2.Controls.Add(this.peoArray[t - 1]);
                                        break;
                                    case 2:
                                        pictureBox3.Controls.Add(this.peoArray[t - 1]);
                                        break;
                                    case 3:
                                        pictureBox4.Controls.Add(this.peoArray[t - 1]);
                                        break;
                                    case 4:
                                        pictureBox5.Controls.Add(this.peoArray[t - 1]);
                                        break;
                                }
                                peoArray[t - 1].BringToFront();
                            }
                            peoLabel[t - 1].Location = new Point(num9 - 5, num10 + 30);
                            peoLabel[t - 1].Size = new Size(130, 15);
                            // Same label text as the one-router method: the description, then
                            // update_sn in two-digit hex.
                            peoLabel[t - 1].Text = TagsList["Descrption_r", t - 1].Value.ToString() + "," + update_sn[t - 1].ToString("X2");
                            peoLabel[t - 1].Name = "people_lab" + t.ToString();
                            peoLabel[t - 1].BackColor = Color.YellowGreen;
                            switch (P_Layers[groupinfo[Selected_groupNum].groupOfRouter[0] - 1])
                            {
                                case 0:
                                    peoLabel[t - 1].Parent = pictureBox1;
                                    break;
                                case 1:
                                    peoLabel[t - 1].Parent = pictureBox2;
                                    break;
                                case 2:
                                    peoLabel[t - 1].Parent = pictureBox3;
                                    break;
                                case 3:
                                    peoLabel[t - 1].Parent = pictureBox4;
                                    break;
                                case 4:
                                    peoLabel[t - 1].Parent = pictureBox5;
                                    break;
                            }

                            peoLabel[t - 1].BringToFront();
                        }
                    }
                    else if ((((sampleCount[t - 1] == 3)) && (Group_posFun[Selected_groupNum] == 2)))
                    {
                        if (Debug1_4)
                        {
                            // num11 and num12 are cleared here and again before the candidate
                            // walk, because they serve as running sums there.
                            num11 = 0;
                            num12 = 0;
                            this._Record.WriteLog("-----------3 Routers method!------------\r\n");
                            // Runs premappoint3 on the first three pairs of alg_table1, passing 3
                            // as the last argument, before isbeeLine is called or any intersection
                            // is taken.
                            for (uint j = 0; j < 3; j++)
                            {
                                premappoint3((uint)t, j, alg_table1[j][0], alg_table1[j][1], 3);
                            }

                            // If the three receivers of alg_table5[0] test as collinear, the point
                            // is the midpoint of two centroids and the intersection clustering is
                            // skipped.
                            if (isbeeLine((uint)t, alg_table5[0], 5))
                            {
                                this._Record.WriteLog("-------isbeeLine!!!!!-----\r\n");
                                // Only the first two entries of alg_table3[0] get a centroid here,
                                // matching the two-entry average just below.
                                for (uint j = 0; j < 2; j++)
                                {
                                    premappoint_centroid((uint)t, j, alg_table3[0][j], 3);
                                }
                                // The cast to int truncates the midpoint toward zero.
                                PxPoint[t - 1][0] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2);
                                PyPoint[t - 1][0] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2);
                            }
                            else
                            {
                                num4 = 0;
                                // The three pairs of alg_table3[0] fill candidate slots 0-1, 2-3
                                // and 4-5, two per pair at num4 * 2.
                                for (uint i = 0; i < 2; i++)
                                {
                                    for (uint j = i + 1; j < 3; j++)
                                    {
                                        func3(0, (uint)t, (uint)(num4 * 2), alg_table3[0][i], alg_table3[0][j]);
                                        this._Record.WriteLog("(" + PxPoint[t - 1][(num4 * 2)] + ", " + PyPoint[t - 1][(num4 * 2)] + "), (" + PxPoint[t - 1][(num4 * 2) + 1] + ", " + PyPoint[t - 1][(num4 * 2) + 1] + ")\r\n");
                                        // After both loops num4 is 3. The pairs visited are (0,
                                        // 1), (0, 2) and (1, 2) of alg_table3[0].
                                        num4++;
                                    }
                                }
                                num11 = 0;
                                num12 = 0;
                                num4 = 6;
                                // Walks the six candidates in order. The first invalid one
                                // triggers a fallback and ends the walk. The sums then hold only
                                // the candidates before it, and they are not used.
                                for (uint j = 0; j < 6; j++)
                                {
                                    // A coordinate at or below -999999 counts as no candidate. One
                                    // such value abandons clustering for this triple.
                                    if (PxPoint[t - 1][j] <= -999999 || PyPoint[t - 1][j] <= -999999)
                                    {
                                        // The raw reading minus 256 is tested against -38.
                                        // Example: raw 210 gives -46, so the centroid fallback is
                                        // used. Raw 220 gives -36, so the point is placed at the
                                        // strongest receiver.
                                        if (nodeinfo[t - 1].rssi[alg_table3[0][0] + fieldStartIndex - 1] - 256 < -38)
                                        {
                                            for (uint i = 0; i < 3; i++)
                                            {
                                                premappoint_centroid((uint)t, i, alg_table3[0][i], 3);
                                            }
                                            // Only temp_CentroidX/Y entries [0] and [1] enter this
                                            // average.
                                            PxPoint[t - 1][0] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2);
                                            PyPoint[t - 1][0] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2);
                                            num4 = 0;
                                            this._Record.WriteLog("------------fill point-----------(" + PxPoint[t - 1][0] + ", " + PyPoint[t - 1][0] + ")\r\n");
                                        }
                                        else
                                        {
                                            // Maxfive_rssipos[fieldStartIndex] is the strongest
                                            // receiver after the sort, because fieldStartIndex is
                                            // 0.
                                            PxPoint[t - 1][0] = Px[Maxfive_rssipos[t - 1][fieldStartIndex] - 1] + 50;
                                            PyPoint[t - 1][0] = Py[Maxfive_rssipos[t - 1][fieldStartIndex] - 1] + 50;
                                            num4 = 0;

                                            this._Record.WriteLog(@"Maxfive_rssipos[" + (t - 1) + "][0]:" + (Maxfive_rssipos[t - 1][fieldStartIndex] - 1) + "\r\n");
                                            this._Record.WriteLog("------------fill R point-----------(" + PxPoint[t - 1][0] + ", " + PyPoint[t - 1][0] + ")\r\n");
                                        }
                                        // Leaves the walk after the first invalid candidate,
                                        // whichever fallback ran.
                                        break;
                                    }
                                    else
                                    {
                                        num11 += PxPoint[t - 1][j];
                                        num12 += PyPoint[t - 1][j];
                                    }
                                }
                                // num4 is still 6 only when all six candidates were valid. Either
                                // fallback sets it to 0, which skips the clustering.
                                if (num4 == 6)
                                {
                                    // Integer division truncates the mean. Example: X values
                                    // summing to 1003 give a mean of 167.
                                    num11 /= num4;
                                    num12 /= num4;

                                    num13 = 0;
                                    num15 = 0;
                                    num14 = 0;
                                    num16 = 0;
                                    num4 = 0;
                                    for (uint i = 0; i < 6; i++)
                                    {
                                        // Splits the six candidates at their mean X into an upper
                                        // group (>= mean) and the rest. num4 counts the upper
                                        // group.
                                        if (PxPoint[t - 1][i] >= num11)
                                        {
                                            // Example: X values 10, 20, 30, 40, 50, 60 have mean
                                            // 35. The upper group 40, 50, 60 has mean 50, and the
                                            // lower group 10, 20, 30 has mean 20.
                                            num13 += PxPoint[t - 1][i];
                                            num15 += PyPoint[t - 1][i];
                                            num4++;
                                        }
                                        else
                                        {
                                            num14 += PxPoint[t - 1][i];
                                            num16 += PyPoint[t - 1][i];
                                        }
                                    }
                                    // The largest of the six X values is never below their mean,
                                    // so the upper group has at least one member and num4 here is
                                    // never 0.
                                    num13 /= num4;
                                    num15 /= num4;
                                    // The lower group holds the other 6 - num4 candidates, none
                                    // when every X equals the mean.
                                    num14 /= Math.Max(6 - num4, 1);
                                    num16 /= Math.Max(6 - num4, 1);

                                    string flag_thr = "=";
                                    for (uint i = 0; i < 6; i++)
                                    {
                                        // There is no break here, so the last match sets flag_thr.
                                        // Only whether it stays "=" matters.
                                        if ((num13 <= PxPoint[t - 1][i] + 5 && num13 >= PxPoint[t - 1][i] - 5))
                                        {
                                            flag_thr = "-";
                                        }
                                        else if ((num14 <= PxPoint[t - 1][i] + 5 && num14 >= PxPoint[t - 1][i] - 5))
                                        {
                                            flag_thr = "*";
                                        }
                                    }

                                    // The triple is kept only if some candidate X lies within 5 of
                                    // one of the two cluster means. Otherwise the method returns
                                    // here without drawing and without advancing update_sn.
                                    if (flag_thr == "=")
                                    {
                                        // Only the log line depends on Debug. The return happens
                                        // either way.
                                        if (Debug)
                                        {
                                            this._Record.WriteLog("-----------fault[-]:Discrete-------------------\r\n");
                                        }
                                        return;
                                    }

                                    // Maps alg_table5[0]'s three 1-based ranks through
                                    // Maxfive_rssipos to receiver numbers and averages their Px
                                    // entries with integer division. No 50 is added here, unlike
                                    // in the five-router method.
                                    num9 = (Px[Maxfive_rssipos[t - 1][alg_table5[0][0] + fieldStartIndex - 1] - 1]
                                        + Px[Maxfive_rssipos[t - 1][alg_table5[0][1] + fieldStartIndex - 1] - 1]
                                        + Px[Maxfive_rssipos[t - 1][alg_table5[0][2] + fieldStartIndex - 1] - 1]) / 3;

                                    num10 = (Py[Maxfive_rssipos[t - 1][alg_table5[0][0] + fieldStartIndex - 1] - 1]
                                        + Py[Maxfive_rssipos[t - 1][alg_table5[0][1] + fieldStartIndex - 1] - 1]
                                        + Py[Maxfive_rssipos[t - 1][alg_table5[0][2] + fieldStartIndex - 1] - 1]) / 3;

                                    // Of the two cluster means, keeps the one nearer (num9,
                                    // num10), the centroid of the triple's three receivers.
                                    if (Math.Sqrt(Math.Pow((double)(num9 - num13), 2) + Math.Pow((double)(num10 - num15), 2)) > Math.Sqrt(Math.Pow((double)(num9 - num14), 2) + Math.Pow((double)(num10 - num16), 2)))
                                    {
                                        // The lower mean is taken only when the upper one is
                                        // strictly farther, so a tie keeps the upper mean.
                                        PxPoint[t - 1][0] = num14;
                                        PyPoint[t - 1][0] = num16;
                                    }
                                    else
                                    {
                                        PxPoint[t - 1][0] = num13;
                                        PyPoint[t - 1][0] = num15;
                                    }

                                    if (Debug)
                                    {
                                        this._Record.WriteLog("-----------thr Temp:(" + PxPoint[t - 1][0] + ", " + PyPoint[t - 1][0] + ")-------------------\r\n");
                                    }
                                }
                                if (Debug)
                                {
                                    this._Record.WriteLog("------invalidCount:" + num20 + "\r\n");
                                }
                            }

                            // Every path above leaves its result in slot 0, the only slot read
                            // from here on.
                            num11 = PxPoint[t - 1][0];
                            num12 = PyPoint[t - 1][0];

                            this._Record.WriteLog("------case 3_points:(" + num11 + ", " + num12 + ")\r\n");
                            // Returns without drawing or advancing update_sn only when X is
                            // exactly the -999999 marker.
                            if (num11 == -999999)
                            {
                                return;
                            }

                            //畫面模式:移動邊界限制
                            if (num11 < minPx)
                            {
                                // Each axis is clamped on its own. Example: with minPx 0 and MaxPx
                                // 800, -20 becomes 0 and 900 becomes 800.
                                num11 = minPx;
                            }
                            if (num11 > MaxPx)
                            {
                                num11 = MaxPx;
                            }
                            if (num12 < minPy)
                            {
                                num12 = minPy;
                            }
                            if (num12 > MaxPy)
                            {
                                num12 = MaxPy;
                            }

                            if (this.peoArray[t - 1] == null)
                            {
                                this.peoArray[t - 1] = new PictureBox();
                            }
                            slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 5)] = (ushort)(slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 5)] | 0x300);

                            if (focusIndex != 0 && focusIndex == t)
                            {
                                this.peoArray[t - 1].Image = Resources.people_p;
                            }
                            else if (alarmStatus[t - 1])
                            {
                                this.peoArray[t - 1].Image = Resources.people_r;
                            }
                            else if (LowPowerCount[t - 1] >= 10)
                            {
                                this.peoArray[t - 1].Image = Resources.people_y;
                            }
                            else
                            {
                                this.peoArray[t - 1].Image = Resources.people_b;
                            }
                            SetPictureBoxTransparent(peoArray[t - 1], peoArray[t - 1].Image);

                            //畫面顯示:提高畫面更新率，可較順暢一些
                            if (move_bound != 0)
                            {
                                // The icon only steps toward the target under three conditions.
                                // Its current location must be nonzero on both axes and differ
                                // from num11/num12 on either axis. The jump to (num11 - 13, num12 -
                                // 13) must also exceed move_bound. In that case the icon moves
                                // just move_bound pixels along the line to the target. Example:
                                // icon at (100, 100), target (400, 500), move_bound 50. The offset
                                // (300, 400) has length 500 and is scaled by 50/500, giving (130,
                                // 140). The distance is then above move_bound, so it is never zero
                                // in the division.
                                if ((peoArray[t - 1].Location.X != 0 && peoArray[t - 1].Location.Y != 0)
                                    && (peoArray[t - 1].Location.X != num11 || peoArray[t - 1].Location.Y != num12)
                                    && (move_bound < Math.Sqrt(Math.Pow((double)(num11 - 13 - peoArray[t - 1].Location.X), 2) + Math.Pow((double)(num12 - 13 - peoArray[t - 1].Location.Y), 2)))
                                   )
                                {
                                    // The int cast truncates each axis step, so the actual move
                                    // can be slightly shorter than move_bound.
                                    num19 = peoArray[t - 1].Location.X + (int)((num11 - 13 - peoArray[t - 1].Location.X) * move_bound / Math.Sqrt(Math.Pow((double)(num11 - 13 - peoArray[t - 1].Location.X), 2) + Math.Pow((double)(num12 - 13 - peoArray[t - 1].Location.Y), 2)));
                                    num20 = peoArray[t - 1].Location.Y + (int)((num12 - 13 - peoArray[t - 1].Location.Y) * move_bound / Math.Sqrt(Math.Pow((double)(num11 - 13 - peoArray[t - 1].Location.X), 2) + Math.Pow((double)(num12 - 13 - peoArray[t - 1].Location.Y), 2)));
                                }
                                else
                                {
                                    // Taken whenever any of the three conditions above fails. A
                                    // first placement or a short move therefore jumps straight to
                                    // the target corner.
                                    num19 = (num11 - 13);
                                    num20 = (num12 - 13);
                                }
                            }
                            else
                            {
                                // A move_bound of 0 turns the smoothing off, so the icon always
                                // goes straight to the target corner.
                                num19 = (num11 - 13);
                                num20 = (num12 - 13);
                            }


                            // Registers carry the displayed icon position plus 13. After a
                            // smoothed step they hold the intermediate point, not the computed
                            // target.
                            slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 2)] = (ushort)(num19 + 13);
                            slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 3)] = (ushort)(num20 + 13);
                            // This Location is what the next call's smoothing reads back as the
                            // icon's current position.
                            this.peoArray[t - 1].Location = new Point(num19, num20);
                            this.peoArray[t - 1].SizeMode = PictureBoxSizeMode.AutoSize;
                            if (!calendar_main_panel.Visible)
                            {

                                switch (P_Layers[groupinfo[Selected_groupNum].groupOfRouter[0] - 1])
                                {
                                    case 0:
                                        pictureBox1.Controls.Add(this.peoArray[t - 1]);
                                        break;
                                    case 1:
                                        pictureBox2.Controls.Add(this.peoArray[t - 1]);
                                        break;
                                    case 2:
                                        pictureBox3.Controls.Add(this.peoArray[t - 1]);
                                        break;
                                    case 3:
                                        pictureBox4.Controls.Add(this.peoArray[t - 1]);
                                        break;
                                    case 4:
                                        pictureBox5.Controls.Add(this.peoArray[t - 1]);
                                        break;
                                }
                                peoArray[t - 1].BringToFront();
                            }

                            // The label follows the displayed corner, so during a smoothed step it
                            // sits at the intermediate point, not at the computed target.
                            peoLabel[t - 1].Location = new Point(num19 - 5, num20 + 30 );
                            peoLabel[t - 1].Size = new Size(130, 15);
                            // The label shows update_sn in two-digit hex, the same value as
                            // register +5 without its method flag.
                            peoLabel[t - 1].Text = TagsList["Descrption_r", t - 1].Value.ToString() + "," + update_sn[t - 1].ToString("X2");
                            peoLabel[t - 1].Name = "people_lab" + t.ToString();
                            peoLabel[t - 1].BackColor = Color.YellowGreen;
                            switch (P_Layers[groupinfo[Selected_groupNum].groupOfRouter[0] - 1])
                            {
                                case 0:
                                    peoLabel[t - 1].Parent = pictureBox1;
                                    break;
                                case 1:
                                    peoLabel[t - 1].Parent = pictureBox2;
                                    break;
                                case 2:
                                    peoLabel[t - 1].Parent = pictureBox3;
                                    break;
                                case 3:
                                    peoLabel[t - 1].Parent = pictureBox4;
                                    break;
                                case 4:
                                    peoLabel[t - 1].Parent = pictureBox5;
                                    break;
                            }

                            peoLabel[t - 1].BringToFront();
                        }
                    }
                    else if (((sampleCount[t - 1] == 4) && (Group_posFun[Selected_groupNum] == 2)))
                    {
                        // Debug gates only this method's logging. The positioning itself always
                        // runs.
                        if (Debug)
                        {
                            this._Record.WriteLog("-----------4 Routers method!------------\r\n");
                        }
                        num11 = 0;
                        num12 = 0;
                        // Four receivers give six pairs (alg_table1 rows 0..5) and four triples (j
                        // = 0..3). Triple j keeps its six candidates in slots j * 6 .. j * 6 + 5
                        // and its result in slot j * 6.
                        for (uint j = 0; j < 6; j++)
                        {
                            // Runs premappoint3 on all six pairs of alg_table1, passing 4 as the
                            // last argument.
                            premappoint3((uint)t, j, alg_table1[j][0], alg_table1[j][1], 4);
                        }

                        // keptPoints counts triples that are not discarded. Here it is only logged, and
                        // it is reset before the filtering below.
                        keptPoints = 4;
                        // num20 counts the discarded triples, whose results the X ordering puts
                        // first, so the reference index below is the middle of the others: 4 / 2
                        // when none is discarded.
                        num20 = 0;

                        // Each triple j goes through the same steps as the single triple of the
                        // three-router method. The difference is that a triple failing the
                        // flag_thr check is marked and the loop continues, instead of the call
                        // returning.
                        for (uint j = 0; j < 4; j++)
                        {
                            // Triple j uses alg_table5[j] for isbeeLine and the receiver average.
                            // It uses alg_table3[j] for the centroids, the intersections and the
                            // rssi threshold.
                            if (isbeeLine((uint)t, alg_table5[j], 5))
                            {
                                for (uint i = 0; i < 2; i++)
                                {
                                    premappoint_centroid((uint)t, i, alg_table3[j][i], 4);
                                }
                                PxPoint[t - 1][(j * 6)] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2);
                                PyPoint[t - 1][(j * 6)] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2);
                            }
                            else
                            {
                                // num4 counts this triple's pairs, 0..2, and picks their pair of
                                // slots within the triple's block of six.
                                num4 = 0;

                                for (uint i = 0; i < 2; i++)
                                {
                                    for (uint k = i + 1; k < 3; k++)
                                    {
                                        // Each pair of triple j writes two candidates. Example: j
                                        // = 2, num4 = 1 writes slots 14 and 15.
                                        func3(0, (uint)t, (uint)((((j * 3) + num4) * 2)), alg_table3[j][i], alg_table3[j][k]);
                                        if (Debug)
                                        {
                                            this._Record.WriteLog("(" + PxPoint[t - 1][(((j * 3) + num4) * 2)]
                                        + ", " + PyPoint[t - 1][(((j * 3) + num4) * 2)] + "), ("
                                        + PxPoint[t - 1][((((j * 3) + num4) * 2) + 1)] + ", "
                                        + PyPoint[t - 1][((((j * 3) + num4) * 2) + 1)]
                                         + ")\r\n");
                                        }
                                        num4++;
                                    }
                                }

                                num11 = 0;
                                num12 = 0;
                                num4 = 6;
                                for (uint i = 0; i < 6; i++)
                                {
                                    // Candidates of triple j are read at slots j * 6 through j * 6
                                    // + 5.
                                    if (PxPoint[t - 1][(j * 6) + i] <= -999999 || PyPoint[t - 1][(j * 6) + i] <= -999999)
                                    {
                                        if (nodeinfo[t - 1].rssi[alg_table3[j][0] + fieldStartIndex - 1] - 256 < -38)
                                        {
                                            for (uint k = 0; k < 3; k++)
                                            {
                                                premappoint_centroid((uint)t, k, alg_table3[j][k], 5);
                                            }
                                            PxPoint[t - 1][(j * 6)] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2);
                                            PyPoint[t - 1][(j * 6)] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2);
                                            num4 = 0;
                                            // With Debug off the loop breaks before logging. With
                                            // Debug on the fill point is logged and the next break
                                            // runs. Both paths leave num4 at 0.
                                            if (!Debug)
                                            {
                                                break;
                                            }
                                            this._Record.WriteLog("------------fill point-----------(" + PxPoint[t - 1][(j * 6)] + ", " + PyPoint[t - 1][(j * 6)] + ")\r\n");
                                            break;
                                        }
                                        else
                                        {
                                            PxPoint[t - 1][(j * 6)] = Px[Maxfive_rssipos[t - 1][fieldStartIndex] - 1] + 50;
                                            PyPoint[t - 1][(j * 6)] = Py[Maxfive_rssipos[t - 1][fieldStartIndex] - 1] + 50;
                                            num4 = 0;
                                            if (!Debug)
                                            {
                                                break;
                                            }
                                            this._Record.WriteLog("------------fill R point-----------(" + PxPoint[t - 1][(j * 6)] + ", " + PyPoint[t - 1][(j * 6)] + ")\r\n");
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        num11 += PxPoint[t - 1][(j * 6) + i];
                                        num12 += PyPoint[t - 1][(j * 6) + i];
                                    }
                                }
                                // Only a triple with six valid candidates is clustered. A fallback
                                // triple keeps its slot j * 6 result and is never counted in
                                // num20.
                                if (num4 == 6)
                                {
                                    // Integer division, as in the three-router method.
                                    num11 /= num4;
                                    num12 /= num4;

                                    num13 = 0;
                                    num15 = 0;
                                    num14 = 0;
                                    num16 = 0;
                                    num4 = 0;
                                    for (uint i = 0; i < 6; i++)
                                    {
                                        if (PxPoint[t - 1][(j * 6) + i] >= num11)
                                        {
                                            num13 += PxPoint[t - 1][(j * 6) + i];
                                            num15 += PyPoint[t - 1][(j * 6) + i];
                                            num4++;
                                        }
                                        else
                                        {
                                            num14 += PxPoint[t - 1][(j * 6) + i];
                                            num16 += PyPoint[t - 1][(j * 6) + i];
                                        }
                                    }
                                    num13 /= num4;
                                    num15 /= num4;
                                    // The lower group holds the other 6 - num4 candidates, none
                                    // when every X equals the mean.
                                    num14 /= Math.Max(6 - num4, 1);
                                    num16 /= Math.Max(6 - num4, 1);

                                    string flag_thr = "=";
                                    for (uint i = 0; i < 6; i++)
                                    {
                                        if ((num13 <= PxPoint[t - 1][(j * 6) + i] + 5 && num13 >= PxPoint[t - 1][(j * 6) + i] - 5))
                                        {
                                            flag_thr = "-";
                                        }
                                        else if ((num14 <= PxPoint[t - 1][(j * 6) + i] + 5 && num14 >= PxPoint[t - 1][(j * 6) + i] - 5))
                                        {
                                            flag_thr = "*";
                                        }
                                    }

                                    // Discards triple j: its result becomes the -999999 mark,
                                    // which the X ordering step at the end of this iteration moves
                                    // to the front, where num20 keeps the windows past it.
                                    if (flag_thr == "=")
                                    {
                                        keptPoints--;
                                        if (Debug)
                                        {
                                            this._Record.WriteLog("-----------fault[" + j + "]:Discrete-------------------\r\n");
                                        }
                                        num20++;
                                        // Both cluster means become -999999, so whichever is
                                        // picked below, slot j * 6 gets -999999 as its X. Its Y
                                        // keeps the chosen cluster's Y mean.
                                        num13 = num14 = -999999;
                                    }

                                    // Computed even for a discarded triple. For one, the distance
                                    // test only decides which Y mean is stored with the -999999 X.
                                    num9 = (Px[Maxfive_rssipos[t - 1][alg_table5[j][0] + fieldStartIndex - 1] - 1]
                                        + Px[Maxfive_rssipos[t - 1][alg_table5[j][1] + fieldStartIndex - 1] - 1]
                                        + Px[Maxfive_rssipos[t - 1][alg_table5[j][2] + fieldStartIndex - 1] - 1]) / 3;

                                    num10 = (Py[Maxfive_rssipos[t - 1][alg_table5[j][0] + fieldStartIndex - 1] - 1]
                                        + Py[Maxfive_rssipos[t - 1][alg_table5[j][1] + fieldStartIndex - 1] - 1]
                                        + Py[Maxfive_rssipos[t - 1][alg_table5[j][2] + fieldStartIndex - 1] - 1]) / 3;

                                    if (Debug)
                                    {
                                        this._Record.WriteLog("-----------RXtemp:" + num9 + "-------------\r\n");
                                        this._Record.WriteLog("-----------RYtemp:" + num10 + "-------------\r\n");
                                        this._Record.WriteLog("-----------if top:" + Math.Sqrt(Math.Pow((double)(num9 - num13), 2)
                                        + Math.Pow((double)(num10 - num15), 2))
                                        + "-------------\r\n");
                                        this._Record.WriteLog("-----------if bot:" + Math.Sqrt(Math.Pow((double)(num9 - num14), 2)
                                        + Math.Pow((double)(num10 - num16), 2))
                                        + "-------------\r\n");
                                    }
                                    if (Math.Sqrt(Math.Pow((double)(num9 - num13), 2)
                                        + Math.Pow((double)(num10 - num15), 2))
                                        > Math.Sqrt(Math.Pow((double)(num9 - num14), 2)
                                        + Math.Pow((double)(num10 - num16), 2)))
                                    {
                                        PxPoint[t - 1][(j * 6)] = num14;
                                        PyPoint[t - 1][(j * 6)] = num16;
                                    }
                                    else
                                    {
                                        PxPoint[t - 1][(j * 6)] = num13;
                                        PyPoint[t - 1][(j * 6)] = num15;
                                    }

                                    if (Debug)
                                    {
                                        this._Record.WriteLog("-----------thr Temp:(" + PxPoint[t - 1][(j * 6)]
                                        + ", " + PyPoint[t - 1][(j * 6)] + ")-------------------\r\n");
                                    }
                                }
                            }

                            // num13 and num15 are reused here as swap temporaries.
                            num13 = 0;
                            num15 = 0;

                            // After pass j, slots 0, 6, ..., j * 6 are in ascending X order,
                            // because the new value is swapped with every earlier larger one.
                            // Example: X values 40, 10, 30 arriving in that order end as 10, 30,
                            // 40.
                            for (uint i = 0; i <= j; i++)
                            {
                                if (PxPoint[t - 1][(j * 6)] < PxPoint[t - 1][(i * 6)])
                                {
                                    num13 = PxPoint[t - 1][(i * 6)];
                                    PxPoint[t - 1][(i * 6)] = PxPoint[t - 1][(j * 6)];
                                    PxPoint[t - 1][(j * 6)] = num13;
                                    num15 = PyPoint[t - 1][(i * 6)];
                                    PyPoint[t - 1][(i * 6)] = PyPoint[t - 1][(j * 6)];
                                    PyPoint[t - 1][(j * 6)] = num15;
                                }
                            }
                            if (Debug)
                            {
                                // The count logged here reflects only the discards up to triple j.
                                this._Record.WriteLog("------interval sample points:" + keptPoints + "\r\n");
                            }
                        }
                        if (Debug)
                        {
                            this._Record.WriteLog("------invalidCount:" + num20 + "\r\n");
                        }
                        // With every triple discarded the method returns without drawing.
                        if (num20 == 4)
                        {
                            return;
                        }
                        // keptPoints now counts the points inside the X window and doubles as
                        // their write slot.
                        keptPoints = 0;
                        for (uint j = 0; j < 4; j++)
                        {
                            if (Debug)
                            {
                                // Logs each triple's result in ascending X order, with any -999999
                                // marks first.
                                this._Record.WriteLog("------point X sort[" + j + "]:(" + PxPoint[t - 1][j * 6] + ", " + PyPoint[t - 1][j * 6] + ")\r\n");
                            }
                            // Keeps points whose X lies within (Fetch_select + 1) * 50 of the
                            // reference slot (num20 + (4 - num20) / 2) * 6. With num20 at 0 that
                            // is slot 12, the third point in X order, and with Fetch_select 1 the
                            // window is ±100. Kept points are packed into slots 0, 6, 12 and
                            // onward, and a write never lands past the slot being read. The
                            // reference is compared with itself, so at least one point survives.
                            if (PxPoint[t - 1][j * 6] >= PxPoint[t - 1][(num20 + (uint)((4 - num20) / 2)) * 6]- (form_config.Fetch_select+1)*50
                                && PxPoint[t - 1][j * 6] <= PxPoint[t - 1][(num20 + (uint)((4 - num20) / 2)) * 6] + (form_config.Fetch_select + 1) * 50)
                            {
                                PxPoint[t - 1][(uint)keptPoints * 6] = PxPoint[t - 1][j * 6];
                                PyPoint[t - 1][(uint)keptPoints * 6] = PyPoint[t - 1][j * 6];
                                keptPoints += 1;
                            }
                        }

                        // Sorts the kept slots 0, 6, ... by ascending Y. Each X moves with its Y,
                        // so points stay whole.
                        for (uint j = 0; j < keptPoints; j++)
                        {
                            if (Debug)
                            {
                                this._Record.WriteLog("------first point[" + j + "]:(" + PxPoint[t - 1][j * 6] + ", " + PyPoint[t - 1][j * 6] + ")\r\n");
                            }
                            for (uint i = 0; i <= j; i++)
                            {
                                // Example: Y values 80, 20, 50 end as 20, 50, 80.
                                if (PyPoint[t - 1][j * 6] < PyPoint[t - 1][i * 6])
                                {
                                    num13 = PxPoint[t - 1][i * 6];
                                    PxPoint[t - 1][i * 6] = PxPoint[t - 1][j * 6];
                                    PxPoint[t - 1][j * 6] = num13;
                                    num15 = PyPoint[t - 1][i * 6];
                                    PyPoint[t - 1][i * 6] = PyPoint[t - 1][j * 6];
                                    PyPoint[t - 1][j * 6] = num15;
                                }
                            }
                        }

                        // num4 now counts the points inside the Y window and is their write slot.
                        num4 = 0;
                        for (uint j = 0; j < keptPoints; j++)
                        {
                            if (Debug)
                            {
                                this._Record.WriteLog("------point y sort[" + j + "]:(" + PxPoint[t - 1][j * 6] + ", " + PyPoint[t - 1][(j * 6)] + ")\r\n");
                            }
                            // The reference is slot (keptPoints / 2 - 1) * 6, and keptPoints is a double. So
                            // 4 gives slot 6, and 1 gives -0.5, which the uint cast truncates to
                            // 0. The reference matches itself when j reaches it, so num4 ends at
                            // least 1 and the average below never divides by zero.
                            if (PyPoint[t - 1][(j * 6)] >= PyPoint[t - 1][(uint)(keptPoints / 2-1) * 6] - (form_config.Fetch_select + 1) * 50 && PyPoint[t - 1][(j * 6)] <= PyPoint[t - 1][(uint)(keptPoints / 2-1) * 6] + (form_config.Fetch_select + 1) * 50)
                            {
                                PxPoint[t - 1][num4 * 6] = PxPoint[t - 1][(j * 6)];
                                PyPoint[t - 1][num4 * 6] = PyPoint[t - 1][(j * 6)];
                                num4++;
                            }
                        }
                        // Sums the points that passed both windows, of which there is at least
                        // one.
                        num11 = 0;
                        num12 = 0;
                        for (uint j = 0; j < num4; j++)
                        {
                            if (Debug)
                            {
                                this._Record.WriteLog("------second point[" + j + "]:(" + PxPoint[t - 1][j * 6] + ", " + PyPoint[t - 1][j * 6] + ")\r\n");
                            }
                            num11 += PxPoint[t - 1][j * 6];
                            num12 += PyPoint[t - 1][j * 6];
                        }
                        if (Debug)
                        {
                            this._Record.WriteLog("------sample points:" + num4 + "\r\n");
                        }
                        // Integer division truncates. Example: two points at X 100 and 105 average
                        // to 102.
                        num11 /= num4;
                        num12 /= num4;

                        this._Record.WriteLog("------case 4_points:(" + num11 + ", " + num12 + ")\r\n");
                        // Returns only when the average is exactly -999999, as when every
                        // surviving point carries the mark.
                        if (num11 == -999999)
                        {
                            return;
                        }

                        //畫面模式:移動邊界限制
                        if (num11 < minPx)
                        {
                            num11 = minPx;
                        }
                        if (num11 > MaxPx)
                        {
                            num11 = MaxPx;
                        }
                        if (num12 < minPy)
                        {
                            num12 = minPy;
                        }
                        if (num12 > MaxPy)
                        {
                            num12 = MaxPy;
                        }

                        if (this.peoArray[t - 1] == null)
                        {
                            this.peoArray[t - 1] = new PictureBox();
                        }
                        // ORs 0x400 onto register +5 just before drawing. The early returns above
                        // leave the register holding update_sn alone.
                        slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 5)] = (ushort)(slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 5)] | 0x400);

                        if (focusIndex != 0 && focusIndex == t)
                        {
                            this.peoArray[t - 1].Image = Resources.people_p;
                        }
                        else if (alarmStatus[t - 1])
                        {
                            this.peoArray[t - 1].Image = Resources.people_r;
                        }
                        else if (LowPowerCount[t - 1] >= 10)
                        {
                            this.peoArray[t - 1].Image = Resources.people_y;
                        }
                        else
                        {
                            this.peoArray[t - 1].Image = Resources.people_b;
                        }
                        SetPictureBoxTransparent(peoArray[t - 1], peoArray[t - 1].Image);

                        //畫面顯示:提高畫面更新率，可較順暢一些
                        if (move_bound != 0)
                        {
                            if ((peoArray[t - 1].Location.X != 0 && peoArray[t - 1].Location.Y != 0)
                                && (peoArray[t - 1].Location.X != num11 || peoArray[t - 1].Location.Y != num12)
                                && (move_bound < Math.Sqrt(Math.Pow((double)(num11 - 13 - peoArray[t - 1].Location.X), 2) + Math.Pow((double)(num12 - 13 - peoArray[t - 1].Location.Y), 2)))
                               )
                            {
                                // Same capped step as in the three-router method. num20 is
                                // overwritten here, and its count was last needed by the X window
                                // above.
                                num19 = peoArray[t - 1].Location.X + (int)((num11 - 13 - peoArray[t - 1].Location.X) * move_bound / Math.Sqrt(Math.Pow((double)(num11 - 13 - peoArray[t - 1].Location.X), 2) + Math.Pow((double)(num12 - 13 - peoArray[t - 1].Location.Y), 2)));
                                num20 = peoArray[t - 1].Location.Y + (int)((num12 - 13 - peoArray[t - 1].Location.Y) * move_bound / Math.Sqrt(Math.Pow((double)(num11 - 13 - peoArray[t - 1].Location.X), 2) + Math.Pow((double)(num12 - 13 - peoArray[t - 1].Location.Y), 2)));
                            }
                            else
                            {
                                num19 = (num11 - 13);
                                num20 = (num12 - 13);
                            }
                        }
                        else
                        {
                            num19 = (num11 - 13);
                            num20 = (num12 - 13);
                        }


                        slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 2)] = (ushort)(num19 + 13);
                        slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 3)] = (ushort)(num20 + 13);
                        this.peoArray[t - 1].Location = new Point(num19, num20);
                        this.peoArray[t - 1].SizeMode = PictureBoxSizeMode.AutoSize;
                        if (!calendar_main_panel.Visible)
                        {
                            switch (P_Layers[groupinfo[Selected_groupNum].groupOfRouter[0] - 1])
                            {
                                case 0:
                                    pictureBox1.Controls.Add(this.peoArray[t - 1]);
                                    break;
                                case 1:
                                    pictureBox2.Controls.Add(this.peoArray[t - 1]);
                                    break;
                                case 2:
                                    pictureBox3.Controls.Add(this.peoArray[t - 1]);
                                    break;
                                case 3:
                                    pictureBox4.Controls.Add(this.peoArray[t - 1]);
                                    break;
                                case 4:
                                    pictureBox5.Controls.Add(this.peoArray[t - 1]);
                                    break;
                            }
                            peoArray[t - 1].BringToFront();
                        }

                        // As in the three-router method, the label is placed relative to the
                        // displayed corner, not the target.
                        peoLabel[t - 1].Location = new Point(num19 - 5, num20 + 30);
                        peoLabel[t - 1].Size = new Size(130, 15);
                        peoLabel[t - 1].Text = TagsList["Descrption_r", t - 1].Value.ToString() + "," + update_sn[t - 1].ToString("X2");
                        peoLabel[t - 1].Name = "people_lab" + t.ToString();
                        peoLabel[t - 1].BackColor = Color.YellowGreen;
                        switch (P_Layers[groupinfo[Selected_groupNum].groupOfRouter[0] - 1])
                        {
                            case 0:
                                peoLabel[t - 1].Parent = pictureBox1;
                                break;
                            case 1:
                                peoLabel[t - 1].Parent = pictureBox2;
                                break;
                            case 2:
                                peoLabel[t - 1].Parent = pictureBox3;
                                break;
                            case 3:
                                peoLabel[t - 1].Parent = pictureBox4;
                                break;
                            case 4:
                                peoLabel[t - 1].Parent = pictureBox5;
                                break;
                        }

                        peoLabel[t - 1].BringToFront();
                        // Only the four-router method raises the focused tag's icon above the
                        // others afterwards.
                        if (focusIndex != 0 && this.peoArray[focusIndex - 1] != null)
                        {
                            // focusIndex is 1-based like t. If that tag has no icon yet, nothing
                            // is raised.
                            this.peoArray[focusIndex - 1].BringToFront();
                        }
                    }
                    else if (((sampleCount[t - 1] >= 5) && (Group_posFun[Selected_groupNum] == 2)))
                    {

                        num11 = 0;
                        num12 = 0;
                        // Five receivers give ten pairs (alg_table2) and ten triples. alg_table4
                        // feeds the intersections and centroids, and alg_table5 feeds the
                        // collinearity test. Slots reach index 59, so each PxPoint/PyPoint row
                        // must hold at least 60 entries.
                        for (uint j = 0; j < 10; j++)
                        {
                            // Runs premappoint3 on the ten pairs of alg_table2, passing 5 as the
                            // last argument.
                            premappoint3((uint)t, j, alg_table2[j][0], alg_table2[j][1], 5);
                        }

                        // keptPoints starts at 10 and drops by one per discarded triple. Only
                        // num20 decides the early return below.
                        keptPoints = 10;
                        num20 = 0;


                        for (uint j = 0; j < 10; j++)
                        {
                            // Triple j uses alg_table5[j] for isbeeLine, the rssi threshold and
                            // the receiver average. It uses alg_table4[j] for the centroids and
                            // intersections.
                            if (isbeeLine((uint)t, alg_table5[j], 5))
                            {
                                for (uint i = 0; i < 2; i++)
                                {
                                    premappoint_centroid((uint)t, i, alg_table4[j][i], 5);
                                }
                                PxPoint[t - 1][(j * 6)] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2);
                                PyPoint[t - 1][(j * 6)] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2);
                            }
                            else
                            {
                                num4 = 0;
                                for (uint i = 0; i < 2; i++)
                                {
                                    for (uint k = i + 1; k < 3; k++)
                                    {
                                        // Same slot arithmetic as the four-router method. For
                                        // example, j = 9 with num4 = 2 writes slots 58 and 59.
                                        func3(0, (uint)t, (uint)((((j * 3) + num4) * 2)), alg_table4[j][i], alg_table4[j][k]);
                                        num4++;
                                    }
                                }
                                num11 = 0;
                                num12 = 0;
                                num4 = 6;
                                for (uint i = 0; i < 6; i++)
                                {
                                    if (PxPoint[t - 1][(j * 6) + i] <= -999999 || PyPoint[t - 1][(j * 6) + i] <= -999999)
                                    {
                                        if (nodeinfo[t - 1].rssi[alg_table5[j][0] + fieldStartIndex - 1] - 256 < -38)
                                        {
                                            for (uint k = 0; k < 3; k++)
                                            {
                                                premappoint_centroid((uint)t, k, alg_table4[j][k], 5);
                                            }
                                            PxPoint[t - 1][(j * 6)] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2);
                                            PyPoint[t - 1][(j * 6)] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2);
                                            num4 = 0;
                                            // This method logs no fill points. Either fallback
                                            // leaves its point in slot j * 6, zeroes num4 and ends
                                            // the walk.
                                            break;
                                        }
                                        else
                                        {
                                            PxPoint[t - 1][(j * 6)] = Px[Maxfive_rssipos[t - 1][fieldStartIndex] - 1] + 50;
                                            PyPoint[t - 1][(j * 6)] = Py[Maxfive_rssipos[t - 1][fieldStartIndex] - 1] + 50;
                                            num4 = 0;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        num11 += PxPoint[t - 1][(j * 6) + i];
                                        num12 += PyPoint[t - 1][(j * 6) + i];
                                    }
                                }
                                if (num4 == 6)
                                {
                                    num11 /= num4;
                                    num12 /= num4;

                                    num13 = 0;
                                    num15 = 0;
                                    num14 = 0;
                                    num16 = 0;
                                    num4 = 0;
                                    for (uint i = 0; i < 6; i++)
                                    {
                                        if (PxPoint[t - 1][(j * 6) + i] >= num11)
                                        {
                                            num13 += PxPoint[t - 1][(j * 6) + i];
                                            num15 += PyPoint[t - 1][(j * 6) + i];
                                            num4++;
                                        }
                                        else
                                        {
                                            num14 += PxPoint[t - 1][(j * 6) + i];
                                            num16 += PyPoint[t - 1][(j * 6) + i];
                                        }
                                    }
                                    num13 /= num4;
                                    num15 /= num4;
                                    // The lower group holds the other 6 - num4 candidates, none
                                    // when every X equals the mean.
                                    num14 /= Math.Max(6 - num4, 1);
                                    num16 /= Math.Max(6 - num4, 1);

                                    string flag_thr = "=";
                                    // Stops at the first match. Only whether flag_thr stays "="
                                    // matters.
                                    for (uint i = 0; i < 6; i++)
                                    {
                                        if ((num13 <= PxPoint[t - 1][(j * 6) + i] + 5 && num13 >= PxPoint[t - 1][(j * 6) + i] - 5))
                                        {
                                            flag_thr = "-";
                                            break;
                                        }
                                        else if ((num14 <= PxPoint[t - 1][(j * 6) + i] + 5 && num14 >= PxPoint[t - 1][(j * 6) + i] - 5))
                                        {
                                            flag_thr = "*";
                                            break;
                                        }
                                    }

                                    // As in the four-router method, a discarded triple's result
                                    // becomes the -999999 mark, counted in num20.
                                    if (flag_thr == "=")
                                    {
                                        keptPoints--;

                                        if (Debug)
                                        {
                                            this._Record.WriteLog("-----------fault[" + j + "]:Discrete-------------------\r\n");
                                        }
                                        num20++;
                                        num13 = num14 = -999999;
                                    }
                                    // The triple's ranked receivers, looked up through
                                    // Maxfive_rssipos. The 150 adds 50 per receiver before
                                    // dividing by 3.
                                    num9 = (Px[Maxfive_rssipos[t - 1][alg_table5[j][0] + fieldStartIndex - 1] - 1]
                                        + Px[Maxfive_rssipos[t - 1][alg_table5[j][1] + fieldStartIndex - 1] - 1]
                                        + Px[Maxfive_rssipos[t - 1][alg_table5[j][2] + fieldStartIndex - 1] - 1] + 150) / 3;

                                    // Example: Py entries 0, 30 and 60 give (90 + 150) / 3 = 80.
                                    num10 = (Py[Maxfive_rssipos[t - 1][alg_table5[j][0] + fieldStartIndex - 1] - 1]
                                        + Py[Maxfive_rssipos[t - 1][alg_table5[j][1] + fieldStartIndex - 1] - 1]
                                        + Py[Maxfive_rssipos[t - 1][alg_table5[j][2] + fieldStartIndex - 1] - 1] + 150) / 3;


                                    if (Debug)
                                    {
                                        this._Record.WriteLog("-----------RXtemp:" + num9 + "-------------\r\n");
                                        this._Record.WriteLog("-----------RYtemp:" + num10 + "-------------\r\n");
                                        this._Record.WriteLog("-----------if top:" + Math.Sqrt(Math.Pow((double)(num9 - num13), 2)
                                        + Math.Pow((double)(num10 - num15), 2))
                                        + "-------------\r\n");
                                        this._Record.WriteLog("-----------if bot:" + Math.Sqrt(Math.Pow((double)(num9 - num14), 2)
                                        + Math.Pow((double)(num10 - num16), 2))
                                        + "-------------\r\n");
                                    }
                                    if (Math.Sqrt(Math.Pow((double)(num9 - num13), 2)
                                        + Math.Pow((double)(num10 - num15), 2))
                                        > Math.Sqrt(Math.Pow((double)(num9 - num14), 2)
                                        + Math.Pow((double)(num10 - num16), 2)))
                                    {
                                        // As in the four-router method, a tie keeps the upper
                                        // mean.
                                        PxPoint[t - 1][(j * 6)] = num14;
                                        PyPoint[t - 1][(j * 6)] = num16;
                                    }
                                    else
                                    {
                                        PxPoint[t - 1][(j * 6)] = num13;
                                        PyPoint[t - 1][(j * 6)] = num15;
                                    }
                                }
                            }

                            num13 = 0;
                            num15 = 0;

                            // Keeps slots 0, 6, ..., j * 6 in ascending X, so the -999999 marks
                            // gather at the front, ahead of the reference slot chosen with num20.
                            for (uint i = 0; i <= j; i++)
                            {
                                if (PxPoint[t - 1][(j * 6)] < PxPoint[t - 1][(i * 6)])
                                {
                                    num13 = PxPoint[t - 1][(i * 6)];
                                    PxPoint[t - 1][(i * 6)] = PxPoint[t - 1][(j * 6)];
                                    PxPoint[t - 1][(j * 6)] = num13;
                                    num15 = PyPoint[t - 1][(i * 6)];
                                    PyPoint[t - 1][(i * 6)] = PyPoint[t - 1][(j * 6)];
                                    PyPoint[t - 1][(j * 6)] = num15;
                                }
                            }
                            if (Debug)
                            {
                                this._Record.WriteLog("------interval sample points:" + keptPoints + "\r\n");
                            }
                        }
                        // With all ten triples discarded, the call ends without drawing or
                        // advancing update_sn.
                        if (num20 == 10)
                        {
                            return;
                        }
                        keptPoints = 0;
                        // With ten triples and num20 at 0, the reference is slot (10 / 2) * 6 =
                        // 30, the sixth point in X order. It matches itself, so keptPoints ends at
                        // least 1.
                        for (uint j = 0; j < 10; j++)
                        {
                            // With Fetch_select 0 the window is ±50. For example, a reference X of
                            // 300 keeps points from 250 to 350 inclusive.
                            if (PxPoint[t - 1][j * 6] >= PxPoint[t - 1][(num20 + (uint)((10 - num20) / 2)) * 6] - (form_config.Fetch_select + 1) * 50
                                && PxPoint[t - 1][j * 6] <= PxPoint[t - 1][(num20 + (uint)((10 - num20) / 2)) * 6] + (form_config.Fetch_select + 1) * 50)
                            {
                                PxPoint[t - 1][(uint)keptPoints * 6] = PxPoint[t - 1][j * 6];
                                PyPoint[t - 1][(uint)keptPoints * 6] = PyPoint[t - 1][j * 6];
                                keptPoints += 1;
                            }
                        }

                        // Debug2, not Debug, gates this method's per-point logs.
                        for (uint j = 0; j < keptPoints; j++)
                        {
                            if (Debug2)
                            {
                                this._Record.WriteLog("------first point[" + j + "]:(" + PxPoint[t - 1][j * 6] + ", " + PyPoint[t - 1][j * 6] + ")\r\n");
                            }
                            for (uint i = 0; i <= j; i++)
                            {
                                if (PyPoint[t - 1][j * 6] < PyPoint[t - 1][i * 6])
                                {
                                    num13 = PxPoint[t - 1][i * 6];
                                    PxPoint[t - 1][i * 6] = PxPoint[t - 1][j * 6];
                                    PxPoint[t - 1][j * 6] = num13;
                                    num15 = PyPoint[t - 1][i * 6];
                                    PyPoint[t - 1][i * 6] = PyPoint[t - 1][j * 6];
                                    PyPoint[t - 1][j * 6] = num15;
                                }
                            }
                        }

                        if (Debug)
                        {
                            this._Record.WriteLog("------invalidCount:" + num20 + "\r\n");
                        }
                        // num4 counts the points inside the Y window and is their write slot.
                        num4 = 0;
                        for (uint j = 0; j < keptPoints; j++)
                        {
                            if (Debug2)
                            {
                                this._Record.WriteLog("------point y sort[" + j + "]:(" + PxPoint[t - 1][j * 6] + ", " + PyPoint[t - 1][(j * 6)] + ")\r\n");
                            }
                            // Same filter as the four-router method, but the reference is slot
                            // (keptPoints / 2) * 6. For example, keptPoints of 3 gives 1.5, cast to 1, so
                            // slot 6. A keptPoints of 1 gives slot 0.
                            if (PyPoint[t - 1][(j * 6)] >= PyPoint[t - 1][(uint)((keptPoints / 2)) * 6] - (form_config.Fetch_select + 1) * 50
                                && PyPoint[t - 1][(j * 6)] <= PyPoint[t - 1][(uint)((keptPoints / 2)) * 6] + (form_config.Fetch_select + 1) * 50)
                            {
                                PxPoint[t - 1][num4 * 6] = PxPoint[t - 1][(j * 6)];
                                PyPoint[t - 1][num4 * 6] = PyPoint[t - 1][(j * 6)];
                                num4++;
                            }
                        }
                        num11 = 0;
                        num12 = 0;
                        for (uint j = 0; j < num4; j++)
                        {
                            num11 += PxPoint[t - 1][j * 6];
                            num12 += PyPoint[t - 1][j * 6];
                        }

                        if (Debug)
                        {
                            this._Record.WriteLog("------sample points:" + num4 + "\r\n");
                        }
                        // Integer division over at least one point, because the reference slot
                        // always passes its own window.
                        num11 /= num4;
                        num12 /= num4;

                        this._Record.WriteLog("------case 5_points:(" + num11 + ", " + num12 + ")\r\n");
                        // Returns without drawing or advancing update_sn when the averaged X is at
                        // or below -999999.
                        if (num11 <= -999999)
                        {
                            return;
                        }

                        //畫面模式:移動邊界限制
                        if (num11 < minPx)
                        {
                            num11 = minPx;
                        }
                        if (num11 > MaxPx)
                        {
                            num11 = MaxPx;
                        }
                        if (num12 < minPy)
                        {
                            num12 = minPy;
                        }
                        if (num12 > MaxPy)
                        {
                            num12 = MaxPy;
                        }

                        if (this.peoArray[t - 1] == null)
                        {
                            this.peoArray[t - 1] = new PictureBox();
                        }
                        slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 5)] = (ushort)(slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 5)] | 0x500);

                        if (focusIndex != 0 && focusIndex == t)
                        {
                            this.peoArray[t - 1].Image = Resources.people_p;
                        }
                        else if (alarmStatus[t - 1])
                        {
                            this.peoArray[t - 1].Image = Resources.people_r;
                        }
                        else if (LowPowerCount[t - 1] >= 10)
                        {
                            this.peoArray[t - 1].Image = Resources.people_y;
                        }
                        else
                        {
                            // This method uses people_g as its normal icon, where the others use
                            // people_b.
                            this.peoArray[t - 1].Image = Resources.people_g;
                        }
                        SetPictureBoxTransparent(peoArray[t - 1], peoArray[t - 1].Image);

                        //畫面顯示:提高畫面更新率，可較順暢一些
                        if (move_bound != 0)
                        {
                            if ((peoArray[t - 1].Location.X != 0 && peoArray[t - 1].Location.Y != 0)
                                && (peoArray[t - 1].Location.X != num11 || peoArray[t - 1].Location.Y != num12)
                                && (move_bound < Math.Sqrt(Math.Pow((double)(num11 - 13 - peoArray[t - 1].Location.X), 2) + Math.Pow((double)(num12 - 13 - peoArray[t - 1].Location.Y), 2)))
                               )
                            {
                                num19 = peoArray[t - 1].Location.X + (int)((num11 - 13 - peoArray[t - 1].Location.X) * move_bound / Math.Sqrt(Math.Pow((double)(num11 - 13 - peoArray[t - 1].Location.X), 2) + Math.Pow((double)(num12 - 13 - peoArray[t - 1].Location.Y), 2)));
                                num20 = peoArray[t - 1].Location.Y + (int)((num12 - 13 - peoArray[t - 1].Location.Y) * move_bound / Math.Sqrt(Math.Pow((double)(num11 - 13 - peoArray[t - 1].Location.X), 2) + Math.Pow((double)(num12 - 13 - peoArray[t - 1].Location.Y), 2)));
                            }
                            else
                            {
                                num19 = (num11 - 13);
                                num20 = (num12 - 13);
                            }
                        }
                        else
                        {
                            num19 = (num11 - 13);
                            num20 = (num12 - 13);
                        }


                        slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 2)] = (ushort)(num19 + 13);
                        slave.DataStore.InputRegisters[0x4ba + (((t - 1) * 6) + 3)] = (ushort)(num20 + 13);
                        // Stored for the next call's smoothing, as in the other intersection
                        // methods.
                        this.peoArray[t - 1].Location = new Point(num19, num20);
                        this.peoArray[t - 1].SizeMode = PictureBoxSizeMode.AutoSize;
                        if (!calendar_main_panel.Visible)
                        {
                            switch (P_Layers[groupinfo[Selected_groupNum].groupOfRouter[0] - 1])
                            {
                                case 0:
                                    pictureBox1.Controls.Add(this.peoArray[t - 1]);
                                    break;
                                case 1:
                                    pictureBox2.Controls.Add(this.peoArray[t - 1]);
                                    break;
                                case 2:
                                    pictureBox3.Controls.Add(this.peoArray[t - 1]);
                                    break;
                                case 3:
                                    pictureBox4.Controls.Add(this.peoArray[t - 1]);
                                    break;
                                case 4:
                                    pictureBox5.Controls.Add(this.peoArray[t - 1]);
                                    break;
                            }
                            peoArray[t - 1].BringToFront();
                        }

                        peoLabel[t - 1].Location = new Point(num19 - 5, num20 + 30 );
                        peoLabel[t - 1].Size = new Size(130, 15);
                        // The label text is built the same way in every method, so a tag's label
                        // looks alike whichever method placed it.
                        peoLabel[t - 1].Text = TagsList["Descrption_r", t - 1].Value.ToString() + "," + update_sn[t - 1].ToString("X2");
                        peoLabel[t - 1].Name = "people_lab" + t.ToString();
                        peoLabel[t - 1].BackColor = Color.YellowGreen;
                        switch (P_Layers[groupinfo[Selected_groupNum].groupOfRouter[0] - 1])
                        {
                            case 0:
                                peoLabel[t - 1].Parent = pictureBox1;
                                break;
                            case 1:
                                peoLabel[t - 1].Parent = pictureBox2;
                                break;
                            case 2:
                                peoLabel[t - 1].Parent = pictureBox3;
                                break;
                            case 3:
                                peoLabel[t - 1].Parent = pictureBox4;
                                break;
                            case 4:
                                peoLabel[t - 1].Parent = pictureBox5;
                                break;
                        }

                        peoLabel[t - 1].BringToFront();

                    }
                    // Reached only when no early return fired. The next call then compares against
                    // keep_sn's value.
                    update_sn[t - 1] = keep_sn[t - 1];
                    // Logs the sequence number the next call will match against.
                    this._Record.WriteLog(string.Format("update_sn:{0:X}\r\n", update_sn[t - 1]));
                }
            }
        }
    }
}
