// Stand-in for the IPTV player's remote-control server on the console, which can't be had here.
// It listens on port 8095, sends each client that connects the EPG and then the channels read from
// a file, and prints each channel it is asked to open. File lines, ';'-separated ('#' comments):
//   canal;MidiaID;Title;Grupo;Logo;Favorito
//   epg;channel;start;stop;title      (start and stop as a date and time, or a time of today)
using System;
using System.Collections.Generic;
using System.IO;
using TIPTV_Rotinas;
using WatsonTcp;

namespace Player
{
    public static class Player
    {
        public static void Main(string[] args)
        {
            Start(args[0]);
            Console.WriteLine("Player listening on port 8095; Ctrl+C stops it.");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static WatsonTcpServer Start(string file)
        {
            List<MinMidiaIptv> canais = new List<MinMidiaIptv>();
            List<Programme> epg = new List<Programme>();
            foreach (string line in File.ReadAllLines(file))
            {
                string[] f = line.Split(';');
                if (f[0] == "canal")
                    canais.Add(new MinMidiaIptv { MidiaID = f[1], Title = f[2], Grupo = f[3], Logo = f[4], Favorito = bool.Parse(f[5]) });
                else if (f[0] == "epg")
                    epg.Add(new Programme { channel = f[1], tmStart = DateTime.Parse(f[2]), tmStop = DateTime.Parse(f[3]), title = new ProgrammeTitle { value = f[4] } });
            }

            WatsonTcpServer server = new WatsonTcpServer("0.0.0.0", 8095);
            server.Events.ClientConnected += async (sender, e) =>
            {
                await e.Client.SendAsync(new Recursos { Type = RecursosType.EPG, Data = epg.ToByteArray() }.ToByteArray());
                await e.Client.SendAsync(new Recursos { Type = RecursosType.Canais, Data = canais.ToByteArray() }.ToByteArray());
            };
            server.Events.MessageReceived += (sender, e) =>
            {
                Recursos recurso = RecursosRotinas.FromByteArray<Recursos>(e.Data);
                MinMidiaIptv canal = RecursosRotinas.FromByteArray<MinMidiaIptv>(recurso.Data);
                Console.WriteLine($"Open channel {canal.MidiaID} {canal.Title} ({recurso.Type})");
            };
            server.Start();
            return server;
        }
    }
}
