/*
 * Works out which signature container format a file holds and turns each signature found into an
 * ICms entry in myCms. start tries the formats in a fixed order: XML signature, signed PDF, binary
 * timestamp response, binary PKCS#7, Base64 timestamp response, Base64 PKCS#7, PEM PKCS#7 and F64.
 * It opens a fresh stream for each attempt and stops once an attempt succeeds. An exception in one
 * attempt is logged through reference, and the next format is tried. Status changes and read
 * progress go to onChangeStatus, passed through the background worker when one was given. The
 * query methods delegate to the first entry of myCms.
 */
using System;
using System.IO;
using Org.Melrotor.MisaTo.API_verificacion.CAdES;
using System.Collections.Generic;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Cms;
using Org.Melrotor.MisaTo.API_verificacion.Interfaces;
using System.Collections;
using Org.Melrotor.MisaTo.API_verificacion.NortaRioExp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Oiw;

namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    public class firmaContenedor
    {

        #region getters
        /// <summary>
        /// dataStreamReference is assigned only in the F64 branch of start; hasDataStream tells
        /// whether it is set.
        /// </summary>
        public string getSuggestedName()
        {
            return dataStreamReference.getSuggestedName();
        }
        #endregion



        #region Guardar parámetros iniciales
        private GlobalDigestsSearch gd;
        public GlobalDigestsSearch globalDigestsSearch
        {
            get
            {
                return gd;
            }
        }
        /// <summary>
        /// Its reference member receives the exception message and stack trace of each failed
        /// attempt in start.
        /// </summary>
        internal FileData2 reference;

        internal firmaContenedor(GlobalDigestsSearch gd, FileData2 reference)
        {
            this.gd = gd;
            this.reference = reference;
        }
        #endregion

        #region Inicio proceso
        /// <summary>
        /// Set when the file cannot be opened in the XML or PDF attempts, or when the F64 reader
        /// throws. start does not clear it.
        /// </summary>
        public bool unaccesible_file;
        /// <summary>
        /// A null fileSigned leaves any earlier fileSignedPath in place. Detection runs
        /// synchronously on the calling thread.
        /// </summary>
        public void start(String filePath, String fileSigned, FileData2 reference)
        {
            this.reference = reference;
            this.filePath = filePath;
            if (fileSigned != null)
            {
                this.fileSignedPath = fileSigned;
            }
            start();
        }
        /// <summary>
        /// Must be called before start for status notifications to be routed through the worker's
        /// lock.
        /// </summary>
        public void setupBw(MyBackgroundWorker2 bw)
        {
            this.bw = bw;
        }

        public void start(String filePath, FileData2 reference)
        {
            this.filePath = filePath;
            this.fileSignedPath = null;
            this.reference = reference;
            start();
        }


        public bool hasDataStream;
        private StreamReference dataStreamReference;

        /// <summary>
        /// Tamaño máximo para archivos adjuntos dentro de un CMS, si es menor
        /// lo guardamos en attach
        /// </summary>
        private const int MAX_INTERNAL_DATA = 500000;
        /// <summary>
        /// Files larger than this skip both timestamp response attempts and fall through to the
        /// PKCS#7 attempts.
        /// </summary>
        private const int MAX_TSR_SIZE = 300000;

        public Stream getDataSignedStream()
        {
            return dataStreamReference.getDataSignedStream();
        }

        public Stream getDataShowStream()
        {
            return dataStreamReference.getDataShowStream();
        }

        #endregion

        #region parámetros comunes de la firma


        public bool hasAttach;
        private byte[] attach;
        /// <summary>
        /// Set by tryDrain when the embedded content grew past MAX_INTERNAL_DATA; attach is then
        /// not filled by that drain.
        /// </summary>
        public bool overflow_data;

        internal Stream streamSigned;
        /// <summary>
        /// Stream whose Position and Length drive updateProgress; start reassigns it for each
        /// attempt.
        /// </summary>
        internal Stream stream4Read;

        private List<FileSigned> filesSigned = new List<FileSigned>();

        /// <summary>
        /// Total number of embedded content bytes counted by tryDrain, even when they were too many
        /// to keep; -1 until something is drained.
        /// </summary>
        public long sizeContent = -1;

        public string fileSignedPath;
        public string filePath;



        public bool shouldBeTimestamp;

        /// <summary>
        /// Holds the format of the last attempt tried: the detected format when start stopped on
        /// success, or NONE after every attempt has been tried.
        /// </summary>
        public Tipo tipo = Tipo.NONE;
        public PdfReader pdf;
        public List<ICms> myCms = new List<ICms>();

        /// <summary>
        /// This and the following query methods answer from the first signature only and return
        /// false, or null, when myCms is empty.
        /// </summary>
        public bool isDirectTS()
        {
            if (myCms == null || myCms.Count <= 0)
            {
                return false;
            }
            return myCms[0].isDirectTS();
        }

        public bool isNormalSignDetach()
        {
            if (myCms == null || myCms.Count <= 0)
            {
                return false;
            }
            return myCms[0].isNormalSignDetach();
        }

        public bool isSignDetach()
        {
            if (myCms == null || myCms.Count <= 0)
            {
                return false;
            }
            return myCms[0].isSignDetach();
        }

        public bool hasFileReference()
        {
            if (myCms == null || myCms.Count <= 0)
            {
                return false;
            }
            return myCms[0].hasFileReference();
        }

        public bool hasFileReference(string s)
        {
            if (myCms == null || myCms.Count <= 0)
            {
                return false;
            }
            return myCms[0].hasFileReference(s);
        }

        public string getFileReference()
        {
            if (myCms == null || myCms.Count <= 0)
            {
                return null;
            }
            return myCms[0].getFileReference();
        }

        public bool hasPossibleFileReference()
        {
            if (myCms == null || myCms.Count <= 0)
            {
                return false;
            }
            return myCms[0].hasPossibleFileReference();
        }

        public bool needFile
        {
            get
            {
                throw new Exception("REVISAR");
            }
        }

        #endregion

        #region Traducción a CMS


        /// <summary>
        /// Rebuilds an in-memory CmsSignedData from what the parser exposes. Each store is read in
        /// its own try, so a missing or unreadable store does not prevent the others or the signers
        /// from being copied. It must run after tryDrain, which fills attach and overflow_data.
        /// </summary>
        private void parserToCms(CmsSignedDataParser parser)
        {
            if (parser == null)
            {
                return;
            }
            CmsSignedDataGenerator generator = new CmsSignedDataGenerator(
                new SecureRandom(new byte[16])
                );

            try
            {
                IX509Store certs = parser.GetCertificates("COLLECTION");
                if (certs != null)
                {
                    generator.AddCertificates(certs);
                }
            }
            catch (Exception)
            {

            }

            try
            {
                IX509Store attrCertsSs = parser.GetAttributeCertificates("COLLECTION");
                if (attrCertsSs != null)
                {
                    generator.AddAttributeCertificates(attrCertsSs);
                }
            }
            catch (Exception)
            {

            }
            try
            {
                IX509Store crls = parser.GetCrls("COLLECTION");
                if (crls != null)
                {
                    generator.AddCrls(crls);
                }
            }
            catch (Exception)
            {

            }

            SignerInformationStore signerInfos = parser.GetSignerInfos();
            if (signerInfos != null)
            {
                generator.AddSigners(signerInfos);
            }


            // Parámetro -Only usado en pkCS7 SignedData's; utilizado en el ejemplo D.5 de firmado 
            // de datos externo.  Este bloque parámetro de -e-only específica que la certificación se 
            // incluude indet del mensaje (único le permite a la validación del receptor cuando el recibidor 
            // ha recibido el certificado)
            CmsProcessableByteArray msgAttach = null;
            // Content is supplied only when it was drained and fit under MAX_INTERNAL_DATA;
            // otherwise generation proceeds with null content.
            if (hasAttach && !this.overflow_data && attach != null)
            {
                msgAttach = new CmsProcessableByteArray(attach);
            }
            // AddSigners copies the existing signer infos, so the original signatures are carried
            // over and nothing is signed anew.
            CmsSignedData signed = generator.Generate(
                msgAttach,
                false
            );
            try
            {
                parser.Close();
            }
            catch
            {
            }
            this.myCms.Add(new Cms(signed, this));

        }


        /// <summary>
        /// Turns each PDF signature field into a Cms, which keeps the signature dictionary, the
        /// reader, the field name and whether the signature covers the whole document. Any
        /// exception ends the loop silently, keeping the entries added so far.
        /// </summary>
        private void pdfToMyCMS(PdfReader pdf)
        {
            try
            {
                AcroFields af = pdf.AcroFields;
                IList<string> names = af.GetSignatureNames();
                if (names.Count == 0)
                {
                    return;
                }
                CmsSignedData signedData = null;
                bool signedAll = false;
                foreach (String name in names)
                {

                    PdfDictionary dic = af.GetSignatureDictionary(name);

                    af.VerifySignature(name);
                    signedAll = af.SignatureCoversWholeDocument(name);
                    PdfName subFilter = (PdfName)PdfReader.GetPdfObject(dic.Get(PdfName.Subfilter));
                    PdfString pdfContents = (PdfString)PdfReader.GetPdfObject(dic.Get(PdfName.Contents));
                    // For adbe.x509.rsa_sha1, Contents holds a bare signature value and Cert holds
                    // the certificates. A SignedData is built by hand with SHA-1 and SHA1withRSA
                    // and no signed attributes, and the first certificate identifies the signer.
                    // Every other subfilter stores a full CMS structure in Contents, which is
                    // parsed directly.
                    if (subFilter.Equals(PdfName.AdbeX509RsaSha1))
                    {
                        PdfString pdfCert = (PdfString)PdfReader.GetPdfObject(dic.Get(PdfName.Cert));
                        X509CertificateParser x509parser = new X509CertificateParser();
                        ArrayList chain = new ArrayList();
                        foreach (X509Certificate cert in x509parser.ReadCertificates(pdfCert.GetBytes()))
                        {
                            chain.Add(cert);
                        }
                        SignerIdentifier SIDsd = GetSignerIdentifier((X509Certificate)chain[0]);
                        AlgorithmIdentifier aie1 = new AlgorithmIdentifier(
                            OiwObjectIdentifiers.IdSha1);
                        AlgorithmIdentifier aie2 = new AlgorithmIdentifier(
                            OiwObjectIdentifiers.Sha1WithRsa);
                        Asn1OctetString octetString = (Asn1OctetString)Asn1Object.FromByteArray(pdfContents.GetBytes());
                        SignerInfo informationsd1 = new SignerInfo(SIDsd, aie1, (Asn1Set)null, aie2, octetString, (Asn1Set)null);
                        Asn1EncodableVector certificatesd1 = new Asn1EncodableVector();
                        foreach (X509Certificate cert in chain)
                        {
                            certificatesd1.Add(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(cert.GetEncoded())));
                        }
                        // The encapsulated content is Data with no payload, so the resulting CMS
                        // is detached.
                        SignedData sd1 = new SignedData(new DerSet(aie1), new ContentInfo(CmsObjectIdentifiers.Data, null),
                            new DerSet(certificatesd1), null, new DerSet(informationsd1));
                        signedData = new CmsSignedData(new ContentInfo(CmsObjectIdentifiers.SignedData, sd1));
                    }
                    else
                    {
                        signedData = new CmsSignedData(pdfContents.GetOriginalBytes());
                    }
                    // Overwritten for each field, so after the loop it reflects only the last
                    // signature processed.
                    hasAttach = signedData.SignedContent != null;
                    myCms.Add(new Cms(signedData, this, dic, this.pdf, signedAll, name));
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Identifies the signer by the issuer and serial number read from the certificate's TBS
        /// part. Throws ArgumentException when that part cannot be parsed.
        /// </summary>
        public static Org.BouncyCastle.Asn1.Cms.SignerIdentifier GetSignerIdentifier(
      Org.BouncyCastle.X509.X509Certificate cert)
        {
            TbsCertificateStructure tbs;

            try
            {
                tbs = Org.BouncyCastle.Asn1.X509.TbsCertificateStructure.GetInstance(
                    Asn1Object.FromByteArray(cert.GetTbsCertificate()));
            }
            catch (Exception)
            {
                throw new ArgumentException("can't extract TBS structure from this cert");
            }

            return new SignerIdentifier(new Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber(
                tbs.Issuer, tbs.SerialNumber.Value));
        }

        /// <summary>
        /// Reads up to the first 1024 bytes and rewinds, so the PDF reader starts at offset zero.
        /// The marker may appear anywhere in that window, not only at its start.
        /// </summary>
        private bool checkIfPdf(Stream f)
        {
            byte[] buffer = new byte[1024];
            f.Read(buffer, 0, buffer.Length);
            f.Seek(0, SeekOrigin.Begin);
            // Look for the keyword in the buffer
            return this.ArrayContains(buffer, "%PDF-");
        }

        /// <summary>
        /// Walks the buffer, advancing a match index on each equal byte and resetting it to zero on
        /// a mismatch. Returns true as soon as the whole UTF-8 encoded string has been matched.
        /// </summary>
        private bool ArrayContains(byte[] buffer, String foundString)
        {
            var encoding = new System.Text.UTF8Encoding();
            var foundchars = encoding.GetBytes(foundString);
            int foundstrI = 0;

            for (int position = 0; position < buffer.Length; position++)
            {
                if (buffer[position] == foundchars[foundstrI])
                {
                    foundstrI++;
                    if (foundstrI == foundchars.Length)
                        return true;
                }
                else
                    foundstrI = 0;
            }
            return false;
        }

        #endregion

        #region backgroundWorker



        /// <summary>
        /// Progreso: porcentaje de actividad de lectura del stream de entrada
        /// </summary>
        int percentPosition;

        /// <summary>
        /// Chivato para sacar estado de la firma
        /// </summary>
        public Status mainStatus;


        /// <summary>
        /// Manda mensaje de cambio de estado globalizado
        /// ya que al utilizar múltiples hilos, el proceso hace un lock
        /// de las respuestas para evitar paralelismo.
        /// </summary>
        /// <param name="status"></param>
        /// <param name="statusData"></param>
        internal void notifyChangeStatus(Status status, StatusData statusData)
        {
            // The closure captures status and statusData. With a worker, the handler runs inside
            // NotifyLock; without one, it runs directly on the calling thread.
            if (bw != null)
            {
                bw.NotifyLock(
                    new firmaBack(delegate()
                    {
                        if (this.onChangeStatus != null)
                        {
                            this.onChangeStatus(status, statusData);
                        }
                    })
                  );
            }
            else
            {
                if (this.onChangeStatus != null)
                {
                    this.onChangeStatus(status, statusData);
                }
            }

        }

        MyBackgroundWorker2 bw;

        #endregion

        #region Eventos
        public event changedStatusEvent onChangeStatus;
        /// <summary>
        /// Copies f's current invocation list; delegates are immutable, so handlers added to f
        /// later are not seen here.
        /// </summary>
        public void cloneOnChangeStatus(firmaContenedor f)
        {
            onChangeStatus = f.onChangeStatus;
        }
        private delegate void firmaBack();
        public delegate void changedStatusEvent(Status status, StatusData statusData);
        #endregion

        #region Desglose de fichero
        // ASN.1
        private void parseCms(List<CmsSignedData> listCms)
        {
            foreach (CmsSignedData cms in listCms)
            {
                Cms c = new Cms(cms, this);
                myCms.Add(c);
            }
        }


        /// <summary>
        /// Only the timestamp token's signed data is kept; the rest of the response is not stored.
        /// </summary>
        void tsrToCms(TimeStampResponse tsr)
        {
            CmsSignedData signed = tsr.TimeStampToken.ToCmsSignedData();
            if (signed != null)
            {
                myCms.Add(new Cms(signed, this));
            }
        }

        /// <summary>
        /// The parser streams its input, so the content is consumed here before parserToCms reads
        /// the certificates, CRLs and signers that follow it. Content is copied into memory until
        /// the running total exceeds MAX_INTERNAL_DATA. At that point the buffer is dropped and
        /// overflow_data is set, but reading continues so that sizeContent still gets the full
        /// size. Example with full 40960-byte chunks and 600000 bytes of content: twelve chunks
        /// (491520 bytes) are kept, the thirteenth brings the total to 532480 and drops the buffer,
        /// and sizeContent ends at 600000.
        /// </summary>
        void tryDrain(CmsSignedDataParser parser)
        {
            this.resetProgress();
            CmsTypedStream typed = parser.GetSignedContent();

            if (typed != null)
            {
                MemoryStream mem = new MemoryStream();
                Stream m = typed.ContentStream;
                int read;
                long pos2 = 0;

                byte[] buff = new byte[40 * 1024];

                do
                {
                    read = m.Read(buff, 0, buff.Length);
                    pos2 += read;
                    this.updateProgress();
                    // Solo guardamos el contenido mientras no supere el tamaño máximo interno
                    if (mem != null && read > 0)
                    {
                        // pos2 already includes the current chunk, so the buffer is dropped before
                        // the chunk that would push it over the limit is written.
                        if (pos2 > MAX_INTERNAL_DATA)
                        {
                            mem.Close();
                            mem.Dispose();
                            mem = null;
                            overflow_data = true;
                        }
                        else
                        {
                            mem.Write(buff, 0, read);
                        }
                    }
                } while (read > 0);

                this.finishProgress();

                m.Close();

                if (mem != null)
                {
                    attach = mem.ToArray();
                    mem.Dispose();
                }
                this.sizeContent = pos2;
                // Stays true even after an overflow: hasAttach together with overflow_data means
                // content was present but not kept.
                hasAttach = true;
            }
            else
            {
                hasAttach = false;
            }
        }
        #endregion

        #region Start proceso
        /// <summary>
        /// Each position is one format attempt. break inside a case only leaves the switch, so the
        /// loop closes the stream and moves on to the next position. The PKCS#7 attempts stop the
        /// loop whenever parsing completes without an exception. The XML and PDF attempts stop only
        /// when they produced signatures, and the timestamp attempts stop only under the size
        /// limit.
        /// </summary>
        private void start()
        {
            Stream s = null;

            int position = 0;
            bool stop = false;
            this.stream4Read = null;
            myCms = new List<ICms>();
            do
            {
                try
                {
                    mainStatus = Status.READING_DATA;

                    switch (position)
                    {
                        // The XML attempt stops the loop only if the parser produced at least one
                        // signature object.
                        case 0:
                            {
                                tipo = Tipo.XMLDSIG;

                                try
                                {
                                    s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                                }
                                catch
                                {
                                    unaccesible_file = true;
                                    break;
                                }
                                XAdES.XAdES x = new XAdES.XAdES(s, this);
                                mapXades(x);
                                if (myCms.Count != 0)
                                {
                                    stop = true;
                                }
                            }
                            break;
                        case 1:
                            {
                                tipo = Tipo.PDF_SIGNED;
                                try
                                {
                                    s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                                }
                                catch
                                {
                                    unaccesible_file = true;
                                    break;
                                }
                                // Assigned before parsing so that progress during PDF handling
                                // reads this stream.
                                stream4Read = s;
                                try
                                {
                                    if (!checkIfPdf(s))
                                    {
                                        break;
                                    }
                                    pdf = new PdfReader(s);

                                }
                                catch
                                {
                                    // Replaced by a plain exception, which the outer catch logs
                                    // before the binary timestamp attempt is tried.
                                    throw new Exception("PDF error");
                                }
                                pdfToMyCMS(pdf);

                                if (myCms.Count != 0)
                                {
                                    stop = true;
                                }
                            }
                            break;
                        case 2:
                            {
                                tipo = Tipo.TSR_BINARY;
                                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                                stream4Read = s;
                                if (s.Length <= MAX_TSR_SIZE)
                                {
                                    hasAttach = true;
                                    TimeStampResponse r1 = new TimeStampResponse(s);
                                    shouldBeTimestamp = true;

                                    // The constructor has already parsed the response from the
                                    // stream, so the stream can be closed before conversion.
                                    Utilities.tryClose(s);
                                    tsrToCms(r1);

                                    stop = true;
                                }
                            }
                            break;
                        case 3:
                            {
                                tipo = Tipo.PKCS7_BINARY;
                                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                                stream4Read = s;
                                // A failure while constructing or draining the parser throws, so
                                // the file is then tried as a Base64 timestamp response.
                                CmsSignedDataParser sp = new CmsSignedDataParser(s);
                                tryDrain(sp);
                                parserToCms(sp);
                                stop = true;
                            }
                            break;
                        case 4:
                            {
                                tipo = Tipo.TSR_B64;
                                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                                // Unlike the binary case, stream4Read is assigned only when the
                                // file is under the size limit.
                                if (s.Length <= MAX_TSR_SIZE)
                                {
                                    stream4Read = s;
                                    hasAttach = true;
                                    TimeStampResponse r1 = new TimeStampResponse(new Base64StreamReader(s));
                                    shouldBeTimestamp = true;
                                    Utilities.tryClose(s);
                                    tsrToCms(r1);
                                    stop = true;
                                }
                                break;
                            }
                        case 5:
                            {
                                tipo = Tipo.PKCS7_B64;
                                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                                stream4Read = s;
                                CmsSignedDataParser sp = new CmsSignedDataParser(new Base64StreamReader(s));
                                tryDrain(sp);
                                parserToCms(sp);
                                stop = true;
                                break;
                            }

                        case 6:
                            {
                                tipo = Tipo.PKCS7_PEM;
                                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                                stream4Read = s;
                                // The PEM layer is read with the PKCS7 label, and its body is then
                                // Base64-decoded before CMS parsing.
                                CmsSignedDataParser sp = new CmsSignedDataParser(
                                    new Base64StreamReader(
                                        new PemStreamReader(s, "PKCS7")
                                        )
                                    );
                                tryDrain(sp);
                                parserToCms(sp);
                                stop = true;
                                break;
                            }
                        case 7:
                            {
                                tipo = Tipo.F64;
                                F64StreamReference f64 = null;
                                Stream cms = null;
                                try
                                {
                                    // An invalid F64 file or a missing CMS stream breaks out
                                    // without marking the file as inaccessible; only an exception
                                    // sets unaccesible_file.
                                    f64 = new F64StreamReference(filePath);
                                    if (!f64.CheckIfF64Valid())
                                    {
                                        break;
                                    }
                                    cms = f64.getCmsStream();
                                    if (cms == null)
                                    {
                                        break;
                                    }
                                }
                                catch
                                {
                                    unaccesible_file = true;
                                    break;
                                }

                                CmsSignedDataParser sp = new CmsSignedDataParser(cms);
                                tryDrain(sp);

                                // F64 keeps its reader as dataStreamReference so that the signed
                                // and display data can be read later; hasAttach is set regardless
                                // of what tryDrain found.
                                dataStreamReference = f64;
                                hasDataStream = true;
                                hasAttach = true;
                                parserToCms(sp);
                                stop = true;
                                break;
                            }
                        case 8:
                            {
                                // Final attempt: no format matched, so tipo goes back to NONE and
                                // stop stays false.
                                tipo = Tipo.NONE;
                                s = null;
                                stream4Read = null;
                                break;
                            }
                        default:
                            break;
                    }



                }
                catch (Exception exc)
                {
                    reference.reference.Log(exc.Message);
                    reference.reference.Log(exc.StackTrace);
                }
                // The stream is closed after every attempt, successful or not, before the next one
                // opens its own.
                Utilities.tryClose(s);
                position++;
            } while (position <= 8 && !stop);


            // No detected format reports PROCESSING_FINISHED and a detected format reports FINISH.
            // finishProgress also sends PROCESSING_FINISHED after each drain, so that status alone
            // does not signal failure.
            if (!stop)
            {
                notifyChangeStatus(
                    Status.PROCESSING_FINISHED,
                            new StatusData(this)
                            );
            }
            else
            {
                notifyChangeStatus(
                   Status.FINISH,
                           new StatusData(this)
                           );
            }
        }

        /// <summary>
        /// Appends the XML signature objects to myCms, recreating the list first if it is null.
        /// </summary>
        private void mapXades(XAdES.XAdES x)
        {
            if (x.objects.Count == 0)
            {
                return;
            }
            if (myCms == null)
            {
                myCms = new List<ICms>();
            }
            foreach (ICms c in x.objects)
            {

                myCms.Add(c);
            }
        }
        #endregion

        #region Envío de estados
        /// <summary>
        /// Resetea la barra de progreso, en este caso el progreso es el estado
        /// de verificación, si no es el hash
        /// </summary>
        internal void resetProgress()
        {

            // Zeroing the last reported percent lets the next stream report its progress again
            // from the start.
            this.percentPosition = 0;
            StatusData s = new StatusData(this);
            notifyChangeStatus(
                Status.RESET,
                        s);
        }

        /// <summary>
        /// Updatea la posición del stream, es decir manda un mensaje de cambio de estado
        /// para que el cliente se entere del progreso
        /// </summary>
        internal void updateProgress()
        {
            // Only seekable streams report progress. A notification is sent only when the integer
            // percent rises, so one stream sends at most about a hundred of them.
            if (stream4Read.CanSeek)
            {
                // The long multiplication avoids overflow on large files. Example: Position 512000
                // of Length 2048000 gives 25.
                int pos = (int)(stream4Read.Position * 100L / stream4Read.Length);
                if (pos > percentPosition)
                {
                    percentPosition = pos;

                    StatusData s = new StatusData(this);
                    s.percentPosition = percentPosition;

                    notifyChangeStatus(
                        this.mainStatus,
                                s);


                }

            }
        }

        /// <summary>
        /// mandamos el porcentaje con el archivo del mensaje
        /// </summary>
        internal void finishProgress()
        {
            StatusData s = new StatusData(this);
            notifyChangeStatus(
                Status.PROCESSING_FINISHED,
                        s);
        }

        /// <summary>
        /// The declaration order here differs from the order in which start tries the formats.
        /// </summary>
        public enum Tipo
        {
            NONE,
            PKCS7_BINARY,
            PKCS7_B64,
            PKCS7_PEM,
            TSR_BINARY,
            TSR_B64,
            PDF_SIGNED,
            XMLDSIG,
            F64
        }

        public enum Status
        {
            RESET,
            SEARCHING_FILE,
            READING_DATA,
            FINISH,
            READING_HASH,
            PROCESSING_FINISHED
        }

        /// <summary>
        /// percentPosition is filled only by updateProgress; every other notification leaves it at
        /// zero.
        /// </summary>
        public class StatusData
        {
            public int percentPosition;
            public firmaContenedor reference;
            public StatusData(firmaContenedor f)
            {
                this.reference = f;
            }
        }

        #endregion

        #region Ficheros firmados
        public class FileSigned
        {
            public String fileName;
            public FileSigned(String fileName)
            {
                this.fileName = fileName;
            }


        }
        #endregion
    }
}
