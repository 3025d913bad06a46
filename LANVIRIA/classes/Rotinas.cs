using System.Collections.Generic;
using TIPTV_Rotinas;

namespace LANVIRIA.classes
{
    /// <summary>State shared by the pages: the shell, the player's data and the chosen group.</summary>
    public static class Rotinas
    {
        public static AppShell appShell;
        public static List<Programme> Epg = new List<Programme>();
        public static List<MinMidiaIptv> Canais = new List<MinMidiaIptv>();
        public static List<MinMidiaIptv> SelectedCanais = new List<MinMidiaIptv>();
        public static List<string> Grupos = new List<string>();
        public static string Title;
    }
}
