/*
 * Keeps string settings between runs as one text file per key, in a LANVIRIA folder under local
 * application data; a key never saved reads as an empty string.
 */
using System;
using System.IO;

namespace LANVIRIA.classes
{
    /// <summary>Settings kept between runs, one small file a key in the app's data folder.</summary>
    public static class config
    {
        public static string getValue(string key)
        {
            string file = Arquivo(key);
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public static void setValue(string key, string value)
        {
            File.WriteAllText(Arquivo(key), value);
        }

        private static string Arquivo(string key)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LANVIRIA");
            Directory.CreateDirectory(folder);
            // Key "ip" gives the file ip.cfg in that folder; setValue replaces all of its content.
            return Path.Combine(folder, key + ".cfg");
        }
    }
}
