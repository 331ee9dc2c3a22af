/*
 * Drives the signing plug-in's work panel as the suite hosts it, on one background STA thread that
 * runs a message loop for the whole process. OnUi starts that thread on first use, with a context
 * that posts back to it. It runs each test step there, rethrows the step's exception and fails if
 * a step takes over two minutes. The constructor points the plug-in's settings at the fixture
 * signer, a lazily started local TSA and a per-test folder, and takes the panel from the
 * beforeShow delegate's target. Run adds three files, starts processing, polls isLocked until the
 * run ends, and returns each row's status.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using Org.Melrotor.MisaTo.Firma;
using Org.Melrotor.MisaTo.Firma.Properties;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using Suite = Org.Melrotor.MisaTo.ACenter;
using PluginInfo = Org.Melrotor.MisaTo.PluginBase.PluginConnect.PluginInfo;
using Proc = Org.Melrotor.MisaTo.PluginBase.Delegates.Proc<string>;
using Security.Tests.APIFirma;
using Tsa;
using Xunit;
using FirmaLang = Org.Melrotor.MisaTo.API_Firma.Lang;

namespace Security.Tests.FirmaPanel
{
    /// <summary>
    /// The work panel as the suite gets it from the plug-in: the certificate remembered from an
    /// earlier session is in Mono's CurrentUser\MY store, the TSA is the stand-in one. The plug-in's
    /// settings are shared with the other Firma tests, so they do not run beside them.
    /// </summary>
    [Collection("Firma")]
    public class MainControlTests : IClassFixture<FirmaPki>, IDisposable
    {
        readonly FirmaPki pki;
        readonly string dir = Path.Combine(Path.GetTempPath(), "panel-" + Guid.NewGuid().ToString("N"));
        readonly Proc beforeShow;
        readonly Org.Melrotor.MisaTo.PluginBase.Delegates.Func<bool> isLocked;
        bool lockedWhileRunning;
        readonly MainControl panel;
        /// <summary>
        /// Static because the panel, its suite window and the TSA outlive a single test; the TSA is
        /// built on first use and then reused.
        /// </summary>
        static TsaServer tsa;
        static Control ui;
        static Form suite;

        static TsaServer Tsa
        {
            get
            {
                if (tsa != null) return tsa;
                Org.BouncyCastle.Crypto.AsymmetricKeyParameter key;
                Org.BouncyCastle.X509.X509Certificate cert;
                // The TSA identity comes from MakeIdentity, not from the fixture CA.
                TsaServer.MakeIdentity(out key, out cert);
                tsa = new TsaServer(TsaServer.FreePort(), key, new[] { cert });
                tsa.Start();
                return tsa;
            }
        }

        /// <summary>
        /// Mono's WindowsFormsSynchronizationContext posts to the thread that first used WinForms,
        /// which may be another test's: this one posts to the UI thread below.
        /// </summary>
        class UiContext : SynchronizationContext
        {
            /// <summary>
            /// ui is created on the UI thread, so BeginInvoke runs the callback there.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { ui.BeginInvoke(d, state); }
        }

        /// <summary>
        /// The plug-in keeps one panel for the process, so it lives on one UI thread with its own
        /// message loop, as in the suite; the tests hand their steps to it.
        /// </summary>
        static T OnUi<T>(Func<T> f)
        {
            if (ui == null)
            {
                // The test thread waits until ui exists and the context is set, then the thread
                // enters Application.Run.
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread t = new Thread(() => {
                    ui = new Control();
                    ui.CreateControl();
                    SynchronizationContext.SetSynchronizationContext(new UiContext());
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true };
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                ready.WaitOne();
            }
            T r = default(T);
            Exception error = null;
            // The step catches its own exception, so the message loop keeps running; it is
            // rethrown here, wrapped, on the test thread.
            IAsyncResult call = ui.BeginInvoke((MethodInvoker)delegate { try { r = f(); } catch (Exception e) { error = e; } });
            Assert.True(call.AsyncWaitHandle.WaitOne(TimeSpan.FromMinutes(2)), "The UI thread is stuck");
            if (error != null) throw new Exception(error.Message, error);
            return r;
        }

        public MainControlTests(FirmaPki pki)
        {
            this.pki = pki;
            Directory.CreateDirectory(dir);
            FirmaConfiguration fc = FirmaConfiguration.getDefaultInstance();
            fc.infoCert = StoreManager.preloadInfo.GetInstanceFromCertKey(new CertWithKey(pki.signer));
            TSAServerData tsa = new TSAServerData("TSA de prueba", TSAServerData.genUUID(), Tsa.Url, "", "", false, false, null, TSAServerData.TSAHashAlg.SHA256, false, true);
            fc.TSAServers = new TSAServerData.GrupoServidores(new List<TSAServerData> { tsa });
            fc.TSAServers.setStablishedTSA(tsa);
            // PDFs get a timestamp inside the file by default, which
            // TimestampsPdfsInsideAndTheTextAsATsr checks.
            fc.usePDF_TS_ByDefault = true;
            Configuration conf = new Configuration(true);
            conf.signConfig.genericConfig.PathCarpetaSalida = Path.Combine(dir, "out");
            conf.signConfig.genericConfig.PathRegistroSalida = Path.Combine(dir, "log.csv");
            PluginConnect pc = OnUi(() => {
                PluginConnect p = (PluginConnect)PluginConnect.getInstance();
                // The suite window and panel are created once; later tests only reset the
                // directory and settings on the existing plug-in.
                if (suite == null)
                {
                    // The panel shows in the suite's window, which also owns the plug-in's dialogs.
                    suite = new Form();
                    p.initializePlugin(suite);
                    suite.Controls.Add(p.getMainForm(suite));
                    suite.Show();
                }
                p.setProperty("setDirConfig", dir);
                Settings.Default.Configuration = conf;
                Settings.Default.FirmaConfiguration = fc;
                return p;
            });
            beforeShow = (Proc)pc.getProperty("beforeShow");
            isLocked = (Org.Melrotor.MisaTo.PluginBase.Delegates.Func<bool>)pc.getProperty("isLocked");
            // beforeShow is an instance method of the panel, so its target is the MainControl.
            panel = (MainControl)beforeShow.Target;
        }

        public void Dispose()
        {
            // Clears the rows so the next test starts with an empty list.
            OnUi(() => { panel.clearFiles(); return 0; });
            Directory.Delete(dir, true);
        }

        string[] Inputs()
        {
            string[] p = { Path.Combine(dir, "a.pdf"), Path.Combine(dir, "b.pdf"), Path.Combine(dir, "c.txt") };
            // Two PDFs and a text file, written under the same three names on every call.
            for (int i = 0; i < 2; i++)
            {
                iTextSharp.text.Document d = new iTextSharp.text.Document();
                PdfWriter.GetInstance(d, new FileStream(p[i], FileMode.Create));
                d.Open();
                d.Add(new iTextSharp.text.Paragraph("Documento de prueba"));
                d.Close();
            }
            File.WriteAllText(p[2], "Datos de prueba");
            return p;
        }

        /// <summary>
        /// Starts the list as the start button does, and waits for the end of the run.
        /// </summary>
        List<string> Run(string mode)
        {
            string[] inputs = Inputs();
            // The lock is read in the same UI step right after startProcess, so the run cannot
            // have ended in between.
            lockedWhileRunning = OnUi(() => {
                beforeShow(mode);
                panel.addFiles(inputs);
                panel.startProcess();
                return isLocked();
            });
            // Polls every 20 ms for up to two minutes, and the assertion below fails if the panel
            // is still locked.
            for (DateTime end = DateTime.Now.AddMinutes(2); OnUi(() => isLocked()) && DateTime.Now < end; Thread.Sleep(20)) { }
            return OnUi(() => {
                Assert.False(isLocked());
                DataGridView grid = panel.panelWork.Controls.OfType<DataGridView>().Single();
                return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["colEstado"].Value).ToList();
            });
        }

        string Out(string name)
        {
            return Path.Combine(dir, "out", name.Replace("{f}", FirmaLang.getString("signed")).Replace("{t}", FirmaLang.getString("timestamped")));
        }

        /// <summary>
        /// The signature dictionaries of the PDF, each with the given subfilter.
        /// </summary>
        static List<PdfDictionary> PdfSignatures(string pdf, string subFilter)
        {
            AcroFields fields = new PdfReader(pdf).AcroFields;
            List<PdfDictionary> sigs = fields.GetSignatureNames().Select(n => fields.GetSignatureDictionary(n)).ToList();
            Assert.All(sigs, d => Assert.Equal(subFilter, d.GetAsName(PdfName.Subfilter).ToString()));
            // RFC3161 document timestamps are not checked with VerifySignature; every other
            // signature must verify.
            Assert.True(fields.GetSignatureNames().All(n => subFilter == "/ETSI.RFC3161" || fields.VerifySignature(n).Verify()));
            return sigs;
        }

        [Fact]
        public void SignsPdfsAsPadesAndTheTextAsADetachedCmsOfTheStoreIdentity()
        {
            Assert.All(Run("sign"), s => Assert.Equal(Lang.getString("Signature / Stamp completed"), s));
            Assert.True(lockedWhileRunning);
            // The default PDF signature is PAdES basic.
            Assert.Single(PdfSignatures(Out("a_{f}.pdf"), "/adbe.pkcs7.detached"));
            Assert.Single(PdfSignatures(Out("b_{f}.pdf"), "/adbe.pkcs7.detached"));
            // The detached CMS is checked against the original c.txt and the signer certificate.
            CmsSignedData cms = new CmsSignedData(new CmsProcessableFile(new FileInfo(Path.Combine(dir, "c.txt"))), File.ReadAllBytes(Out("c_{f}.txt.p7b")));
            SignerInformation signer = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
            Assert.True(signer.Verify(Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(pki.signer)));
        }

        [Fact]
        public void TimestampsPdfsInsideAndTheTextAsATsr()
        {
            Assert.All(Run("timestamp"), s => Assert.Equal(Lang.getString("Signature / Stamp completed"), s));
            PdfDictionary stamp = PdfSignatures(Out("a_{t}.pdf"), "/ETSI.RFC3161").Single();
            // The Contents of the document timestamp must parse as a CMS timestamp token.
            Assert.NotNull(new TimeStampToken(new CmsSignedData(stamp.GetAsString(PdfName.Contents).GetOriginalBytes())).TimeStampInfo);
            TimeStampResponse tsr = new TimeStampResponse(File.ReadAllBytes(Out("c_{t}.txt.tsr")));
            Assert.NotNull(tsr.TimeStampToken);
        }

        [Fact]
        public void RemovingTheLastRowKeepsTheOthers()
        {
            string[] inputs = Inputs();
            List<string> rows = OnUi(() => {
                panel.addFiles(inputs);
                DataGridView grid = panel.panelWork.Controls.OfType<DataGridView>().Single();
                // Selects the third row, index 2; the first two rows must remain, and their name
                // column holds the full input path.
                grid.CurrentCell = grid.Rows[2].Cells[1];
                panel.removeSelectedFiles();
                return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["colNombre"].Value).ToList();
            });
            Assert.Equal(inputs.Take(2), rows);
        }

        [Fact]
        public void TheSuiteShowsThePanelWholeAtItsStartSize()
        {
            // Program is found by name and given only the sign plug-in and default global
            // settings.
            Type program = typeof(Suite.MainSuite).Assembly.GetType("Org.Melrotor.MisaTo.ACenter.Program");
            program.GetField("plugins").SetValue(null, new Dictionary<string, PluginInfo> { { "sign", new PluginInfo { plugin = PluginConnect.getInstance() } } });
            ((Suite.Settings)program.GetField("settings").GetValue(null)).gconfig = Suite.GlobalConfig.getDefaultInstance();
            // As at the suite's start, the plug-in's panel is new.
            FieldInfo single = typeof(PluginConnect).GetField("singleForm", BindingFlags.NonPublic | BindingFlags.Static);
            Rectangle[] r = OnUi(() => {
                // Clearing singleForm makes the suite build a new panel; finally puts the test's
                // panel back for the other tests.
                single.SetValue(null, null);
                try
                {
                    Suite.MainSuite s = new Suite.MainSuite();
                    s.setup();
                    s.startDefaultPlugin();
                    s.Show();
                    Control work = PluginConnect.getInstance().getMainForm(s);
                    Rectangle[] b = new[] { "gridFiles", "panelCert", "butStart" }.Select(n => work.Controls[n].Bounds).ToArray();
                    s.Close();
                    return b;
                }
                finally { single.SetValue(null, panel); }
            });
            // Grid above the certificate panel above the start button, with no overlap.
            Assert.True(r[0].Bottom <= r[1].Top && r[1].Bottom <= r[2].Top, string.Join(" ", r));
        }

        [Fact]
        public void WithoutTheCertificateInTheStoreNothingIsSigned()
        {
            // A test running beside this one may have its own identity in the store: its picker
            // is cancelled.
            System.Windows.Forms.Timer cancel = OnUi(() => new System.Windows.Forms.Timer { Interval = 200 });
            cancel.Tick += delegate {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) f.DialogResult = DialogResult.Cancel;
            };
            // The signer is removed before the run and put back in finally.
            FirmaPki.Store("MY", s => s.Remove(pki.signer));
            OnUi(() => { cancel.Start(); return 0; });
            try
            {
                // Every row must end in an error, and no output folder may be created.
                Assert.All(Run("sign"), s => Assert.StartsWith("Error. ", s));
                Assert.False(Directory.Exists(Path.Combine(dir, "out")));
            }
            finally
            {
                OnUi(() => { cancel.Stop(); return 0; });
                FirmaPki.Store("MY", s => s.Add(pki.signer));
            }
        }
    }
}
