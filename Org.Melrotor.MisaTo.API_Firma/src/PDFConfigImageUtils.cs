/*
 * Turns a raster image or the first page of a PDF into an image that a PdfStamper can place,
 * optionally with text drawn inside a percentage rectangle. loadImage fills either imgDirect, or
 * imgReader together with sizePage and orientation. getPdfImage then draws that source, plus any
 * text from setText or importTxtConfiguration, onto a template in a one-page in-memory PDF, keeps
 * its bytes in msData and caches a reader over them in tplReader. Refresh closes both readers and
 * clears the loaded state so another image can be loaded. zoomScale is a standalone helper that
 * scales small rectangles up.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using iTextSharp.text.pdf;
using iTextSharp.text;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.fonts;
using Org.Melrotor.MisaTo.API_Firma;

namespace Org.Melrotor.MisaTo.API_Firma
{
    public class PDFConfigImageUtils
    {
        /// <summary>
        /// Set when loadImage can read the file directly as a raster image; getPdfImage prefers it
        /// over imgReader.
        /// </summary>
        protected iTextSharp.text.Image imgDirect;
        /// <summary>
        /// Reader for a PDF file used as the image source; only its page 1 is drawn.
        /// </summary>
        protected iTextSharp.text.pdf.PdfReader imgReader;
        /// <summary>
        /// Reader over msData, built by getPdfImage and reused by later calls until Refresh clears
        /// it.
        /// </summary>
        private iTextSharp.text.pdf.PdfReader tplReader;
        /// <summary>
        /// Size of page 1 after undoing its rotation, so width and height are as the page is
        /// viewed.
        /// </summary>
        protected Rectangle sizePage;
        /// <summary>
        /// Bytes of the one-page PDF last produced by getPdfImage.
        /// </summary>
        protected byte[] msData = null;
        /// <summary>
        /// Rotation of page 1 in degrees, as reported by the PDF reader.
        /// </summary>
        protected int orientation = 0;
        protected string text = null;
        protected CoordinateRectangle cr = null;

        /// <summary>
        /// Returns true when the path loads as a raster image or as a PDF, and false when both
        /// attempts fail; fields are only assigned on success, so a failed call leaves earlier
        /// state in place.
        /// </summary>
        public bool loadImage(string imagePath)
        {
            try
            {
                // Any failure here, including on a PDF file, falls through to the PDF attempt
                // below.
                imgDirect = iTextSharp.text.Image.GetInstance(imagePath);
                return true;
            }
            catch
            {
            }

            {
                FileStream fs = null;
                try
                {
                    fs = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
                    byte[] header = new byte[4];
                    // Files under four bytes or without the %PDF signature throw, and the catch
                    // below turns that into a false result.
                    if (fs.Read(header, 0, header.Length) < header.Length)
                        throw (new Exception("Too small"));
                    if (System.Text.Encoding.ASCII.GetString(header) != "%PDF")
                        throw (new Exception("Not PDF"));

                    // Rewinds so the reader sees the file from its start, including the header
                    // just read.
                    fs.Seek(0, SeekOrigin.Begin);
                    iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(fs);
                    fs.Close();

                    Rectangle r = reader.GetPageSize(1);
                    if (r == null) throw (new Exception("Problem reading page"));

                    // This local shadows the field; it is copied into this.orientation only after
                    // the page size has been read.
                    int orientation = reader.GetPageRotation(1);
                    if (orientation != 0)
                    {
                        // Rotates 360 - orientation in 90-degree steps: 90 gives three turns, 180
                        // two and 270 one. Each Rotate swaps width and height, so for 90 and 270
                        // an 842x595 rectangle ends as 595x842.
                        int r1 = 360 - orientation;
                        do
                        {
                            r = r.Rotate();
                            r1 -= 90;
                        } while (r1 > 0);
                    }
                    sizePage = new Rectangle(r.Width, r.Height);
                    this.orientation = orientation;
                    this.imgReader = reader;
                    return true;
                }
                catch { }
                finally
                {
                    // Also runs on success, where the stream was already closed; any error from
                    // closing is ignored.
                    if (fs != null)
                    {
                        try
                        {
                            fs.Close();
                            fs.Dispose();
                            fs = null;
                        }
                        catch { }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the directly loaded image unchanged when no text is set, otherwise an image of
        /// the rendered template imported through the stamper.
        /// </summary>
        public iTextSharp.text.Image getPdfImage(iTextSharp.text.pdf.PdfStamper stamper)
        {
            return getPdfImage(stamper, false);
        }

        /// <summary>
        /// When the flag is true, only msData is produced, null is returned and tplReader stays
        /// unset, so the next call renders again. Once tplReader exists, later calls reuse it
        /// without rendering.
        /// </summary>
        protected iTextSharp.text.Image getPdfImage(iTextSharp.text.pdf.PdfStamper stamper, bool getPdfImage)
        {
            if (imgDirect == null && imgReader == null)
            {
                throw (new Exception("Imagen no cargada"));
            }
            // Text, or a request for the PDF bytes, forces the template path even for a raster
            // image.
            if (text == null && getPdfImage == false && imgDirect != null)
            {
                return imgDirect;
            }
            if (tplReader == null)
            {
                iTextSharp.text.Rectangle pdfSize;
                iTextSharp.text.Image img = null;
                if (imgDirect != null)
                {
                    img = imgDirect;
                    pdfSize = new iTextSharp.text.Rectangle(img.Width, img.Height);
                }
                else
                {
                    const float zoomMax = 800;
                    // Scales a PDF page up so its longer side reaches 800 units, never down: a
                    // 200x100 page gets zoom 4 and becomes 800x400, while a 595x842 page gets
                    // about 0.95, raised to 1. The inner Max with 1 keeps a zero-size page from
                    // dividing by zero.
                    float zoom = System.Math.Max(1, ((zoomMax / System.Math.Max(System.Math.Max(sizePage.Width, sizePage.Height), 1))));
                    pdfSize = new iTextSharp.text.Rectangle(
                           sizePage.Width * zoom,
                           sizePage.Height * zoom
                    );
                }
                iTextSharp.text.Document doc = new iTextSharp.text.Document(pdfSize);
                MemoryStream ms = new MemoryStream();
                iTextSharp.text.pdf.PdfWriter writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, ms);
                // Zero margins so the template image added below fills the page.
                doc.SetMargins(0, 0, 0, 0);
                doc.SetMarginMirroring(false);
                doc.Open();
                iTextSharp.text.pdf.PdfTemplate tp = writer.DirectContent.CreateTemplate(pdfSize.Width, pdfSize.Height);
                if (img != null)
                {
                    // Matrix values a=width and d=height stretch the image over the whole
                    // template.
                    tp.AddImage(img, pdfSize.Width, 0, 0, pdfSize.Height, 0, 0);
                }
                else
                {
                    iTextSharp.text.Image pdfImg = iTextSharp.text.Image.GetInstance(writer.GetImportedPage(imgReader, 1));
                    if (orientation != 0)
                    {
                        // Counter-rotates the imported page by its own rotation.
                        pdfImg.RotationDegrees = 360 - orientation;
                    }
                    // Each case gives a transform matrix that places the rotated page inside the
                    // pdfSize box; only 0, 90, 180 and 270 draw the page.
                    switch (orientation)
                    {
                        case 0:
                            tp.AddImage(pdfImg, pdfSize.Width, 0, 0, pdfSize.Height, 0, 0);
                            break;
                        case 90:
                            tp.AddImage(pdfImg, 0, -pdfSize.Height, pdfSize.Width, 0, 0, pdfSize.Height);
                            break;
                        case 180:
                            tp.AddImage(pdfImg, -pdfSize.Width, 0, 0, -pdfSize.Height, pdfSize.Width, pdfSize.Height);
                            break;
                        case 270:
                            tp.AddImage(pdfImg, 0, pdfSize.Height, -pdfSize.Width, 0, pdfSize.Width, 0);
                            break;
                    }
                }
                // Text is drawn only when both setText arguments were non-null.
                if (text != null && cr != null)
                {
                    Org.Melrotor.MisaTo.NortaRio.fonts.FontUtil fontUtilParagraph = 
                        Org.Melrotor.MisaTo.NortaRio.fonts.FontUtil.getFontDefaultPath(
                            (Lang.getLanguage().requireExtendedFont || Org.Melrotor.MisaTo.NortaRio.fonts.FontUtil.getTextRequireExtendedFont(text)));
                    // Without a font path iTextSharp's default font is used.
                    iTextSharp.text.pdf.BaseFont baseFont =
                        fontUtilParagraph != null && fontUtilParagraph.getFontPath() != null
                        ? iTextSharp.text.pdf.BaseFont.CreateFont(fontUtilParagraph.getFontPath(), fontUtilParagraph.getCodePage(), true)
                        : iTextSharp.text.pdf.BaseFont.CreateFont();

                    baseFont.Subset = true;

                    // Size -1 leaves the font size undefined, so fontSize below starts
                    // non-positive and is computed with FitText.
                    iTextSharp.text.Font font = new iTextSharp.text.Font(
                        baseFont,
                        -1);
                    float fontSize = font.Size;
                    float maxFontSize = 100;
                    int runDirection = PdfWriter.RUN_DIRECTION_NO_BIDI;

                    // We need to make a safety (0.8) margin inside the rectangle for the text by default
                    // and a 0.5 offset in the x and y axis
                    CoordinateRectangle coordinateRectangle = cr.Clone();
                    // Example: x=10, y=10, w=50, h=20 becomes x=10.5, y=10.8, w=49, h=19; the
                    // clamps keep x and y at most 100 and w and h at least 0.1 percent.
                    coordinateRectangle.x = System.Math.Min(100, coordinateRectangle.x + 0.5);
                    coordinateRectangle.w = System.Math.Max(0.1, coordinateRectangle.w - 1);
                    coordinateRectangle.y = System.Math.Min(100, coordinateRectangle.y + 0.8);
                    coordinateRectangle.h = System.Math.Max(0.1, coordinateRectangle.h - 1);
                    if (fontSize <= 0)
                    {
                        // Box in template units used only to fit the text; with an 800x400
                        // template and the example above it is 392x76.
                        Rectangle realRectangle = new Rectangle(
                            (float)(pdfSize.Width * coordinateRectangle.w / 100),
                            (float)(pdfSize.Height * coordinateRectangle.h / 100)
                            );
                        // The upper bound handed to FitText is 1200.
                        fontSize = PdfSignatureAppearance.FitText(font, text, realRectangle, maxFontSize * 12, runDirection);
                    }
                    ColumnText ct = new ColumnText(tp);
                    ct.RunDirection = runDirection;
                    // Percentages are mapped onto the template: in the example the column runs
                    // from (84, 43.2) to (476, 119.2). The fitted size is passed as the leading
                    // argument.
                    ct.SetSimpleColumn(
                        new Phrase(text, font),
                            (float)(pdfSize.Width * coordinateRectangle.x / 100),
                            (float)(pdfSize.Height * coordinateRectangle.y / 100),
                            (float)(pdfSize.Width * (coordinateRectangle.x + coordinateRectangle.w) / 100),
                            (float)(pdfSize.Height * (coordinateRectangle.y + coordinateRectangle.h) / 100),
                        fontSize,
                        Element.ALIGN_LEFT);
                    ct.Go();
                }
                // The template is wrapped as an image on the single page, then the document and
                // writer are closed so the bytes in ms are complete.
                doc.Add(iTextSharp.text.Image.GetInstance(tp));
                doc.Close();
                writer.Close();
                msData = ms.ToArray();
                ms.Dispose();
                if (getPdfImage)
                {
                    // Avoid to read PdfReader if we no need to it
                    return null;
                }
                // A reader over the generated bytes lets the stamper import its page 1.
                MemoryStream msr = new MemoryStream(msData);
                tplReader = new PdfReader(msr);
                msr.Close();
                msr.Dispose();
            }
            return iTextSharp.text.Image.GetInstance(stamper.GetImportedPage(tplReader, 1));
        }

        /// <summary>
        /// Closes the reader's underlying file if it is still open; a null reader and any error are
        /// ignored.
        /// </summary>
        protected void CleanUpReader(iTextSharp.text.pdf.PdfReader reader)
        {
            try
            {
                if (reader == null) return;
                iTextSharp.text.pdf.RandomAccessFileOrArray raf = reader.SafeFile;
                if (raf != null && raf.IsOpen())
                {
                    raf.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears the image source, rotation, size, bytes and cached reader so loadImage and
        /// getPdfImage start afresh; text and cr are kept.
        /// </summary>
        protected void Refresh()
        {
            imgDirect = null;
            CleanUpReader(imgReader);
            imgReader = null;
            msData = null;
            orientation = 0;
            sizePage = null;
            CleanUpReader(tplReader);
            tplReader = null;
        }

        /// <summary>
        /// Zero-size input becomes a 50x10 rectangle at the origin. When the longer side is at most
        /// zoomMax, all four edges are multiplied so that side equals zoomMax: 50x10 with zoomMax
        /// 100 becomes 100x20. Larger rectangles are returned as given.
        /// </summary>
        public static Rectangle zoomScale(Rectangle rectangle, float zoomMax)
        {
            float width = rectangle.Width;
            float height = rectangle.Height;
            if (width == 0 && height == 0)
            {
                width = 50;
                height = 10;
                rectangle = new Rectangle(0, 0, width, height);
            }
            // Same as testing max(width, height) <= zoomMax.
            if (System.Math.Max(System.Math.Max(width, height), zoomMax) <= zoomMax)
            {
                float mayor = System.Math.Max(width, height);
                float zoom = zoomMax / mayor;
                return new Rectangle(rectangle)
                {
                    Left = rectangle.Left * zoom,
                    Bottom = rectangle.Bottom * zoom,
                    Top = rectangle.Top * zoom,
                    Right = rectangle.Right * zoom
                };
            }
            return rectangle;
        }

        public void setText(CoordinateRectangle coordinateRectangle, string text)
        {
            this.text = text;
            this.cr = coordinateRectangle;
        }

        /// <summary>
        /// Fills the text builder from config, the signing time and the sign settings; sign and its
        /// certConfig must be non-null. Text and rectangle are stored only when config.textInImg is
        /// true, otherwise the current text stays.
        /// </summary>
        public void importTxtConfiguration(PdfConfig config, DateTime dateOnSign, bool isCentered, SignConfig sign)
        {
            PDFSignatureTextBuilder builder = new PDFSignatureTextBuilder();
            builder.setDatetime(dateOnSign);
            builder.setExcludeDateTime(config.excludeDateTime);
            builder.setIsCentered(isCentered);
            builder.setCustomMacro(config.customText);
            builder.setLocation(config.location);
            builder.setMgr(sign.certConfig.mgr);
            builder.setReason(config.reason);
            builder.setSignConfig(sign);
            builder.setType(config.hasCustomText ? PDFSignatureTextBuilder.Type.CUSTOM : PDFSignatureTextBuilder.Type.DEFAULT);
            if (config.textInImg == true)
            {
                CoordinateRectangle coordinateRectangle = new CoordinateRectangle();
                // The txtInImg values are read as percentages, matching how getPdfImage scales x,
                // y, w and h by the template size over 100.
                coordinateRectangle.mode = CoordinateRectangle.modeExpressionValues.MODE_PERCENT;
                coordinateRectangle.page_height = 400;
                coordinateRectangle.page_width = 400;
                coordinateRectangle.w = config.txtInImgW;
                coordinateRectangle.h = config.txtInImgH;
                coordinateRectangle.x = config.txtInImgX;
                coordinateRectangle.y = config.txtInImgY;
                string text = builder.getString();
                setText(coordinateRectangle, text);
            }
        }
    }
}
