using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RTLS
{
    /// <summary>
    /// INI file access in the manner of the Windows profile API: section and key names match
    /// without regard to case or surrounding blanks, an absent file, section or key gives the
    /// default, and a write replaces the key, adds it at the end of its section, or adds the
    /// section at the end of the file, creating the file on the first write.
    /// </summary>
    public static class SetAPI
    {
        public static string GetINI(string section, string key, string def, string path)
        {
            if (!File.Exists(path))
                return def;

            string[] lines = File.ReadAllLines(path, Encoding.Default);
            int keyLine = FindKey(lines, FindSection(lines, section), key);
            if (keyLine < 0)
                return def;

            string value = lines[keyLine].Substring(lines[keyLine].IndexOf('=') + 1).Trim();
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                value = value.Substring(1, value.Length - 2);
            return value;
        }

        public static void PutINI(string section, string key, string value, string path)
        {
            List<string> lines = new List<string>();
            if (File.Exists(path))
                lines.AddRange(File.ReadAllLines(path, Encoding.Default));

            string[] all = lines.ToArray();
            int sectionLine = FindSection(all, section);
            int keyLine = FindKey(all, sectionLine, key);
            if (keyLine >= 0)
            {
                lines[keyLine] = key + "=" + value;
            }
            else if (sectionLine >= 0)
            {
                // After the last non-blank line of the section.
                int end = sectionLine;
                for (int i = sectionLine + 1; i < all.Length && !IsSection(all[i]); i++)
                {
                    if (all[i].Trim().Length > 0)
                        end = i;
                }
                lines.Insert(end + 1, key + "=" + value);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }

            File.WriteAllText(path, string.Join("\r\n", lines.ToArray()) + "\r\n", Encoding.Default);
        }

        private static bool IsSection(string line)
        {
            string s = line.Trim();
            return s.StartsWith("[") && s.IndexOf(']') > 0;
        }

        private static int FindSection(string[] lines, string section)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                string s = lines[i].Trim();
                if (IsSection(s) && string.Equals(s.Substring(1, s.IndexOf(']') - 1).Trim(), section.Trim(), StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        private static int FindKey(string[] lines, int sectionLine, string key)
        {
            if (sectionLine < 0)
                return -1;
            for (int i = sectionLine + 1; i < lines.Length && !IsSection(lines[i]); i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && !lines[i].TrimStart().StartsWith(";")
                    && string.Equals(lines[i].Substring(0, eq).Trim(), key.Trim(), StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
