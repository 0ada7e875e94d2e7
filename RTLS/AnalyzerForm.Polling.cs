/*
 * Computes tag positions from router geometry and signal strength, and runs the polling threads
 * and UI handlers of the analyzer form. The geometry helpers share state through temp_r,
 * temp_CenterX and temp_CenterY: premappoint3 writes a circle at slot Point; func3 and
 * premappoint_centroid read circles back by a 1-based number minus one; func2 and func3 write into
 * PxPoint/PyPoint. TimerPollTask runs once per serial port on its own thread, sending hand-built
 * Modbus RTU frames to routers and handing their replies to DoAOUpdate and RSSIUpdate. Button and
 * grid handlers drive it through shared flags (setBuzz, cleanbuf_flag, polltask_flag).
 * btn_stop_Click clears polltask_flag before it closes the ports.
 */
using Modbus.Device;
using Modbus.Data;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO.Ports;
using System.Data.SqlClient;

namespace RTLS
{
    public partial class AnalyzerForm : Form
    {

        //20141002 add
        private void func2(uint TID, uint Point, int Ratio,
            uint R1, uint R2, uint R3)
        {
            // Trilateration of tag TID from three circles, each centred at a router position
            // shifted by +50 with radius temp_r. Example: centres (50,50), (150,50), (50,150) with
            // d² of 2500, 6500, 4500 give rhs12=-16000, rhs13=-18000, dx12=dy13=-100, dx13=dy12=0,
            // so the point is (80, 90).
            double d1 = temp_r[R1 - 1];
            // R1, R2 and R3 are 1-based router numbers that index temp_r, Px and Py alike, so each
            // router's radius must sit at the same index as its position; TID is also 1-based,
            // while Point is used directly as the slot in PxPoint/PyPoint.
            double d2 = temp_r[R2 - 1];
            double d3 = temp_r[R3 - 1];
            // Subtracting circle R1's equation from circle R2's removes the x² and y² terms,
            // leaving a linear equation whose right-hand side is this constant. rhs13 does the same
            // for R3.
            double rhs12 = ((d2 * d2) - (d1 * d1) + (((Px[R1 - 1] + 50) * (Px[R1 - 1] + 50)) - ((Px[R2 - 1] + 50) * (Px[R2 - 1] + 50))) + (((Py[R1 - 1] + 50) * (Py[R1 - 1] + 50)) - ((Py[R2 - 1] + 50) * (Py[R2 - 1] + 50))));
            double rhs13 = ((d3 * d3) - (d1 * d1) + (((Px[R1 - 1] + 50) * (Px[R1 - 1] + 50)) - ((Px[R3 - 1] + 50) * (Px[R3 - 1] + 50))) + (((Py[R1 - 1] + 50) * (Py[R1 - 1] + 50)) - ((Py[R3 - 1] + 50) * (Py[R3 - 1] + 50))));
            // The +50 shift cancels in these differences but not in the squared terms of rhs12 and
            // rhs13.
            int dx12 = (Px[R1 - 1] + 50) - (Px[R2 - 1] + 50);
            int dx13 = (Px[R1 - 1] + 50) - (Px[R3 - 1] + 50);
            int dy12 = (Py[R1 - 1] + 50) - (Py[R2 - 1] + 50);
            int dy13 = (Py[R1 - 1] + 50) - (Py[R3 - 1] + 50);

            // Cramer's rule on the two linear equations 2x·dx12 + 2y·dy12 = rhs12 and 2x·dx13 +
            // 2y·dy13 = rhs13. The denominator is zero when the three shifted router centres lie on
            // one line. The (int) cast truncates toward zero.
            PxPoint[TID - 1][Point] = (int)((rhs12 * dy13 - rhs13 * dy12) / (2 * dy13 * dx12 - 2 * dy12 * dx13));
            PyPoint[TID - 1][Point] = (int)((rhs12 * dx13 - rhs13 * dx12) / (2 * dx13 * dy12 - 2 * dx12 * dy13));
        }

