/*
 * Starts the updater: reads the product code, an optional serialized connection configuration and
 * VARIABLE=value overrides from the command line, then runs InfoForm. Once the update is ready,
 * gestionaCierre lets the user install now or save the installer, and Close stops the form's
 * timer, hides its tray icon and ends the message loop.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio;

namespace Actualizador {
    public static class Program {
        public static string code = null;
        public static Hashtable ht = new Hashtable();
        private static InfoForm form = null;

        //Argumentos: <código de producto> [<conexión, ConnectionConfig.SerializeAsString()>] [VARIABLE=valor ...]
        //Las variables sustituyen a las ${VARIABLE} de los parámetros del instalador.
        [STAThread]
        static void Main(string[] args) {
            if (args.Length > 0) {
                code = args[0];
            }
            if (args.Length > 1) {
                Connection.defaultConnectionConfig.UnSerializeAsString(args[1]);
            }
            for (int i = 2; i < args.Length; i++) {
                int pos = args[i].IndexOf('=');
                // IndexOf finds the first '=', so "A=b=c" stores key A with value "b=c"; arguments
                // without '=' or starting with it are ignored, and a repeated key keeps its last
                // value.
                if (pos > 0) {
                    ht[args[i].Substring(0, pos)] = args[i].Substring(pos + 1);
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            form = new InfoForm();
            Application.Run(form);
        }

        //Ficheros descargados y comprobados: instalar ahora o guardar el instalador
        public static void gestionaCierre() {
            DialogResult res = MessageBox.Show(form, Lang.getString("The update is ready. Do you want to install it now? Choose No to save the install file."), Lang.getString("Update process - MisaTo"), MessageBoxButtons.YesNo);
            if (res == DialogResult.Yes) {
                form.pruebaInstall();
            }
            else {
                form.SaveSetupUpdate();
            }
            Close();
        }

        public static void Close() {
            form.timeIco.Stop();
            form.notifyIcon1.Visible = false;
            Application.ExitThread();
        }
    }
}
