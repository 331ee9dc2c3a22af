/*
 * Runs one signing or timestamping operation per file. DoSign picks the concrete signature kind
 * from the operation type, the config flags and the file content, fills the shared ModoDeSalida
 * naming state, hands the work to the matching engine, and records the outcome in a LogSign entry.
 * The PKCS#11 control from SetOperations is passed to every engine except the detached timestamp
 * one. The LogSign is created by the first DoSign and reused until CloseLog drops it.
 */
using System;
using System.Windows.Forms;
using System.Text;
using Org.Melrotor.MisaTo.NortaRio;

using Org.Melrotor.MisaTo.NortaRio.Revocation;

using Org.Melrotor.MisaTo.NortaRio.Configuration;
using System.IO;
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using Org.Melrotor.MisaTo.PKCS11_proxy;


namespace Org.Melrotor.MisaTo.API_Firma
{
    public class Sign
    {
        LogSign ls;

        /// <summary>
        /// Must be called before DoSign for the engines to get a control; otherwise they receive
        /// null.
        /// </summary>
        public void SetOperations(PKCS11Control pkcs11_control)
        {
            this.pkcs11_control = pkcs11_control;
        }

        
        PKCS11Control pkcs11_control = null;

       
        /// <summary>
        /// Writes the chosen signatureType, and possibly the xsig flag, back into the caller's
        /// config, so the same config object shows the last file's choice afterwards.
        /// </summary>
        public void DoSign(SignConfig config, DataToSign data)
        {
            string p = data.FileName;
            OperationType type = config.type;
            bool doPDF = false;

            if (config.usePDFIfAvailable && Utils.isPdfFile(p, false))
            {
                doPDF = true;
            }

            if (type == OperationType.Signature)
            {
                // XML detection takes priority over PDF, and CMS detached is the fallback. A
                // timestamp yields an embedded PDF timestamp or a detached .tsr.
                if (config.try_XMLFacturaE && (this.checkFileXML(p)))
                {
                    config.signatureType = SignatureType.XMLSignature;
                    config.genericConfig.modoDeSalida.changeExtensionXML2XSIG = config.genericConfig.useXsig_FacturaE;
                }
                else if (doPDF)
                {
                    config.signatureType = SignatureType.PDFSignature;
                }
                else
                {
                    config.signatureType = SignatureType.CmsDetached;
                }
            }
            else if (type == OperationType.TimeStamp)
            {
                if (doPDF)
                {
                    config.signatureType = SignatureType.PDFTimeStamp;
                }
                else
                {
                    config.signatureType = SignatureType.TimeStampDetached;
                }
            }
            else
                throw new Exception("Invalid signature Type");

            // The log path is read only when the LogSign is created, so later changes to
            // PathRegistroSalida take effect only after CloseLog.
            if (this.ls == null)
            {
                this.ls = new LogSign();
                this.ls.setPath(config.genericConfig.PathRegistroSalida);
            }

            this.ls.isActive = config.genericConfig.enableLogFirma;

            ResultDetailed res = ResultDetailed.Result.OK;

            ModoDeSalida ms = config.genericConfig.modoDeSalida;

            switch (config.signatureType)
            {
                case SignatureType.CmsDetached:
                case SignatureType.PDFSignature:
                case SignatureType.XMLSignature:
                    // ms.type is set only by the timestamp branch, so a signature keeps whatever
                    // type the shared object already held.
                    ms.initializeSign(config.certConfig.mgr.GetCertificate());
                    this.ls.cn = config.certConfig.mgr.GetCertificateBC().SubjectDN.ToString();
                    // The log identifies the certificate by a hex SHA-1 digest of its DER
                    // encoding.
                    NortaRio.Digest d = NortaRio.Digest.FromData(DigestAlgorithm.FromName("SHA1"), config.certConfig.mgr.GetCertificateBC().GetEncoded());
                    this.ls.hashCert = NortaRio.Utils.ToHex(d.getHash());
                    break;

                case SignatureType.TimeStampDetached:
                case SignatureType.PDFTimeStamp:
                    ms.type = ModoDeSalida.SignType.TST;
                    ms.initializeSign(null);
                    this.ls.cn = "";
                    this.ls.hashCert = "";
                    ms.SubjectSign = "";
                    // The server name replaces the signer name, so %N in the template gives the
                    // timestamp server.
                    ms.SetName(config.timeStampConfig.server.Nombre);
                    break;

                default:
                    break;
            }

            // initializeSign does not set idTrans, dateTrans or timeTransAlt, so these show what
            // initializeTrans last stored, or are empty if it has not run.
            this.ls.idOperacion = ms.idTrans;
            this.ls.nfile = "";
            
            if (data.FileName != null)
            {
                this.ls.nfile = data.FileName;
            }

            this.ls.fechaHora = ms.dateTrans + " " + ms.timeTransAlt;
            this.ls.tipoFile = this.getSignType(config.signatureType);

            switch (config.signatureType)
            {
                case SignatureType.XMLSignature:                    
                    XMLSignatureEngine xse = new XMLSignatureEngine();
                    xse.SetPKCS11(pkcs11_control);
                    res = xse.DoSignatureToFile(config, data);
                    this.ls.hashFile = xse.lastHashCrypted;
                    break;
                case SignatureType.CmsDetached:
                    CMSSignatureEngine cse = new CMSSignatureEngine();
                    cse.SetPKCS11(pkcs11_control);
                    res = cse.DoSignatureToFile(config, data);
                    this.ls.hashFile = cse.lastHashCrypted;
                    break;
                case SignatureType.PDFSignature:

                    PDFSignatureEngine pdfse = new PDFSignatureEngine();
                    pdfse.SetPKCS11(pkcs11_control);
                    res = pdfse.DoSignatureToFile(config, data);
                    this.ls.hashFile = pdfse.lastHashCrypted;
                    break;
                case SignatureType.TimeStampDetached:
                    TimeStampEngine tse = new TimeStampEngine();
                    res = tse.DoSignatureToFile(config, data);
                    this.ls.hashFile = tse.lastHashCrypted;
                    break;
                case SignatureType.PDFTimeStamp:
                    PDFSignatureEngine pdfsetime = new PDFSignatureEngine();
                    pdfsetime.SetPKCS11(pkcs11_control);

                    res = pdfsetime.DoTimestampToFile(config, data);
                    this.ls.hashFile = pdfsetime.lastHashCrypted;
                    break;
            }

            // Results other than OK and FAIL leave resultOperacion as it was before this
            // operation.
            switch ((ResultDetailed.Result)res)
            {
                case ResultDetailed.Result.OK:
                    this.ls.resultOperacion = "OK";
                    break;

                case ResultDetailed.Result.FAIL:
                    this.ls.resultOperacion = "Error. " + res.info;
                    break;

                default:
                    break;
            }

            this.ls.FinishOperation();
        }

