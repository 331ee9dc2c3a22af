/*
 * Runs an update from a hidden window with an animated tray icon: on construction it fetches a
 * JSON file list from the update server, downloads each file into the temp folder on background
 * workers, checks their SHA-1 sums and then hands control to Program. The stages chain through
 * worker finish callbacks, from pruebaCheck to check_back and check_finish, then pruebaDescarga to
 * dBack and dFinish, which calls checkFiles. They share static state: the parallel arrays
 * downloadUrl, sha1Sum, size and name indexed by file, the installer name in comand with its
 * parameter template in param, and exceptionMsg, which a failing stage sets and later stages test
 * before going on. pruebaInstall runs the downloaded installer with parameters expanded from
 * Program.ht, and SaveSetupUpdate copies it elsewhere; both depend on comand from the check stage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using System.Net;
using Jayrock.Json;
using System.Text;
using System.Threading;
using System.Security.Policy;
using System.Security;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Org.Melrotor.MisaTo.NortaRio;



namespace Actualizador {
    public partial class InfoForm : Form {
        /// <summary>
        /// Frames of the tray animation, shown in turn by timeIco_Tick.
        /// </summary>
        private List<Icon> icons = new List<Icon>();
        /// <summary>
        /// Index of the next frame to show, kept between 0 and icons.Count - 1.
        /// </summary>
        private int icon_pos = 0;
        public System.Windows.Forms.Timer timeIco;

        /// <summary>
        /// While false, WndProc stops the window from being dragged by its caption or moved through
        /// the window menu.
        /// </summary>
        private bool Moveable = false;
        /// <summary>
        /// Worker of the current stage; each stage start replaces it.
        /// </summary>
        public MyBackgroundWorker bw = null;
        /// <summary>
        /// Error text of the last failure in any stage; once non-empty it stops check_finish and
        /// dFinish from going on.
        /// </summary>
        public static string exceptionMsg;

        /// <summary>
        /// Parallel arrays with one entry per element of the server's "files" array; a key missing
        /// from an entry is stored as "".
        /// </summary>
        public static String[] downloadUrl;
        public static String[] sha1Sum;
        public static String[] size;
        public static String[] name;
        /// <summary>
        /// Installer file name, relative to the temp folder, and its parameter template with
        /// ${name} placeholders; both stay unset if the reply lacks "command" or "params".
        /// </summary>
        public static String comand;
        public static String param;

        /// <summary>
        /// Source and destination of the file being downloaded, overwritten on each pass of dBack's
        /// loop.
        /// </summary>
        private static String localPath;
        private static String remoteUrl;
        /// <summary>
        /// Current transfer objects; dBack replaces the response, stream and request when it
        /// resumes a short download.
        /// </summary>
        private Stream strResponse;
        private Stream strLocal;
        private HttpWebRequest webRequest;
        private HttpWebResponse webResponse;

        /// <summary>
        /// Last percentage computed by dNoty, shown in prgDownload.
        /// </summary>
        private static int PercentProgress = 0;

        public InfoForm () {
            InitializeComponent();
            // The last entry of the window menu is removed by position, counted from the menu's
            // item total.
            IntPtr sysMenu = Exports.GetSystemMenu(this.Handle, false);
            int menuCount = Exports.GetMenuItemCount(sysMenu);
            //eliminamos el boton cerrar
            Exports.RemoveMenu(sysMenu, menuCount-1, Exports.MF_BYPOSITION);
            //------------------------

            Lang.changeFormLang(this);
            this.Text = Lang.getString("Update process - MisaTo");
            // The form starts hidden; clicking the tray icon shows or hides it.
            this.Visible = false;

            icons.Add(global::Actualizador.Properties.Resources.anim1);
            icons.Add(global::Actualizador.Properties.Resources.anim2);
            icons.Add(global::Actualizador.Properties.Resources.anim3);
            icons.Add(global::Actualizador.Properties.Resources.anim4);
            icons.Add(global::Actualizador.Properties.Resources.anim5);
            icons.Add(global::Actualizador.Properties.Resources.anim6);
            icons.Add(global::Actualizador.Properties.Resources.anim7);
            icons.Add(global::Actualizador.Properties.Resources.anim8);

            timeIco = new System.Windows.Forms.Timer();
            // Eight frames at 125 ms each make one full animation cycle per second.
            timeIco.Interval = 125;
            timeIco.Tick += new EventHandler(timeIco_Tick);
            timeIco.Start();
            // The update starts straight from construction, with no user action.
            pruebaCheck();
        }

        void timeIco_Tick(object sender, EventArgs e) {
            // With 8 frames, icon_pos 7 shows the last frame and then wraps to 0.
            notifyIcon1.Icon = icons[icon_pos % icons.Count];
            icon_pos = (icon_pos + 1) % icons.Count;
            notifyIcon1.Visible = true;
        }

        protected override void WndProc(ref Message m) {
            if (m.Msg == Exports.WM_INITMENUPOPUP) {
                // A nonzero high word of lParam marks the window menu; its Move item is then
                // enabled or grayed to match Moveable.
                if (m.LParam.ToInt32() / 0x10000 != 0) {
                    int b = 0;
                    if (!this.Moveable) {
                        b = Exports.MF_DISABLED | Exports.MF_GRAYED;
                    }
                    Exports.EnableMenuItem(m.WParam, Exports.SC_MOVE, Exports.MF_BYCOMMAND | b);
                }
            }
            if (!this.Moveable) {
                // Swallowing a caption button-down or a Move command before base.WndProc stops the
                // drag from starting; system command values are masked with F0_SC before the
                // comparison.
                if (m.Msg == Exports.WM_NCLBUTTONDOWN && (m.WParam.ToInt32() == Exports.HTCAPTION)) {
                    return;
                }
                if (m.Msg == Exports.WM_SYSCOMMAND && ((m.WParam.ToInt32() & Exports.F0_SC) == Exports.SC_MOVE)) {
                    return;
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Stage one: reads the file list from the server on a worker, with check_finish run on
        /// completion.
        /// </summary>
        public void pruebaCheck() {
            label1.Text = Lang.getString("Obtaining information for the update process...");
            bw = new MyBackgroundWorker(check_back, check_finish);
            bw.RunWorkerAsync();
        }

        private void check_back(MyBackgroundWorker me) {
            try {
                Connection conn = new Connection();
                // The query id comes from Program.code; the reply body comes back as raw bytes.
                byte[] json = conn.DoGet("http://updates.example/cgi-bin/products/downloads.php?id=" + Program.code);

                // The bytes are decoded as ASCII, so any non-ASCII byte becomes '?' before
                // parsing.
                JsonReader reader = new JsonTextReader(new StringReader(System.Text.Encoding.ASCII.GetString(json)));

                // Read moves the reader onto the opening token so Import takes in the whole
                // object.
                reader.Read();
                JsonObject object1 = new JsonObject();
                object1.Import(reader);

                // Without a "files" key the arrays keep their earlier values, null at start, and
                // check_finish treats null as failure.
                if (object1.Contains("files")) {
                    JsonArray files = ((JsonArray)object1["files"]);

                    downloadUrl = new string[files.Count];
                    sha1Sum = new string[files.Count];
                    size = new string[files.Count];
                    name = new string[files.Count];

                    for (int i = 0; i < files.Count; i++) {
                        JsonObject prueba = ((JsonObject)files[i]);

                        if (prueba.Contains("downloadURL")) {
                            downloadUrl[i] = prueba["downloadURL"].ToString();
                        }
                        else {
                            downloadUrl[i] = "";
                        }
                        if (prueba.Contains("SHA1")) {
                            sha1Sum[i] = prueba["SHA1"].ToString();
                        }
                        else {
                            sha1Sum[i] = "";
                        }
                        if (prueba.Contains("size")) {
                            size[i] = prueba["size"].ToString();
                        }
                        else {
                            size[i] = "";
                        }
                        if (prueba.Contains("name")) {
                            name[i] = prueba["name"].ToString();
                        }
                        else {
                            name[i] = "";
                        }
                    }
                }
                // Both keys are optional; pruebaInstall treats a missing params as an empty
                // string.
                if (object1.Contains("command")) {
                    comand = object1["command"].ToString();
                }
                if (object1.Contains("params")) {
                    param = object1["params"].ToString();
                }
            }
            catch (Exception e) {
                // Any failure, whether network, parsing or cast, lands here and leaves the fields
                // after it unset.
                exceptionMsg = e.Message;
            }
        }

        private void check_finish(MyBackgroundWorker me) {
            // An empty "files" array passes this test and leads to a download stage with nothing
            // to fetch.
            if (!isEmpty(exceptionMsg) || downloadUrl == null) {
                MessageBox.Show(Lang.getString("An error happened during update process. Try again later."), Lang.getString("Operation failed"), MessageBoxButtons.OK);
                label3.Text = Lang.getString("An error happened during update process. Can't complete the update process Try again later.");
                return;
            }
            label1.Text = Lang.getString("Update process required information obtained");
            pruebaDescarga();
        }

        /// <summary>
        /// Stage two: downloads every listed file on a new worker, with dFinish run on completion.
        /// </summary>
        public void pruebaDescarga() {
            label2.Text = Lang.getString("Downloading required files...");
            bw = new MyBackgroundWorker(dBack, dFinish);
            bw.RunWorkerAsync(bw);
        }

        /// <summary>
        /// Downloads each file in turn into the temp folder, resuming short transfers with HTTP
        /// range requests and counting consecutive failures in timeout, which arriving data resets.
        /// The outer do loop repeats while cancel is set, and it gives up once timeout reaches 100.
        /// </summary>
        public void dBack(MyBackgroundWorker me) {
            for (int i = 0; i < downloadUrl.Length; i++) {
                remoteUrl = downloadUrl[i];
                // Path.GetTempPath ends with a directory separator, so plain concatenation gives a
                // valid path.
                localPath = Path.GetTempPath() + name[i];
                WebClient webClient = new WebClient();
                try {
                    webRequest = (HttpWebRequest)WebRequest.Create(remoteUrl);
                    webRequest.Proxy = Connection.defaultConnectionConfig.getWebProxy();
                    webRequest.Credentials = CredentialCache.DefaultCredentials;

                    webResponse = (HttpWebResponse)webRequest.GetResponse();
                    // ContentLength is -1 when the server sends no length; tosend < fileSize is
                    // then false and no resume is tried.
                    long fileSize = webResponse.ContentLength;

                    strResponse = webResponse.GetResponseStream();
                    strLocal = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None);

                    int bytesSize = 0;
                    // Chunks are read into a 204,800-byte buffer.
                    byte[] downBuffer = new byte[1024*200];
                    long tosend = 0;
                    int timeout = 0;
                    bool cancel = false;
                    do {
                        cancel = false;

                        //Transferencia normal. Si falla esta: puede ser porque no haga bien el read
                        //o porque no escriba bien en el fichero
                        try {
                            int status = (int)webResponse.StatusCode;
                            // A non-2xx status is treated like a read failure and counted in
                            // timeout; a 206 reply to a range request passes.
                            if (status < 200 || status >= 300) {
                                throw new Exception("Error in server. Code_" + status);
                            }
                            cancel = false;
                            while ((bytesSize = strResponse.Read(downBuffer, 0, downBuffer.Length)) > 0) {
                                tosend += bytesSize;
                                strLocal.Write(downBuffer, 0, bytesSize);
                                
                                if (bytesSize > 0) {
                                    timeout = 0;
                                }

                                // After each chunk, the file index, bytes written so far and
                                // expected size go to dNoty through the worker.
                                me.NotifyLock(dNoty, new Object[] { i, strLocal.Length, fileSize });
                            }
                        }
                        catch (Exception) {
                            timeout++;
                            if (timeout < 100) {
                                cancel = true;
                            }
                        }
                        //En caso de que no se haya descargado el fichero completo, se intenta completar.
                        try {
                            // Example: fileSize 1,000,000 and tosend 600,000 give, after a 2 s
                            // wait, a request for bytes 600000-999999, and the next pass appends
                            // them to the same local stream.
                            if (tosend < fileSize) {
                                Thread.Sleep(2000);
                                if (timeout < 100) {
                                    cancel = true;
                                }
                                // The old response is closed before the resume request is made.
                                webResponse.Close();
                                webRequest = (HttpWebRequest)WebRequest.Create(remoteUrl);
                                webRequest.Proxy = Connection.defaultConnectionConfig.getWebProxy();
                                webRequest.Credentials = CredentialCache.DefaultCredentials;
                                webRequest.AddRange((int)tosend, (int)fileSize - 1);
                                webResponse = (HttpWebResponse)webRequest.GetResponse();
                                strResponse = webResponse.GetResponseStream();
                            }
                        }
                        catch (Exception) {
                            timeout++;
                            if (timeout < 100) {
                                cancel = true;
                            }
                        }
                    } while (cancel);
                }
                catch (Exception e) {
                    // Failures outside the inner retries, such as creating the first request or
                    // opening the local file, are recorded and the loop moves to the next file.
                    exceptionMsg = e.Message;
                }
                // The streams are closed once per file; errors here are recorded too.
                try {
                    strLocal.Close();
                    webResponse.Close();
                }
                catch (Exception e) {
                    exceptionMsg = e.Message;
                }
            }
        }

        private void dNoty(MyBackgroundWorker me, object O) {
            Object[] list = (Object[])O;

            int i = (int)list[0];
            long strLocalLenght = (long)list[1];
            long fileSize = (long)list[2];

            // Example: 50,000 of 200,000 bytes gives 5,000,000 / 200,000 = 25 %; Math.Min caps the
            // value at 100, and an unknown or zero size shows 0.
            PercentProgress = fileSize > 0 ? Convert.ToInt32(Math.Min((strLocalLenght * 100) / fileSize, 100)) : 0;
            prgDownload.Value = PercentProgress;
            // The file number is shown one-based.
            lblProgress.Text = "File: " + (i+1) + ".  " + strLocalLenght + " of " + fileSize + " (" + PercentProgress + "%)";
        }

        /// <summary>
        /// Stage three: stops on any recorded error, else checks hashes and passes success to
        /// Program.gestionaCierre.
        /// </summary>
        public void dFinish(MyBackgroundWorker m) {
            label2.Text = Lang.getString("Completed Download. Checking downloaded files");
             // Refresh repaints the label before hashing, which runs on this thread.
             this.Refresh();
            if(!isEmpty(exceptionMsg)){
                MessageBox.Show(Lang.getString("An error happened during update process. Try again later."), Lang.getString("Operation failed"), MessageBoxButtons.OK);
                label3.Text = Lang.getString("An error happened during update process. Can't complete the update process Try again later.");
                return;
            }
            // A hash mismatch shows the message and closes the program.
            if (!checkFiles()) {
                label3.Text = Lang.getString("Invalid or corrupt downloaded files. Can't complete update process. Try again later");
                MessageBox.Show(label3.Text, Lang.getString("Operation failed"), MessageBoxButtons.OK);
                Program.Close();
                return;
            }
            label3.Text = Lang.getString("Downloaded files correctly checked");
            button1.Enabled = false;
            Program.gestionaCierre();
        }

        /// <summary>
        /// Hashes every listed file from the temp folder, even after a mismatch, and returns false
        /// if any hash differs from sha1Sum.
        /// </summary>
        private bool checkFiles() {
            bool correct = true;
            for (int i = 0; i < name.Length; i++) {
                //Calcular hash archivo descargado
                SHA1 sha1 = SHA1.Create();
                string path = Path.GetTempPath() + name[i];

                FileStream dataFile = new FileStream(path, FileMode.Open);
                // ToHex yields upper-case digits; both sides are lower-cased before the
                // comparison.
                string downloadedHash = ToHex(sha1.ComputeHash(dataFile));

                //Comprobar que la suma sha1 del fichero descargado coincide con la pasada en la petición.
                if (!downloadedHash.ToLower().Equals(sha1Sum[i].ToLower())) {
                    correct = false;
                }
                dataFile.Close();
            }
            return correct;
        }

        /// <summary>
        /// Runs the downloaded installer from the temp folder with parameters built from param and
        /// Program.ht, then hides the form and closes the program.
        /// </summary>
        public void pruebaInstall() {
            label4.Text = Lang.getString("Update install process is beginning");
            this.Refresh();
            string path = Path.GetTempPath() + comand;

            // MoveFileEx with a null target and delay-until-reboot asks Windows to delete the
            // installer at the next restart; the file stays in place until then, so it can still
            // be started.
            Exports.MoveFileEx(Path.GetTempPath() + comand, null, Exports.MoveFileFlags.MOVEFILE_DELAY_UNTIL_REBOOT);

            string parametros = resolve_expression(param ?? "", Program.ht);
            if (File.Exists(path)) {
                // Process.Start returns null when no new process was started; the form then shows
                // a message but still hides and closes.
                if (Process.Start(path, parametros) == null) {
                    MessageBox.Show(Lang.getString("An error happened launching install process. Try again later."), Lang.getString("Operation failed"), MessageBoxButtons.OK);
                }
                this.Hide();
                Program.Close();
            }
            else {
                label4.Text = Lang.getString("Install process failed. Try again later.");
                MessageBox.Show(Lang.getString("An error happened during install process. Try again later."), Lang.getString("Operation failed"), MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Two upper-case hex digits per byte, in order: {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string ToHex(byte[] bytes) {
            StringBuilder builder = new StringBuilder(bytes.Length);
            for (int i = 0; i < bytes.Length; i++) {
                builder.Append(bytes[i].ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Only null and "" count as empty; whitespace does not.
        /// </summary>
        public static bool isEmpty(string cad) {
            if (cad == null)
                return true;
            if (cad.Equals(""))
                return true;
            return false;
        }

        private void button1_Click(object sender, EventArgs e) {
            Program.Close();
        }

        /// <summary>
        /// Replaces each ${name} with its value in ht, dropping unknown names. Example: "-a ${X} -b
        /// ${Y}" with X=1 and Y=2 matches from "${X}" to the end, keeps "-a ", appends 1 and
        /// continues with " -b ${Y}", then keeps " -b " and appends 2, giving "-a 1 -b 2".
        /// </summary>
        private string resolve_expression(string expr, Hashtable ht) {
            StringBuilder vars = new StringBuilder();
            //Este regex coge las variables de los parámetros del script del server para cambiarle el valor
            Regex reg = new Regex( @"\$\{([^}]+)\}(.*)$" );
            do {
                Match a = reg.Match(expr);
                if (! a.Success) {
                    vars.Append(expr);
                    break;
                }
                // Group 0 runs from the first "${" to the end, so trimming its length leaves the
                // text before the placeholder.
                vars.Append(expr.Substring(0, expr.Length - a.Groups[0].Length));
                expr = expr.Substring(expr.Length - a.Groups[2].Length, a.Groups[2].Length);
                string variable = a.Groups[1].ToString();
                // A name missing from ht adds nothing.
                if (ht.ContainsKey(variable))
                    vars.Append(ht[variable]);
            } while (expr.Length > 0);
            return vars.ToString();
        }

        /// <summary>
        /// Lets the user save a copy of the downloaded installer; any failure shows one generic
        /// message.
        /// </summary>
        public void SaveSetupUpdate() {
            try {
                SaveFileDialog oFileDialog = new SaveFileDialog();
                oFileDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                oFileDialog.DefaultExt = ".exe";
                oFileDialog.Filter = "Install files (*.exe)|*.exe";

                //Tuve que añadir esta sentencia debido a que en sistemasmuy específicos se quedaba bloqueada la ventana y no
                //funcionaba, por eso, ahora, con esta sentencia, la saco al foreground y estará disponible para su acceso.
                Exports.SetForegroundWindow(this.Handle.ToInt32());

                DialogResult oResult = oFileDialog.ShowDialog(this);
                // Any result other than Cancel copies the file, overwriting an existing target.
                if (!oResult.Equals(DialogResult.Cancel)) {
                    File.Copy(Path.GetTempPath() + comand, oFileDialog.FileName,true);
                }
            }
            catch (Exception) {
                MessageBox.Show(Lang.getString("An error happened during the copy of install file. Try again later"), Lang.getString("Operation failed"), MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Tray icon clicks toggle the form between shown and hidden.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e) {
            if (this.Visible) {
                this.Visible = false;
            }
            else {
                this.Visible = true;
            }
        }

        private void button1_Click_1(object sender, EventArgs e) {
            Program.Close();
        }
    }
}
