// Stand-in for the RSSI receivers on one RS-485 line: reads Modbus RTU requests
// raw from stdin, answers raw on stdout for the receivers listed in FILE, and
// logs one line per event to stderr. Usage: mono Receivers.exe FILE
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Receivers
{
    internal static class Program
    {

        // Received strength model: dBm = -40 - 50 * log10(max(d, 10) / 50), d in map pixels; the
        // exponent matches the analyzer's default 3-point n of 0.04 (a distance ratio of
        // 10^(-0.02 * dBm difference)).
        private const double HearingLimitDbm = -100;
        private const int MaxTagsPerReply = 9;
        private const byte TagPower = 0x5A;
        private const byte StatusNormal = 0x01;
        private const byte StatusAlarm = 0x11;

        private static readonly Random Jitter = new Random();
        private static readonly List<byte> Pending = StandInInput.Pending;
        private static readonly List<byte> Dropped = StandInInput.Dropped;
        private static readonly HashSet<byte> SilentIds = new HashSet<byte>();
        private static readonly Dictionary<byte, string> LastHeard = new Dictionary<byte, string>();

        private static string layoutPath;
        private static Layout layout = new Layout();
        private static DateTime layoutTime;
        private static long layoutLength = -1;
        private static Stream output;

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Receivers.exe FILE");
                return 2;
            }

            layoutPath = args[0];
            ReloadIfChanged();
            output = Console.OpenStandardOutput();
            return StandInInput.Run(ProcessPending);
        }

        private static void Log(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }

        /// <summary>Takes every complete frame off the front of the pending bytes.</summary>
        private static void ProcessPending()
        {
            while (Pending.Count >= 2)
            {
                int length;
                byte function = Pending[1];
                if (function == 0x03)
                {
                    length = 8;
                }
                else if (function == 0x10)
                {
                    if (Pending.Count < 7)
                    {
                        break;
                    }

                    length = 9 + Pending[6];
                }
                else
                {
                    // This stub finds frame boundaries only from the function's length and the
                    // CRC, dropping one byte at a time until a frame checks. Modbus RTU itself
                    // delimits frames by a silence of 3.5 character times on the line.
                    DropFirstByte();
                    continue;
                }

                if (Pending.Count < length)
                {
                    break;
                }

                byte[] frame = Pending.GetRange(0, length).ToArray();
                if (Crc16(frame, length - 2) != (frame[length - 2] | (frame[length - 1] << 8)))
                {
                    DropFirstByte();
                    continue;
                }

                ReportDropped();
                Pending.RemoveRange(0, length);
                Handle(frame);
            }

            ReportDropped();
        }

        private static void DropFirstByte()
        {
            Dropped.Add(Pending[0]);
            Pending.RemoveAt(0);
        }

        private static void ReportDropped()
        {
            if (Dropped.Count > 0)
            {
                Log("ignored {0} byte(s) (bad CRC or unknown function): {1}", Dropped.Count, Hex(Dropped));
                Dropped.Clear();
            }
        }

        private static void Handle(byte[] frame)
        {
            ReloadIfChanged();
            byte id = frame[0];
            Receiver receiver;
            if (!layout.Receivers.TryGetValue(id, out receiver))
            {
                if (SilentIds.Add(id))
                {
                    Log("R{0} not in {1}: no answer", id, layoutPath);
                }

                return;
            }

            int address = (frame[2] << 8) | frame[3];
            int quantity = (frame[4] << 8) | frame[5];
            if (frame[1] == 0x03 && address == 0x0300 && quantity == 0x1B)
            {
                ReplyTags(receiver);
            }
            else if (frame[1] == 0x03 && address == 0x04D0 && quantity == 2)
            {
                ReplySideRssi(receiver);
            }
            else if (frame[1] == 0x10 && address == 0x0420 && quantity == 1 && frame[6] == 2)
            {
                Log("R{0} clean", id);
                Reply(frame, 6);
            }
            else if (frame[1] == 0x10 && address == 0x05F0 && quantity == 2 && frame[6] == 4)
            {
                Log("R{0} buzz {1:X2}{2:X2}", id, frame[7], frame[8]);
                Reply(frame, 6);
            }
            else
            {
                Log("R{0} ignored request: {1}", id, Hex(frame));
            }
        }

        /// <summary>Answers 03 0300 x27: up to nine 6-byte tag records, strongest first, zero-padded.</summary>
        private static void ReplyTags(Receiver receiver)
        {
            List<KeyValuePair<Tag, int>> heard = Hear(receiver);
            byte[] reply = new byte[3 + 54];
            reply[0] = receiver.Id;
            reply[1] = 0x03;
            reply[2] = 54;
            long second = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            for (int i = 0; i < heard.Count; i++)
            {
                Tag tag = heard[i].Key;
                int offset = 3 + i * 6;
                reply[offset] = (byte)(256 + heard[i].Value);
                reply[offset + 1] = (byte)(tag.Id >> 8);
                reply[offset + 2] = (byte)tag.Id;
                reply[offset + 3] = TagPower;
                reply[offset + 4] = tag.Alarm ? StatusAlarm : StatusNormal;
                reply[offset + 5] = (byte)((second + tag.Id) % 255 + 1);
            }

            string summary = string.Join(" ", heard.Select(h => h.Key.Id.ToString("X4")).ToArray());
            string previous;
            if (!LastHeard.TryGetValue(receiver.Id, out previous) || previous != summary)
            {
                LastHeard[receiver.Id] = summary;
                Log("R{0} hears {1}", receiver.Id, summary.Length > 0 ? summary : "no tag");
            }

            Reply(reply, reply.Length);
        }

        /// <summary>Answers 03 04D0 x2; the program reads byte 5 as -126 + b * 0.457 dBm.</summary>
        private static void ReplySideRssi(Receiver receiver)
        {
            List<KeyValuePair<Tag, int>> heard = Hear(receiver);
            byte level = 0;
            if (heard.Count > 0)
            {
                level = (byte)Math.Round((heard[0].Value + 126) / 0.457);
            }

            Log("R{0} side rssi {1}", receiver.Id, heard.Count > 0 ? heard[0].Value + " dBm" : "none");
            Reply(new byte[] { receiver.Id, 0x03, 0x04, 0x00, 0x00, level, 0x00 }, 7);
        }

        /// <summary>The tags this receiver hears, with their dBm, strongest first.</summary>
        private static List<KeyValuePair<Tag, int>> Hear(Receiver receiver)
        {
            List<KeyValuePair<Tag, int>> heard = new List<KeyValuePair<Tag, int>>();
            foreach (Tag tag in layout.Tags)
            {
                if (tag.Floor != receiver.Floor)
                {
                    continue;
                }

                double distance = Math.Sqrt((tag.X - receiver.X) * (tag.X - receiver.X) + (tag.Y - receiver.Y) * (tag.Y - receiver.Y));
                double model = -40 - 50 * Math.Log10(Math.Max(distance, 10) / 50);
                if (model < HearingLimitDbm)
                {
                    continue;
                }

                int dbm = (int)Math.Round(Math.Min(-30, Math.Max(-100, model))) + Jitter.Next(-1, 2);
                heard.Add(new KeyValuePair<Tag, int>(tag, Math.Min(-30, Math.Max(-100, dbm))));
            }

            heard.Sort((a, b) => a.Value != b.Value ? b.Value.CompareTo(a.Value) : a.Key.Id.CompareTo(b.Key.Id));
            if (heard.Count > MaxTagsPerReply)
            {
                heard.RemoveRange(MaxTagsPerReply, heard.Count - MaxTagsPerReply);
            }

            return heard;
        }

        /// <summary>Sends the first count bytes of message with its CRC, as one write.</summary>
        private static void Reply(byte[] message, int count)
        {
            byte[] reply = new byte[count + 2];
            Array.Copy(message, reply, count);
            ushort crc = Crc16(reply, count);
            reply[count] = (byte)crc;
            reply[count + 1] = (byte)(crc >> 8);
            output.Write(reply, 0, reply.Length);
            output.Flush();
        }

        private static void ReloadIfChanged()
        {
            FileInfo info = new FileInfo(layoutPath);
            DateTime time = info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
            long length = info.Exists ? info.Length : -1;
            if (time == layoutTime && length == layoutLength)
            {
                return;
            }

            layoutTime = time;
            layoutLength = length;
            try
            {
                layout = Layout.Read(layoutPath, message => Log("{0}", message));
                Log("loaded {0}: receivers {1}; tags {2}", layoutPath,
                    string.Join(",", layout.Receivers.Keys.OrderBy(k => k).Select(k => k.ToString()).ToArray()),
                    string.Join(",", layout.Tags.Select(t => t.Id.ToString("X4") + (t.Alarm ? "(alarm)" : "")).ToArray()));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                layout = new Layout();
                Log("cannot read {0}: {1}", layoutPath, ex.Message);
            }

            SilentIds.Clear();
            LastHeard.Clear();
        }

        /// <summary>CRC-16/Modbus: init 0xFFFF, reflected polynomial 0xA001.</summary>
        private static ushort Crc16(IList<byte> data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }

        private static string Hex(IEnumerable<byte> bytes)
        {
            return string.Join(" ", bytes.Select(b => b.ToString("X2")).ToArray());
        }
    }
}
