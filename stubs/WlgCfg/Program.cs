// Stand-in for the WLG-CFG tag configuration device: reads the program's bytes raw
// from stdin, writes raw to stdout, logs to stderr. Usage: mono WlgCfg.exe TID:TYPE...
// e.g. 1A05:2 1B07:1 (tag ID in hex, type 0..7).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace WlgCfg
{
    /// <summary>
    /// Parses each TID:TYPE argument into Tags and stops with exit code 2 at the first one that is
    /// malformed, then hands ProcessPending to StandInInput.Run. ProcessPending takes a 01 07
    /// connect request or a complete nine-byte 08 5E settings frame from the front of Pending, and
    /// moves any other leading byte to Dropped. A connect sends its reply and starts a background
    /// reporter; bumping reportRound makes any earlier reporter stop before its next send.
    /// </summary>
    internal static class Program
    {
        private const int ReportIntervalMs = 300;

        private static readonly List<byte> Pending = StandInInput.Pending;
        private static readonly List<byte> Dropped = StandInInput.Dropped;
        private static readonly List<KeyValuePair<ushort, byte>> Tags = new List<KeyValuePair<ushort, byte>>();
        private static readonly object OutputLock = new object();
        private static Stream output;
        private static int reportRound;

        private static int Main(string[] args)
        {
            foreach (string arg in args)
            {
                string[] parts = arg.Split(':');
                int id;
                int type;
                if (parts.Length != 2 || parts[0].Length != 4
                    || !int.TryParse(parts[0], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out id)
                    || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out type)
                    || type < 0 || type > 7 || (id >> 8) == 0 || (id & 0xFF) == 0)
                {
                    Console.Error.WriteLine("usage: mono WlgCfg.exe TID:TYPE... (TID 4 hex digits, neither byte 00; TYPE 0..7)");
                    return 2;
                }

                Tags.Add(new KeyValuePair<ushort, byte>((ushort)id, (byte)type));
            }

            output = Console.OpenStandardOutput();
            return StandInInput.Run(ProcessPending);
        }

        private static void ProcessPending()
        {
            while (Pending.Count >= 2)
            {
                if (Pending[0] == 0x01 && Pending[1] == 0x07)
                {
                    ReportDropped();
                    Pending.RemoveRange(0, 2);
                    Connect();
                }
                else if (Pending[0] == 0x08 && Pending[1] == 0x5E)
                {
                    if (Pending.Count < 9)
                    {
                        break;
                    }

                    ReportDropped();
                    byte[] frame = Pending.GetRange(0, 9).ToArray();
                    Pending.RemoveRange(0, 9);
                    string tail = frame[5] == 0 && frame[6] == 0 && frame[7] == 0 && frame[8] == 1 ? "" : " (unexpected tail " + Hex(frame.Skip(5)) + ")";
                    Console.Error.WriteLine("settings channel={0} power={1} cycle={2}{3}", frame[2], frame[3], frame[4], tail);
                }
                else
                {
                    Dropped.Add(Pending[0]);
                    Pending.RemoveAt(0);
                }
            }

            ReportDropped();
        }

        private static void ReportDropped()
        {
            if (Dropped.Count > 0)
            {
                Console.Error.WriteLine("ignored {0} byte(s): {1}", Dropped.Count, Hex(Dropped));
                Dropped.Clear();
            }
        }

        /// <summary>
        /// Confirms the device with a 6-byte reply (second byte 0x87), then reports each
        /// tag on a background thread. A new connect request stops an earlier report.
        /// </summary>
        private static void Connect()
        {
            Console.Error.WriteLine("connect: reporting {0} tag(s)", Tags.Count);
            // The trailing zeros leave the program's 8-byte frame assembly at its start.
            Send(new byte[] { 0x01, 0x87, (byte)Tags.Count, 0x00, 0x00, 0x00 });
            int round = Interlocked.Increment(ref reportRound);
            Thread reporter = new Thread(() => ReportTags(round));
            reporter.IsBackground = true;
            reporter.Start();
        }

        private static void ReportTags(int round)
        {
            for (int i = 0; i < Tags.Count; i++)
            {
                Thread.Sleep(ReportIntervalMs);
                if (round != Volatile.Read(ref reportRound))
                {
                    return;
                }

                ushort id = Tags[i].Key;
                byte type = Tags[i].Value;
                // Tag ID in bytes 2-3, type in the low 3 bits of byte 5; no byte is 0x00.
                Send(new byte[] { 0x02, 0x88, (byte)(id >> 8), (byte)id, (byte)(i % 255 + 1), (byte)(0xF8 | type), 0x01, 0x03 });
                Console.Error.WriteLine("tag {0:X4} type {1}", id, type);
            }
        }

        private static void Send(byte[] data)
        {
            lock (OutputLock)
            {
                output.Write(data, 0, data.Length);
                output.Flush();
            }
        }

        private static string Hex(IEnumerable<byte> bytes)
        {
            return string.Join(" ", bytes.Select(b => b.ToString("X2")).ToArray());
        }
    }
}
