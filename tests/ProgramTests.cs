/*
 * End-to-end tests that start the built program on a Linux desktop through ProgramRun. Each test
 * feeds the program an edited drasaNia.xml and then watches its windows, tray text, lobby log and
 * files. Network puts the program and a peer player in separate network namespaces so that real
 * UDP traffic can pass between two addresses; creating and removing namespaces needs root. game()
 * turns rawGamePacket's datagram into the 66-byte payload that socat sends. The xdotool
 * coordinates assume a fixed screen layout with the tray icon near 1010,755.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace DrasaNia.Tests
{
    /// <summary>Two network namespaces joined by a veth pair: the program's (10.77.0.2, default route
    /// through the peer) and a peer player's (10.77.0.1).</summary>
    public class Network : IDisposable
    {
        /// <summary>
        /// The names carry this process id, so two test processes on one host do not share
        /// namespaces.
        /// </summary>
        public readonly string program = "drasania-p" + Process.GetCurrentProcess().Id;
        public readonly string peer = "drasania-q" + Process.GetCurrentProcess().Id;

        public Network()
        {
            foreach (string command in new[] {
                "netns add " + program, "netns add " + peer,
                "link add dnp netns " + program + " type veth peer name dnq netns " + peer,
                "-n " + program + " addr add 10.77.0.2/24 dev dnp", "-n " + peer + " addr add 10.77.0.1/24 dev dnq",
                "-n " + program + " link set dnp up", "-n " + peer + " link set dnq up",
                "-n " + program + " link set lo up", "-n " + peer + " link set lo up",
                "-n " + program + " route add default via 10.77.0.1" })
                ProgramRun.Run("ip", command);
        }

        public string Exec(string ns, string command, byte[] input = null)
        {
            return ProgramRun.Run("ip", "netns exec " + ns + " " + command, input);
        }

        public void Dispose()
        {
            // Deleting a namespace also destroys the veth end inside it, which takes its peer end
            // with it.
            ProgramRun.Run("ip", "netns del " + program);
            ProgramRun.Run("ip", "netns del " + peer);
        }
    }

    public class ProgramTests
    {
        private static byte[] game(int number, byte type, string sender)
        {
            // Drops the 28 bytes of IP and UDP headers, since socat supplies its own.
            return CodecTests.rawGamePacket("0.0.0.0", "0.0.0.0", number, type, sender).Skip(28).ToArray();
        }

        [Fact]
        public void Start_fills_the_options_form_and_OK_keeps_the_start_with_the_system_choice()
        {
            // The & is written as &amp; because the value sits inside the XML settings file.
            string gamepath = "<gamepath>\"C:\\Games\\C&amp;C95.exe\"</gamepath>";
            using (Network net = new Network())
            using (ProgramRun run = new ProgramRun(xml => xml.Replace("<gamepath></gamepath>", gamepath)))
            {
                run.Start(net.program);
                // The internal and gateway addresses come from the namespace's veth link and
                // default route, and the external one comes from the externalip URL on 127.0.0.1.
                run.WaitForWindow("Internal IP: 10.77.0.2");
                Assert.Contains("Gateway IP: 10.77.0.1", run.Windows());
                Assert.Contains("External IP: 127.0.0.1", run.Windows());
                // Answering Yes to starting with the system must leave the program's path under
                // the Run key, which Mono keeps as values.xml under ~/.mono/registry.
                run.Click("Yes");
                run.Click("OK");
                string values = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run/values.xml");
                Assert.True(ProgramRun.WaitFor(() => File.Exists(values) && File.ReadAllText(values).Contains(Path.Combine(run.folder, "DrasaNia.exe"))));
                // OK closes the options window and keeps the game path.
                Assert.True(ProgramRun.WaitFor(() => run.Visible("Internal IP: 10.77.0.2") == ""));
                Assert.Contains(gamepath, File.ReadAllText(Path.Combine(run.folder, "drasaNia.xml")));
            }
        }

        [Fact]
        public void Options_without_the_addresses_set_the_game_folder_that_Launch_then_starts()
        {
            using (GameTests old = new GameTests())
            using (GameTests chosen = new GameTests())
            using (ProgramRun run = new ProgramRun(xml => xml.Replace("<gamepath></gamepath>", "<gamepath>\"" + old.folder + "\\C&amp;C95.exe\"</gamepath>")
                .Replace("<externalip>http://127.0.0.1:8088/", "<externalip>http://127.0.0.1:9/")))
            {
                // The chosen folder is passed as home, so picking Personal in the browser picks
                // that folder.
                run.Start(home: chosen.folder);
                run.WaitForWindow("External IP: ");
                Assert.Contains("Gateway IP: ", run.Windows());
                // the path box lies under its label; entering it opens the folder browser, whose "Personal" is the home folder
                run.ClickUntil(() => run.Click("C&&C95 Path:", 100, 27), () => run.Visible("Browse For Folder") != "");
                run.X("xdotool", "mousemove --window " + run.Visible("Browse For Folder") + " 100 87 click 1");
                // ClickUntil repeats the click until the window state changes, first closing the
                // browser, then the options window.
                run.ClickUntil(() => run.Click("OK"), () => run.Visible("Browse For Folder") == "");
                run.ClickUntil(() => run.Click("OK"), () => run.Visible("OK") == "");
                // The saved path replaces the old one and is quoted with the exe name appended.
                Assert.Contains("<gamepath>\"" + chosen.folder + "\\C&amp;C95.exe\"</gamepath>", File.ReadAllText(Path.Combine(run.folder, "drasaNia.xml")));
                // Right-clicks the tray icon and picks the Launch entry from its menu.
                run.X("xdotool", "mousemove 1010 755 click 3 sleep 1.5 mousemove 865 617 click 1");
                Assert.True(ProgramRun.WaitFor(() => File.Exists(Path.Combine(chosen.folder, "launched.txt"))));
                // Only the newly chosen folder's game ran.
                Assert.False(File.Exists(Path.Combine(old.folder, "launched.txt")));
            }
        }

        [Fact]
        public void Lobby_poll_registers_the_games_handle_and_lists_the_other_players()
        {
            using (GameTests game = new GameTests())
            using (ProgramRun run = new ProgramRun(xml => xml.Replace("<gamepath></gamepath>", "<gamepath>" + game.folder + "/C&amp;C95.exe</gamepath>")))
            {
                run.Start();
                // Each poll registers this player as ip|port|handle, with | encoded as %7C; the
                // handle Commander comes from the copied conquer.ini.
                Func<int> polls = () => File.ReadAllText(run.lobbyLog).Split('\n').Count(l => l.Contains("GET /drasania.php?a=2&b=127.0.0.1%7C8054%7CCommander -> 200"));
                Assert.True(ProgramRun.WaitFor(() => polls() >= 2));
                // The handle read from the game is saved as the name in drasaNia.xml.
                Assert.Contains("<name>Commander</name>", File.ReadAllText(Path.Combine(run.folder, "drasaNia.xml")));
                run.WaitForTray("Players: 1(");
                // A second player registered through the same endpoint raises the tray count to 2.
                new WebClient().DownloadString("http://127.0.0.1:8088/drasania.php?a=2&b=127.0.0.2|8054|bob");
                run.WaitForTray("Players: 2(");
            }
        }

        [Fact]
        public void Double_clicking_the_tray_icon_disconnects_and_connects_and_Exit_ends_the_program()
        {
            using (ProgramRun run = new ProgramRun())
            {
                run.Start();
                Func<int> polls = () => File.ReadAllText(run.lobbyLog).Split('\n').Count(l => l.Contains("GET /drasania.php"));
                run.WaitForTray("Players: 1(");
                run.X("xdotool", "mousemove 1005 750 sleep 0.3 mousemove 1010 755 sleep 0.3 click --repeat 2 --delay 80 1");
                System.Threading.Thread.Sleep(1500);
                // With no new lobby request over the next 4 s, the test shows that polling stopped
                // after the double-click.
                int disconnected = polls();
                System.Threading.Thread.Sleep(4000);
                Assert.Equal(disconnected, polls());
                run.X("xdotool", "mousemove 1005 750 sleep 0.3 mousemove 1010 755 sleep 0.3 click --repeat 2 --delay 80 1");
                // The second double-click reconnects, and at least two new polls must follow.
                Assert.True(ProgramRun.WaitFor(() => polls() > disconnected + 1));
                // Opens the tray menu with a right-click and picks Exit; the program then ends
                // with exit code 1.
                run.X("xdotool", "mousemove 1010 755 click 3 sleep 1.5 mousemove 826 741 click 1");
                Assert.Equal(1, run.WaitForExit(20));
            }
        }

        [Fact]
        public void A_new_version_on_the_server_replaces_the_program_and_ends_it_with_101()
        {
            using (ProgramRun run = new ProgramRun())
            {
                string serve = Path.Combine(run.folder, "serve");
                Directory.CreateDirectory(serve);
                // A version number higher than the running one makes the program download
                // DrasaNia.upd.
                File.WriteAllText(Path.Combine(serve, "version.txt"), "9.9.9.9\n");
                File.WriteAllText(Path.Combine(serve, "DrasaNia.upd"), "the new program");
                run.Start(serveDir: serve);
                run.WaitForWindow("Update Complete");
                run.Click("OK");
                Assert.Equal(101, run.WaitForExit(20));
                // The downloaded file replaces DrasaNia.exe, and the old program is kept as
                // DrasaNia.exe.bak, which is larger than 10000 bytes and so is not the download.
                Assert.Equal("the new program", File.ReadAllText(Path.Combine(run.folder, "DrasaNia.exe")));
                Assert.True(new FileInfo(Path.Combine(run.folder, "DrasaNia.exe.bak")).Length > 10000);
            }
        }

        [Fact]
        public void An_unreachable_update_server_ends_the_program_with_101()
        {
            // Port 9 has no listener, so the update check fails.
            using (ProgramRun run = new ProgramRun(xml => xml.Replace("<updateclienthost>http://127.0.0.1:8088/", "<updateclienthost>http://127.0.0.1:9/")))
            {
                run.Start();
                run.WaitForWindow("OK");
                run.Click("OK");
                Assert.Equal(101, run.WaitForExit(20));
                // The program ends before any lobby request, so the update check comes first.
                Assert.DoesNotContain("drasania.php", File.ReadAllText(run.lobbyLog));
            }
        }

        [Fact]
        public void The_local_games_announce_and_options_broadcasts_are_relayed_to_every_player()
        {
            using (Network net = new Network())
            using (ProgramRun run = new ProgramRun())
            {
                run.Start(net.program);
                run.WaitForWindow("Internal IP: 10.77.0.2");
                net.Exec(net.peer, "curl -s http://10.77.0.2:8088/drasania.php?a=2&b=10.77.0.1|8054|bob");
                string received = Path.Combine(run.folder, "received.bin");
                // socat writes every UDP datagram the peer receives on port 8054 into
                // received.bin.
                using (Process peer = Process.Start("ip", "netns exec " + net.peer + " socat -u UDP-RECV:8054 OPEN:" + received + ",creat"))
                {
                    System.Threading.Thread.Sleep(3000);
                    string broadcast = "socat -u - UDP-DATAGRAM:255.255.255.255:5000,broadcast,bind=10.77.0.2:5001";
                    net.Exec(net.program, broadcast, game(1, 0x00, "announce"));
                    net.Exec(net.program, broadcast, game(2, 0x02, "options"));
                    net.Exec(net.program, broadcast, game(3, 0x01, "hosting"));
                    net.Exec(net.program, broadcast, game(0, 0x00, "ping"));
                    System.Threading.Thread.Sleep(2000);
                    // Killing socat stops it writing, so received.bin is read only after nothing
                    // more can arrive.
                    ProgramRun.Run("kill", peer.Id.ToString());
                }
                byte[] bytes = File.ReadAllBytes(received);
                string text = System.Text.Encoding.ASCII.GetString(bytes);
                Assert.Contains(System.Text.Encoding.ASCII.GetString(game(1, 0x00, "announce")), text);
                Assert.Contains(System.Text.Encoding.ASCII.GetString(game(2, 0x02, "options")), text);
                // Of the four packets, only type 0x00 with a nonzero number and type 0x02 are
                // forwarded; type 0x01 and packet number 0 are not.
                Assert.DoesNotContain("hosting", text);
                Assert.DoesNotContain("ping", text);
            }
        }

        [Fact]
        public void A_players_hosted_game_is_announced_joined_and_dropped_and_its_ping_marks_it_active()
        {
            using (Network net = new Network())
            using (ProgramRun run = new ProgramRun(xml => xml.Replace("<debug>False</debug>", "<debug>True</debug>")))
            {
                run.Start(net.program);
                run.WaitForWindow("Internal IP: 10.77.0.2");
                net.Exec(net.peer, "curl -s http://10.77.0.2:8088/drasania.php?a=2&b=10.77.0.1|8054|bob");
                // Players: 2(0) reads as two players, none of them active yet.
                run.WaitForTray("Players: 2(0) Games: 0");
                string toProgram = "socat -u - UDP-SENDTO:10.77.0.2:8054";
                // A packet with number 0 and type 0x00 from the peer marks bob active.
                net.Exec(net.peer, toProgram, game(0, 0x00, ""));
                run.WaitForTray("Players: 2(1) Games: 0");
                net.Exec(net.peer, toProgram, game(5, 0x01, "alice<x"));
                // Type 0x01 with sender alice<x is shown as a game hosted by alice, with country
                // N/A.
                run.WaitForWindow("[N/A] alice has hosted a game");
                run.WaitForTray("Players: 2(1) Games: 1");
                // Sent from the program's own address to its port 8054, a type 0x02 packet with
                // sender bob<alice reports bob joining alice's game.
                net.Exec(net.program, toProgram + ",bind=10.77.0.2", game(6, 0x02, "bob<alice"));
                run.WaitForWindow("[INFO] user[bob] joined game[alice]");
                // The hosted game then expires, taking the game count back to 0 within 30 s.
                run.WaitForTray("Players: 2(1) Games: 0", 30);
            }
        }
    }
}
