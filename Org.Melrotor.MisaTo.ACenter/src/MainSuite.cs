using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.PluginBase;
using Org.Melrotor.MisaTo.PluginBase.Delegates;

namespace Org.Melrotor.MisaTo.ACenter
{
    /// <summary>
    /// Main window of the suite: one button per page the plug-ins offer, ordered by priority; a
    /// click shows that plug-in's panel and menu. Below the buttons, the global Configurator.
    /// </summary>
    public class MainSuite : Form
    {
        /// <summary>
        /// A page is one button: the plug-in behind it and the name its button opens.
        /// </summary>
        private class Page
        {
            public Org.Melrotor.MisaTo.PluginBase.PluginConnect plugin;
            public string name;
            public ButtonInfo info;
        }

        private List<Page> pages = new List<Page>();
        private Page active = null;
        private Dictionary<string, string> labels = new Dictionary<string, string>();
        private string titleSuffix = "";

        private Panel leftPanel;
        private FlowLayoutPanel buttonsPanel;
        private Button configButton;
        private Panel headerPanel;
        private Label titleLabel;
        private Panel pluginHost;
        private Panel newsHost;

        public MainSuite()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs once the culture is set: the texts of the window follow the language.
        /// </summary>
        public void initialize()
        {
            Lang.changeFormLang(this);
            this.Text = Lang.getString("MisaTo");
            this.titleLabel.Text = this.Text;
        }

