/*
 * Reads and writes one key at a time in an INI file by loading all of its lines, locating the key
 * through FindKey, and, for writes, saving the whole file again. A missing file reads as the
 * default value and is created on the first write. Lines outside the matched key keep their text
 * and order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PdfVirtaulPrinter.utilit
{
    /// <summary>
    /// Reads and writes INI files in managed code; section and key names match ignoring case.
    /// </summary>
    static class IniFileHelp
    {
        public static string ReadIniData(string section, string key, string noText, string iniFilePath)
        {
            if (!File.Exists(iniFilePath))
            {
                return noText;
            }
            List<string> lines = new List<string>(File.ReadAllLines(iniFilePath));
            int sectionEnd;
            int index = FindKey(lines, section, key, out sectionEnd);
            // The value is everything after the first '=' with surrounding whitespace trimmed, so
            // "1 = a.pdf" gives "a.pdf".
            return index < 0 ? noText : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        public static uint ReadIniData(string section, string key, int noNumber, string iniFilePath)
        {
            uint number;
            // A missing key or a value that is not an unsigned integer, such as "abc", gives
            // noNumber instead.
            return uint.TryParse(ReadIniData(section, key, "", iniFilePath), out number) ? number : (uint)noNumber;
        }

        public static void WriteIniData(string section, string key, string value, string iniFilePath)
        {
            List<string> lines = File.Exists(iniFilePath) ? new List<string>(File.ReadAllLines(iniFilePath)) : new List<string>();
            int sectionEnd;
            int index = FindKey(lines, section, key, out sectionEnd);
            string line = key + "=" + value;
            if (index >= 0)
            {
                lines[index] = line;
            }
            else if (sectionEnd >= 0)
            {
                // Inserting after the section's last entry keeps trailing blank lines and the next
                // section below the new key.
                lines.Insert(sectionEnd, line);
            }
            else
            {
                // A missing section is appended at the end of the file with the key as its only
                // entry.
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            File.WriteAllLines(iniFilePath, lines);
        }

        /// <summary>
        /// Returns the line of key in section, or -1; sectionEnd is the line after the section's last
        /// entry, where a new key goes, or -1 when the section is missing.
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Only a header for another section clears inSection. If the same section
                    // appears again later, sectionEnd moves into the later copy.
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                    {
                        sectionEnd = i + 1;
                    }
                }
                else if (inSection && line.Length > 0)
                {
                    int equals = line.IndexOf('=');
                    // A line that starts with '=' has no key and never matches; keys are compared
                    // after trimming.
                    if (equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                    // Only non-empty lines move sectionEnd, so blank lines at the end of a section
                    // fall outside it.
                    sectionEnd = i + 1;
                }
            }
            return -1;
        }
    }
}
