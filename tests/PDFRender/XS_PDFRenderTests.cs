/*
 * Checks that a page is chosen by a one-based number and drawn at 150 dpi. Also checks that
 * non-PDF input fails initialization and leaves a message.
 */
using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.Melrotor.PDFRender;
using Xunit;

namespace Security.Tests.PDFRender
{
    public class XS_PDFRenderTests
    {
        private static MemoryStream twoPagePdf()
        {
            MemoryStream ms = new MemoryStream();
            Document doc = new Document(PageSize.A4);
            PdfWriter writer = PdfWriter.GetInstance(doc, ms);
            // Keeps the MemoryStream open after doc.Close, so it can be rewound and read by the
            // renderer.
            writer.CloseStream = false;
            doc.Open();
            doc.Add(new Paragraph("1"));
            // The new size applies from the next page, so page 1 is A4 and page 2 is A5. The image
            // size then shows which page came back.
            doc.SetPageSize(PageSize.A5);
            doc.NewPage();
            doc.Add(new Paragraph("2"));
            doc.Close();
            ms.Position = 0;
            return ms;
        }

        [Fact]
        public void RendersTheAskedPageCountingFromOne()
        {
            XS_PDFRender render = new XS_PDFRender(twoPagePdf(), null);
            Assert.True(render.InitRender());
            System.Drawing.Image page2 = render.getImage4Page(2);
            // Points are 1/72 inch, so A5's 420 pt width at 150 dpi gives 420 x 150 / 72 = 875 px.
            Assert.Equal((int)(PageSize.A5.Width * 150 / 72f), page2.Width);
            Assert.Equal((int)(PageSize.A5.Height * 150 / 72f), page2.Height);
            Assert.Equal(150, page2.HorizontalResolution);
            render.Close();
        }

        [Fact]
        public void ANonPdfFailsWithItsMessage()
        {
            XS_PDFRender render = new XS_PDFRender(new MemoryStream(new byte[] { 1, 2, 3 }), null);
            Assert.False(render.InitRender());
            Assert.NotNull(render.getExMessage());
        }
    }
}
