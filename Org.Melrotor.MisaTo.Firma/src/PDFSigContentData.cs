/*
 * Holds the settings for a visible signature's content and builds its preview image. The settings
 * are the text mode, the custom text, the image path, the box size and the text-in-image position.
 * import copies these from SignConfig.pdfConfig and export writes them back. setupCustomText must
 * run before any text expansion, because getExpandedString hands the stored sc and mgc to the text
 * builder. importImage loads the picture into a new PDFConfigImageUtils, and setpdfConfUtils then
 * picks one of three rendering paths and stores the result in imgSignature.
 */
using System;
using System.Text;
using Org.Melrotor.MisaTo.API_Firma;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using iTextSharp.text;

namespace Org.Melrotor.MisaTo.Firma
{
    public class PDFSigContentData
    {
        public bool hasCustomText; // si es verdadero customtext contiene el texto personalizado, sino se crea automáticamente
        public String customText;
        public bool onlyImage; // si se pone una imagen, se puede poner únicamente la imagen
        public String imagePath; // la imagen puede influenciar en el alto y ancho de la firma final
        public bool excludeDateTime; // si se excluye la fecha y hora estática en la firma visual
        public PdfSigTextType pstt;
        public bool setTextInImage;
        public CoordinateRectangle positionTextInImage;
        public double signatureWidth;
        public double signatureHeight;
        public PDFConfigImageUtils pdfConfUtils;
        public System.Drawing.Image imgSignature; // se usa para hacer la previsualización de la firma

        /// <summary>
        /// onlyImage wins over hasCustomText when both are set. The setter sets both flags, so
        /// DEFAULT clears both and at most one stays true.
        /// </summary>
        public PdfSigTextType sigTextType
        {
            get
            {
                if (onlyImage)
                {
                    return PdfSigTextType.ONLY_IMAGE;
                }
                else
                {
                    return hasCustomText ? PdfSigTextType.CUSTOM : PdfSigTextType.DEFAULT;
                }
            }
            set
            {
                onlyImage = value == PdfSigTextType.ONLY_IMAGE;
                hasCustomText = value == PdfSigTextType.CUSTOM;
            }
        }

        protected SignConfig sc;
        protected ManageCert mgc;
        public void setupCustomText(SignConfig sc, ManageCert mgc)
        {
            this.sc = sc;
            this.mgc = mgc;
        }

        public void import(SignConfig sc)
        {
            if (sc != null)
            {
                //importa las propiedades sin palabras claves
                onlyImage = sc.pdfConfig.onlyImage;
                excludeDateTime = sc.pdfConfig.excludeDateTime;
                // Only the height and width of the scaled position are kept as the signature box
                // size.
                Rectangle r = PDFConfigImageUtils.zoomScale(sc.pdfConfig.getPositionAsDefaultPage(), 800);
                signatureHeight = r.Height;
                signatureWidth = r.Width;
                hasCustomText = sc.pdfConfig.hasCustomText;
                // A null text becomes empty, and custom mode is switched off when Utils.isEmpty
                // reports the text empty, even if the config enabled it.
                customText = sc.pdfConfig.customText == null ? "" : sc.pdfConfig.customText;
                customText = FixNewLine(customText);
                if (Utils.isEmpty(customText))
                    hasCustomText = false;
                setTextInImage = sc.pdfConfig.textInImg;
                if (setTextInImage)
                {
                    positionTextInImage = new CoordinateRectangle();
                    // A position is created only when text-in-image is on; otherwise
                    // positionTextInImage keeps whatever it held before.
                    positionTextInImage.importConfigTxtInImg(sc.pdfConfig);
                }
                // Only the path is copied; the preview is not rebuilt until importImage or
                // refreshImage runs.
                imagePath = sc.pdfConfig.imagePath;
            }
        }

        /// <summary>
        /// Turns each bare \n into \r\n and leaves existing \r\n pairs alone. Example: "a\nb\r\nc"
        /// becomes "a\r\nb\r\nc", and a lone \r is kept as it is.
        /// </summary>
        private string FixNewLine(string cad)
        {
            StringBuilder sb = new StringBuilder();
            bool anteriorRN = false;
            for (int i = 0; i < cad.Length; i++)
            {
                char c = cad[i];
                if (c == '\n' && !anteriorRN)
                {
                    sb.Append('\r');
                }
                sb.Append(c);
                anteriorRN = c == '\r';
            }
            return sb.ToString();
        }

