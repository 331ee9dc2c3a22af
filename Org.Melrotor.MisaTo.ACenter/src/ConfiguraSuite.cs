/*
 * Holds the editing panels of the global configuration. InitializeComponent builds one tab page
 * per section and wires each control's change event to a handler that writes the matching field of
 * gc_temp and then calls changed(). Each static init method casts its argument to ConfiguraSuite
 * and fills one section's controls from gc_temp with the loading flag set, so the change events
 * raised while filling never reach enableApply. The library buttons open Pk11LibEdit dialogs owned
 * by me and then rebuild the list, and gc_default supplies the log path whenever the edited one is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.PKCS11_proxy;

namespace Org.Melrotor.MisaTo.ACenter
{
    /// <summary>
    /// The panels of the global Configurator. Each tab page is keyed by the id of its tree node;
    /// the Configurator moves the page's controls into its own view, so this form is never shown.
    /// The panels edit gc_temp and call enableApply on every change.
    /// </summary>
    public class ConfiguraSuite : Form
    {
        private GlobalConfig gc_temp;
        private GlobalConfig gc_default;
        /// <summary>
        /// Called through changed() after each user edit; it may be null, and then edits are stored
        /// without any notice.
        /// </summary>
        private PluginBase.Delegates.Proc enableApply;
        /// <summary>
        /// Owner window for the library and log-file dialogs.
        /// </summary>
        private Form me;

        internal TabControl tabContainer;

        private ComboBox startPage;
        private ComboBox langBox;
        private CheckBox enableP11;
        private ListBox libList;
        private Button addLib, editLib, delLib;
        private RadioButton proxyDirect, proxyDefault, proxyCustom;
        private TextBox proxyHost, proxyPort, proxyUser, proxyPass;
        private CheckBox proxyAuth;
        private CheckBox enableLog;
        private TextBox logPath;
        private Button logSearch, logDefault;
        private CheckBox enableUpdates;

        /// <summary>
        /// True while an init method fills controls; the proxy, log, update and P11 handlers return
        /// at once, and changed() skips enableApply.
        /// </summary>
        private bool loading = false;

        public ConfiguraSuite(Form me, GlobalConfig gc, GlobalConfig gc_def, PluginBase.Delegates.Proc enableApply)
        {
            this.me = me;
            this.gc_temp = gc;
            this.gc_default = gc_def;
            this.enableApply = enableApply;
            this.InitializeComponent();
            // Must follow InitializeComponent, since it translates the texts of controls that
            // already exist.
            Lang.changeFormLang(this);
        }

        private void changed()
        {
            if (!loading && enableApply != null) enableApply();
        }

        #region Startup
        internal static void initInitRoot(object myRef)
        {
            ConfiguraSuite c = (ConfiguraSuite)myRef;
            c.loading = true;
            c.startPage.Items.Clear();
            if (Program.suite != null)
            {
                // With no main suite the list stays empty and no start page can be chosen.
                foreach (ComboBoxItem item in Program.suite.getPageItems()) c.startPage.Items.Add(item);
            }
            foreach (ComboBoxItem item in c.startPage.Items)
            {
                // Without a break the last match wins; if no item matches defaultPlugin, nothing
                // is selected and gc_temp keeps its value.
                if (item.getObject<string>() == c.gc_temp.defaultPlugin) c.startPage.SelectedItem = item;
            }
            c.loading = false;
        }

        private void startPage_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBoxItem item = startPage.SelectedItem as ComboBoxItem;
            if (item == null) return;
            // While loading, this still writes the value just matched back into gc_temp, but
            // changed() does not report it.
            gc_temp.defaultPlugin = item.getObject<string>();
            changed();
        }
        #endregion

        #region Language
        internal static void initLangRoot(object myRef)
        {
            ConfiguraSuite c = (ConfiguraSuite)myRef;
            c.loading = true;
            c.langBox.Items.Clear();
            c.langBox.Items.Add(new ComboBoxItem(Lang.getString("Automatic"), "auto"));
            c.langBox.Items.Add(new ComboBoxItem("Español", "es"));
            c.langBox.Items.Add(new ComboBoxItem("English", "en"));
            // Comparison is lowercase: a stored "EN" selects the "en" item, and a null or empty
            // value selects "auto".
            string current = Utils.isEmpty(c.gc_temp.language) ? "auto" : c.gc_temp.language.ToLower();
            ComboBoxItem sel = null;
            foreach (ComboBoxItem item in c.langBox.Items)
            {
                // No break here either, so the last item with that code is the one selected.
                if (item.getObject<string>() == current) sel = item;
            }
            // A language given on the command line that is not in the list is shown as it is.
            if (sel == null)
            {
                sel = new ComboBoxItem(current, current);
                c.langBox.Items.Add(sel);
            }
            c.langBox.SelectedItem = sel;
            c.loading = false;
        }

        private void langBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBoxItem item = langBox.SelectedItem as ComboBoxItem;
            if (item == null) return;
            gc_temp.language = item.getObject<string>();
            changed();
        }
        #endregion

        #region PKCS11
        internal static void initPk11Root(object myRef)
        {
            ConfiguraSuite c = (ConfiguraSuite)myRef;
            c.loading = true;
            c.enableP11.Checked = c.gc_temp.enabledP11;
            c.fillLibs();
            c.loading = false;
        }

        private void fillLibs()
        {
            libList.Items.Clear();
            foreach (PKCS11Library lib in gc_temp.libreriasP11)
            {
                libList.Items.Add(new ComboBoxItem(lib.Nombre + "  (" + lib.Ruta + ")", lib));
            }
            bool any = libList.Items.Count > 0;
            // Selecting the first entry keeps Edit and Remove meaningful; with an empty list both
            // are disabled.
            if (any) libList.SelectedIndex = 0;
            editLib.Enabled = delLib.Enabled = any;
        }

        /// <summary>
        /// The names already taken, less the one being edited.
        /// </summary>
        private List<string> takenNames(PKCS11Library except)
        {
            List<string> names = new List<string>();
            foreach (PKCS11Library lib in gc_temp.libreriasP11)
            {
                // Compares against the entry being edited so that it can keep its own name; a null
                // argument excludes nothing.
                if (lib != except) names.Add(lib.Nombre);
            }
            return names;
        }

        private void addLib_Click(object sender, EventArgs e)
        {
            using (Pk11LibEdit edit = new Pk11LibEdit(takenNames(null)))
            {
                // A cancelled dialog leaves gc_temp untouched and raises no change.
                if (edit.ShowDialog(me) != DialogResult.OK) return;
                gc_temp.libreriasP11.Add(edit.getConfiguredLibrary());
            }
            fillLibs();
            changed();
        }

        private void editLib_Click(object sender, EventArgs e)
        {
            ComboBoxItem item = libList.SelectedItem as ComboBoxItem;
            if (item == null) return;
            PKCS11Library lib = item.getObject<PKCS11Library>();
            using (Pk11LibEdit edit = new Pk11LibEdit(lib, takenNames(lib)))
            {
                if (edit.ShowDialog(me) != DialogResult.OK) return;
                // Written at the edited entry's position, so the order of the libraries is kept.
                gc_temp.libreriasP11[gc_temp.libreriasP11.IndexOf(lib)] = edit.getConfiguredLibrary();
            }
            fillLibs();
            changed();
        }

        private void delLib_Click(object sender, EventArgs e)
        {
            ComboBoxItem item = libList.SelectedItem as ComboBoxItem;
            if (item == null) return;
            // The list item carries the library object itself, so the entry is removed from
            // gc_temp by that object.
            gc_temp.libreriasP11.Remove(item.getObject<PKCS11Library>());
            fillLibs();
            changed();
        }
        #endregion

        #region Proxy
        internal static void initProxyAdv(object myRef)
        {
            ConfiguraSuite c = (ConfiguraSuite)myRef;
            c.loading = true;
            // proxy_Changed dereferences connectionConfig without a check, so this init must have
            // run before it.
            if (c.gc_temp.connectionConfig == null) c.gc_temp.connectionConfig = new ConnectionConfig();
            ConnectionConfig cc = c.gc_temp.connectionConfig;
            c.proxyDirect.Checked = cc.mode == ConnectionConfig.modeType.DIRECT_CONNECTION;
            c.proxyDefault.Checked = cc.mode == ConnectionConfig.modeType.DEFAULT_PROXY;
            c.proxyCustom.Checked = cc.mode == ConnectionConfig.modeType.CUSTOM_PROXY;
            c.proxyHost.Text = cc.host;
            // A port of zero or below shows as an empty box.
            c.proxyPort.Text = cc.port > 0 ? cc.port.ToString() : "";
            c.proxyAuth.Checked = cc.withAuth;
            c.proxyUser.Text = cc.user;
            c.proxyPass.Text = cc.password;
            // Runs before loading is cleared, so the fields already match the stored mode when the
            // page first appears.
            c.enableProxyFields();
            c.loading = false;
        }

        private void enableProxyFields()
        {
            // Host, port and the authentication box are editable only for a custom proxy; user and
            // password also need authentication checked.
            proxyHost.Enabled = proxyPort.Enabled = proxyAuth.Enabled = proxyCustom.Checked;
            proxyUser.Enabled = proxyPass.Enabled = proxyCustom.Checked && proxyAuth.Checked;
        }

        private void proxy_Changed(object sender, EventArgs e)
        {
            // Every text box and radio button feeds this handler, so a radio switch, which raises
            // CheckedChanged on two buttons, rewrites the whole config twice.
            if (loading) return;
            ConnectionConfig cc = gc_temp.connectionConfig;
            // The custom button takes precedence over the system button; with neither checked the
            // mode is a direct connection.
            cc.mode = proxyCustom.Checked ? ConnectionConfig.modeType.CUSTOM_PROXY : proxyDefault.Checked ? ConnectionConfig.modeType.DEFAULT_PROXY : ConnectionConfig.modeType.DIRECT_CONNECTION;
            cc.host = proxyHost.Text;
            int port;
            // Text that does not parse becomes 0; for example "80a" is stored as 0 and shows as
            // empty on the next init.
            cc.port = Int32.TryParse(proxyPort.Text, out port) ? port : 0;
            cc.withAuth = proxyAuth.Checked;
            // With authentication off, the user and password are stored as null rather than kept.
            cc.user = proxyAuth.Checked ? proxyUser.Text : null;
            cc.password = proxyAuth.Checked ? proxyPass.Text : null;
            enableProxyFields();
            changed();
        }
        #endregion

        #region Log
        internal static void initLogAdv(object myRef)
        {
            ConfiguraSuite c = (ConfiguraSuite)myRef;
            c.loading = true;
            c.enableLog.Checked = c.gc_temp.enabledLOG;
            // A missing stored path shows the default path instead of an empty box.
            c.logPath.Text = Utils.isEmpty(c.gc_temp.PathLOG) ? c.gc_default.PathLOG : c.gc_temp.PathLOG;
            c.loading = false;
        }

        private void log_Changed(object sender, EventArgs e)
        {
            if (loading) return;
            gc_temp.enabledLOG = enableLog.Checked;
            // An empty path means the default log file.
            gc_temp.PathLOG = Utils.isEmpty(logPath.Text.Trim()) ? gc_default.PathLOG : logPath.Text.Trim();
            changed();
        }

        private void logSearch_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Title = Lang.getString("Select the log file");
            sfd.Filter = Lang.getString("Log files|*.log|All files|*.*");
            // No overwrite question appears when an existing log file is picked.
            sfd.OverwritePrompt = false;
            sfd.FileName = logPath.Text;
            if (sfd.ShowDialog(me) != DialogResult.OK) return;
            // Setting the text raises TextChanged, and log_Changed then stores the new path and
            // reports the change.
            logPath.Text = sfd.FileName;
        }

        private void logDefault_Click(object sender, EventArgs e)
        {
            // Like the search button, this updates gc_temp only through the TextChanged event of
            // logPath.
            logPath.Text = gc_default.PathLOG;
        }
        #endregion

        #region Updates
        internal static void initUpdateAdv(object myRef)
        {
            ConfiguraSuite c = (ConfiguraSuite)myRef;
            c.loading = true;
            c.enableUpdates.Checked = c.gc_temp.enabledUpdates;
            c.loading = false;
        }

        private void enableUpdates_CheckedChanged(object sender, EventArgs e)
        {
            if (loading) return;
            gc_temp.enabledUpdates = enableUpdates.Checked;
            changed();
        }
        #endregion

        /// <summary>
        /// The page's Name is the id through which the page is found; the bold title label sits at
        /// the top, and controls begin below y 46.
        /// </summary>
        private static TabPage page(TabControl tc, string id, string title)
        {
            TabPage p = new TabPage();
            p.Name = id;
            p.Size = new Size(483, 333);
            tc.TabPages.Add(p);
            Label l = new Label();
            l.Text = title;
            // The size is given in pixels, so the title keeps its height regardless of system DPI.
            l.Font = new Font("Microsoft Sans Serif", 14f, FontStyle.Bold, GraphicsUnit.Pixel);
            l.Location = new Point(12, 12);
            l.Size = new Size(460, 22);
            p.Controls.Add(l);
            return p;
        }

        /// <summary>
        /// A null text leaves the control's own text; the control is returned typed so it can be
        /// assigned to a field in one line.
        /// </summary>
        private static T add<T>(Control parent, T c, string text, int x, int y, int w, int h) where T : Control
        {
            if (text != null) c.Text = text;
            c.Location = new Point(x, y);
            c.Size = new Size(w, h);
            parent.Controls.Add(c);
            return c;
        }

        private void InitializeComponent()
        {
            this.tabContainer = new TabControl();
            this.SuspendLayout();
            this.tabContainer.Size = new Size(491, 359);

            TabPage p = page(tabContainer, "initRoot", "Startup Application");
            add(p, new Label(), "Page shown when the application starts:", 12, 50, 460, 18);
            startPage = add(p, new ComboBox(), null, 12, 72, 300, 21);
            startPage.DropDownStyle = ComboBoxStyle.DropDownList;
            startPage.SelectedIndexChanged += startPage_SelectedIndexChanged;

            p = page(tabContainer, "langRoot", "Application Language");
            add(p, new Label(), "Language of the application (applied on the next start):", 12, 50, 460, 18);
            langBox = add(p, new ComboBox(), null, 12, 72, 200, 21);
            langBox.DropDownStyle = ComboBoxStyle.DropDownList;
            langBox.SelectedIndexChanged += langBox_SelectedIndexChanged;

            p = page(tabContainer, "pk11Root", "PKCS11 library options");
            enableP11 = add(p, new CheckBox(), "Use the PKCS11 libraries", 12, 46, 400, 22);
            enableP11.CheckedChanged += (s, e) => { if (loading) return; gc_temp.enabledP11 = enableP11.Checked; changed(); };
            libList = add(p, new ListBox(), null, 12, 74, 360, 200);
            addLib = add(p, new Button(), "Add", 380, 74, 92, 27);
            addLib.Click += addLib_Click;
            editLib = add(p, new Button(), "Edit", 380, 107, 92, 27);
            editLib.Click += editLib_Click;
            delLib = add(p, new Button(), "Remove", 380, 140, 92, 27);
            delLib.Click += delLib_Click;

            p = page(tabContainer, "proxyAdv", "Proxy configuration");
            proxyDirect = add(p, new RadioButton(), "Direct connection", 12, 46, 400, 22);
            proxyDefault = add(p, new RadioButton(), "System proxy", 12, 70, 400, 22);
            proxyCustom = add(p, new RadioButton(), "Custom proxy", 12, 94, 400, 22);
            add(p, new Label(), "Host:", 32, 124, 60, 18);
            proxyHost = add(p, new TextBox(), null, 96, 121, 220, 20);
            add(p, new Label(), "Port:", 330, 124, 40, 18);
            proxyPort = add(p, new TextBox(), null, 372, 121, 60, 20);
            proxyAuth = add(p, new CheckBox(), "The proxy requires authentication", 32, 150, 400, 22);
            add(p, new Label(), "User:", 32, 180, 60, 18);
            proxyUser = add(p, new TextBox(), null, 96, 177, 220, 20);
            add(p, new Label(), "Password:", 32, 206, 60, 18);
            proxyPass = add(p, new TextBox(), null, 96, 203, 220, 20);
            proxyPass.UseSystemPasswordChar = true;
            foreach (Control c in new Control[] { proxyHost, proxyPort, proxyUser, proxyPass }) c.TextChanged += proxy_Changed;
            foreach (RadioButton r in new RadioButton[] { proxyDirect, proxyDefault, proxyCustom }) r.CheckedChanged += proxy_Changed;
            proxyAuth.CheckedChanged += proxy_Changed;

            p = page(tabContainer, "logAdv", "Log options");
            enableLog = add(p, new CheckBox(), "Write the application log", 12, 46, 400, 22);
            enableLog.CheckedChanged += log_Changed;
            add(p, new Label(), "Log file:", 12, 78, 400, 18);
            logPath = add(p, new TextBox(), null, 12, 98, 360, 20);
            logPath.TextChanged += log_Changed;
            logSearch = add(p, new Button(), "Search", 380, 96, 92, 24);
            logSearch.Click += logSearch_Click;
            logDefault = add(p, new Button(), "Default", 380, 126, 92, 24);
            logDefault.Click += logDefault_Click;

            p = page(tabContainer, "updateAdv", "Update options");
            enableUpdates = add(p, new CheckBox(), "Look for updates when the application starts", 12, 46, 440, 22);
            enableUpdates.CheckedChanged += enableUpdates_CheckedChanged;

            this.Controls.Add(this.tabContainer);
            this.Name = "ConfiguraSuite";
            this.ResumeLayout(false);
        }
    }
}
