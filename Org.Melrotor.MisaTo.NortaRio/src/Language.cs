/*
 * Describes a UI language and translates strings and Windows Forms controls through a GNU gettext
 * resource catalog. The catalog is a static field shared by every Language instance. restartLang
 * creates it from the calling instance's basename and assembly. getString creates the catalog on
 * first use and returns its input unchanged when creation fails. changeFormLang walks a control
 * tree and translates the text of tool strip items, buttons, labels, group boxes, radio buttons,
 * check boxes and forms. changeComboBox does the same for the string items of a combo box.
 */
using System;
using System.Text;
using System.Threading;
using System.Resources;
using System.Windows.Forms;

using System.Reflection;

using GNU.Gettext;


namespace Org.Melrotor.MisaTo.NortaRio
{
    public class Language
    {
        public string buttonCulture = null;

        public string name;
        public string lang;// ISO-639
        public string uiCulture; //cosas en nuestra app
        public string culture; //fechas del sistema
        public Assembly assembly = null;

        public String messageAccept = null;
        public String messageCancel = null;
        public String acceptSt = null;
        public String cancelSt = null;

        public bool requireExtendedFont = false;

        public string imgCulture
        {
            get
            {
                if (buttonCulture != null)
                    return buttonCulture;
                return uiCulture;
            }
        } 
        
        public Language() 
        {
        }


        /// <summary>
        /// restartLang uses basename to pick the named resource set instead of the assembly's
        /// default.
        /// </summary>
        public Language(String basename):this()
        {
            this.basename = basename;
        }

        public Language(String lang, String name, String uiCulture, String culture) : this() 
        {
            this.lang = lang;
            this.name = name;
            this.uiCulture = uiCulture;
            this.culture = culture;
        }

        /// <summary>
        /// Only messageAccept, messageCancel, buttonCulture and requireExtendedFont are copied.
        /// Name, lang, the cultures, the accept and cancel strings, the assembly and basename are
        /// kept.
        /// </summary>
        public void mapFromOther(Language lang) 
        {
            this.messageAccept = lang.messageAccept;
            this.messageCancel = lang.messageCancel;
            this.buttonCulture = lang.buttonCulture;
            this.requireExtendedFont = lang.requireExtendedFont;
        }

        public Language(String lang, String basename, String uiCulture, String culture, Assembly assembly) : this() 
        {
            this.lang = lang; 
            this.basename = basename;
            this.uiCulture = uiCulture;
            this.culture = culture;
            this.assembly = assembly;
        }

        /// <summary>
        /// The field is static, so whichever instance last ran restartLang decides which catalog
        /// every instance's getString reads.
        /// </summary>
        private static GettextResourceManager catalog;
        public string basename = null;

        /// <summary>
        /// Without an explicit assembly, the assembly of the method that invoked restartLang is
        /// used. When getString triggers the call, that is this class's own assembly.
        /// </summary>
        public bool restartLang()
        {
            try
            {
                Assembly gcAssembly = null;
                if (assembly != null)
                    gcAssembly = assembly;
                else
                    gcAssembly = Assembly.GetCallingAssembly();

                if (basename == null)
                    catalog = new GettextResourceManager(gcAssembly);
                else
                    catalog = new GettextResourceManager(basename, gcAssembly);

                try
                {
                    // Once a catalog exists, culture and uiCulture are overwritten with the
                    // current thread's culture names, replacing any values given to a constructor.
                    culture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
                    uiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                }
                catch { }

                return true;
            }
            catch { }
            // If creating the catalog throws, the assignment never happens, so any previous
            // catalog stays in place.
            return false;
        }

        public String getString(String st)
        {
            // The catalog is built on first use; if that fails, the original text comes back
            // untranslated.
            if (catalog == null)
                if (!restartLang())
                    return st;
            if (catalog == null)
                return st;
            return catalog.GetString(st);
        }

        public void changeFormLang(Control c)
        {

            // Children are handled before the control itself, so a call on a form covers the whole
            // control tree.
            if (c.Controls != null)
            {
                foreach (Control child in c.Controls)
                {
                    changeFormLang(child);
                }
            }
            
            if (c is ToolStrip)
            {
                ToolStrip mainMenuStrip = (ToolStrip)c;

                // The delegate is declared as null first so the lambda can call itself for nested
                // drop-down menus.
                Utils.Proc<ToolStripItemCollection> doStrip = null;

                doStrip = tsCol =>
                {
                    foreach (ToolStripItem item in tsCol)
                    {
                        if (item is ToolStripMenuItem)
                        {
                            ToolStripMenuItem m = (ToolStripMenuItem)item;
                            if (m.DropDownItems != null)
                            {
                                doStrip(m.DropDownItems);
                            }
                        }
                        // Each item is translated after its drop-down items. CRLF is turned into
                        // LF before the lookup, so catalog keys use LF line breaks.
                        item.Text = getString(FixBR(item.Text));
                    }
                    return;
                };
                doStrip(mainMenuStrip.Items);
                // A ToolStrip's own Text is not translated, only its items.
                return;
            }
            if (c is Button || c is Label || c is GroupBox || c is RadioButton || c is CheckBox 
                ||  c is ToolStrip || c is Form)
            {
                // Controls of other types, such as text boxes and combo boxes, keep their text.
                c.Text = this.getString(FixBR(c.Text));
                return;
            }
        }

        private static string FixBR(string p)
        {
            return p.Replace("\r\n","\n");
        }

        public void changeComboBox(ComboBox comboBox)
        {
            if (comboBox.Items == null)
                return;
            if (comboBox.Items.Count <= 0)
                return;
            // Only string items are replaced, by index. Other objects, such as ComboBoxItem
            // entries, keep the text their ToString returns.
            for (var i = 0; i < comboBox.Items.Count; i++)
            {
                if (comboBox.Items[i] != null && comboBox.Items[i] is string)
                    comboBox.Items[i] = this.getString((string)comboBox.Items[i]);

            }
        }

    }
}