        internal void export(SignConfig sc)
        {
            sc.pdfConfig.imagePath = imagePath;
            sc.pdfConfig.excludeDateTime = excludeDateTime;

            sc.pdfConfig.onlyImage = sigTextType == PdfSigTextType.ONLY_IMAGE;
            // textInImg is written as true only when a position exists, so exportConfigTxtInImg is
            // never called on null. The box size is not written back.
            sc.pdfConfig.textInImg = setTextInImage && (positionTextInImage != null);
            if (sc.pdfConfig.textInImg)
            {
                positionTextInImage.exportConfigTxtInImg(sc.pdfConfig);
            }
            sc.pdfConfig.hasCustomText = hasCustomText;
            sc.pdfConfig.customText = customText;
        }
        /// <summary>
        /// Obtiene el texto customizado/por defecto expandido
        /// </summary>
        protected string getExpandedString()
        {
            PDFSignatureTextBuilder psb = PDFSignatureTextBuilder.createCustomDefault(sc, mgc);

            // The builder mode follows hasCustomText, and customText is passed as the macro in
            // both modes.
            psb.setType(hasCustomText ? PDFSignatureTextBuilder.Type.CUSTOM : PDFSignatureTextBuilder.Type.DEFAULT);
            psb.setExcludeDateTime(excludeDateTime);
            psb.setCustomMacro(customText);
            return psb.getString();
        }
        /// <summary>
        /// Importa la imagen a pdfConfUtils, y inicializa pdfConfUtils a las propiedades de pDFSigContentData
        /// </summary>
        public bool importImage(String imagePath)
        {
            try
            {
                // The local object shadows the field and reaches it only through setpdfConfUtils.
                // A failed load therefore returns false before the field or imgSignature change. A
                // null path skips loading, and any exception is swallowed into false.
                PDFConfigImageUtils pdfConfUtils = new PDFConfigImageUtils();
                if (this.setTextInImage)
                {
                    // The text and its position are set before the image is loaded.
                    pdfConfUtils.setText(this.positionTextInImage, getExpandedString());
                }
                if (imagePath != null && !pdfConfUtils.loadImage(imagePath))
                    return false; // hubo un error
                this.setpdfConfUtils(pdfConfUtils);
                this.imagePath = imagePath;
                return true;
            }
            catch
            {
            }
            return false;
        }

        internal void resetImage()
        {
            imagePath = null;
            imgSignature = null;
        }

        internal void setpdfConfUtils(PDFConfigImageUtils pdfConfUtils)
        {
            this.pdfConfUtils = pdfConfUtils;
            if (this.setTextInImage)
            {
                // In the text-in-image path the render is used at its own size, with whatever text
                // the object already holds.
                this.imgSignature = pdfConfUtils.getImageBitmap();
            }
            else if (onlyImage)
            {
                // In the image-only path the text is cleared, and the render is fitted into the
                // box with padding.
                pdfConfUtils.setText(null, null);
                System.Drawing.Image imageResult = pdfConfUtils.getImageBitmap();
                this.imgSignature = getResizedSigImage(imageResult, signatureHeight, signatureWidth);
            }
            else
            {
                // Otherwise the text is set without a position, and the picture is scaled and
                // centred under the floating text.
                pdfConfUtils.setText(null, getExpandedString());
                this.imgSignature = pdfConfUtils.getImageBitmapWithFloatingText(signatureHeight, signatureWidth);
            }
        }

        /// <summary>
        /// Example: 100x400 into a 200x200 box gives height ratio 2 and width ratio 0.5, so
        /// division is 2 and the image becomes 50x200. The width ratio is below division, so
        /// h_padding = (200-50)/2 = 75, producing a 200x200 canvas. Truncating to int can make the
        /// canvas a pixel smaller than the box.
        /// </summary>
        private System.Drawing.Image getResizedSigImage(System.Drawing.Image image, double signatureHeight, double signatureWidth)
        {
            double origHeight = image.Height;
            double origWidth = image.Width;
            double origSigHeightDivideSigHeight = origHeight / signatureHeight;
            double origSigWidthDivideSigWidth = origWidth / signatureWidth;
            double division = Math.Max(origSigHeightDivideSigHeight, origSigWidthDivideSigWidth);
            double newHeight = origHeight / division;
            double newWidth = origWidth / division;
            double h_padding = 0;
            double v_padding = 0;
            if (origSigWidthDivideSigWidth < division)
                h_padding = (signatureWidth - newWidth) / 2;
            else
                v_padding = (signatureHeight - newHeight) / 2;
            return PDFConfigImageUtils.ResizeImage(image, (int)newWidth, (int)newHeight, (int)h_padding, (int)v_padding);
        }

        public void refreshImage()
        {
            // Rebuilds the preview from the current imagePath and ignores whether that succeeded.
            this.importImage(imagePath);
        }
    }
}
