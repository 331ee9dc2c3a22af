/*
 * Keeps one shared Language instance for the whole program and forwards string lookups, form
 * translation and combo box translation to it. getString creates the instance on first use through
 * restartLang. The change methods never create it, so they do nothing until a lookup or an
 * explicit set has happened.
 */
using System;
using Org.Melrotor.MisaTo.NortaRio;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.Firma
{
    public class Lang
    {
        private static Language lang = null;

        public static String getString(String st)
        {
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

        public static void setLang(Language lang)
        {
            Lang.lang = lang;
        }

        public static void restartLang()
        {
            lang = new Language("MisaTo");
            lang.restartLang();
        }

        /// <summary>
        /// Does nothing while no instance is set, because only getString and restartLang create
        /// one.
        /// </summary>
        public static void changeFormLang(Control c)
        {
            if (lang != null)
            {
                lang.changeFormLang(c);
            }
        }

        /// <summary>
        /// Ignores anything that is not a Control and swallows any exception thrown during
        /// translation.
        /// </summary>
        public static void changeFormLang(Object c)
        {
            try
            {
                if(c is Control) changeFormLang((Control)c);
            }
            catch { }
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
