/*
 * Checks that settings saved through a custom XML provider come back on reload, including a nested
 * object marked for custom serialization. It also checks that path prefixes expand to special
 * folders and compress back. Every settings object is made by Open, which binds the provider to
 * this assembly and to a file before any property is read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using Xunit;

namespace Security.Tests.NortaRio
{
    /// <summary>
    /// Both the class and each field are marked, so the round trip covers a string, an int list and
    /// a nested ConnectionConfig in one value.
    /// </summary>
    [CustomSerializable]
    public class TestConfig
    {
        [CustomSerializable] public string name;
        [CustomSerializable] public List<int> ids;
        [CustomSerializable] public ConnectionConfig conn;
    }

    [SettingsProvider(typeof(CustomXmlSettingsProvider))]
    [SettingsSerializeAs(SettingsSerializeAs.ProviderSpecific)]
    public sealed class TestSettings : ApplicationSettingsBase
    {
        [UserScopedSetting]
        public TestConfig config { get { return (TestConfig)this["config"]; } set { this["config"] = value; } }
        [UserScopedSetting, DefaultSettingValue("7")]
        public int count { get { return (int)this["count"]; } set { this["count"] = value; } }

        /// <summary>
        /// The base save runs first, then the provider's static Save for this instance. The round
        /// trip moves the file right after this call, so the file must exist by then.
        /// </summary>
        public override void Save()
        {
            base.Save();
            CustomXmlSettingsProvider.Save(this);
        }
    }

    public class ConfigurationTests
    {
        /// <summary>
        /// The assemblies and the path are set per instance and before any property is read, so the
        /// first read already uses the given file.
        /// </summary>
        static TestSettings Open(string file)
        {
            TestSettings s = new TestSettings();
            CustomXmlSettingsProvider.SetConfigutarionAssemblies(s, new List<Assembly>() { Assembly.GetExecutingAssembly() });
            CustomXmlSettingsProvider.SetConfigutarionPath(s, file);
            return s;
        }

        [Fact]
        public void SettingsAreSavedAsXmlAndReadBack()
        {
            string file = Path.GetTempFileName(), copy = file + ".xml";
            // Deleting the temp file that was just created leaves a unique free name. The first
            // open then finds nothing, and count shows its default of 7.
            File.Delete(file);
            TestSettings s = Open(file);
            Assert.Equal(7, s.count);
            s.count = 9;
            s.config = new TestConfig { name = "firma", ids = new List<int> { 1, 2 },
                conn = new ConnectionConfig(ConnectionConfig.modeType.CUSTOM_PROXY, "127.0.0.1", 3128, "u", "p") };
            s.Save();
            // Reading from a new name shows that the second object loads only from the path given
            // to it.
            File.Move(file, copy);

            TestSettings r = Open(copy);
            File.Delete(copy);
            Assert.Equal(9, r.count);
            Assert.Equal("firma 1,2", r.config.name + " " + string.Join(",", r.config.ids));
            Assert.Equal(ConnectionConfig.modeType.CUSTOM_PROXY, r.config.conn.mode);
            Assert.Equal("127.0.0.1:3128 u:p", r.config.conn.host + ":" + r.config.conn.port + " " + r.config.conn.user + ":" + r.config.conn.password);
        }

        static string Resolve(string custom) { return CustomPath.FromCustomString(custom); }

        [Fact]
        public void PathPrefixesAreResolved()
        {
            string file = Path.DirectorySeparatorChar + "a.xml";
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + file, Resolve("AP:a.xml"));
            // The expanded ApplicationData path compresses back to the same AP: form.
            Assert.Equal("AP:a.xml", CustomPath.CalculateCompressedPath(Resolve("AP:a.xml")));
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + file, Resolve("MD:a.xml"));
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + file, Resolve("DE:a.xml"));
            Assert.Equal(Path.GetDirectoryName(typeof(CustomPath).Assembly.Location) + file, Resolve("RE:a.xml"));
            // Mono on Linux has no system folder: SYS: starts at the root.
            Assert.Equal("/a.xml", Resolve("SYS:a.xml"));
            Assert.Equal("/tmp/a.xml", Resolve("ABS:/tmp/a.xml"));
            Assert.Equal("/tmp/a.xml", Resolve("/tmp/a.xml"));
            // An unknown prefix is no prefix: the whole text is relative to the current folder.
            Assert.Equal(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + "XX:a.xml", Resolve("XX:a.xml"));
        }
    }
}
