/*
 * Holds the PDF signing settings: passwords, reason, location and field name, container size,
 * PAdES level, target page, stamp image and text, and the stamp rectangle. Most values sit in
 * private fields marked [CustomSerializable] behind properties that normalise them on read and
 * often on write. Stored values that are out of range, such as negative coordinates, small sizes
 * or unknown enum numbers, therefore come back clamped or mapped to a default. getPosition turns
 * the chosen preset or the advanced coordinates into a relative rectangle with rotation and
 * centring flags. getPositionAsPage turns the page choice into a page number, and Clone copies
 * through the properties.
 */
using System;
using System.Xml.Serialization;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Org.Melrotor.MisaTo.API_Firma
{
    [CustomSerializable]
    public class PdfConfig : ICloneable
    {
        /// <summary>
        /// Maps the page choice between its enum and the int actually stored in _PDF_pagePosition.
        /// Both directions fall back to SPECIFIC for values they don't name.
        /// </summary>
        public class sigPage
        {
            public enum Position
            {
                FIRST = 0,
                LAST = 1,
                SPECIFIC = 2
            }

            /// <summary>
            /// Converts the enum to the stored int. Any enum value outside the three named ones,
            /// such as (Position)7, is stored as 2.
            /// </summary>
            public static int getPosition(Position pos)
            {
                switch (pos)
                {
                    case Position.FIRST:
                        return 0;
                    case Position.LAST:
                        return 1;
                    default:
                    case Position.SPECIFIC:
                        return 2;
                }
            }

            /// <summary>
            /// Converts the stored int to the enum. 0 and 1 become FIRST and LAST, and every other
            /// number, such as -1 or 9, reads back as SPECIFIC.
            /// </summary>
            public static Position getPosition(int pos)
            {
                switch (pos)
                {
                    case 0:
                        return Position.FIRST;
                    case 1:
                        return Position.LAST;
                    default:
                    case 2:
                        return Position.SPECIFIC;
                }
            }
        }

        /// <summary>
        /// Turns a page choice into a 1-based page number for a document of numberOfPages pages. It
        /// uses the pos argument, not the Page property, but takes pageSpecific from this instance.
        /// With 5 pages, FIRST gives 1 and LAST gives 5. SPECIFIC with pageSpecific 3 gives 3, and
        /// with pageSpecific 8 gives 5. With numberOfPages 0, LAST and SPECIFIC both return 0, so
        /// the result is a real page only when numberOfPages is at least 1.
        /// </summary>
        public int getPositionAsPage(sigPage.Position pos, int numberOfPages)
        {
            switch (pos)
            {

                case sigPage.Position.FIRST:
                    return 1;

                case sigPage.Position.LAST:
                    return numberOfPages;

                default:
                case sigPage.Position.SPECIFIC:
                    // pageSpecific is never below 1 because of its accessors. So the only clamp
                    // needed here is against the page count.
                    if (pageSpecific <= numberOfPages) return pageSpecific;
                    else return numberOfPages;    
            }

        }

        public PdfConfig() { }

        // Callback para pedir la contraseña del PDF
        public delegate bool ask4password(out string pass, string filename);
        /// <summary>
        /// Holds a callback of the ask4password shape, which fills pass for the given file name and
        /// returns a bool. It carries no [CustomSerializable] mark, and Clone hands the same
        /// delegate reference to the copy.
        /// </summary>
        public ask4password ask4PassDel;
        /// <summary>
        /// Unlike pass4PDF, this field is not marked [CustomSerializable]; it is read and written
        /// through prevpass4PDF.
        /// </summary>
        private string _prevpass4PDF;

        [CustomSerializable]
        private string _reason;
        /// <summary>
        /// The properties reason, location, pass4PDF, namefield and prevpass4PDF store whatever
        /// they are given, null included. Each one reads null back as an empty string, so callers
        /// never get null from them.
        /// </summary>
        public string reason
        {
            set { _reason = value; }
            get { if (_reason == null) return ""; else return _reason; }
        }
        [CustomSerializable]
        private string _location;
        public string location
        {
            set { _location = value; }
            get { if (_location == null) return ""; else return _location; }
        }
        [CustomSerializable]
        private string _pass4PDF;
        public string pass4PDF
        {
            set { _pass4PDF = value; }
            get { if (_pass4PDF == null) return ""; else return _pass4PDF; }
        }
        [CustomSerializable]
        private string _namefield;
        public string namefield
        {
            set { _namefield = value; }
            get { if (_namefield == null) return ""; else return _namefield; }
        }
        public string prevpass4PDF
        {
            set { _prevpass4PDF = value; }
            get { if (_prevpass4PDF == null) return ""; else return _prevpass4PDF; }
        }
        //16KB
        public const int def_CSIZE_MIN = 16000;
        [CustomSerializable]
        int _csize;
        /// <summary>
        /// The setter stores any value, and the getter raises it to at least def_CSIZE_MIN. A
        /// stored 8000 reads as 16000, while a stored 20000 reads as 20000. Clone copies the read
        /// value, so a copy's field is never below the minimum.
        /// </summary>
        public int csizeConf
        {
            set { _csize = value; }
            get
            {
                int res = _csize;
                if (res < def_CSIZE_MIN) res = def_CSIZE_MIN;
                return res;
            }
        }

        [CustomSerializable]
        private int _PAdESType;
        /// <summary>
        /// The value is kept as an int and cast in both directions without a range check, so a
        /// stored 5 reads back as (PAdESType)5 rather than a named value.
        /// </summary>
        public PAdESType Type
        {
            set { _PAdESType = (int)value; }
            get { return (PAdESType)_PAdESType; }
        }

        [CustomSerializable]
        private int _PDF_pagePosition = sigPage.getPosition(sigPage.Position.FIRST);
        /// <summary>
        /// The page choice is stored as an int through sigPage.getPosition. The field starts at
        /// FIRST's value, 0.
        /// </summary>
        public sigPage.Position Page
        {
            set { _PDF_pagePosition = sigPage.getPosition(value); }
            get { return sigPage.getPosition(_PDF_pagePosition); }
        }

        public enum PAdESType
        {
            CMS = 0,
            BES = 1,
            LTV = 2
        }
        [CustomSerializable]
        private int _PDF_pageSpecific;
        /// <summary>
        /// The getter clamps as well as the setter, so a field value below 1, however it got there,
        /// reads as 1. For example, 0 or -4 both read as 1.
        /// </summary>
        public int pageSpecific
        {
            set
            {
                // Importante > 0 ya que el PDF comienza por página 1
                if (value < 1) _PDF_pageSpecific = 1;
                else _PDF_pageSpecific = value;
            }
            get { if (_PDF_pageSpecific < 1) return 1; else return _PDF_pageSpecific; }
        }
        [CustomSerializable]
        private string _PDF_imagePath;
        /// <summary>
        /// Tests the stored compressed form of the path, not the result of the imagePath getter.
        /// </summary>
        public bool hasImage()
        {
            if (NortaRio.Utils.isEmpty(_PDF_imagePath))
                return false;
            else return true;
        }
        /// <summary>
        /// The setter stores the path in the form CustomPath.CalculateCompressedPath returns. The
        /// getter turns that back into an absolute path through CustomPath, except that null, the
        /// empty string and the stored value "RE:" all read as null.
        /// </summary>
        public string imagePath
        {
            set
            {
                string input = value;

                _PDF_imagePath = CustomPath.CalculateCompressedPath(input);

            }
            get
            {
                if (_PDF_imagePath == null) return null;
                else if (_PDF_imagePath == "RE:") return null;
                else if (_PDF_imagePath == "") return null;

                return CustomPath.FromCustomString(_PDF_imagePath).GetAbsolutePath();
            }

        }

        /// <summary>
        /// forceValidPDFA, cancelSpecialPDF and autoRotateText start true in their initializers.
        /// These are the same values SetDefaultValues writes, so a new instance already has them.
        /// </summary>
        [CustomSerializable]
        private bool _forceValidPDFA = true;
        public bool forceValidPDFA
        {
            set { _forceValidPDFA = value; }
            get { return _forceValidPDFA; }
        }
        [CustomSerializable]
        private bool _cancelSpecialPDF = true;
        public bool cancelSpecialPDF
        {
            set { _cancelSpecialPDF = value; }
            get { return _cancelSpecialPDF; }
        }

        [CustomSerializable]
        private bool _autoRotateText = true;
        /// <summary>
        /// getPosition reads this in the ADVANCED case to decide whether a tall rectangle gets
        /// FlipAngle 90.
        /// </summary>
        public bool autoRotateText
        {
            set { _autoRotateText = value; }
            get { return _autoRotateText; }
        }

        [CustomSerializable]
        private bool _excludeDateTime;
        public bool excludeDateTime
        {
            set { _excludeDateTime = value; }
            get { return _excludeDateTime; }
        }

        [CustomSerializable]
        private bool _onlyImage;
        public bool onlyImage
        {
            set { _onlyImage = value; }
            get { return _onlyImage; }
        }

        [CustomSerializable]
        private bool _allPagesMark;
        public bool allPagesMark
        {
            set { _allPagesMark = value; }
            get { return _allPagesMark; }
        }
        [CustomSerializable]
        public bool validityCheck;
        [CustomSerializable]
        private bool _pkcs7sha1;
        public bool pkcs7sha1
        {
            set { _pkcs7sha1 = value; }
            get { return _pkcs7sha1; }
        }
        [CustomSerializable]
        public bool attachDigestOnDetached;
        [CustomSerializable]
        private bool _showSign;
        public bool showStampSign
        {
            set { _showSign = value; }
            get { return _showSign; }
        }

        /// <summary>
        /// Lists preset stamp placements plus ADVANCED, which takes the rectangle from the stored
        /// coordinates instead. The choice is stored as its int value in _selPosition.
        /// </summary>
        public enum sigPosition
        {
            RIGHT_DOWN = 0,
            LEFT_DOWN = 1,
            CENTER_DOWN = 2,
            RIGHT_UP = 3,
            LEFT_UP = 4,
            CENTER_UP = 5,
            ADVANCED = 6,
            SIDE_LEFT = 7,
            SIDE_RIGHT = 8
        }
        [CustomSerializable]
        private int _selPosition;
        /// <summary>
        /// The setter stores the raw int without checking it. The getter maps it through getSigPos,
        /// so a number with no name comes back as RIGHT_DOWN.
        /// </summary>
        public sigPosition Position
        {
            set { _selPosition = (int)value; }
            get { return getSigPos(_selPosition); }
        }

        /// <summary>
        /// Maps 0 to 8 to the matching placement. Anything else, such as -1 or 12, becomes
        /// RIGHT_DOWN, the same as 0, so the result is always one of the nine named values.
        /// </summary>
        public static sigPosition getSigPos(int selPos)
        {
            switch (selPos)
            {
                case 0: return sigPosition.RIGHT_DOWN;
                case 1: return sigPosition.LEFT_DOWN;
                case 2: return sigPosition.CENTER_DOWN;
                case 3: return sigPosition.RIGHT_UP;
                case 4: return sigPosition.LEFT_UP;
                case 5: return sigPosition.CENTER_UP;
                case 6: return sigPosition.ADVANCED;
                case 7: return sigPosition.SIDE_LEFT;
                case 8: return sigPosition.SIDE_RIGHT;

                default: return sigPosition.RIGHT_DOWN;
            }
        }

        /// <summary>
        /// Clamps negatives to 0 and keeps everything else, so -3.2 becomes 0 and 0.5 stays 0.5. It
        /// is used on both set and get for x, y, w, h and the text-in-image values.
        /// </summary>
        private double getValidPosition(double val)
        {
            if (val < 0.0) val = 0.0;
            return val;
        }

        /// <summary>
        /// Raises anything below 1 to 1, so 0 or -10 become 1. It is used for the page width and
        /// height.
        /// </summary>
        private double getValidSize(double val)
        {
            if (val < 1.0) val = 1;
            return val;
        }
        public enum PositionType
        {
            RELATIVE = 0,
            ABSOLUTE = 1
        }
        [CustomSerializable]
        private PositionType _PDF_positionType;
        /// <summary>
        /// The setter clamps the numeric value into 0..1, so (PositionType)-2 is stored as RELATIVE
        /// and (PositionType)5 as ABSOLUTE. The getter returns the field unchanged.
        /// </summary>
        public PositionType positionType
        {
            set
            {
                int v = (int)value;

                if (v < 0) v = 0;

                if (v > ((int)PositionType.ABSOLUTE)) v = ((int)PositionType.ABSOLUTE);

                _PDF_positionType = (PositionType)v;
            }
            get { return _PDF_positionType; }
        }
        public enum cornerPositionType
        {
            LEFT_DOWN = 0,
            LEFT_UP,
            RIGHT_DOWN,
            RIGHT_UP
        }
        [CustomSerializable]
        private cornerPositionType _PDF_cornerDocument;
        public cornerPositionType cornerDocument
        {
            set { _PDF_cornerDocument = value; }
            get { return _PDF_cornerDocument; }
        }

        [CustomSerializable]
        private cornerPositionType _PDF_cornerSignature;
        public cornerPositionType cornerSignature
        {
            set { _PDF_cornerSignature = value; }
            get { return _PDF_cornerSignature; }
        }

        //Relative position
        [CustomSerializable]
        private double _PDF_relx;
        /// <summary>
        /// x, y, w and h are clamped at 0 on write and again on read, so a negative number already
        /// in the field still reads as 0.
        /// </summary>
        public double x
        {
            set { _PDF_relx = getValidPosition(value); }
            get { return getValidPosition(_PDF_relx); }
        }

        [CustomSerializable]
        private double _PDF_rely;
        public double y
        {
            set { _PDF_rely = getValidPosition(value); }
            get { return getValidPosition(_PDF_rely); }
        }

        [CustomSerializable]
        private double _PDF_relw;
        public double w
        {
            set { _PDF_relw = getValidPosition(value); }
            get { return getValidPosition(_PDF_relw); }
        }

        [CustomSerializable]
        private double _PDF_relh;
        public double h
        {
            set { _PDF_relh = getValidPosition(value); }
            get { return getValidPosition(_PDF_relh); }
        }
        /// <summary>
        /// Unlike their neighbours, the two page size fields are not marked [CustomSerializable].
        /// pageW and pageH fill them with defaults when they are unset.
        /// </summary>
        private double _PDF_sizew;
        /// <summary>
        /// When the stored width is below 2, the getter resets width and height to 210 and 297 and
        /// returns 210, so reading pageW also changes pageH. A new instance holds 0, which
        /// getValidSize lifts to 1 and so triggers the reset. Setting 1.5 also reads back as 210,
        /// while a stored 150 reads as 150 and leaves the height alone.
        /// </summary>
        public double pageW
        {
            set { _PDF_sizew = getValidSize(value); }
            get
            {
                double ret = getValidSize(_PDF_sizew);
                //nos aseguramos de que no sea cero
                if (ret < 2.0)
                {
                    _PDF_sizew = 210;
                    _PDF_sizeh = 297;
                    return 210.0;
                }
                else return ret;
            }
        }
        private double _PDF_sizeh;
        /// <summary>
        /// A stored height below 2 resets both fields as well, replacing a width set earlier. For
        /// example, with width 150 and height 0, pageH reads 297, and pageW reads 210 afterwards.
        /// </summary>
        public double pageH
        {
            set { _PDF_sizeh = getValidSize(value); }
            get
            {
                if (getValidSize(_PDF_sizeh) < 2.0)
                {
                    _PDF_sizew = 210;
                    _PDF_sizeh = 297;
                }
                return getValidSize(_PDF_sizeh);
            }
        }
        /// <summary>
        /// These are the relative rectangle values for the six corner and centre presets in
        /// getPosition. Corners use the narrow width and centre presets the wide one, all share one
        /// height, and the x and y constants choose left or right and up or down.
        /// </summary>
        private const double _WIDTH_CORNER = 33.61344528198242;
        private const double _WIDTH_CENTER = 83.19327545166016;
        private const double _HEIGHT_FIXED = 7.125890731811523;
        private const double _POSX_LEFT_OR_CENTER = 8.403361320495605;
        private const double _POSX_RIGHT = 57.983192443847656;
        private const double _POSY_UP = 89.31116485595703;
        private const double _POSY_DOWN = 3.5629453659057617;
        [CustomSerializable]
        private double _PDF_txtInImg_x;
        public double txtInImgX
        {
            set { _PDF_txtInImg_x = getValidPosition(value); }
            get { return getValidPosition(_PDF_txtInImg_x); }
        }

        [CustomSerializable]
        private double _PDF_txtInImg_y;
        public double txtInImgY
        {
            set { _PDF_txtInImg_y = getValidPosition(value); }
            get { return getValidPosition(_PDF_txtInImg_y); }
        }

        [CustomSerializable]
        private double _PDF_txtInImg_w;
        /// <summary>
        /// txtInImgH reads and writes _PDF_txtInImg_h, and txtInImgW reads and writes
        /// _PDF_txtInImg_w. Each is clamped at 0 like x and y, although each field is declared just
        /// above the other property.
        /// </summary>
        public double txtInImgH
        {
            set { _PDF_txtInImg_h = getValidPosition(value); }
            get { return getValidPosition(_PDF_txtInImg_h); }
        }

        [CustomSerializable]
        private double _PDF_txtInImg_h;
        public double txtInImgW
        {
            set { _PDF_txtInImg_w = getValidPosition(value); }
            get { return getValidPosition(_PDF_txtInImg_w); }
        }
        [CustomSerializable]
        private bool _textInImg;
        public bool textInImg
        {
            set { _textInImg = value; }
            get { return _textInImg; }
        }
        [CustomSerializable]
        private bool _hasCustomText;
        public bool hasCustomText
        {
            set { _hasCustomText = value; }
            get { return _hasCustomText; }
        }

        [CustomSerializable]
        private string _customText;
        /// <summary>
        /// Unlike the other string properties, customText returns null when nothing was set.
        /// </summary>
        public string customText
        {
            set { _customText = value; }
            get { return _customText; }
        }
        object ICloneable.Clone()
        {
            return this.Clone(false);
        }
        public PdfConfig Clone()
        {
            return this.Clone(false);
        }
        /// <summary>
        /// Copies through the public properties, so the copy receives normalised values rather than
        /// raw fields. A stored csize of 0 arrives as 16000, an unknown page or position number
        /// arrives as its mapped enum, and imagePath goes from absolute back to compressed form.
        /// Reading pageH and then pageW can reset this instance's own page size to 210 by 297
        /// first. The PAdES type and pkcs7sha1 are copied as raw fields.
        /// </summary>
        public PdfConfig Clone(bool recursive)
        {
            PdfConfig pc = new PdfConfig();
            pc.csizeConf = this.csizeConf;

            pc.imagePath = this.imagePath;
            pc.onlyImage = this.onlyImage;

            pc.forceValidPDFA = this.forceValidPDFA;

            pc.pageH = this.pageH;
            pc.pageSpecific = this.pageSpecific;
            pc.pageW = this.pageW;
            pc.pass4PDF = this.pass4PDF;
            pc.namefield = this.namefield;
            pc.Page = this.Page;
            pc.Position = this.Position;
            pc.location = this.location;
            pc.reason = this.reason;
            pc.prevpass4PDF = prevpass4PDF;

            pc.reason = this.reason;

            pc.h = this.h;
            pc.w = this.w;
            pc.x = this.x;
            pc.y = this.y;

            pc.positionType = this.positionType;
            pc.cornerDocument = this.cornerDocument;
            pc.cornerSignature = this.cornerSignature;
            pc.showStampSign = this.showStampSign;
            pc._PAdESType = _PAdESType;

            pc._pkcs7sha1 = _pkcs7sha1;
            pc.validityCheck = validityCheck;
            pc.attachDigestOnDetached = attachDigestOnDetached;
            pc.excludeDateTime = excludeDateTime;
            pc.cancelSpecialPDF = cancelSpecialPDF;
            pc.autoRotateText = autoRotateText;
            pc.ask4PassDel = ask4PassDel;
            pc.allPagesMark = allPagesMark;
            pc.txtInImgH = txtInImgH;
            pc.txtInImgW = txtInImgW;
            pc.txtInImgX = txtInImgX;
            pc.txtInImgY = txtInImgY;
            pc.textInImg = textInImg;
            pc.hasCustomText = hasCustomText;
            pc.customText = customText;

            return pc;
        }
        /// <summary>
        /// Resets only the container size, image, signature flags and text-in-image switches.
        /// Passwords, reason, location, page choice, stamp position, coordinates and customText
        /// keep their current values.
        /// </summary>
        public void SetDefaultValues()
        {
            this.csizeConf = def_CSIZE_MIN;
            this.imagePath = null;
            this.showStampSign = false;
            this.validityCheck = false;
            this._pkcs7sha1 = false;
            this.attachDigestOnDetached = false;
            this.forceValidPDFA = true;
            this.excludeDateTime = false;
            this.cancelSpecialPDF = true;
            this.autoRotateText = true;
            this.allPagesMark = false;
            this.textInImg = false;
            this.hasCustomText = false;
        }
        public void Fix() { }

        /// <summary>
        /// Obtiene los valores relativos del rectangulo de firma que se utilizarán en base a la posición
        /// selecicionada
        /// </summary>
        /// <param name="rel_x">Valor relativo X</param>
        /// <param name="rel_y">Valor relativo Y</param>
        /// <param name="rel_w">Valor relativo W</param>
        /// <param name="rel_h">Valor relativo H</param>
        public void getPosition(ref double rel_x, ref double rel_y, ref double rel_w, ref double rel_h, ref int FlipAngle, ref bool isCentered,
            Rectangle pageRec, PdfNumber userUnit)
        {
            // FlipAngle and isCentered are reset before the switch. Position only yields the nine
            // named values and each has a case, so every call writes all four rectangle outputs.
            // The two CENTER presets reuse the left x with the wide width and set isCentered.
            // SIDE_LEFT and SIDE_RIGHT give a 6.5 by 70 strip at x 4.5 or 89 with FlipAngle 90.
            FlipAngle = 0;
            isCentered = false;
            switch (this.Position)
            {

                // Posciones fáciles
                case sigPosition.LEFT_DOWN:
                    {
                        rel_x = _POSX_LEFT_OR_CENTER; rel_y = _POSY_DOWN; rel_w = _WIDTH_CORNER; rel_h = _HEIGHT_FIXED;
                        break;

                    }
                case sigPosition.CENTER_DOWN:
                    {
                        isCentered = true;
                        rel_x = _POSX_LEFT_OR_CENTER; rel_y = _POSY_DOWN; rel_w = _WIDTH_CENTER; rel_h = _HEIGHT_FIXED;
                        break;
                    }
                case sigPosition.RIGHT_DOWN:
                    {
                        rel_x = _POSX_RIGHT; rel_y = _POSY_DOWN; rel_w = _WIDTH_CORNER; rel_h = _HEIGHT_FIXED;
                        break;
                    }
                case sigPosition.LEFT_UP:
                    {
                        rel_x = _POSX_LEFT_OR_CENTER; rel_y = _POSY_UP; rel_w = _WIDTH_CORNER; rel_h = _HEIGHT_FIXED;
                        break;
                    }
                case sigPosition.CENTER_UP:
                    {
                        isCentered = true;
                        rel_x = _POSX_LEFT_OR_CENTER; rel_y = _POSY_UP; rel_w = _WIDTH_CENTER; rel_h = _HEIGHT_FIXED;
                        break;
                    }
                case sigPosition.RIGHT_UP:
                    {
                        rel_x = _POSX_RIGHT; rel_y = _POSY_UP; rel_w = _WIDTH_CORNER; rel_h = _HEIGHT_FIXED;
                        break;
                    }
                case sigPosition.SIDE_LEFT:
                    {
                        rel_x = 4.5; rel_y = 14; rel_w = 6.5; rel_h = 70; FlipAngle = 90;
                        break;
                    }
                case sigPosition.SIDE_RIGHT:
                    {
                        rel_x = 89; rel_y = 14; rel_w = 6.5; rel_h = 70; FlipAngle = 90;
                        break;
                    }
                // Posición Avanzada
                case sigPosition.ADVANCED:
                    {
                        // Loads the rectangle from this config. When its mode is not millimetres,
                        // the page rectangle is converted from user units to millimetres, its
                        // height and width are floored, and mode is set to MODE_MM before x, y, w
                        // and h are read. For example, a converted page of 100.6 by 150.9 gives
                        // page_width 100 and page_height 150.
                        CoordinateRectangle cr = new CoordinateRectangle();
                        cr.importConfig(this);
                        if (cr.mode != CoordinateRectangle.modeExpressionValues.MODE_MM)
                        {
                            Rectangle pageaux = CoordinateRectangle.fromUserUnit2mm(pageRec, userUnit);
                            cr.page_height = (int)(Math.Floor(pageaux.Height));
                            cr.page_width = (int)(Math.Floor(pageaux.Width));
                            cr.mode = CoordinateRectangle.modeExpressionValues.MODE_MM;
                        }

                        rel_x = cr.x;
                        rel_y = cr.y;
                        rel_w = cr.w;
                        rel_h = cr.h;
                        // With autoRotateText on, a rectangle more than 2.5 times as tall as it is
                        // wide is rotated. w 20 with h 60 gives FlipAngle 90 because 60 > 50,
                        // while h 50 keeps 0.
                        if (this.autoRotateText == true)
                            if (rel_h > 2.5 * rel_w)
                                FlipAngle = 90;

                        break;

                    }
            }
        }

        //Hay que tener en cuenta que en el caso de los laterales el rectangulos esta girado
        public Rectangle getPositionAsDefaultPage()
        {
            double rel_x = 0.0;
            double rel_y = 0.0;
            double rel_w = 0.0;
            double rel_h = 0.0;
            int flip = 0;
            bool centered = false;
            // Uses pageW and pageH as the page, and reading them may first default both to 210 by
            // 297. The null userUnit is only passed on when the ADVANCED case converts units.
            Rectangle page = new Rectangle(0.0F, 0.0F, (float)this.pageW, (float)this.pageH);
            this.getPosition(ref rel_x, ref rel_y, ref rel_w, ref rel_h, ref flip, ref centered, page, null);
            // Rotated results swap width and height, so SIDE_LEFT's 6.5 by 70 comes back as a 70
            // by 6.5 rectangle. The returned rectangle always sits at the origin and only carries
            // the size.
            if (flip == 90 || flip==270)
            {
                return new Rectangle(0.0f, 0.0f, (float)rel_h, (float)rel_w);
            }
            else
            {
                return new Rectangle(0.0f, 0.0f, (float)rel_w, (float)rel_h);
            }
        }
    }

}
