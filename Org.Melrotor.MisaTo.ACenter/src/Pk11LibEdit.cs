/*
 * Modal dialog for entering or editing a PKCS#11 library's descriptive name and file path. The
 * caller passes the names already in use. Accept rejects empty fields or a name in that list;
 * otherwise it builds a new PKCS11Library, sets DialogResult to OK and closes. The caller then
 * reads the result through getConfiguredLibrary, which is null after a cancel. The editing
 * constructor only prefills the text boxes, so the result is always a new object, never the one
 * passed in.
 */
using Org.Melrotor.MisaTo.PKCS11_proxy;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.ACenter
{
    public class Pk11LibEdit : Form
    {
        /// <summary>
        /// Names the entered descriptive name must not match; List.Contains compares exact,
        /// case-sensitive strings.
        /// </summary>
        private List<string> restringidos;
        private PKCS11Library libreria;
        private IContainer components;
        private Button button1;
        private Button button5;
        private TextBox tb_path;
        private Label label2;
        private TextBox tb_descname;
        private Label label1;
        private Button button_search;

        /// <summary>
        /// Any call throws, so only the two public constructors produce a dialog.
        /// </summary>
        private Pk11LibEdit()
        {
            throw new Exception("Ha de llamarse a alguno de los otros dos constructores");
        }

        public Pk11LibEdit(List<string> restringed)
        {
            this.InitializeComponent();
            this.restringidos = restringed;
            Lang.changeFormLang(this);
        }

        public Pk11LibEdit(PKCS11Library lib, List<string> restringed)
        {
            this.InitializeComponent();
            this.restringidos = restringed;
            this.tb_descname.Text = lib.Nombre;
            this.tb_path.Text = lib.Ruta;
            Lang.changeFormLang(this);
        }

        public PKCS11Library getConfiguredLibrary()
        {
            return this.libreria;
        }

        /// <summary>
        /// Checks run in order: both fields filled, then the name not in restringidos. For example,
        /// name "Card" with an empty path shows the warning, leaves libreria null and keeps the
        /// dialog open for correction.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            if (Utils.isEmpty(tb_descname.Text) || Utils.isEmpty(tb_path.Text))
            {
                MessageBox.Show(Lang.getString("All the fields marked with * must be introduced before accepting."), Lang.getString("Warning"), MessageBoxButtons.OK);
                libreria = null;
                return;
            }

            if (restringidos.Contains(tb_descname.Text))
            {
                MessageBox.Show(Lang.getString("New Library Data can't have a repeated descriptive name."), Lang.getString("Warning"), MessageBoxButtons.OK);
                libreria = null;
                return;
            }

            libreria = new PKCS11Library();
            libreria.Nombre = tb_descname.Text;
            libreria.Ruta = tb_path.Text;
            this.DialogResult = DialogResult.OK; this.Close();
        }

        /// <summary>
        /// Also reached through Esc, since button1 is the form's CancelButton.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel; this.Close();
        }

        /// <summary>
        /// Only fills the path box. Cancelling the file picker leaves the current text untouched.
        /// The translated filter must keep the pipe-separated label/pattern pairs.
        /// </summary>
        private void button_search_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            
            openFileDialog.Title = Lang.getString("Select your Pkcs11 library");
            openFileDialog.Filter = Lang.getString("Library |*.dll|All files|*.*");
            if ((openFileDialog.ShowDialog()).Equals(DialogResult.Cancel))
                return;
            this.tb_path.Text = openFileDialog.FileName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Pk11LibEdit));
            this.button1 = new Button();
            this.button5 = new Button();
            this.tb_path = new TextBox();
            this.label2 = new Label();
            this.tb_descname = new TextBox();
            this.label1 = new Label();
            this.button_search = new Button();
            this.SuspendLayout();

            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.ImeMode = ImeMode.NoControl;
            this.button1.Location = new Point(322, 146);
            this.button1.Name = "button1";
            this.button1.Size = new Size(92, 27);
            this.button1.TabIndex = 18;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button5.ImeMode = ImeMode.NoControl;
            this.button5.Location = new Point(224, 146);
            this.button5.Name = "button5";
            this.button5.Size = new Size(92, 27);
            this.button5.TabIndex = 17;
            this.button5.Text = "Accept";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new EventHandler(this.button5_Click);
            this.tb_path.Location = new Point(14, 96);
            this.tb_path.Name = "tb_path";
            this.tb_path.Size = new Size(302, 20);
            this.tb_path.TabIndex = 16;
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 11.5f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.label2.ImeMode = ImeMode.NoControl;
            this.label2.Location = new Point(12, 73);
            this.label2.Name = "label2";
            this.label2.Size = new Size(353, 15);
            this.label2.TabIndex = 15;
            this.label2.Text = "Enter the Path where the Library is located on your computer: (*)";
            this.tb_descname.Location = new Point(12, 39);
            this.tb_descname.Name = "tb_descname";
            this.tb_descname.Size = new Size(304, 20);
            this.tb_descname.TabIndex = 14;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 11.5f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.label1.ImeMode = ImeMode.NoControl;
            this.label1.Location = new Point(12, 17);
            this.label1.Name = "label1";
            this.label1.Size = new Size(301, 15);
            this.label1.TabIndex = 13;
            this.label1.Text = "Enter the Descriptive Name for the PKCS11 Library: (*)";
            this.button_search.Location = new Point(339, 94);
            this.button_search.Name = "button_search";
            this.button_search.Size = new Size(75, 23);
            this.button_search.TabIndex = 19;
            this.button_search.Text = "Search";
            this.button_search.UseVisualStyleBackColor = true;
            this.button_search.Click += new EventHandler(this.button_search_Click);
            base.AcceptButton = this.button5;
            base.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.button1;
            this.ClientSize = new Size(427, 0xb9);
            base.Controls.Add(this.button_search);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.button5);
            base.Controls.Add(this.tb_path);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.tb_descname);
            base.Controls.Add(this.label1);
            this.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.Name = "Pk11LibEdit";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Pkcs11 Library";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
