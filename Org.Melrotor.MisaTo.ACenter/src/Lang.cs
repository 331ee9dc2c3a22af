using System;
using Org.Melrotor.MisaTo.NortaRio;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.ACenter
{
    public class Lang
    {
        private static Language lang = null;

        public static String getString(String st)
        {
            // Loads on first lookup; if there is still none, the key itself is returned
            // untranslated.
            if (lang == null)
            {
                restartLang();
            }
            if (lang == null)
            {
                return st;
            }
            return lang.getString(st);
        }

        /// <summary>
        /// Loads the "MisaTo" catalog for the current UI culture; Utils.setupCulture calls it once
        /// the culture is set.
        /// </summary>
        public static void restartLang()
        {
            lang = new Language("MisaTo");
            lang.restartLang();
        }

        public static void changeFormLang(Control c)
        {
            // Does not load a language; forms stay untranslated until one is loaded.
            if (lang != null)
            {
                lang.changeFormLang(c);
            }
        }

        public static void changeComboBox(ComboBox comboBox)
        {
            if (lang != null)
            {
                lang.changeComboBox(comboBox);
            }
        }

        public static Language getLang()
        {
            return lang;
        }
    }
}
