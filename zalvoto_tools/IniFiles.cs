/*
 * Reads and writes config.ini, the settings file beside the executable, by key and section.
 * Section and key names match case-insensitively, and values come back trimmed. Every call rereads
 * the whole file under one lock, and every write rewrites the whole file, so changes made by other
 * processes between calls are seen. A missing file reads as empty and is created by the first
 * write.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace zalvoto_tools
{
    /// <summary>The settings file config.ini beside the executable: [section] lines and key=value lines.</summary>
    public static class IniFiles
    {
        private static readonly string FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");
        private static readonly object Sync = new object();

        public static string ReadString(string section, string key, string def)
        {
            lock (Sync)
            {
                List<string> lines = ReadLines();
                int end;
                int i = Find(lines, section, key, out end);
                // The value is everything after the first '=', so "a=b=c" gives "b=c".
                return i < 0 ? def : lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
            }
        }

        public static bool ReadBool(string section, string key, bool def)
        {
            // "1" or "true" (any case) gives true and "0" or "false" gives false. A missing key or
            // any other text gives def.
            string s = ReadString(section, key, "").ToLower();
            if (s == "1" || s == "true") return true;
            if (s == "0" || s == "false") return false;
            return def;
        }

        public static void WriteString(string section, string key, string value)
        {
            lock (Sync)
            {
                List<string> lines = ReadLines();
                int end;
                int i = Find(lines, section, key, out end);
                if (i >= 0)
                {
                    // The whole line is replaced by key=value, so spaces around the old key or
                    // value are not kept.
                    lines[i] = key + "=" + value;
                }
                else
                {
                    // With no such section, a header is appended at the end of the file and the
                    // key goes right below it.
                    if (end < 0)
                    {
                        lines.Add("[" + section + "]");
                        end = lines.Count;
                    }
                    // end points just past the section's last non-blank line. With key lines at
                    // index 3 and 4 and a blank line at 5, the new key is inserted at 5, before
                    // the blank line.
                    lines.Insert(end, key + "=" + value);
                }
                File.WriteAllLines(FileName, lines);
            }
        }

        public static void WriteBool(string section, string key, bool value)
        {
            WriteString(section, key, value ? "1" : "0");
        }

        private static List<string> ReadLines()
        {
            return File.Exists(FileName) ? new List<string>(File.ReadAllLines(FileName)) : new List<string>();
        }

        // The line of the key in the section, or -1; end is where the section's last key line ends (-1 without the section).
        private static int Find(List<string> lines, string section, string key, out int end)
        {
            end = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // Each header resets inSection, so a key is looked up only between its own
                // section's header and the next header.
                if (line.StartsWith("["))
                {
                    inSection = string.Equals(line.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection) end = i + 1;
                }
                else if (inSection && line != "")
                {
                    end = i + 1;
                    int eq = line.IndexOf('=');
                    // eq > 0 skips lines that have no '=' or start with one. The first matching
                    // line wins if a key appears twice.
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
                }
            }
            return -1;
        }
    }
}