        //20141002 add quadratic 
        private void func3(uint Type, uint TID, uint Point, uint R1, uint R2)
        {
            // Intersects two circles and writes both crossing points, into slots Point and Point+1
            // of PxPoint/PyPoint. Type 1 uses real router positions, reached through
            // Maxfive_rssipos and shifted by +50, with radii temp_r[R1-1] and temp_r[R2-1]; any
            // other Type uses the circles stored by premappoint3 in
            // temp_CenterX/temp_CenterY/temp_r. A point that cannot be computed is stored as
            // -999999 in both coordinates.
            double Fi_d;
            double Fi_c1;
            double Fi_c0;
            // In this branch Fi_d and Fi_c1 first hold the two radii so that Fi_c0 can use them,
            // and are then overwritten with coordinate differences.
            if (Type == 1)
            {
                Fi_d = temp_r[R1 - 1];
                Fi_c1 = temp_r[R2 - 1];
                Fi_c0 = Fi_c1 * Fi_c1 - Fi_d * Fi_d + ((Px[Maxfive_rssipos[TID - 1][R1 + fieldStartIndex - 1] - 1] + 50) * (Px[Maxfive_rssipos[TID - 1][R1 + fieldStartIndex - 1] - 1] + 50)) - ((Px[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50) * (Px[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50)) + ((Py[Maxfive_rssipos[TID - 1][R1 + fieldStartIndex - 1] - 1] + 50) * (Py[Maxfive_rssipos[TID - 1][R1 + fieldStartIndex - 1] - 1] + 50)) - ((Py[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50) * (Py[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50));

                // Subtracting circle R2 from circle R1 gives the line y = x·(X2−X1)/(Y1−Y2) +
                // c0/(2·(Y1−Y2)); Fi_d is X2−X1 and Fi_c1 is Y1−Y2.
                Fi_d = (Px[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50) - (Px[Maxfive_rssipos[TID - 1][R1 + fieldStartIndex - 1] - 1] + 50);
                Fi_c1 = (Py[Maxfive_rssipos[TID - 1][R1 + fieldStartIndex - 1] - 1] + 50) - (Py[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50);
            }
            else
            {
                //Premappioing
                Fi_c0 = temp_r[R2 - 1] * temp_r[R2 - 1]
                    - temp_r[R1 - 1] * temp_r[R1 - 1]
                    + (temp_CenterX[R1 - 1] * temp_CenterX[R1 - 1])
                    - (temp_CenterX[R2 - 1] * temp_CenterX[R2 - 1])
                    + (temp_CenterY[R1 - 1] * temp_CenterY[R1 - 1])
                    - (temp_CenterY[R2 - 1] * temp_CenterY[R2 - 1]);
                // Example: circle R1 centred (0,0) with r=5 and circle R2 centred (0,6) with r=5
                // give Fi_c0 = 25−25+0−0+0−36 = −36, Fi_d = 0 and Fi_c1 = −6.
                Fi_d = temp_CenterX[R2 - 1] - temp_CenterX[R1 - 1];
                Fi_c1 = temp_CenterY[R1 - 1] - temp_CenterY[R2 - 1];
            }
            // When both centres share a Y value, Fi_c1 is 0, alpha and beta become infinite or
            // NaN, and both points below fall into the -999999 branch. Example continued: alpha =
            // 0 and beta = −36/−12 = 3, so the common chord is y = 3.
            double Fi_alpha = Fi_d / Fi_c1;
            double Fi_beta = Fi_c0 / (2 * Fi_c1);
            double Fi_a;
            double Fi_b;
            double Fi_pwr_c;
            if (Type == 1)
            {
                // Substituting y = alpha·x + beta into circle R2, (x−X2)² + (y−Y2)² = r2², gives
                // a·x² + b·x + c = 0 with these coefficients.
                Fi_a = 1 + Fi_alpha * Fi_alpha;
                Fi_b = (2 * ((Fi_alpha * Fi_beta) - (Fi_alpha * ((Py[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50))) - (Px[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50)));
                Fi_pwr_c = ((Px[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50)
                 * (Px[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50)
                + (Py[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50)
                * (Py[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50)
                + Fi_beta * Fi_beta
                - (2 * Fi_beta * ((Py[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50)))
                - (temp_r[R2 - 1] * temp_r[R2 - 1]));
            }
            else
            {
                // Example continued: a = 1, b = 2·(0 − 0 − 0) = 0, c = 0 + 36 + 9 − 2·3·6 − 25 =
                // −16.
                Fi_a = 1 + Fi_alpha * Fi_alpha;
                Fi_b = 2 * (Fi_alpha * Fi_beta - Fi_alpha * temp_CenterY[R2 - 1]
                          - temp_CenterX[R2 - 1]);
                Fi_pwr_c = temp_CenterX[R2 - 1] * temp_CenterX[R2 - 1]
                + temp_CenterY[R2 - 1] * temp_CenterY[R2 - 1]
                + Fi_beta * Fi_beta
                - 2 * Fi_beta * temp_CenterY[R2 - 1]
                - temp_r[R2 - 1] * temp_r[R2 - 1];
            }
            //Px, Py
            double By_x = 0;
            double By_y = 0;
            // This is the root with +√. A negative discriminant means the circles do not meet;
            // Math.Sqrt then returns NaN and the sentinel is stored. Example: x = (0 + √64)/2 = 4,
            // y = 3.
            By_x = (-Fi_b + Math.Sqrt(Fi_b * Fi_b - 4 * Fi_a * Fi_pwr_c)) / (2 * Fi_a);
            By_y = Fi_alpha * By_x + Fi_beta;
            // NaN or infinity cannot be cast to a meaningful int, so -999999 marks the slot as
            // having no point.
            if (Double.IsNaN(By_x) || Double.IsInfinity(By_x) || Double.IsNaN(By_y) ||
                Double.IsInfinity(By_y))
            { PxPoint[TID - 1][Point] = -999999; PyPoint[TID - 1][Point] = -999999; }
            else
            {
                PxPoint[TID - 1][Point] = (int)By_x;
                PyPoint[TID - 1][Point] = (int)By_y;
            }
            // Point is a by-value parameter, so this increment only moves the write to the next
            // slot in this call.
            Point++;
            // Second root with −√. In the example x = −4 and y = 3, so slots Point and Point+1
            // hold (4,3) and (−4,3).
            By_x = (-Fi_b - Math.Sqrt(Fi_b * Fi_b - 4 * Fi_a * Fi_pwr_c)) / (2 * Fi_a);
            By_y = Fi_alpha * By_x + Fi_beta;
            if (Double.IsNaN(By_x) || Double.IsInfinity(By_x) || Double.IsNaN(By_y) ||
                Double.IsInfinity(By_y))
            {
                PxPoint[TID - 1][Point] = -999999;
                PyPoint[TID - 1][Point] = -999999;
                return;
            }
            else
            {
                PxPoint[TID - 1][Point] = (int)By_x;
                PyPoint[TID - 1][Point] = (int)By_y;
            }
        }

        private double premappoint2(uint TID, uint RID, double translation, double convertPixel)
        {
            // Turns one router's RSSI into a distance: the reading is shifted down by 256, offset
            // by translation, divided by −21 as a power of ten, divided by 90 and scaled by
            // convertPixel. Example: rssi 196 with translation −40 gives (−60+40)/−21 ≈ 0.952,
            // 10^0.952 ≈ 8.96, and 8.96/90 ≈ 0.0996, times convertPixel.
            return Math.Pow(10, ((nodeinfo[TID - 1].rssi[RID - 1] - 256) - translation) / -21) / 90 * convertPixel;
        }

        //20141002 add
        private void premappoint3(uint TID, uint Point, uint R1, uint R2, uint Type)
        {
            double A = 0;
            double co = 0;
            double r;
            double ri;
            // Routers of type 3, 4 and 5 take their exponent from the configuration text; text
            // that fails double.Parse, and every other type, fall back to 0.020.
            switch (Type)
            {
                case 3:
                    try
                    {
                        co = double.Parse(form_config.R3_n_str);
                    }
                    catch
                    {
                        co = 0.020;
                    }
                    break;
                case 4:
                    try
                    {
                        co = double.Parse(form_config.R4_n_str);
                    }
                    catch
                    {
                        co = 0.020;
                    }
                    break;
                case 5:
                    try
                    {
                        co = double.Parse(form_config.R5_n_str);
                    }
                    catch
                    {
                        co = 0.020;
                    }
                    break;
                default:
                    co = 0.020;
                    break;
            }
            // Equal readings would make r exactly 1 and the divisions by r−1 below would be by
            // zero, so A is nudged by 0.001. r then differs from 1 only slightly, which gives a
            // very far centre and a very large radius.
            if (nodeinfo[TID - 1].rssi[R1 + fieldStartIndex - 1] == nodeinfo[TID - 1].rssi[R2 + fieldStartIndex - 1])
                A = nodeinfo[TID - 1].rssi[R2 + fieldStartIndex - 1] + 0.001;
            else
                A = nodeinfo[TID - 1].rssi[R2 + fieldStartIndex - 1];
            // r = 10^(−co·(rssi1−rssi2)). The circle built below is the set of points X with
            // |X−P1| = √r·|X−P2|, where P1 and P2 are the routers behind R1 and R2.
            r = 1 / Math.Pow((Math.Pow(10, (nodeinfo[TID - 1].rssi[R1 + fieldStartIndex - 1] - A))), co);
            // ri is the distance between the two routers; the +50 shift cancels in the
            // differences, so it is left out here.
            ri = Math.Sqrt(
                Math.Pow((double)(Px[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1]
              - Px[Maxfive_rssipos[TID - 1][R1 + fieldStartIndex - 1] - 1]), 2) +
                Math.Pow((double)(Py[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1]
              - Py[Maxfive_rssipos[TID - 1][R1 + fieldStartIndex - 1] - 1]), 2));
            // Centre (P2·r − P1)/(r−1) and radius ri·√r/|r−1| form that circle. Example: rssi
            // difference 10 and co 0.02 give r ≈ 0.631; routers at shifted (50,50) and (150,50)
            // with ri = 100 give centre ≈ (−121, 50) and radius ≈ 215. The point (94.3, 50) lies
            // on it, at distances 44.3 and 55.7, a ratio ≈ 0.794 = √r.
            temp_CenterX[Point] =
            ((Px[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50) * r
            - (Px[Maxfive_rssipos[TID - 1][R1 + fieldStartIndex - 1] - 1] + 50)) / (r - 1);//same as normal;
            temp_CenterY[Point] =
            ((Py[Maxfive_rssipos[TID - 1][R2 + fieldStartIndex - 1] - 1] + 50) * r
            - (Py[Maxfive_rssipos[TID - 1][R1 + fieldStartIndex - 1] - 1] + 50)) / (r - 1);
            // The result is stored at index Point, which func3 and premappoint_centroid later read
            // as their number minus one.
            temp_r[Point] = ri * Math.Sqrt(r) / (Math.Abs(r - 1));
        }


        //20141002 add

        private void premappoint_centroid(uint TID, uint Point, uint PoloniNum, uint Type)
        {
            // Finds the point on circle PoloniNum−1 (from premappoint3) nearest to a reference
            // router. The router is the first entry of row PoloniNum−1 of alg_table2 when Type is
            // 5, and of alg_table1 otherwise. The result goes to temp_CentroidX/Y[Point].
            int centerX_ = 0;
            int centerY_ = 0;
            double out_x = 0;
            double out_y = 0;
            if (Type == 5)
            {
                // The router position takes the same +50 shift that premappoint3 applies to circle
                // centres, so both are in the same coordinates.
                centerX_ = Px[Maxfive_rssipos[TID - 1][alg_table2[PoloniNum - 1][0] + fieldStartIndex - 1] - 1] + 50;
                centerY_ = Py[Maxfive_rssipos[TID - 1][alg_table2[PoloniNum - 1][0] + fieldStartIndex - 1] - 1] + 50;
                int RX = Px[Maxfive_rssipos[TID - 1][alg_table2[PoloniNum - 1][1] + fieldStartIndex - 1] - 1];
                int RY = Py[Maxfive_rssipos[TID - 1][alg_table2[PoloniNum - 1][1] + fieldStartIndex - 1] - 1];
            }
            else
            {
                _Record.WriteLog(string.Format("--{0}--{1},{2},{3} ", TID, Point, PoloniNum, Type));
                // Same lookup as the Type 5 branch but through alg_table1; only this branch writes
                // a log line with the arguments.
                centerX_ = Px[Maxfive_rssipos[TID - 1][alg_table1[PoloniNum - 1][0] + fieldStartIndex - 1] - 1] + 50;
                centerY_ = Py[Maxfive_rssipos[TID - 1][alg_table1[PoloniNum - 1][0] + fieldStartIndex - 1] - 1] + 50;
                int RX = Px[Maxfive_rssipos[TID - 1][alg_table1[PoloniNum - 1][1] + fieldStartIndex - 1] - 1];
                int RY = Py[Maxfive_rssipos[TID - 1][alg_table1[PoloniNum - 1][1] + fieldStartIndex - 1] - 1];
            }


            // dDist is the distance from the circle centre to the router. If the router sits
            // exactly on the centre it is 0, and the division below yields NaN or infinity.
            double dDist = Math.Sqrt(Math.Pow(centerX_ - (temp_CenterX[PoloniNum - 1]), 2) + Math.Pow(centerY_ - (temp_CenterY[PoloniNum - 1]), 2));
            // Moves from the centre toward the router by one radius along the unit vector.
            // Example: centre (0,0), radius 5, router (6,8) gives dDist = 10 and the point (3,4).
            out_x = temp_CenterX[PoloniNum - 1] + ((temp_r[PoloniNum - 1] / dDist) * (centerX_ - temp_CenterX[PoloniNum - 1]));
            out_y = temp_CenterY[PoloniNum - 1] + ((temp_r[PoloniNum - 1] / dDist) * (centerY_ - temp_CenterY[PoloniNum - 1]));
            temp_CentroidX[Point] = out_x;
            temp_CentroidY[Point] = out_y;
        }


        //20141002 add isbeeLine detection 

        private bool isbeeLine(uint TID, uint[] assTable, double range)
        {
            // Tests whether three routers, given by their numbers in assTable, lie nearly on one
            // line: it compares the angles from the leftmost router to the other two and returns
            // true when they differ by no more than range degrees.
            uint leftmost = 0;
            double thetal;
            double[] thetal_diff = new double[2];
            int i;

            // Leftmost means smallest Px; on a tie the earlier entry is kept because only a
            // strictly greater Px replaces it.
            for (int j = 0; j < 3; j++)
            {
                if (j == 0)
                    leftmost = assTable[j];
                else
                {
                    if (Px[Maxfive_rssipos[TID - 1][leftmost + fieldStartIndex - 1] - 1]
                      > Px[Maxfive_rssipos[TID - 1][assTable[j] + fieldStartIndex - 1] - 1])
                        leftmost = assTable[j];
                }
            }
            i = 0;
            // Every other router lies at the same or a larger Px, so Asin's −90° to 90° span
            // covers its direction. If assTable repeats the leftmost router, only one angle is
            // filled and the second stays 0.
            for (int j = 0; j < 3; j++)
            {
                if (assTable[j] != leftmost)
                {
                    // asin(dy/distance) is the angle above the horizontal. Two routers at the same
                    // position give 0/0, which is NaN.
                    thetal = Math.Asin((int)(Py[Maxfive_rssipos[TID - 1][assTable[j] + fieldStartIndex - 1] - 1]
                                    - Py[Maxfive_rssipos[TID - 1][leftmost + fieldStartIndex - 1] - 1])
                                    / Math.Sqrt(Math.Pow((int)(Px[Maxfive_rssipos[TID - 1][assTable[j] + fieldStartIndex - 1] - 1])
                                    - Px[Maxfive_rssipos[TID - 1][leftmost + fieldStartIndex - 1] - 1], 2)
                                    + Math.Pow((int)(Py[Maxfive_rssipos[TID - 1][assTable[j] + fieldStartIndex - 1] - 1])
                                       - Py[Maxfive_rssipos[TID - 1][leftmost + fieldStartIndex - 1] - 1], 2)));
                    thetal_diff[i] = thetal * 180d / Math.PI;
                    i++;
                }

            }
            // Example: leftmost (0,0) and others (10,0) and (20,1) give 0° and about 2.86°, so
            // with range 5 the result is true. A NaN angle makes this comparison false, so that
            // case also returns true.
            if (Math.Abs(thetal_diff[0] - thetal_diff[1]) > range)
                return false;
            else
                return true;
        }

        private void btn_stop_Click(object sender, EventArgs e)
        {
            // analyzer_stop also stops TagTimerTask from writing an end time once its wait loop
            // ends.
            analyzer_stop = true;
            placeyet = false;
            btn_placement.Image = new Bitmap(RTLS.Properties.Resources.placer1);
            Puzzle.Enabled = true;
            Config.Enabled = true;
            Settings.Enabled = true;
            btn_OpenMap1.Enabled = true;
            btn_run.Enabled = true;
            btn_stop.Enabled = false;
            if (sn_visible_flag)
            {
                btn_cancelset.Enabled = true;
            }
            else
            {
                btn_cancelset.Enabled = false;
            }

            btn_placement.Enabled = true;

            // Turning off timer_scan stops the hiding of stale tags, since the tag pictures are
            // removed directly below.
            timer_scan.Enabled = false;
            floorsNum.Enabled = true;
            analyzer_status.Text = language[lan_i, 12];
            analyzer_status.BackColor = Color.Gray;
            checkflag = false;

            R_status1.Text = "";
            R_status2.Text = "";
            R_status3.Text = "";
            R_status4.Text = "";
            R_status5.Text = "";
            R_status6.Text = "";
            R_status7.Text = "";
            R_status8.Text = "";
            R_status9.Text = "";
            R_status10.Text = "";
            R_status11.Text = "";
            Settings.Enabled = true;
            Config.Enabled = true;
            // Each visible tag picture and label is shrunk to zero size and released from
            // peoArray.
            for (int i = 0; i < MaxTag; i++)
            {
                if (peoArray[i] != null)
                {
                    peoArray[i].Image = null;
                    peoArray[i].Size = new Size(0, 0);
                    peoArray[i] = null;
                    peoLabel[i].Size = new Size(0, 0);
                    peoArray[i] = null;
                }
            }
            // Tags still being timed are marked "Y" in the TagTiming section of the INI file and
            // their flag is cleared; clearing it lets each TagTimerTask leave its wait loop.
            if (calendarList.RowCount > 0)
            {

                for (int i = 0; i < calendarList.RowCount; i++)
                {
                    if (TagTimerEnable[i])
                    {
                        SetAPI.PutINI("TagTiming", string.Format("TagNo{0}", i + 1), "Y", targetPath);
                        TagTimerEnable[i] = false;
                    }//停止中計時標籤
                    else
                    {
                        SetAPI.PutINI("TagTiming", string.Format("TagNo{0}", i + 1), "N", targetPath);
                    }//還原非計時中的標籤
                }
            }
            // Clearing polltask_flag asks each TimerPollTask thread to leave its loop. The flag is
            // checked only at the start of a full poll cycle, so a thread may still be mid-cycle
            // for a while.
            for (int i = 0; i < form_config.list_com.Length; i++)
            {
                if (form_config.list_com[i].chked && comPoll[i] != null)
                {
                    comPoll[i].polltask_flag = false;
                }
            }
            // The 500 ms pause gives the poll threads time to see the flag before their ports are
            // closed underneath them.
            System.Threading.Thread.Sleep(500);
            // A port is closed only if it is checked in the configuration, has a poller and is
            // open.
            for (int i = 0; i < form_config.list_com.Length; i++)
            {
                if (form_config.list_com[i].chked && comPoll[i] != null && comPoll[i].serialPort.IsOpen)
                {
                    comPoll[i].serialPort.Close();
                }
            }
            // Clearing the grids comes last, after the INI loop above has used
            // calendarList.RowCount.
            TagsList.Rows.Clear();
            tagslist_sn.Rows.Clear();
            calendarList.Rows.Clear();

        }

        private void timer_scan_Tick(object sender, EventArgs e)
        {
            // Hides any tag whose update_sn has not changed since the previous tick; SnTemp keeps
            // the value seen last time.
            for (int i = 0; i < MaxTag; i++)
            {
                // A hidden tag's counter is set to 0, so it stays hidden until a new reading
                // changes update_sn.
                if (SnTemp[i] == update_sn[i] && peoArray[i] != null)
                {
                    peoArray[i].Size = new Size(0, 0);
                    peoArray[i].Image = null;
                    peoLabel[i].Size = new Size(0, 0);
                    for (int j = 0; j < totalReceiver; j++)
                    {
                        update_sn[i] = 0;
                    }
                }
                // The value is saved after the check, so the next tick compares against this one.
                SnTemp[i] = update_sn[i];
            }
        }
        /// <summary>
        /// Shows the version and the local time in the window title, formatted year/month/day
        /// hours:minutes:seconds.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            //傳回字串格式:  2012/8/22 04:20:21
            this.Text = " LANNOTRA WLS Analyzer " + Version + " ; " + System.DateTime.Now.ToString("yyyy") + "/" + System.DateTime.Now.ToString("MM") + "/" + System.DateTime.Now.ToString("dd")
                + " " + System.DateTime.Now.ToString("HH") + ":" + System.DateTime.Now.ToString("mm") + ":" + System.DateTime.Now.ToString("ss");
        }

        private void TimerBuzzTask(object obj)
        {
            // Runs on its own thread for one grid row (buzzTid) after a buzz is confirmed. It
            // checks alarmStatus once a second and stops when it is set or after about 20 checks.
            int buzzTid = (int)obj;
            buzzCount[buzzTid] = 0;
            while (true)
            {
                // Once alarmStatus is set, buzzing is marked finished and the row is updated with
                // false; any exception from UpdateTagCell is ignored.
                if (alarmStatus[buzzTid])
                {
                    buzzCount[buzzTid] = 0;
                    buzzEnable[buzzTid] = false;
                    try { UpdateTagCell(false, buzzTid); }
                    catch { }

                    break;
                }
                else if (buzzCount[buzzTid] == 20)
                {
                    // No alarm status after 20 one-second waits counts as a timeout, and the row
                    // is updated with true.
                    try { UpdateTagCell(true, buzzTid); }
                    catch { }
                    break;
                }
                else
                {
                    buzzCount[buzzTid]++;
                }
                // The count rises once per pass before this sleep, so the timeout fires after 20
                // sleeps, about 20 seconds.
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void TagTimerTask(object obj)
        {
            int tagIndex = (int)obj;
            // Clears column 6 of the row before waiting, so the cell stays empty while the tag is
            // timed.
            UpdateCalendarCell(6, tagIndex, "");
            // Polls every 100 ms until btn_stop_Click or other code clears TagTimerEnable for this
            // row.
            while (TagTimerEnable[tagIndex])
            {
                System.Threading.Thread.Sleep(100);
            }
            // The end time is written only when the flag was cleared while the analyzer was still
            // running.
            if (!analyzer_stop)
            { UpdateCalendarCell(6, tagIndex, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")); }
        }

        private void TimerPollTask(object obj)
        {
            int polltask_index = (int)obj;
            ModbusSerialMaster master = ModbusSerialMaster.CreateRtu((SerialPort)comPoll[polltask_index].serialPort);
            ushort[] TagArray = null;
            int ret_int;
            bool ret_bool;
            int startIndex = 0, pointNum = 0;
            // Routers start..end are polled when a start is set and the end is not below it; both
            // zero means routers 1..totalReceiver. Any other combination is logged and leaves
            // pointNum at 0, so the router passes do nothing.
            if (comPoll[polltask_index].p_start_index != 0 && comPoll[polltask_index].p_end_index >= comPoll[polltask_index].p_start_index)
            {
                startIndex = comPoll[polltask_index].p_start_index;
                pointNum = comPoll[polltask_index].p_end_index - comPoll[polltask_index].p_start_index + 1;
            }
            else
            {
                if (comPoll[polltask_index].p_start_index == 0 && comPoll[polltask_index].p_end_index == 0)
                {
                    startIndex = 1;
                    pointNum = totalReceiver;
                }
                else
                {
                    _Record.WriteLog(string.Format("---comPoll[{0}] error!!\r\n", polltask_index));
                }
            }

            // One pass of this loop: optional buzz command, then either a buffer clear pass or a
            // read pass over every router, then the optional RSSI reads.
            while (comPoll[polltask_index].polltask_flag)
            {
                //使用計數器讀取時間
                Freq_i64 = 0; Start_i64 = 0; End_i64 = 0;
                // Timeouts are measured with the performance counter: elapsed ms = (End − Start) /
                // Freq × 1000.
                QueryPerformanceFrequency(ref Freq_i64);
                // setBuzz is raised by TagsList_CellClick. The frame is Modbus function 0x10
                // (write multiple registers) at register 0x05F0, 2 registers, 4 data bytes.
                if (setBuzz)
                {
                    byte[] cmd = new byte[13];
                    byte[] revData = new byte[8];
                    ushort CRCFull;
                    ushort tagId;
                    CRCFull = 0xFFFF;
                    try
                    {

                        // The slave address is taken from row focusIndex−1 of Maxfive_rssipos, so
                        // focusIndex (1-based) must already be set by the grid click.
                        cmd[0] = (byte)(Maxfive_rssipos[focusIndex - 1][0]);
                        cmd[1] = 0x10;
                        cmd[2] = 0x05;
                        cmd[3] = 0xf0;
                        cmd[4] = 0x00;
                        cmd[5] = 0x02;
                        cmd[6] = 0x04;
                        // The tag id is parsed from the TID_r cell as hexadecimal and sent high
                        // byte first.
                        tagId = Convert.ToUInt16(TagsList["TID_r", SelectFocusIndex].Value.ToString(), 16);
                        cmd[7] = (byte)((tagId >> 8) & 0x00FF);
                        cmd[8] = (byte)(tagId & 0x00FF);
                        cmd[9] = 0x81;
                        cmd[10] = 0x00;
                        // The CRC covers the first 11 bytes and is appended low byte first, as
                        // Modbus RTU requires.
                        for (int i = 0; i < 11; i++)
                        {
                            CRCFull = (UInt16)ClsCrc16(CRCFull, cmd[i]);
                        }
                        cmd[11] = (byte)(CRCFull & 0x00FF);
                        cmd[12] = (byte)((CRCFull >> 8) & 0x00FF);
                        _Record.WriteLog(string.Format("Router[{0}] Send {1} Buzz \r\n", focusIndex, TagsList["TID_r", SelectFocusIndex].Value.ToString()));
                        comPoll[polltask_index].serialPort.Write(cmd, 0, cmd.Length);

                        ret_bool = true; t_millisecond = 0;
                        QueryPerformanceCounter(ref Start_i64);
                        // Busy-waits until exactly 8 bytes arrive, the size of a function 0x10
                        // reply, or polltimeout ms pass. A reply of any other length counts as a
                        // timeout.
                        while (t_millisecond < polltimeout)
                        {
                            ret_int = comPoll[polltask_index].serialPort.BytesToRead;
                            if (ret_int == 8)
                            {
                                ret_bool = false;
                                break;
                            }
                            QueryPerformanceCounter(ref End_i64);
                            t_millisecond = ((double)(End_i64 - Start_i64) / (double)Freq_i64) * 1000;
                        }
                        // On timeout, stray input is discarded so it cannot be mistaken for the
                        // next reply.
                        if (ret_bool)
                        {
                            comPoll[polltask_index].serialPort.DiscardInBuffer();
                            System.Threading.Thread.Sleep(20);
                            _Record.WriteLog(string.Format("Router[{0}] Send {1} Buzz Timeout !!\r\n", focusIndex, TagsList["TID_r", SelectFocusIndex].Value.ToString()));

                        }
                        else
                        {
                            comPoll[polltask_index].serialPort.Read(revData, 0, revData.Length);
                        }

                    }
                    catch (Exception E)
                    {
                        string f = E.Message;
                        _Record.WriteLog(string.Format("---sbuzz_err-{0}-{1} \r\n", slaveID, f));
                    }
                    // The request is cleared after one attempt whether it succeeded or failed.
                    setBuzz = false;
                }

                //清除routers的 buffer data.

                if (comPoll[polltask_index].cleanbuf_flag)
                {
                    _Record.WriteLog(string.Format(" totalReceiver={0} \r\n", totalReceiver));
                    // Writes one zero register at 0x0420 to each router in range, expecting an
                    // 8-byte reply within 400 ms.
                    byte[] cmd = new byte[11];
                    byte[] revData = new byte[8];
                    int retryCount = 0;
                    for (int i = startIndex; i < startIndex + pointNum; i++)
                    {
                        ushort CRCFull;
                        CRCFull = 0xFFFF;
                        try
                        {
                            // The slave address is the router number itself, so router numbers
                            // must fit in one byte.
                            cmd[0] = (byte)i;
                            cmd[1] = 0x10;
                            cmd[2] = 0x04;
                            cmd[3] = 0x20;
                            cmd[4] = 0x00;
                            cmd[5] = 0x01;
                            cmd[6] = 0x02;
                            cmd[7] = 0x00;
                            cmd[8] = 0x00;

                            for (int j = 0; j < 9; j++)
                            {
                                CRCFull = (UInt16)ClsCrc16(CRCFull, cmd[j]);
                            }

                            cmd[9] = (byte)(CRCFull & 0x00FF);
                            cmd[10] = (byte)((CRCFull >> 8) & 0x00FF);
                            _Record.WriteLog(string.Format("Clean Router[{0}] Buffer \r\n", i));
                            comPoll[polltask_index].serialPort.Write(cmd, 0, cmd.Length);
                            ret_bool = true; t_millisecond = 0;
                            QueryPerformanceCounter(ref Start_i64);
                            while (t_millisecond < 400)
                            {
                                ret_int = comPoll[polltask_index].serialPort.BytesToRead;
                                if (ret_int == 8)
                                {
                                    ret_bool = false;
                                    break;
                                }
                                QueryPerformanceCounter(ref End_i64);
                                t_millisecond = ((double)(End_i64 - Start_i64) / (double)Freq_i64) * 1000;
                            }
                            if (ret_bool)
                            {
                                comPoll[polltask_index].serialPort.DiscardInBuffer();
                                System.Threading.Thread.Sleep(20);
                                // Repeats the same router once after a timeout. retryCount is not reset
                                // per router, so the whole pass allows only one retry.
                                if (retryCount < 1)
                                {
                                    i--;
                                    retryCount++;
                                }
                                _Record.WriteLog(string.Format("Clean Router[{0}] Buffer Timeout\r\n", i));

                            }
                            else
                            {
                                // The reply is read only to empty the port; its content is not
                                // checked.
                                comPoll[polltask_index].serialPort.Read(revData, 0, revData.Length);
                                System.Threading.Thread.Sleep(50);
                            }
                        }
                        catch (Exception E)
                        {
                            string f = E.Message;
                            _Record.WriteLog(string.Format("---sclrbuffer_err-{0}-{1} \r\n", slaveID, f));
                        }
                    }
                    // The clear runs once per request; continue skips this cycle's read pass and
                    // starts the next cycle with a fresh check of polltask_flag.
                    comPoll[polltask_index].cleanbuf_flag = false;
                    _Record.WriteLog("-------------Clean Finish!!--------\r\n");
                    continue;
                }


                // Read pass: each router in range is asked for its buffered tag data.
                for (int i = startIndex; i < startIndex + pointNum; i++)
                {
                    System.Threading.Thread.Sleep(1);
                    // Function 0x03 reads 0x1B = 27 holding registers from 0x0300, i.e. 54 data
                    // bytes. The last two bytes are replaced by the computed CRC.
                    byte[] cmd = new byte[] { (byte)i, 0x03, 0x03, 0x00, 0x00, 0x1B, 0x98, 0x08 };
                    byte[] revData = new byte[59];
                    byte[] tagData = new byte[59];
                    byte len = 0;
                    ushort CRCFull;
                    CRCFull = (UInt16)0xFFFF;
                    try
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            CRCFull = (UInt16)ClsCrc16(CRCFull, cmd[j]);
                        }
                        cmd[6] = (byte)(CRCFull & 0x00FF);
                        cmd[7] = (byte)((CRCFull >> 8) & 0x00FF);
                        comPoll[polltask_index].serialPort.Write(cmd, 0, cmd.Length);
                        ret_bool = true; t_millisecond = 0;

                        QueryPerformanceCounter(ref Start_i64);
                        // A full reply is 59 bytes: 3 header bytes, 54 data bytes and a 2-byte
                        // CRC. Only that exact count ends the wait early.
                        while (t_millisecond < polltimeout)
                        {
                            ret_int = comPoll[polltask_index].serialPort.BytesToRead;
                            if (ret_int == 59)
                            {
                                ret_bool = false;
                                break;
                            }
                            QueryPerformanceCounter(ref End_i64);
                            t_millisecond = ((double)(End_i64 - Start_i64) / (double)Freq_i64) * 1000;
                        }
                        if (ret_bool)
                        {
                            comPoll[polltask_index].serialPort.DiscardInBuffer();
                            System.Threading.Thread.Sleep(10);
                            _Record.WriteLog(string.Format("Read Router[{0}] Buffer Timeout\r\n", i));
                            // A timeout still reports the router to DoAOUpdate, with an empty
                            // record whose length field is 5.
                            TagArray = new ushort[] { 0x05, 0x00, 0x00, (ushort)i, 0x00, 0x00 };
                        }
                        else
                        {
                            //get data
                            comPoll[polltask_index].serialPort.Read(revData, 0, revData.Length);

                            // Data bytes are copied from offset 3 up to the first zero byte, at
                            // most 54. The reply CRC is not checked.
                            len = 0;
                            for (int j = 0; j < 54; j++)
                            {
                                if (revData[j + 3] == 0x00) break;
                                tagData[j] = revData[j + 3];
                                len++;
                            }

                            // The record is a 6-word header followed by one word per data byte.
                            // Example: data 0x12 0x34 0x56 then 0 gives len 3 and {8, 68, 1, i, 0,
                            // 0, 0x12, 0x34, 0x56}.
                            TagArray = new ushort[len + 6];
                            for (int j = 0; j < len + 6; j++)
                            {
                                switch (j)
                                {
                                    case 0:
                                        TagArray[j] = (ushort)(len + 5);
                                        break;
                                    case 1:
                                        TagArray[j] = (ushort)(68);
                                        break;
                                    case 2:
                                        TagArray[j] = (ushort)(1);
                                        break;
                                    case 3:
                                        TagArray[j] = (ushort)(i);
                                        break;
                                    case 4:
                                        TagArray[j] = (ushort)(0);
                                        break;
                                    case 5:
                                        TagArray[j] = (ushort)(0);
                                        break;
                                    default:
                                        TagArray[j] = (ushort)tagData[j - 6];
                                        break;
                                }
                            }
                        }
                        if (TagArray != null)
                        {
                            DoAOUpdate(TagArray);
                        }
                    }
                    catch (Exception E)
                    {
                        string f = E.Message;
                        _Record.WriteLog(string.Format("---rdbuffer_err-{0}-{1} \r\n", slaveID, f));
                    }

                }

                if (form_config.r400rssi_bool)
                {
                    // Reads 2 registers at 0x04D0 from routers 1 and 2, a fixed pair independent
                    // of this port's start..end range; the two preset CRC bytes are recomputed for
                    // each address.
                    byte[] cmd = new byte[] { (byte)0, 0x03, 0x04, 0xD0, 0x00, 0x02, 0x4E, 0x48 };
                    byte[] revData = new byte[9];


                    for (int idx = 1; idx <= 2; idx++)
                    {
                        System.Threading.Thread.Sleep(1);
                        ushort CRCFull;
                        CRCFull = (UInt16)0xFFFF;
                        try
                        {
                            cmd[0] = (byte)idx;
                            for (int j = 0; j < 6; j++)
                            {
                                CRCFull = (UInt16)ClsCrc16(CRCFull, cmd[j]);
                            }
                            cmd[6] = (byte)(CRCFull & 0x00FF);
                            cmd[7] = (byte)((CRCFull >> 8) & 0x00FF);
                            comPoll[polltask_index].serialPort.Write(cmd, 0, cmd.Length);
                            ret_bool = true; t_millisecond = 0;
                            QueryPerformanceCounter(ref Start_i64);
                            while (t_millisecond < polltimeout)
                            {
                                ret_int = comPoll[polltask_index].serialPort.BytesToRead;
                                if (ret_int == 9)
                                {
                                    ret_bool = false;
                                    break;
                                }
                                QueryPerformanceCounter(ref End_i64);
                                t_millisecond = ((double)(End_i64 - Start_i64) / (double)Freq_i64) * 1000;
                            }
                            if (ret_bool)
                            {
                                comPoll[polltask_index].serialPort.DiscardInBuffer();
                                System.Threading.Thread.Sleep(20);
                                _Record.WriteLog(string.Format("Read Router 400 Side Rssi Timeout\r\n", idx));
                            }
                            else
                            {
                                //get data
                                comPoll[polltask_index].serialPort.Read(revData, 0, revData.Length);
                                // Byte 5 (first byte of the second register) becomes −126 +
                                // b·0.457, truncated toward zero. Example: b = 100 gives −80.3,
                                // reported as −80.
                                RSSIUpdate(idx, (int)(-126 + (revData[5] * 0.457)));

                            }
                        }
                        catch (Exception E)
                        {
                            string f = E.Message;
                            _Record.WriteLog(string.Format("---rd400rssi_err-{0}-{1} \r\n", slaveID, f));
                        }
                    }
                }
            }

            //polltask_flag trun to false
            for (int i = startIndex; i < startIndex + pointNum; i++)
            {
                // After polling stops, every router this thread covered is shown as disconnected.
                UpdateRouterDisconnect(i);
            }
        }

        private void UpdateRouterDisconnect(int RID)
        {
            // Called from the poll thread, so the call is re-sent to the UI thread; any exception
            // from Invoke is ignored.
            if (this.InvokeRequired)
            {
                try { this.Invoke(new UpdateRouterDisDelegate(UpdateRouterDisconnect), new object[] { RID }); }
                catch (Exception Err) { }
                return;
            }
            // Restores the router's stored background image; RID is 1-based.
            pixRArray[RID - 1].Image = RImage_BK[RID - 1];
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Builds the same buzz frame as TimerPollTask for slave 1 with fixed tag bytes, and
            // only shows its CRC as four hex digits without sending anything.
            byte[] cmd = new byte[13];
            ushort CRCFull;
            CRCFull = 0xFFFF;

            cmd[0] = (byte)1;
            cmd[1] = 0x10;
            cmd[2] = 0x05;
            cmd[3] = 0xf0;
            cmd[4] = 0x00;
            cmd[5] = 0x02;
            cmd[6] = 0x04;
            cmd[7] = (byte)0x40;
            cmd[8] = (byte)0x91;
            cmd[9] = 0x81;
            cmd[10] = 0x00;
            for (int i = 0; i < 11; i++)
            {
                CRCFull = (UInt16)ClsCrc16(CRCFull, cmd[i]);
            }
            // The displayed value is the whole CRC word, high digits first, while frames put its
            // low byte on the wire first.
            MessageBox.Show(CRCFull.ToString("X4"));
        }


        private void TagsList_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;
            TagsList.Rows[e.RowIndex].Selected = true;
            // SelectFocusIndex is the 0-based row; focusIndex is the same row plus one, which
            // TimerPollTask uses to pick the router address for a buzz.
            SelectFocusIndex = e.RowIndex;
            focusIndex = SelectFocusIndex + 1;
            if (e.RowIndex >= 0 && e.ColumnIndex == 0)
            {
                // The dialog from the previous click is released before a new one replaces it.
                if (form_obj != null)
                    form_obj.Dispose();
                form_obj = new TagsControl();
                form_obj.TIDStr = "(標籤碼:" + TagsList["TID_r", e.RowIndex].Value.ToString() + ")";
                form_obj.NameStr = TagsList["Descrption_r", e.RowIndex].Value.ToString();
                // alarmStatus is cleared before a buzz can start; otherwise TimerBuzzTask would
                // stop at its first check.
                alarmStatus[e.RowIndex] = false;
                // The dialog offers buzzing only for tags whose Type_r cell is exactly "T02".
                if (TagsList["Type_r", e.RowIndex].Value.ToString().Equals("T02"))
                {
                    form_obj.isBuzz = true;
                }
                else
                {
                    form_obj.isBuzz = false;
                }
                // ShowDialog blocks until the dialog closes; only an OK result starts a buzz.
                if (form_obj.ShowDialog() == DialogResult.OK)
                {
                    buzzEnable[e.RowIndex] = true;
                    // setBuzz is picked up by a poll thread at the start of its next cycle, not at
                    // once.
                    setBuzz = true;
                    TagsList.Rows[e.RowIndex].DefaultCellStyle.BackColor = Color.Yellow;
                    TagsList.Rows[e.RowIndex].Selected = false;
                    // One waiting thread per row tracks the buzz; the row index is passed as the
                    // tag index used by buzzCount, buzzEnable and alarmStatus.
                    BuzzWaitThread[e.RowIndex] = new System.Threading.Thread(TimerBuzzTask);
                    BuzzWaitThread[e.RowIndex].Start(e.RowIndex);
                }
            }
        }

        private void focusTagsList_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A negative row index means the header was clicked, which selects nothing.
            if (e.RowIndex < 0)
                return;
            focusTagsList.Rows[e.RowIndex].Selected = true;
        }
    }
}
