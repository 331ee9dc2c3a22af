using System;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Org.Melrotor.MisaTo.API_Firma
{
    /// <summary>
    /// A box on a page. x, y, w and h are always percentages of the page, with x and y giving the
    /// lower-left corner measured from the page's left and bottom edges. importConfig turns the
    /// advanced position of a PdfConfig (millimetres or percentages, measured from any page corner
    /// to any box corner) into that form; mode, the corner flags and the page size (millimetres)
    /// keep how it was given.
    /// </summary>
    public class CoordinateRectangle : ICloneable
    {
        /// <summary>
        /// Values of mode; they match PdfConfig.PositionType (RELATIVE, ABSOLUTE).
        /// </summary>
        public static class modeExpressionValues
        {
            public const int MODE_PERCENT = 0;
            public const int MODE_MM = 1;
        }

        public double x, y, w, h;
        public double page_height, page_width;
        public int mode = modeExpressionValues.MODE_PERCENT;

        /// <summary>
        /// Reference corners: lor_* true means measured from the right, dou_* true from the top.
        /// </summary>
        public bool lor_page, dou_page, lor_sig, dou_sig;

        public void setPageCorner(PdfConfig.cornerPositionType c)
        {
            lor_page = c == PdfConfig.cornerPositionType.RIGHT_DOWN || c == PdfConfig.cornerPositionType.RIGHT_UP;
            dou_page = c == PdfConfig.cornerPositionType.LEFT_UP || c == PdfConfig.cornerPositionType.RIGHT_UP;
        }

        public void setSigCorner(PdfConfig.cornerPositionType c)
        {
            lor_sig = c == PdfConfig.cornerPositionType.RIGHT_DOWN || c == PdfConfig.cornerPositionType.RIGHT_UP;
            dou_sig = c == PdfConfig.cornerPositionType.LEFT_UP || c == PdfConfig.cornerPositionType.RIGHT_UP;
        }

        public PdfConfig.cornerPositionType getPageCorner()
        {
            return getCorner(lor_page, dou_page);
        }

        public PdfConfig.cornerPositionType getSigCorner()
        {
            return getCorner(lor_sig, dou_sig);
        }

        private static PdfConfig.cornerPositionType getCorner(bool right, bool up)
        {
            if (right)
            {
                return up ? PdfConfig.cornerPositionType.RIGHT_UP : PdfConfig.cornerPositionType.RIGHT_DOWN;
            }
            return up ? PdfConfig.cornerPositionType.LEFT_UP : PdfConfig.cornerPositionType.LEFT_DOWN;
        }

        /// <summary>
        /// Reads the advanced position of the configuration. Millimetres are taken against the
        /// configured page size (pageW x pageH). Example: ABSOLUTE, 21 x 29.7 mm from the right-up
        /// corner of a 210 x 297 page to the box's right-up corner, w 42 and h 29.7 gives x 70,
        /// y 80, w 20, h 10.
        /// </summary>
        public void importConfig(PdfConfig config)
        {
            mode = (int)config.positionType;
            page_width = config.pageW;
            page_height = config.pageH;
            setPageCorner(config.cornerDocument);
            setSigCorner(config.cornerSignature);

            double px = config.x, py = config.y, pw = config.w, ph = config.h;
            if (mode == modeExpressionValues.MODE_MM)
            {
                px = px * 100.0 / page_width;
                pw = pw * 100.0 / page_width;
                py = py * 100.0 / page_height;
                ph = ph * 100.0 / page_height;
            }
            x = (lor_page ? 100.0 - px : px) - (lor_sig ? pw : 0.0);
            y = (dou_page ? 100.0 - py : py) - (dou_sig ? ph : 0.0);
            w = pw;
            h = ph;
        }

        /// <summary>
        /// The text box inside the stamp image is kept as percentages of the image.
        /// </summary>
        public void importConfigTxtInImg(PdfConfig config)
        {
            mode = modeExpressionValues.MODE_PERCENT;
            lor_page = dou_page = lor_sig = dou_sig = false;
            x = config.txtInImgX;
            y = config.txtInImgY;
            w = config.txtInImgW;
            h = config.txtInImgH;
        }

        public void exportConfigTxtInImg(PdfConfig config)
        {
            config.txtInImgX = x;
            config.txtInImgY = y;
            config.txtInImgW = w;
            config.txtInImgH = h;
        }

        /// <summary>
        /// Converts a page box from user space units (1/72 inch times /UserUnit, 1 when absent)
        /// to millimetres.
        /// </summary>
        public static Rectangle fromUserUnit2mm(Rectangle r, PdfNumber userUnit)
        {
            float f = (userUnit != null ? userUnit.FloatValue : 1f) * 25.4f / 72f;
            return new Rectangle(r.Left * f, r.Bottom * f, r.Right * f, r.Top * f);
        }

        public CoordinateRectangle Clone()
        {
            return (CoordinateRectangle)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
