// Stand-in for the commercial PDFRender4NET component (not to be had here). It reads the page
// size with iTextSharp and draws a blank page of that size: no PDF content is rendered. Like the
// real component without a valid licence, every page it gives is marked as unlicensed; no serial
// number lifts that mark.
using System;
using System.Drawing;
using System.IO;
using iTextSharp.text.pdf;

namespace O2S.Components.PDFRender4NET
{
    public class PDFFile : IDisposable
    {
        private PdfReader reader;

        public string SerialNumber { get; set; }

        private PDFFile(PdfReader reader)
        {
            this.reader = reader;
        }

        public static PDFFile Open(Stream stream)
        {
            return new PDFFile(new PdfReader(stream));
        }

        public static PDFFile Open(Stream stream, byte[] password)
        {
            return new PDFFile(new PdfReader(stream, password));
        }

        public static PDFFile Open(string path)
        {
            return new PDFFile(new PdfReader(path));
        }

        public static PDFFile Open(string path, byte[] password)
        {
            return new PDFFile(new PdfReader(path, password));
        }

        /// <summary>
        /// A blank image of the page's size at the given resolution, marked as unlicensed.
        /// </summary>
        public Image GetPageImage(int pageIndex, int dpi)
        {
            iTextSharp.text.Rectangle size = reader.GetPageSizeWithRotation(pageIndex + 1);
            int width = Math.Max(1, (int)(size.Width * dpi / 72f));
            int height = Math.Max(1, (int)(size.Height * dpi / 72f));
            Bitmap page = new Bitmap(width, height);
            page.SetResolution(dpi, dpi);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(6, height / 40)))
                    g.DrawString("PDFRender4NET: unlicensed", font, Brushes.Gray, 4, 4);
            }
            return page;
        }

        public void Dispose()
        {
            if (reader != null)
            {
                reader.Close();
                reader = null;
            }
        }
    }
}
