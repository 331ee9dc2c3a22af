/*
 * Holds the module's shared static state, which PluginConnect fills from the host and the rest of
 * the module reads. That state covers paths, theme ids, the version, the certificate stores, the
 * PKCS11 control and the selected certificate manager. It also moves the old single TSA server
 * into the new configuration and binds the settings to the suite's XML file. Finally, it installs
 * the callback that asks for a smart-card PIN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.Firma.Properties;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using Org.Melrotor.MisaTo.NortaRio.Graphic;
using Org.Melrotor.MisaTo.PluginBase;
using static Org.Melrotor.MisaTo.NortaRio.Utils;
using Org.Melrotor.MisaTo.API_Firma;
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using System.Resources;

namespace Org.Melrotor.MisaTo.Firma
{
    static class Principal
    {
        public enum modeOper {modeFirma,modeSello};
        public static string configSignThemePath = null;
        public static string idThemeProduct = null;
        public static Utils helper = new Utils();
        public static string setDirConfig = null;
        public static ManageCert manageCert = null;
        public static PKCS11Control pkcs11Control = null;
        public static modeOper ModoOperacion = modeOper.modeFirma;
        public static ResourceManager resmgr = null;
        public static string xsVersion = null;
        public static string mainPath = null;
        public static GlobalCertStores globalCertStores = null;
        internal static string globalConfigPath = null;

        /// <summary>
        /// Turns the old single-server TSA settings into the user's TSA list of the firma
        /// configuration, only while migrateTSA is set; it is cleared once a URL is migrated, so
        /// V1 settings that arrive later are still taken.
        /// </summary>
        public static void MigrateTimeStamp()
        {
            try
            {
                if (Properties.Settings.Default.migrateTSA)
                {
                    string tsauri = Settings.Default.servURL;
                    string tsaUsuario = Settings.Default.servUser;
                    string pass = Settings.Default.servPass;
                    bool needpass = Settings.Default.requiresUserPass;
                    // The description falls back to the localized User defined text. A URL that
                    // parses gives TSA - followed by its host, so a URL with host H becomes TSA -
                    // H. An empty or malformed URL keeps the fallback, because the Uri exception
                    // is swallowed.
                    string descTsa = Lang.getString("User defined");
                    try
                    {
                        Uri aux = new Uri(tsauri);
                        descTsa = String.Concat("TSA - ", aux.Host);
                    }
                    catch (Exception)
                    {

                    }
                    // With no URL nothing changes and migrateTSA stays set, so a later call can
                    // still migrate a URL that arrives afterwards.
                    if (!Utils.isEmpty(tsauri))
                    {
                        // The entry uses SHA1, a fresh UUID, and the stored user, password and
                        // needs-password flag.
                        TSAServerData tsasd = new TSAServerData(descTsa, TSAServerData.genUUID(), tsauri, tsaUsuario, pass, needpass, false, null, TSAServerData.TSAHashAlg.SHA1, false, false);
                        List<TSAServerData> list = new List<TSAServerData>();
                        list.Add(tsasd);
                        SystemTSA.initSystemTSA();
                        FirmaConfiguration fc = Settings.Default.FirmaConfiguration ?? FirmaConfiguration.getDefaultInstance();
                        // This group replaces whatever TSA list the configuration held with this
                        // single server. Nothing is saved here; upgradeConfig saves afterwards.
                        fc.TSAServers = new TSAServerData.GrupoServidores(list);
                        Settings.Default.FirmaConfiguration = fc;
                        Settings.Default.migrateTSA = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the current time and not rethrown; migrateTSA stays set
                // in that case, so a later call tries again.
                PluginBase.PluginConnect.Log(String.Concat(DateTime.Now.ToString(), " : ", ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Binds the plugin settings to sign.xml in the suite's configuration folder and reads it,
        /// so the values the host migrates and the dialogs change are kept there. Binding the same
        /// folder again changes nothing.
        /// </summary>
        internal static void setupConfigPath(string dir)
        {
            // The assembly list goes in before the path, and Reload drops cached values so the
            // next read comes from the newly bound file.
            CustomXmlSettingsProvider.SetConfigutarionAssemblies(Settings.Default, new List<System.Reflection.Assembly>() { typeof(Principal).Assembly });
            CustomXmlSettingsProvider.SetConfigutarionPath(Settings.Default, System.IO.Path.Combine(dir, "sign.xml"));
            Settings.Default.Reload();
        }

        /// <summary>
        /// Ends the message loops of the whole application, not just this plugin.
        /// </summary>
        public static void Close()
        {
            Application.Exit();
        }
        /// <summary>
        /// Installs the PIN callback on the PKCS11 operations and does nothing without a control or
        /// its operations. setPKCS11 calls it again each time a control is delivered.
        /// </summary>
        internal static void UpPkcs11()
        {
            if (pkcs11Control == null || pkcs11Control.operations == null) { return; }
            pkcs11Control.operations.SetPinDelegate(delegate(PKCS11Module.RefToken token, PKCS11Operations operations, PKCS11Operations.PinStatus status)
            {
                // A bad or locked PIN status shows its message on the main loop and returns null,
                // so no new PIN is asked for in that round; without a worker thread the message is
                // not shown at all.
                string msgBadPin = null;
                switch (status)
                {
                    case PKCS11Operations.PinStatus.BAD_PIN: msgBadPin = "Invalid PIN. Please try again"; break;
                    case PKCS11Operations.PinStatus.PIN_LOCKED: msgBadPin = "Blocked PIN. Use the smart card tools to unblock your card."; break;
                }
                if (msgBadPin != null)
                {
                    NortaRio.ThreadHelper lThread = (NortaRio.ThreadHelper)operations.thread;
                    if (lThread == null) { return null; }
                    lThread.NotifyMainLoop(new PluginBase.Delegates.Proc(delegate() {
                        MessageBox.Show(operations.FormReference, Lang.getString(msgBadPin));
                    }));
                    return null;
                }
                PKCS11_proxy.FormPinRequest fpin = new FormPinRequest(Lang.getLang());
                fpin.nameModule = operations.getModuleTitle(token.idModule);
                Lang.changeFormLang(fpin);
                // Cancel is the starting result, so a dialog that is not confirmed, or that has
                // not closed by the time result is read, yields a null PIN.
                DialogResult result = DialogResult.Cancel;
                if (operations.FormReference == null)
                {
                    // With no owner window, the dialog centres on the screen and runs on the
                    // calling thread.
                    fpin.StartPosition = FormStartPosition.CenterScreen;
                    result = fpin.ShowDialog();
                }else
                {
                    fpin.StartPosition = FormStartPosition.CenterParent;
                    // With a worker thread, the dialog is shown from the main loop. The owner is
                    // disabled while it is open, and its earlier Enabled state is restored
                    // afterwards.
                    if (operations.thread != null)
                    {
                        NortaRio.ThreadHelper lThread = (NortaRio.ThreadHelper)operations.thread;
                        bool oldFormState = operations.FormReference.Enabled;
                        lThread.NotifyMainLoop(new PluginBase.Delegates.Proc(delegate() {
                            operations.FormReference.Enabled = false;
                            result = fpin.ShowDialog(operations.FormReference);
                            operations.FormReference.Enabled = oldFormState;
                        }));
                    }
                    else
                    { 
                        result = fpin.ShowDialog(operations.FormReference);
                    }
                }
                if (result == DialogResult.OK)
                {
                    return fpin.pin;
                }
                return null;
            });
        }

    }
}