        /// <summary>
        /// Given to the plug-ins as "updateLabel": a plug-in changes the title shown for one of
        /// its pages. It may be called from any thread.
        /// </summary>
        public void refreshLabel(string pluginName, string text)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Proc<string, string>(refreshLabel), pluginName, text);
                return;
            }
            labels[pluginName] = text;
            if (active != null && active.name == pluginName)
            {
                showTitle(active);
            }
        }

        /// <summary>
        /// Builds the buttons of the loaded plug-ins: getButton, then the ones of
        /// "getExtraButtons"; equal priorities keep the load order.
        /// </summary>
        public void setup()
        {
            List<Page> found = new List<Page>();
            foreach (KeyValuePair<string, Org.Melrotor.MisaTo.PluginBase.PluginConnect.PluginInfo> kv in Program.plugins)
            {
                Org.Melrotor.MisaTo.PluginBase.PluginConnect plugin = kv.Value.plugin;
                try
                {
                    List<ButtonInfo> infos = new List<ButtonInfo>();
                    ButtonInfo bi = plugin.getButton();
                    if (bi != null) infos.Add(bi);
                    PluginBase.Delegates.Func<List<ButtonInfo>> extra = plugin.getProperty("getExtraButtons") as PluginBase.Delegates.Func<List<ButtonInfo>>;
                    List<ButtonInfo> more = extra != null ? extra() : null;
                    if (more != null) infos.AddRange(more);
                    foreach (ButtonInfo info in infos)
                    {
                        if (info.button == null) continue;
                        found.Add(new Page { plugin = plugin, info = info, name = info.pluginName ?? plugin.getPluginName() });
                    }
                }
                catch (Exception e)
                {
                    LogReg.Log(DateTime.Now.ToString() + " : " + kv.Key + " : " + e.Message);
                }
            }
            // Stable: List.Sort is not.
            for (int i = 1; i < found.Count; i++)
            {
                Page p = found[i];
                int j = i - 1;
                while (j >= 0 && found[j].info.priority > p.info.priority) { found[j + 1] = found[j]; j--; }
                found[j + 1] = p;
            }
            pages = found;
            buttonsPanel.SuspendLayout();
            buttonsPanel.Controls.Clear();
            foreach (Page p in pages)
            {
                Page page = p;
                p.info.button.Margin = new Padding(3, 3, 3, 0);
                p.info.button.Click += (s, e) => showPage(page);
                buttonsPanel.Controls.Add(p.info.button);
            }
            buttonsPanel.ResumeLayout(true);
        }

        /// <summary>
        /// Pages offered as start page in the Configurator: title and name.
        /// </summary>
        internal List<ComboBoxItem> getPageItems()
        {
            List<ComboBoxItem> items = new List<ComboBoxItem>();
            foreach (Page p in pages)
            {
                items.Add(new ComboBoxItem(getTitle(p), p.name));
            }
            return items;
        }

        /// <summary>
        /// A theme's news show below the plug-in's panel.
        /// </summary>
        public void startNews()
        {
            if (!Program.themeActive || Program.pluginThemeDefNews == null) return;
            PanelPersonalizado news = new PanelPersonalizado(Program.pluginThemeDefNews, Program.themeUrl, Program.themeImage);
            news.Dock = DockStyle.Fill;
            newsHost.Controls.Add(news);
            newsHost.Visible = true;
        }

        /// <summary>
        /// The configuration lives beside the exe; updates are left to whoever copies the folder.
        /// </summary>
        public void activePortableMode()
        {
            titleSuffix = " - " + Lang.getString("Portable");
            this.Text = this.Text + titleSuffix;
        }

        /// <summary>
        /// Once the window shows, asks whether to update now; on yes the updater (Actualizador.exe,
        /// beside the suite) starts for the suite and for each updatable plug-in, and the suite
        /// closes so they can be replaced.
        /// </summary>
        public void trySlientUpdate()
        {
            string updater = getUpdaterPath();
            if (!File.Exists(updater)) return;
            EventHandler onShown = null;
            onShown = (s, e) =>
            {
                this.Shown -= onShown;
                using (RequestUpdate ru = new RequestUpdate())
                {
                    ru.ShowDialog(this);
                    if (!ru.readyForClose) return;
                }
                if (startUpdater(updater)) this.Close();
            };
            this.Shown += onShown;
        }

        internal static string getUpdaterPath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Actualizador.exe");
        }

        /// <summary>
        /// The updater's command line: the product code, the proxy to use and the values of the
        /// ${VAR} in the installer's parameters (VERSION, and UNINSTALL for a plug-in).
        /// </summary>
        private bool startUpdater(string updater)
        {
            string proxy = Connection.defaultConnectionConfig.SerializeAsString();
            List<string> args = new List<string>();
            args.Add(Program.misato_code + " " + proxy + " \"VERSION=" + Assembly.GetExecutingAssembly().GetName().Version + "\"");
            foreach (KeyValuePair<string, Org.Melrotor.MisaTo.PluginBase.PluginConnect.PluginInfo> kv in Program.upgrade_plugins)
            {
                string uninstall;
                kv.Value.data.TryGetValue("uninstallCode", out uninstall);
                args.Add(kv.Key + " " + proxy + " \"VERSION=" + kv.Value.version + "\" \"UNINSTALL=" + uninstall + "\"");
            }
            bool started = false;
            foreach (string arg in args)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(updater, arg) { UseShellExecute = false });
                    started = true;
                }
                catch (Exception e)
                {
                    LogReg.Log(DateTime.Now.ToString() + " : " + e.Message);
                }
            }
            return started;
        }

        /// <summary>
        /// Opens the start page of the configuration, or the first one when that plug-in is
        /// missing.
        /// </summary>
        public void startDefaultPlugin()
        {
            if (pages.Count == 0) return;
            Page start = pages[0];
            foreach (Page p in pages)
            {
                if (p.name == Program.settings.gconfig.defaultPlugin)
                {
                    start = p;
                    break;
                }
            }
            // The page docks into pluginHost, which gets its size only when the window is laid out;
            // under Mono, anchored controls first laid out in the default 200x100 host stay misplaced.
            this.PerformLayout();
            showPage(start);
        }

        /// <summary>
        /// A plug-in busy with work (isLocked) keeps its page.
        /// </summary>
        private void showPage(Page p)
        {
            if (active != null && active != p)
            {
                PluginBase.Delegates.Func<bool> isLocked = active.plugin.getProperty("isLocked") as PluginBase.Delegates.Func<bool>;
                if (isLocked != null && isLocked()) return;
            }
            Proc<string> beforeShow = p.plugin.getProperty("beforeShow") as Proc<string>;
            if (beforeShow != null) beforeShow(p.name);

            Control main = p.plugin.getMainForm(this);
            Control menu = p.plugin.getMenu();
            pluginHost.SuspendLayout();
            pluginHost.Controls.Clear();
            if (main != null)
            {
                if (main is Form) { ((Form)main).TopLevel = false; ((Form)main).FormBorderStyle = FormBorderStyle.None; }
                main.Dock = DockStyle.Fill;
                pluginHost.Controls.Add(main);
                main.Visible = true;
            }
            if (menu != null)
            {
                menu.Dock = DockStyle.Top;
                pluginHost.Controls.Add(menu);
                menu.Visible = true;
            }
            pluginHost.ResumeLayout(true);
            active = p;
            showTitle(p);
        }

        private string getTitle(Page p)
        {
            string title = null;
            if (labels.ContainsKey(p.name)) return labels[p.name];
            PluginBase.Delegates.Func<string, string> alt = p.plugin.getProperty("getAltTitle") as PluginBase.Delegates.Func<string, string>;
            if (alt != null) title = alt(p.name);
            return title ?? p.plugin.getTitle();
        }

        private void showTitle(Page p)
        {
            string title = getTitle(p);
            titleLabel.Text = title;
            this.Text = Lang.getString("MisaTo") + " - " + title + titleSuffix;
        }

        /// <summary>
        /// The Configurator edits a copy; on OK the new options are saved and applied: log,
        /// proxy and PKCS#11 libraries at once, the language on the next start.
        /// </summary>
        private void configButton_Click(object sender, EventArgs e)
        {
            GlobalConfig future;
            using (Configurator conf = new Configurator())
            {
                conf.InitValues("initRoot", Program.settings.gconfig, GlobalConfig.getDefaultInstance());
                if (conf.ShowDialog(this) != DialogResult.OK) return;
                future = conf.GC_FutureConfig;
            }
            GlobalConfig old = Program.settings.gconfig;
            // LogReg compares with the path still in use, so it switches files before gconfig
            // changes.
            LogReg.path = future.PathLOG;
            LogReg.active = future.enabledLOG;
            Program.settings.gconfig = future;
            Program.settings.Save();
            Utils.setupConnectionConfig();
            Program.pkcs11Control.resetModules();
            Program.pkcs11Control.LoadConfigModules(future.enabledP11 ? future.libreriasP11 : null);
            if (Program.plugins.ContainsKey("sign"))
            {
                Program.plugins["sign"].plugin.setProperty("setPKCS11", Program.pkcs11Control);
            }
            if (old.language != future.language)
            {
                MessageBox.Show(this, Lang.getString("The new language will be used the next time the application starts."), Lang.getString("MisaTo"), MessageBoxButtons.OK);
            }
        }

        private void InitializeComponent()
        {
            this.leftPanel = new Panel();
            this.buttonsPanel = new FlowLayoutPanel();
            this.configButton = new Button();
            this.headerPanel = new Panel();
            this.titleLabel = new Label();
            this.pluginHost = new Panel();
            this.newsHost = new Panel();
            this.SuspendLayout();

            this.buttonsPanel.Dock = DockStyle.Fill;
            this.buttonsPanel.FlowDirection = FlowDirection.TopDown;
            this.buttonsPanel.WrapContents = false;
            this.buttonsPanel.AutoScroll = true;
            this.buttonsPanel.Padding = new Padding(0, 8, 0, 0);

            this.configButton.Dock = DockStyle.Bottom;
            this.configButton.Size = new Size(205, 40);
            this.configButton.Text = "Global configuration";
            this.configButton.UseVisualStyleBackColor = true;
            this.configButton.Click += this.configButton_Click;

            this.leftPanel.BackColor = Color.FromArgb(255, 220, 220, 220);
            this.leftPanel.Dock = DockStyle.Left;
            this.leftPanel.Size = new Size(210, 600);
            this.leftPanel.Controls.Add(this.buttonsPanel);
            this.leftPanel.Controls.Add(this.configButton);

            this.titleLabel.Dock = DockStyle.Fill;
            this.titleLabel.Font = new Font("Trebuchet MS", 18f, FontStyle.Bold, GraphicsUnit.Pixel);
            this.titleLabel.ForeColor = Color.White;
            this.titleLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.titleLabel.Padding = new Padding(12, 0, 0, 0);

            this.headerPanel.BackColor = Color.FromArgb(255, 9, 90, 187);
            this.headerPanel.Dock = DockStyle.Top;
            this.headerPanel.Size = new Size(650, 46);
            this.headerPanel.Controls.Add(this.titleLabel);

            this.newsHost.Dock = DockStyle.Bottom;
            this.newsHost.Size = new Size(650, 136);
            this.newsHost.Visible = false;

            this.pluginHost.Dock = DockStyle.Fill;
            this.pluginHost.BackColor = Color.FromArgb(255, 240, 240, 240);

            this.ClientSize = new Size(860, 600);
            this.Controls.Add(this.pluginHost);
            this.Controls.Add(this.newsHost);
            this.Controls.Add(this.headerPanel);
            this.Controls.Add(this.leftPanel);
            this.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.Name = "MainSuite";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MisaTo";
            this.ResumeLayout(false);
        }
    }
}
