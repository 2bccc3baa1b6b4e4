/*
 * Saves an Eula object as JSON text to a file and loads it back. Read never throws for a missing,
 * unreadable or malformed file; it hands back a freshly constructed Eula instead, so callers
 * always get an object.
 */
using System.IO;
using System.Web.Script.Serialization;
using Valdemex.Grog.Update;
using System;

namespace Valdemex.Update
{
    public static class EulaHelper
    {
        public static void Write(string filePath, ref Eula eula)
        {
            // The false argument makes the writer replace any existing file rather than append to
            // it.
            using (StreamWriter writer = new StreamWriter(filePath, false))
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                writer.Write(serializer.Serialize(eula));
            }
        }

        public static Eula Read(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return new Eula();
            }

            try
            {
                using (TextReader reader = new StreamReader(filePath))
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    return serializer.Deserialize<Eula>(reader.ReadToEnd());
                }
            }
            catch (Exception)
            {
                // Any failure while opening, reading or deserializing falls back to a default
                // Eula, the same result as a missing file.
                return new Eula();
            }
        }
    }
}
