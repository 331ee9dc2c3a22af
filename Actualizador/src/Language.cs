/*
 * Loads translations: restartLang finds the first embedded resource named for the current UI
 * culture and writes it as a satellite file under a Messages folder next to the executable, then
 * builds the gettext catalog for basename and records the culture names. getString translates
 * through that catalog, building it on demand, and gives back its input when building fails.
 * changeFormLang and changeComboBox run each control, tool strip item or combo string through
 * getString. The catalog is static, so every instance shares it and each restartLang replaces it.
 */
using System;
using System.Text;
using System.IO;
using GNU.Gettext;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Reflection;
using Org.Melrotor.MisaTo.NortaRio;

namespace Actualizador {
    public class Language {
        public string name = null; //idioma en castellano
        public string lang = null; //idioma en el propio idioma
        /// <summary>
        /// Set by restartLang from the current thread's culture names.
        /// </summary>
        public string uiCulture = null;
        public string culture = null;
        /// <summary>
        /// Prefix of the extracted satellite file name and the name given to the catalog.
        /// </summary>
        public string basename = null;

        /// <summary>
        /// Shared by all instances; the latest restartLang call replaces it.
        /// </summary>
        private static GettextResourceManager catalog = null;

        /// <summary>
        /// Copy chunk size in bytes, 64 KB.
        /// </summary>
        private const int BUFFER_MAX = 65536;

        public Language() {
        }

        public Language(string basename) {
            this.basename = basename;
        }

        /// <summary>
        /// Stores only descriptive fields; no catalog is loaded.
        /// </summary>
        public Language(string lang, string name, string uiCulture, string culture) : this() {
            this.lang = lang;
            this.name = name;
            this.uiCulture = uiCulture;
            this.culture = culture;
        }

