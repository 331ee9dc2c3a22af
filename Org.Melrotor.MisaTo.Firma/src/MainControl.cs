using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.API_Firma;
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using Org.Melrotor.MisaTo.Firma.Properties;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Work panel of the plugin. The host shows panelWork and menuStrip1; beforeShow says whether
    /// the files are signed or timestamped. The files are processed one by one on a background
    /// worker, and each row shows its state.
    /// </summary>
    public partial class MainControl : Form
    {
        private Form reference;
        /// <summary>
        /// Rows of the grid (FileData), in the order they were added.
        /// </summary>
        private ArrayList files = new ArrayList();
        private Configuration config;
        private FirmaConfiguration fc;
        /// <summary>
        /// Copy of the configuration for the run in progress, with its certificate and TSA.
        /// </summary>
        private SignConfig runConfig;
        private bool running = false;
        private static bool themeLoaded = false;

        public MainControl(Form reference)
        {
            InitializeComponent();
            this.reference = reference;
            Principal.helper.main = this;
            // The columns are the designer's, bound by DataPropertyName to FileData.
            this.gridFiles.AutoGenerateColumns = false;
            this.gridFiles.DataSource = files;
            Lang.changeFormLang(this);
        }

        /// <summary>
        /// "timestamp" selects the timestamp mode, any other name the signature mode.
        /// </summary>
        public void beforeShow(string pluginName)
        {
            Principal.ModoOperacion = pluginName == "timestamp" ? Principal.modeOper.modeSello : Principal.modeOper.modeFirma;
            bool firma = Principal.ModoOperacion == Principal.modeOper.modeFirma;
            labelTitle.Text = info(firma ? "firmaPlugName" : "selloPlugName");
            // A timestamp needs no certificate.
            panelCert.Visible = firma;
            certMenu.Visible = firma;
            loadConfig();
            showCert();
        }

        /// <summary>
        /// True while the files are being processed; the host keeps the panel meanwhile.
        /// </summary>
        public bool isLocked()
        {
            return running;
        }

        #region Lista de ficheros
        /// <summary>
        /// Adds the files not yet in the list, each one waiting; folders and missing files are
        /// skipped. Nothing changes while a run is in progress.
        /// </summary>
        public void addFiles(string[] paths)
        {
            if (running) return;
            foreach (string p in paths)
            {
                if (!File.Exists(p) || FileData.Exists(files, p)) continue;
                FileData fd = new FileData();
                fd.IO.setFileIn(p);
                fd.Nombre = p;
                fd.parent_grid = gridFiles;
                fd.change_status(status.START);
                files.Add(fd);
            }
            refreshGrid();
        }

        public void removeSelectedFiles()
        {
            if (running) return;
            List<object> sel = new List<object>();
            foreach (DataGridViewRow row in gridFiles.SelectedRows) sel.Add(row.DataBoundItem);
            foreach (object fd in sel) files.Remove(fd);
            refreshGrid();
        }

        public void clearFiles()
        {
            if (running) return;
            files.Clear();
            refreshGrid();
        }

        /// <summary>
        /// The list raises no change events, so the grid is bound again to show added or removed
        /// rows; its currency manager reads the list again first, or its position may lie past
        /// the end.
        /// </summary>
        private void refreshGrid()
        {
            gridFiles.DataSource = null;
            ((CurrencyManager)gridFiles.BindingContext[files]).Refresh();
            gridFiles.DataSource = files;
        }

        private void selectFiles()
        {
            loadConfig();
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = true;
            ofd.Title = info("selFilesTittle");
            ofd.Filter = info("filterFiles");
            if (!Utils.isEmpty(fc.lastDirectorySelectFiles)) ofd.InitialDirectory = fc.lastDirectorySelectFiles;
            if (ofd.ShowDialog(reference) != DialogResult.OK) return;
            addFiles(ofd.FileNames);
            fc.lastDirectorySelectFiles = Path.GetDirectoryName(ofd.FileNames[0]);
            saveConfig();
        }

        private void files_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = !running && e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void files_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) addFiles((string[])e.Data.GetData(DataFormats.FileDrop));
        }
        #endregion

        #region Configuración
        /// <summary>
        /// Reads the configuration from the plugin settings, or the defaults when they hold none.
        /// The restrictions of a theme (setConfigSignThemePath) are forced on it: all of them the
        /// first time that theme is seen, later only the locked ones.
        /// </summary>
        private void loadConfig()
        {
            Settings s = Settings.Default;
            if (s.Configuration == null || s.Configuration.signConfig == null) s.Configuration = new Configuration(true);
            if (s.FirmaConfiguration == null) s.FirmaConfiguration = FirmaConfiguration.getDefaultInstance();
            config = s.Configuration;
            fc = s.FirmaConfiguration;
            config.signConfig.Fix();
            fc.Fix();
            if (Utils.isEmpty(Principal.configSignThemePath)) return;
            try
            {
                if (!themeLoaded)
                {
                    CustomXmlSettingsProvider.SetConfigutarionAssemblies(ThemeSettings.Default, new List<Assembly>() { typeof(MainControl).Assembly });
                    CustomXmlSettingsProvider.SetConfigutarionPath(ThemeSettings.Default, Principal.configSignThemePath);
                    CustomXmlSettingsProvider.SetReadOnly(ThemeSettings.Default, true);
                    ThemeSettings.Default.Reload();
                    SignConfig.restrictions = ThemeSettings.Default.signConfigRestrictions;
                    FirmaConfiguration.restrictions = ThemeSettings.Default.firmaConfigRestrictions;
                    themeLoaded = true;
                }
                bool newTheme = fc.themeCode != Principal.idThemeProduct;
                RestrictionType level = newTheme ? RestrictionType.THEME_RESTRICTION : RestrictionType.ARCHIVE_RESTRICTION;
                SignConfig.SetupRestrictions(config.signConfig, level);
                FirmaConfiguration.SetupRestrictions(fc, level);
                if (newTheme)
                {
                    fc.themeCode = Principal.idThemeProduct;
                    saveConfig();
                }
            }
            catch (Exception e)
            {
                PluginConnect.Log(e.Message);
            }
        }

        private void saveConfig()
        {
            Settings.Default.Configuration = config;
            Settings.Default.FirmaConfiguration = fc;
            Settings.Default.Save();
        }

        /// <summary>
        /// Opens the configuration dialog; the PDF position is placed on the first PDF of the list.
        /// </summary>
        private void openConfigurator()
        {
            if (running) return;
            loadConfig();
            string firstPdf = null;
            foreach (FileData fd in files)
            {
                if (API_Firma.Utils.isPdfFile(fd.IO.fileIn, false)) { firstPdf = fd.IO.fileIn; break; }
            }
            Configurator conf = new Configurator();
            conf.setFirstPDFFile(firstPdf);
            config.signConfig.certConfig.mgr = Principal.manageCert;
            conf.InitValues("selCert", config.signConfig, SignConfig.getDefaultInstance(), fc, FirmaConfiguration.getDefaultInstance());
            if (conf.ShowDialog(reference) != DialogResult.OK) return;
            config.signConfig = conf.SC_FutureConfig;
            fc = conf.FC_FutureConfig;
            Principal.manageCert = config.signConfig.certConfig.mgr;
            saveConfig();
            showCert();
        }
        #endregion

        #region Certificado
        private StoreManager newStore()
        {
            StoreManager store = new StoreManager(Principal.pkcs11Control);
            store.LogReg = new API_Firma.LogReg(PluginConnect.Log);
            store.extraStore = Principal.globalCertStores;
            return store;
        }

        /// <summary>
        /// The user chooses the certificate from the stores and tokens; once checked as the
        /// restrictions say, it is kept as the one to sign with, also in later sessions.
        /// </summary>
        public StoreManager.SelResult selectCertificate()
        {
            loadConfig();
            StoreManager store = newStore();
            StoreManager.SelResult res = Principal.helper.SelCertificate(store, false, reference, config.signConfig, fc);
            if (res == StoreManager.SelResult.OK)
            {
                Principal.manageCert = store.mgr;
                fc.infoCert = StoreManager.preloadInfo.GetInstanceFromCertKey(store.mgr.GetCertificateWithKey());
                saveConfig();
            }
            showCert();
            return res;
        }

        /// <summary>
        /// Loads the certificate remembered in the configuration (checked online and against the
        /// restrictions when checkOnStart says so); without it the user chooses one.
        /// </summary>
        private StoreManager.SelResult loadCertificate(SignConfig sc)
        {
            Principal.manageCert = Principal.helper.preLoadCert(fc, reference, fc.checkOnStart);
            if (Principal.manageCert == null) return selectCertificate();
            if (fc.checkOnStart)
            {
                StoreManager store = newStore();
                store.mgr = Principal.manageCert;
                StoreManager.SelResult res = Principal.helper.SelCertificate(store, true, reference, sc, fc);
                if (res != StoreManager.SelResult.OK) Principal.manageCert = null;
                return res;
            }
            return StoreManager.SelResult.OK;
        }

        private void viewCertificate()
        {
            loadConfig();
            if (Principal.manageCert == null) Principal.manageCert = Principal.helper.preLoadCert(fc, reference, false);
            showCert();
            if (Principal.manageCert == null)
            {
                MessageBox.Show(reference, info("noPreSel"), info("adv"));
                return;
            }
            MessageBox.Show(reference, Principal.helper.obtainCertSel().ToString(true), Lang.getString("Certificate"));
        }

        private void showCert()
        {
            if (Principal.manageCert != null) textCert.Text = Principal.helper.getCertName();
            else if (fc.infoCert != null) textCert.Text = Lang.getString(fc.infoCert.getSName());
            else textCert.Text = info("noPreSel");
        }

        /// <summary>
        /// Text for a failed selection; the result names its info string, except the exceptions.
        /// </summary>
        private static string certMessage(StoreManager.SelResult res)
        {
            switch (res)
            {
                case StoreManager.SelResult.CryptoEXC: return info("cryptoFailure");
                case StoreManager.SelResult.EXC: return info("EXCCert");
                default: return info(res.ToString());
            }
        }
        #endregion

        #region Proceso
        /// <summary>
        /// Signs or timestamps every file of the list on a background worker and returns at once.
        /// In sign mode the certificate is loaded first; without one every row shows why, and
        /// nothing is signed.
        /// </summary>
        public void startProcess()
        {
            if (running) return;
            if (files.Count == 0)
            {
                MessageBox.Show(reference, info("selFiles"), info("adv"));
                return;
            }
            loadConfig();
            SignConfig sc = config.signConfig.Clone();
            bool firma = Principal.ModoOperacion == Principal.modeOper.modeFirma;
            if (firma)
            {
                StoreManager.SelResult res = loadCertificate(sc);
                if (res != StoreManager.SelResult.OK)
                {
                    foreach (FileData fd in files) fd.change_status(status.ERROR, certMessage(res));
                    return;
                }
                sc.certConfig.mgr = Principal.manageCert;
            }
            sc.type = firma ? OperationType.Signature : OperationType.TimeStamp;
            sc.usePDFIfAvailable = firma ? fc.usePDF_Sign_ByDefault : fc.usePDF_TS_ByDefault;
            sc.try_XMLFacturaE = fc.useFacturaE_Sign_XML;
            sc.timeStampConfig.server = toSignTSA(fc.TSAServers.TsaActive);
            sc.genericConfig.xsVersion = Principal.xsVersion;
            sc.LogReg = new API_Firma.LogReg(PluginConnect.Log);
            // One transaction for the whole list: its date, time and id go into the output names.
            sc.genericConfig.modoDeSalida.initializeTrans(firma ? Principal.manageCert.GetCertificate() : null);
            FileDataIO.setOutputFolder(sc.genericConfig.PathCarpetaSalida);
            foreach (FileData fd in files) fd.change_status(status.START);
            runConfig = sc;
            running = true;
            enableWork(false);
            new MyBackgroundWorker2(signFiles, endFiles).Run();
        }

        /// <summary>
        /// Runs on the worker. Each state the signature reports reaches its row on the UI thread,
        /// and the worker waits until it is shown.
        /// </summary>
        private void signFiles(MyBackgroundWorker2 my)
        {
            Sign sign = new Sign();
            sign.SetOperations(Principal.pkcs11Control);
            foreach (FileData fd in files)
            {
                FileData row = fd;
                runConfig.notifyCallback = delegate(string path, status st, string errorDetail)
                {
                    my.NotifyLock(new PluginBase.Delegates.Proc<status, string>(row.change_status), st, errorDetail);
                };
                runConfig.change_status(row.IO.fileIn, status.SIGNING);
                try
                {
                    sign.DoSign(runConfig, new DataToSign(row.IO.fileIn));
                }
                catch (Exception e)
                {
                    PluginConnect.Log(e.Message);
                    runConfig.change_status(row.IO.fileIn, status.ERROR, e.Message);
                }
            }
            // There is no log to close when no file got that far.
            try { sign.CloseLog(); } catch { }
        }

        private void endFiles(MyBackgroundWorker2 my)
        {
            running = false;
            enableWork(true);
        }

        private void enableWork(bool enable)
        {
            butAddFiles.Enabled = butRemoveFile.Enabled = butClearList.Enabled = butStart.Enabled = butSelCert.Enabled = enable;
            addFilesMenu.Enabled = removeFileMenu.Enabled = clearListMenu.Enabled = startMenu.Enabled = selCertMenu.Enabled = configMenu.Enabled = enable;
        }

        /// <summary>
        /// The signing API takes its own kind of TSA entry; null stays null.
        /// </summary>
        private static API_Firma.TSAServerData toSignTSA(TSAServerData tsa)
        {
            if (tsa == null) return null;
            return new API_Firma.TSAServerData(tsa.Nombre, tsa.Url, tsa.Usuario, tsa.Password, tsa.Autenticado, tsa.DeSistema, true, tsa.PolicyId, tsa.tsaHashAlg.ToString(), tsa.Preemptive, tsa.IncludeNonce);
        }

        /// <summary>
        /// Opens the output folder of the last run (or of the configuration) in the file manager;
        /// "." is the folder of the files, when they share one. Without a file manager nothing
        /// opens.
        /// </summary>
        private void openOutputFolder()
        {
            string folder = FileDataIO.outputFolder;
            if (folder == null)
            {
                loadConfig();
                folder = config.signConfig.genericConfig.PathCarpetaSalida;
            }
            if (folder == ".")
            {
                ArrayList dirs = FileData.getAllDirs(files);
                if (dirs.Count != 1)
                {
                    MessageBox.Show(reference, info("noSameDirFiles"), info("adv"));
                    return;
                }
                folder = (string)dirs[0];
            }
            try
            {
                System.Diagnostics.Process.Start(folder);
            }
            catch (Exception e)
            {
                PluginConnect.Log(e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Text of the info resources; the key itself when the plugin has not loaded them.
        /// </summary>
        private static string info(string key)
        {
            return Principal.resmgr != null ? Principal.resmgr.GetString(key) : key;
        }

        private void butAddFiles_Click(object sender, EventArgs e) { selectFiles(); }
        private void butRemoveFile_Click(object sender, EventArgs e) { removeSelectedFiles(); }
        private void butClearList_Click(object sender, EventArgs e) { clearFiles(); }
        private void butStart_Click(object sender, EventArgs e) { startProcess(); }
        private void butOutputFolder_Click(object sender, EventArgs e) { openOutputFolder(); }
        private void butVerCert_Click(object sender, EventArgs e) { viewCertificate(); }
        private void configMenu_Click(object sender, EventArgs e) { openConfigurator(); }
        private void exitMenu_Click(object sender, EventArgs e) { Principal.Close(); }

        private void butSelCert_Click(object sender, EventArgs e)
        {
            StoreManager.SelResult res = selectCertificate();
            // A cancelled choice needs no message.
            if (res != StoreManager.SelResult.OK && res != StoreManager.SelResult.NoCertSel)
                MessageBox.Show(reference, certMessage(res), info("adv"));
        }
    }
}
