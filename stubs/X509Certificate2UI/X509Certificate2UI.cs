// Stand-in for System.Security.Cryptography.X509Certificates.X509Certificate2UI (System.Security),
// whose SelectFromCollection throws NotImplementedException under Mono. A plain WinForms picker with
// the members the suite calls; compiled into the assemblies that call it, where it takes the place of
// the framework class (same name and namespace).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            return SelectFromCollection(certificates, title, message, selectionFlag, IntPtr.Zero);
        }

        /// <summary>
        /// Lists subject, issuer and expiry of each certificate; OK returns the selected ones (one with
        /// SingleSelection), Cancel an empty collection.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag, IntPtr hwndParent)
        {
            // Unlike the framework class, which throws ArgumentException for a selectionFlag other
            // than SingleSelection or MultiSelection, this stub accepts any value and treats it as
            // single selection.
            X509Certificate2Collection selected = new X509Certificate2Collection();
            using (Form form = new Form())
            {
                form.Text = title;
                form.ClientSize = new Size(600, 300);
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;

                Label label = new Label { Text = message, Dock = DockStyle.Top, Height = 24 };
                ListView list = new ListView
                {
                    Dock = DockStyle.Fill,
                    View = View.Details,
                    FullRowSelect = true,
                    HideSelection = false,
                    MultiSelect = selectionFlag == X509SelectionFlag.MultiSelection
                };
                list.Columns.Add("Subject", 260);
                list.Columns.Add("Issuer", 200);
                list.Columns.Add("Expiration", 120);
                foreach (X509Certificate2 cert in certificates)
                {
                    ListViewItem item = new ListViewItem(new string[] { cert.GetNameInfo(X509NameType.SimpleName, false),
                        cert.GetNameInfo(X509NameType.SimpleName, true), cert.NotAfter.ToShortDateString() });
                    item.Tag = cert;
                    list.Items.Add(item);
                }
                if (list.Items.Count > 0)
                {
                    list.Items[0].Selected = true;
                }

                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                list.DoubleClick += delegate { form.DialogResult = DialogResult.OK; };

                form.Controls.Add(list);
                form.Controls.Add(label);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                // Control.FromHandle finds only WinForms controls of this process, so any other
                // window handle leaves the dialog without an owner, whereas the framework gives
                // hwndParent to the native dialog as its owner.
                IWin32Window owner = hwndParent != IntPtr.Zero ? Control.FromHandle(hwndParent) : null;
                if (form.ShowDialog(owner) == DialogResult.OK)
                {
                    foreach (ListViewItem item in list.SelectedItems)
                    {
                        selected.Add((X509Certificate2)item.Tag);
                    }
                }
            }
            return selected;
        }
    }
}
