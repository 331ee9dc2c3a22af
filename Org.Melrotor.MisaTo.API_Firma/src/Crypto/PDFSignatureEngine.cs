/*
 * Signs or timestamps a PDF file into a new output file through iTextSharp's signature appearance.
 * The source is opened with a series of password attempts, and certified, usage-rights and dynamic
 * XFA documents are rejected. An optional visible stamp is built, and a hex Contents placeholder
 * is reserved. The signed byte range goes to CMSSignatureEngine or TimeStampEngine, and the
 * returned CMS is copied into the placeholder. For LTV, AddLtv then reopens the written file and
 * appends a DSS with OCSP responses and CRLs from the certificate manager. Every failure is
 * reported through change_status, erases the partial output and returns FAIL.
 */
extern alias BC2;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.Melrotor.MisaTo.API_Firma;
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using Org.Melrotor.MisaTo.API_Firma.Util.IO;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.fonts;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Org.Melrotor.MisaTo.API_Firma.Crypto
{
    /// <summary>
    /// Class PDFSignatureEngine.
    /// </summary>
    public class PDFSignatureEngine
    {
        /// <summary>
        /// PDFA_MAX_SIZE
        /// </summary>
        private const int PDFA_MAX_SIZE = 32000;
        /// <summary>
        /// The pdf configuration utilities
        /// </summary>
        private PDFConfigImageUtils pdfConfUtils;
        /// <summary>
        /// The PKCS11 control
        /// </summary>
        PKCS11Control pkcs11Control;
        /// <summary>
        /// DoTimestampToFile.
        /// </summary>
        /// <param name="sign">The sign.</param>
        /// <param name="data">The data.</param>
        /// <returns>ResultDetailed.</returns>
        public ResultDetailed DoTimestampToFile(SignConfig sign, DataToSign data)
        {
            // Timestamp mode skips the chain check and uses an empty signer name. It writes a
            // DocTimeStamp dictionary holding a token from TimeStampEngine, and the placeholder
            // keeps its configured size with no chain, timestamp or revocation reserve.
            return this.DoSignatureToFile(sign, data, true);
        }

        /// <summary>
        /// DoSignatureToFile.
        /// </summary>
        /// <param name="sign">The sign.</param>
        /// <param name="data">The data.</param>
        /// <returns>ResultDetailed.</returns>
        public ResultDetailed DoSignatureToFile(SignConfig sign, DataToSign data)
        {
            // Signature mode uses the configured CMS type. An LTV configuration is signed as
            // CAdES-BES and then extended by AddLtv after the file is written.
            return DoSignatureToFile(sign, data, false);
        }

        /// <summary>
        /// The last hash crypted
        /// </summary>
        public string lastHashCrypted;

        /// <summary>
        /// DoSignatureToFile.
        /// </summary>
        /// <param name="originalSign">The original sign.</param>
        /// <param name="data">The data.</param>
        private ResultDetailed DoSignatureToFile(SignConfig originalSign, DataToSign data, bool doTS)
        {
            // Clone maintains the only instance of the X509 certificates
            SignConfig sign = originalSign.Clone();
            // The clone gets the caller's own manager object back. The chain check, the signing
            // and AddLtv's revocation lookup therefore all work on the same manager the caller
            // holds.
            sign.certConfig.mgr = originalSign.certConfig.mgr;

            // For LTV the embedded CMS is reduced to CAdES-BES. The revocation material is stored
            // in the PDF's DSS by AddLtv rather than inside the CMS.
            if (!doTS &&
                sign.pdfConfig.Type == PdfConfig.PAdESType.LTV)
            {
                sign.cmstype = CMSType.CAdES_BES;
            }

            try
            {
                if (!doTS)
                {
                    bool xl2Check = false;
                    // xl2Check is true only for non-detached signature types with CAdES-C or
                    // CAdES-XL. Those place revocation references in the CMS, so the chain check's
                    // flag is set even when cancelIfCertRevoked is off.
                    if (sign.signatureType != SignatureType.TimeStampDetached && sign.signatureType != SignatureType.CmsDetached)
                    {
                        if (sign.cmstype == CMSType.CAdES_C || sign.cmstype == CMSType.CAdES_XL)
                        {
                            xl2Check = true;
                        }
                    }
                    SignatureEngine.CheckChainFlags(sign, sign.certConfig.cancelIfCertRevoked || xl2Check);
                }
                // The source has to be a stream because tryOpenPdf seeks it back to zero between
                // password attempts. Other data is rejected before any output path is resolved.
                if (!data.IsStream())
                {
                    sign.change_status(data.FileName, Org.Melrotor.MisaTo.API_Firma.status.ERROR, "El modo PDF requiere un archivo.");
                    return new ResultDetailed(ResultDetailed.Result.FAIL, "El modo PDF requiere un archivo.");
                }

                // The PDF config is cloned per file, so a password remembered by tryOpenPdf is
                // written into this clone. csizeConf is the base placeholder size in bytes,
                // enlarged further down.
                PdfConfig conf = sign.pdfConfig.Clone();
                int size = conf.csizeConf;

                Stream inputStream = data.OpenStream();
                Stream outStream = null;
                string outfile = sign.genericConfig.modoDeSalida.getPathSalida(data.FileName, sign);
                // A null output path means there is nowhere to write. It is raised as an
                // IOException, and the IOException handler below maps it to the generic
                // file-access message.
                if (outfile == null)
                {
                    throw new IOException(Lang.getString("Problem on file access"));
                }
                // Registering the path as "outfile" lets every failure path remove the partial
                // file with EraseAllOpen. AddLtv later swaps the registered stream under the same
                // key.
                data.outStreams.Add("outfile", outfile);
                PdfReader reader = null;
                PdfStamper stp = null;
                sign.change_status(data.FileName, status.PROCESSING);
                outStream = data.outStreams.Open("outfile", FileMode.Create);

                String password = null;
                // password starts as null, so tryOpenPdf skips its first attempt. On return it
                // holds whichever password opened the file, if any, and AddLtv needs it to reopen
                // the written output.
                tryOpenPdf(inputStream, outStream, conf, Path.GetFileName(data.FileName), ref reader, ref stp, ref password);

                PdfSignatureAppearance sap = stp.SignatureAppearance;

                // A document certified with no changes allowed is rejected at once. The
                // form-filling level is rejected further down, and only when a new signature field
                // would have to be added.
                int mode = reader.GetCertificationLevel();
                if (mode == PdfSignatureAppearance.CERTIFIED_NO_CHANGES_ALLOWED)
                {
                    sign.change_status(data.FileName, status.ERROR, Lang.getString("Certified PDF. These documents can't be modified."));
                    data.outStreams.EraseAllOpen();
                    return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Certified PDF. These documents can't be modified."));
                }

                // A Perms dictionary with a UR entry marks a document with usage rights, and the
                // code refuses to modify it. The PDF/A conformance read here can later cap the
                // placeholder size.
                PdfDictionary perms = (PdfDictionary)PdfReader.GetPdfObject(reader.Catalog.Get(PdfName.Perms));
                bool PDFA_subset_rules = PdfUtil.getPDFAConformance(reader);
                if (perms != null && perms.Get(PdfName.Ur) != null)
                {
                    sign.change_status(data.FileName, status.ERROR, Lang.getString("PDF with Usage Rights cannot be modified."));
                    data.outStreams.EraseAllOpen();
                    return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("PDF with Usage Rights cannot be modified."));
                }

                // One timestamp is shared by the appearance, the stamp text, the image text and,
                // through sap.SignDate, the signature dictionary's date.
                DateTime sigDate = DateTime.Now;
                sap.SignDate = sigDate;

                // Without showStampSign no visible rectangle or field is set, so the signature
                // stays invisible. The allPagesMark step further down is then skipped as well.
                if (conf.showStampSign)
                {
                    string signerName;
                    if (doTS) {
                        signerName = string.Empty;
                    } else {
                        // The signer name is the simple name taken from the signing certificate's
                        // subject DN. In timestamp mode it stays empty, so the stamp text has no
                        // signer.
                        signerName = CryptoUtils.getSimpleName(sign.certConfig.mgr.GetCertificateBC().SubjectDN.ToString(true, X509Name.DefaultSymbols));
                    }
                    int reasonLen = NortaRio.Utils.isEmpty(conf.reason) ? 0 : conf.reason.Length;
                    int locationLen = NortaRio.Utils.isEmpty(conf.location) ? 0 : conf.location.Length;

                    bool isCentered = false;

                    // Any position other than the three listed keeps page 1. For example, SPECIFIC
                    // with pageSpecific 12 on a 5-page document ends on page 5.
                    int vpage = 1;
                    switch (conf.Page)
                    {
                        case PdfConfig.sigPage.Position.FIRST:
                            vpage = 1;
                            break;
                        case PdfConfig.sigPage.Position.LAST:
                            vpage = reader.NumberOfPages;
                            break;
                        case PdfConfig.sigPage.Position.SPECIFIC:
                            vpage = conf.pageSpecific;
                            // A specific page past the end falls back to the last page.
                            if (vpage > reader.NumberOfPages)
                            {
                                vpage = reader.NumberOfPages;
                            }
                            break;
                        default:
                            break;
                    }

                    Rectangle cropbox = reader.GetCropBox(vpage);

                    int rotation;
                    // The crop box is turned once per 90 degrees of page rotation, and each turn
                    // swaps its width and height. For example, a page rotated 270 is turned three
                    // times and ends swapped, like a page rotated 90.
                    for (rotation = reader.GetPageRotation(vpage); rotation > 0; rotation -= 90)
                    {
                        cropbox = cropbox.Rotate();
                    }
                    Rectangle current_page_size = reader.GetPageSizeWithRotation(vpage);

                    PdfDictionary pagedic = reader.GetPageN(vpage);
                    PdfNumber userUnit = null;
                    if (pagedic != null)
                    {
                        userUnit = pagedic.GetAsNumber(PdfName.Userunit);
                    }



                    // These ratios compare the turned crop box with the rotated page size. For
                    // example, a crop box 500 wide on a page 600 wide gives 0.833.
                    float scaleFactorWidth = cropbox.Width / current_page_size.Width;
                    float scaleFactorHeight = cropbox.Height / current_page_size.Height;



                    int maxStrLen = Max(signerName.Length, 10, reasonLen, locationLen);
                    float llx = (float)(50f * scaleFactorWidth);
                    float lly = (float)(30f * scaleFactorHeight);
                    float urx = (float)(300f * scaleFactorWidth);
                    float ury = (float)(60f * scaleFactorHeight);

                    double x1 = 0;
                    double y1 = 0;
                    double x2 = 0;
                    double y2 = 0;
                    int flip_angle = 0;
                    // getPosition returns the box corners as percentages of the crop box, given
                    // the crop box and the page's UserUnit. It also returns the turn angle used by
                    // drawLayer2 and whether the text is centered.
                    conf.getPosition(ref x1, ref y1, ref x2, ref y2, ref flip_angle, ref isCentered, cropbox, userUnit);

                    // Percentages become points here. For example, a 595-wide crop box with x1 =
                    // 10 and x2 = 40 gives llx 59.5 and urx 238. The rectangle below adds llx
                    // again, so its right edge lands at 59.5 + 238 = 297.5 past the page offset.
                    llx = (float)(cropbox.Width * x1 / 100.0);
                    lly = (float)(cropbox.Height * y1 / 100.0);
                    urx = (float)(cropbox.Width * x2 / 100.0);
                    ury = (float)(cropbox.Height * y2 / 100.0);

                    if (conf.hasImage())
                    {
                        try
                        {
                            // The image helper, its text and its rendering are made again for
                            // each file, with that file's date and centering.
                            pdfConfUtils = new PDFConfigImageUtils();
                            // The text settings are imported before the image is loaded, because
                            // the rendered image depends on that file's date and centering.
                            // ImageScale -1 fits the image inside the box and keeps its aspect
                            // ratio. If any of these steps throws, the stamp goes on without an
                            // image.
                            pdfConfUtils.importTxtConfiguration(conf, sigDate, isCentered, sign);

                            pdfConfUtils.loadImage(conf.imagePath);
                            Image im = pdfConfUtils.getPdfImage(stp);

                            sap.ImageScale = -1;
                            sap.Image = im;
                        }
                        catch (Exception)
                        {
                        }
                    }

                    Rectangle box = reader.GetCropBox(vpage);
                    Rectangle rp = reader.GetPageSize(vpage);
                    // mfs scales the font cap against an A4 portrait page of 595 by 842 points. It
                    // takes the smaller of the two ratios and never goes below 1. For example, an
                    // 842 by 1191 crop box gives about 1.414, so the fitted text may grow to about
                    // 17 points.
                    float mfs = Math.Max(Math.Min((box.Top - box.Bottom) / 842, (box.Right - box.Left) / 595), 1f);
                    Rectangle posicionCalculada;
                    posicionCalculada = new Rectangle(0, 0, 0, 0);
                    // This places the rectangle relative to the crop box's corner in unrotated
                    // page space, which is where the appearance is positioned. For rotation 90,
                    // left is the box bottom and bottom is the page right minus the box right. Any
                    // other rotation keeps an offset of 0,0.
                    switch (reader.GetPageRotation(vpage))
                    {

                        case 0:
                            posicionCalculada.Left = box.Left;
                            posicionCalculada.Bottom = box.Bottom;
                            break;
                        case 90:
                            posicionCalculada.Left = box.Bottom;
                            posicionCalculada.Bottom = rp.Right - box.Right;
                            break;
                        case 180:
                            posicionCalculada.Left = rp.Right - box.Right;
                            posicionCalculada.Bottom = rp.Top - box.Top;
                            break;
                        case 270:
                            posicionCalculada.Left = rp.Top - box.Top;
                            posicionCalculada.Bottom = box.Left;
                            break;
                    }
                    Rectangle rect = new Rectangle(posicionCalculada.Left + llx,
                        posicionCalculada.Bottom + lly,
                        posicionCalculada.Left + urx + llx,
                        posicionCalculada.Bottom + ury + lly);



                    // A named field is reused only if it exists as a blank signature field.
                    // Otherwise a new field is created at rect, and the code refuses that for
                    // documents certified for form filling.
                    if (conf.namefield != null && this.IsBlankSignatureField(reader, conf.namefield))
                    {
                        sap.SetVisibleSignature(conf.namefield);
                    }
                    else
                    {
                        if (mode == PdfSignatureAppearance.CERTIFIED_FORM_FILLING)
                        {
                            sign.change_status(data.FileName, Org.Melrotor.MisaTo.API_Firma.status.ERROR, Lang.getString("Certified PDF. These documents can't be modified."));
                            data.outStreams.EraseAllOpen();
                            return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Certified PDF. These documents can't be modified."));
                        }
                        sap.SetVisibleSignature(rect, vpage, null);
                    }
                    // The text layer is left empty when only the image is wanted, or when
                    // textInImg means the text is already drawn into the image.
                    bool onlyImage = conf.hasImage() && conf.onlyImage;
                    if (conf.textInImg)
                    {
                        onlyImage = true;
                    }

                    if (!onlyImage)
                    {
                        PDFSignatureTextBuilder stb = new PDFSignatureTextBuilder();
                        stb.setDatetime(sigDate);
                        stb.setExcludeDateTime(conf.excludeDateTime);
                        stb.setIsCentered(isCentered);
                        stb.setCustomMacro(conf.customText);
                        stb.setLocation(conf.location);
                        stb.setMgr(sign.certConfig.mgr);
                        stb.setNameCert(signerName);
                        stb.setReason(conf.reason);
                        stb.setSignConfig(sign);
                        stb.setType(conf.hasCustomText ? PDFSignatureTextBuilder.Type.CUSTOM : PDFSignatureTextBuilder.Type.DEFAULT);
                        // An extended font is chosen when the current language or the built text
                        // needs it. The font is embedded and subset, and size -1 makes iTextSharp,
                        // or drawLayer2, fit the text to the box. With no font path, the default
                        // Layer2Font is used.
                        FontUtil fu = FontUtil.getFontDefaultPath(Lang.getLanguage().requireExtendedFont || FontUtil.getTextRequireExtendedFont(stb.getString()));
                        string fontPath = fu != null ? fu.getFontPath() : null;

                        if (fontPath != null)
                        {
                            BaseFont font = BaseFont.CreateFont(fontPath, fu.getCodePage(), true);
                            font.Subset = true;
                            sap.Layer2Font = new iTextSharp.text.Font(font, -1);
                        }
                        sap.Layer2Text = stb.getString();
                    }
                    else
                    {
                        sap.Layer2Text = "";
                    }
                    // Turned boxes (side strips) and a font cap above the A4 one are drawn here;
                    // otherwise iTextSharp draws the same layer itself.
                    if (flip_angle != 0 || mfs > 1)
                    {
                        // drawLayer2 turns the layer only when flip_angle is 90. Any other
                        // non-zero angle is drawn unturned, but still with the A4-based font cap.
                        drawLayer2(sap, flip_angle, mfs);
                    }
                }

                BC2::Org.BouncyCastle.X509.X509Certificate[] certificateChain = null;
                if (!doTS)
                {
                    // The chain is parsed again from its encoded bytes into the aliased
                    // BouncyCastle types that iTextSharp expects. In timestamp mode the chain
                    // stays null.
                    certificateChain = Array.ConvertAll(sign.certConfig.mgr.GetSimpleChain(), c => new BC2::Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(c.GetEncoded()));
                }

                // No private key is passed, because iTextSharp does not sign here. The signature
                // bytes come from the engines further down and are inserted into the reserved
                // placeholder.
                sap.SetCrypto(null, certificateChain, null, null);
                if (conf.reason != null)
                {
                    sap.Reason = conf.reason;
                }

                if (conf.location != null)
                {
                    sap.Location = conf.location;
                }

                if (conf.validityCheck)
                {
                    sap.Acro6Layers = false;
                    // Layers n1 and n3 (validity marks) are drawn; n4 (the status text) is left empty.
                    sap.GetLayer(4);
                }
                else
                {
                    // With Acro6Layers on, iTextSharp draws only the background and text layers,
                    // with no validity marks.
                    sap.Acro6Layers = true;
                }


                sap.Render = iTextSharp.text.pdf.PdfSignatureAppearance.SignatureRender.Description;

                PdfSignature signature = null;
                String shaName = sign.signAlgorithm;
                bool pkcs7sha1 = false;
                // The SubFilter is chosen as follows. Timestamp mode gets an RFC 3161 document
                // timestamp. The CMS type gets pkcs7.detached, or pkcs7.sha1 only when the
                // algorithm is SHA1 and pdfConfig.pkcs7sha1 is set. Every other type, LTV
                // included, gets ETSI.CAdES.detached.
                if (doTS)
                {
                    signature = new PdfSignature(PdfName.AdobePpkms, new PdfName("ETSI.RFC3161"));
                    signature.Put(PdfName.TYPE, new PdfName("DocTimeStamp"));
                }
                else
                {
                    if (shaName == "SHA1" && sign.pdfConfig.Type == PdfConfig.PAdESType.CMS)
                    {
                        pkcs7sha1 = sign.pdfConfig.pkcs7sha1;
                    }

                    if (sign.pdfConfig.Type == PdfConfig.PAdESType.CMS)
                    {
                        if (pkcs7sha1)
                        {
                            signature = new PdfSignature(PdfName.AdobePpkms, PdfName.AdbePkcs7Sha1);
                        }
                        else
                        {
                            signature = new PdfSignature(PdfName.AdobePpkms, PdfName.AdbePkcs7Detached);
                        }
                    }
                    else
                    {
                        signature = new PdfSignature(PdfName.AdobePpkms, new PdfName("ETSI.CAdES.detached"));
                    }
                }

                signature.Date = new PdfDate(sap.SignDate);
                if (doTS)
                {
                    signature.Name = string.Empty;
                }
                else
                {
                    // The signature's Name is the CN from the signing certificate's subject
                    // fields, read through iTextSharp's PKCS#7 helper after the same re-parsing
                    // into aliased types.
                    signature.Name = PdfPkcs7.GetSubjectFields(new BC2::Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(sign.certConfig.mgr.GetCertificateBC().GetEncoded())).GetField("CN");
                }

                // Reason and Location are copied only when they were set, so the dictionary leaves
                // out entries that were never configured.
                if (sap.Reason != null)
                {
                    signature.Reason = sap.Reason;
                }

                if (sap.Location != null)
                {
                    signature.Location = sap.Location;
                }

                sap.CryptoDictionary = signature;

                // The same appearance template is drawn into the content of every other page.
                // These copies are page content, not annotations, and they are not part of the
                // signature field.
                if (conf.allPagesMark && !sap.IsInvisible())
                {
                    // The other pages get the same stamp, drawn into their content at the same place.
                    PdfTemplate mark = sap.GetAppearance();
                    for (int p = 1; p <= reader.NumberOfPages; p++)
                    {
                        if (p != sap.Page)
                        {
                            stp.GetOverContent(p).AddTemplate(mark, sap.Rect.Left, sap.Rect.Bottom);
                        }
                    }
                }

                // We sign the document
                byte[] pkcs7 = null;
                byte[] cont = null;
                // The exclusion map reserves the Contents value as size * 2 + 2 characters: two
                // hex digits per byte plus the two angle brackets. For example, size 8192 reserves
                // 16386 characters.
                System.util.NullValueDictionary<PdfName, int> exc = new System.util.NullValueDictionary<PdfName, int>();

                // This section goes at the end to ensure that no error is thrown before the Close()
                if (!doTS)
                {
                    // The reserve grows with the chain and the signature type. For example,
                    // csizeConf 8192 with a GetChainLength of 3000 gives 11392, and a timestamp
                    // doubles that to 22784. CAdES-XL then adds twice the revocation size plus
                    // 600, and the chain plus 200 again, while CAdES-C adds a flat 2000.
                    size += (sign.certConfig.mgr.GetChainLength() + 200);
                    if (sign.timeStampConfig.useTS)
                    {
                        size *= 2;
                    }

                    if (sign.cmstype == CMSType.CAdES_XL)
                    {
                        size += (sign.certConfig.mgr.GetTotalRevocationSize() * 2) + 600;
                        size += (sign.certConfig.mgr.GetChainLength() + 200);
                    }
                    else if (sign.cmstype == CMSType.CAdES_C)
                    {
                        size += 2000;
                    }
                }

                bool pdfA = false;
                // Size must not exceed both the PDF/A 32k restriction and the inner buffersize
                if (size >= PDFA_MAX_SIZE && PDFA_subset_rules && conf.forceValidPDFA)
                {
                    pdfA = true;
                    size = PDFA_MAX_SIZE;
                }

                exc[PdfName.Contents] = size * 2 + 2;
                // PreClose writes the whole file except the Contents value. RangeStream then
                // yields the bytes covered by ByteRange, which is the file minus the placeholder,
                // and this is what is signed or timestamped.
                sap.PreClose(exc);
                Stream s = sap.RangeStream;
                DataToSign ds;
                // For pkcs7.sha1 the SHA1 digest of the range is computed here and signed as the
                // content itself. In every other case the engine receives the range stream and
                // digests it on its own.
                if (pkcs7sha1) {
                    BaseDigest basedigest = SignatureEngine.GetDigestFromData(sign, s, null, DigestAlgorithm.FromName("SHA1"));
				    ds = new DataToSign(basedigest.getHash());
                } else {
                    ds = new DataToSign(s); 
                }
				
				ResultDetailed result = null;
                sign.Clone();

                // Attaching the digest is only offered for signatures other than pkcs7.sha1, and
                // only when pdfConfig.attachDigestOnDetached asks for it.
                bool pdfCMSDetachedAttachDigest = !pkcs7sha1 && sign.pdfConfig.attachDigestOnDetached;

                CmsSignedData pkcs7Cms = null;
                if (doTS)
                {
                    TimeStampEngine tse = new TimeStampEngine();
                    // The timestamp token's CMS becomes the Contents value, and TimeStampEngine
                    // reports success or failure through result.
                    Org.BouncyCastle.Tsp.TimeStampResponse tsResp = tse.DoSignatureToTSR(sign, ds, out result);
                    if (tsResp != null)
                    {
                        Org.BouncyCastle.Cms.CmsSignedData cmsT = tsResp.TimeStampToken.ToCmsSignedData();
                        lastHashCrypted = tse.lastHashCrypted;
                        pkcs7 = cmsT.GetEncoded();
                    }
                }
                else
                {
                    CMSSignatureEngine cse = new CMSSignatureEngine();
                    cse.SetPKCS11(this.pkcs11Control);
                    // The CMS engine receives the PKCS11 control set through SetPKCS11.
                    // lastHashCrypted and the encoded CMS are taken only when the result is not
                    // FAIL.
                    pkcs7Cms = cse.DoSignatureToCms(sign, ds, out result, pdfCMSDetachedAttachDigest);
                    if (result != ResultDetailed.Result.FAIL) {
                        lastHashCrypted = cse.lastHashCrypted;
                        pkcs7 = pkcs7Cms.GetEncoded();
                    }
                }

				// An engine failure is reported with the engine's own message. The output is
				// erased before the placeholder is ever filled.
				if (result == ResultDetailed.Result.FAIL) {
                    sign.change_status(data.FileName, Org.Melrotor.MisaTo.API_Firma.status.ERROR, result.info);
					data.outStreams.EraseAllOpen();
					return result;
				}

                // cont is exactly the reserved size, so a shorter CMS is padded with trailing
                // zeros. For example, a 9000-byte CMS in a 22784-byte reserve leaves 13784 zero
                // bytes. A longer CMS cannot fit and fails.
                cont = new byte[size];
                PdfDictionary dic2 = new PdfDictionary();
                if (pkcs7.Length > size)
                {
                    data.outStreams.EraseAllOpen();
                    if (pdfA)
                    {
                        sign.change_status(data.FileName, status.ERROR, Lang.getString("The signature is too long for a PDF/A document."));
                        return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("The signature is too long for a PDF/A document."));
                    }
                    else
                    {
                        sign.change_status(data.FileName, status.ERROR, Lang.getString("Signature buffer not big enough."));
                        return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Signature buffer not big enough."));
                    }
                }
                Array.Copy(pkcs7, 0, cont, 0, pkcs7.Length);
                dic2.Put(PdfName.Contents, new PdfString(cont).SetHexWriting(true));

                // Close writes the hex Contents value and completes the file. The output stream is
                // then closed because AddLtv reopens the same path.
                sap.Close(dic2);
                NortaRio.Utils.tryClose(outStream);

                // LTV Process
                if (!doTS && sign.pdfConfig.Type == PdfConfig.PAdESType.LTV)
                {
                    // The VRI key comes from the SHA1 of the whole zero-padded cont array, and the
                    // password that opened the source is passed on so the output can be read
                    // again.
                    AddLtv(DigestUtilities.CalculateDigest("SHA1", cont), sign, data, password, outfile);
                }

                sign.change_status(data.FileName, status.FINISHED);

                // Success closes the output registrations, so nothing remains open for
                // EraseAllOpen to remove.
                data.outStreams.Close("outfile");
				data.outStreams.CloseAll();

                return ResultDetailed.Result.OK;

            }
            catch (SignException e)
            {
                // Each handler logs the exception, sets the error status, erases the open outputs
                // and returns FAIL with a localized or passed-through message.
                sign.LogReg.Log(e);
                sign.change_status(data.FileName, status.ERROR, e.Message);
                data.outStreams.EraseAllOpen();
                return new ResultDetailed(ResultDetailed.Result.FAIL, e.Message);
            }
            catch (PathTooLongException e)
            {
                sign.LogReg.Log(e);
                sign.change_status(data.FileName, status.ERROR, Lang.getString("Output file name is too long. It can't be opened."));
                data.outStreams.EraseAllOpen();
                return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Output file name is too long. It can't be opened."));
            }
            catch (BadPasswordException e)
            {
                sign.LogReg.Log(e);
                sign.change_status(data.FileName, Org.Melrotor.MisaTo.API_Firma.status.ERROR, Lang.getString("Invalid PDF password."));
                data.outStreams.EraseAllOpen();
                return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Invalid PDF password."));
            }
            catch (IOException e)
            {
                sign.LogReg.Log(e);

                String resultString = "";
                // PDF_RECONSTRUCTION and DYNAMIC_XFA are marker messages raised by tryOpenPdf and
                // checkXFA. Unrecognised IOExceptions, including a null output path, get the
                // generic file-access text.
                if (e.Message == "PDF_RECONSTRUCTION")
                {
                    resultString = Lang.getString("PDF requires a rebuilding process.");
                }
                else if (e.Message.Contains("Unknown encryption type"))
                {
                    resultString = Lang.getString("Unsupported protection algorithm.");
                }
                else if (e.Message == "DYNAMIC_XFA")
                {
                    resultString = Lang.getString("Canceled signature for dynamic PDF document");
                }
                else
                {
                    resultString = Lang.getString("Problem on file access");
                }

                sign.change_status(data.FileName, Org.Melrotor.MisaTo.API_Firma.status.ERROR, resultString);
                data.outStreams.EraseAllOpen();
                return new ResultDetailed(ResultDetailed.Result.FAIL, resultString);
            }
            catch (ArgumentException e)
            {
                sign.LogReg.Log(e);

                // Only this exact message is mapped to the protected-PDF text. Any other
                // ArgumentException message is shown unchanged.
                if (e.Message.Equals("PdfReader not opened with owner password"))
                {
                    sign.change_status(data.FileName, status.ERROR, Lang.getString("Protected PDF failure."));
                    data.outStreams.EraseAllOpen();
                    return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Protected PDF failure."));
                }

                sign.change_status(data.FileName, status.ERROR, e.Message);
                data.outStreams.EraseAllOpen();
                return new ResultDetailed(ResultDetailed.Result.FAIL, e.Message);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                sign.LogReg.Log(e);

                sign.change_status(data.FileName, status.ERROR, Lang.getString("Failure accessing to digital certificate. If you are using a SmartCard, ensure it's well connected."));
                data.outStreams.EraseAllOpen();
                return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Failure accessing to digital certificate. If you are using a SmartCard, ensure it's well connected."));
            }
            catch (Exception e)
            {
                sign.LogReg.Log(e);
                // Only the exact message "Bad user Password" is mapped to the password text. Every
                // other failure sets the error status with no message and returns a bare FAIL.
                if (e.Message.Equals("Bad user Password"))
                {
                    sign.change_status(data.FileName, status.ERROR, Lang.getString("Invalid PDF password."));
                    data.outStreams.EraseAllOpen();
                    return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Invalid PDF password."));
                }
                else
                {
                    sign.change_status(data.FileName, status.ERROR);
                    data.outStreams.EraseAllOpen();
                    return new ResultDetailed(ResultDetailed.Result.FAIL);
                }
            }
        }

        /// <summary>
        /// Determines whether [is blank signature field] [the specified r].
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="nombre">The nombre.</param>
        /// <returns><c>true</c> if [is blank signature field] [the specified r]; otherwise, <c>false</c>.</returns>
        private bool IsBlankSignatureField(PdfReader r, string nombre)
        {
            try
            {
                // The name must match exactly, case included. Any exception while reading the
                // fields yields false, and the caller then creates a new field at the computed
                // rectangle.
                foreach (string n in r.AcroFields.GetBlankSignatureNames())
                {
                    if (n == nombre) { return true; }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Tries the open PDF.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="outStream">The out stream.</param>
        /// <param name="pdfConfig">The PDF configuration.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="reader">The reader.</param>
        /// <param name="stp">The STP.</param>
        /// <param name="password">The password.</param>
        /// <exception cref="System.Exception">Se ha producido un error inesperado</exception>
        private void tryOpenPdf(Stream inputStream, Stream outStream, PdfConfig pdfConfig, string filename, ref PdfReader reader, ref PdfStamper stp, ref string password)
        {
            //try open with no pass and with owner pass
            //try last open pass
            //try pass
            //try pass dele
            //else exception
            Exception preException = null;

            // Enable PdfReader to open the password protected files with owner permission.
            PdfReader.AllowOpenWithFullPermissions = true;


            // An incoming password is tried first, and the stream is rewound if it fails. The only
            // caller shown passes null. Passwords are converted with ASCII encoding, so non-ASCII
            // characters become '?'.
            if (password != null)
            {
                try
                {
                    reader = new PdfReader(inputStream, Encoding.ASCII.GetBytes(password));
                    checkPermissions(reader);
                    if (pdfConfig.cancelSpecialPDF) { checkXFA(reader); }
                    stp = PdfStamper.CreateSignature(reader, outStream, '\0', null, true);
                    return;
                }
                catch (Exception e)
                {
                    preException = e;
                }

                inputStream.Seek(0, SeekOrigin.Begin);
            }

            try
            {
                // The no-password attempt relies on AllowOpenWithFullPermissions to open
                // owner-protected files. ArgumentException and BadPasswordException, including
                // those raised by checkPermissions, fall through to the password attempts below.
                // Any other error is rethrown at once.
                reader = new PdfReader(inputStream);
                checkPermissions(reader);
                if (pdfConfig.cancelSpecialPDF) { checkXFA(reader); }
                stp = PdfStamper.CreateSignature(reader, outStream, '\0', null, true);
                return;
            }
            catch (ArgumentException e)
            {
                preException = e;
            }
            catch (BadPasswordException e)
            {
                preException = e;
            }
            catch (Exception e)
            {
                preException = e;

                try
                {
                    // If the reader was built but had to rebuild the file, the failure is replaced
                    // by the PDF_RECONSTRUCTION marker. If the reader is still null, the inner
                    // catch keeps the original exception.
                    if (reader.IsRebuilt())
                    {
                        preException = new IOException("PDF_RECONSTRUCTION");
                    }
                }
                catch (Exception) { }

                throw preException;
            }

            // The previously accepted password is tried before the configured one. Its failure is
            // kept in preException and the attempts continue.
            if (!NortaRio.Utils.isEmpty(pdfConfig.prevpass4PDF))
            {
                try
                {
                    inputStream.Seek(0, SeekOrigin.Begin);
                    reader = new PdfReader(inputStream, Encoding.ASCII.GetBytes(pdfConfig.prevpass4PDF));
                    checkPermissions(reader);
                    if (pdfConfig.cancelSpecialPDF) { checkXFA(reader); }
                    stp = PdfStamper.CreateSignature(reader, outStream, '\0', null, true);
                    password = pdfConfig.prevpass4PDF;
                    return;
                }
                catch (Exception e)
                {
                    preException = e;
                }
            }


            inputStream.Seek(0, SeekOrigin.Begin);

            if (!NortaRio.Utils.isEmpty(pdfConfig.pass4PDF))
            {
                try
                {
                    reader = new PdfReader(inputStream, Encoding.ASCII.GetBytes(pdfConfig.pass4PDF));
                    checkPermissions(reader);
                    if (pdfConfig.cancelSpecialPDF) { checkXFA(reader); }
                    stp = PdfStamper.CreateSignature(reader, outStream, '\0', null, true);
                    password = pdfConfig.pass4PDF;
                    return;
                }
                catch (Exception e)
                {
                    preException = e;
                }
            }

            if (pdfConfig.ask4PassDel != null)
            {

                inputStream.Seek(0, SeekOrigin.Begin);
                string pdfPass;
                // The delegate supplies a password for this file name. Errors from this attempt
                // are not caught here and reach the caller directly. A successful password is
                // remembered in the config clone and returned through password.
                if (pdfConfig.ask4PassDel(out pdfPass, filename))
                {
                    reader = new PdfReader(inputStream, Encoding.ASCII.GetBytes(pdfPass));
                    checkPermissions(reader);
                    if (pdfConfig.cancelSpecialPDF) { checkXFA(reader); }
                    stp = PdfStamper.CreateSignature(reader, outStream, '\0', null, true);
                    pdfConfig.prevpass4PDF = pdfPass;
                    password = pdfPass;
                    return;
                }
            }

            if (preException != null)
            {
                // When every attempt fails or the delegate declines, the most recent recorded
                // failure is rethrown.
                throw preException;
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Checks the XFA.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <exception cref="System.IO.IOException">DYNAMIC_XFA</exception>
        public void checkXFA(PdfReader reader)
        {
            try
            {
                // A document with an XFA part but no AcroForm fields is treated as a dynamic form
                // and raises DYNAMIC_XFA. Any other exception while reading the XFA is swallowed,
                // and the document goes on to be signed.
                XfaForm xfa = new XfaForm(reader);
                if (xfa != null && xfa.XfaPresent && xfa.Reader.AcroFields.Fields.Keys.Count == 0)
                {
                    throw new IOException("DYNAMIC_XFA");
                }
            }
            catch (Exception e)
            {
                if (e is IOException)
                {
                    if (e.Message == "DYNAMIC_XFA")
                        throw e;
                }
            }
        }

        /// <summary>
        /// Checks the permissions.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <exception cref="iTextSharp.text.pdf.BadPasswordException"></exception>
        public void checkPermissions(PdfReader reader)
        {
            try
            {
                // Access is accepted when a user password can be computed, meaning the file was
                // opened with owner rights, or when Permissions is 0. Otherwise it needs fill-in
                // rights, or both annotation and content modification. For example, permissions
                // allowing only printing throw BadPasswordException, which tryOpenPdf treats as a
                // reason to try passwords. Any exception here also ends in that throw.
                if (reader.ComputeUserPassword() != null) { return; }
                int perms = reader.Permissions;
                if (perms == 0) { return; }
                if ((perms & PdfWriter.ALLOW_FILL_IN) != 0) { return; }
                if ((perms & PdfWriter.ALLOW_MODIFY_ANNOTATIONS) != 0 && (perms & PdfWriter.ALLOW_MODIFY_CONTENTS) != 0) { return; }
            }
            catch { }
            throw new BadPasswordException();
        }

        /// <summary>
        /// Adds the LTV.
        /// </summary>
        /// <param name="hash">The hash.</param>
        /// <param name="sign">The sign.</param>
        /// <param name="data">The data.</param>
        /// <param name="password">The password.</param>
        /// <param name="outfile">The outfile.</param>
        /// <exception cref="SignException"></exception>
        private void AddLtv(byte[] hash, SignConfig sign, DataToSign data, string password, string outfile)
        {
            // The chain check runs again before revocation data is read from the manager's
            // certificateRevocation map.
            SignatureEngine.CheckChainFlags(sign, true, false);
     
            data.outStreams.Remove("outfile");
            // The closed output registration is replaced by one read-write FileStream positioned
            // at its end. It backs both the reader, through OverreadStream, and the writer,
            // through OverwriteStream, and the stamper's append flag adds an incremental update
            // after the signed bytes.
            FileStream fs = new FileStream(outfile, FileMode.Open, FileAccess.ReadWrite);
			data.outStreams.Add("outfile", fs, outfile);
            fs.Seek(fs.Length, SeekOrigin.Begin);
            OverwriteStream os = new OverwriteStream(fs);
            PdfStamper stp = new PdfStamper(new PdfReader(new OverreadStream(fs), (password == null) ? null : Encoding.ASCII.GetBytes(password)), os, '\0', true);

            //Get Catalog & WriterInstance
            PdfStamperImp stpi = (PdfStamperImp)stp.Writer;
            PdfDictionary catalog = stp.Reader.Catalog;

            //Determinamos si la versión 1.5 está deprecada en función a si existe la extension de ADBE
            bool isVersion15Deprecated = true;
            PdfDictionary pdfExtension = catalog.GetAsDict(new PdfName("Extensions"));
            PdfDictionary esicDic = null;
            if (pdfExtension != null)
            {
                esicDic = pdfExtension.GetAsDict(new PdfName("ESIC"));

                // When an ADBE entry is present, both ADBE and ESIC are removed and ESIC is
                // written again. Otherwise an existing ESIC is kept when its BaseVersion sorts
                // above 1.7 or its ExtensionLevel is at least 5. For example, BaseVersion 1.7 with
                // level 2 is rewritten to level 5. Any existing ESIC dictionary is reused.
                if (pdfExtension.GetAsDict(new PdfName("ADBE")) != null)
                {
                    isVersion15Deprecated = true;
                    pdfExtension.Remove(new PdfName("ADBE"));

                    // SIEMPRE se elimina la extensión si estaba el ADBE
                    if (pdfExtension.Get(new PdfName("ESIC")) != null) { pdfExtension.Remove(new PdfName("ESIC")); }
                }
                else
                {
                    if (esicDic == null) { isVersion15Deprecated = true; }
                    else if (new PdfName("1.7").CompareTo(esicDic.GetAsName(new PdfName("BaseVersion"))) < 0)
                    {
                        isVersion15Deprecated = false;
                    }
                    else if (5 - esicDic.GetAsNumber(new PdfName("ExtensionLevel")).IntValue <= 0) { isVersion15Deprecated = false; }
                }
            }
            else
            {
                pdfExtension = new PdfDictionary();
            }

            if (isVersion15Deprecated)
            {
                if (esicDic == null) { esicDic = new PdfDictionary(); }
                esicDic.Put(new PdfName("BaseVersion"), new PdfName("1.7"));
                esicDic.Put(new PdfName("ExtensionLevel"), new PdfNumber(5));
                pdfExtension.Put(new PdfName("ESIC"), esicDic);
                catalog.Put(new PdfName("Extensions"), pdfExtension);
            }


            //Creamos al estructura de datos
            PdfArray crl = null;
            PdfArray ocsp = null;
            PdfArray certs = null;
            PdfDictionary vri = null;

            // The existing DSS and VRI dictionaries are reused. Existing CRLs, OCSPs and Certs
            // arrays are detached and later put back, so their earlier entries are kept and the
            // new references are appended after them.
            PdfDictionary dss = catalog.GetAsDict(new PdfName("DSS"));
            if (dss == null)
            {
                dss = new PdfDictionary();
            }

            vri = dss.GetAsDict(new PdfName("VRI"));
            crl = dss.GetAsArray(new PdfName("CRLs"));
            ocsp = dss.GetAsArray(new PdfName("OCSPs"));
            certs = dss.GetAsArray(new PdfName("Certs"));

            if (vri == null) { vri = new PdfDictionary(); }

            if (crl != null)
            {
                dss.Remove(new PdfName("CRLs"));
            }
            else
            {
                crl = new PdfArray();
            }

            if (ocsp != null)
            {
                dss.Remove(new PdfName("OCSPs"));
            }
            else
            {
                ocsp = new PdfArray();
            }

            if (certs != null)
            {
                dss.Remove(new PdfName("Certs"));
            }
            else
            {
                certs = new PdfArray();
            }

            PdfArray newcrl = new PdfArray();
            PdfArray newocsp = new PdfArray();
            PdfArray newcerts = new PdfArray();

            PdfDictionary vrivalue = new PdfDictionary();
            PdfStream vristream = null;
            bool firstCert = true;
            bool addocsp = false;
            bool addcrl = false;
            foreach (KeyValuePair<string, CertificateInfo> item in sign.certConfig.mgr.certificateRevocation)
            {
                CertificateInfo ci = item.Value;
                // Self-signed certificates are skipped. Each OCSP response or CRL of the rest
                // becomes a Flate-compressed stream object, and its reference goes both to this
                // signature's VRI lists and to the document-wide DSS lists.
                if (CryptoUtils.isSelfSigned(ci.certificate)) { continue; }

                bool anyRev = false;
                foreach (RevocationInfo ri in ci.GetAllList())
                {
                    // Entries with no status obtained (UNKNOWN) are skipped and are not embedded.
                    if (ri.state == RevocationInfo._status.UNKNOWN)
                    {
                        continue;
                    }

                    if (ri is OCSPRevocationInfo)
                    {
                        // Embedding Basic OCSP Response in a PDF
                        vristream = new PdfStream(((OCSPRevocationInfo)ri).data.GetEncoded());
                        vristream.FlateCompress();
                        PdfIndirectReference ir = stpi.AddToBody(vristream, false).IndirectReference;
                        newocsp.Add(ir);
                        ocsp.Add(ir);
                        anyRev = true;
                        addocsp = true;
                    }
                    else if (ri is CRLRevocationInfo)
                    {
                        // Embedding CRL in a PDF
                        vristream = new PdfStream(((CRLRevocationInfo)ri).data.GetEncoded());
                        vristream.FlateCompress();
                        PdfIndirectReference ir = stpi.AddToBody(vristream, false).IndirectReference;
                        newcrl.Add(ir);
                        crl.Add(ir);
                        anyRev = true;
                        addcrl = true;
                    }

                }
                // Only the first non-self-signed certificate in the map's order is checked for
                // cancelIfNoRevocation. DiscardOverride runs before the SignException, which the
                // caller's handler turns into an erased output and FAIL.
                if (firstCert && !anyRev && sign.certConfig.cancelIfNoRevocation)
                {
                    os.DiscardOverride();
                    throw new SignException(Lang.getString("Can't obtaing revocation values or references for the signature."));
                }
                firstCert = false;
            }

            if (addocsp) { vrivalue.Put(new PdfName("OCSP"), stpi.AddToBody(newocsp, false).IndirectReference); }
            if (addcrl) { vrivalue.Put(new PdfName("CRL"), stpi.AddToBody(newcrl, false).IndirectReference); }

            // The VRI entry is keyed by the hex of the hash passed in and holds only the lists
            // that received entries. The loop adds no certificates, so Certs is written back only
            // when an earlier DSS already had some.
            vri.Put(new PdfName(NortaRio.Utils.ToHex(hash)), stpi.AddToBody(vrivalue, false).IndirectReference);
            dss.Put(new PdfName("VRI"), stpi.AddToBody(vri, false).IndirectReference);
            if (addcrl) { dss.Put(new PdfName("CRLs"), stpi.AddToBody(crl, false).IndirectReference); }
            if (addocsp) { dss.Put(new PdfName("OCSPs"), stpi.AddToBody(ocsp, false).IndirectReference); }
            if (certs.ArrayList.Count > 0) { dss.Put(new PdfName("Certs"), stpi.AddToBody(certs, false).IndirectReference); }
            catalog.Put(new PdfName("DSS"), stpi.AddToBody(dss, false).IndirectReference);

            //Mark changes: the catalog is written again under its own number in this update
            stpi.AddToBody(catalog, ((PrIndirectReference)stp.Reader.Trailer.Get(PdfName.Root)).Number, false);

            //Close
            stp.Close();
        }

        /// <summary>
        /// Draws layer 2 (image, then text) as iTextSharp does for SignatureRender.Description, but
        /// turned by flipAngle degrees (the box is read sideways, so width and height swap) and with
        /// the fitted font size capped at 12 * maxFont points instead of 12.
        /// </summary>
        private void drawLayer2(PdfSignatureAppearance sap, int flipAngle, float maxFont)
        {
            // For 90 degrees the matrix turns the drawing space a quarter turn and shifts it by
            // the box width, so a box 40 wide and 200 tall is drawn as 200 by 40.
            Rectangle r = sap.Rect;
            PdfTemplate n2 = sap.GetLayer(2);
            float w = r.Width;
            float h = r.Height;
            if (flipAngle == 90)
            {
                n2.ConcatCtm(0, 1, -1, 0, r.Width, 0);
                w = r.Height;
                h = r.Width;
            }
            Image im = sap.Image;
            if (im != null)
            {
                float scale = sap.ImageScale;
                // Scale 0 stretches the image to the whole box. A negative scale fits it while
                // keeping its aspect ratio and centers it. For example, a 400 by 100 image in a
                // 200 by 40 box uses 0.4, giving 160 by 40 at x offset 20.
                if (scale == 0)
                {
                    n2.AddImage(im, w, 0, 0, h, 0, 0);
                }
                else
                {
                    if (scale < 0)
                    {
                        scale = Math.Min(w / im.Width, h / im.Height);
                    }
                    float iw = im.Width * scale;
                    float ih = im.Height * scale;
                    n2.AddImage(im, iw, 0, 0, ih, (w - iw) / 2, (h - ih) / 2);
                }
            }
            // The font is copied so the appearance's own font object is not changed. A size of 0
            // or less is fitted to the text area with a cap of 12 * maxFont. For example, w 200
            // and h 40 give a text area from (2,2) to (198,26).
            iTextSharp.text.Font font = sap.Layer2Font == null ? new iTextSharp.text.Font() : new iTextSharp.text.Font(sap.Layer2Font);
            // Margin (2) and top section (0.3 of the height, kept for layer 4) as iTextSharp uses them.
            const float m = 2;
            Rectangle dataRect = new Rectangle(m, m, w - m, h * (1 - 0.3f) - m);
            float size = font.Size;
            if (size <= 0)
            {
                size = PdfSignatureAppearance.FitText(font, sap.Layer2Text, new Rectangle(dataRect.Width, dataRect.Height), 12 * maxFont, sap.RunDirection);
            }
            ColumnText ct = new ColumnText(n2);
            ct.RunDirection = sap.RunDirection;
            ct.SetSimpleColumn(new Phrase(sap.Layer2Text, font), dataRect.Left, dataRect.Bottom, dataRect.Right, dataRect.Top, size, Element.ALIGN_LEFT);
            ct.Go();
        }

        /// <summary>
        /// Maxes the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>System.Int32.</returns>
        private int Max(params int[] obj)
        {
            int i;
            // At least one value is required, because an empty array fails on the first element.
            // Negative values are compared like any others.
            int max = obj[0];
            for (i = 1; i < obj.Length; i++)
            {
                max = Math.Max(obj[i], max);
            }

            return max;
        }

        /// <summary>
        /// Sets the PKCS11.
        /// </summary>
        /// <param name="pkcs11Control">The PKCS11 control.</param>
        internal void SetPKCS11(PKCS11Control pkcs11Control)
        {
            // The stored control is handed to each CMSSignatureEngine created in signature mode.
            // Timestamp mode does not use it.
            this.pkcs11Control = pkcs11Control;
        }
    }
}
