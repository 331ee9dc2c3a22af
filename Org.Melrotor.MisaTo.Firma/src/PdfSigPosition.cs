/*
 * Builds the page image and its size in millimetres once, in the constructor, then lets the view
 * control handle the drawing; its select and unselect events only toggle Accept. Accept writes the
 * rectangle into the PdfConfig it was given, changing that same object, and closes with OK. Cancel
 * closes without touching it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.API_Firma;
using Org.Melrotor.PDFRender;
using PDFVisor;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Shows the first page of a PDF and lets the user draw the rectangle of the visible signature
    /// on it. Accept stores the rectangle in the configuration as the advanced position, in
    /// percentages of the page from its lower-left corner.
    /// </summary>
    public class PdfSigPosition : Form
    {
        private PdfConfig pdfConfig;
        /// <summary>
        /// Page size in millimetres: the configured size until the PDF's first page is read, and
        /// written back to the configuration on Accept.
        /// </summary>
        private double pageWmm, pageHmm;
        private PdfViewControl pdfViewControl1;
        private Button buttonAccept;
        private Button buttonCancel;
        private Label label1;

        /// <summary>
        /// Without a readable PDF a blank page of the configured size is shown.
        /// </summary>
        public PdfSigPosition(PdfConfig pdfConfig, string pdfFile)
        {
            this.pdfConfig = pdfConfig;
            InitializeComponent();
            Lang.changeFormLang(this);

            pageWmm = pdfConfig.pageW;
            pageHmm = pdfConfig.pageH;
            Image page = null;
            if (pdfFile != null && File.Exists(pdfFile))
            {
                try
                {
                    // An empty pass4PDF opens the file with no password; any other value is passed
                    // as its UTF-8 bytes.
                    iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdfFile, Utils.isEmpty(pdfConfig.pass4PDF) ? null : System.Text.Encoding.UTF8.GetBytes(pdfConfig.pass4PDF));
                    // The first page's UserUnit is part of the conversion, so the size comes out
                    // in millimetres whatever unit the page uses.
                    iTextSharp.text.Rectangle mm = CoordinateRectangle.fromUserUnit2mm(reader.GetPageSize(1), reader.GetPageN(1).GetAsNumber(iTextSharp.text.pdf.PdfName.Userunit));
                    reader.Close();
                    XS_PDFRender render = new XS_PDFRender(pdfFile, pdfConfig.pass4PDF);
                    // If rendering fails without throwing, page stays null, but the size just read
                    // is still used, so the blank page below has the PDF's proportions.
                    if (render.InitRender())
                    {
                        page = render.getImage4Page(1);
                        render.Close();
                    }
                    pageWmm = mm.Width;
                    pageHmm = mm.Height;
                }
                catch
                {
                    page = null;
                }
            }
            if (page == null)
            {
                // Two pixels per millimetre.
                page = new Bitmap((int)(pageWmm * 2), (int)(pageHmm * 2));
                using (Graphics g = Graphics.FromImage(page)) { g.Clear(Color.White); }
            }
            pdfViewControl1.setImageBackground(page);

            // The position already in the configuration is shown as the starting selection, and
            // Accept starts enabled only if it produced one.
            CoordinateRectangle cr = new CoordinateRectangle();
            cr.importConfig(pdfConfig);
            pdfViewControl1.setSelPosition(PdfViewControl.RelativeRectangle.getFromCoordinateRectangle(cr));
            buttonAccept.Enabled = pdfViewControl1.getSelPosition() != null;
        }

        private void pdfViewControl1_SelectPosition(object sender, PdfViewControl.SelectPositionEventArgs e)
        {
            buttonAccept.Enabled = true;
        }

        private void pdfViewControl1_UnselectPosition(object sender, EventArgs e)
        {
            buttonAccept.Enabled = false;
        }

        private void buttonAccept_Click(object sender, EventArgs e)
        {
            PdfViewControl.RelativeRectangle r = pdfViewControl1.getSelPosition();
            if (r == null)
                return;
            // Both corners are fixed to lower-left and the page size is stored with the rectangle,
            // so x, y, w and h are read against this page.
            pdfConfig.Position = PdfConfig.sigPosition.ADVANCED;
            pdfConfig.positionType = PdfConfig.PositionType.RELATIVE;
            pdfConfig.cornerDocument = PdfConfig.cornerPositionType.LEFT_DOWN;
            pdfConfig.cornerSignature = PdfConfig.cornerPositionType.LEFT_DOWN;
            pdfConfig.pageW = pageWmm;
            pdfConfig.pageH = pageHmm;
            pdfConfig.x = r.x;
            pdfConfig.y = r.y;
            pdfConfig.w = r.w;
            pdfConfig.h = r.h;
            this.DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.pdfViewControl1 = new PdfViewControl();
            this.buttonAccept = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(460, 20);
            this.label1.Text = "Draw the rectangle of the signature on the page.";
            // 
            // pdfViewControl1
            // 
            this.pdfViewControl1.BackColor = SystemColors.Window;
            this.pdfViewControl1.Cursor = Cursors.Cross;
            this.pdfViewControl1.Location = new Point(12, 32);
            this.pdfViewControl1.Name = "pdfViewControl1";
            this.pdfViewControl1.Size = new Size(460, 480);
            this.pdfViewControl1.SetMinimumSelectionSize(new Size(5, 5));
            this.pdfViewControl1.SelectPosition += new PdfViewControl.SelectPositionEventHandler(this.pdfViewControl1_SelectPosition);
            this.pdfViewControl1.UnselectPosition += new PdfViewControl.UnselectPositionEventHandler(this.pdfViewControl1_UnselectPosition);
            // 
            // buttonAccept
            // 
            this.buttonAccept.Location = new Point(286, 522);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new Size(90, 28);
            this.buttonAccept.Text = "&Accept";
            this.buttonAccept.Click += new EventHandler(this.buttonAccept_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(382, 522);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(90, 28);
            this.buttonCancel.Text = "&Cancel";
            // 
            // PdfSigPosition
            // 
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(484, 562);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pdfViewControl1);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PdfSigPosition";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Signature position";
            this.ResumeLayout(false);
        }
    }
}
