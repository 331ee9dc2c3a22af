using System;
using System.Drawing;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.Firma
{
    partial class MainControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public Panel panelWork;
        public MenuStrip menuStrip1;
        private Label labelTitle;
        private Button butAddFiles;
        private Button butRemoveFile;
        private Button butClearList;
        private DataGridViewWithBars gridFiles;
        private DataGridViewImageColumn colResultado;
        private DataGridViewTextBoxColumn colNombre;
        private DataGridViewTextBoxColumn colEstado;
        private Panel panelCert;
        private Label labelCert;
        private TextBox textCert;
        private Button butSelCert;
        private Button butVerCert;
        private Button butStart;
        private Button butOutputFolder;
        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem addFilesMenu;
        private ToolStripMenuItem removeFileMenu;
        private ToolStripMenuItem clearListMenu;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem startMenu;
        private ToolStripMenuItem outputFolderMenu;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem exitMenu;
        private ToolStripMenuItem certMenu;
        private ToolStripMenuItem selCertMenu;
        private ToolStripMenuItem verCertMenu;
        private ToolStripMenuItem toolsMenu;
        private ToolStripMenuItem configMenu;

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
            this.panelWork = new Panel();
            this.labelTitle = new Label();
            this.butAddFiles = new Button();
            this.butRemoveFile = new Button();
            this.butClearList = new Button();
            this.gridFiles = new DataGridViewWithBars();
            this.colResultado = new DataGridViewImageColumn();
            this.colNombre = new DataGridViewTextBoxColumn();
            this.colEstado = new DataGridViewTextBoxColumn();
            this.panelCert = new Panel();
            this.labelCert = new Label();
            this.textCert = new TextBox();
            this.butSelCert = new Button();
            this.butVerCert = new Button();
            this.butStart = new Button();
            this.butOutputFolder = new Button();
            this.menuStrip1 = new MenuStrip();
            this.fileMenu = new ToolStripMenuItem();
            this.addFilesMenu = new ToolStripMenuItem();
            this.removeFileMenu = new ToolStripMenuItem();
            this.clearListMenu = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.startMenu = new ToolStripMenuItem();
            this.outputFolderMenu = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.exitMenu = new ToolStripMenuItem();
            this.certMenu = new ToolStripMenuItem();
            this.selCertMenu = new ToolStripMenuItem();
            this.verCertMenu = new ToolStripMenuItem();
            this.toolsMenu = new ToolStripMenuItem();
            this.configMenu = new ToolStripMenuItem();
            this.panelWork.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridFiles)).BeginInit();
            this.panelCert.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelWork
            // 
            this.panelWork.AllowDrop = true;
            this.panelWork.Controls.Add(this.labelTitle);
            this.panelWork.Controls.Add(this.butAddFiles);
            this.panelWork.Controls.Add(this.butRemoveFile);
            this.panelWork.Controls.Add(this.butClearList);
            this.panelWork.Controls.Add(this.gridFiles);
            this.panelWork.Controls.Add(this.panelCert);
            this.panelWork.Controls.Add(this.butStart);
            this.panelWork.Controls.Add(this.butOutputFolder);
            this.panelWork.Dock = DockStyle.Fill;
            this.panelWork.Location = new Point(0, 24);
            this.panelWork.Name = "panelWork";
            this.panelWork.Size = new Size(640, 436);
            this.panelWork.TabIndex = 0;
            this.panelWork.DragEnter += new DragEventHandler(this.files_DragEnter);
            this.panelWork.DragDrop += new DragEventHandler(this.files_DragDrop);
            // 
            // labelTitle
            // 
            this.labelTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelTitle.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold, GraphicsUnit.Pixel);
            this.labelTitle.Location = new Point(12, 8);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new Size(616, 24);
            this.labelTitle.TabIndex = 0;
            // 
            // butAddFiles
            // 
            this.butAddFiles.Image = Properties.Resources.ico_selec_archivos;
            this.butAddFiles.ImageAlign = ContentAlignment.MiddleLeft;
            this.butAddFiles.Location = new Point(12, 38);
            this.butAddFiles.Name = "butAddFiles";
            this.butAddFiles.Size = new Size(150, 30);
            this.butAddFiles.TabIndex = 1;
            this.butAddFiles.Text = "Add files";
            this.butAddFiles.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.butAddFiles.Click += new EventHandler(this.butAddFiles_Click);
            // 
            // butRemoveFile
            // 
            this.butRemoveFile.Image = Properties.Resources.eliminar_archivo;
            this.butRemoveFile.ImageAlign = ContentAlignment.MiddleLeft;
            this.butRemoveFile.Location = new Point(168, 38);
            this.butRemoveFile.Name = "butRemoveFile";
            this.butRemoveFile.Size = new Size(150, 30);
            this.butRemoveFile.TabIndex = 2;
            this.butRemoveFile.Text = "Remove file";
            this.butRemoveFile.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.butRemoveFile.Click += new EventHandler(this.butRemoveFile_Click);
            // 
            // butClearList
            // 
            this.butClearList.Image = Properties.Resources.borrar_tabla;
            this.butClearList.ImageAlign = ContentAlignment.MiddleLeft;
            this.butClearList.Location = new Point(324, 38);
            this.butClearList.Name = "butClearList";
            this.butClearList.Size = new Size(150, 30);
            this.butClearList.TabIndex = 3;
            this.butClearList.Text = "Clear list";
            this.butClearList.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.butClearList.Click += new EventHandler(this.butClearList_Click);
            // 
            // gridFiles
            // 
            this.gridFiles.AllowDrop = true;
            this.gridFiles.AllowUserToAddRows = false;
            this.gridFiles.AllowUserToDeleteRows = false;
            this.gridFiles.AllowUserToResizeRows = false;
            this.gridFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.gridFiles.BackgroundColor = Color.White;
            this.gridFiles.Columns.AddRange(new DataGridViewColumn[] { this.colResultado, this.colNombre, this.colEstado });
            this.gridFiles.Location = new Point(12, 74);
            this.gridFiles.Name = "gridFiles";
            this.gridFiles.ReadOnly = true;
            this.gridFiles.RowHeadersVisible = false;
            this.gridFiles.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.gridFiles.Size = new Size(616, 262);
            this.gridFiles.TabIndex = 4;
            this.gridFiles.DragEnter += new DragEventHandler(this.files_DragEnter);
            this.gridFiles.DragDrop += new DragEventHandler(this.files_DragDrop);
            // 
            // colResultado
            // 
            this.colResultado.DataPropertyName = "Resultado";
            this.colResultado.HeaderText = "";
            this.colResultado.Name = "colResultado";
            this.colResultado.Width = 24;
            // 
            // colNombre
            // 
            this.colNombre.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.colNombre.DataPropertyName = "Nombre";
            this.colNombre.HeaderText = "File";
            this.colNombre.Name = "colNombre";
            // 
            // colEstado
            // 
            this.colEstado.DataPropertyName = "Estado";
            this.colEstado.HeaderText = "State";
            this.colEstado.Name = "colEstado";
            this.colEstado.Width = 230;
            // 
            // panelCert
            // 
            this.panelCert.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panelCert.Controls.Add(this.labelCert);
            this.panelCert.Controls.Add(this.textCert);
            this.panelCert.Controls.Add(this.butSelCert);
            this.panelCert.Controls.Add(this.butVerCert);
            this.panelCert.Location = new Point(12, 342);
            this.panelCert.Name = "panelCert";
            this.panelCert.Size = new Size(616, 36);
            this.panelCert.TabIndex = 5;
            // 
            // labelCert
            // 
            this.labelCert.Location = new Point(0, 10);
            this.labelCert.Name = "labelCert";
            this.labelCert.Size = new Size(80, 18);
            this.labelCert.TabIndex = 0;
            this.labelCert.Text = "Certificate:";
            // 
            // textCert
            // 
            this.textCert.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textCert.Location = new Point(80, 7);
            this.textCert.Name = "textCert";
            this.textCert.ReadOnly = true;
            this.textCert.Size = new Size(330, 20);
            this.textCert.TabIndex = 1;
            // 
            // butSelCert
            // 
            this.butSelCert.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.butSelCert.Image = Properties.Resources.sel_certificado;
            this.butSelCert.ImageAlign = ContentAlignment.MiddleLeft;
            this.butSelCert.Location = new Point(416, 3);
            this.butSelCert.Name = "butSelCert";
            this.butSelCert.Size = new Size(97, 30);
            this.butSelCert.TabIndex = 2;
            this.butSelCert.Text = "Select";
            this.butSelCert.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.butSelCert.Click += new EventHandler(this.butSelCert_Click);
            // 
            // butVerCert
            // 
            this.butVerCert.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.butVerCert.Image = Properties.Resources.ver_certificado;
            this.butVerCert.ImageAlign = ContentAlignment.MiddleLeft;
            this.butVerCert.Location = new Point(519, 3);
            this.butVerCert.Name = "butVerCert";
            this.butVerCert.Size = new Size(97, 30);
            this.butVerCert.TabIndex = 3;
            this.butVerCert.Text = "View";
            this.butVerCert.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.butVerCert.Click += new EventHandler(this.butVerCert_Click);
            // 
            // butStart
            // 
            this.butStart.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.butStart.Image = Properties.Resources.iniciar_proceso;
            this.butStart.ImageAlign = ContentAlignment.MiddleLeft;
            this.butStart.Location = new Point(12, 388);
            this.butStart.Name = "butStart";
            this.butStart.Size = new Size(150, 36);
            this.butStart.TabIndex = 6;
            this.butStart.Text = "Start";
            this.butStart.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.butStart.Click += new EventHandler(this.butStart_Click);
            // 
            // butOutputFolder
            // 
            this.butOutputFolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.butOutputFolder.Image = Properties.Resources.ico_vercarpetasalida;
            this.butOutputFolder.ImageAlign = ContentAlignment.MiddleLeft;
            this.butOutputFolder.Location = new Point(168, 388);
            this.butOutputFolder.Name = "butOutputFolder";
            this.butOutputFolder.Size = new Size(180, 36);
            this.butOutputFolder.TabIndex = 7;
            this.butOutputFolder.Text = "Output folder";
            this.butOutputFolder.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.butOutputFolder.Click += new EventHandler(this.butOutputFolder_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] { this.fileMenu, this.certMenu, this.toolsMenu });
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(640, 24);
            this.menuStrip1.TabIndex = 1;
            // 
            // fileMenu
            // 
            this.fileMenu.DropDownItems.AddRange(new ToolStripItem[] { this.addFilesMenu, this.removeFileMenu, this.clearListMenu, this.toolStripSeparator1, this.startMenu, this.outputFolderMenu, this.toolStripSeparator2, this.exitMenu });
            this.fileMenu.Name = "fileMenu";
            this.fileMenu.Text = "File";
            this.addFilesMenu.Image = Properties.Resources.ico_selec_archivos;
            this.addFilesMenu.Name = "addFilesMenu";
            this.addFilesMenu.Text = "Add files...";
            this.addFilesMenu.Click += new EventHandler(this.butAddFiles_Click);
            this.removeFileMenu.Image = Properties.Resources.eliminar_archivo;
            this.removeFileMenu.Name = "removeFileMenu";
            this.removeFileMenu.Text = "Remove file";
            this.removeFileMenu.Click += new EventHandler(this.butRemoveFile_Click);
            this.clearListMenu.Image = Properties.Resources.borrar_tabla;
            this.clearListMenu.Name = "clearListMenu";
            this.clearListMenu.Text = "Clear list";
            this.clearListMenu.Click += new EventHandler(this.butClearList_Click);
            this.startMenu.Image = Properties.Resources.iniciar_proceso;
            this.startMenu.Name = "startMenu";
            this.startMenu.Text = "Start";
            this.startMenu.Click += new EventHandler(this.butStart_Click);
            this.outputFolderMenu.Image = Properties.Resources.ico_vercarpetasalida;
            this.outputFolderMenu.Name = "outputFolderMenu";
            this.outputFolderMenu.Text = "Open output folder";
            this.outputFolderMenu.Click += new EventHandler(this.butOutputFolder_Click);
            this.exitMenu.Image = Properties.Resources.salir;
            this.exitMenu.Name = "exitMenu";
            this.exitMenu.Text = "Exit";
            this.exitMenu.Click += new EventHandler(this.exitMenu_Click);
            // 
            // certMenu
            // 
            this.certMenu.DropDownItems.AddRange(new ToolStripItem[] { this.selCertMenu, this.verCertMenu });
            this.certMenu.Name = "certMenu";
            this.certMenu.Text = "Certificate";
            this.selCertMenu.Image = Properties.Resources.sel_certificado;
            this.selCertMenu.Name = "selCertMenu";
            this.selCertMenu.Text = "Select certificate...";
            this.selCertMenu.Click += new EventHandler(this.butSelCert_Click);
            this.verCertMenu.Image = Properties.Resources.ver_certificado;
            this.verCertMenu.Name = "verCertMenu";
            this.verCertMenu.Text = "View certificate";
            this.verCertMenu.Click += new EventHandler(this.butVerCert_Click);
            // 
            // toolsMenu
            // 
            this.toolsMenu.DropDownItems.AddRange(new ToolStripItem[] { this.configMenu });
            this.toolsMenu.Name = "toolsMenu";
            this.toolsMenu.Text = "Tools";
            this.configMenu.Image = Properties.Resources.configuracion;
            this.configMenu.Name = "configMenu";
            this.configMenu.Text = "Configuration...";
            this.configMenu.Click += new EventHandler(this.configMenu_Click);
            // 
            // MainControl
            // 
            this.ClientSize = new Size(640, 460);
            this.Controls.Add(this.panelWork);
            this.Controls.Add(this.menuStrip1);
            this.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainControl";
            this.Text = "Sign";
            this.panelWork.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridFiles)).EndInit();
            this.panelCert.ResumeLayout(false);
            this.panelCert.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
