/*
 * Fills a PanelNews with its own controls: a header strip with title and subscribe labels, a
 * picture box, a one-column info table and a hidden loading image. The overridden members only
 * expose or toggle these fields for the base class. The constructor builds the controls first and
 * only then calls base.Initialize with the news data, url and image, so any use of the overridden
 * members during that call finds the controls already created.
 */
using Org.Melrotor.MisaTo.ACenter.Properties;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.ACenter
{
    public class PanelPersonalizado : PanelNews
    {
        private IContainer components;
        private Panel panelInfoPers;
        private Panel panel3;
        private Label labelTitulo;
        private TableLayoutPanel customInfo;
        private PictureBox customImage;
        private PictureBox newsWait;
        private Label subsLab;

        public PanelPersonalizado(DatosNoticias not_d, string url, Image img)
        {
            this.InitializeComponent();
            base.Initialize(not_d, url, img);
            Lang.changeFormLang(this);
        }

        /// <summary>
        /// Shows or hides the loading picture; it starts hidden.
        /// </summary>
        protected override bool waitState
        {
            get
            {
                return this.newsWait.Visible;
            }

            set
            {
                this.newsWait.Visible = value;
            }
        }

        protected override void setImage(Image img)
        {
            this.customImage.Image = img;
            
        }

        /// <summary>
        /// The setter only rebinds the field; it does not add the new label to panel3 or remove the
        /// old one.
        /// </summary>
        protected override Label tituloLabel
        {
            get
            {
                return this.labelTitulo;
            }

            set
            {
                this.labelTitulo = value;
            }
        }

        protected override Label subscribLabel
        {
            get
            {
                return this.subsLab;
            }

            set
            {
                this.subsLab = value;
            }
        }

        protected override TableLayoutPanel tableNews
        {
            get
            {
                return this.customInfo;
            }

            set
            {
                this.customInfo = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The header panel3 spans the full 448-pixel (0x1c0) width at the top. customInfo is held
        /// at 354 pixels (0x162) wide and grows downward through AutoSize, up to 10000 (0x2710).
        /// subsLab starts hidden, and its text and title text are set later or through the language
        /// pass.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PanelPersonalizado));
            this.panelInfoPers = new Panel();
            this.newsWait = new PictureBox();
            this.customInfo = new TableLayoutPanel();
            this.customImage = new PictureBox();
            this.panel3 = new Panel();
            this.subsLab = new Label();
            this.labelTitulo = new Label();
            this.panelInfoPers.SuspendLayout();
            ((ISupportInitialize)(this.newsWait)).BeginInit();
            ((ISupportInitialize)(this.customImage)).BeginInit();
            this.panel3.SuspendLayout();
            base.SuspendLayout();
            this.panelInfoPers.Controls.Add(this.newsWait);
            this.panelInfoPers.Controls.Add(this.customInfo);
            this.panelInfoPers.Controls.Add(this.customImage);
            this.panelInfoPers.Controls.Add(this.panel3);
            this.panelInfoPers.Dock = DockStyle.Fill;
            this.panelInfoPers.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
            this.panelInfoPers.Location = new Point(0, 0);
            this.panelInfoPers.Name = "panelInfoPers";
            this.panelInfoPers.Size = new Size(0x1c0, 0x88);
            this.panelInfoPers.TabIndex = 0;
            this.newsWait.Image = Properties.Resources.news_loading;
            this.newsWait.ImeMode = ImeMode.NoControl;
            this.newsWait.Location = new Point(200, 0x40);
            this.newsWait.Name = "newsWait";
            this.newsWait.Size = new Size(0x36, 0x37);
            this.newsWait.TabIndex = 0x12;
            this.newsWait.TabStop = false;
            this.newsWait.Visible = false;
            this.customInfo.Anchor = AnchorStyles.None;
            this.customInfo.AutoSize = true;
            this.customInfo.ColumnCount = 1;
            this.customInfo.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            this.customInfo.Location = new Point(0x5c, 40);
            this.customInfo.MaximumSize = new Size(0x162, 0x2710);
            this.customInfo.MinimumSize = new Size(0x162, 0);
            this.customInfo.Name = "customInfo";
            this.customInfo.RightToLeft = RightToLeft.No;
            this.customInfo.RowCount = 1;
            this.customInfo.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            this.customInfo.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            this.customInfo.Size = new Size(0x162, 0x15);
            this.customInfo.TabIndex = 0x11;
            this.customImage.BackColor = Color.FromArgb(240, 240, 240);
            this.customImage.ImeMode = ImeMode.NoControl;
            this.customImage.Location = new Point(4, 0x23);
            this.customImage.Name = "customImage";
            this.customImage.Size = new Size(0x55, 100);
            this.customImage.TabIndex = 0x10;
            this.customImage.TabStop = false;
            this.panel3.BackColor = Color.FromArgb(240, 240, 240);
            this.panel3.BackgroundImage = (Image)resources.GetObject("panel3.BackgroundImage");
            this.panel3.BackgroundImageLayout = ImageLayout.Stretch;
            this.panel3.Controls.Add(this.subsLab);
            this.panel3.Controls.Add(this.labelTitulo);
            this.panel3.Location = new Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(0x1c0, 0x26);
            this.panel3.TabIndex = 0xf;
            this.subsLab.AutoSize = true;
            this.subsLab.BackColor = Color.Transparent;
            this.subsLab.Cursor = Cursors.Hand;
            this.subsLab.Font = new Font("Microsoft Sans Serif", 11f, FontStyle.Bold, GraphicsUnit.Pixel);
            this.subsLab.ForeColor = Color.FromArgb(253, 190, 20);
            this.subsLab.ImeMode = ImeMode.NoControl;
            this.subsLab.Location = new Point(360, 8);
            this.subsLab.Name = "subsLab";
            this.subsLab.Size = new Size(80, 13);
            this.subsLab.TabIndex = 0x13;
            this.subsLab.Text = "subscribe (+)";
            this.subsLab.Visible = false;
            this.labelTitulo.BackColor = Color.Transparent;
            this.labelTitulo.Font = new Font("Trebuchet MS", 16f, FontStyle.Bold, GraphicsUnit.Pixel);
            this.labelTitulo.ForeColor = Color.White;
            this.labelTitulo.ImeMode = ImeMode.NoControl;
            this.labelTitulo.Location = new Point(0x10, 4);
            this.labelTitulo.Name = "labelTitulo";
            this.labelTitulo.Size = new Size(0x138, 0x16);
            this.labelTitulo.TabIndex = 10;
            base.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(240, 240, 240);
            base.Controls.Add(this.panelInfoPers);
            base.Name = "PanelPersonalizado";
            this.panelInfoPers.ResumeLayout(false);
            this.panelInfoPers.PerformLayout();
            ((ISupportInitialize)(this.newsWait)).EndInit();
            ((ISupportInitialize)(this.customImage)).EndInit();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
