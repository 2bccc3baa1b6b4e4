/*
 * Parses key=value lines into a dictionary of trimmed keys and untrimmed Value wrappers, with
 * helpers to list keys, test for a key and print one entry.
 */
using System;
using System.Collections.Generic;

namespace Valdemex.Utils
{
    public class IniSection : Dictionary<string, Value>
    {
        public void Add(string line)
        {
            if (line.Length == 0)
            {
                return;
            }

            // Splits on the first '=', so "a=b=c" gives key "a" and value "b=c".
            int pos = line.IndexOf('=');
            if (pos == -1)
            {
                return;
            }

            // Only the key is trimmed: "name = Bob" stores " Bob"; a repeated key throws, as
            // Dictionary.Add does.
            base.Add(
                line.Substring(0, pos).Trim(),
                new Value(line.Substring(pos + 1, line.Length - pos - 1))
                );
        }

        public string ToString(string key)
        {
            return key + "= " + (string)this[key];
        }

        public string[] GetKeys()
        {
            string[] keys = new String[Count];
            UInt32 index = 0;
            foreach (KeyValuePair<String, Value> kvp in this)
            {
                keys[index++] = kvp.Key;
            }
            return keys;
        }

        public Boolean HasKey(String key)
        {
            // Trimming the query lets " name " match a key that Add stored trimmed.
            string target = key.Trim();
            foreach (KeyValuePair<String, Value> kvp in this)
            {
                if (kvp.Key == target)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
