using System;
using System.Collections.Generic;
using System.IO;

namespace Intel.GALDETRO.Formats.Ini
{
    /// <summary>
    /// Writes INI files the way Windows writes profile strings: other lines and sections are kept,
    /// and section and key names compare ignoring case.
    /// </summary>
    public static class IniControl
    {
        public static void IniWriteValue(string file, string section, string key, string value)
        {
            var lines = new List<string>(File.Exists(file) ? File.ReadAllLines(file) : new string[0]);
            var entry = key + "=" + value;
            int start = lines.FindIndex(line => IsSection(line, section));
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            else
            {
                int end = lines.FindIndex(start + 1, line => IsSection(line, null));
                if (end < 0)
                {
                    end = lines.Count;
                }
                int found = lines.FindIndex(start + 1, end - start - 1, line => IsKey(line, key));
                if (found >= 0)
                {
                    lines[found] = entry;
                }
                else
                {
                    // The new key follows the section's last line that isn't blank.
                    while (end > start + 1 && lines[end - 1].Trim().Length == 0)
                    {
                        --end;
                    }
                    lines.Insert(end, entry);
                }
            }
            File.WriteAllLines(file, lines);
        }

        // A null name matches any section header.
        private static bool IsSection(string line, string name)
        {
            line = line.Trim();
            return line.StartsWith("[") && line.EndsWith("]")
                && (name == null || string.Equals(line.Substring(1, line.Length - 2).Trim(), name, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsKey(string line, string key)
        {
            int equals = line.IndexOf('=');
            return equals >= 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
