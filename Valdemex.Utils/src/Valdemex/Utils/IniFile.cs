using System;
using System.Collections.Generic;
using System.IO;

namespace Valdemex.Utils
{
    /// <summary>
    /// Reads an INI file into one IniSection per "[name]" header; lines before the first header
    /// belong to the section named "".
    /// </summary>
    public class IniFile
    {
        private string path;
        private Dictionary<string, IniSection> sections = new Dictionary<string, IniSection>();

        public IniFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Returns false when the file cannot be read or holds a key twice in one section.
        /// </summary>
        public bool Load()
        {
            try
            {
                sections.Clear();
                IniSection current = new IniSection();
                sections[""] = current;
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        current = new IniSection();
                        sections[line.Substring(1, line.Length - 2).Trim()] = current;
                    }
                    else
                    {
                        current.Add(line);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Value GetValue(string section, string key, string defaultValue)
        {
            IniSection iniSection;
            if (sections.TryGetValue(section, out iniSection) && iniSection.HasKey(key))
            {
                return iniSection[key.Trim()];
            }
            return new Value(defaultValue);
        }
    }
}
