/*
 * Tests the updater by compiling a tiny installer into a served folder, serving it from a local
 * UpdateServer, and running the updater's non-public Main on its own STA thread with that server
 * given as a custom proxy. RunUpdater polls every 300 ms. Each time it posts to the updater thread
 * a pass over the open forms that clicks, once per form, the button the test's answer function
 * names, and records each answered form's title. The tests then check the titles seen and the
 * installer's output file or a saved copy. Dispose resets the connection config and deletes the
 * temp folders.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using global::Actualizador;
using Microsoft.CSharp;
using Org.Melrotor.MisaTo.NortaRio;
using Xunit;

namespace Security.Tests.Actualizador
{
    // The updater sets the process-wide Connection.defaultConnectionConfig: run alone.
    [CollectionDefinition("Actualizador", DisableParallelization = true)]
    public class ActualizadorCollection { }

    [Collection("Actualizador")]
    public class ActualizadorTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "upd-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A GUID in the installer name makes every served name unique, which Dispose relies on
        /// when it deletes files of those names from the system temp folder.
        /// </summary>
        private readonly string setup = "setup-" + Guid.NewGuid().ToString("N") + ".exe";
        private readonly string output;

        public ActualizadorTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "served"));
            output = Path.Combine(dir, "installed.txt");
            // a small installer: writes the file given as its first parameter
            CompilerResults res = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(dir, "served", setup) },
                "class Setup { static void Main(string[] a) { System.IO.File.WriteAllText(a[0], \"installed\"); } }");
            // The installer must compile; it writes "installed" to the path in its first argument.
            Assert.False(res.Errors.HasErrors);
        }

        public void Dispose()
        {
            // Resets the process-wide defaultConnectionConfig that the updater set during the
            // test.
            Connection.defaultConnectionConfig.UnSerializeAsString("0");
            foreach (string served in Directory.GetFiles(Path.Combine(dir, "served")))
                File.Delete(Path.Combine(Path.GetTempPath(), Path.GetFileName(served)));
            Directory.Delete(dir, true);
        }

        // Runs the updater as from its command line, against the stand-in server reached as the proxy;
        // each dialog it opens is answered by pressing the button `answer` names for it.
        private List<string> RunUpdater(bool serverUp, Func<Form, string> answer)
        {
            // Port 0 lets the server pick its port, read back below; it is given the installer
            // parameter ${OUT}, which the first test expects to end up as the OUT= path passed to
            // the updater.
            UpdateServer.Server server = new UpdateServer.Server(0, Path.Combine(dir, "served"), setup, "${OUT}");
            server.Start();
            int port = server.Port;
            // Stopping after reading the port leaves a port with nothing listening, for the
            // server-down case.
            if (!serverUp)
                server.Stop();
            string proxy = new ConnectionConfig(ConnectionConfig.modeType.CUSTOM_PROXY, "127.0.0.1", port).SerializeAsString();
            List<string> seen = new List<string>();
            // exceptionMsg is static and may still hold a message from an earlier run.
            InfoForm.exceptionMsg = null;
            ThisThreadContext context = null;
            Thread ui = new Thread(() => {
                // Mono hands every WinForms completion to the first UI thread of the process, which
                // another test may have ended: hand them to this thread, as in the updater's own process.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                context = new ThisThreadContext();
                SynchronizationContext.SetSynchronizationContext(context);
                try {
                    // Main is private and static, so it is reached through reflection, with the
                    // same arguments as a command line.
                    typeof(global::Actualizador.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                        .Invoke(null, new object[] { new string[] { "PRODUCT", proxy, "OUT=" + output } });
                } finally {
                    WindowsFormsSynchronizationContext.AutoInstall = true;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            HashSet<Form> answered = new HashSet<Form>();
            DateTime end = DateTime.Now.AddSeconds(60);
            // Waits up to 300 ms per round for the updater to exit, failing the test after 60
            // seconds.
            while (!ui.Join(300)) {
                Assert.True(DateTime.Now < end, "the updater did not finish");
                // context is null until the thread has set it; ?. skips those rounds.
                context?.Post(_ => {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) {
                        // Forms on another thread, hidden, or already answered are skipped; a null
                        // answer leaves a form alone.
                        string button = f.InvokeRequired || !f.Visible || answered.Contains(f) ? null : answer(f);
                        Button b = button == null ? null : Find<Button>(f, c => c.Text == button);
                        // A disabled button is retried next round, since the form is not yet
                        // marked answered; BeginInvoke runs the click after this pass, so a modal
                        // dialog it opens does not block the pass.
                        if (b != null && b.Enabled) {
                            answered.Add(f);
                            seen.Add(f.Text);
                            f.BeginInvoke(new Action(b.PerformClick));
                        }
                    }
                }, null);
            }
            server.Stop();
            return seen;
        }

        /// <summary>
        /// Posts through a control created on the thread that builds the context, so every posted
        /// callback runs on the updater's thread.
        /// </summary>
        private class ThisThreadContext : SynchronizationContext
        {
            private readonly Control control = new Control();

            public ThisThreadContext()
            {
                control.CreateControl();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                control.BeginInvoke(d, state);
            }
        }

        /// <summary>
        /// Depth-first over child controls, returning the first match in control order, or null.
        /// </summary>
        private static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control c in parent.Controls) {
                T found = c is T && match((T)c) ? (T)c : Find(c, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        private static string Label3(Form f)
        {
            return f.Controls["label3"].Text;
        }

        [Fact]
        public void DownloadsChecksAndInstallsWithTheVariables()
        {
            // more files than the two connections a host is allowed at a time
            File.WriteAllText(Path.Combine(dir, "served", "readme-" + setup + ".txt"), "readme");
            File.WriteAllText(Path.Combine(dir, "served", "notes-" + setup + ".txt"), "notes");
            // InfoForm is never answered here; any other form gets "Yes", and only one form may
            // appear.
            List<string> seen = RunUpdater(true, f => f is InfoForm ? null : "Yes");
            Assert.Equal(new[] { "Update process - MisaTo" }, seen);
            // The installer runs in its own process, so its file is polled for up to 100 × 100 ms.
            for (int i = 0; i < 100 && !File.Exists(output); i++)
                Thread.Sleep(100);
            Assert.Equal("installed", File.ReadAllText(output));
        }

        [Fact]
        public void SavesTheInstallerWhereChosen()
        {
            string saved = Path.Combine(dir, "saved.exe");
            List<string> seen = RunUpdater(true, f => {
                if (f is InfoForm)
                    return null;
                // The save dialog is told apart by its editable combo box; every other form is
                // declined, so two forms are answered.
                ComboBox name = Find<ComboBox>(f, c => c.DropDownStyle == ComboBoxStyle.DropDown);
                if (name == null)
                    return "No";
                name.Text = saved;
                return "Save";
            });
            Assert.Equal(2, seen.Count);
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "served", setup)), File.ReadAllBytes(saved));
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void Sha1MismatchStopsBeforeInstalling()
        {
            // A .sha1 file that does not match the installer.
            File.WriteAllText(Path.Combine(dir, "served", setup + ".sha1"), new string('0', 40));
            string message = null;
            List<string> seen = RunUpdater(true, f => {
                if (f is InfoForm)
                    return null;
                // The message is read from the InfoForm while the other dialog is being answered.
                message = Label3(Application.OpenForms.OfType<InfoForm>().First());
                return "OK";
            });
            Assert.Equal(new[] { "Operation failed" }, seen);
            Assert.StartsWith("Invalid or corrupt downloaded files", message);
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void ServerDownShowsTheError()
        {
            // The InfoForm is closed only once label3 shows text; every other form gets "OK".
            List<string> seen = RunUpdater(false, f => f is InfoForm ? (Label3(f).Length > 0 ? "Close" : null) : "OK");
            Assert.Equal(new[] { "Operation failed", "Update process - MisaTo" }, seen);
            Assert.False(File.Exists(output));
        }
    }
}