        /// <summary>
        /// Returns true only if the file starts like XML and XMLSignatureFormat.Verify accepts it.
        /// Any exception, including a parse error or an unreadable file, gives false.
        /// </summary>
        private bool checkFileXML(string p)
        {
            FileStream fs = null;
            bool ret = false;
            try
            {
                fs = new FileStream(p, FileMode.Open, FileAccess.Read);

                String header = "<?xml ";
                Byte[] startText = new Byte[header.Length];
                // Files shorter than the six bytes of "<?xml " are not treated as XML.
                int count = fs.Read(startText, 0, startText.Length);
                if (count >= startText.Length)
                {
                    // With a UTF-8 byte order mark, the remaining three bytes are shifted to the
                    // front and three more are read, so the six-byte comparison starts after the
                    // mark.
                    if (startText[0] == 0xEF && startText[1] == 0xBB && startText[2] == 0xBF)
                    { // "ignore BOM"
                        Byte[] newText = new Byte[startText.Length];
                        Array.Copy(startText, 3, newText, 0, startText.Length - 3);

                        fs.Read(newText, newText.Length - 3, 3);
                        startText = newText;
                    }

                    String s = System.Text.Encoding.ASCII.GetString(startText);
                    bool tryIt = true;
                    if (s.ToLower() != header.ToLower())
                    {
                        // Other content is tried only if it starts with '<'. Reading its first
                        // node must then succeed, and a failure throws into the catch and leaves
                        // false.
                        if (startText[0] != Convert.ToByte('<'))
                            tryIt = false; // no lo intentamos
                        else
                        {
                            fs.Seek(0, SeekOrigin.Begin);
                            System.Xml.XmlTextReader xtr = new System.Xml.XmlTextReader(fs);
                            // A null resolver stops the reader from fetching external resources
                            // such as DTDs.
                            xtr.XmlResolver = null;
                            xtr.Read();
                        }
                    }

                    if (tryIt)
                    {
                        ret = true;
                        // si es un fichero xml válido, comprobamos el xades-x-l. no vale con que se lea bien el xml, si está malo se puede casquar todo
                        if (!XMLSignatureFormat.Verify(p))
                            ret = false;
                    }
                }
            }
            catch (Exception)
            {
            }

            if (fs != null)
                NortaRio.Utils.tryClose(fs);

            return ret;
        }

        /// <summary>
        /// Maps the signature kind to the label written in the log's file-type field.
        /// </summary>
        private String getSignType(SignatureType type)
        {
            switch (type)
            {
                case SignatureType.PDFSignature:
                case SignatureType.PDFTimeStamp:
                    return "PDF";
                case SignatureType.TimeStampDetached:
                    return "TST";
                default:
                    return "PKCS7";
            }
        }

        /// <summary>
        /// Throws NullReferenceException if no DoSign has run since the last CloseLog, because ls
        /// is null then. The next DoSign builds a fresh LogSign.
        /// </summary>
        public void CloseLog()
        {
            this.ls.isActive = false;
            this.ls = null;
        }
    }
}
