/*
 * Static front for one shared Language object named MisaTo. It is created lazily on the first
 * getString and can be replaced through setLang. Translations and form relabelling go through it.
 */
using Org.Melrotor.MisaTo.NortaRio;

using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    public class Lang
    {
        static Language lang;

        public static string getString(string st)
        {
            if (lang == null) restartLang();
            if (lang == null) return st;

            return lang.getString(st);
        }

        public static void setLang(Language lang)
        {
            Lang.lang = lang;
        }

        public static void restartLang()
        {
            Lang.lang = new Language("MisaTo");

            Lang.lang.restartLang();
        }

        public static void changeFormLang(Control c) {
            if(lang != null) lang.changeFormLang(c);
		}
        /// <summary>
        /// Only controls are relabelled and errors are swallowed. Nothing happens before the
        /// Language exists, because this path never creates it.
        /// </summary>
        public static void changeFormLang(object c) {
            try {
                if (c is Control) {
                    changeFormLang((Control)c);
                }
            }
            catch { }
        }

    }
}
