/*
 * Adapts the signing module to the host's plugin contract. The host creates instances through
 * getInstance and hands over its main window in initializePlugin. It then fetches the work panel,
 * the menu, the buttons and the title, and trades further services by name through getProperty and
 * setProperty. Most values pushed through setProperty land in Principal's static fields, where the
 * rest of the module reads them. Every instance shares one MainControl, built lazily from the
 * window of whichever instance first asks for it. Button images start as embedded resources and
 * are replaced by files under the main path once that path is known.
 */
using Org.Melrotor.MisaTo.PluginBase;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Graphic;
using Org.Melrotor.MisaTo.PluginBase.Delegates;
using System.Drawing;
using Org.Melrotor.MisaTo.PKCS11_proxy;

namespace Org.Melrotor.MisaTo.Firma
{
    public class PluginConnect : Org.Melrotor.MisaTo.PluginBase.PluginConnect
    {
        /// <summary>
        /// Static, so every PluginConnect instance, including each new one from getInstance, works
        /// on the same MainControl.
        /// </summary>
        private static MainControl singleForm = null;
        private Form reference;
        public static Org.Melrotor.MisaTo.PluginBase.Delegates.Proc<string, string> funcionLabel = null;
        /// <summary>
        /// Kept so that tryLoadButton can swap in image files when setMainPath arrives; stays null
        /// until getButton runs.
        /// </summary>
        private MyButton mbutSign = null; //don't remove!
        /// <summary>
        /// Set by getExtraButtons for the timestamp button, for the same reason.
        /// </summary>
        private MyButton mbutTs = null; //don't remove!
        /// <summary>
        /// The first call builds the control with the window stored by initializePlugin, so it must
        /// come after that call; if no window has been stored yet, the shared form is built with
        /// null.
        /// </summary>
        private MainControl getForm()
        {
            if (singleForm == null) { singleForm = new MainControl(this.reference); }
            return singleForm;
        }

        public static Org.Melrotor.MisaTo.PluginBase.PluginConnect getInstance() {
            return new PluginConnect();
        }
        public override void initializePlugin(Control reference)
        {
            // The cast throws InvalidCastException when the host passes a control that is not a
            // Form.
            this.reference = (Form)reference;
            // A resource manager that is already set is kept; one is created only while none
            // exists.
            Principal.resmgr = Principal.resmgr ?? new System.Resources.ResourceManager("Org.Melrotor.MisaTo.Firma.Resources.info", System.Reflection.Assembly.GetExecutingAssembly());
        }

        public override Control getMainForm(Form f)
        {
            return getForm().panelWork;
        }

        public override ButtonInfo getButton()
        {
            ButtonInfo pIB = new ButtonInfo();
            MyButton mbut = new MyButton();
            // A thread culture whose two-letter name is es picks the Spanish images, and any other
            // picks the English ones; the second and third images share one picture.
            if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString().Equals("es"))
            { mbut.BackgroundImage = Firma.Properties.Resources.firmar3; mbut.BackgroundImage2 = Firma.Properties.Resources.firmar2; mbut.BackgroundImage3 = Firma.Properties.Resources.firmar2; mbut.BackgroundImage4 = Firma.Properties.Resources.firmar1; }
            else { mbut.BackgroundImage = Firma.Properties.Resources.sign3; mbut.BackgroundImage2 = Firma.Properties.Resources.sign2; mbut.BackgroundImage3 = Firma.Properties.Resources.sign2; mbut.BackgroundImage4 = Firma.Properties.Resources.sign1; }
            mbutSign = mbut;
            pIB.button = mbut;
            pIB.button.Size = new System.Drawing.Size(199, 50);
            pIB.button.Text = getPluginName();
            pIB.priority = 1;
            return pIB;
        }

        public override Control getMenu()
        {
            return getForm().menuStrip1;
        }

        public override string getTitle()
        {
            return Lang.getString("SIGN");
        }

