using System;
using System.IO;

namespace IniFiles
{
    /// <summary>
    /// Reads values from INI files such as the recipient files that come with a print job.
    /// </summary>
    public static class Read
    {
        /// <summary>
        /// The value of key in [section], or defaultValue when the file, section or key is absent.
        /// Section and key names are matched without regard to case.
        /// </summary>
        public static string GetIniFileString(string fileName, string section, string key, string defaultValue)
        {
            if (!File.Exists(fileName))
            {
                return defaultValue;
            }

            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(fileName))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && line.Contains("="))
                {
                    int equals = line.IndexOf('=');
                    if (string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(equals + 1).Trim();
                    }
                }
            }

            return defaultValue;
        }
    }
}
