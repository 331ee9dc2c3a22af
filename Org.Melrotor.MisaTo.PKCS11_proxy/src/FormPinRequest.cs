/*
 * Modal PIN prompt. The caller sets nameModule before showing the form; OnLoad builds the prompt
 * from it, and Accept copies the masked entry into pin and closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    /// <summary>
    /// Petición del PIN de un token. Con Aceptar, pin tiene el PIN introducido.
    /// </summary>
    public class FormPinRequest : Form
    {
        /// <summary>
        /// Read only in OnLoad, so it must be set before the form is shown.
        /// </summary>
        public string nameModule;
        public string pin;

        private Language lang;
        private Label lModule;
        private Label lPin;
        private TextBox tbPin;
        private Button bAccept;
        private Button bCancel;

        public FormPinRequest(Language lang)
        {
            this.lang = lang;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lModule = new Label() { Location = new Point(12, 12), Size = new Size(270, 20) };
            lPin = new Label() { Text = "PIN:", Location = new Point(12, 42), Size = new Size(50, 20) };
            tbPin = new TextBox() { Location = new Point(70, 40), Size = new Size(212, 20), UseSystemPasswordChar = true };
            bAccept = new Button() { Text = "Accept", Location = new Point(126, 74), Size = new Size(75, 23) };
            bCancel = new Button() { Text = "Cancel", Location = new Point(207, 74), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };
            bAccept.Click += new EventHandler(bAccept_Click);
            Controls.AddRange(new Control[] { lModule, lPin, tbPin, bAccept, bCancel });
            AcceptButton = bAccept;
            CancelButton = bCancel;
            ClientSize = new Size(294, 108);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "PIN";
        }

        protected override void OnLoad(EventArgs e)
        {
            lModule.Text = lang.getString("Enter the PIN of") + " " + nameModule;
            base.OnLoad(e);
        }

        private void bAccept_Click(object sender, EventArgs e)
        {
            pin = tbPin.Text;
            // Closes the modal dialog. Cancel closes without setting pin.
            DialogResult = DialogResult.OK;
        }
    }
}
