// Stand-in for where the receivers and tags are: the FILE the receivers
// stand-in reads, with R (receiver) and T (tag) lines and # comments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Receivers
{
    internal sealed class Receiver
    {
        public byte Id;
        public double X;
        public double Y;
        public int Floor;
    }

    internal sealed class Tag
    {
        public ushort Id;
        public double X;
        public double Y;
        public int Floor;
        public bool Alarm;
    }

    internal sealed class Layout
    {
        public readonly Dictionary<byte, Receiver> Receivers = new Dictionary<byte, Receiver>();
        public readonly List<Tag> Tags = new List<Tag>();

        /// <summary>
        /// Reads the file. Lines it cannot use are reported through log and skipped.
        /// </summary>
        public static Layout Read(string path, Action<string> log)
        {
            Layout layout = new Layout();
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                int hash = line.IndexOf('#');
                if (hash >= 0)
                {
                    line = line.Substring(0, hash);
                }

                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                string error = layout.Add(words);
                if (error != null)
                {
                    log(string.Format("{0}:{1}: {2}: {3}", path, i + 1, error, lines[i].Trim()));
                }
            }

            return layout;
        }

        private string Add(string[] words)
        {
            string kind = words[0].ToUpperInvariant();
            if (kind == "R")
            {
                int id;
                double x;
                double y;
                int floor;
                if (words.Length != 5 || !ParseInt(words[1], out id) || !ParseNumber(words[2], out x)
                    || !ParseNumber(words[3], out y) || !ParseInt(words[4], out floor))
                {
                    return "expected R id x y floor";
                }

                if (id < 1 || id > 247)
                {
                    return "receiver id must be 1..247";
                }

                if (floor < 0 || floor > 4)
                {
                    return "floor must be 0..4";
                }

                Receivers[(byte)id] = new Receiver { Id = (byte)id, X = x, Y = y, Floor = floor };
                return null;
            }

            if (kind == "T")
            {
                int id;
                double x;
                double y;
                int floor;
                bool alarm = words.Length == 6 && words[5].Equals("alarm", StringComparison.OrdinalIgnoreCase);
                if ((words.Length != 5 && !alarm) || words[1].Length != 4
                    || !int.TryParse(words[1], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out id)
                    || !ParseNumber(words[2], out x) || !ParseNumber(words[3], out y) || !ParseInt(words[4], out floor))
                {
                    return "expected T tid x y floor [alarm]";
                }

                if ((id >> 8) == 0 || (id & 0xFF) == 0)
                {
                    return "neither byte of a tag ID may be 00";
                }

                if (floor < 0 || floor > 4)
                {
                    return "floor must be 0..4";
                }

                Tags.RemoveAll(t => t.Id == id);
                Tags.Add(new Tag { Id = (ushort)id, X = x, Y = y, Floor = floor, Alarm = alarm });
                return null;
            }

            return "unknown line";
        }

        private static bool ParseInt(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        private static bool ParseNumber(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
