/*
 * Renders the configured signature picture, and optionally text laid over it, into a
 * System.Drawing image by building or reusing a PDF and rendering its first page. getImageBitmap
 * renders the PDF bytes held in msData, asking the base class to produce them first when they are
 * missing. getImageBitmapWithFloatingText scales that picture to fit the signature box and centres
 * it. It then writes the text across almost the whole box into a one-page PDF made with
 * iTextSharp, and renders that page back to an image. ResizeImage does the high-quality scaling
 * for both this class and its callers.
 */
using System;
using System.IO;
using Org.Melrotor.MisaTo.API_Firma;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.Melrotor.PDFRender;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.fonts;
// Paquetes de clases usados
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Org.Melrotor.MisaTo.Firma
{
    public class PDFConfigImageUtils : API_Firma.PDFConfigImageUtils
    {
        /// <summary>
        /// Declared with new, so it hides the base member: callers holding a base-typed reference
        /// still reach the base version.
        /// </summary>
        public new System.Drawing.Image getImageBitmap()
        {
            // getPdfImage is expected to fill msData; the second check throws when it still has
            // not.
            if (msData == null)
                getPdfImage(null, true);

            if (msData == null)
                throw new Exception("Unable to render Image");

            System.IO.MemoryStream ms = new System.IO.MemoryStream(msData);

            XS_PDFRender pdfRender = new XS_PDFRender(ms, null);
            pdfRender.InitRender();

            // Only page 1 is rendered; the renderer and the stream are released before returning.
            System.Drawing.Image image = pdfRender.getImage4Page(1);
            pdfRender.Close();
            ms.Dispose();
            return image;
        }

        /// <summary>
        /// No se usa directamente el getImageBitmap porque la imagen está rotada y es bastante cutre
        /// </summary>
        public System.Drawing.Image getImageBitmapWithFloatingText(double signatureHeight, double signatureWidth)
        {
            System.Drawing.Image image;
            double rateOfResize;
            double centerXImg, centerYImg;
            // With neither picture source set, only the text is drawn and the image offsets stay
            // at 0.
            if (imgDirect == null && imgReader == null)
            {
                image = null;
                centerXImg = centerYImg = 0;
            }
            else
            {
                image = this.getImageBitmap();
                // Dividing by the larger ratio makes the picture fit both sides while keeping its
                // aspect. Example: 400x200 into a 200x50 box gives ratios 2 and 4, so 4 is used
                // and the result is 100x50; it is then centred at x = (200-100)/2 = 50, y = 0.
                rateOfResize = Math.Max(image.Width / signatureWidth, image.Height / signatureHeight);
                image = ResizeImage(image, (int)Math.Round(image.Width / rateOfResize),
                                (int)Math.Round(image.Height / rateOfResize), 0, 0);
                centerXImg = (signatureWidth - image.Width) / 2;
                centerYImg = (signatureHeight - image.Height) / 2;
            }

            // The page is exactly the signature box, with zero margins, so template coordinates
            // map one to one onto the page.
            Document document = new Document(new iTextSharp.text.Rectangle((float)signatureWidth, (float)signatureHeight));
            System.IO.MemoryStream pdfStream = new System.IO.MemoryStream();
            PdfWriter writer = PdfWriter.GetInstance(document, pdfStream);
            document.SetMargins(0f, 0f, 0f, 0f);
            document.SetMarginMirroring(false);
            document.Open();

            PdfTemplate tmpl = writer.DirectContent.CreateTemplate((float)signatureWidth, (float)signatureHeight);
            if (image != null)
            {
                // iTextSharp takes bitmaps as SkiaSharp's SKBitmap, so the image goes over as PNG.
                System.IO.MemoryStream png = new System.IO.MemoryStream();
                image.Save(png, ImageFormat.Png);
                iTextSharp.text.Image signatureImage = iTextSharp.text.Image.GetInstance(SkiaSharp.SKBitmap.Decode(png.ToArray()), iTextSharp.text.BaseColor.White);
                // The matrix scales the image to image.Width by image.Height units and shifts it
                // by the centring offsets, measured from the page's lower-left corner.
                tmpl.AddImage(signatureImage, image.Width, 0, 0, image.Height, (float)centerXImg, (float)centerYImg);
            }

            // An extended embedded font is chosen when the language or the text needs one;
            // otherwise iText's built-in default font is used.
            FontUtil fu = FontUtil.getFontDefaultPath(Lang.getLang().requireExtendedFont
                            || FontUtil.getTextRequireExtendedFont(text));
            BaseFont unicodeFont = fu != null && fu.getFontPath() != null
                            ? BaseFont.CreateFont(fu.getFontPath(), fu.getCodePage(), BaseFont.EMBEDDED)
                            : BaseFont.CreateFont();
            unicodeFont.Subset = true;
            // An undefined size leaves f.Size non-positive, which sends control into the fitting
            // branch below.
            iTextSharp.text.Font f = new iTextSharp.text.Font(unicodeFont, iTextSharp.text.Font.UNDEFINED);

            float fontSize = f.Size;
            // leading * 12 = 480 is passed to FitText as the largest font size it may return.
            float leading = 40f;
            int runDirection = PdfWriter.RUN_DIRECTION_NO_BIDI;
            // Coordinates are percentages of the box: x = 0.1 and w = 99.8 put the column between
            // 0.1% and 99.9%. For a 200-wide box, that is 0.2 to 199.8.
            CoordinateRectangle coordsUsuario = new CoordinateRectangle();

            coordsUsuario.page_height = signatureHeight;
            coordsUsuario.page_width = signatureWidth;
            coordsUsuario.x = 0.1;
            coordsUsuario.w = 99.8;
            coordsUsuario.y = 0.1;
            coordsUsuario.h = 99.8;

            if (fontSize <= 0)
            {
                iTextSharp.text.Rectangle rect = new iTextSharp.text.Rectangle(
                        (float)(signatureWidth * coordsUsuario.w / 100d),
                        (float)(signatureHeight * coordsUsuario.h / 100d));
                fontSize = iTextSharp.text.pdf.PdfSignatureAppearance.FitText(f, text, rect, leading * 12f, runDirection);
            }

            // The fitted font size also serves as the line leading, and the text is left-aligned.
            ColumnText ct = new ColumnText(tmpl);
            ct.RunDirection = runDirection;
            ct.SetSimpleColumn(new iTextSharp.text.Phrase(text, f),
                (float)(signatureWidth * coordsUsuario.x / 100d),
                (float)(signatureHeight * coordsUsuario.y / 100d),
                (float)(signatureWidth * (coordsUsuario.x + coordsUsuario.w) / 100d),
                (float)(signatureHeight * (coordsUsuario.y + coordsUsuario.h) / 100d),
            fontSize, Element.ALIGN_LEFT);
            ct.Go();
            document.Add(iTextSharp.text.Image.GetInstance(tmpl));
            // The document must be closed before the stream is read, or the PDF bytes are
            // incomplete.
            document.Close();
            writer.Close();
            byte[] pdfData = pdfStream.ToArray();
            pdfStream.Dispose();

            // Renders the finished one-page PDF the same way getImageBitmap does.
            System.IO.MemoryStream msSignature = new System.IO.MemoryStream(pdfData);
            XS_PDFRender pdfRender = new XS_PDFRender(msSignature, null);
            pdfRender.InitRender();
            System.Drawing.Image imageResult = pdfRender.getImage4Page(1);
            pdfRender.Close();
            msSignature.Dispose();
            return imageResult;
        }

        /// <summary>
        /// Draws the image at (h_padding, v_padding) on a canvas that is 2*h_padding wider and
        /// 2*v_padding taller. Example: 100x50 with h_padding 50 gives a 200x50 canvas. The padding
        /// keeps the new Bitmap's initial transparent pixels, and a zero width or height makes the
        /// Bitmap constructor throw.
        /// </summary>
        public static Bitmap ResizeImage(System.Drawing.Image image, int width, int height,
                         int h_padding, int v_padding)
        {
            System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(h_padding, v_padding, width, height);
            Bitmap destImage = new Bitmap(width + h_padding * 2, height + v_padding * 2);
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (Graphics graphics = Graphics.FromImage(destImage))
            {
                // SourceCopy overwrites the destination pixels instead of blending with them.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                using (ImageAttributes wrapMode = new ImageAttributes())
                {
                    // Mirrored wrapping makes bicubic sampling at the edges reuse edge pixels
                    // instead of blending in a border fringe.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width,
                                        image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }
            return destImage;
        }
    }
}
