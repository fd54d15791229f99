/*
 * Reads one value from an INI file, rescanning the whole file on each call. A bracketed line
 * switches the current section. The first key=value line whose section and key both match,
 * ignoring case, wins, and everything after its first '=' is returned trimmed. No match gives
 * String.Empty.
 */
using System;
using System.IO;

namespace DocumentLibraryClient
{
    public class clsIniFile
    {
        public string path;

        public clsIniFile(string INIPath)
        {
            path = INIPath;
        }

        public string IniReadValue(string Section, string Key)
        {
            string section = String.Empty;
            foreach (string line in File.ReadAllLines(path))
            {
                string entry = line.Trim();
                // pos > 0 skips lines that have no '=' and lines with an empty key such as "=x".
                int pos = entry.IndexOf('=');
                if (entry.StartsWith("[") && entry.EndsWith("]"))
                    section = entry.Substring(1, entry.Length - 2).Trim();
                else if (pos > 0 && String.Equals(section, Section, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(entry.Substring(0, pos).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return entry.Substring(pos + 1).Trim();
            }
            return String.Empty;
        }
    }
}
