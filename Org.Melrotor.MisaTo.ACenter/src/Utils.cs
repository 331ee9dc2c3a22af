using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.ACenter
{
    class Utils
    {
        /// <summary>
        /// Only null and "" count as empty; whitespace does not.
        /// </summary>
        public static bool isEmpty(string cad)
        {
            if (cad == null) { return true; }
            if (cad.Equals("")) { return true; }
            return false;
        }

        /// <summary>
        /// In auto mode a Spanish thread culture is kept, and every other culture becomes English.
        /// Any other value is taken as a language code ("es", "en", "de"...). A code no culture
        /// knows falls back to English, with a warning unless silent. The translations follow the
        /// new UI culture.
        /// </summary>
        public static void setupCulture(string selectedLanguage, bool silent)
        {
            if (isEmpty(selectedLanguage) || selectedLanguage.ToLower().Equals("auto"))
            {
                if (!Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString().Equals("es"))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                }
                else
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("es");
                }
            }
            else
            {
                try
                {
                    CultureInfo ui = new CultureInfo(selectedLanguage.ToLower());
                    Thread.CurrentThread.CurrentUICulture = ui;
                    Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(ui.Name);
                }
                catch (Exception)
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    if (!silent)
                    {
                        MessageBox.Show(Lang.getString("The selected language is not available. English is used."), Lang.getString("Warning"), MessageBoxButtons.OK);
                    }
                }
            }
            Lang.restartLang();
        }

        /// <summary>
        /// Every connection of the suite and its plug-ins goes through the proxy set in the global
        /// configuration. A copy is handed on, so edits in the Configurator take effect only when
        /// saved and set up again.
        /// </summary>
        public static void setupConnectionConfig()
        {
            GlobalConfig gc = Program.settings.gconfig;
            if (gc == null || gc.connectionConfig == null)
            {
                Connection.defaultConnectionConfig = new ConnectionConfig();
                return;
            }
            Connection.defaultConnectionConfig = (ConnectionConfig)gc.connectionConfig.Clone();
        }
    }
}
