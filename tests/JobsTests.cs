/*
 * Runs the app end to end under xUnit: each test boots the console device through MainActivity and
 * drives it with the same text commands a user would type. Where needed, it starts the player
 * server on loopback port 8095, fed from a temporary channel file. Everything printed goes into
 * one shared buffer: screens, alerts, opened URLs and the player's channel log. WaitFor polls the
 * rendered screen plus the text printed since the test began until an expected fragment appears.
 * The app keeps its connection and data in static fields, so each test relies on Dispose tearing
 * down the player and the device before the next one starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android;
using LANVIRIA.classes;
using WatsonTcp;
using Xunit;

namespace LANVIRIA.Tests
{
    /// <summary>
    /// Each job of shared/JOBS.md as its user runs it: the app started through MainActivity on the
    /// stand-in device, the player stand-in on loopback. The app's port is fixed, so they run one at a time.
    /// </summary>
    public class JobsTests : IDisposable
    {
        /// <summary>
        /// Collects all console output of the process for the whole run and is never cleared, so
        /// each test reads only the part after its own start offset.
        /// </summary>
        private static readonly StringWriter Printed = new StringWriter();
        /// <summary>
        /// The device's main thread, the socket threads and the test thread all print, so writes go
        /// through a synchronized wrapper; the constructor and WaitFor lock on this same object
        /// while reading the builder.
        /// </summary>
        private static readonly TextWriter Console_ = TextWriter.Synchronized(Printed);
        /// <summary>
        /// Length of the buffer when this instance was made; xUnit builds a new instance for each
        /// test, so output from earlier tests is skipped.
        /// </summary>
        private readonly int _printedBefore;
        private WatsonTcpServer _player;
        private Emulator _phone;

        static JobsTests()
        {
            // Points local application data at a fresh temporary folder (on Linux, .NET takes it
            // from XDG_DATA_HOME), so config reads no IP saved outside these tests.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            // Set once per run, before any test prints, so every Console.WriteLine of the app, the
            // device and the player lands in Printed.
            Console.SetOut(Console_);
        }

        public JobsTests()
        {
            lock (Console_) _printedBefore = Printed.GetStringBuilder().Length;
        }

        public void Dispose()
        {
            // Read before the player is disposed, because once the player goes away the app loses
            // the connection.
            bool connected = ClientTCP.client?.Connected == true;
            _player?.Dispose();
            if (connected)
                WaitFor("Label lblstatus: Fail to Connect");
            // The device is stopped last, so it can process the disconnection above first.
            _phone.Dispose();
        }

        /// <summary>
        /// Starts the player and the app and connects; channel 1 has one programme ended and one with
        /// 15 of its 60 minutes left.
        /// </summary>
        private void StartConnected()
        {
            // Times relative to now, in a form that DateTime.Parse reads back in the player;
            // At(-45) is 45 minutes ago.
            string At(int minutes) => DateTime.Now.AddMinutes(minutes).ToString("yyyy-MM-dd HH:mm:ss");
            string file = Path.GetTempFileName();
            // Channels 2 and 3 are halfway through their programmes, a share of 0.5; channels 1
            // and 3 are favourites, and Esportes has two channels.
            File.WriteAllLines(file, new[]
            {
                "canal;1;Jornal 24h;Notícias;http://localhost/1.png;true",
                "canal;2;Arena;Esportes;http://localhost/2.png;false",
                "canal;3;Gol TV;Esportes;http://localhost/3.png;true",
                $"epg;1;{At(-65)};{At(-45)};Jornal da Manhã",
                $"epg;1;{At(-45)};{At(15)};Jornal da Tarde",
                $"epg;2;{At(-30)};{At(30)};Arena Esportiva",
                $"epg;3;{At(-20)};{At(20)};Futebol",
            });
            // The player listens before the app starts, so the connect command can reach it.
            _player = Player.Player.Start(file);
            _phone = Emulator.Start();
            Connect();
            // This tabs line, with Grupos selected, shows that the app received the player's data
            // and switched tabs; the trailing newline rules out a longer tab list.
            WaitFor("tabs: Conexão [Grupos] Canais Favoritos\n");
        }

        private void Connect()
        {
            // Both commands are queued on the device's main thread and run in this order; Run
            // returns before either has run.
            _phone.Run("type txtIP 127.0.0.1");
            _phone.Run("tap btnConnect");
        }

        private void WaitFor(string text)
        {
            string seen = "";
            // Polls every 50 ms for up to 10 seconds; reading Screen queues a render behind any
            // commands already sent, so each pass sees their effects.
            for (Stopwatch clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 10; Thread.Sleep(50))
            {
                string screen = _phone.Screen;
                // The text matched is the current screen followed by everything printed since this
                // test began, so alerts, opened URLs and the player's log count too.
                lock (Console_) seen = screen + "\n" + Printed.ToString().Substring(_printedBefore);
                if (seen.Contains(text))
                    return;
            }
            throw new Xunit.Sdk.XunitException($"'{text}' never showed in:\n{seen}");
        }

        [Fact]
        public void Job1_StartShowsTheConexaoTabAloneWithTheSavedIp()
        {
            // Saved before the device starts, so the Conexão page reads it when it is built;
            // before any connection, Conexão is expected as the only tab.
            config.setValue("ip", "127.0.0.9");
            _phone = Emulator.Start();
            Assert.Contains("(Dark theme)\ntabs: [Conexão]\n", _phone.Screen);
            Assert.Contains("Editor txtIP: 127.0.0.9\n", _phone.Screen);
        }

        [Fact]
        public void Job2_ConnectSavesTheIpAndAwaitsThePlayerWithConectarDisabled()
        {
            // A bare server that sends nothing on connect, so the app stays waiting for the
            // player's info and keeps Conectar disabled.
            _player = new WatsonTcpServer("127.0.0.1", 8095);
            _player.Start();
            _phone = Emulator.Start();
            Connect();
            WaitFor("Label lblstatus: Connected! Await Info Response");
            WaitFor("Button btnConnect: Conectar (disabled)");
            Assert.Equal("127.0.0.1", config.getValue("ip"));
        }

        [Fact]
        public void Job2_ConnectWithNothingListeningAlertsAndEnablesConectarAgain()
        {
            // Nothing listens on 8095 in this test, so the connection attempt fails.
            _phone = Emulator.Start();
            Connect();
            WaitFor("alert: Error / ");
            WaitFor("Button btnConnect: Conectar (enabled)");
        }

        [Fact]
        public void Job3_ChannelsAndEpgAreReceivedAndTheGruposTabOpens()
        {
            StartConnected();
            // Each group appears once, in the order of its first channel in the file: Esportes
            // belongs to channels 2 and 3 but is listed once.
            Assert.Equal(new[] { "Notícias", "Esportes" }, Rotinas.Grupos);
            Assert.Equal(3, Rotinas.Canais.Count);
            Assert.Equal(4, Rotinas.Epg.Count);
            // Going back to Conexão shows the status the app set after receiving the data.
            _phone.Run("tap Conexão");
            WaitFor("Label lblstatus: Remote Control Started");
        }

        [Fact]
        public void Job4_TappingAGroupOpensItsChannelsUnderItsTitle()
        {
            StartConnected();
            WaitFor("ListView lstGrupos:\n  0: Notícias\n  1: Esportes");
            // Row 1 is Esportes; each of its rows lists the channel, its current programme and the
            // share still to run.
            _phone.Run("pick lstGrupos 1");
            WaitFor("title: Esportes\n");
            Assert.Contains("0: Arena | Arena Esportiva | 0.5\n  1: Gol TV | Futebol | 0.5", _phone.Screen);
            // Channel 1 belongs to Notícias and must not be listed.
            Assert.DoesNotContain("Jornal", _phone.Screen);
        }

        [Fact]
        public void Job5_ChannelsShowTheProgrammeNowOnAndTheShareStillToRun()
        {
            StartConnected();
            _phone.Run("tap Canais");
            // With no group picked, the Canais tab is expected to show Notícias, the first group.
            WaitFor("title: Notícias\n");
            Assert.Contains("0: Jornal 24h | Jornal da Tarde | 0.25", _phone.Screen);
            // The morning programme has ended and must not show as the current one.
            Assert.DoesNotContain("Jornal da Manhã", _phone.Screen);
        }

        [Fact]
        public void Job6_FindShowsTheChannelsWhoseTitleHoldsTheTextWhateverItsCase()
        {
            StartConnected();
            _phone.Run("pick lstGrupos 1");
            WaitFor("title: Esportes\n");
            // gOL matches Gol TV but not Arena, so the search ignores case; typing with no text
            // afterwards clears the filter and brings both channels back.
            _phone.Run("type txtfindCanal gOL");
            WaitFor("Editor txtfindCanal: gOL");
            Assert.EndsWith("ListView lstCanais:\n  0: Gol TV | Futebol | 0.5", _phone.Screen);
            _phone.Run("type txtfindCanal nada");
            WaitFor("Editor txtfindCanal: nada");
            Assert.EndsWith("ListView lstCanais:", _phone.Screen);
            _phone.Run("type txtfindCanal");
            WaitFor("0: Arena | Arena Esportiva | 0.5\n  1: Gol TV");
        }

        [Fact]
        public void Job7_TappingAChannelSendsItToThePlayerAsAFile()
        {
            StartConnected();
            _phone.Run("tap Canais");
            WaitFor("0: Jornal 24h");
            _phone.Run("pick lstCanais 0");
            // The player's log shows the Recursos type it received: File for a tap in Canais,
            // against Canal from Favoritos in Job8.
            WaitFor("Open channel 1 Jornal 24h (File)");
            // The app then confirms with an alert, which the device answers at once.
            WaitFor("alert: Open / Canal Aberto [OK]");
        }

        [Fact]
        public void Job8_FavouritesShowOnlyFavoritosAndSendTheTappedOne()
        {
            StartConnected();
            _phone.Run("tap Favoritos");
            // Only channels 1 and 3 are favourites, so row 1 is Gol TV.
            WaitFor("0: Jornal 24h | Jornal da Tarde | 0.25\n  1: Gol TV | Futebol | 0.5");
            Assert.DoesNotContain("Arena", _phone.Screen);
            _phone.Run("pick lstCanais 1");
            WaitFor("Open channel 3 Gol TV (Canal)");
            WaitFor("alert: Open / Canal Aberto [OK]");
        }

        [Fact]
        public void Job9_WhenThePlayerGoesAwayOnlyConexaoStaysAndTheDataIsCleared()
        {
            StartConnected();
            // Closing the player drops the app's connection; _player is cleared so Dispose does
            // not dispose it again.
            _player.Dispose();
            _player = null;
            WaitFor("Label lblstatus: Fail to Connect");
            Assert.Contains("tabs: [Conexão]\n", _phone.Screen);
            Assert.Contains("Button btnConnect: Conectar (enabled)", _phone.Screen);
            Assert.Empty(Rotinas.Canais);
            Assert.Empty(Rotinas.SelectedCanais);
            Assert.Empty(Rotinas.Grupos);
        }

        [Fact]
        public void Job10_TheHelpLinkOpensTheDocumentation()
        {
            _phone = Emulator.Start();
            // The span is matched by its whole text, so the command must carry it exactly.
            _phone.Run("tap Duvidas? Veja nossa documentação");
            WaitFor("open URL: https://docs.microsoft.com/xamarin/");
        }
    }
}
