using System;
using System.Drawing;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.Firma
{
    partial class PdfSigCustomText
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox textBoxCustomText;
        private TextBox textBoxShowTest;
        private Button buttonDate;
        private Button buttonReason;
        private Button buttonLocation;
        private Button buttonCertHash;
        private Button buttonVersion;
        private Button buttonCondSep;
        private GroupBox groupBox1;
        private Button buttonCAName;
        private Button buttonSigner;
        private CheckBox checkBoxWithLabels;
        private Button buttonAccept;
        private Button buttonCancel;
        private Button buttonEmail;
        private Button buttonIssuerCAName;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBoxCustomText = new System.Windows.Forms.TextBox();
            this.textBoxShowTest = new System.Windows.Forms.TextBox();
            this.buttonDate = new System.Windows.Forms.Button();
            this.buttonReason = new System.Windows.Forms.Button();
            this.buttonLocation = new System.Windows.Forms.Button();
            this.buttonCertHash = new System.Windows.Forms.Button();
            this.buttonVersion = new System.Windows.Forms.Button();
            this.buttonCondSep = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.buttonIssuerCAName = new System.Windows.Forms.Button();
            this.buttonEmail = new System.Windows.Forms.Button();
            this.checkBoxWithLabels = new System.Windows.Forms.CheckBox();
            this.buttonCAName = new System.Windows.Forms.Button();
            this.buttonSigner = new System.Windows.Forms.Button();
            this.buttonAccept = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxCustomText
            // 
            this.textBoxCustomText.Location = new System.Drawing.Point(12, 128);
            this.textBoxCustomText.Multiline = true;
            this.textBoxCustomText.Name = "textBoxCustomText";
            this.textBoxCustomText.Size = new System.Drawing.Size(554, 146);
            this.textBoxCustomText.TabIndex = 20;
            this.textBoxCustomText.TextChanged += new System.EventHandler(this.textBoxCustomText_TextChanged);
            // 
            // textBoxShowTest
            // 
            this.textBoxShowTest.Location = new System.Drawing.Point(12, 280);
            this.textBoxShowTest.Multiline = true;
            this.textBoxShowTest.Name = "textBoxShowTest";
            this.textBoxShowTest.ReadOnly = true;
            this.textBoxShowTest.Size = new System.Drawing.Size(554, 146);
            this.textBoxShowTest.TabIndex = 0;
            this.textBoxShowTest.TabStop = false;
            // 
            // buttonDate
            // 
            this.buttonDate.BackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonDate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonDate.Location = new System.Drawing.Point(419, 19);
            this.buttonDate.Name = "buttonDate";
            this.buttonDate.Size = new System.Drawing.Size(113, 23);
            this.buttonDate.TabIndex = 4;
            this.buttonDate.Text = "Date";
            this.buttonDate.UseVisualStyleBackColor = false;
            this.buttonDate.Click += new System.EventHandler(this.buttonMacro_Click);
            // 
            // buttonReason
            // 
            this.buttonReason.BackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonReason.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonReason.Location = new System.Drawing.Point(162, 19);
            this.buttonReason.Name = "buttonReason";
            this.buttonReason.Size = new System.Drawing.Size(105, 23);
            this.buttonReason.TabIndex = 2;
            this.buttonReason.Text = "Reason";
            this.buttonReason.UseVisualStyleBackColor = false;
            this.buttonReason.Click += new System.EventHandler(this.buttonMacro_Click);
            // 
            // buttonLocation
            // 
            this.buttonLocation.BackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonLocation.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonLocation.Location = new System.Drawing.Point(278, 19);
            this.buttonLocation.Name = "buttonLocation";
            this.buttonLocation.Size = new System.Drawing.Size(120, 23);
            this.buttonLocation.TabIndex = 3;
            this.buttonLocation.Text = "Location";
            this.buttonLocation.UseVisualStyleBackColor = false;
            this.buttonLocation.Click += new System.EventHandler(this.buttonMacro_Click);
            // 
            // buttonCertHash
            // 
            this.buttonCertHash.BackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonCertHash.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCertHash.Location = new System.Drawing.Point(162, 52);
            this.buttonCertHash.Name = "buttonCertHash";
            this.buttonCertHash.Size = new System.Drawing.Size(105, 23);
            this.buttonCertHash.TabIndex = 6;
            this.buttonCertHash.Text = "Cert Hash";
            this.buttonCertHash.UseVisualStyleBackColor = false;
            this.buttonCertHash.Click += new System.EventHandler(this.buttonMacro_Click);
            // 
            // buttonVersion
            // 
            this.buttonVersion.BackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonVersion.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonVersion.Location = new System.Drawing.Point(419, 52);
            this.buttonVersion.Name = "buttonVersion";
            this.buttonVersion.Size = new System.Drawing.Size(113, 23);
            this.buttonVersion.TabIndex = 8;
            this.buttonVersion.Text = "Product Version";
            this.buttonVersion.UseVisualStyleBackColor = false;
            this.buttonVersion.Click += new System.EventHandler(this.buttonMacro_Click);
            // 
            // buttonCondSep
            // 
            this.buttonCondSep.BackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonCondSep.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCondSep.Location = new System.Drawing.Point(6, 52);
            this.buttonCondSep.Name = "buttonCondSep";
            this.buttonCondSep.Size = new System.Drawing.Size(136, 23);
            this.buttonCondSep.TabIndex = 5;
            this.buttonCondSep.Text = "Conditional Separator";
            this.buttonCondSep.UseVisualStyleBackColor = false;
            this.buttonCondSep.Click += new System.EventHandler(this.buttonMacro_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.buttonIssuerCAName);
            this.groupBox1.Controls.Add(this.buttonEmail);
            this.groupBox1.Controls.Add(this.checkBoxWithLabels);
            this.groupBox1.Controls.Add(this.buttonCAName);
            this.groupBox1.Controls.Add(this.buttonSigner);
            this.groupBox1.Controls.Add(this.buttonReason);
            this.groupBox1.Controls.Add(this.buttonCondSep);
            this.groupBox1.Controls.Add(this.buttonDate);
            this.groupBox1.Controls.Add(this.buttonVersion);
            this.groupBox1.Controls.Add(this.buttonLocation);
            this.groupBox1.Controls.Add(this.buttonCertHash);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(554, 110);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Macros";
            // 
            // buttonIssuerCAName
            // 
            this.buttonIssuerCAName.BackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonIssuerCAName.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonIssuerCAName.Location = new System.Drawing.Point(162, 85);
            this.buttonIssuerCAName.Name = "buttonIssuerCAName";
            this.buttonIssuerCAName.Size = new System.Drawing.Size(105, 23);
            this.buttonIssuerCAName.TabIndex = 11;
            this.buttonIssuerCAName.Text = "Issuer CA Name";
            this.buttonIssuerCAName.UseVisualStyleBackColor = false;
            this.buttonIssuerCAName.Click += new System.EventHandler(this.buttonMacro_Click);
            // 
            // buttonEmail
            // 
            this.buttonEmail.BackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonEmail.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonEmail.Location = new System.Drawing.Point(6, 85);
            this.buttonEmail.Name = "buttonEmail";
            this.buttonEmail.Size = new System.Drawing.Size(136, 23);
            this.buttonEmail.TabIndex = 10;
            this.buttonEmail.Text = "Email";
            this.buttonEmail.UseVisualStyleBackColor = false;
            this.buttonEmail.Click += new System.EventHandler(this.buttonMacro_Click);
            // 
            // checkBoxWithLabels
            // 
            this.checkBoxWithLabels.AutoSize = true;
            this.checkBoxWithLabels.Checked = true;
            this.checkBoxWithLabels.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxWithLabels.Location = new System.Drawing.Point(388, 87);
            this.checkBoxWithLabels.Name = "checkBoxWithLabels";
            this.checkBoxWithLabels.Size = new System.Drawing.Size(75, 17);
            this.checkBoxWithLabels.TabIndex = 9;
            this.checkBoxWithLabels.Text = "Add labels";
            this.checkBoxWithLabels.UseVisualStyleBackColor = true;
            // 
            // buttonCAName
            // 
            this.buttonCAName.BackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonCAName.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCAName.Location = new System.Drawing.Point(278, 52);
            this.buttonCAName.Name = "buttonCAName";
            this.buttonCAName.Size = new System.Drawing.Size(120, 23);
            this.buttonCAName.TabIndex = 7;
            this.buttonCAName.Text = "Root CA Name";
            this.buttonCAName.UseVisualStyleBackColor = false;
            this.buttonCAName.Click += new System.EventHandler(this.buttonMacro_Click);
            // 
            // buttonSigner
            // 
            this.buttonSigner.BackColor = System.Drawing.SystemColors.ControlLight;
            this.buttonSigner.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonSigner.Location = new System.Drawing.Point(6, 19);
            this.buttonSigner.Name = "buttonSigner";
            this.buttonSigner.Size = new System.Drawing.Size(136, 23);
            this.buttonSigner.TabIndex = 1;
            this.buttonSigner.Text = "Signer";
            this.buttonSigner.UseVisualStyleBackColor = false;
            this.buttonSigner.Click += new System.EventHandler(this.buttonMacro_Click);
            // 
            // buttonAccept
            // 
            this.buttonAccept.Location = new System.Drawing.Point(12, 432);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new System.Drawing.Size(79, 23);
            this.buttonAccept.TabIndex = 21;
            this.buttonAccept.Text = "&Accept";
            this.buttonAccept.UseVisualStyleBackColor = true;
            this.buttonAccept.Click += new System.EventHandler(this.buttonAccept_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(487, 432);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(79, 23);
            this.buttonCancel.TabIndex = 21;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // PdfSigCustomText
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(578, 460);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBoxShowTest);
            this.Controls.Add(this.textBoxCustomText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PdfSigCustomText";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Custom Text Signature";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
