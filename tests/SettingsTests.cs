/*
 * Tests the drasaNiaXml settings wrapper against a private copy of drasaNia.xml in a fresh
 * temporary folder that becomes the current directory. Each test builds new drasaNiaXml instances,
 * changes values through properties or the element helpers, and then checks both the re-read
 * values and the raw file text. Dispose restores the directory and deletes the folder.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace DrasaNia.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string home = Environment.CurrentDirectory;
        /// <summary>
        /// The Guid gives every test instance its own folder, so edits to the copied file never
        /// reach another test or the build output.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "drasania-settings-" + Guid.NewGuid());

        public SettingsTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(home, "drasaNia.xml"), Path.Combine(folder, "drasaNia.xml"));
            // drasaNiaXml is expected to open drasaNia.xml by relative path, which now resolves to
            // the copy.
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = home;
            Directory.Delete(folder, true);
        }

        [Fact]
        public void Every_property_is_saved_to_its_element_except_the_database_host()
        {
            drasaNiaXml settings = new drasaNiaXml();
            foreach (PropertyInfo p in typeof(drasaNiaXml).GetProperties())
            {
                // Each string gets the last 10 characters of its property name, for example
                // DRASANIA_USER_NAME becomes "_USER_NAME"; any type other than string, bool or
                // ushort receives the int 1234.
                object value = p.PropertyType == typeof(string) ? (object)p.Name.Substring(p.Name.Length - 10)
                    : p.PropertyType == typeof(bool) ? (object)true
                    : p.PropertyType == typeof(ushort) ? (object)(ushort)8055 : (object)1234;
                p.SetValue(settings, value);
                // These values pass the setters unchanged: "_USER_NAME" has 10 characters, under
                // the 11-character cut, and 1234 is above the update-rate floor of 500.
                Assert.Equal(value, p.GetValue(settings));
            }
            drasaNiaXml reread = new drasaNiaXml();
            foreach (PropertyInfo p in typeof(drasaNiaXml).GetProperties())
            {
                // The database host reads back as this fixed address whatever was assigned to it.
                if (p.Name == "DRASANIA_DATABASE_HOST")
                    Assert.Equal("http://127.0.0.1:8088/", p.GetValue(reread));
                else
                    Assert.Equal(p.GetValue(settings), p.GetValue(reread));
            }
            Assert.Contains("<name>_USER_NAME</name>", File.ReadAllText("drasaNia.xml"));
        }

        [Fact]
        public void Name_and_password_are_cut_to_11_characters_and_the_update_rate_is_at_least_500()
        {
            drasaNiaXml settings = new drasaNiaXml();
            settings.DRASANIA_USER_NAME = "abcdefghijklmnop";
            settings.DRASANIA_USER_PASSWORD = "abcdefghijk";
            settings.DRASANIA_USER_UPDATERATE = 100;
            Assert.Equal("abcdefghijk", settings.DRASANIA_USER_NAME);
            Assert.Equal("abcdefghijk", settings.DRASANIA_USER_PASSWORD);
            Assert.Equal(500, settings.DRASANIA_USER_UPDATERATE);
            // The getter returns the first 11 characters, but the file keeps all 16 that were
            // written.
            Assert.Contains("<name>abcdefghijklmnop</name>", File.ReadAllText("drasaNia.xml"));
        }

        [Fact]
        public void AddXmlElement_adds_to_an_existing_section_only()
        {
            drasaNiaXml settings = new drasaNiaXml();
            Assert.False(settings.checkXmlElement("user", "nick"));
            settings.addXmlElement("user", "nick", "bob");
            settings.addXmlElement("user", "clan");
            Assert.True(settings.checkXmlElement("user", "nick"));
            Assert.True(settings.checkXmlElement("user", "clan"));
            Assert.True(settings.checkXmlElement("user"));
            Assert.False(settings.checkXmlElement("nosuchsection"));
            // A section that does not exist makes addXmlElement throw instead of creating the
            // section.
            Assert.Throws<NullReferenceException>(() => settings.addXmlElement("nosuchsection", "nick"));
            // The file is read only after this property write, which is when the added nick
            // element is expected on disk.
            settings.DRASANIA_USER_DEBUG = false;
            Assert.Contains("<nick>bob</nick>", File.ReadAllText("drasaNia.xml"));
        }

        [Fact]
        public void A_missing_file_throws_and_a_malformed_one_leaves_every_property_failing()
        {
            File.WriteAllText("drasaNia.xml", "<drasaNia>");
            // A malformed file does not stop construction; the failure appears when a property is
            // read.
            Assert.Throws<NullReferenceException>(() => new drasaNiaXml().DRASANIA_USER_PORT);
            File.Delete("drasaNia.xml");
            Assert.Throws<FileNotFoundException>(() => new drasaNiaXml());
        }
    }
}
