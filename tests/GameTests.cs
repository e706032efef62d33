/*
 * Tests the ini helper, the game launcher and the country lookup against real files. Each test
 * gets its own temporary folder holding a copy of the files under stubs/game, and Dispose removes
 * that folder again. xUnit builds a new instance for every test, so no test sees another test's
 * edits to conquer.ini. ProgramTests also creates GameTests objects just to get these folders.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Xunit;

namespace DrasaNia.Tests
{
    public class GameTests : IDisposable
    {
        /// <summary>
        /// Four folders above the test binary's folder; that folder must contain stubs/game.
        /// </summary>
        public static readonly string repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public readonly string folder = Path.Combine(Path.GetTempPath(), "drasania-game-" + Guid.NewGuid());

        public GameTests()
        {
            Directory.CreateDirectory(folder);
            foreach (string f in Directory.GetFiles(Path.Combine(repo, "stubs/game")))
                File.Copy(f, Path.Combine(folder, Path.GetFileName(f)));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void The_handle_is_read_from_the_games_ini_with_defaults_for_what_is_missing()
        {
            // A quoted path with backslashes: getPath drops the quotes and the exe name and points
            // at conquer.ini beside it.
            drasaNiaIni ini = new drasaNiaIni("\"" + folder.Replace('/', '\\') + "\\C&C95.exe\"");
            Assert.Equal(folder.Replace('/', '\\') + "\\conquer.ini", ini.getPath());
            Assert.Equal("Commander", ini.IniReadValue("MultiPlayer", "Handle"));
            // Section and key names match regardless of case, and a missing key or section reads
            // as an empty string.
            Assert.Equal("Commander", ini.IniReadValue("multiplayer", "HANDLE"));
            Assert.Equal("", ini.IniReadValue("MultiPlayer", "Nick"));
            Assert.Equal("", ini.IniReadValue("Network", "Handle"));
            ini.IniWriteValue("MultiPlayer", "Handle", new string('x', 300));
            // A 300-character value is written, but only 254 characters come back.
            Assert.Equal(254, ini.IniReadValue("MultiPlayer", "Handle").Length);
            // A folder that does not exist also reads as empty rather than throwing.
            Assert.Equal("", new drasaNiaIni(folder + "/none/C&C95.exe").IniReadValue("MultiPlayer", "Handle"));
        }

        [Fact]
        public void Online_values_are_written_and_the_originals_restored()
        {
            string path = Path.Combine(folder, "conquer.ini");
            string original = File.ReadAllText(path);
            drasaNiaIni ini = new drasaNiaIni(Path.Combine(folder, "C&C95.exe"));
            // setOriginalVars throws when called before setVarsForOnline, so the online values
            // must be set first. setVarsForOnline saves the old values, which getOriginalVars
            // returns joined by '='.
            Assert.Throws<NullReferenceException>(() => ini.setOriginalVars());
            ini.setVarsForOnline();
            Assert.Equal("1=1=1=1=4=1=1=1=1=1=1=1=1", ini.getOriginalVars());
            Assert.Equal("0", ini.IniReadValue("Options", "HardwareFills"));
            Assert.Equal("6", ini.IniReadValue("Advanced", "LANPlayers"));
            Assert.Equal("0", ini.IniReadValue("Advanced", "Funpark"));
            Assert.Equal("1", ini.IniReadValue("Options", "Resolution"));
            Assert.Equal("Commander", ini.IniReadValue("MultiPlayer", "Handle"));
            // Restoring gives back the file exactly as it was.
            ini.setOriginalVars();
            Assert.Equal(original, File.ReadAllText(path));
        }

        [Fact]
        public void Writing_creates_the_file_the_section_or_the_key()
        {
            string path = Path.Combine(folder, "conquer.ini");
            File.Delete(path);
            drasaNiaIni ini = new drasaNiaIni(Path.Combine(folder, "C&C95.exe"));
            ini.IniWriteValue("Options", "Resolution", "2");
            ini.IniWriteValue("MultiPlayer", "Handle", "bob");
            ini.IniWriteValue("Options", "Compatibility", "0");
            ini.IniWriteValue("Options", "Resolution", "3");
            // A missing file is created. New sections and keys are appended, an existing key is
            // changed in place, and lines end with \n.
            Assert.Equal("[Options]\nResolution=3\nCompatibility=0\n[MultiPlayer]\nHandle=bob\n", File.ReadAllText(path));
        }

        [Fact]
        public void Launch_starts_the_game_from_the_quoted_path_with_lan()
        {
            // The form is built without running its constructor, so no window or network setup
            // happens, and launchGame needs no more here than the static myGamePath.
            drasaNiaForm form = (drasaNiaForm)FormatterServices.GetUninitializedObject(typeof(drasaNiaForm));
            drasaNiaForm.myGamePath = "\"" + Path.Combine(folder, "C&C95.exe") + "\"";
            form.launchGame();
            string launched = Path.Combine(folder, "launched.txt");
            // The game starts asynchronously, so the test waits up to 50 × 100 ms for the copied
            // game to write its arguments.
            for (int i = 0; i < 50 && !File.Exists(launched); i++)
                Thread.Sleep(100);
            Assert.Equal("-lan\n", File.ReadAllText(launched));
        }

        [Fact]
        public void The_country_of_an_address_comes_from_GeoIP_dat()
        {
            drasaNiaCountryLookup lookup = new drasaNiaCountryLookup("/usr/share/GeoIP/GeoIP.dat");
            Assert.Equal("United States", lookup.lookupCountryName("8.8.8.8"));
            Assert.Equal("United Kingdom", lookup.lookupCountryName("81.2.69.142"));
            Assert.Equal("Germany", lookup.lookupCountryName("5.9.0.1"));
            Assert.Equal("Japan", lookup.lookupCountryName("133.242.0.1"));
            Assert.Equal("Brazil", lookup.lookupCountryName("200.160.2.3"));
            Assert.Equal("N/A", lookup.lookupCountryName("10.1.2.3"));
        }
    }
}
