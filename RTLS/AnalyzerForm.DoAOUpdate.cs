/*
 * Handles one frame from a receiver: it checks the frame length, rolls the daily log files,
 * updates that receiver's status icon, and then walks up to nine six-word tag records. Each
 * record's TID is mapped to a 1-based tag number. When a record shows that its receiver has moved
 * on to the next round, the round stored before it is positioned. One of five methods, chosen by
 * sample count and group setting, computes the point, which is written to the Modbus input
 * registers and drawn on pictureBox1. Only after that is the record's reading smoothed and
 * averaged into nodeinfo, so positioning runs on the values stored before this record.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using Modbus.Data;
using Modbus.Device;
using System.Net.Sockets;
using LoggerCSharp;

namespace RTLS
{
    public partial class AnalyzerForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// message is one frame of 16-bit words. Word 0 holds how many words follow it, word 1 is
        /// the receiver status with 0 meaning a timeout, and word 3 is the 1-based number of the
        /// reporting receiver. From word 6 on, each six-word record holds the raw RSSI, the TID
        /// high and low parts, the power byte, a word whose bit 4 is the alarm flag, and the tag's
        /// round number.
        /// </summary>
        private void DoAOUpdate(ushort[] message)
        {
            // These hold two-digit or four-digit date and time pieces taken from a single clock
            // reading.
            string h, m, s, y, M, d;
            string strDate, strAdminTime;
            // i walks the records of the frame; j and k are reused as inner loop counters all
            // through the method.
            int i, j, k, id, latestid;
            // Despite their names, out_rssi and in_rssi hold the average X of the upper and lower
            // candidate groups in the three-, four- and five-receiver methods, and x_var2 and
            // y_var2 hold the matching average Y values; elsewhere they are scratch values for
            // swaps and icon steps.
            int out_rssi = 0;
            int in_rssi = 0;
            int index = 0;
            // rssiTemp and findex are swap temporaries for the rank sort: one holds a raw reading,
            // the other a receiver number.
            int rssiTemp = 0, findex = 0;
            // invalidCount counts triples whose candidate points were too scattered; the four- and
            // five-receiver methods reset it before use, and the three-receiver method only logs
            // it.
            int invalidCount = 0;
            // Mconvert_tid starts as the raw 16-bit TID of a record and, once matched to an
            // enabled tag, becomes the 1-based tag number that indexes every per-tag array. R_id
            // is the 1-based receiver number taken from word 3.
            uint Mconvert_tid = 0, R_id = 0;
            // rankedRssi holds up to five raw readings in rank order while they are copied from
            // the group members' slots into slots 0 to 4 of the tag's rssi array.
            int[] rankedRssi = new int[5];
            // validCount is the number of ranks the sort fills, at most five. points is reused as
            // a candidate counter, a survivor counter and, in the three-receiver method, a flag
            // that stays 6 only when every candidate is usable.
            int validCount, points;
            // In the four- and five-receiver methods j, k, x_var and x_var2 also serve as loop
            // counters, so their values there are not always coordinates.
            int x_var, y_var, x_var2, y_var2, firstIdx, secondIdx;
            // xlevel, ylevel, xratio and yratio are used only by the two-receiver interpolation.
            double xlevel, ylevel, xratio, yratio;
            // slot walks receivers and beacons together when a round is closed.
            uint slot;
            // isEQ records whether any candidate lies within 5 in X of either group average; when
            // it stays false the candidates count as scattered.
            bool isEQ;

            // When called from a thread other than the UI thread, the method calls itself again
            // through Invoke, which runs it on the UI thread and waits for it, then returns. So
            // every control, array and logger below is touched from the UI thread. An exception
            // from Invoke, for example once the form's handle is gone, is swallowed and the frame
            // is lost without a log entry.
            if (this.InvokeRequired)
            {
                //to prevent the crash
                try
                {
                    UpdateDataDelegate UpdateData = new UpdateDataDelegate(DoAOUpdate);
                    this.Invoke(UpdateData, message);
                }
                catch (Exception)
                {

                }
                // The calling thread stops here whether or not Invoke succeeded; the UI-thread
                // call has already done all the work.
                return;
            }
            x_var = y_var = x_var2 = y_var2 = firstIdx = secondIdx = 0;
            isEQ = false;
            // One clock reading feeds both the date pieces and strAdminTime, whose form yyyy/MM/dd
            // HH:mm:ss starts the lines this frame writes.
            DateTime dt = DateTime.Now;
            h = dt.ToString("HH");
            m = dt.ToString("mm");
            s = dt.ToString("ss");
            y = dt.ToString("yyyy");
            M = dt.ToString("MM");
            d = dt.ToString("dd");
            strDate = y + M + d;
            strAdminTime = y + "/" + M + "/" + d + " " + h + ":" + m + ":" + s;
            // strRecord is a field, so the catch block at the end can reuse this prefix together
            // with the hex dump in temp.
            strRecord = strAdminTime + ", Data from master, ";

            
            // Word 0 must equal the number of words after it; a frame of 18 words needs word 0 =
            // 17. Any other length is dumped in hex to the exception log and dropped before
            // anything is stored.
            // temp collects the hex dump of this frame for that log, the record log and the catch
            // block at the end.
            temp = "";
            if (message.Length != message[0] + 1)
            {
                // Each word is written in hex with at least two digits and a trailing space: 0x1A
                // prints as 1A and 0x123 as 123.
                for (i = 0; i < message.Length; i++)
                    temp = temp + message[i].ToString("X2") + " ";

                // A malformed frame goes to the exception log, not the record log, and nothing
                // about it reaches the receiver icons, the tag arrays or the registers.
                _DebugLogger.WriteLog(strRecord + temp + "---資料長度錯誤!\r\n");
                return;
            }
            // Any exception from here on ends the frame: the catch block writes the prefix and the
            // hex dump gathered so far to the exception log, and records after the failing one are
            // not handled. Changes already made to shared arrays, controls and registers stay in
            // place.
            try
            {
                /*  *****************Log****************************/
                dt = DateTime.Now;
                // Both log files are renamed on the first frame whose date string differs from
                // lastDateStr, which gives one exception log and one data record log per day.
                if (!dt.ToString("yyyy_MM_dd").Equals(lastDateStr))
                {
                    lastDateStr = dt.ToString("yyyy_MM_dd");
                    // CodeBase is a file URI; Path.GetDirectoryName turns it into a path that
                    // still starts with the six-character scheme prefix, which Substring(6) strips
                    // to leave a local directory.
                    LogPathFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "/Log/Exception" + dt.ToString("_yyyy_MM_dd") + "_log.txt";
                    LogPathFileName = LogPathFileName.Substring(6);
                    _DebugLogger.SetFileName(LogPathFileName);

                    // The data record log gets the same directory and date with a different file
                    // name.
                    LogPathFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + "/Log/DataRecord" + dt.ToString("_yyyy_MM_dd") + "_log.txt";
                    LogPathFileName = LogPathFileName.Substring(6);
                    _Record.SetFileName(LogPathFileName);
                }
                /* *********************************************/

                /*  *******************Analyzer**********************/
                iCount = (message.Length - 6) / 6;
                // iCount counts whole six-word records after the six-word header, so an 18-word
                // frame gives (18 - 6) / 6 = 2 and a trailing partial record is left out. At most
                // nine records of a frame are handled.
                if (iCount > 9)
                    iCount = 9;

                // The header is dumped first; a frame shorter than six words that passed the
                // length check throws here and ends in the catch block.
                for (i = 0; i < 6; i++)
                    temp = temp + message[i].ToString("X2") + " ";

                // Each handled record's six words follow the header in the dump, in frame order.
                for (i = 0; i < iCount; i++)
                    for (j = 0; j < 6; j++)
                        temp = temp + message[6 + i * 6 + j].ToString("X2") + " ";

                // The record log takes frames with an error status or at least one record; a
                // header-only frame with a nonzero status is not written.
                if (((int)message[1] == 0)
                    || (message.Length > 6))
                {     //error or data
                    _Record.WriteLog(strRecord + temp + "\r\n");
                }
                /* *********************************************/


                R_id = message[3];

                // While analyzer_stop is set, a frame from the receiver numbered totalReceiver
                // resets every receiver icon to its background image and drops its records. Frames
                // from other receivers still take the normal path below.
                if ((analyzer_stop == true)
                    && ((R_id) == totalReceiver))
                {
                    // Icons and images sit in zero-based arrays indexed by receiver number minus
                    // 1.
                    for(i=1; i<=totalReceiver; i++)
                    {
                        pixRArray[(i - 1)].Image = RImage_BK[i - 1];
                    }
                    return;
                }


                //R Error
                if ((int)message[1] == 0)
                {
                    // Status 0 marks a timeout for this receiver: its icon switches to the
                    // background image and its timeout count grows. The frame's records, if it has
                    // any, are still handled below.
                    pixRArray[R_id - 1].Image = RImage_BK[R_id - 1];
                    // TimeOutCount is only increased here; nothing in this method resets it.
                    TimeOutCount[R_id - 1]++;
                    _Record.WriteLog(String.Format("------------R[{0}]TimeoutCout:{1}\r\n", R_id, TimeOutCount[R_id - 1]));
                }
                else
                {
                    // Any nonzero status shows the receiver's normal image.
                    pixRArray[R_id - 1].Image = RImage[R_id - 1];
                }

                // A header-only frame stops after the status update.
                if (iCount == 0)               
                    return;

               
                // Record i starts at word 6 + i * 6; the offsets +0 to +5 in the comments below
                // are relative to that start.
                for (i = 0; i < iCount; i++)
                {
                    /***********TID Mapping***********/
                    Mconvert_tid = (uint)(message[i * 6 + 1 + 6] << 8) + message[i * 6 + 2 + 6];
                    // The TID is the word at +1 shifted left by 8 plus the word at +2, so 0x12 and
                    // 0x34 give 0x1234. It is looked up by linear search over MaxTag nodeinfo
                    // entries and the first match decides; an enabled match becomes that entry's
                    // 1-based number, so entry 4 gives tag 5.
                    for(j=0; j<MaxTag; j++)
                    {
                        if(Mconvert_tid == (int)nodeinfo[j].TID)
                        {
                            if(TagTimerEnable[j] == false)  //disable
                            {
                                // A disabled tag leaves Mconvert_tid holding the raw TID for the
                                // range check below.
                                break;
                            }
                            Mconvert_tid = (uint)(j + 1);
                            
                            _Record.WriteLog(String.Format("TID[{0:X}] Mapping Number={1}\r\n", nodeinfo[j].TID, Mconvert_tid));
                            break;
                        }
                        
                    }

                    // Only a value above MaxTag is rejected here, and only this record is skipped;
                    // the frame's later records are still handled.
                    if (Mconvert_tid > MaxTag)    //convert error or tag disable 
                    {
                        _Record.WriteLog(String.Format("TID[{0:X}] Convert Error!!\r\n", Mconvert_tid));
                        continue;
                    }

                    // latestid carries the same tag number as an int for the array and register
                    // arithmetic below.
                    latestid = ((int)Mconvert_tid);
                    id = 0;

                    // rankedRssi and the selected group are cleared per record, since they only hold
                    // values for the round being positioned.
                    rankedRssi[0] = rankedRssi[1] = rankedRssi[2] = rankedRssi[3] = rankedRssi[4] = 0;
       
                    // Selected_groupNum is reset for each record and set again only when this
                    // record closes a round.
                    Selected_groupNum = 0;

                    // update_sn holds the round last positioned for this tag, 0 before any, and
                    // nodeinfo sn holds the round each receiver last reported. A record can close
                    // a round only when this receiver's stored round differs from update_sn and
                    // the record carries the next number. Trace: after round 0x10 closes, every
                    // receiver stores 0x10; reports of 0x11 are only stored; when a receiver that
                    // stored 0x11 reports 0x12, round 0x11 is positioned.
                    if (update_sn[Mconvert_tid - 1] != nodeinfo[Mconvert_tid - 1].sn[R_id - 1]
                        && update_sn[Mconvert_tid - 1] != 0)      //update Mconvert_tid's rssi value
                    {

                        // The incoming sequence number must be the one after the stored one, which
                        // runs 1 to 255 and then 1 again. A stored 0x10 followed by 0x11
                        // triggers; a repeat of 0x10 or a jump to 0x13 does not.
                        if(((nodeinfo[Mconvert_tid - 1].sn[R_id - 1] % 255) + 1 == message[i * 6 + 5 + 6])
                         ||(((int)nodeinfo[Mconvert_tid - 1].sn[R_id - 1] == 255) && (message[i * 6 + 5 + 6]==1)))
                        {
                            // The log shows the last positioned round, the round this receiver
                            // stored, the tag, the receiver and the round just received.
                            _Record.WriteLog(String.Format("--------update_sn:{0:X}, nodeinfo_sn:{1:X}, t{2}_R[{3}]_latest_sn:{4:X}\r\n", update_sn[Mconvert_tid-1], nodeinfo[Mconvert_tid - 1].sn[R_id - 1], Mconvert_tid, R_id, message[i * 6 + 5 + 6]));
                            // The round positioned is the one this receiver stored before the new
                            // number arrived: stored 0x11 with incoming 0x12 sets update_sn to
                            // 0x11. This runs before the record's own reading is stored further
                            // down, so positioning sees only the closing round's values and
                            // earlier ones.
                            update_sn[Mconvert_tid - 1] = nodeinfo[Mconvert_tid - 1].sn[R_id - 1]; 

                            // Each tag owns six input registers starting at 0x4ba (1210) + (tag - 1) * 6:
                            // +0 type code, +1 tag number, +2 X, +3 Y, +4 alarm and power, and +5
                            // round number with the method code in the high byte. Tag 3 uses
                            // registers 1222 to 1227.
                            slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 1] = (ushort)latestid;
                            // Word +5 is rewritten with the bare round number, high byte 0. A
                            // method that places the tag then ORs its code into the high byte, so
                            // a closed round that gets no position keeps high byte 0.
                            slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5] = (ushort)(update_sn[latestid - 1]);

                            // The tag grid shows the round in hex, so round 17 appears as 11.
                            tagslist_sn["SN_r", (int)latestid - 1].Value = update_sn[latestid - 1].ToString("X");

                            // Stored RSSI is a raw byte; subtracting 256 gives the negative level
                            // compared throughout, so raw 200 is -56. The search starts at -256,
                            // which only a reading with a raw value above 0 can beat, and position
                            // 0 means no receiver has been found yet.
                            maxRSSI_value[latestid - 1][0] = -256;
                            maxRSSI_pos[latestid - 1][0] = 0;

                            // Only the first totalReceiver slots are searched, so beacon slots are
                            // left out. A receiver counts only if its stored round equals the
                            // round being positioned, and the strongest one picks the group.
                            for (j = 0; j < totalReceiver; j++)
                            {
                                if ((update_sn[latestid - 1] == (int)nodeinfo[latestid - 1].sn[j]) && ((nodeinfo[latestid - 1].rssi[j] - 256) > maxRSSI_value[latestid - 1][0]))
                                {
                                    maxRSSI_value[latestid - 1][0] = (nodeinfo[latestid - 1].rssi[j] - 256);
                                    maxRSSI_pos[latestid - 1][0] = (ushort)(j + 1);
                                }
                            }

                            // fieldStartIndex is added to every rank lookup below; with 0, rank 1
                            // of an alg table maps to index 0 of the ranked arrays.
                            fieldStartIndex = 0;
                            // id is the 1-based number of the strongest receiver for this round.
                            id = maxRSSI_pos[latestid - 1][0];
                            
                            // routerinfo holds groupNum counting from 1, so group 1 becomes index
                            // 0 into groupinfo and Group_posFun.
                            Selected_groupNum = (int)(routerinfo[id - 1].groupNum) - 1;

                            _Record.WriteLog(String.Format("---------maxRSSI_pos = {0}, maxRSSI_value={1}\r\n", maxRSSI_pos[latestid - 1][0], maxRSSI_value[latestid - 1][0]));
                            _Record.WriteLog(String.Format("---------Selected_groupNum = {0}\r\n", Selected_groupNum));
                            _Record.WriteLog(String.Format("{0}, TID[{1}]----Update....\r\n", strAdminTime, latestid));

                            // The tag type shown in the TagsList grid sets word +0: T01 to T04
                            // give codes 1 to 4.
                            switch (TagsList["Type_r", (int)latestid - 1].Value.ToString())
                            {
                                case "T01":
                                    slave.DataStore.InputRegisters[0x4ba + (latestid - 1) * 6] = 1;
                                    break;
                                case "T02":
                                    slave.DataStore.InputRegisters[0x4ba + (latestid - 1) * 6] = 2;
                                    break;
                                case "T03":
                                    slave.DataStore.InputRegisters[0x4ba + (latestid - 1) * 6] = 3;
                                    break;
                                case "T04":
                                    slave.DataStore.InputRegisters[0x4ba + (latestid - 1) * 6] = 4;
                                    break;
                                // Any other type leaves word +0 as it was.
                                default://"Router":
                                    break;
                            }
                            

                            /*---use reporter data to process----*/
                            sampleCount[latestid - 1] = 0;

                            // Maxfive_rssipos starts as the group's receiver numbers in group
                            // order; the rank sort below reorders it together with the readings,
                            // so afterwards entry r names the receiver of rank r + 1.
                            for (index = 0; index < groupinfo[Selected_groupNum].size; index++)
                            {
                                Maxfive_rssipos[latestid - 1][index] = groupinfo[Selected_groupNum].groupOfRouter[index];
                            }
                            // These log lines trace the selected group and its size before
                            // sampling.
                            _Record.WriteLog("-----------------p 2-----------\r\n");
                            _Record.WriteLog(String.Format("Selected_groupNum={0}, Selected_groupSize={1}\r\n", Selected_groupNum, groupinfo[Selected_groupNum].size));
                            _Record.WriteLog(String.Format("--------groupsize{0}----\r\n", groupinfo[Selected_groupNum].size));
                            // A member counts as a sample when its stored round is at least
                            // update_sn, that is, it reported the closing round or a later one.
                            // The three strongest samples are kept in descending order in
                            // maxRSSI_value and maxRSSI_pos by insertion: readings -60, -70 and
                            // -50 give [-60], then [-60, -70], then [-50, -60, -70].
                            for (index = 0; index < groupinfo[Selected_groupNum].size; index++)
                            {
                                _Record.WriteLog(String.Format( "--------update_sn={0}, nodeinfo_R{1}.sn={2}\r\n", update_sn[latestid - 1], groupinfo[Selected_groupNum].groupOfRouter[index], nodeinfo[latestid - 1].sn[groupinfo[Selected_groupNum].groupOfRouter[index] - 1]));
                                // The test compares round numbers as plain integers.
                                if (update_sn[latestid - 1] <= nodeinfo[latestid - 1].sn[groupinfo[Selected_groupNum].groupOfRouter[index] - 1])
                                {
                                    // The first sample replaces the whole-receiver maximum found
                                    // above, so from here maxRSSI holds values from the selected
                                    // group only.
                                    if (sampleCount[latestid - 1] == 0)
                                    {
                                        maxRSSI_value[latestid - 1][0] = (nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256);
                                        maxRSSI_pos[latestid - 1][0] = groupinfo[Selected_groupNum].groupOfRouter[index];
                                        // maxSn follows the round of whichever sample is currently
                                        // strongest.
                                        maxSn[latestid - 1] = nodeinfo[latestid - 1].sn[groupinfo[Selected_groupNum].groupOfRouter[index] - 1];
                                    }
                                    else if (sampleCount[latestid - 1] == 1)
                                    {
                                        // For the second sample the new reading either takes first
                                        // place, pushing the old first into second, or becomes
                                        // second.
                                        if ((nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256) > maxRSSI_value[latestid - 1][0])
                                        {
                                            maxRSSI_value[latestid - 1][1] = maxRSSI_value[latestid - 1][0];
                                            maxRSSI_value[latestid - 1][0] = (nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256);
                                            maxRSSI_pos[latestid - 1][1] = maxRSSI_pos[latestid - 1][0];
                                            maxRSSI_pos[latestid - 1][0] = groupinfo[Selected_groupNum].groupOfRouter[index];
                                            maxSn[latestid - 1] = nodeinfo[latestid - 1].sn[groupinfo[Selected_groupNum].groupOfRouter[index] - 1];

                                        }
                                        else
                                        {
                                            // A second sample not stronger than the first, an
                                            // equal one included, goes to second place.
                                            maxRSSI_value[latestid - 1][1] = (nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256);
                                            maxRSSI_pos[latestid - 1][1] = groupinfo[Selected_groupNum].groupOfRouter[index];
                                        }
                                    }
                                    else
                                    {
                                        // From the third sample on, the reading takes the first
                                        // place it beats and shifts the weaker entries down one;
                                        // the old third entry falls off.
                                        if ((nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256) > maxRSSI_value[latestid - 1][0])
                                        {
                                            maxRSSI_value[latestid - 1][2] = maxRSSI_value[latestid - 1][1];
                                            maxRSSI_value[latestid - 1][1] = maxRSSI_value[latestid - 1][0];
                                            maxRSSI_value[latestid - 1][0] = (nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256);
                                            maxRSSI_pos[latestid - 1][2] = maxRSSI_pos[latestid - 1][1];
                                            maxRSSI_pos[latestid - 1][1] = maxRSSI_pos[latestid - 1][0];
                                            maxRSSI_pos[latestid - 1][0] = groupinfo[Selected_groupNum].groupOfRouter[index];
                                            maxSn[latestid - 1] = nodeinfo[latestid - 1].sn[groupinfo[Selected_groupNum].groupOfRouter[index] - 1];
                                        }                                        
                                        else if ((nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256) > maxRSSI_value[latestid - 1][1])
                                        {
                                            // Beating only the current second place pushes the
                                            // second into third.
                                            maxRSSI_value[latestid - 1][2] = maxRSSI_value[latestid - 1][1];
                                            maxRSSI_value[latestid - 1][1] = (nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256);
                                            maxRSSI_pos[latestid - 1][2] = maxRSSI_pos[latestid - 1][1];
                                            maxRSSI_pos[latestid - 1][1] = groupinfo[Selected_groupNum].groupOfRouter[index];
                                        }
                                        else if (sampleCount[latestid - 1] == 2)
                                        {
                                            // The third sample fills third place as it is, since
                                            // that place holds nothing from this round yet.
                                            maxRSSI_value[latestid - 1][2] = (nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256);
                                            maxRSSI_pos[latestid - 1][2] = groupinfo[Selected_groupNum].groupOfRouter[index];
                                        }
                                        else if ((nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256) > maxRSSI_value[latestid - 1][2])
                                        {
                                            // Fourth and later samples replace third place only
                                            // when stronger than it.
                                            maxRSSI_value[latestid - 1][2] = (nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256);
                                            maxRSSI_pos[latestid - 1][2] = groupinfo[Selected_groupNum].groupOfRouter[index];
                                        }

                                    }
                                    // sampleCount ends as the number of group members that
                                    // reported the round, and it picks the method below.
                                    sampleCount[latestid - 1]++;
                                }
                                else
                                {
                                    // A member that has not reached the round gets raw reading 1,
                                    // level -255, which ranks it after every member with a raw
                                    // reading above 1 in the sort below.
                                    nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] = 1;
                                }        
                            }

                           // The strongest sample of the group is logged before ranking.
                           _Record.WriteLog("-----------------p3-----------\r\n");
                           _Record.WriteLog(String.Format("----maxRSSI_value[{0}][0]={1}, maxRSSI_pos[{2}][0]={3}\r\n", latestid - 1, maxRSSI_value[latestid - 1][0], latestid - 1, maxRSSI_pos[latestid - 1][0]));
                            /*Point confirmation*/
                            rssiTemp = 0;
                            findex = 0;
                            // At most five ranks are used, matching the five entries of rankedRssi
                            // and the largest method below.
                            validCount = sampleCount[latestid - 1];
                            // The log shows the full sample count even when more than five members
                            // reported.
                            _Record.WriteLog(String.Format("-----sampleCount={0}!!------\r\n", sampleCount[latestid - 1]));
                            // Ranks beyond five are not sorted or copied.
                            if (sampleCount[latestid - 1] >= 5)
                                validCount = 5;

                            // A partial selection sort ranks the group's readings in descending
                            // order, one rank per pass. Readings are swapped between the members'
                            // slots while Maxfive_rssipos swaps in step, so it records which
                            // receiver each ranked value came from. Group [2, 5, 7] with raw 180,
                            // 200, 190 ends with 200, 190, 180 in the slots of receivers 2, 5, 7
                            // and Maxfive_rssipos [5, 7, 2].
                            for (index = 0; index < validCount; index++)
                            {
                                for (j = (index + 1); j < groupinfo[Selected_groupNum].size; j++)
                                {
                                    // The test uses >=, so an equal reading later in the group
                                    // also swaps forward.
                                    if (nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[j] - 1] >= nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1])
                                    {
                                        // The raw values move between receiver slots in nodeinfo;
                                        // groupOfRouter itself is not changed.
                                        rssiTemp = nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1];
                                        nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] = nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[j] - 1];
                                        nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[j] - 1] = rssiTemp;
                                        findex = Maxfive_rssipos[latestid - 1][index];
                                        Maxfive_rssipos[latestid - 1][index] = Maxfive_rssipos[latestid - 1][j];
                                        Maxfive_rssipos[latestid - 1][j] = (ushort)findex;

                                    }
                                }
                                // Each rank is logged as its level, raw minus 256, with the
                                // receiver it came from.
                                _Record.WriteLog("---------rssi sort[" + index.ToString() + "]: " + (nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1] - 256).ToString() + ", Router:" + Maxfive_rssipos[latestid - 1][index].ToString() + "\r\n");
                            }
                            // The ranked values are copied out first because the write-back below
                            // targets slots 0 to validCount - 1, which can belong to group
                            // members. With group [2, 1], rank 2 sits in slot 0 and would be lost
                            // when rank 1 is written there.
                            for (index = 0; index < validCount; index++)
                            {
                                rankedRssi[index] = nodeinfo[latestid - 1].rssi[groupinfo[Selected_groupNum].groupOfRouter[index] - 1];
                            }
                            // Slots 0 to validCount - 1 of the tag's rssi now hold the ranked raw
                            // values, strongest first, replacing those receivers' own stored
                            // readings. Later checks read the tag's rssi by rank, through alg
                            // table entries plus fieldStartIndex minus 1.
                            for (index = 0; index < validCount; index++)
                            {
                                nodeinfo[latestid - 1].rssi[index] = rankedRssi[index];
                            }

                            //determine which method based on time sample quantity
                            /*-------------------------------------------------------------------*/
                            if ((sampleCount[latestid - 1] == 1) || (Group_posFun[Selected_groupNum] == 0))  //True: 1 Router Method
                            {
                                // Methods are tested in order. One sample or group setting 0 uses
                                // the strongest receiver alone, and two samples or setting 1
                                // interpolate between two. With setting 2, exactly 3, exactly 4,
                                // or 5 and more samples pick the triangulating methods. Any other
                                // combination positions nothing, and the round is still closed.
                                // This one-receiver body, like the two- and three-receiver ones,
                                // runs only while Debug1_4 is set.
                                if (Debug1_4)
                                {
                                    _Record.WriteLog("-----------1 Router method!------------\r\n");
                                    // rssiHold 0 turns the threshold off. Otherwise the strongest
                                    // level must be above the receiver's rssiHold, or the icon and
                                    // registers are left alone while the round is still closed.
                                    // Mconvert_tid equals latestid here.
                                    if ((routerinfo[maxRSSI_pos[Mconvert_tid - 1][0] - 1].rssiHold == 0) || (maxRSSI_value[Mconvert_tid - 1][0] > routerinfo[maxRSSI_pos[Mconvert_tid - 1][0] - 1].rssiHold))
                                    {
                                        // TolerantCount for the tag is set to 0 each time a one-
                                        // or two-receiver placement runs.
                                        TolerantCount[latestid - 1] = 0;
                                        _Record.WriteLog("-----------GoGo1!------------\r\n");
                                        // Each tag's PictureBox is made on first placement and
                                        // reused afterwards.
                                        if (peoArray[latestid - 1] == null)
                                        {
                                            PictureBox obj = new PictureBox();
                                            peoArray[latestid - 1] = obj;
                                        }
                                        // The published point is the strongest receiver's Px and
                                        // Py plus 50: Px 300 gives 350 in word +2.
                                        slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 2] = (ushort)(Convert.ToInt32(Px[maxRSSI_pos[latestid - 1][0] - 1]) + 50);
                                        slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 3] = (ushort)(Convert.ToInt32(Py[maxRSSI_pos[latestid - 1][0] - 1]) + 50);

                                        // Method code 1 goes into the high byte of word +5: round
                                        // 0x11 becomes 0x0111.
                                        slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5] = (ushort)((int)(slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5]) | 0x100);
                                        // The logged coordinates are the icon's corner, the
                                        // published point minus 13.
                                        _Record.WriteLog(strAdminTime + ", Tag No." + latestid + "<" + maxRSSI_pos[latestid - 1][0].ToString() + "-->:( " + (Convert.ToInt32(Px[maxRSSI_pos[latestid - 1][0] - 1]) + 50 - 13) + ", " + (Convert.ToInt32(Py[maxRSSI_pos[latestid - 1][0] - 1]) + 50 - 13) + " )\r\n");
                                        _Record.WriteLog("(------case 1_points:(" + (Convert.ToInt32(Px[maxRSSI_pos[latestid - 1][0] - 1]) + 50 - 13).ToString() + ", " + (Convert.ToInt32(Py[maxRSSI_pos[latestid - 1][0] - 1]) + 50 - 13).ToString() + " )\r\n");

                                        // Image priority: the focused tag, then an alarm, then a
                                        // low power count of 10 or more, then the default image.
                                        if ((focusIndex != 0) && (focusIndex == latestid))
                                        {
                                            peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_p;
                                        }
                                        else if (alarmStatus[latestid - 1] == true)
                                        {
                                            peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_r;
                                        }
                                        else if (LowPowerCount[latestid - 1] >= 10)
                                        {
                                            peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_y;
                                        }
                                        else
                                        {
                                            peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_b;
                                        }

                                        SetPictureBoxTransparent(peoArray[latestid - 1], peoArray[latestid - 1].Image);

                                        // The icon is drawn 13 up and to the left of the published
                                        // point, so 350 becomes 337. The one-receiver method moves
                                        // the icon straight there with no step limit.
                                        x_var = (int)(Convert.ToInt32(Px[maxRSSI_pos[latestid - 1][0] - 1]) + 50 - 13);
                                        y_var = (int)(Convert.ToInt32(Py[maxRSSI_pos[latestid - 1][0] - 1]) + 50 - 13);

                                        peoArray[latestid - 1].Location = new System.Drawing.Point(x_var, y_var);
                                        peoArray[latestid - 1].SizeMode = PictureBoxSizeMode.AutoSize;
                                        // The icon is attached to pictureBox1 only while
                                        // calendar_main_panel is hidden; when the panel is shown,
                                        // only the icon's image and location change.
                                        if(calendar_main_panel.Visible == false)
                                        {
                                            this.pictureBox1.Controls.Add(peoArray[latestid - 1]);
                                            peoArray[latestid - 1].BringToFront();
                                        }
                                        // The label sits 5 left of and 30 below the icon and shows
                                        // the tag description and the round in hex.
                                        peoLabel[latestid - 1].Location = new System.Drawing.Point(x_var - 5, y_var + 30);
                                        peoLabel[latestid - 1].Size = new System.Drawing.Size(130, 15);
                                        peoLabel[latestid - 1].Text = TagsList["Descrption_r", (int)latestid-1].Value.ToString() + "," + update_sn[Mconvert_tid - 1].ToString("X2");
                                        peoLabel[latestid - 1].Name = "people_lab" + latestid;
                                        peoLabel[latestid - 1].BackColor = System.Drawing.Color.YellowGreen;
                                        // Setting Parent attaches the label to pictureBox1 whether
                                        // or not the calendar panel is shown.
                                        peoLabel[latestid - 1].Parent = pictureBox1;
                                        peoLabel[latestid - 1].BringToFront();

                                        // The focused tag's icon is raised last so it stays above
                                        // the others.
                                        if (focusIndex != 0)
                                            peoArray[focusIndex - 1].BringToFront();
                                    }
                                }
                            }
                            else if ((sampleCount[latestid - 1] == 2) || (Group_posFun[Selected_groupNum] == 1))        //True: 2 Routers Method
                            {
                                // The two-receiver method also runs only while Debug1_4 is set,
                                // and it has no rssiHold check.
                                if (Debug1_4)
                                {
                                    _Record.WriteLog("-----------2 Routers method!------------\r\n");
                                    TolerantCount[latestid - 1] = 0;
                                    // firstIdx and secondIdx are zero-based indexes of the strongest and
                                    // second strongest receivers.
                                    firstIdx = maxRSSI_pos[latestid - 1][0] - 1;
                                    secondIdx = maxRSSI_pos[latestid - 1][1] - 1;
                                    // Each level is a stored negative reading divided by leveld,
                                    // before the power-weighted split.
                                    xlevel = maxRSSI_value[latestid - 1][0] / leveld;
                                    ylevel = maxRSSI_value[latestid - 1][1] / leveld;

                                    // xratio is ylevel to the power p over the sum of both powers,
                                    // and yratio the reverse, each rounded to one decimal. With
                                    // xlevel 2, ylevel 3 and powvalue 2, xratio is 9/13 rounded to
                                    // 0.7 and yratio 4/13 rounded to 0.3.
                                    xratio = Math.Round(Math.Pow(ylevel, (double)powvalue) / (Math.Pow(xlevel, (double)powvalue) + Math.Pow(ylevel, (double)powvalue)), 1);
                                    yratio = Math.Round(Math.Pow(xlevel, (double)powvalue) / (Math.Pow(xlevel, (double)powvalue) + Math.Pow(ylevel, (double)powvalue)), 1);

                                    // Both branches put the point xratio of the way from the
                                    // second receiver toward the first, up to rounding. Px first
                                    // 300 and second 100 give 200 * 0.7 + 100 + 50 = 290; first
                                    // 100 and second 300 give 200 * 0.3 + 100 + 50 = 210, which is
                                    // 160 plus the offset. The +50 matches the one-receiver
                                    // offset.
                                    if (Px[firstIdx] > Px[secondIdx])
                                        x_var = ((int)((Px[firstIdx] - Px[secondIdx]) * xratio)) + Px[secondIdx] + 50;
                                    else
                                        x_var = ((int)((Px[secondIdx] - Px[firstIdx]) * yratio)) + Px[firstIdx] + 50;

                                    // Y uses the same two fractions along the Y axis.
                                    if (Py[firstIdx] > Py[secondIdx])
                                        y_var = ((int)((Py[firstIdx] - Py[secondIdx]) * xratio)) + Py[secondIdx] + 50;
                                    else
                                        y_var = ((int)((Py[secondIdx] - Py[firstIdx]) * yratio)) + Py[firstIdx] + 50;


                                    // The icon is created on first placement, as in the
                                    // one-receiver method.
                                    if (peoArray[latestid - 1] == null)
                                    {
                                        PictureBox obj = new PictureBox();
                                        peoArray[latestid - 1] = obj;
                                    }
                                    
                                    // Both coordinates already carry the +50 offset from the
                                    // interpolation.
                                    slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 2] = (ushort)(x_var);
                                    slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 3] = (ushort)(y_var);

                                    // Method code 2 goes into the high byte of word +5.
                                    slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5] = (ushort)((int)(slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5]) | 0x200);

                                    
                                    // The log shows both receiver numbers run together, then the
                                    // icon corner.
                                    _Record.WriteLog(strAdminTime + ", Tag No." + latestid + "<" + maxRSSI_pos[latestid - 1][0].ToString() + maxRSSI_pos[latestid - 1][1].ToString() + "->:");
                                    _Record.WriteLog("(------case 2_points:(" + ((int)x_var - 13).ToString() + ", " + ((int)y_var - 13).ToString() + " )\r\n");

                                    // Same image priority as the one-receiver method.
                                    if ((focusIndex != 0) && (focusIndex == latestid))
                                    {
                                        peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_p;
                                    }
                                    else if (alarmStatus[latestid - 1] == true)
                                    {
                                        peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_r;
                                    }
                                    else if (LowPowerCount[latestid - 1] >= 10)
                                    {
                                        peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_y;
                                    }
                                    else
                                    {
                                        peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_b;
                                    }
                                    SetPictureBoxTransparent(peoArray[latestid - 1], peoArray[latestid - 1].Image);


                                    // The icon moves at most move_bound pixels per placement
                                    // toward its target, the published point minus 13. The limit
                                    // is skipped when move_bound is 0, when the icon sits at X or
                                    // Y 0 as a new one does, when it is already at the target, or
                                    // when the target is no farther than move_bound; then the icon
                                    // jumps straight there.
                                    if ((move_bound != 0)
                                        && (peoArray[latestid - 1].Location.X != 0)
                                        && (peoArray[latestid - 1].Location.Y != 0)
                                        && ((peoArray[latestid - 1].Location.X != (x_var - 13))
                                        || (peoArray[latestid - 1].Location.Y != (y_var - 13)))
                                        && (move_bound < (Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))))
                                    {
                                        // The step is the direction to the target scaled to length
                                        // move_bound, each part truncated to int. From (100, 100)
                                        // toward a target at (160, 180), distance 100, a bound of
                                        // 20 moves the icon by (12, 16) to (112, 116).
                                        x_var2 = 
                                            peoArray[latestid - 1].Location.X + 
                                            (int)(
                                                (((x_var - 13) - peoArray[latestid - 1].Location.X) * move_bound)
                                                /(Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))
                                            );
                                        y_var2 =
                                            peoArray[latestid - 1].Location.Y +
                                            (int)(
                                                (((y_var - 13) - peoArray[latestid - 1].Location.Y) * move_bound)
                                                /(Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))
                                            );

                                    }
                                    else
                                    {
                                        // Short moves and the cases listed above place the icon
                                        // exactly on the target.
                                        x_var2 = x_var - 13;
                                        y_var2 = y_var - 13;
                                    }

                                    // Only the icon lags; the registers above already hold the
                                    // full computed point.
                                    peoArray[latestid - 1].Location = new System.Drawing.Point(x_var2, y_var2);
                                    peoArray[latestid - 1].SizeMode = PictureBoxSizeMode.AutoSize;
                                    if(calendar_main_panel.Visible == false)
                                    {
                                        this.pictureBox1.Controls.Add(peoArray[latestid - 1]);
                                        peoArray[latestid - 1].BringToFront();
                                    }
                                    // The label follows the icon's stepped position, not the
                                    // target.
                                    peoLabel[latestid - 1].Location = new System.Drawing.Point(x_var2 - 5, y_var2 + 30);
                                    peoLabel[latestid - 1].Size = new System.Drawing.Size(130, 15);
                                    peoLabel[latestid - 1].Text = TagsList["Descrption_r", (int)latestid - 1].Value.ToString() + "," + update_sn[Mconvert_tid - 1].ToString("X2");
                                    peoLabel[latestid - 1].Name = "people_lab" + latestid;
                                    peoLabel[latestid - 1].BackColor = System.Drawing.Color.YellowGreen;
                                    peoLabel[latestid - 1].Parent = pictureBox1;
                                    peoLabel[latestid - 1].BringToFront();

                                    // The focused tag's icon is raised last so it stays on top.
                                    if (focusIndex != 0)
                                        peoArray[focusIndex - 1].BringToFront();
                                }
                            }
                            else if ((sampleCount[latestid - 1] == 3) && Group_posFun[Selected_groupNum] == 2)  //True: 3 Routers Method
                            {
                                // The three-receiver body runs only while Debug1_4 is set;
                                // otherwise the round is closed with no position.
                                if (Debug1_4)
                                {
                                    out_rssi = 0;
                                    in_rssi = 0;
                                    _Record.WriteLog("-----------3 Routers method!------------\r\n");
                                    // premappoint3 runs once for each of rows 0 to 2 of
                                    // alg_table1, with the row's two entries and a receiver count
                                    // of 3.
                                    for (index = 0; index < 3; index++)
                                    {
                                        premappoint3((uint)latestid, (uint)index, alg_table1[index][0], alg_table1[index][1], 3);   //latestid, times, temp1, temp2, count                          
                                    }
                                    
                                    // If isbeeLine is true for rank row 0 of alg_table5, the point
                                    // is the midpoint of temp_CentroidX/Y slots 0 and 1, read
                                    // right after premappoint_centroid runs for entries 0 and 1 of
                                    // alg_table3 row 0. Otherwise six candidate points are built
                                    // and filtered.
                                    if (isbeeLine((uint)latestid, alg_table5[0], 5)) //get the point 
                                    {
                                        _Record.WriteLog("-------isbeeLine!!!!!-----\r\n");
                                        for (index = 0; index < 2; index++)
                                        {
                                            premappoint_centroid((uint)latestid, (uint)index, alg_table3[0][index], 3); //table3
                                        }

                                        // Halves are taken in double and truncated: 101 and 104
                                        // give 102.
                                        PxPoint[latestid - 1][0] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2.0);
                                        PyPoint[latestid - 1][0] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2.0);
                                    }
                                    else
                                    {
                                        // func3 runs for the entry pairs (0, 1), (0, 2) and (1, 2)
                                        // of alg_table3 row 0; each pair's two candidates are read
                                        // back from slots points * 2 and points * 2 + 1, filling
                                        // slots 0 to 5.
                                        points = 0;
                                        for (index = 0; index < 2; index++)
                                        {
                                            for (j = (index + 1); j < 3; j++)
                                            {
                                                func3(0, (uint)latestid, (uint)(points * 2), alg_table3[0][index], alg_table3[0][j]);
                                                _Record.WriteLog("(" + PxPoint[latestid - 1][points * 2].ToString() + ", " + PyPoint[latestid - 1][points * 2].ToString() + "), (" + PxPoint[latestid - 1][points * 2 + 1].ToString() + ", " + PyPoint[latestid - 1][points * 2 + 1].ToString() + ")\r\n");
                                                points++;
                                            }
                                        }

                                        // points = 6 is a flag: it stays 6 only if all six
                                        // candidates are usable, and the scan sets it to 0 when it
                                        // falls back.
                                        isEQ = false;
                                        x_var = y_var = 0;
                                        points = 6;

                                        // The scan sums the X and Y of usable candidates and stops
                                        // at the first one marked -999999 in either coordinate.
                                        for (index = 0; index < 6; index++)
                                        {
                                            if ((PxPoint[latestid - 1][index] <= -999999) || (PyPoint[latestid - 1][index] <= -999999))
                                            {
                                                // Fallback: when the level at the rank named by
                                                // alg_table3 row 0, entry 0 is weaker than -38, the
                                                // point is the midpoint of centroid slots 0 and 1
                                                // after premappoint_centroid runs for all three
                                                // entries; at -38 or stronger, the tag is put on the
                                                // strongest ranked receiver.
                                                if ((int)(nodeinfo[latestid - 1].rssi[alg_table3[0][0] + fieldStartIndex - 1] - 256) < -38) //-38 level dBm
                                                {
                                                    for (j = 0; j < 3; j++)
                                                    {
                                                        premappoint_centroid((uint)latestid, (uint)j, alg_table3[0][j], 3);
                                                    }
                                                    PxPoint[latestid - 1][0] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2.0);
                                                    PyPoint[latestid - 1][0] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2.0);
                                                    points = 0;
                                                    _Record.WriteLog("------------fill point-----------(" + (int)PxPoint[latestid - 1][0] + ", " + (int)PyPoint[latestid - 1][0] + ")\r\n");
                                                }
                                                else
                                                {
                                                    // The rank-1 receiver comes from Maxfive_rssipos at
                                                    // fieldStartIndex, and its Px and Py get the usual
                                                    // +50.
                                                    PxPoint[latestid - 1][0] = Convert.ToInt32(Px[Maxfive_rssipos[latestid - 1][fieldStartIndex] - 1]) + 50;
                                                    PyPoint[latestid - 1][0] = Convert.ToInt32(Py[Maxfive_rssipos[latestid - 1][fieldStartIndex] - 1]) + 50;
                                                    points = 0;
                                                    _Record.WriteLog("Maxfive_rssipos[" + (latestid - 1) + "][0]:" + (Maxfive_rssipos[latestid - 1][fieldStartIndex] - 1) + "\r\n");
                                                    _Record.WriteLog("------------fill R point-----------(" + (int)PxPoint[latestid - 1][0] + ", " + (int)PyPoint[latestid - 1][0] + ")\r\n");
                                                }
                                                // The partial sums are dropped; slot 0 already holds
                                                // the result, and points = 0 skips the filter below.
                                                break;
                                            }
                                            else
                                            {
                                                x_var += PxPoint[latestid - 1][index];
                                                y_var += PyPoint[latestid - 1][index];
                                            }
                                        }

                                        // With six usable candidates, they are split at the mean X
                                        // into an upper and a lower group, each group is averaged,
                                        // and the group average nearer the receivers' centre is
                                        // taken.
                                        if (points == 6) //filtering discrete
                                        {
                                            // Integer division truncates toward zero; X values
                                            // 100, 102, 104, 200, 202 and 204 give a mean of 152.
                                            x_var = (int)(x_var / points);
                                            y_var = (int)(y_var / points);
                                            out_rssi = 0;
                                            in_rssi = 0;
                                            x_var2 = 0;
                                            y_var2 = 0;
                                            points = 0;

                                            for (index = 0; index < 6; index++)
                                            {
                                                // A candidate equal to the mean goes to the upper
                                                // group. The largest X is never below the truncated
                                                // mean, so the upper group is never empty and the
                                                // division by points below has a nonzero count. In
                                                // the example the upper X average is 202 and the
                                                // lower 102.
                                                if (PxPoint[latestid-1][index] >= x_var)
                                                {
                                                    out_rssi += PxPoint[latestid - 1][index];
                                                    x_var2 += PyPoint[latestid - 1][index];
                                                    points++;
                                                }
                                                else
                                                {
                                                    in_rssi += PxPoint[latestid - 1][index];
                                                    y_var2 += PyPoint[latestid - 1][index];
                                                }

                                            }
                                            out_rssi = (int)(out_rssi / points);
                                            x_var2 = (int)(x_var2 / points);
                                            // The lower side holds the other 6 - points
                                            // candidates, none when every X equals the mean.
                                            in_rssi = (int)(in_rssi / Math.Max(6 - points, 1));
                                            y_var2 = (int)(y_var2 / Math.Max(6 - points, 1));
                                            isEQ = false;
                                            // A test passes when some candidate lies within 5 of
                                            // the upper or the lower X average, as 200 does for
                                            // 202 above. If no test passes for any candidate, the
                                            // set is taken as scattered.
                                            for (index = 0; index < 6; index++)
                                            {
                                                if ((out_rssi <= PxPoint[latestid - 1][index] + 5) && (out_rssi >= PxPoint[latestid - 1][index] - 5))
                                                    isEQ = true;
                                                else if ((in_rssi <= (PxPoint[latestid - 1][index] + 5)) && (in_rssi >= (PxPoint[latestid - 1][index] - 5)))
                                                    isEQ = true;
                                            }
                                            if (isEQ == false)
                                            {
                                                if (Debug)
                                                    _Record.WriteLog("-----------fault[-]:Discrete-------------------\r\n");
                                                // The round gets no position: it is closed, and
                                                // this record is still stored.
                                                goto close_round;
                                            }

                                            // The reference point is the integer mean of the Px
                                            // and Py of the three receivers whose ranks are listed
                                            // in alg_table5 row 0, each found through
                                            // Maxfive_rssipos.
                                            x_var = (int)((Px[Maxfive_rssipos[latestid - 1][alg_table5[0][0] + fieldStartIndex - 1] - 1] + Px[Maxfive_rssipos[latestid - 1][alg_table5[0][1] + fieldStartIndex - 1] - 1] + Px[Maxfive_rssipos[latestid - 1][alg_table5[0][2] + fieldStartIndex - 1] - 1]) / 3);
                                            y_var = (int)((Py[Maxfive_rssipos[latestid - 1][alg_table5[0][0] + fieldStartIndex - 1] - 1] + Py[Maxfive_rssipos[latestid - 1][alg_table5[0][1] + fieldStartIndex - 1] - 1] + Py[Maxfive_rssipos[latestid - 1][alg_table5[0][2] + fieldStartIndex - 1] - 1]) / 3);

                                            // The nearer group average wins, and a tie keeps the
                                            // upper group. Reference (150, 100), upper (202, 110)
                                            // and lower (102, 90) give distances of about 52.9 and
                                            // 49.0, so the lower average is written to slot 0.
                                            if (Math.Sqrt(Math.Pow(x_var - out_rssi, 2) + Math.Pow(y_var - x_var2, 2)) > Math.Sqrt(Math.Pow(x_var - in_rssi, 2) + Math.Pow(y_var - y_var2, 2)))
                                            {
                                                PxPoint[latestid - 1][0] = in_rssi;
                                                PyPoint[latestid - 1][0] = y_var2;

                                            }
                                            else
                                            {
                                                PxPoint[latestid - 1][0] = out_rssi;
                                                PyPoint[latestid - 1][0] = x_var2;

                                            }

                                            // Debug adds the chosen point to the record log.
                                            if (Debug)
                                            {
                                                _Record.WriteLog("-----------thr Temp:(" + PxPoint[latestid - 1][0].ToString() + ", " + PyPoint[latestid - 1][0].ToString() + ")-------------------\r\n");
                                            }
                                        }
                                        if (Debug)
                                            _Record.WriteLog("------invalidCount:" + invalidCount + "\r\n");
                                    }
                                    // Slot 0 now holds the result of whichever path ran: midpoint,
                                    // fallback or filtered average.
                                    x_var = (int)(PxPoint[latestid - 1][0]);
                                    y_var = (int)(PyPoint[latestid - 1][0]);

                                    _Record.WriteLog("------case 3_points:(" + x_var + ", " + y_var + ")\r\n");

                                    // A sentinel left in slot 0 closes the round with no
                                    // position, as a scattered set does above.
                                    if (x_var == -999999)
                                        goto close_round;

                                    // The point is clamped into the configured map bounds: X 40
                                    // with minPx 50 becomes 50.
                                    if (x_var < minPx) x_var = minPx;
                                    if (x_var > MaxPx) x_var = MaxPx;
                                    if (y_var < minPy) y_var = minPy;
                                    if (y_var > MaxPy) y_var = MaxPy;

                                    if (peoArray[latestid - 1] == null)
                                    {
                                        PictureBox obj = new PictureBox();
                                        peoArray[latestid - 1] = obj;
                                    }

                                    // The registers get the clamped point with no further offset.
                                    slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 2] = (ushort)(x_var);
                                    slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 3] = (ushort)(y_var);

                                    // Method code 3 goes into the high byte of word +5.
                                    slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5] = (ushort)((int)(slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5]) | 0x300);

                                    // Same image priority as the other methods.
                                    if ((focusIndex != 0) && (focusIndex == latestid))
                                    {
                                        peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_p;
                                    }
                                    else if (alarmStatus[latestid - 1] == true)
                                    {
                                        peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_r;
                                    }
                                    else if (LowPowerCount[latestid - 1] >= 10)
                                    {
                                        peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_y;
                                    }
                                    else
                                    {
                                        peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_b;
                                    }
                                    SetPictureBoxTransparent(peoArray[latestid - 1], peoArray[latestid - 1].Image);


                                    // Same step limit toward the point minus 13 as the
                                    // two-receiver method.
                                    if ((move_bound != 0)
                                        && (peoArray[latestid - 1].Location.X != 0)
                                        && (peoArray[latestid - 1].Location.Y != 0)
                                        && ((peoArray[latestid - 1].Location.X != x_var)
                                        || (peoArray[latestid - 1].Location.Y != y_var))
                                        && (move_bound < (Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))))
                                    {
                                        x_var2 =
                                            peoArray[latestid - 1].Location.X +
                                            (int)(
                                                (((x_var - 13) - peoArray[latestid - 1].Location.X) * move_bound)
                                                / (Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))
                                            );
                                        y_var2 =
                                            peoArray[latestid - 1].Location.Y +
                                            (int)(
                                                (((y_var - 13) - peoArray[latestid - 1].Location.Y) * move_bound)
                                                / (Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))
                                            );

                                    }
                                    else
                                    {
                                        x_var2 = x_var - 13;
                                        y_var2 = y_var - 13;
                                    }

                                    // Icon and label are placed as in the two-receiver method.
                                    peoArray[latestid - 1].Location = new System.Drawing.Point(x_var2, y_var2);
                                    peoArray[latestid - 1].SizeMode = PictureBoxSizeMode.AutoSize;
                                    if(calendar_main_panel.Visible == false)
                                    {
                                        this.pictureBox1.Controls.Add(peoArray[latestid - 1]);
                                        peoArray[latestid - 1].BringToFront();
                                    }
                                    peoLabel[latestid - 1].Location = new System.Drawing.Point(x_var2 - 5, y_var2 + 30);
                                    peoLabel[latestid - 1].Size = new System.Drawing.Size(130, 15);
                                    peoLabel[latestid - 1].Text = TagsList["Descrption_r", (int)latestid - 1].Value.ToString() + "," + update_sn[Mconvert_tid - 1].ToString("X2");
                                    peoLabel[latestid - 1].Name = "people_lab" + latestid;
                                    peoLabel[latestid - 1].BackColor = System.Drawing.Color.YellowGreen;
                                    peoLabel[latestid - 1].Parent = pictureBox1;
                                    peoLabel[latestid - 1].BringToFront();

                                    if (focusIndex != 0)
                                        peoArray[focusIndex - 1].BringToFront();
                                }
                            }
                            else if ((sampleCount[latestid - 1] == 4) && Group_posFun[Selected_groupNum] == 2)  //True: 4 Routers Method
                            {
                                // The four-receiver method is not gated by Debug1_4; Debug only
                                // adds log lines.
                                if (Debug)
                                {
                                    _Record.WriteLog("-----------4 Routers method!------------\r\n");
                                }
                                out_rssi = 0;
                                in_rssi = 0;
                                // premappoint3 runs for rows 0 to 5 of alg_table1 with a receiver
                                // count of 4.
                                for (index = 0; index < 6; index++)
                                {
                                    premappoint3((uint)latestid, (uint)index, alg_table1[index][0], alg_table1[index][1], 4);   //latestid, times, temp1, temp2, count                          
                                }
                                // points starts at the four triples and drops by one per scattered
                                // triple; here it only feeds the log until it is reset.
                                points = 4;
                                // invalidCount is reset so that scattered triples of an earlier
                                // record in the frame do not count.
                                invalidCount = 0;
                                // Each of four triples, one row of alg_table5 and alg_table3,
                                // yields one result in slot index * 6, that is 0, 6, 12 or 18; its
                                // six candidates use slots index * 6 to index * 6 + 5.
                                for (index = 0; index < 4; index++)
                                {
                                    // A true isbeeLine gives the midpoint of two centroids,
                                    // computed with a count of 5.
                                    if (isbeeLine((uint)latestid, alg_table5[index], 5) == true) //get the point                                 
                                    {
                                        for (j = 0; j < 2; j++)
                                        {
                                            premappoint_centroid((uint)latestid, (uint)j, alg_table3[index][j], 5); //table3
                                        }
                                        PxPoint[latestid - 1][index * 6] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2.0);
                                        PyPoint[latestid - 1][index * 6] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2.0);
                                    }
                                    else
                                    {
                                        // j counts the three entry pairs; pair j writes candidates
                                        // to slots (index * 3 + j) * 2 and the one after, so
                                        // triple 2 uses slots 12 to 17. x_var is the inner loop
                                        // counter here.
                                        j = 0;
                                        for (k = 0; k < 2; k++)
                                        {
                                            for (x_var = (k + 1); x_var < 3; x_var++)
                                            {
                                                func3(0, (uint)latestid, (uint)((index*3+j) * 2), alg_table3[index][k], alg_table3[index][x_var]);
                                                if (Debug)
                                                    _Record.WriteLog("(" + PxPoint[latestid - 1][((index * 3 + j) * 2)].ToString() + ", " + PyPoint[latestid - 1][((index * 3 + j) * 2)].ToString() + "), (" + PxPoint[latestid - 1][((index * 3 + j) * 2 + 1)].ToString() + ", " + PyPoint[latestid - 1][((index * 3 + j) * 2 + 1)].ToString() + ")\r\n");
                                                j++;
                                            }
                                        }

                                        x_var = y_var = 0;
                                        // j = 6 flags six usable candidates, as points does in the
                                        // three-receiver method; x_var2 is the loop counter.
                                        j = 6;
                                        for (x_var2 = 0; x_var2 < 6; x_var2++)
                                        {
                                            if ((PxPoint[latestid - 1][index * 6 + x_var2] <= -999999) || (PyPoint[latestid - 1][index * 6 + x_var2] <= -999999))
                                            {
                                                // The fallback matches the three-receiver one but
                                                // checks the level at the rank in alg_table3 row
                                                // index, entry 0, and writes to slot index * 6.
                                                if ((int)(nodeinfo[latestid - 1].rssi[alg_table3[index][0] + fieldStartIndex - 1] - 256) < -38) //-38 level dBm
                                                {
                                                    for (k = 0; k < 3; k++)
                                                    {
                                                        premappoint_centroid((uint)latestid, (uint)k, alg_table3[index][k], 5);
                                                    }
                                                    PxPoint[latestid - 1][index * 6] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2.0);
                                                    PyPoint[latestid - 1][index * 6] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2.0);
                                                    j = 0;
                                                    if (Debug)
                                                        _Record.WriteLog("------------fill point-----------(" + (int)PxPoint[latestid - 1][index * 6] + ", " + (int)PyPoint[latestid - 1][index * 6] + ")\r\n");
                                                }
                                                else
                                                {
                                                    PxPoint[latestid - 1][index * 6] = Convert.ToInt32(Px[Maxfive_rssipos[latestid - 1][fieldStartIndex] - 1]) + 50;
                                                    PyPoint[latestid - 1][index * 6] = Convert.ToInt32(Py[Maxfive_rssipos[latestid - 1][fieldStartIndex] - 1]) + 50;
                                                    j = 0;
                                                    if (Debug)
                                                        _Record.WriteLog("------------fill R point-----------(" + (int)PxPoint[latestid - 1][index * 6] + ", " + (int)PyPoint[latestid - 1][index * 6] + ")\r\n");
                                                }
                                                break;
                                            }
                                            else
                                            {
                                                x_var += PxPoint[latestid - 1][index * 6 + x_var2];
                                                y_var += PyPoint[latestid - 1][index * 6 + x_var2];
                                            }
                                        }
                                        // The scattered test and group averages follow the
                                        // three-receiver method, working on this triple's six
                                        // slots.
                                        if (j == 6) //filtering discrete
                                        {
                                            x_var = (int)(x_var / j);
                                            y_var = (int)(y_var / j);
                                            out_rssi = 0;
                                            in_rssi = 0;
                                            x_var2 = 0;
                                            y_var2 = 0;
                                            j = 0;
                                            for (k = 0; k < 6; k++)
                                            {
                                                // As before, the upper group cannot be empty, so j
                                                // is at least 1 for the division below.
                                                if (PxPoint[latestid - 1][index * 6 + k] >= x_var)
                                                {
                                                    out_rssi += PxPoint[latestid - 1][index * 6 + k];
                                                    x_var2 += PyPoint[latestid - 1][index * 6 + k];
                                                    j++;
                                                }
                                                else
                                                {
                                                    in_rssi += PxPoint[latestid - 1][index * 6 + k];
                                                    y_var2 += PyPoint[latestid - 1][index * 6 + k];
                                                }

                                            }
                                            out_rssi = (int)(out_rssi / j);
                                            x_var2 = (int)(x_var2 / j);
                                            // The lower side holds the other 6 - j candidates.
                                            in_rssi = (int)(in_rssi / Math.Max(6 - j, 1));
                                            y_var2 = (int)(y_var2 / Math.Max(6 - j, 1));
                                            isEQ = false;
                                            for (x_var = 0; x_var < 6; x_var++)
                                            {
                                                if ((out_rssi <= PxPoint[latestid - 1][index * 6 + x_var] + 5) && (out_rssi >= PxPoint[latestid - 1][index * 6 + x_var] - 5))
                                                    isEQ = true;
                                                else if ((in_rssi <= (PxPoint[latestid - 1][index * 6 + x_var] + 5)) && (in_rssi >= (PxPoint[latestid - 1][index * 6 + x_var] - 5)))
                                                    isEQ = true;
                                            }
                                            if (isEQ == false)
                                            {
                                                points--;
                                                if (Debug)
                                                    _Record.WriteLog("-----------fault[" + index + "]:Discrete-------------------\r\n");
                                                // No break: the other triples still place the tag.
                                                // This triple's result becomes the -999999 mark,
                                                // which the sort below moves to the front, where
                                                // invalidCount keeps the windows past it.
                                                invalidCount++;
                                                out_rssi = in_rssi = -999999;
                                            }

                                            // The reference is the integer mean of the three
                                            // ranked receivers from alg_table5 row index, with no
                                            // offset added.
                                            x_var = (int)((Px[Maxfive_rssipos[latestid - 1][alg_table5[index][0] + fieldStartIndex - 1] - 1] + Px[Maxfive_rssipos[latestid - 1][alg_table5[index][1] + fieldStartIndex - 1] - 1] + Px[Maxfive_rssipos[latestid - 1][alg_table5[index][2] + fieldStartIndex - 1] - 1]) / 3);
                                            y_var = (int)((Py[Maxfive_rssipos[latestid - 1][alg_table5[index][0] + fieldStartIndex - 1] - 1] + Py[Maxfive_rssipos[latestid - 1][alg_table5[index][1] + fieldStartIndex - 1] - 1] + Py[Maxfive_rssipos[latestid - 1][alg_table5[index][2] + fieldStartIndex - 1] - 1]) / 3);

                                            // Debug logs the reference and both distances.
                                            if (Debug)
                                            {
                                                _Record.WriteLog("-----------RXtemp:" + x_var + "-------------\r\n");
                                                _Record.WriteLog("-----------RYtemp:" + y_var + "-------------\r\n");
                                                _Record.WriteLog("-----------if top:" + Math.Sqrt(Math.Pow(x_var - out_rssi, 2) + Math.Pow(y_var - x_var2, 2)) + "-------------\r\n");
                                                _Record.WriteLog("-----------if bot:" + Math.Sqrt(Math.Pow(x_var - in_rssi, 2) + Math.Pow(y_var - y_var2, 2)) + "-------------\r\n");
                                            }

                                            // The nearer average goes to slot index * 6. For a
                                            // scattered triple both X averages are -999999, so the
                                            // slot gets that mark in X and one side's Y average.
                                            if (Math.Sqrt(Math.Pow(x_var - out_rssi, 2) + Math.Pow(y_var - x_var2, 2)) > Math.Sqrt(Math.Pow(x_var - in_rssi, 2) + Math.Pow(y_var - y_var2, 2)))
                                            {
                                                PxPoint[latestid - 1][index * 6] = in_rssi;
                                                PyPoint[latestid - 1][index * 6] = y_var2;

                                            }
                                            else
                                            {
                                                PxPoint[latestid - 1][index * 6] = out_rssi;
                                                PyPoint[latestid - 1][index * 6] = x_var2;

                                            }

                                            if (Debug)
                                            {
                                                _Record.WriteLog("-----------thr Temp:(" + PxPoint[latestid - 1][index * 6].ToString() + ", " + PyPoint[latestid - 1][index * 6].ToString() + ")-------------------\r\n");
                                            }
                                        }
                                    }
                                    /* sorting */
                                    out_rssi = 0;
                                    in_rssi = 0;
                                    // After each triple, one insertion pass keeps the results in
                                    // slots 0, 6, up to index * 6 sorted by ascending X, moving Y
                                    // along. Sorted 10, 30, 50 plus a new 20 becomes 10, 20, 30,
                                    // 50, and a -999999 mark moves to the front.
                                    for (x_var = 0; x_var <= index; x_var++)
                                    {
                                        if (PxPoint[latestid - 1][(index * 6)] < PxPoint[latestid - 1][x_var * 6])
                                        {
                                            out_rssi = PxPoint[latestid - 1][x_var * 6];
                                            PxPoint[latestid - 1][x_var * 6] = PxPoint[latestid - 1][index * 6];
                                            PxPoint[latestid - 1][index * 6] = out_rssi;

                                            in_rssi = PyPoint[latestid - 1][x_var * 6];
                                            PyPoint[latestid - 1][x_var * 6] = PyPoint[latestid - 1][index * 6];
                                            PyPoint[latestid - 1][index * 6] = in_rssi;
                                        }
                                    }
                                    if (Debug)
                                        _Record.WriteLog("------interval sample points:" + points + "\r\n");

                                }

                                if (Debug)
                                    _Record.WriteLog("------invalidCount:" + invalidCount + "\r\n");
                                // With every triple scattered the round gets no position.
                                if (invalidCount == 4)
                                    goto close_round;
                                // This is a median window on X. Its centre is the middle of the
                                // results after the invalidCount scattered ones, sorted result 2
                                // of 0..3 when none is. Results more than (Fetch_select + 1) * 50
                                // away in X are discarded; Fetch_select 1 gives ±100. Survivors
                                // are packed to the front.
                                points = 0;
                                // Survivors are packed into slots 0, 6, 12 and on, in X order. The
                                // centre result is compared with itself before any write can reach
                                // its slot, so it always survives and points ends at least 1.
                                for (index = 0; index < 4; index++)
                                {
                                    if (Debug)
                                        _Record.WriteLog("------point X sort[" + index.ToString() + "]:(" + PxPoint[latestid - 1][index * 6].ToString() + ", " +  PyPoint[latestid - 1][index * 6].ToString() +")\r\n");

                                    if ((PxPoint[latestid - 1][index * 6] >= (PxPoint[latestid - 1][(invalidCount + (uint)((4 - invalidCount) / 2)) * 6] - (form_config.Fetch_select + 1) * 50))
                                        && (PxPoint[latestid - 1][index * 6] <= (PxPoint[latestid - 1][(invalidCount + (uint)((4 - invalidCount) / 2)) * 6] + (form_config.Fetch_select + 1) * 50)))
                                    {
                                        PxPoint[latestid - 1][points * 6] = PxPoint[latestid - 1][index * 6];
                                        PyPoint[latestid - 1][points * 6] = PyPoint[latestid - 1][index * 6];
                                        points++;
                                    }
                                }

                                // Survivors are resorted by ascending Y with the same insertion
                                // pass.
                                for (index = 0; index < points; index++)
                                {
                                    if (Debug)
                                        _Record.WriteLog("------first point[" + index + "]:(" + PxPoint[latestid - 1][index * 6] + ", " +  PyPoint[latestid - 1][index * 6] +")\r\n");

                                    for (x_var = 0; x_var <= index; x_var++)
                                    {
                                        if (PyPoint[latestid - 1][index * 6] < PyPoint[latestid - 1][x_var * 6])
                                        {
                                            out_rssi = PxPoint[latestid - 1][x_var * 6];
                                            PxPoint[latestid - 1][x_var * 6] = PxPoint[latestid - 1][index * 6];
                                            PxPoint[latestid - 1][index * 6] = out_rssi;

                                            in_rssi = PyPoint[latestid - 1][x_var * 6];
                                            PyPoint[latestid - 1][x_var * 6] = PyPoint[latestid - 1][index * 6];
                                            PyPoint[latestid - 1][index * 6] = in_rssi;
                                        }
                                    }
                                }

                                // A second window of plus or minus (Fetch_select + 1) * 50 in Y
                                // centres on sorted survivor (int)(points / 2.0 - 1): 0 for one to
                                // three survivors, 1 for four. Survivors inside it are packed to
                                // the front and counted in j; the centre survives for the same
                                // reason as before, so j is at least 1.
                                j = 0;
                                for (x_var = 0; x_var < points; x_var++)
                                {
                                    if (Debug)
                                        _Record.WriteLog("------point y sort[" + x_var.ToString() + "]:(" + PxPoint[latestid - 1][x_var * 6].ToString() + ", " + PyPoint[latestid - 1][x_var * 6].ToString() + ")\r\n");

                                    if ((PyPoint[latestid - 1][x_var * 6] >= (PyPoint[latestid - 1][(int)(points / 2.0 - 1) * 6] - (form_config.Fetch_select + 1) * 50))
                                        && (PyPoint[latestid - 1][x_var * 6] <= (PyPoint[latestid - 1][(int)(points / 2.0 - 1) * 6] + (form_config.Fetch_select + 1) * 50)))
                                    {
                                        PxPoint[latestid - 1][j * 6] = PxPoint[latestid - 1][x_var * 6];
                                        PyPoint[latestid - 1][j * 6] = PyPoint[latestid - 1][x_var * 6];
                                        j++;
                                    }
                                }

                                // The final point is the integer mean of the j survivors.
                                x_var = 0;
                                y_var = 0;
                                for (k = 0; k < j; k++)
                                {
                                    if (Debug)
                                        _Record.WriteLog("------second point[" + k + "]:(" + PxPoint[latestid - 1][k * 6] + ", " + PyPoint[latestid - 1][k * 6] + ")\r\n");
                                    x_var += PxPoint[latestid - 1][k * 6];
                                    y_var += PyPoint[latestid - 1][k * 6];
                                }
                                if (Debug)
                                    _Record.WriteLog("------sample points:" + j + "\r\n");
                                // Survivors (100, 200) and (103, 205) give the point (101, 202).
                                x_var = (int)(x_var / j);
                                y_var = (int)(y_var / j);

                                _Record.WriteLog("------case 4_points:(" + x_var.ToString() + ", " + y_var.ToString() + ")\r\n");

                                // A result still holding the -999999 mark closes the round with no
                                // position.
                                if (x_var == -999999)
                                    goto close_round;

                                // Clamped into the map bounds as in the three-receiver method.
                                if (x_var < minPx) x_var = minPx;
                                if (x_var > MaxPx) x_var = MaxPx;
                                if (y_var < minPy) y_var = minPy;
                                if (y_var > MaxPy) y_var = MaxPy;


                                if (peoArray[latestid - 1] == null)
                                {
                                    PictureBox obj = new PictureBox();
                                    peoArray[latestid - 1] = obj;
                                }

                                // The registers get the clamped mean.
                                slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 2] = (ushort)(x_var);
                                slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 3] = (ushort)(y_var);

                                // Method code 4 goes into the high byte of word +5.
                                slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5] = (ushort)((int)(slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5]) | 0x400);
                                // Same image priority as the other methods.
                                if ((focusIndex != 0) && (focusIndex == latestid))
                                {
                                    peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_p;
                                }
                                else if (alarmStatus[latestid - 1] == true)
                                {
                                    peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_r;
                                }
                                else if (LowPowerCount[latestid - 1] >= 10)
                                {
                                    peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_y;
                                }
                                else
                                {
                                    peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_b;
                                }

                                SetPictureBoxTransparent(peoArray[latestid - 1], peoArray[latestid - 1].Image);


                                // Same step limit toward the point minus 13 as the other methods.
                                if ((move_bound != 0)
                                    && (peoArray[latestid - 1].Location.X != 0)
                                    && (peoArray[latestid - 1].Location.Y != 0)
                                    && ((peoArray[latestid - 1].Location.X != x_var)
                                    || (peoArray[latestid - 1].Location.Y != y_var))
                                    && (move_bound < (Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))))
                                {
                                    x_var2 = 
                                        peoArray[latestid - 1].Location.X +
                                        (int)(
                                            (((x_var - 13) - peoArray[latestid - 1].Location.X) * move_bound)
                                            / (Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))
                                        );
                                    y_var2 =
                                        peoArray[latestid - 1].Location.Y +
                                        (int)(
                                            (((y_var - 13) - peoArray[latestid - 1].Location.Y) * move_bound)
                                            / (Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))
                                        );

                                }
                                else
                                {
                                    x_var2 = x_var - 13;
                                    y_var2 = y_var - 13;
                                }

                                peoArray[latestid - 1].Location = new System.Drawing.Point(x_var2, y_var2);
                                peoArray[latestid - 1].SizeMode = PictureBoxSizeMode.AutoSize;

                                if(calendar_main_panel.Visible == false)
                                {
                                    this.pictureBox1.Controls.Add(peoArray[latestid - 1]);
                                    peoArray[latestid - 1].BringToFront();
                                }
                                // The label follows the icon's stepped position, as in the other
                                // methods.
                                peoLabel[latestid - 1].Location = new System.Drawing.Point(x_var2 - 5, y_var2 + 30);
                                peoLabel[latestid - 1].Size = new System.Drawing.Size(130, 15);
                                peoLabel[latestid - 1].Text = TagsList["Descrption_r", (int)latestid - 1].Value.ToString() + "," + update_sn[Mconvert_tid - 1].ToString("X2");
                                peoLabel[latestid - 1].Name = "people_lab" + latestid;
                                peoLabel[latestid - 1].BackColor = System.Drawing.Color.YellowGreen;
                                peoLabel[latestid - 1].Parent = pictureBox1;
                                peoLabel[latestid - 1].BringToFront();

                                if (focusIndex != 0)
                                    peoArray[focusIndex - 1].BringToFront();
                            }
                            else if((sampleCount[latestid - 1] >= 5) && Group_posFun[Selected_groupNum] == 2)       //True: 5 Routers Method
                            {
                                // The five-receiver method runs with five or more samples and is
                                // not gated by Debug1_4.
                                out_rssi = 0;
                                in_rssi = 0;
                                // premappoint3 runs for the ten rows of alg_table2 with a receiver
                                // count of 5.
                                for (index = 0; index < 10; index++)
                                {
                                    premappoint3((uint)latestid, (uint)index, alg_table2[index][0], alg_table2[index][1], 5);                             
                                }
                                // points starts at the ten triples and only feeds the log until it
                                // is reset.
                                points = 10;
                                invalidCount = 0;
                                // Each of ten triples writes one result to slot index * 6, so the
                                // tag's PxPoint and PyPoint rows are used up to slot 59.
                                for (index = 0; index < 10; index++)
                                {
                                    // A true isbeeLine gives the midpoint of two centroids from
                                    // alg_table4 row index, computed with a count of 3.
                                    if (isbeeLine((uint)latestid, alg_table5[index], 5) == true) //get the point                                 
                                    {
                                        for (j = 0; j < 2; j++)
                                        {
                                            premappoint_centroid((uint)latestid, (uint)j, alg_table4[index][j], 3); 
                                        }
                                        PxPoint[latestid - 1][index*6] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2.0);
                                        PyPoint[latestid - 1][index * 6] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2.0);
                                    }
                                    else
                                    {
                                        // Candidates come from the entry pairs of alg_table4 row
                                        // index, with the same slot layout as the four-receiver
                                        // method.
                                        j = 0;
                                        for (k = 0; k < 2; k++)
                                        {
                                            for (x_var = (k + 1); x_var < 3; x_var++)
                                            {
                                                func3(0, (uint)latestid, (uint)((index * 3 + j) * 2), alg_table4[index][k], alg_table4[index][x_var]);
         
                                                j++;
                                            }
                                        }

                                        x_var = y_var = 0;
                                        // j = 6 flags six usable candidates.
                                        j = 6;
                                        for (x_var2 = 0; x_var2 < 6; x_var2++)
                                        {
                                            if ((PxPoint[latestid - 1][index * 6 + x_var2] <= -999999) || (PyPoint[latestid - 1][index * 6 + x_var2] <= -999999))
                                            {
                                                // The fallback level check uses the rank in
                                                // alg_table5 row index, entry 0.
                                                if ((int)(nodeinfo[latestid - 1].rssi[alg_table5[index][0] + fieldStartIndex - 1] - 256) < -38) //-38 level dBm
                                                {
                                                    for (k = 0; k < 3; k++)
                                                    {
                                                        premappoint_centroid((uint)latestid, (uint)k, alg_table4[index][k], 5);
                                                    }
                                                    PxPoint[latestid - 1][index * 6] = (int)((temp_CentroidX[0] + temp_CentroidX[1]) / 2.0);
                                                    PyPoint[latestid - 1][index * 6] = (int)((temp_CentroidY[0] + temp_CentroidY[1]) / 2.0);
                                                    j = 0;
                                                }
                                                else
                                                {
                                                    PxPoint[latestid - 1][index * 6] = Convert.ToInt32(Px[Maxfive_rssipos[latestid - 1][fieldStartIndex] - 1]) + 50;
                                                    PyPoint[latestid - 1][index * 6] = Convert.ToInt32(Py[Maxfive_rssipos[latestid - 1][fieldStartIndex] - 1]) + 50;
                                                    j = 0;
                                                }
                                                break;
                                            }
                                            else
                                            {
                                                x_var += PxPoint[latestid - 1][index * 6 + x_var2];
                                                y_var += PyPoint[latestid - 1][index * 6 + x_var2];
                                            }
                                        }
                                        // Same split, scattered test and averages as the
                                        // four-receiver method; the upper group again cannot be
                                        // empty.
                                        if (j == 6) //filtering discrete
                                        {
                                            x_var = (int)(x_var / j);
                                            y_var = (int)(y_var / j);
                                            out_rssi = 0;
                                            in_rssi = 0;
                                            x_var2 = 0;
                                            y_var2 = 0;
                                            j = 0;
                                            for (k = 0; k < 6; k++)
                                            {
                                                if (PxPoint[latestid - 1][index * 6 + k] >= x_var)
                                                {
                                                    out_rssi += PxPoint[latestid - 1][index * 6 + k];
                                                    x_var2 += PyPoint[latestid - 1][index * 6 + k];
                                                    j++;
                                                }
                                                else
                                                {
                                                    in_rssi += PxPoint[latestid - 1][index * 6 + k];
                                                    y_var2 += PyPoint[latestid - 1][index * 6 + k];
                                                }

                                            }
                                            out_rssi = (int)(out_rssi / j);
                                            x_var2 = (int)(x_var2 / j);
                                            // The lower side holds the other 6 - j candidates.
                                            in_rssi = (int)(in_rssi / Math.Max(6 - j, 1));
                                            y_var2 = (int)(y_var2 / Math.Max(6 - j, 1));
                                            isEQ = false;
                                            for (x_var = 0; x_var < 6; x_var++)
                                            {
                                                if ((out_rssi <= PxPoint[latestid - 1][index * 6 + x_var] + 5) && (out_rssi >= PxPoint[latestid - 1][index * 6 + x_var] - 5))
                                                    isEQ = true;
                                                else if ((in_rssi <= (PxPoint[latestid - 1][index * 6 + x_var] + 5)) && (in_rssi >= (PxPoint[latestid - 1][index * 6 + x_var] - 5)))
                                                    isEQ = true;
                                            }
                                            if (isEQ == false)
                                            {
                                                points--;
                                                if (Debug)
                                                    _Record.WriteLog("-----------fault[" + index + "]:Discrete-------------------\r\n");
                                                // No break: the other triples still place the tag.
                                                // This triple's result becomes the -999999 mark,
                                                // which the sort below moves to the front, where
                                                // invalidCount keeps the windows past it.
                                                invalidCount++;
                                                out_rssi = in_rssi = -999999;
                                            }

                                           
                                            
                                            // The reference is the mean of the triple's three
                                            // ranked receivers, looked up through Maxfive_rssipos,
                                            // plus 150, i.e. +50 for each of the three positions,
                                            // so it carries the same offset as published
                                            // coordinates. Px values of 100, 110 and 120 give (330
                                            // + 150) / 3 = 160.
                                            x_var = (Px[Maxfive_rssipos[latestid - 1][alg_table5[index][0] + fieldStartIndex - 1] - 1] + Px[Maxfive_rssipos[latestid - 1][alg_table5[index][1] + fieldStartIndex - 1] - 1] + Px[Maxfive_rssipos[latestid - 1][alg_table5[index][2] + fieldStartIndex - 1] - 1] + 150) / 3;
                                            y_var = (Py[Maxfive_rssipos[latestid - 1][alg_table5[index][0] + fieldStartIndex - 1] - 1] + Py[Maxfive_rssipos[latestid - 1][alg_table5[index][1] + fieldStartIndex - 1] - 1] + Py[Maxfive_rssipos[latestid - 1][alg_table5[index][2] + fieldStartIndex - 1] - 1] + 150) / 3;
                                            
                                            // Debug logs the reference and both distances.
                                            if (Debug)
                                            {
                                                _Record.WriteLog("-----------RXtemp:" + x_var + "-------------\r\n");
                                                _Record.WriteLog("-----------RYtemp:" + y_var + "-------------\r\n");
                                                _Record.WriteLog("-----------if top:" + Math.Sqrt(Math.Pow(x_var - out_rssi, 2) + Math.Pow(y_var - x_var2, 2)) + "-------------\r\n");
                                                _Record.WriteLog("-----------if bot:" + Math.Sqrt(Math.Pow(x_var - in_rssi, 2) + Math.Pow(y_var - y_var2, 2)) + "-------------\r\n");
                                            }

                                            // The nearer group average goes to slot index * 6; a
                                            // scattered triple leaves the -999999 mark in X.
                                            if (Math.Sqrt(Math.Pow(x_var - out_rssi, 2) + Math.Pow(y_var - x_var2, 2)) > Math.Sqrt(Math.Pow(x_var - in_rssi, 2) + Math.Pow(y_var - y_var2, 2)))
                                            {
                                                PxPoint[latestid - 1][index * 6] = in_rssi;
                                                PyPoint[latestid - 1][index * 6] = y_var2;

                                            }
                                            else
                                            {
                                                PxPoint[latestid - 1][index * 6] = out_rssi;
                                                PyPoint[latestid - 1][index * 6] = x_var2;
                                            }
                                        }
                                    }
                                    /* sorting */
                                    out_rssi = 0;
                                    in_rssi = 0;
                                    // The same insertion pass keeps results sorted by ascending X,
                                    // with marks first.
                                    for (x_var = 0; x_var <= index; x_var++)
                                    {
                                        if (PxPoint[latestid - 1][(index * 6)] < PxPoint[latestid - 1][x_var * 6])
                                        {
                                            out_rssi = PxPoint[latestid - 1][x_var * 6];
                                            PxPoint[latestid - 1][x_var * 6] = PxPoint[latestid - 1][index * 6];
                                            PxPoint[latestid - 1][index * 6] = out_rssi;

                                            in_rssi = PyPoint[latestid - 1][x_var * 6];
                                            PyPoint[latestid - 1][x_var * 6] = PyPoint[latestid - 1][index * 6];
                                            PyPoint[latestid - 1][index * 6] = in_rssi;
                                        }
                                    }
                                    if (Debug)
                                        _Record.WriteLog("------interval sample points:" + points + "\r\n");
                                }
                                // With all ten triples scattered, the round gets no position.
                                if (invalidCount == 10)
                                    goto close_round;
                                // Survivors of the X window are packed into slots 0, 6, 12 and on;
                                // the centre survives its own test, so points ends at least 1.
                                points = 0;
                                for (index = 0; index < 10; index++)
                                {
                                    // The X window centres on the middle of the results after
                                    // the scattered ones, sorted result 5 of 0..9 when none is.
                                    if ((PxPoint[latestid - 1][index * 6] >= (PxPoint[latestid - 1][(invalidCount + (uint)((10 - invalidCount) / 2)) * 6] - (form_config.Fetch_select + 1) * 50))
                                        && (PxPoint[latestid - 1][index * 6] <= (PxPoint[latestid - 1][(invalidCount + (uint)((10 - invalidCount) / 2)) * 6] + (form_config.Fetch_select + 1) * 50)))
                                    {
                                        PxPoint[latestid - 1][points * 6] = PxPoint[latestid - 1][index * 6];
                                        PyPoint[latestid - 1][points * 6] = PyPoint[latestid - 1][index * 6];
                                        points++;
                                    }
                                }
                                // Survivors are resorted by ascending Y.
                                for (index = 0; index < points; index++)
                                {
                                    // Debug2 controls these trace lines.
                                    if (Debug2)
                                        _Record.WriteLog("------first point[" + index + "]:(" + PxPoint[latestid - 1][index * 6] + ", " + PyPoint[latestid - 1][index * 6] + ")\r\n");

                                    for (x_var = 0; x_var <= index; x_var++)
                                    {
                                        if (PyPoint[latestid - 1][index * 6] < PyPoint[latestid - 1][x_var * 6])
                                        {
                                            out_rssi = PxPoint[latestid - 1][x_var * 6];
                                            PxPoint[latestid - 1][x_var * 6] = PxPoint[latestid - 1][index * 6];
                                            PxPoint[latestid - 1][index * 6] = out_rssi;

                                            in_rssi = PyPoint[latestid - 1][x_var * 6];
                                            PyPoint[latestid - 1][x_var * 6] = PyPoint[latestid - 1][index * 6];
                                            PyPoint[latestid - 1][index * 6] = in_rssi;
                                        }
                                    }
                                }
                                if (Debug)
                                    _Record.WriteLog("------invalidCount:" + invalidCount + "\r\n");

                                j = 0;
                                // The Y window centres on sorted survivor points / 2 in integer
                                // division: 2 for four or five survivors, 0 for one. As before the
                                // centre survives, so j is at least 1.
                                for (x_var = 0; x_var < points; x_var++)
                                {
                             
                                    if (Debug2)
                                        _Record.WriteLog("------point y sort[" + x_var + "]:(" + PxPoint[latestid - 1][x_var * 6] + ", " + PyPoint[latestid - 1][x_var * 6] + ")\r\n");

                                    if ((PyPoint[latestid - 1][x_var * 6] >= (PyPoint[latestid - 1][(int)(points / 2) * 6] - (form_config.Fetch_select + 1) * 50))
                                        && (PyPoint[latestid - 1][x_var * 6] <= (PyPoint[latestid - 1][(int)(points / 2) * 6] + (form_config.Fetch_select + 1) * 50)))
                                    {
                                        PxPoint[latestid - 1][j * 6] = PxPoint[latestid - 1][x_var * 6];
                                        PyPoint[latestid - 1][j * 6] = PyPoint[latestid - 1][x_var * 6];
                                        j++;
                                    }
                                }
                                // The result is the integer mean of the j survivors.
                                x_var = 0;
                                y_var = 0;
                                for (k = 0; k < j; k++)
                                {
                                    x_var += PxPoint[latestid - 1][k * 6];
                                    y_var += PyPoint[latestid - 1][k * 6];
                                }
                                if (Debug)
                                    _Record.WriteLog("------sample points:" + j + "\r\n");

                                x_var = x_var / j;
                                y_var = y_var / j;

                                _Record.WriteLog("------case 5_points:(" + x_var.ToString() + ", " + y_var.ToString() + ")\r\n");

                                // A result at or below the -999999 mark closes the round with no
                                // position.
                                if (x_var <= -999999)
                                    goto close_round;

                                // Clamped into the map bounds.
                                if (x_var < minPx) x_var = minPx;
                                if (x_var > MaxPx) x_var = MaxPx;
                                if (y_var < minPy) y_var = minPy;
                                if (y_var > MaxPy) y_var = MaxPy;

                                if (peoArray[latestid - 1] == null)
                                {
                                    PictureBox obj = new PictureBox();
                                    peoArray[latestid - 1] = obj;
                                }
                                
                                // The registers get the clamped mean.
                                slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 2] = (ushort)(x_var);
                                slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 3] = (ushort)(y_var);

                                // Method code 5 goes into the high byte of word +5.
                                slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5] = (ushort)((int)(slave.DataStore.InputRegisters[0x4ba + ((latestid - 1) * 6) + 5]) | 0x500);

                                // Same priority as the other methods, but the default image here
                                // is people_g rather than people_b.
                                if ((focusIndex != 0) && (focusIndex == latestid))
                                {
                                    peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_p;
                                }
                                else if (alarmStatus[latestid - 1] == true)
                                {
                                    peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_r;
                                }
                                else if (LowPowerCount[latestid - 1] >= 10)
                                {
                                    peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_y;
                                }
                                else
                                {
                                    peoArray[latestid - 1].Image = global::RTLS.Properties.Resources.people_g;
                                }
                                SetPictureBoxTransparent(peoArray[latestid - 1], peoArray[latestid - 1].Image);

                                // Same step limit toward the point minus 13 as the other methods.
                                if ((move_bound != 0)
                                    && (peoArray[latestid - 1].Location.X != 0)
                                    && (peoArray[latestid - 1].Location.Y != 0)
                                    && ((peoArray[latestid - 1].Location.X != x_var)
                                    || (peoArray[latestid - 1].Location.Y != y_var))
                                    && (move_bound < (Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))))
                                {
                                    x_var2 = 
                                        peoArray[latestid - 1].Location.X +
                                        (int)(
                                            (((x_var - 13) - peoArray[latestid - 1].Location.X) * move_bound)
                                            / (Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))
                                        );
                                    y_var2 =
                                        peoArray[latestid - 1].Location.Y +
                                        (int)(
                                            (((y_var - 13) - peoArray[latestid - 1].Location.Y) * move_bound)
                                            / (Math.Sqrt(Math.Pow((x_var - 13) - peoArray[latestid - 1].Location.X, 2) + Math.Pow((y_var - 13) - (peoArray[latestid - 1].Location.Y), 2)))
                                        );

                                }
                                else
                                {
                                    x_var2 = x_var - 13;
                                    y_var2 = y_var - 13;
                                }

                                peoArray[latestid - 1].Location = new System.Drawing.Point(x_var2, y_var2);
                                peoArray[latestid - 1].SizeMode = PictureBoxSizeMode.AutoSize;

                                if(calendar_main_panel.Visible == false)
                                {
                                    this.pictureBox1.Controls.Add(peoArray[latestid - 1]);
                                    peoArray[latestid - 1].BringToFront();
                                }
                                // The label follows the icon's stepped position.
                                peoLabel[latestid - 1].Location = new System.Drawing.Point(x_var2 - 5, y_var2 + 30);
                                peoLabel[latestid - 1].Size = new System.Drawing.Size(130, 15);
                                peoLabel[latestid - 1].Text = TagsList["Descrption_r", (int)latestid - 1].Value.ToString() + "," + update_sn[Mconvert_tid - 1].ToString("X2");
                                peoLabel[latestid - 1].Name = "people_lab" + latestid;
                                peoLabel[latestid - 1].BackColor = System.Drawing.Color.YellowGreen;
                                peoLabel[latestid - 1].Parent = pictureBox1;
                                peoLabel[latestid - 1].BringToFront();

                                if (focusIndex != 0)
                                    peoArray[focusIndex - 1].BringToFront();
                            }
                            /*------------------------------------------------------------*/
                            close_round:
                            for (slot = 1; slot <= (totalReceiver + totalBeacon); slot++)
                            {
                                // Setting every receiver's and beacon's stored round to update_sn
                                // makes them all equal to it, so no record enters the positioning
                                // branch again until some receiver stores a newer round. Trace:
                                // after closing 0x11, reports of 0x12 are only stored; when a
                                // receiver that stored 0x12 reports 0x13, round 0x12 is
                                // positioned.
                                nodeinfo[latestid - 1].sn[slot - 1] = update_sn[latestid - 1];
                            }
                        }
                    }
                    else if (update_sn[Mconvert_tid - 1] != nodeinfo[Mconvert_tid - 1].sn[R_id - 1]
                    && update_sn[Mconvert_tid - 1] == 0)
                    {
                        // update_sn 0 means no round has been positioned for this tag yet: it
                        // takes this receiver's stored round without positioning, so the first
                        // position waits for a later successor report.
                        _Record.WriteLog(String.Format("--------update_sn:{0:X}, nodeinfo_sn:{1:X}, t{2}_R[{3}]_latest_sn:{4:X}\r\n", update_sn[Mconvert_tid - 1], nodeinfo[Mconvert_tid - 1].sn[R_id - 1], Mconvert_tid, R_id, message[i * 6 + 5 + 6]));
                        update_sn[Mconvert_tid - 1] = nodeinfo[Mconvert_tid - 1].sn[R_id - 1]; 
                    }

                    /*----Set RSSI to nodeinfo Array-------------------------------*/
                    if (nodeinfo[Mconvert_tid - 1].sn[R_id - 1] != message[i * 6 + 5 + 6])
                    {
                        // The record's reading is stored only when its round differs from the one
                        // stored for this tag and receiver, so a repeated report of the same round
                        // changes nothing. The per-receiver history shifts one place, newest in
                        // past_nodeinfo[0]; a level that already holds the same round as the one
                        // above it is not copied.
                        for (k = pastInfo - 1; k > 0; k--)
                        {
                            if (past_nodeinfo[k][Mconvert_tid - 1].sn[R_id - 1] != past_nodeinfo[k - 1][Mconvert_tid - 1].sn[R_id - 1])
                            {
                                past_nodeinfo[k][Mconvert_tid - 1].sn[R_id - 1] = past_nodeinfo[k - 1][Mconvert_tid - 1].sn[R_id - 1];
                                past_nodeinfo[k][Mconvert_tid - 1].rssi[R_id - 1] = past_nodeinfo[k - 1][Mconvert_tid - 1].rssi[R_id - 1];
                                past_nodeinfo[k][Mconvert_tid - 1].power[R_id - 1] = past_nodeinfo[k - 1][Mconvert_tid - 1].power[R_id - 1]; 
                                past_nodeinfo[k][Mconvert_tid - 1].alarm[R_id - 1] = past_nodeinfo[k - 1][Mconvert_tid - 1].alarm[R_id - 1];
                            }
                        }

                        // The previous current reading becomes the newest history entry.
                        past_nodeinfo[0][Mconvert_tid - 1].sn[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].sn[R_id - 1];
                        past_nodeinfo[0][Mconvert_tid - 1].rssi[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1];
                        past_nodeinfo[0][Mconvert_tid - 1].power[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].power[R_id - 1];
                        past_nodeinfo[0][Mconvert_tid - 1].alarm[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].alarm[R_id - 1];

                
                        // Word +5 is the round, +3 the power, and bit 4 of +4 the alarm flag:
                        // 0x0010 gives 1, 0x0020 gives 0.
                        current_nodeinfo[Mconvert_tid - 1].sn[R_id - 1] = message[i * 6 + 5 + 6];
                        current_nodeinfo[Mconvert_tid - 1].power[R_id - 1] = message[i * 6 + 3 + 6];
                        current_nodeinfo[Mconvert_tid - 1].alarm[R_id - 1] = (ushort)(((int)message[i * 6 + 4 + 6] >> 4) & 0x1);
                        // A jump of at least 2 * Smooth_select + 1 from a nonzero current reading
                        // is limited to a step of 2 * Smooth_select toward the new value. With
                        // Smooth_select 2 the threshold is 5 and the step 4: current 200 with
                        // incoming 190 gives 196, while incoming 197 is taken as it is.
                        if ((current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] != 0) &&
                                (Math.Abs(message[i * 6 + 6] - current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1]) >= (form_config.Smooth_select*2+1)))
                        {
                            // Smooth_select 0 sets a threshold of 1 and takes every new reading
                            // unchanged.
                            if (form_config.Smooth_select == 0)
                            {
                                current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] = message[i * 6 + 6];
                            }
                            else if (current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] > message[i * 6 + 6])
                            {
                                _Record.WriteLog(String.Format("-----past_rssi={0},current_rssi={1}\r\n", current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256, message[i * 6 + 6] - 256));
                                // Steps down by 2 * Smooth_select toward a weaker reading.
                                current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - (form_config.Smooth_select * 2);
                                _Record.WriteLog(String.Format("-----smooth_rssi={0}\r\n", current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256));
                            }
                            else
                            {
                                _Record.WriteLog(String.Format("-----past_rssi={0},current_rssi={1}\r\n", current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256, message[i * 6 + 6] - 256));
                                // Steps up by 2 * Smooth_select toward a stronger reading.
                                current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] + (form_config.Smooth_select * 2);
                                _Record.WriteLog(String.Format("-----smooth_rssi={0}\r\n", current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256));
                            }

                        }
                        else
                        {
                            // A small change, or a first reading while current is still 0, is
                            // stored as received.
                            current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] = message[i * 6 + 6];
                        }

                        // Until both of the two newest history entries hold a nonzero reading,
                        // nodeinfo takes the current reading directly. Afterwards its RSSI is the
                        // integer mean of current and those two: 196, 200 and 204 give 200, and
                        // 195, 200 and 204 give 199.
                        if ((past_nodeinfo[0][Mconvert_tid - 1].rssi[R_id - 1] == 0)
                            || (past_nodeinfo[1][Mconvert_tid - 1].rssi[R_id - 1] == 0))
                        {
                            //first time no filter
                            nodeinfo[Mconvert_tid - 1].sn[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].sn[R_id - 1];
                            nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1];
                            nodeinfo[Mconvert_tid - 1].power[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].power[R_id - 1];
                            nodeinfo[Mconvert_tid - 1].alarm[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].alarm[R_id - 1];
                        }
                        else
                        {
                           
                            nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] = (current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] + past_nodeinfo[0][Mconvert_tid - 1].rssi[R_id - 1] + past_nodeinfo[1][Mconvert_tid - 1].rssi[R_id - 1]) / 3;
                            nodeinfo[Mconvert_tid - 1].power[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].power[R_id - 1];
                            nodeinfo[Mconvert_tid - 1].alarm[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].alarm[R_id - 1];
                            nodeinfo[Mconvert_tid - 1].sn[R_id - 1] = current_nodeinfo[Mconvert_tid - 1].sn[R_id - 1];

                        }

                        // Levels in the log are raw values minus 256.
                        _Record.WriteLog(String.Format("---------------rssi[{0}][{1}]:{2}, current:{3}, past1{4},past2:{5}\r\n", Mconvert_tid, R_id, nodeinfo[Mconvert_tid - 1].rssi[R_id - 1]-256, current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1]-256
                            , past_nodeinfo[0][Mconvert_tid - 1].rssi[R_id - 1]-256, past_nodeinfo[1][Mconvert_tid - 1].rssi[R_id - 1]-256));


                        // Word +4 packs the alarm flag in the high byte and the power in the low
                        // byte: alarm 1 with power 0x5A gives 0x015A.
                        slave.DataStore.InputRegisters[0x4ba + (((int)Mconvert_tid - 1) * 6) + 4] = (ushort)(((nodeinfo[Mconvert_tid - 1].alarm[R_id - 1] << 8) & 0xFF00) + (nodeinfo[Mconvert_tid - 1].power[R_id - 1] & 0xFF));

                        /*-----Alarm Filer-----*/
                        if ((nodeinfo[Mconvert_tid - 1].alarm[R_id - 1] == 1) && (alarmStatus[Mconvert_tid - 1] == false))
                        {
                            // alarmStatus latches: this method sets it when any receiver reports
                            // the alarm bit for the tag and never clears it, and it selects the
                            // alarm image in the placement code above.
                            alarmStatus[Mconvert_tid - 1] = true;
                        }

                        /*-----Individual R Status-----*/
                        switch (R_id)
                        {
                            // Receivers 1 to 11 each have a status label, and the number after
                            // Router is the tag number. Receivers 1 to 6 show the smoothed current
                            // reading and 7 to 11 the averaged nodeinfo reading; any other
                            // receiver number updates no label.
                            case 1:
                                R_status1.Text = "Router(" + Mconvert_tid + ") No.1 連線 (" + (current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")";
                                _Record.WriteLog(R_status1.Text + "\r\n");
                                break;
                            case 2:
                                R_status2.Text = "Router(" + Mconvert_tid + ") No.2 連線 (" + (current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")"; 
                                _Record.WriteLog(R_status2.Text + "\r\n");
                                break;
                            case 3:
                                R_status3.Text = "Router(" + Mconvert_tid + ") No.3 連線 (" + (current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")"; 
                                _Record.WriteLog(R_status3.Text + "\r\n");
                                break;
                            case 4:
                                R_status4.Text = "Router(" + Mconvert_tid + ") No.4 連線 (" + (current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")"; 
                                _Record.WriteLog(R_status4.Text + "\r\n");
                                break;
                            case 5:
                                R_status5.Text = "Router(" + Mconvert_tid + ") No.5 連線 (" + (current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")";
                                _Record.WriteLog(R_status5.Text + "\r\n");
                                break;
                            case 6:
                                R_status6.Text = "Router(" + Mconvert_tid + ") No.6 連線 (" + (current_nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")";
                                _Record.WriteLog(R_status6.Text + "\r\n");
                                break;
                            case 7:
                                // From receiver 7 on, the label shows the averaged nodeinfo level.
                                R_status7.Text = "Router(" + Mconvert_tid + ") No.7 連線 (" + (nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")"; 
                                _Record.WriteLog(R_status7.Text + "\r\n");
                                break;
                            case 8:
                                R_status8.Text = "Router(" + Mconvert_tid + ") No.8 連線 (" + (nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")"; 
                                _Record.WriteLog(R_status8.Text + "\r\n");
                                break;
                            case 9:
                                R_status9.Text = "Router(" + Mconvert_tid + ") No.9 連線 (" + (nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")"; 
                                _Record.WriteLog(R_status9.Text + "\r\n");
                                break;
                            case 10:
                                R_status10.Text = "Router(" + Mconvert_tid + ") No.10 連線 (" + (nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")"; 
                                _Record.WriteLog(R_status10.Text + "\r\n");
                                break;
                            case 11:
                                R_status11.Text = "Router(" + Mconvert_tid + ") No.11 連線 (" + (nodeinfo[Mconvert_tid - 1].rssi[R_id - 1] - 256).ToString() + ")"; 
                                _Record.WriteLog(R_status11.Text + "\r\n");
                                break;
                            // Receiver numbers above 11 leave every label as it was.
                            default:
                                break;
                        }
                    }
                }
                
            }
            catch (Exception)
            {
                // The exception log gets the frame prefix and the hex dump built so far; the
                // exception itself is not recorded.
                _DebugLogger.WriteLog(strRecord + temp + "\r\n");
            }
        }
    }
}
