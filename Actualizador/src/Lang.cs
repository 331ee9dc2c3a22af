/*
 * Static front for one shared Language built for the "Actualizador" basename. getString builds it
 * on first use and returns the given text unchanged if there is still none, while changeFormLang
 * and changeComboBox do nothing until some call has built it.
 */
using System.Windows.Forms;

namespace Actualizador {
    public class Lang {
        private static Language lang = null;
        /// <summary>
        /// Lazy: the first call builds the instance through restartLang.
        /// </summary>
        public static string getString(string st) {
            if (lang == null) {
                restartLang();
            }
            if (lang == null)
                return st;
            return lang.getString(st);
        }

        public static void restartLang() {
            lang = new Language("Actualizador");
            lang.restartLang();
        }

        public static void changeFormLang(Control c) {
            if (lang != null)
                lang.changeFormLang(c);
        }

        public static void changeComboBox(ComboBox comboBox) {
            if (lang != null)
                lang.changeComboBox(comboBox);
        }

        public static Language getLang() {
            return lang;
        }
    }
}
