/*
 * Tests the ACenter suite in four ways. SuiteProgramTests start the executable under mono as a
 * child process, each run with its own temporary HOME and XDG folders, and then read the
 * global.xml that the run leaves behind. PluginLoaderTests compile a small plugin at run time and
 * load it through Loader. ConfiguraSuiteTests drive a private click handler through reflection and
 * use an Application.Idle hook to close the modal form it opens. GlobalConfigTests save and reload
 * the settings file and apply theme restrictions; they set the static GlobalConfig.themeSettings
 * and restore it to null afterwards.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.CSharp;
using Org.Melrotor.MisaTo.ACenter;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using Org.Melrotor.MisaTo.PluginBase;
using Xunit;

namespace Security.Tests.ACenter
{
    /// <summary>
    /// The suite run as a program (mono, under the test's X display), each run with its own home.
    /// </summary>
    public class SuiteProgramTests
    {
        // The test folder itself: the assemblies may run from shadow copies elsewhere.
        internal static string ExeDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The folder name carries a GUID in "N" form (32 hex digits), so parallel or repeated runs
        /// never share a configuration; every caller deletes the folder in a finally block.
        /// </summary>
        internal static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "acenter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        /// <summary>
        /// Exit code, or -1 when the suite was still running after waitMs and was ended.
        /// </summary>
        internal static int Run(string exeDir, string home, int waitMs, params string[] args)
        {
            // The arguments are joined with single spaces and not quoted, so each one must be free
            // of spaces; only the executable path is quoted.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(exeDir, "Org.Melrotor.MisaTo.ACenter.exe") + "\" " + string.Join(" ", args));
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["HOME"] = home;
            // Mono places ApplicationData under XDG_CONFIG_HOME and LocalApplicationData under
            // XDG_DATA_HOME, so these variables keep every file the suite writes inside the
            // temporary home.
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, ".local/share");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // MONO_PATH lets an executable copied to another folder (see
            // PortableMode_KeepsConfigBesideExe) still load the libraries from the test folder.
            psi.EnvironmentVariables["MONO_PATH"] = ExeDir;
            using (Process p = Process.Start(psi))
            {
                // WaitForExit returns false on timeout; the untimed wait after Kill makes sure the
                // process is gone before the caller deletes its home.
                if (p.WaitForExit(waitMs)) return p.ExitCode;
                p.Kill();
                p.WaitForExit();
                return -1;
            }
        }

        internal static string GlobalXml(string home)
        {
            // Matches the XDG_CONFIG_HOME set in Run, so it is the file a non-portable run writes.
            return Path.Combine(home, ".config/Melrotor_Systems/MisaTo/global.xml");
        }

        private static string Field(string xml, string name)
        {
            // The name goes into the pattern unescaped, so it must be a plain word; the value may
            // not contain '<', and only the first matching field counts.
            Match m = Regex.Match(xml, "<field name=\"" + name + "\">([^<]*)</field>");
            return m.Success ? m.Groups[1].Value : null;
        }

        [Fact]
        public void Silent_CreatesGlobalXml_SavesLanguage_AndExitsOne()
        {
            string home = NewHome();
            try
            {
                // Exit code 1 is the expected result of a silent run; "silent" and the language
                // may come in either order, as the second run shows.
                Assert.Equal(1, Run(ExeDir, home, 60000, "silent", "es"));
                string xml = File.ReadAllText(GlobalXml(home));
                Assert.Equal("es", Field(xml, "language"));
                string id = Field(xml, "uniqueID");
                // 36 characters of hex digits and dashes is the length of a GUID in 8-4-4-4-12
                // form.
                Assert.Matches("^[0-9a-f-]{36}$", id);

                // The full language name "English" is stored as the code "en", and the uniqueID
                // from the first run must survive, so the file is updated rather than regenerated.
                Assert.Equal(1, Run(ExeDir, home, 60000, "English", "silent"));
                xml = File.ReadAllText(GlobalXml(home));
                Assert.Equal("en", Field(xml, "language"));
                Assert.Equal(id, Field(xml, "uniqueID"));
            }
            finally { Directory.Delete(home, true); }
        }

        [Fact]
        public void MissingGlobalXml_MigratesVersion1UserConfig()
        {
            string home = NewHome();
            try
            {
                // The version 1 settings sit under XDG_DATA_HOME; the migration is expected to
                // find them only because global.xml does not exist yet.
                string v1 = Path.Combine(home, ".local/share/MisaTo/1.5.0.0");
                Directory.CreateDirectory(v1);
                File.WriteAllText(Path.Combine(v1, "user.config"),
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><userSettings><MisaTo.Properties.Settings>" +
                    "<setting name=\"selLanguage\" serializeAs=\"String\"><value>ES</value></setting>" +
                    "<setting name=\"uniqueID\" serializeAs=\"String\"><value>11111111-2222-3333-4444-555555555555</value></setting>" +
                    "</MisaTo.Properties.Settings></userSettings></configuration>");
                Assert.Equal(1, Run(ExeDir, home, 60000, "silent"));
                string xml = File.ReadAllText(GlobalXml(home));
                // The stored value "ES" is expected back in lower case.
                Assert.Equal("es", Field(xml, "language"));
                Assert.Equal("11111111-2222-3333-4444-555555555555", Field(xml, "uniqueID"));
            }
            finally { Directory.Delete(home, true); }
        }

        [Fact]
        public void PortableMode_KeepsConfigBesideExe()
        {
            string home = NewHome();
            try
            {
                // The exe and NortaRio (paths "RE:" are beside it) in a folder of their own; the
                // other libraries come through MONO_PATH.
                string dir = Path.Combine(home, "suite");
                Directory.CreateDirectory(Path.Combine(dir, "Config"));
                foreach (string f in new[] { "Org.Melrotor.MisaTo.ACenter.exe", "Org.Melrotor.MisaTo.NortaRio.dll" })
                {
                    File.Copy(Path.Combine(ExeDir, f), Path.Combine(dir, f));
                }
                // The marker is written empty, so only its presence is exercised.
                File.WriteAllText(Path.Combine(dir, "PORTABLE"), "");
                Assert.Equal(1, Run(dir, home, 60000, "silent"));
                Assert.True(File.Exists(Path.Combine(dir, "Config/global.xml")));
                // The absence under home shows that portable mode replaces the user location
                // rather than adding to it.
                Assert.False(File.Exists(GlobalXml(home)));
            }
            finally { Directory.Delete(home, true); }
        }

        [Fact]
        public void Start_OpensMainWindowAndKeepsRunning()
        {
            string home = NewHome();
            try
            {
                // Still running after 15 s: the window's message loop is up.
                Assert.Equal(-1, Run(ExeDir, home, 15000, "en"));
                // Kill gives the process no chance to save on exit, so the file must already have
                // been written during start-up.
                Assert.True(File.Exists(GlobalXml(home)));
            }
            finally { Directory.Delete(home, true); }
        }
    }

    public class PluginLoaderTests
    {
        [Fact]
        public void LoadPlugins_BuildsEachPluginThroughGetInstance_KeyedByName()
        {
            string dir = Path.Combine(Path.GetTempPath(), "acenter-plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string src = "using System.Windows.Forms; namespace TP { public class PluginConnect : Org.Melrotor.MisaTo.PluginBase.PluginConnect {" +
                " public Control host; public static Org.Melrotor.MisaTo.PluginBase.PluginConnect getInstance() { return new PluginConnect { type = 16 }; }" +
                " public override void initializePlugin(Control r) { host = r; } public override Control getMainForm(Form f) { return null; }" +
                " public override Org.Melrotor.MisaTo.PluginBase.ButtonInfo getButton() { return null; } public override Control getMenu() { return null; }" +
                " public override string getTitle() { return \"T\"; } public override string getPluginName() { return \"testplug\"; } } }";
            // Besides the framework, only the assembly holding Loader is referenced, so the
            // PluginBase types that the source names must resolve from it.
            CompilerParameters cp = new CompilerParameters(new[] { "System.dll", "System.Windows.Forms.dll", typeof(Loader).Assembly.Location });
            cp.OutputAssembly = Path.Combine(dir, "TestPlug.dll");
            CompilerResults res = new CSharpCodeProvider().CompileAssemblyFromSource(cp, src);
            Assert.False(res.Errors.HasErrors);

            Control host = new Control();
            // A missing folder is skipped; the same assembly given again (as a registry path) is
            // not loaded twice.
            Loader.LoadPlugins(new List<string> { Path.Combine(dir, "missing"), dir }, host);
            // The third argument marks the list as registry paths; the assembly was already loaded
            // from the folder in the previous call.
            Loader.LoadPlugins(new List<string> { cp.OutputAssembly }, host, true);

            PluginConnect.PluginInfo info = Loader.getPluginsInfo()["testplug"];
            Assert.Equal(16, info.plugin.type);
            // The host field is public only in the compiled source and is read through reflection,
            // because the test has no compile-time view of that type.
            Assert.Same(host, info.plugin.GetType().GetField("host").GetValue(info.plugin));
            // The compiled source has no AssemblyVersion attribute, so its version is 0.0.0.0.
            Assert.Equal("0.0.0.0", info.version);
            Assert.Empty(info.data);
            Directory.Delete(dir, true);
        }
    }

    public class ConfiguraSuiteTests
    {
        /// <summary>The library editor is disposed once closed: under Mono the finalizer of an undisposed modal form kills the suite.</summary>
        [Fact]
        public void LibraryEditorIsDisposedWhenClosed()
        {
            using (Form me = new Form())
            {
                me.Show();
                // The owner form is shown first so that the editor has a visible owner to open
                // against.
                ConfiguraSuite c = new ConfiguraSuite(me, new GlobalConfig(true), GlobalConfig.getDefaultInstance(), null);
                Pk11LibEdit edit = null;
                // The editor is opened modally, and Application.Idle fires inside its message
                // loop; the handler closes the editor there, so the Invoke below returns instead
                // of blocking the test.
                EventHandler close = (s, e) => { Pk11LibEdit f = Application.OpenForms.OfType<Pk11LibEdit>().FirstOrDefault(); if (f != null) (edit = f).Close(); };
                Application.Idle += close;
                typeof(ConfiguraSuite).GetMethod("addLib_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { null, EventArgs.Empty });
                // The handler is removed so that later tests with forms are not affected by it.
                Application.Idle -= close;
                // The variable stays null if the editor never opened, and the test then fails with
                // a NullReferenceException instead.
                Assert.True(edit.IsDisposed);
            }
        }
    }

    public class GlobalConfigTests
    {
        private static Settings OpenSettings(string file)
        {
            Settings s = new Settings();
            CustomXmlSettingsProvider.SetConfigutarionAssemblies(s, new List<Assembly> { typeof(Settings).Assembly });
            CustomXmlSettingsProvider.SetConfigutarionPath(s, file);
            return s;
        }

        [Fact]
        public void GlobalXml_KeepsLogPathProxyAndPkcs11Libraries()
        {
            string file = Path.Combine(Path.GetTempPath(), "acenter-global-" + Guid.NewGuid().ToString("N") + ".xml");
            Settings s = OpenSettings(file);
            GlobalConfig gc = new GlobalConfig(true);
            gc.PathLOG = "/tmp/logs/suite.log";
            gc.connectionConfig = new ConnectionConfig(ConnectionConfig.modeType.CUSTOM_PROXY, "127.0.0.1", 3128);
            gc.libreriasP11.Add(new PKCS11Library { Nombre = "SoftHSM", Ruta = "/usr/lib/softhsm/libsofthsm2.so" });
            s.gconfig = gc;
            s.Save();

            // A second Settings object reads the same file, so the assertions check what was saved
            // to disk rather than state held in memory.
            GlobalConfig back = OpenSettings(file).gconfig;
            Assert.Equal("/tmp/logs/suite.log", back.PathLOG);
            Assert.Equal(ConnectionConfig.modeType.CUSTOM_PROXY, back.connectionConfig.mode);
            Assert.Equal(3128, back.connectionConfig.port);
            // Assert.Single fails on a duplicated library entry as well as on a missing one.
            PKCS11Library lib = Assert.Single(back.libreriasP11);
            Assert.Equal("SoftHSM", lib.Nombre);
            Assert.Equal("/usr/lib/softhsm/libsofthsm2.so", lib.Ruta);
            File.Delete(file);
        }

        [Fact]
        public void ThemeRestrictions_ApplyFromTheirLevel()
        {
            GlobalConfig over = new GlobalConfig(true);
            over.connectionConfig = new ConnectionConfig(ConnectionConfig.modeType.CUSTOM_PROXY, "127.0.0.1", 8080);
            over.libreriasP11.Add(new PKCS11Library { Nombre = "Theme", Ruta = "/theme.so" });
            over.enabledUpdates = false;
            ThemeSettings t = new ThemeSettings();
            t.globalConfigRestrictions = new GlobalConfigRestrictions
            {
                globalConfigOverride = over,
                proxy = RestrictionType.LOCK,
                libreriasP11 = RestrictionType.DEFAULT,
                updates = RestrictionType.NONE
            };
            // The restrictions are read from this static field; it is reset in the finally block
            // so other tests see no theme.
            GlobalConfig.themeSettings = t;
            try
            {
                // Every later start: only the locks.
                GlobalConfig gc = new GlobalConfig(true);
                GlobalConfig.SetupRestrictions(gc, RestrictionType.ARCHIVE_RESTRICTION);
                Assert.Equal(8080, gc.connectionConfig.port);
                // The DEFAULT library list is not applied at this level: ARCHIVE_RESTRICTION takes
                // over only LOCK entries, such as the proxy on port 8080.
                Assert.Empty(gc.libreriasP11);

                // A theme applied for the first time: its defaults too, but not what it leaves free.
                gc = new GlobalConfig(true);
                GlobalConfig.SetupRestrictions(gc, RestrictionType.THEME_RESTRICTION);
                Assert.Equal("Theme", Assert.Single(gc.libreriasP11).Nombre);
                // Updates are marked NONE, so the override's false is ignored even on a theme's
                // first application.
                Assert.True(gc.enabledUpdates);
                // The theme's library is copied into the configuration, not shared, so editing one
                // does not change the other.
                Assert.NotSame(over.libreriasP11[0], gc.libreriasP11[0]);
            }
            finally
            {
                GlobalConfig.themeSettings = null;
            }
        }
    }
}