        public bool restartLang() {
            try {
                Assembly localAssembly = Assembly.GetExecutingAssembly();
                // The culture name is inserted without escaping and the last "." matches any
                // character; for culture "ca-ES" a resource starting
                // "Actualizador.Messages.ca-ES." matches, and with the invariant culture's empty
                // name any "Actualizador.Messages." resource followed by one more character does.
                Regex findLang = new Regex(@"^Actualizador[.]Messages[.]" + Thread.CurrentThread.CurrentUICulture.Name + ".");
                foreach (string resource in localAssembly.GetManifestResourceNames()) {
                    Match m = findLang.Match(resource);
                    if (m.Success) {
                        try {
                            //carga el mensaje localizado
                            Stream localResStream = localAssembly.GetManifestResourceStream(resource);
                            // The path is built in steps: executable folder\Messages, then
                            // \culture, then \basename.Messages.resources.dll.
                            StringBuilder ficLoc = new StringBuilder(Path.GetDirectoryName(Application.ExecutablePath));
                            ficLoc.Append(Path.DirectorySeparatorChar);
                            ficLoc.Append("Messages");
                            try {
                                // Exceptions from scheduling or creating the folder are ignored,
                                // so an existing folder does not stop the extraction.
                                Exports.MoveFileEx(ficLoc.ToString(), null, Exports.MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
                                Directory.CreateDirectory(ficLoc.ToString());
                            }
                            catch { //Ya existe (se podría saber)
                            }
                            ficLoc.Append(Path.DirectorySeparatorChar);
                            ficLoc.Append(Thread.CurrentThread.CurrentUICulture.Name);
                            try {
                                //Messages/ca-ES
                                Exports.MoveFileEx(ficLoc.ToString(), null, Exports.MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
                                Directory.CreateDirectory(ficLoc.ToString());
                            }
                            catch { //Ya existe (se podría saber)
                            }
                            // A null basename appends nothing, giving a file named
                            // ".Messages.resources.dll".
                            ficLoc.Append(Path.DirectorySeparatorChar);
                            try {
                                ficLoc.Append(basename);
                                ficLoc.Append(".Messages.resources.dll");
                                //Messages/ca-ES/Actualizador.Messages.resources.dll
                                Exports.MoveFileEx(ficLoc.ToString(), null, Exports.MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);
                                // FileMode.Create truncates any earlier copy before the resource
                                // is streamed in.
                                Stream outs = new FileStream(ficLoc.ToString(), FileMode.Create, FileAccess.Write);
                                byte[] buffer = new byte[BUFFER_MAX];
                                int leidos = 0;
                                while ((leidos = localResStream.Read(buffer, 0, buffer.Length)) > 0) {
                                    outs.Write(buffer, 0, leidos);
                                }
                                localResStream.Close();
                                outs.Close();
                            }
                            catch {
                            }
                            // Only the first matching resource is used, whether or not its
                            // extraction succeeded.
                            break; //solo se coge el primero
                        }
                        catch {
                            break; //si falla no continua
                        }
                    }
                }
                //carga en Gettext los mensajes
                if (basename == null)
                    catalog = new GettextResourceManager();
                else
                    catalog = new GettextResourceManager(basename);
                //coge los valores idioma
                try {
                    // Failure here leaves culture and uiCulture as they were and is ignored.
                    culture = Thread.CurrentThread.CurrentCulture.Name;
                    uiCulture = Thread.CurrentThread.CurrentUICulture.Name;
                }
                catch {
                }
                // True even when no resource matched or extraction failed; false only when an
                // exception escaped the inner handlers, such as one from building the catalog.
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Builds the catalog if needed; if that fails the key text comes back unchanged.
        /// </summary>
        public string getString(string st) {
            if (catalog == null) {
                if (!restartLang())
                    return st;
            }
            if (catalog == null)
                return st;
            return catalog.GetString(st);
        }

        #region Traduccion automática de controles
        /// <summary>
        /// Children are handled first, then the control itself; only the listed control kinds and
        /// tool strip items get their text looked up.
        /// </summary>
        public void changeFormLang(Control c) {
            if (c.Controls != null) {
                foreach (Control contrD in c.Controls) {
                    changeFormLang(contrD);
                }
            }
            if (c is ToolStrip) { //ToolStripItemCollection
                ToolStrip ts = (ToolStrip)c;
                // Declared null first so the anonymous method can call itself for nested drop-down
                // items.
                Utils.Proc<ToolStripItemCollection> doStrip = null;
                doStrip = delegate(ToolStripItemCollection tsCol) {
                    foreach (ToolStripItem tsi in tsCol) {
                        if (tsi is ToolStripMenuItem) {
                            ToolStripMenuItem tsmi = (ToolStripMenuItem)tsi;
                            if (tsmi.DropDownItems != null) {
                                doStrip(tsmi.DropDownItems);
                            }
                        }
                        // Nested drop-downs are translated before the item that owns them.
                        tsi.Text = getString(FixBR(tsi.Text));
                    }
                };
                doStrip(ts.Items);
            }
            else if (c is Button || c is Label || c is GroupBox || c is RadioButton || c is CheckBox || c is ToolStrip || c is Form) {
                c.Text = getString(FixBR(c.Text));
            }
        }

        /// <summary>
        /// Normalises line breaks before lookup, so "A\r\nB" is looked up as "A\nB".
        /// </summary>
        private static string FixBR(string p) {
            return p.Replace("\r\n", "\n");
        }
        #endregion

        /// <summary>
        /// Replaces string items in place with their translation and leaves other items untouched;
        /// an empty or null list returns at once.
        /// </summary>
        public void changeComboBox(ComboBox comboBox) {
            if (comboBox.Items == null) {
                return;
            }
            if (comboBox.Items.Count <= 0)
                return;
            for (int i = 0; i < comboBox.Items.Count; i++) {
                if ((comboBox.Items[i] != null) && ((comboBox.Items[i]) is string))
                    comboBox.Items[i] = getString((string)comboBox.Items[i]);
            }
        }
    }
}