        public override string getPluginName() {
            return "sign";
        }
        delegate void migrateV1del(string property, object data);
        /// <summary>
        /// Hands the host delegates by name. Because beforeShow and isLocked are bound to the
        /// shared MainControl, asking for either one creates it. An unknown name yields null.
        /// </summary>
        public override object getProperty(string propertyName)
        {
            switch (propertyName)
            {
                case "migrateV1":
                    return (migrateV1del)migrateV1;
                case "upgradeConfig":
                    return (Org.Melrotor.MisaTo.PluginBase.Delegates.Proc)upgradeConfig;
                case "beforeShow":
                    return (Org.Melrotor.MisaTo.PluginBase.Delegates.Proc<string>)getForm().beforeShow;
                case "isLocked":
                    return (Org.Melrotor.MisaTo.PluginBase.Delegates.Func<bool>)getForm().isLocked;
                case "getExtraButtons":
                    return (Org.Melrotor.MisaTo.PluginBase.Delegates.Func<List<ButtonInfo>>)getExtraButtons;
                case "getAltTitle":
                    return (Org.Melrotor.MisaTo.PluginBase.Delegates.Func<string,string>)getAltTitle;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gives localized titles for the two buttons: sign is the main button, and timestamp is
        /// the pluginName of the extra button. Any other name returns null.
        /// </summary>
        public string getAltTitle(string plugname)
        {
            switch (plugname)
            {
                case "sign":
                    return Lang.getString("SIGN");
                case "timestamp":
                    return Lang.getString("TIMESTAMP");
                default:
                    return null;
            }

        }

        public List<ButtonInfo> getExtraButtons()
        {
            ButtonInfo pIB = new ButtonInfo();
            MyButton mbut = new MyButton();
            if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString().Equals("es"))
            { mbut.BackgroundImage = Firma.Properties.Resources.sello3; mbut.BackgroundImage2 = Firma.Properties.Resources.sello2; mbut.BackgroundImage3 = Firma.Properties.Resources.sello2; mbut.BackgroundImage4 = Firma.Properties.Resources.sello1; }
            else { mbut.BackgroundImage = Firma.Properties.Resources.stamp3; mbut.BackgroundImage2 = Firma.Properties.Resources.stamp2; mbut.BackgroundImage3 = Firma.Properties.Resources.stamp2; mbut.BackgroundImage4 = Firma.Properties.Resources.stamp1; }
            mbutTs = mbut;
            pIB.button = mbut;
            pIB.button.Size = new System.Drawing.Size(199, 50);
            pIB.button.Text = "timestamp";
            // Priority 1.25 sits beside the main button's 1, and the pluginName timestamp is the
            // key getAltTitle answers for.
            pIB.priority = 1.25;
            pIB.pluginName = "timestamp";

            return new List<ButtonInfo>() { pIB };
        }

        /// <summary>
        /// Stores what the host pushes, mostly into Principal. Names not listed here are ignored,
        /// and a value of the wrong type makes its cast throw. The exceptions are setDirConfig,
        /// which ignores values that are not strings, and setLang, whose errors are swallowed.
        /// </summary>
        public override void setProperty(string propertyName, object value) {
            switch (propertyName)
            {
                case "setPKCS11":
                    // UpPkcs11 then installs the PIN prompt on this control's operations; a null
                    // value, or a control without operations, leaves no prompt installed.
                    Principal.pkcs11Control = (PKCS11Control)value;
                    Principal.UpPkcs11();
                    break;
                case "updateLabel":
                    funcionLabel = (Org.Melrotor.MisaTo.PluginBase.Delegates.Proc<string, string>)value;
                    break;
                case "setGlobalStores":
                    Principal.globalCertStores = (GlobalCertStores)value;
                    break;
                case "setConfigSignThemePath":
                    Principal.configSignThemePath = (string)value;
                    break;
                case "setIdThemeProduct":
                    Principal.idThemeProduct = (string)value;
                    break;
                case "setDirConfig":
                    if (value is string) { Principal.setDirConfig = (string)value; Principal.setupConfigPath(Principal.setDirConfig); }
                    break;
                case "setVersion":
                    Principal.xsVersion = (string)value;
                    break;
                case "setLang":
                    try { Lang.setLang((Language)value); } catch { }
                    break;
                case "setMainPath":
                    Principal.mainPath = (string)value;
                    // The main path decides where button images are looked up, so they are
                    // reloaded here; if getButton has not run yet, nothing is replaced.
                    tryLoadButton();
                    break;
                case "setGlobalConfigPath":
                    Principal.globalConfigPath = (string)value;
                    // Same folder as setDirConfig, but it arrives before upgradeConfig saves.
                    Principal.setupConfigPath(Principal.globalConfigPath);
                    break;
            }

        }

        /// <summary>
        /// Replaces the embedded images with PNG files from mainPath\img\&lt;imgCulture&gt;\, for
        /// example sign.png, sign_foc.png and sign_sel.png. A file that fails to load ends that
        /// button's block, and the images set before it are kept. The timestamp block still runs
        /// unless the timestamp button was never created. Nothing happens at all before the sign
        /// button exists.
        /// </summary>
        private void tryLoadButton() {
            if (mbutSign == null) { return; }
            try
            {
                string folder = Principal.mainPath + "\\img\\" + Lang.getLang().imgCulture + "\\";
                Bitmap b = null;
                b = (Bitmap)Bitmap.FromFile(folder + "sign.png");
                mbutSign.BackgroundImage = b;
                b = (Bitmap)Bitmap.FromFile(folder + "sign_foc.png");
                mbutSign.BackgroundImage2 = b;
                // The focused image and the third image share one bitmap, as in getButton.
                mbutSign.BackgroundImage3 = b;
                b = (Bitmap)Bitmap.FromFile(folder + "sign_sel.png");
                mbutSign.BackgroundImage4 = b;
            }
            catch { }
            if (mbutTs == null) { return; }
            try
            {
                string folder = Principal.mainPath + "\\img\\" + Lang.getLang().imgCulture + "\\";
                Bitmap b = null;
                b = (Bitmap)Bitmap.FromFile(folder + "timestamp.png");
                mbutTs.BackgroundImage = b;
                b = (Bitmap)Bitmap.FromFile(folder + "timestamp_foc.png");
                mbutTs.BackgroundImage2 = b;
                mbutTs.BackgroundImage3 = b;
                b = (Bitmap)Bitmap.FromFile(folder + "timestamp_sel.png");
                mbutTs.BackgroundImage4 = b;
            }
            catch { }
        }

        /// <summary>
        /// Upgrade runs first, so migrateTSA and the old server values that MigrateTimeStamp reads
        /// are the upgraded ones. The final Save persists the upgrade together with any TSA list
        /// the migration wrote, because MigrateTimeStamp does not save it itself.
        /// </summary>
        public void upgradeConfig()
        {
            Properties.Settings.Default.Upgrade();
            if (Properties.Settings.Default.migrateTSA)
            {
                Principal.MigrateTimeStamp();
            }
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// A null property name means the host has finished migrating, so the V1 settings are
        /// migrated into the configuration and saved.
        /// Otherwise the setting with that name is set by reflection. Unknown names and null data
        /// are ignored, and a value of the wrong type makes SetValue throw.
        /// </summary>
        private static void migrateV1(string property, object data)
        {
            if (property == null)
            {
                // The V1 values now in the settings go into the new configuration.
                Properties.Settings s = Properties.Settings.Default;
                // A Configuration without signConfig is replaced whole by new Configuration(true),
                // and a missing FirmaConfiguration by the default instance, before MigrateConfig
                // copies the V1 values across.
                if (s.Configuration == null || s.Configuration.signConfig == null) s.Configuration = new Configuration(true);
                if (s.FirmaConfiguration == null) s.FirmaConfiguration = FirmaConfiguration.getDefaultInstance();
                MigrateConfig.migrate(s.Configuration.signConfig, s.FirmaConfiguration);
                s.Save();
                return;
            }
            try
            {
                if (data == null) { return; }
            }
            catch { }
            // GetProperty matches public property names case-sensitively, so servURL sets that
            // setting while servurl finds nothing and is ignored.
            System.Reflection.PropertyInfo props = Properties.Settings.Default.GetType().GetProperty(property);
            if (props != null) { props.SetValue(Properties.Settings.Default, data, null); }
        }
    }
}
