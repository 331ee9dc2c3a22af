/*
 * Drives the sign plug-in through the property interface the host uses, with Settings.Default
 * holding its process-wide settings. Each test gets its own temporary settings folder, bound
 * through "setDirConfig" in the constructor and deleted in Dispose. Tests write values, call
 * Restart so the plug-in reads sign.xml again, then assert what came back. Modal dialogs block the
 * test thread while open, so Answer schedules a WinForms timer that acts on the dialog once it
 * appears. Find, and reflection on private members, reach controls and state by name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.API_Firma;
using Org.Melrotor.MisaTo.Firma;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Graphic;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using Org.Melrotor.MisaTo.PluginBase;
using Xunit;
using Delegates = Org.Melrotor.MisaTo.PluginBase.Delegates;
using Settings = Org.Melrotor.MisaTo.Firma.Properties.Settings;
using Timer = System.Windows.Forms.Timer;

namespace Security.Tests.Firma
{
    // The plug-in's settings and state are process-wide: run alone.
    [CollectionDefinition("Firma", DisableParallelization = true)]
    public class FirmaCollection { }

    /// <summary>
    /// The "sign" plug-in as the suite drives it: properties, buttons, V1 migration, the
    /// configuration dialog and the appearance editor. Settings go to sign.xml in a folder of the
    /// test; a "restart" binds another folder and then this one again, so the file is read anew.
    /// </summary>
    [Collection("Firma")]
    public class FirmaTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and one
        /// test's sign.xml cannot reach another.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "firma-" + Guid.NewGuid().ToString("N"));
        private readonly Org.Melrotor.MisaTo.PluginBase.PluginConnect plugin;

        public FirmaTests()
        {
            Directory.CreateDirectory(dir);
            // The host window handed to initializePlugin is a bare Form that is never shown;
            // setDirConfig comes after it and points the settings at the test folder.
            plugin = Org.Melrotor.MisaTo.Firma.PluginConnect.getInstance();
            plugin.initializePlugin(new Form());
            plugin.setProperty("setDirConfig", dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private void Restart()
        {
            // Binding the temp root first means the second call really changes the folder, which
            // makes the plug-in load sign.xml from dir again.
            plugin.setProperty("setDirConfig", Path.GetTempPath());
            plugin.setProperty("setDirConfig", dir);
        }

        /// <summary>
        /// Polls done while processing WinForms messages every 20 ms, and fails with "timed out"
        /// once 30 seconds have passed. It runs inside dialog callbacks to wait for UI updates that
        /// do not land at once.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        // Runs act on the next modal dialog, from a timer of the dialog's own loop.
        private static List<string> Answer(Action<Form> act)
        {
            // The list is returned before any tick runs, so callers read it only after the dialog
            // has closed; it holds the title of the dialog handled, at most one.
            List<string> seen = new List<string>();
            Timer t = new Timer { Interval = 200 };
            t.Tick += delegate {
                // Picks the most recently opened visible modal form; until one exists the tick
                // returns and the timer keeps polling every 200 ms.
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && x.Modal);
                if (f == null) return;
                // Stopping before act runs keeps a later tick from acting again while act is still
                // running, for example while it pumps messages or closes the form.
                t.Stop();
                seen.Add(f.Text);
                act(f);
            };
            t.Start();
            return seen;
        }

        private static T Find<T>(Control c, string name) where T : Control
        {
            // Searches all nested controls and requires exactly one match, so a renamed or
            // duplicated control fails with its name and count instead of an index error.
            Control[] found = c.Controls.Find(name, true);
            Assert.True(found.Length == 1, name + " " + found.Length);
            return (T)found[0];
        }

        [Fact]
        public void Suite_gets_the_buttons_and_sets_its_properties()
        {
            // The host hands over the language, global certificate stores and PKCS#11 control as
            // properties; the test sets them before asking for any button.
            plugin.setProperty("setLang", new Language("MisaTo"));
            plugin.setProperty("setGlobalStores", new GlobalCertStores());
            plugin.setProperty("setPKCS11", new PKCS11Control());
            ButtonInfo sign = plugin.getButton();
            // getExtraButtons yields a delegate that must be invoked to get the list; Single also
            // asserts there is exactly one extra button.
            ButtonInfo stamp = ((Delegates.Func<List<ButtonInfo>>)plugin.getProperty("getExtraButtons"))().Single();

            Assert.Equal("sign", plugin.getPluginName());
            Assert.Equal(new Size(199, 50), sign.button.Size);
            Assert.NotNull(((MyButton)sign.button).BackgroundImage4);
            Assert.Equal("timestamp", stamp.pluginName);
            // The timestamp button must carry a higher priority value than the sign button.
            Assert.True(stamp.priority > sign.priority);
            Assert.NotNull(((MyButton)stamp.button).BackgroundImage);
            Assert.Equal("TIMESTAMP", ((Delegates.Func<string, string>)plugin.getProperty("getAltTitle"))("timestamp"));
            Assert.Null(plugin.getProperty("getNews"));
        }

        [Fact]
        public void MigrateV1_keeps_the_V1_values_after_a_restart()
        {
            // A first start: the plug-in has no configuration yet when the host migrates.
            Settings.Default.Configuration = null;
            // As the host does on a first start, the upgrade runs before the V1 values arrive.
            ((Delegates.Proc)plugin.getProperty("upgradeConfig"))();
            // migrateV1 comes back as an untyped Delegate, so each key and value goes through
            // DynamicInvoke; the unknown key and the closing call with both arguments null must
            // not throw.
            Delegate migrate = (Delegate)plugin.getProperty("migrateV1");
            migrate.DynamicInvoke("servURL", "http://127.0.0.1:3180/tsa");
            migrate.DynamicInvoke("useTimeStamp", true);
            migrate.DynamicInvoke("timeCacheR", 12);
            migrate.DynamicInvoke("outputFolder", "/tmp/salida-v1");
            migrate.DynamicInvoke("notAV1Setting", "ignored");
            migrate.DynamicInvoke(null, null);
            // Overwriting timeCacheR in memory with 1 proves the point of the test: the later
            // assert expects 12, so Restart must reload the migrated value from disk.
            Settings.Default.timeCacheR = 1;

            Restart();

            Assert.Equal("http://127.0.0.1:3180/tsa", Settings.Default.servURL);
            Assert.True(Settings.Default.useTimeStamp);
            Assert.Equal(12, Settings.Default.timeCacheR);
            Assert.Equal("/tmp/salida-v1", Settings.Default.Configuration.signConfig.genericConfig.PathCarpetaSalida);
            Assert.True(Settings.Default.FirmaConfiguration.TSAServers.getListaServidores().ContainsKey("TSA - 127.0.0.1"));
        }

        [Fact]
        public void UpgradeConfig_turns_the_single_V1_TSA_into_the_user_list()
        {
            // With migrateTSA set and one V1 server saved, upgradeConfig must add it to the user
            // list keyed by host with its user name, and then clear the flag.
            Settings.Default.migrateTSA = true;
            Settings.Default.servURL = "http://127.0.0.1:3180/tsa";
            Settings.Default.servUser = "usuario";
            Settings.Default.servPass = "clave";
            Settings.Default.Save();
            ((Delegates.Proc)plugin.getProperty("upgradeConfig"))();

            Org.Melrotor.MisaTo.Firma.TSAServerData tsa = Settings.Default.FirmaConfiguration.TSAServers.getListaServidores()["TSA - 127.0.0.1"];
            Assert.Equal("usuario", tsa.Usuario);
            Assert.False(Settings.Default.migrateTSA);
        }

        [Fact]
        public void MigrateConfig_takes_the_V1_settings_and_only_user_TSAs()
        {
            List<Org.Melrotor.MisaTo.API_Firma.TSAServerData> old = new List<Org.Melrotor.MisaTo.API_Firma.TSAServerData> {
                new Org.Melrotor.MisaTo.API_Firma.TSAServerData("System", "http://127.0.0.1:1/", null, null, false, true, false, null, "SHA1", false, false),
                new Org.Melrotor.MisaTo.API_Firma.TSAServerData("Mine", "http://127.0.0.1:2/", "u", "p", true, false, true, null, "SHA256", false, false) };
            // Of the two V1 servers only "Mine" is expected in the new list, with its SHA256
            // algorithm, its user and as the active server.
            Settings.Default.tsaValues = Org.Melrotor.MisaTo.API_Firma.TSAServerData.MySerialize(old);
            Settings.Default.extendedSignature = false;
            // extendedSignature off with onlyReferencesSignature on must map to CAdES_C.
            Settings.Default.onlyReferencesSignature = true;
            SignConfig sc = SignConfig.getDefaultInstance();
            FirmaConfiguration fc = FirmaConfiguration.getDefaultInstance();

            MigrateConfig.migrate(sc, fc);

            Assert.Equal(CMSType.CAdES_C, sc.cmstype);
            Org.Melrotor.MisaTo.Firma.TSAServerData mine = fc.TSAServers.getListaServidores()["Mine"];
            Assert.False(fc.TSAServers.getListaServidores().ContainsKey("System"));
            Assert.Equal(Org.Melrotor.MisaTo.Firma.TSAServerData.TSAHashAlg.SHA256, mine.tsaHashAlg);
            Assert.Equal("u", mine.Usuario);
            Assert.Same(mine, fc.TSAServers.TsaActive);
        }

        [Fact]
        public void Configurator_shows_every_panel_and_its_changes_are_kept()
        {
            Configurator conf = new Configurator();
            conf.InitValues("selCert", SignConfig.getDefaultInstance(), SignConfig.getDefaultInstance(),
                FirmaConfiguration.getDefaultInstance(), FirmaConfiguration.getDefaultInstance());
            conf.Show();
            // ShowPanelForNode is private, so it is called by reflection with each tree node id.
            MethodInfo show = typeof(Configurator).GetMethod("ShowPanelForNode", BindingFlags.NonPublic | BindingFlags.Instance);
            Panel view = Find<Panel>(conf, "panelView");
            foreach (string id in new[] { "selCert", "resCert", "formFirma", "prefFirma", "policFirma", "advFirma", "servSello",
                "textPdf", "widgPdf", "advPdf", "dirOut", "modeOut", "regAdv", "otherAdv" })
            {
                show.Invoke(conf, new object[] { id });
                Application.DoEvents();
                // Each node must put exactly one child into panelView, and that child must hold
                // more than two controls; DoEvents lets it build first.
                Assert.True(view.Controls.Cast<Control>().Single().Controls.Count > 2, id);
            }

            show.Invoke(conf, new object[] { "modeOut" });
            Find<RadioButton>(conf, "radioModeCustom").Checked = true;
            TextBox expr = Find<TextBox>(conf, "textExpression");
            expr.Text = "%n_copia%x";
            // A valid expression passes validation; "%n:%x" must then be refused with a modal
            // titled "Output mode", which Answer closes, and the box must revert to the last valid
            // text.
            conf.ValidateChildren();
            expr.Text = "%n:%x";
            List<string> refused = Answer(f => f.Close());
            conf.ValidateChildren();
            Assert.Equal(new[] { "Output mode" }, refused);
            Assert.Equal("%n_copia%x", expr.Text);

            show.Invoke(conf, new object[] { "servSello" });
            // Scheduled before button2 is clicked, because the click opens the modal TSA dialog
            // and does not return until it closes.
            Answer(f => {
                Find<TextBox>(f, "tName").Text = "Local TSA";
                Find<TextBox>(f, "tUrl").Text = "http://127.0.0.1:3180/tsa";
                Find<Button>(f, "ok").PerformClick();
            });
            Find<Button>(conf, "button2").PerformClick();
            Find<Button>(conf, "aceptaBut").PerformClick();

            BindingFlags bf = BindingFlags.NonPublic | BindingFlags.Instance;
            // The future configurations are private fields read by reflection and saved as the
            // host would, so after Restart the asserts see what came back from sign.xml.
            Settings.Default.Configuration = new Org.Melrotor.MisaTo.Firma.Configuration { signConfig = (SignConfig)typeof(Configurator).GetField("SC_FutureConfig", bf).GetValue(conf) };
            Settings.Default.FirmaConfiguration = (FirmaConfiguration)typeof(Configurator).GetField("FC_FutureConfig", bf).GetValue(conf);
            Settings.Default.Save();
            Restart();

            ModoDeSalida mode = Settings.Default.Configuration.signConfig.genericConfig.modoDeSalida;
            Assert.Equal(ModoDeSalida.modeExpressionValues.CUSTOM, mode.modeExpression);
            Assert.Equal("%n_copia%x", mode.expression);
            // The TSA just added must be the active one.
            Assert.Equal("http://127.0.0.1:3180/tsa", Settings.Default.FirmaConfiguration.TSAServers.TsaActive.Url);
        }

        [Fact]
        public void Appearance_editor_previews_a_PDF_background_and_expands_the_custom_text()
        {
            // A 200 by 100 point PDF made in the test folder serves as background; the viewer must
            // report a page wider than 2.
            string pdf = Path.Combine(dir, "back.pdf");
            using (FileStream fs = File.Create(pdf))
            {
                iTextSharp.text.Document doc = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(200, 100));
                iTextSharp.text.pdf.PdfWriter.GetInstance(doc, fs);
                doc.Open();
                doc.Add(new iTextSharp.text.Paragraph("background"));
                doc.Close();
            }
            SignConfig sc = SignConfig.getDefaultInstance();
            sc.pdfConfig.imagePath = pdf;
            sc.pdfConfig.reason = "Approval";
            sc.pdfConfig.location = "Madrid";
            PdfSigContentConfig editor = new PdfSigContentConfig(sc, null);
            editor.Show();
            Assert.True(Find<PDFVisor.PdfViewControl>(editor, "pdfViewControl1").PageSize.Width > 2);

            string preview = null;
            // The template expands from the reason and location set on sc; Pump waits until the
            // preview shows "Madrid" before reading it.
            Answer(f => {
                Find<TextBox>(f, "textBoxCustomText").Text = "${REASON} - ${LOCATION}";
                Pump(() => Find<TextBox>(f, "textBoxShowTest").Text.Contains("Madrid"));
                preview = Find<TextBox>(f, "textBoxShowTest").Text;
                Find<Button>(f, "buttonAccept").PerformClick();
            });
            // Index 1 selects the custom text type before its setup dialog is opened.
            Find<ComboBox>(editor, "comboBoxSignatureTextType").SelectedIndex = 1;
            Find<Button>(editor, "butSetupCustomText").PerformClick();
            Find<Button>(editor, "buttonAccept").PerformClick();

            // The preview is expanded, while sc keeps the raw template with hasCustomText set.
            Assert.Equal("Approval - Madrid", preview);
            Assert.True(sc.pdfConfig.hasCustomText);
            Assert.Equal("${REASON} - ${LOCATION}", sc.pdfConfig.customText);
        }
    }
}
