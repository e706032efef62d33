using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace DrasaNia.Tests
{
    /// <summary>
    /// The built program started the README's way (start.sh) in a folder of its own, on a display
    /// of its own, optionally inside a network namespace; its windows are read by their X names.
    /// </summary>
    public class ProgramRun : IDisposable
    {
        public readonly string folder = Path.Combine(Path.GetTempPath(), "drasania-run-" + Guid.NewGuid());
        public readonly string lobbyLog;
        private Process process;
        private string display;

        public ProgramRun(Func<string, string> settings = null)
        {
            Directory.CreateDirectory(folder);
            lobbyLog = Path.Combine(folder, "lobby.log");
            string xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "drasaNia.xml"));
            File.WriteAllText(Path.Combine(folder, "drasaNia.xml"), settings == null ? xml : settings(xml));
        }

        public void Start(string netns = null, string serveDir = null, string home = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(netns == null ? "bash" : "ip",
                (netns == null ? "" : "netns exec " + netns + " bash ") + Path.Combine(GameTests.repo, "start.sh"));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables.Remove("DISPLAY");
            info.EnvironmentVariables["OUT"] = folder;
            info.EnvironmentVariables["LOBBY_LOG"] = lobbyLog;
            info.EnvironmentVariables["LOBBY_ADDRESS"] = netns == null ? "127.0.0.1" : "*";
            if (serveDir != null)
                info.EnvironmentVariables["SERVE_DIR"] = serveDir;
            if (home != null)
                info.EnvironmentVariables["HOME"] = home;
            process = Process.Start(info);
            System.Text.StringBuilder errors = new System.Text.StringBuilder();
            process.ErrorDataReceived += (s, e) => errors.AppendLine(e.Data);
            process.BeginErrorReadLine();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("display "))
            {
            }
            if (line == null)
            {
                process.WaitForExit();
                throw new Exception("start.sh: " + errors);
            }
            display = line.Substring(8);
        }

        public static string Run(string file, string args, byte[] input = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardInput = input != null;
            using (Process p = Process.Start(info))
            {
                if (input != null)
                {
                    p.StandardInput.BaseStream.Write(input, 0, input.Length);
                    p.StandardInput.Close();
                }
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public string X(string tool, string args)
        {
            return Run("env", "DISPLAY=" + display + " " + tool + " " + args);
        }

        /// <summary>The names of the windows on the program's display.</summary>
        public string[] Windows()
        {
            return Regex.Matches(X("xwininfo", "-root -tree"), "^\\s*0x[0-9a-f]+ \"(.*)\":", RegexOptions.Multiline)
                .Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(250))
            {
                if (condition())
                    return true;
            }
            return condition();
        }

        public void WaitForWindow(string name, int seconds = 20)
        {
            Xunit.Assert.True(WaitFor(() => Windows().Contains(name), seconds),
                "no window " + name + " among " + string.Join(" | ", Windows()) + "\nlobby:\n" + File.ReadAllText(lobbyLog));
        }

        /// <summary>The tray icon's text, from its newest tooltip window once the pointer has been over the icon.</summary>
        public string TrayText()
        {
            Func<string> tip = () => Regex.Matches(X("xwininfo", "-root -tree"), "^\\s*0x([0-9a-f]+) \"(Players: .*)\":", RegexOptions.Multiline)
                .Cast<Match>().OrderBy(m => Convert.ToInt64(m.Groups[1].Value, 16)).Select(m => m.Groups[2].Value).LastOrDefault();
            if (tip() == null)
            {
                X("xdotool", "mousemove 500 300 sleep 0.3 mousemove 1010 755 sleep 0.3 mousemove 1011 756");
                WaitFor(() => tip() != null, 2);
            }
            return tip() ?? "";
        }

        /// <summary>Waits for the tray icon's text to start with the expected text.</summary>
        public void WaitForTray(string expected, int seconds = 20)
        {
            string text = "";
            Xunit.Assert.True(WaitFor(() => (text = TrayText()).StartsWith(expected), seconds), "tray text: " + text + "\nlobby:\n" + File.ReadAllText(lobbyLog));
        }

        /// <summary>The ids of the visible windows of that name, one a line.</summary>
        public string Visible(string name)
        {
            return X("xdotool", "search --onlyvisible --name \"^" + name + "$\"").Trim();
        }

        /// <summary>Clicks the window of that name (a button or a radio button), or a point relative to it.</summary>
        public void Click(string name, int x = 8, int y = 8)
        {
            // the newest window of that name: Mono leaves the form's first window behind when it recreates it
            string id = Visible(name).Split('\n').OrderBy(long.Parse).Last();
            X("xdotool", "mousemove --window " + id + " " + x + " " + y + " click 1");
        }

        /// <summary>Clicks until the click shows: Mono at times loses a click on a form just shown or just left by a dialog.</summary>
        public void ClickUntil(Action click, Func<bool> done)
        {
            for (int i = 0; i < 3 && !done(); i++)
            {
                click();
                WaitFor(done, 3);
            }
            Xunit.Assert.True(done());
        }

        public int WaitForExit(int seconds)
        {
            Assert(process.WaitForExit(seconds * 1000));
            return process.ExitCode;
        }

        private static void Assert(bool b)
        {
            Xunit.Assert.True(b);
        }

        public void Dispose()
        {
            if (process != null && !process.HasExited)
            {
                Run("kill", "-TERM " + process.Id);
                process.WaitForExit(10000);
            }
            Directory.Delete(folder, true);
        }
    }
}
