/*
 * Builds display-ready texts and graded statuses for one signer's verification: trust, revocation,
 * integrity, correspondence with the signed file and an overall verdict, plus format, names,
 * validity period, time sources and policy data. The constructor sets every text to "Not
 * available" and every grade to incierto, then calls fillVerificationData, where each step sits in
 * its own try/catch so a failure leaves only that part at its default. Time sources go into
 * origenTiempo and dic_tiempo before the trust and revocation helpers run, because both read
 * origenTiempo to pick their texts. Grades only move downward through ValorCRIC.LowToLevel,
 * following Estado's numeric order.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text;

using Org.Melrotor.MisaTo.API_verificacion.Interfaces;
using Org.Melrotor.MisaTo.API_verificacion.CAdES;
using Org.Melrotor.MisaTo.NortaRio.Revocation;

using Org.Melrotor.MisaTo.NortaRio;

using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Cms;



namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    /*
     * Estructura para ofrecer los datos encapsulados de manera sencilla para el interfaz y otros usos:
     * 
     *       - Formato de la firma
     *       - Nombre interno de la raiz de la cadena de certificados y del subject del firmante.
     *       - Periodo de validez del certificado del firmante.
     *       - Valor completo del resumen de firma según el algoritmo del certificado [OPT]
     *       - Información del sello de tiempo si existiera [OPT]
     *       - Grado de revocación, integridad y confianza del firmante [OPT]
     *       - Descripción del tipo de firma
     *       - Propiedades de la firma mostradas en forma estructurada [OPT]
     */
    public class DatosVerificacion
    {


        /* lo que encapsula la clase */
        public firmaContenedor firma;
        /// <summary>
        /// Taken from firma.reference in the constructor.
        /// </summary>
        public FileData2 filedata;
        /// <summary>
        /// Main signer being summarized; every step of fillVerificationData reads from it.
        /// </summary>
        public ICmsSigner elfirmante;
        /// <summary>
        /// First signer of the embedded time stamp, set only when getSelloTiempo finds one with
        /// signers; otherwise it stays null.
        /// </summary>
        public ICmsSigner elsellador;


        /// <summary>
        /// Signature kind chosen by detectTipoFirma. Until that runs it holds 0, which is
        /// tipoCMS.PKCS7, and an exception inside detectTipoFirma leaves it there, so later PDF
        /// checks then take their non-PDF paths.
        /// </summary>
        public tipoCMS tipoFirma;

        /// <summary>
        /// Format label and signature type text, both chosen by the switch on tipoFirma.
        /// </summary>
        public string textFormat;
        public string textTipo;
        /// <summary>
        /// Simple name of the signer subject; unlike the other texts it gets no default in the
        /// constructor, so it stays null if the name lookup fails.
        /// </summary>
        public string textName;
        /// <summary>
        /// Simple name of the last certificate in the signer's chain, or a note that the chain is
        /// incomplete.
        /// </summary>
        public string textCA;
        /// <summary>
        /// Signer certificate NotBefore and NotAfter as short dates joined by " - ", formatted with
        /// the current culture.
        /// </summary>
        public string textPeriodo;

        /// <summary>
        /// Set only when the container reports itself as a time stamp; it switches the integrity,
        /// correspondence and digest steps to their time stamp paths.
        /// </summary>
        public bool isTimeStamp;

        /// <summary>
        /// Generation time of the time stamp token when the container is a time stamp, kept as
        /// returned without conversion to local time.
        /// </summary>
        public DateTime? sello;
        /// <summary>
        /// Title for the time stamp section, only set in the constructor.
        /// </summary>
        public string tituloSelloExt;

        /// <summary>
        /// The four partial grades below feed the gradoGeneral verdict; each starts as incierto
        /// with "Not available" texts.
        /// </summary>
        public ValorCRIC gradoConfianza;
        public ValorCRIC gradoRevocacion;
        public ValorCRIC gradoIntegridad;
        public ValorCRIC gradoCorrespondencia;
        /// <summary>
        /// Digest algorithm name and hex digests shown to the user; hashOfSign and hashOfFile come
        /// from different digest sources depending on the signature kind, as chosen in the digest
        /// step of fillVerificationData.
        /// </summary>
        public string algoritmoSigner;
        public string hashOfSign;
        public string hashOfFile;
        /// <summary>
        /// Shown name of the signed file, or a note that the content is attached; set by the
        /// correspondence step.
        /// </summary>
        public string nameOfFile;
        public ValorCRIC gradoGeneral;
        /// <summary>
        /// Commitment and policy details; like textName it has no constructor default, so it keeps
        /// a default struct with null texts if the EPES step throws before its assignment.
        /// </summary>
        public EpesInfo gradoEpes;


        /* constructora */
        public DatosVerificacion(ICmsSigner misigner)
        {

            // Stores the signer and the container it came from, fills defaults, then builds the
            // whole summary. These first lines are outside any try, so an exception while reading
            // the container or its reference reaches the caller.
            elfirmante = misigner;

            // If getReference returns null, reading firma.reference on the next line throws a
            // NullReferenceException out of the constructor.
            firma = misigner.getICms().getReference();

            filedata = firma.reference;

            // Defaults are set before fillVerificationData so that any of its steps that throws
            // leaves these "Not available" texts in place.
            this.textFormat = Lang.getString("Not available");
            this.textTipo = Lang.getString("Not available");
            this.textCA = Lang.getString("Not available");
            this.textPeriodo = Lang.getString("Not available");

            this.tituloSelloExt = Lang.getString("TimeStamp");

            // Grades start as incierto rather than correcto, so a grade whose step fails counts as
            // uncertain in the overall verdict.
            this.gradoConfianza = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));
            this.gradoRevocacion = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));
            this.gradoIntegridad = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));
            this.gradoCorrespondencia = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));

            this.algoritmoSigner = Lang.getString("Not available");
            this.hashOfSign = Lang.getString("Not available");
            this.hashOfFile = Lang.getString("Not available");
            this.nameOfFile = Lang.getString("Not available");
            this.gradoGeneral = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));

            // Runs last, once every field it may leave untouched already has a default.
            fillVerificationData();

        }

        /// <summary>
        /// Maps a grade to a background color: correcto and mediovalido share the green tone,
        /// incierto is yellow, invalido is red, and any value outside the four enum members falls
        /// to Crimson.
        /// </summary>
        public static Color getColor(Estado color)
        {
            switch (color)
            {
                case Estado.correcto:
                case Estado.mediovalido:
                    {
                        return Color.FromArgb(170, 239, 180);
                    }
                case Estado.incierto:
                    {
                        return Color.FromArgb(255, 225, 75);
                    }
                case Estado.invalido:
                    {
                        return Color.FromArgb(235, 100, 90);
                    }
                default:
                    {
                        return Color.Crimson;
                    }
            }
        }

        /* conjuga varios estados */
        public static Estado computaMultipleEstado(params Estado[] estados)
        {
            // Folds the grades in order, starting from mediovalido: correcto raises the result
            // only while it is still mediovalido, incierto replaces anything but invalido,
            // invalido sticks, and mediovalido inputs change nothing. For (correcto, incierto,
            // correcto) the result goes correcto, incierto, incierto, because the last correcto
            // can no longer raise it; (mediovalido, mediovalido) stays mediovalido.
            Estado computeResult = Estado.mediovalido;
            foreach (Estado est in estados)
            {
                if (est == Estado.correcto && computeResult == Estado.mediovalido)
                {
                    computeResult = Estado.correcto;
                }
                else
                {
                    if (est == Estado.incierto && computeResult != Estado.invalido)
                    {
                        computeResult = Estado.incierto;
                    }
                    else
                    {
                        if (est == Estado.invalido)
                        {
                            computeResult = Estado.invalido;
                        }
                    }
                }
            }
            // An empty argument list never enters the loop and would return mediovalido, so it is
            // turned into invalido here.
            if (estados.Length == 0)
            {
                computeResult = Estado.invalido;
            }
            return computeResult;
        }

        /// <summary>
        /// Returns the same colors as getColor for every input, including Crimson for values
        /// outside the enum.
        /// </summary>
        public static Color getExtendedColor(Estado color)
        {
            switch (color)
            {
                case Estado.correcto:
                case Estado.mediovalido:
                    {
                        return Color.FromArgb(170, 239, 180);
                    }
                case Estado.incierto:
                    {
                        return Color.FromArgb(255, 225, 75);
                    }
                case Estado.invalido:
                    {
                        return Color.FromArgb(235, 100, 90);
                    }
                default:
                    {
                        return Color.Crimson;
                    }
            }
        }

        /// <summary>
        /// Fills every summary field in a fixed order: format, names and period, time stamp flag,
        /// time sources, trust, revocation, integrity, correspondence with digests, overall verdict
        /// and EPES data. Each step has its own try with an empty catch, so one failing step does
        /// not stop the rest. Order matters: trust and revocation read origenTiempo, which the time
        /// steps fill, and the overall verdict reads the four grades set before it.
        /// </summary>
        public void fillVerificationData()
        {

            try
            {

                // The assignment sits inside the switch expression, so tipoFirma is set before any
                // case runs; if detectTipoFirma throws, tipoFirma keeps its previous value and
                // both texts stay "Not available".
                switch (tipoFirma = detectTipoFirma(elfirmante, firma))
                {

                    // All PKCS7, CMS and CAdES kinds show the same digital signature type text;
                    // only the format label differs.
                    case tipoCMS.PKCS7:
                        this.textFormat = "PKCS7";
                        this.textTipo = Lang.getString("Digital Signature");
                        break;

                    case tipoCMS.PKCS7yT:
                        this.textFormat = "PKCS7 / CAdES-T";
                        this.textTipo = Lang.getString("Digital Signature");
                        break;

                    case tipoCMS.CMS:
                        this.textFormat = "CMS";
                        this.textTipo = Lang.getString("Digital Signature");
                        break;

                    case tipoCMS.CAdES_BES:
                        this.textFormat = "CAdES-BES";
                        this.textTipo = Lang.getString("Digital Signature");
                        break;

                    case tipoCMS.CAdES_C:
                        this.textFormat = "CAdES-C";
                        this.textTipo = Lang.getString("Digital Signature");
                        break;

                    case tipoCMS.CAdES_T:
                        this.textFormat = "CAdES-T";
                        this.textTipo = Lang.getString("Digital Signature");
                        break;

                    case tipoCMS.CAdES_XL:
                        this.textFormat = "CAdES-XL";
                        this.textTipo = Lang.getString("Digital Signature");
                        break;

                    // A bare time stamp response shows the time stamp label as both format and
                    // type.
                    case tipoCMS.TSR:
                        this.textFormat = Lang.getString("TimeStamp");
                        this.textTipo = Lang.getString("TimeStamp");
                        break;

                    case tipoCMS.PDF:
                        this.textFormat = "PDF";
                        this.textTipo = Lang.getString("Digital PDF Signature");
                        break;

                    case tipoCMS.XMLDSig:
                        // XML formats come from the container itself, with "XML" as the fallback
                        // when it reports none.
                        this.textFormat = elfirmante.getICms().getFormat();
                        if(textFormat == null)
                        	textFormat = "XML";
                        this.textTipo = Lang.getString("XMLDSig/XAdES based signature");
                        break;

                    // Any kind without its own case is shown as a CMS digital signature.
                    default:
                        this.textFormat = "CMS";
                        this.textTipo = Lang.getString("Digital Signature");
                        break;
                }


            }
            catch
            {
            }

            try
            {

                this.textName = CryptoUtils.getSimpleName(elfirmante.getSignerSubjectDN());
                // The chain is read before the partial-chain check. An empty chain makes the index
                // below throw, which skips textCA and textPeriodo and leaves them "Not available"
                // while textName is already set.
                X509Certificate[] chain = elfirmante.getMGCert().GetSimpleChain();
                if (!elfirmante.getMGCert().chainFlagsOnNow.checkFlag(ManageCert._ChainFlagsEnum.PARTIAL_CHAIN))
                {
                	// The last certificate of the simple chain is named as the CA only when the
                	// current-date flags do not mark the chain as partial.
                	this.textCA = CryptoUtils.getSimpleName(chain[chain.Length - 1].SubjectDN.ToString(true, X509Name.DefaultSymbols));
                }
                else
                {
                	this.textCA = Lang.getString("Incomplete certificate chain.");
                }
                this.textPeriodo = elfirmante.getMGCert().GetCertificateBC().NotBefore.ToShortDateString() + " - " + elfirmante.getMGCert().GetCertificateBC().NotAfter.ToShortDateString();

            }
            catch
            {

            }

            try
            {
                // sello prefers the GenTime of the parsed token info and falls back to
                // getTinfoTime when there is none. isTimeStamp is set only after sello, so an
                // exception while reading the time leaves it false.
                if (elfirmante.getICms().isTimeStamp())
                {
                    if (elfirmante.getICms().getTinfo() != null)
                    {
                        this.sello = elfirmante.getICms().getTinfo().GenTime.ToDateTime();
                    }
                    else
                    {
                        this.sello = elfirmante.getICms().getTinfoTime();
                    }
                    this.isTimeStamp = true;
                }
            }
            catch
            {
            }

            try
            {
                // origenTiempo is set back to NONE so the following steps start from no known time
                // source. The NONE entry is always stored first, with a "Not included." title and
                // incierto state, and it stays in dic_tiempo even when real sources are added
                // later. Running fillVerificationData again would make this Add throw on the
                // existing key, and the catch would skip it.
                origenTiempo.set(origenTime.NONE);
                MiTiempo tSigningTime = new MiTiempo(Lang.getString("Not included."), Lang.getString("Signature has not creation time included."), null, Estado.incierto, this);
                dic_tiempo.Add(origenTime.NONE, tSigningTime);
            }
            catch
            {
            }

            try
            {
                /* OBTENEMOS EL POSIBLE SELLO DE TIEMPO */
                Cms innerCms = Utilities.getSelloTiempo(elfirmante);
                // innerCms is the time stamp embedded in the signature; when it is null no Sello
                // entry or flag is added.
                if (innerCms != null)
                {
                    MiTiempo tSelloTiempo = new MiTiempo(Lang.getString("Not available"), Lang.getString("Not available"), null, Estado.incierto, this);

                    // The token's GenTime is converted to local time for display, as the
                    // signing-time entry below is.
                    tSelloTiempo.tiempo = innerCms.tinfo.GenTime.ToDateTime().ToLocalTime();
                    tSelloTiempo.tittleTimeLong = Lang.getString("Signature includes a time stamp created by a third part.");
                    tSelloTiempo.tittleTimeShort = Lang.getString("TimeStamp");

                    // extraSigners only records that the time stamp has more than one signer; the
                    // loop below stops after the first signer, so the names, trust and revocation
                    // always describe that one.
                    if (innerCms.signers.Count > 1) { tSelloTiempo.extraSigners = true; }
                    CmsSigner cmsSigner = null;
                    foreach (CmsSigner signer in innerCms.signers)
                    {
                        tSelloTiempo.textoFirmante = CryptoUtils.getSimpleName(signer.match.signerCert.SubjectDN.ToString(true, X509Name.DefaultSymbols));
                        X509Certificate[] chain = signer.mgcert.GetSimpleChain();
                        if (!signer.mgcert.chainFlagsOnNow.checkFlag(ManageCert._ChainFlagsEnum.PARTIAL_CHAIN))
                        {
                        tSelloTiempo.textoEntidad = CryptoUtils.getSimpleName(chain[chain.Length - 1].SubjectDN.ToString(true, X509Name.DefaultSymbols));
                    }
                        else
                        {
                        	tSelloTiempo.textoEntidad = Lang.getString("Incomplete certificate chain.");
                        }
                        // Trust and revocation for the time stamp signer use the same helpers as
                        // for the main signer. At this point origenTiempo is still NONE, because
                        // Sello is added only at the end of this block, so both helpers pick their
                        // texts for an unknown signing time.
                        tSelloTiempo.confianza = this.determinaGradoConfianza(signer);
                        tSelloTiempo.revocacion = this.determinaGradoRevocacion(signer);
                        // elsellador and cmsSigner stay null when innerCms has no signers, which
                        // makes the validity test below mark the stamp invalid.
                        elsellador = signer;
                        cmsSigner = signer;
                        break;
                    }
                    // The stamp's correspondence comes only from globalMatch; a mismatch is shown
                    // as incierto here, though the validity test below still treats it as invalid.
                    if (innerCms.globalMatch)
                    {
                        tSelloTiempo.estadoCorrespondencia = Estado.correcto;
                        tSelloTiempo.textoCorrespondencia = Lang.getString("Time stamp matchs the signature.");
                    }
                    else
                    {
                        tSelloTiempo.estadoCorrespondencia = Estado.incierto;
                        tSelloTiempo.textoCorrespondencia = Lang.getString("Time stamp doesn't match the signature.");
                    }
                    // Once this test fails, globalMatch is true, a signer exists, data and
                    // attributes match, and neither trust nor revocation is invalido, so the next
                    // test reduces to trust being correcto; a revocation grade of incierto does
                    // not stop a valid stamp. The last branch is reached only when trust is
                    // incierto. Example: trust correcto and revocation incierto gives "TimeStamp
                    // is valid.".
                    if (!innerCms.globalMatch || tSelloTiempo.confianza.estado.Equals(Estado.invalido) || tSelloTiempo.revocacion.estado.Equals(Estado.invalido) || cmsSigner == null || !cmsSigner.match.matchData || !cmsSigner.match.matchAttributes)
                    {
                        tSelloTiempo.validezLong = Lang.getString("TimeStamp is not valid.");
                        tSelloTiempo.validezShort = tSelloTiempo.validezLong;
                        tSelloTiempo.estado = Estado.invalido;
                    }
                    else if (innerCms.globalMatch && tSelloTiempo.confianza.estado.Equals(Estado.correcto) && cmsSigner != null && cmsSigner.match.matchData && cmsSigner.match.matchAttributes)
                    {
                        tSelloTiempo.validezLong = Lang.getString("TimeStamp is valid.");
                        tSelloTiempo.validezShort = tSelloTiempo.validezLong;
                        tSelloTiempo.estado = Estado.correcto;
                    }
                    else
                    {
                        tSelloTiempo.validezLong = Lang.getString("Can't determine the validity of the TimeStamp.");
                        tSelloTiempo.validezShort = tSelloTiempo.validezLong;
                        tSelloTiempo.estado = Estado.incierto;
                    }

                    // The flag is set before the dictionary entry. MiTiempo is a struct and the
                    // dictionary keeps its own copy, so every field of tSelloTiempo has to be
                    // filled before Add.
                    origenTiempo.add(origenTime.Sello);
                    this.dic_tiempo.Add(origenTime.Sello, tSelloTiempo);

                }


            }
            catch
            {
            }

            try
            {
                /* OBTENEMOS EL POSIBLE TIEMPO DE FIRMA (Atributos del CMS) */
                MiTiempo tSigningTime = new MiTiempo(Lang.getString("Not available"), Lang.getString("Not available"), null, Estado.incierto, this);
                // getSigningTime gives the signer's own creation time if present; only a value
                // with HasValue is converted to local time and recorded as the Signer source.
                tSigningTime.tiempo = elfirmante.getSigningTime();
                if (tSigningTime.tiempo.HasValue)
                {
                    tSigningTime.tiempo = tSigningTime.tiempo.Value.ToLocalTime();
                    tSigningTime.tittleTimeShort = Lang.getString("Signer computer");
                    tSigningTime.tittleTimeLong = Lang.getString("Signer has included a creation time for the signature, from its own computer clock.");
                    origenTiempo.add(origenTime.Signer);
                    this.dic_tiempo.Add(origenTime.Signer, tSigningTime);
                }
            }
            catch
            {
            }

            try
            {
                /* OBTENEMOS EL POSIBLE TIEMPO FIRMA PDF (Diccionario de TIEMPO) */
                if (tipoFirma.Equals(tipoCMS.PDF))
                {
                    MiTiempo tPDFTime = new MiTiempo(Lang.getString("Not available"), Lang.getString("Not available"), null, Estado.incierto, this);
                    // The cast requires a CmsSigner; any other signer type throws here and no PDF
                    // entry is added. The PDF date is stored as read, without conversion to local
                    // time.
                    tPDFTime.tiempo = ((CmsSigner)elfirmante).reference.pdfData.datePDF;

                    if (tPDFTime.tiempo.HasValue)
                    {
                        tPDFTime.tittleTimeShort = Lang.getString("Signer computer");
                        tPDFTime.tittleTimeLong = Lang.getString("PDF signature has included a creation time, from signers computer clock.");
                        // Recorded as the PDF source only when the PDF dictionary gave a date.
                        origenTiempo.add(origenTime.PDF);
                        this.dic_tiempo.Add(origenTime.PDF, tPDFTime);
                    }

                }
            }
            catch
            {
            }

            // Trust and revocation for the main signer run after all time sources are recorded,
            // because both helpers choose their texts by whether origenTiempo is still NONE.
            try
            {
                this.gradoConfianza = determinaGradoConfianza();
            }
            catch
            {
            }

            try
            {
                this.gradoRevocacion = determinaGradoRevocacion();
            }
            catch
            {
            }

            // If reading the match data throws, gradoIntegridad keeps its incierto default instead
            // of being marked invalid.
            try
            {
                /* GRADO DE INTEGRIDAD */
                ValorCRIC tIntegridad = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));
                // No match error and matching attributes are always required. The data digest must
                // also match only for time stamps and PDFs. For a plain signature, a data mismatch
                // is reported by correspondence instead of integrity.
                if (elfirmante.getMatch().error == SignMatch.Error.NONE && elfirmante.getMatch().matchAttributes && ((!isTimeStamp && !tipoFirma.Equals(tipoCMS.PDF)) || elfirmante.getMatch().matchData))
                {
                    tIntegridad.estado = Estado.correcto;
                    tIntegridad.textShort = Lang.getString("Good signature structure.");
                    tIntegridad.textLong = Lang.getString("Signature structure meets integrity requirements.");
                }
                else
                {
                    // Example: a time stamp with matching attributes but matchData false lands
                    // here as invalido, while a plain CMS signature in the same state does not.
                    tIntegridad.estado = Estado.invalido;
                    tIntegridad.textShort = Lang.getString("Bad signature structure.");
                    tIntegridad.textLong = Lang.getString("Signature structure doesn't meet integrity requirements.");
                }
                this.gradoIntegridad = tIntegridad;
            }
            catch
            {
            }

            try
            {
                /* GRADO DE CORRESPONDENCIA */
                ValorCRIC tCorrespondencia = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));
                // Time stamps that are not PDFs are judged by the container's global match; PDFs
                // and all other signatures take the else path below.
                if (isTimeStamp && !tipoFirma.Equals(tipoCMS.PDF))
                {
                    if (elfirmante.getICms().getGlobalMatch())
                    {
                        tCorrespondencia.estado = Estado.correcto;
                        string nomfichref = elfirmante.getICms().getFileReference();
                        // When the file matches but getFileReference is null, estado is correcto
                        // while both texts stay "Not available" and nameOfFile is not set.
                        if (nomfichref != null)
                        {
                            tCorrespondencia.textLong = Lang.getString("Reference file") + " " + nomfichref + " " + Lang.getString("has remained unchanged from the signature time.");
                            tCorrespondencia.textShort = Lang.getString("Signature matchs with the file.");
                            this.nameOfFile = nomfichref;
                        }
                    }
                    else
                    {
                        // A mismatch is invalido whether or not a reference file name is known;
                        // without one, the texts say no file was found.
                        tCorrespondencia.estado = Estado.invalido;
                        string bnomfichref = elfirmante.getICms().getFileReference();
                        if (bnomfichref != null)
                        {
                            tCorrespondencia.textLong = Lang.getString("Reference file") + " " + bnomfichref + " " + Lang.getString("has been changed after the signature time.");
                            tCorrespondencia.textShort = Lang.getString("Signature does not match with the file.");
                            this.nameOfFile = bnomfichref;
                        }
                        else
                        {
                            tCorrespondencia.textLong = Lang.getString("Signed file can not be found.");
                            tCorrespondencia.textShort = Lang.getString("Signature not associated with any file.");
                        }

                    }
                }
                else
                {
                    string nomfichref2 = elfirmante.getICms().getFileReference();
                    // An external file given for a container that cannot have a file reference,
                    // and whose own reference path differs from that file name, is marked invalido
                    // without comparing digests.
                    if ((nomfichref2 != null) && !elfirmante.getICms().hasPossibleFileReference() && (elfirmante.getICms().getReference().filePath != nomfichref2))
                    {
                        tCorrespondencia.estado = Estado.invalido;
                        tCorrespondencia.textLong = Lang.getString("Can't validate an external file against a signature with internal signed data.");
                        tCorrespondencia.textShort = tCorrespondencia.textLong;
                        this.nameOfFile = nomfichref2;
                    }
                    else
                    {
                        // PDFs are matched through the container's global match and other
                        // signatures through the signer's data match; for signatures that are
                        // neither time stamps nor PDFs this is where a data mismatch becomes a
                        // grade, since integrity ignores matchData for them.
                        if (tipoFirma.Equals(tipoCMS.PDF) ? elfirmante.getICms().getGlobalMatch() : elfirmante.getMatch().matchData)
                        {
                            tCorrespondencia.estado = Estado.correcto;
                            if (elfirmante.getICms().hasFileReference())
                            {
                                tCorrespondencia.textLong = Lang.getString("Reference file") + " " + nomfichref2 + " " + Lang.getString("has remained unchanged from the signature time.");
                                tCorrespondencia.textShort = Lang.getString("Signature matchs with the file.");
                                this.nameOfFile = nomfichref2;
                            }
                            else
                            {
                                // Without a file reference, a PDF whose signature covers the whole
                                // document or is a time stamp counts as correcto; otherwise it
                                // gets mediovalido, which the overall verdict turns into
                                // mediovalido when the other grades are correcto.
                                if ((elfirmante.getICms() is Cms) && ((Cms)elfirmante.getICms()).isPDF)
                                {
                                    if (((Cms)elfirmante.getICms()).pdfData.wholeDocument || ((Cms)elfirmante.getICms()).pdfData.isTS)
                                    {
                                        tCorrespondencia.textLong = Lang.getString("Reference file") + " " + Lang.getString("has remained unchanged from the signature time.");
                                        tCorrespondencia.textShort = Lang.getString("Signature matchs with signed content.");
                                        this.nameOfFile = Lang.getString("Signed content attached in the signature.");
                                    }
                                    else
                                    {
                                        tCorrespondencia.estado = Estado.mediovalido;
                                        tCorrespondencia.textLong = Lang.getString("Signature covers only part of the document.");
                                        tCorrespondencia.textShort = Lang.getString("Signature covers only part of the document.");
                                        this.nameOfFile = Lang.getString("Signed content attached in the signature.");
                                    }
                                }
                                else
                                {
                                    // Any other container without a file reference is judged on
                                    // the content embedded in the signature.
                                    tCorrespondencia.textLong = Lang.getString("Reference file") + " " + Lang.getString("included in the signature itself") + " " + Lang.getString("has remained unchanged from the signature time.");
                                    tCorrespondencia.textShort = Lang.getString("Signature matchs with signed content.");
                                    this.nameOfFile = Lang.getString("Signed content attached in the signature.");
                                }

                            }

                        }
                        else
                        {
                            tCorrespondencia.estado = Estado.invalido;
                            if (elfirmante.getICms().hasFileReference())
                            {
                                tCorrespondencia.textLong = Lang.getString("Reference file") + " " + nomfichref2 + " " + Lang.getString("has been changed after the signature time.");
                                tCorrespondencia.textShort = Lang.getString("Signature does not match with the file.");
                                this.nameOfFile = nomfichref2;
                            }
                            else
                            {
                                // When the container could have had an external file but none was
                                // found, the texts say so; otherwise the mismatch is on the
                                // embedded content.
                                if (!elfirmante.getICms().hasPossibleFileReference())
                                {
                                    tCorrespondencia.textLong = Lang.getString("Reference file") + " " + Lang.getString("included in the signature itself") + " " + Lang.getString("has been changed after the signature time.");
                                    tCorrespondencia.textShort = Lang.getString("Signature does not match with signed content.");
                                    this.nameOfFile = Lang.getString("Signed content attached in the signature.");
                                }
                                else
                                {
                                    tCorrespondencia.textLong = Lang.getString("Signed file can not be found.");
                                    tCorrespondencia.textShort = Lang.getString("Signature not associated with any file.");
                                }
                            }
                        }
                    }
                }
                // The grade is stored before the digest step, so an exception there does not undo
                // it.
                this.gradoCorrespondencia = tCorrespondencia;

                /* resto de datos de la firma */
                try
                {
                    // CmsSignedHelper turns the digest algorithm OID into a readable name. Nothing
                    // below runs when the signer has no data digest, which leaves algoritmoSigner,
                    // hashOfSign and hashOfFile at "Not available".
                    CmsSignedHelper helper = new CmsSignedHelper();
                    if (elfirmante.getDataDigest() != null)
                    {
                        this.algoritmoSigner = helper.GetDigestAlgName(elfirmante.getDataDigest().digestAlg.id.Id);

                        // PDFs and time stamps show the container's global digest and its
                        // comparison digest, falling back to the signer's match digests when no
                        // global digest exists; other signatures show the signer's data digest
                        // and, if present, the external digest.
                        if (tipoFirma == tipoCMS.PDF || isTimeStamp)
                        {
                            if (elfirmante.getICms().getGlobalCmsDigest() != null)
                            {
                                this.hashOfSign = Utilities.ToHex(elfirmante.getICms().getGlobalCmsDigest().getHash());
                                if (elfirmante.getICms().getGlobalCmsDigestCMP() != null)
                                {
                                    this.hashOfFile = Utilities.ToHex(elfirmante.getICms().getGlobalCmsDigestCMP().getHash());
                                }
                            }
                            else
                            {
                                // Both match digests are read without null checks, so a null
                                // dataDigestCMP throws after hashOfSign is already set, leaving
                                // hashOfFile at its default.
                                this.hashOfSign = Utilities.ToHex(elfirmante.getMatch().dataDigest.getHash());
                                this.hashOfFile = Utilities.ToHex(elfirmante.getMatch().dataDigestCMP.getHash());
                            }
                        }
                        else
                        {
                            this.hashOfSign = Utilities.ToHex(elfirmante.getDataDigest().getHash());
                            if (elfirmante.getExternalDigest() != null)
                            {
                                this.hashOfFile = Utilities.ToHex(elfirmante.getExternalDigest().getHash());
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }

            try
            {
                /* GRADO GENERAL DE LA FIRMA */
                ValorCRIC tGeneral = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));
                // Any invalido among the four grades makes the signature invalid. Revocation is
                // left out of the incierto test below, so an uncertain revocation alone never
                // yields "Signature with problems.".
                if (this.gradoConfianza.estado == Estado.invalido || this.gradoCorrespondencia.estado == Estado.invalido || this.gradoIntegridad.estado == Estado.invalido || this.gradoRevocacion.estado == Estado.invalido)
                {
                    tGeneral.estado = Estado.invalido;
                    tGeneral.textLong = Lang.getString("Invalid signature.");
                    tGeneral.textShort = tGeneral.textLong;
                }
                else
                {
                    if (gradoConfianza.estado == Estado.incierto || gradoCorrespondencia.estado == Estado.incierto || gradoIntegridad.estado == Estado.incierto)
                    {
                        tGeneral.estado = Estado.incierto;
                        tGeneral.textLong = Lang.getString("Signature with problems.");
                        tGeneral.textShort = tGeneral.textLong;
                    }
                    else
                    {
                        // When revocation is uncertain or correspondence is only partial, and
                        // everything else is correcto, the result is mediovalido. The texts stay
                        // at their "Not available" defaults.
                        if (((gradoRevocacion.estado == Estado.incierto && gradoCorrespondencia.estado == Estado.correcto) || gradoCorrespondencia.estado == Estado.mediovalido) && gradoIntegridad.estado == Estado.correcto && gradoConfianza.estado == Estado.correcto)
                        {
                            // Example: trust, integrity and correspondence correcto with
                            // revocation incierto gives mediovalido, and so does correspondence
                            // mediovalido with revocation correcto; only all four correcto reach
                            // the "Valid signature." branch.
                            tGeneral.estado = Estado.mediovalido;
                        }
                        else
                        {
                            tGeneral.estado = Estado.correcto;
                            tGeneral.textLong = Lang.getString("Valid signature.");
                            tGeneral.textShort = tGeneral.textLong;
                        }
                    }
                }
                this.gradoGeneral = tGeneral;
            }
            catch
            {
            }


            try
            {
                /* EPES */
                EpesInfo tEpes = new EpesInfo(false, false, this);
                // When getEpes returns null, tEpes is stored with both flags false and every text
                // "Not available".
                EpesData epesData = elfirmante.getEpes();
                if (epesData != null)
                {
                    tEpes.hasCommitment = epesData.hasCommitment;
                    if (tEpes.hasCommitment)
                    {
                        // Each known commitment type gets its explanatory text; any other value
                        // leaves commitmentText at "Not available" while hasCommitment stays true.
                        switch (epesData.signerCommitment)
                        {
                            case SignerCommitments.proofOfOrigin:
                                {
                                    tEpes.commitmentText = Lang.getString("The signer recognizes to have created, approved, and sent the message.");
                                    break;
                                }
                            case SignerCommitments.proofOfReceipt:
                                {
                                    tEpes.commitmentText = Lang.getString("The signer recognizes to have received the content of the message.");
                                    break;
                                }
                            case SignerCommitments.proofOfDelivery:
                                {
                                    tEpes.commitmentText = Lang.getString("The TSP providing that indication has delivered a message in a local store accessible to the recipient of the message.");
                                    break;
                                }
                            case SignerCommitments.proofOfSender:
                                {
                                    tEpes.commitmentText = Lang.getString("The entity providing that indication has sent the message (but not necessarily created it).");
                                    break;
                                }
                            case SignerCommitments.proofOfApproval:
                                {
                                    tEpes.commitmentText = Lang.getString("The signer has approved the content of the message.");
                                    break;
                                }
                            case SignerCommitments.proofOfCreation:
                                {
                                    tEpes.commitmentText = Lang.getString("The signer has created the message (but not necessarily approved, nor sent it).");
                                    break;
                                }
                        }
                    }
                    tEpes.hasPolicy = epesData.hasPolicy;
                    if (tEpes.hasPolicy)
                    {
                        // With hasPolicy true, epesData is cast to PolicyData; if it is another
                        // type the cast throws, the catch skips the assignment below, and
                        // gradoEpes keeps its previous value.
                        tEpes.policyIdText = ((PolicyData)epesData).policyId;
                        // Any hash algorithm other than SHA1 is labeled SHA256, so the text reads
                        // "SHA1: " or "SHA256: " followed by the stored hash value.
                        string tipo = (((PolicyData)epesData).policyHashAlg == PolicyHashAlg.SHA1 ? "SHA1" : "SHA256");
                        tEpes.policyHashText = tipo + ": " + ((PolicyData)epesData).policyHashValue;
                        // A missing policy URI is shown as "Not available".
                        tEpes.policyURIText = ((((PolicyData)epesData).policyUri != null) ? ((PolicyData)epesData).policyUri : Lang.getString("Not available"));
                    }
                }
                this.gradoEpes = tEpes;
            }
            catch
            {
            }

        }

        /// <summary>
        /// Derives the signature kind from the container type and, for PKCS7 containers, from which
        /// CMS attributes the signer carries. Attribute tables are looked up by the OID that
        /// CryptoUtils.OID.getDOI returns for each name, and an absent attribute reads as null.
        /// </summary>
        tipoCMS detectTipoFirma(ICmsSigner mifirmante, firmaContenedor f)
        {

            switch (f.tipo)
            {

                case firmaContenedor.Tipo.PKCS7_BINARY:
                case firmaContenedor.Tipo.PKCS7_B64:
                case firmaContenedor.Tipo.PKCS7_PEM:

                    // PKCS7 containers are expected to hold a CmsSigner; another signer type makes
                    // this cast throw, so the caller keeps tipoFirma unchanged.
                    CmsSigner signer = (CmsSigner)mifirmante;
                    // A container that is directly a time stamp is reported as TSR before any
                    // attribute is examined.
                    if (f.isDirectTS())
                    {
                        return tipoCMS.TSR;
                    }

                    // Without signed attributes the signature is plain PKCS7, upgraded to PKCS7yT
                    // only when an unsigned time stamp token is attached.
                    if (signer.sig.SignedAttributes == null)
                    {
                        if (signer.sig.UnsignedAttributes != null && (signer.sig.UnsignedAttributes[CryptoUtils.OID.getDOI("timeStampToken")] != null))
                        {
                            return tipoCMS.PKCS7yT;
                        }

                        return tipoCMS.PKCS7;

                    }

                    // The CAdES kinds require a signing certificate attribute of either version
                    // plus contentType and messageDigest; missing any of these falls through to
                    // CMS.
                    if (signer.sig.SignedAttributes[CryptoUtils.OID.getDOI("signingCertificate")] != null
                     || signer.sig.SignedAttributes[CryptoUtils.OID.getDOI("signingCertificateV2")] != null)
                    {
                        if (signer.sig.SignedAttributes[CryptoUtils.OID.getDOI("contentType")] != null &&
                            signer.sig.SignedAttributes[CryptoUtils.OID.getDOI("messageDigest")] != null)
                        {

                            if (signer.sig.UnsignedAttributes != null)
                            {
                                // References are checked before the time stamp token, so a
                                // signature carrying refs and a token is CAdES_C, and one that
                                // also carries certificate and revocation values is CAdES_XL.
                                // Example: signed contentType, messageDigest and
                                // signingCertificateV2 with only an unsigned timeStampToken gives
                                // CAdES_T.
                                if ((signer.sig.UnsignedAttributes[CryptoUtils.OID.getDOI("certificateRefs")] != null) &&
                                    (signer.sig.UnsignedAttributes[CryptoUtils.OID.getDOI("revocationRefs")] != null))
                                {
                                     if ((signer.sig.UnsignedAttributes[CryptoUtils.OID.getDOI("certificateValues")] != null) &&
                                        (signer.sig.UnsignedAttributes[CryptoUtils.OID.getDOI("revocationValues")] != null))
                                    {
                                        return tipoCMS.CAdES_XL;
                                    }

                                    return tipoCMS.CAdES_C;
                                }

                                if (signer.sig.UnsignedAttributes[CryptoUtils.OID.getDOI("timeStampToken")] != null)
                                {
                                    return tipoCMS.CAdES_T;
                                }

                            }

                            // Signed CAdES attributes with no recognized unsigned ones, or with no
                            // unsigned table at all, give CAdES_BES.
                            return tipoCMS.CAdES_BES;

                        }
                    }

                    return tipoCMS.CMS;



                case firmaContenedor.Tipo.PDF_SIGNED:
                    return DatosVerificacion.tipoCMS.PDF;

                case firmaContenedor.Tipo.TSR_BINARY:
                case firmaContenedor.Tipo.TSR_B64:
                    return tipoCMS.TSR;

                case firmaContenedor.Tipo.XMLDSIG:
                    return tipoCMS.XMLDSig;

                // Any other container type is treated as CMS.
                default:
                    return tipoCMS.CMS;
            }

        }

        private ValorCRIC determinaGradoConfianza()
        {
            return determinaGradoConfianza(this.elfirmante);
        }

        /// <summary>
        /// Grades trust in a signer's certificate chain from its offline chain flags at the signing
        /// date plus the expiry flag at the current date. It starts at correcto and only lowers the
        /// grade as flags are walked, collecting one explanation line per flag. Its texts depend on
        /// origenTiempo, so it has to run after the time sources are recorded; any exception gives
        /// incierto with "Not available" texts.
        /// </summary>
        private ValorCRIC determinaGradoConfianza(ICmsSigner firmanteExplicito)
        {
            ValorCRIC tConfianza = new ValorCRIC(Estado.correcto, Lang.getString("Not available"), Lang.getString("Not available"));


            EnumFlags<ManageCert._ChainFlagsEnum> enumFlags;
            bool expired;
            ValorCRIC tConfianza1;
            try
            {
                /* flags de la cadena con validez a la fecha de la firma: cert valido + cadena valida*/
                enumFlags = new EnumFlags<ManageCert._ChainFlagsEnum>();
                // Deleting the set's own enumValue empties it; it then gets the ALL_OFFLINE mask
                // and is intersected with the on-date chain flags, so only offline flags that held
                // at the signing date remain.
                enumFlags.delete(enumFlags.enumValue);
                enumFlags.add(ManageCert._ChainFlagsEnum.ALL_OFFLINE);
                enumFlags.intersec(firmanteExplicito.getMGCert().chainFlagsOnDate.enumValue);

                /* los unicos flags importantes al comprobar la caducidad ON DATE son los de validez temporal */
                expired = enumFlags.checkFlag(ManageCert._ChainFlagsEnum.CERT_NOT_YET_VALID | ManageCert._ChainFlagsEnum.CERT_EXPIRED, true);

                /* para comprobar la correcion de la cadena de certificacion se pide que se compruebe la validez inmaculada
                 * de los certificados en la fecha ACTUAL*/
                if (firmanteExplicito.getMGCert().chainFlagsOnNow.checkFlag(ManageCert._ChainFlagsEnum.CERT_EXPIRED))
                {
                    // expired was taken before this merge, so it reflects time validity at the
                    // signing date only; CERT_EXPIRED from the current date is added afterwards so
                    // the loop still reports a certificate that has expired since.
                    enumFlags.add(ManageCert._ChainFlagsEnum.CERT_EXPIRED);
                }

                // When this check on the ALL_OFFLINE mask fails, the signer is trusted with plain
                // texts; otherwise every flag left in the set is examined.
                if (!enumFlags.checkFlag(ManageCert._ChainFlagsEnum.ALL_OFFLINE, true))
                {
                    /* las flag de validez en el TIEMPO del SELLO se comprueban relajadamente de modo que nos da exito tanto
                     * si NO ERAN time_invalid y se creo la firma correctamente como si SI EXPIRARON pero cuando se creo la firma
                     * se creo DENTRO del periodo de validez. Las osbservaciones de caducado se ven de otra manera. */
                    tConfianza.estado = Estado.correcto;
                    tConfianza.textShort = Lang.getString("Trusted signer.");
                    tConfianza.textLong = Lang.getString("Trusted signer.");

                }
                else
                {

                    /* para los demas errores no especificados se indicara siempre un grado de credibilidad incierto*/
                    /* es decir la firma es dudosa pero no necesariamente invalida */
                    System.Text.StringBuilder bl = new System.Text.StringBuilder();

                    bool fineChain = false;

                    // Each flag lowers the grade through LowToLevel, so the worst one wins
                    // whatever the order; a self-signed certificate with an untrusted root sets
                    // invalido in one case and incierto in the other, and the result stays
                    // invalido.
                    foreach (ManageCert._ChainFlagsEnum flag in enumFlags)
                    {
                        switch (flag)
                        {
                            case ManageCert._ChainFlagsEnum.CERT_SELF_SIGNED:
                                {

                                    if (!enumFlags.checkFlag(ManageCert._ChainFlagsEnum.UNTRUSTED_ROOT))
                                    {
                                        fineChain = true;

                                    }
                                    else
                                    {
                                        tConfianza.LowToLevel(Estado.invalido);
                                        bl.AppendLine(Lang.getString("Signer certificate is self-signed and does not depend on a trusted certificate autority."));
                                    }

                                    break;
                                }

                            case ManageCert._ChainFlagsEnum.CERT_NOT_YET_VALID:
                            case ManageCert._ChainFlagsEnum.CERT_EXPIRED:
                                {

                                    // A certificate flagged as expired now but not at the signing
                                    // date counts as fine and gets a note; one already outside its
                                    // validity at the signing date is invalido. If both time flags
                                    // are present this case runs once for each and appends its
                                    // line twice.
                                    if (expired)
                                    {
                                        tConfianza.LowToLevel(Estado.invalido);
                                        // The wording depends on whether any signing-time source
                                        // was found; with none, the status at signing time is
                                        // unknown.
                                        if (!this.origenTiempo.enumValue.Equals(origenTime.NONE))
                                        {
                                            bl.AppendLine(Lang.getString("Signer certificate was time invalid when the signature was created."));
                                        }
                                        else
                                        {
                                            bl.AppendLine(Lang.getString("Signer certificate is time invalid and has an unknown status when the signature was created."));
                                        }

                                    }
                                    else
                                    {
                                        fineChain = true;
                                        bl.AppendLine(Lang.getString("Certificate is expired but was valid when the signature was created."));
                                    }
                                    break;
                                }
                            case ManageCert._ChainFlagsEnum.NOT_SIGNATURE_VALID:
                                {

                                    tConfianza.LowToLevel(Estado.invalido);
                                    bl.AppendLine(Lang.getString("Signer certificate has an invalid signature, so it can be manipulated and it's untrusted."));

                                    break;
                                }

                            // An untrusted root and a partial chain lower trust only to incierto,
                            // matching the rule above that such problems make the signer doubtful
                            // but not invalid.
                            case ManageCert._ChainFlagsEnum.UNTRUSTED_ROOT:
                                {

                                    tConfianza.LowToLevel(Estado.incierto);
                                    bl.AppendLine(Lang.getString("Signer certificate depends on an untrusted certificate autority. Maybe you must install CA certificates."));

                                    break;
                                }

                            case ManageCert._ChainFlagsEnum.PARTIAL_CHAIN:
                                {

                                    tConfianza.LowToLevel(Estado.incierto);
                                    bl.AppendLine(Lang.getString("Can't complete certificate chain. Missing intermediate certificates."));

                                    break;
                                }

                            case ManageCert._ChainFlagsEnum.NOT_TIME_VALID:
                                {

                                    tConfianza.LowToLevel(Estado.incierto);
                                    if (!this.origenTiempo.enumValue.Equals(origenTime.NONE))
                                    {
                                        bl.AppendLine(Lang.getString("Some certificate of the chain was time invalid when the signature was created."));
                                    }
                                    else
                                    {
                                        bl.AppendLine(Lang.getString("Some certificate of the chain is time invalid and has an unknown status when the signature was created."));
                                    }

                                    break;

                                }

                            case ManageCert._ChainFlagsEnum.CERT_PURPOSE_INVALID:
                                {
                                    tConfianza.LowToLevel(Estado.invalido);
                                    bl.AppendLine(Lang.getString("Signer certificate has not digtal signature purpose."));

                                    break;
                                }

                            // Any flag without its own case lowers trust to incierto with a
                            // generic note.
                            default:
                                {
                                    tConfianza.LowToLevel(Estado.incierto);
                                    bl.AppendLine(Lang.getString("Trust problems found for signer."));
                                    break;
                                }
                        }
                    }

                    // A fine chain that was never lowered keeps "Trusted signer." as the short
                    // text and the collected notes, or that same text, as the long text. Otherwise
                    // the short text is "Untrusted signer." for invalido and a problems note for
                    // incierto.
                    if (fineChain && tConfianza.estado == Estado.correcto)
                    {
                        tConfianza.textShort = Lang.getString("Trusted signer.");
                        if (bl.ToString().Equals(""))
                        {
                            bl.AppendLine(Lang.getString("Trusted signer."));
                        }
                        tConfianza.textLong = bl.ToString();

                    }
                    else
                    {

                        tConfianza.textLong = bl.ToString();
                        if (tConfianza.estado == Estado.invalido)
                        {
                            tConfianza.textShort = Lang.getString("Untrusted signer.");
                        }
                        else
                        {
                            tConfianza.textShort = Lang.getString("Problems were found in trust checks.");
                        }
                    }

                }

                tConfianza1 = tConfianza;

            }
            catch (System.Exception)
            {
                tConfianza1 = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));

            }


            return tConfianza1;
        }

        private ValorCRIC determinaGradoRevocacion()
        {
            return determinaGradoRevocacion(this.elfirmante);
        }

        /// <summary>
        /// Grades revocation from the online chain flags at the current date: ALL minus
        /// ALL_OFFLINE, intersected with chainFlagsOnNow. With no such flag the certificate is not
        /// revoked; otherwise each flag lowers the grade or just adds a note. Like the trust helper
        /// it reads origenTiempo, so it has to run after the time sources are recorded, and any
        /// exception gives incierto.
        /// </summary>
        private ValorCRIC determinaGradoRevocacion(ICmsSigner firmanteExplicito)
        {
            ValorCRIC tRevocacion = new ValorCRIC(Estado.correcto, Lang.getString("Not available"), Lang.getString("Not available"));


            EnumFlags<ManageCert._ChainFlagsEnum> enumFlags;
            System.Text.StringBuilder bl;
            ValorCRIC tRevocacion1;
            try
            {

                /* flags actuales: cert valido + cadena valida + correcta interpretacion */
                enumFlags = new EnumFlags<ManageCert._ChainFlagsEnum>();
                enumFlags.add(ManageCert._ChainFlagsEnum.ALL);
                enumFlags.delete(ManageCert._ChainFlagsEnum.ALL_OFFLINE);
                enumFlags.intersec(firmanteExplicito.getMGCert().chainFlagsOnNow.enumValue);


                // No remaining flag means the current revocation check reported no problem, and
                // the grade stays correcto.
                if (enumFlags.enumValue == ManageCert._ChainFlagsEnum.NONE)
                {
                    tRevocacion.textShort = Lang.getString("Signer certificate is not revoked.");
                    
                    bl = new System.Text.StringBuilder();

                    if (!this.origenTiempo.enumValue.Equals(origenTime.NONE))
                    {
                        bl.AppendLine(Lang.getString("Signer certificate wasn't revoked when the signature was created.."));
                    }
                    else
                    {
                    	bl.AppendLine(Lang.getString("Signer certificate is not revoked now."));
                    }
                    

                    // A note is added when IsAttachedRevocation is true for this signer.
                    if (firmanteExplicito.IsAttachedRevocation())
                    {
                        bl.AppendLine(Lang.getString("Revocation data attached was processed."));
                    }

                    tRevocacion.textLong = bl.ToString();

                }
                else
                {

                    System.Text.StringBuilder bl1 = new System.Text.StringBuilder();

                    foreach (ManageCert._ChainFlagsEnum flag in enumFlags)
                    {
                        switch (flag)
                        {

                            case ManageCert._ChainFlagsEnum.CERT_REVOKED:

                                // A certificate revoked now is judged against the signing date
                                // only when a time source exists: revoked at that date is
                                // invalido, revoked later only adds notes and keeps the grade.
                                // Without any time source a current revocation is invalido. Both
                                // dated lines read the revocation time of the first chain element.
                                if (!this.origenTiempo.enumValue.Equals(origenTime.NONE))
                                {
                                    if (firmanteExplicito.getMGCert().chainFlagsOnDate.checkFlag(ManageCert._ChainFlagsEnum.CERT_REVOKED))
                                    {
                                        tRevocacion.LowToLevel(Estado.invalido);
                                        bl1.AppendLine(Lang.getString("Signer certificate was revoked when the signature was created."));
                                        bl1.AppendLine(Lang.getString("Revocation date: ") + firmanteExplicito.getMGCert().GetChain()[0].mainRevocationObject.revocationTime.ToLocalTime().ToString());
                                    }
                                    else
                                    {
                                        bl1.AppendLine(Lang.getString("Certificate was revoked after the signature was created."));
                                        bl1.AppendLine(Lang.getString("Revocation date: ") + firmanteExplicito.getMGCert().GetChain()[0].mainRevocationObject.revocationTime.ToLocalTime().ToString());
                                    }
                                }
                                else
                                {
                                    tRevocacion.LowToLevel(Estado.invalido);
                                    bl1.AppendLine(Lang.getString("Signer certificate is revoked but has an unknown status for the time when the signature was created."));
                                }

                                break;

                            // Missing, incomplete or failed revocation checks on the signer, and
                            // failures on other chain certificates, lower the grade to incierto.
                            case ManageCert._ChainFlagsEnum.CERT_REV_NO_INFO:

                                tRevocacion.LowToLevel(Estado.incierto);
                                bl1.AppendLine(Lang.getString("Signer certificate has no mechanism to check revocation status."));

                                break;

                            case ManageCert._ChainFlagsEnum.CERT_REV_INCOMPLETE_INFO:

                                tRevocacion.LowToLevel(Estado.incierto);
                                bl1.AppendLine(Lang.getString("Signer certificate hasn't enough informatiom to check revocation status."));

                                break;

                            case ManageCert._ChainFlagsEnum.CERT_TEMP_FAIL:

                                tRevocacion.LowToLevel(Estado.incierto);
                                bl1.AppendLine(Lang.getString("Temporal failure obtaining revocation status for signer certificate."));

                                break;

                            case ManageCert._ChainFlagsEnum.CERT_PERM_FAIL:

                                tRevocacion.LowToLevel(Estado.incierto);
                                bl1.AppendLine(Lang.getString("Can't obtain revocation status for signer certificate."));

                                break;

                            case ManageCert._ChainFlagsEnum.OTHER_PERM_FAIL:

                                tRevocacion.LowToLevel(Estado.incierto);
                                bl1.AppendLine(Lang.getString("Can't obtain revocation status for some certificate of the chain."));

                                break;

                            case ManageCert._ChainFlagsEnum.OTHER_TEMP_FAIL:

                                tRevocacion.LowToLevel(Estado.incierto);
                                bl1.AppendLine(Lang.getString("Temporal failure obtaining revocation status for some certificate of the chain."));

                                break;

                            // Incomplete or missing revocation data on other chain certificates
                            // only adds a note and leaves the grade unchanged.
                            case ManageCert._ChainFlagsEnum.OTHER_INCOMPLETE_REV_INFO:

                                bl1.AppendLine(Lang.getString("Some certificate of the chain has incomplete information to check revocation status."));

                                break;

                            case ManageCert._ChainFlagsEnum.OTHER_NO_REV_INFO:

                                bl1.AppendLine(Lang.getString("Some certificate of the chain has no mechanism to check revocation status."));

                                break;

                            // Any other flag lowers the grade to incierto without a note.
                            default:
                                {
                                    tRevocacion.LowToLevel(Estado.incierto);
                                    break;
                                }
                        }

                    }


                    // Final texts follow the grade: invalido reports a revoked signer, with the
                    // collected notes as the long text.
                    if (tRevocacion.estado == Estado.invalido)
                    {
                        tRevocacion.estado = Estado.invalido;
                        tRevocacion.textShort = Lang.getString("Signer certificate is revoked.");
                        tRevocacion.textLong = bl1.ToString();
                    }
                    else
                    {

                        // The grade can still be correcto with flags present, for example when the
                        // certificate was revoked after signing or only other chain certificates
                        // lack revocation data; the notes then gain the not-revoked line.
                        if (tRevocacion.estado == Estado.correcto)
                        {

                            tRevocacion.estado = Estado.correcto;
                            tRevocacion.textShort = Lang.getString("Signer certificate is not revoked.");
                            if (!this.origenTiempo.enumValue.Equals(origenTime.NONE))
                            {
                                // Revoked now but not at the signing date replaces the short text
                                // set just above. Example: a time source present, CERT_REVOKED now
                                // and not on date, plus OTHER_NO_REV_INFO, gives correcto with the
                                // revoked-after-signing short text and notes holding the
                                // revocation date, the chain note and the not-revoked line.
                                if (firmanteExplicito.getMGCert().chainFlagsOnNow.checkFlag(ManageCert._ChainFlagsEnum.CERT_REVOKED) && !firmanteExplicito.getMGCert().chainFlagsOnDate.checkFlag(ManageCert._ChainFlagsEnum.CERT_REVOKED))
                                {
                                    tRevocacion.textShort = Lang.getString("Certificate was revoked after the signature was created.");
                                }
                                bl1.AppendLine(Lang.getString("Signer certificate wasn't revoked when the signature was created.."));
                            }
                            else
                            {
                                tRevocacion.textShort = Lang.getString("Signer certificate is not revoked.");
                                bl1.AppendLine(Lang.getString("Signer certificate is not revoked now."));
                            }

                            if (firmanteExplicito.IsAttachedRevocation())
                            {
                                bl1.AppendLine(Lang.getString("Revocation data attached was processed."));
                            }

                            tRevocacion.textLong = bl1.ToString();



                        }
                        else
                        {
                            // An incierto grade reports that revocation could not be determined,
                            // again with the collected notes as the long text.
                            tRevocacion.textShort = Lang.getString("Can't determine revocation status.");
                            tRevocacion.textLong = bl1.ToString();
                        }
                    }

                }

                tRevocacion1 = tRevocacion;

            }
            catch (System.Exception)
            {
                tRevocacion1 = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));


            }

            return tRevocacion1;
        }


        /// <summary>
        /// One source of the signing time as shown to the user, keyed in dic_tiempo by origenTime.
        /// Being a struct, each dictionary value is a copy, so an entry has to be complete when
        /// added. Validity, correspondence, trust, revocation and signer fields are filled only for
        /// the time stamp entry here.
        /// </summary>
        [SerializableAttribute()]
        public struct MiTiempo
        {
            public string tittleTimeShort;
            public string tittleTimeLong;
            public DateTime? tiempo;
            public Estado estado;

            public string validezLong;
            public string validezShort;

            public string textoCorrespondencia;
            public Estado estadoCorrespondencia;

            public ValorCRIC confianza;
            public ValorCRIC revocacion;

            public string textoFirmante;
            public string textoEntidad;

            public bool extraSigners;

            /// <summary>
            /// Sets the titles, time and state from the arguments, and every other text to "Not
            /// available" with incierto grades, since a struct constructor has to assign every
            /// field.
            /// </summary>
            public MiTiempo(string mini, string maxi, DateTime? t, Estado state, DatosVerificacion reference)
            {
                this.tittleTimeShort = mini;
                this.tittleTimeLong = maxi;
                this.tiempo = t;
                this.estado = state;

                this.validezLong = Lang.getString("Not available");
                this.validezShort = Lang.getString("Not available");

                this.textoCorrespondencia = Lang.getString("Not available");
                this.estadoCorrespondencia = Estado.incierto;

                this.confianza = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));
                this.revocacion = new ValorCRIC(Estado.incierto, Lang.getString("Not available"), Lang.getString("Not available"));

                this.textoFirmante = Lang.getString("Not available");
                this.textoEntidad = Lang.getString("Not available");

                this.extraSigners = false;


            }

        }

        /// <summary>
        /// Commitment and policy data for display; the two flags say which part exists, and all
        /// texts default to "Not available".
        /// </summary>
        [SerializableAttribute()]
        public struct EpesInfo
        {
            public bool hasCommitment; public string commitmentText;
            public bool hasPolicy; public string policyIdText;
            public string policyHashText; public string policyURIText;

            public EpesInfo(bool tieneCommit, bool tienePolic, DatosVerificacion reference)
            {

                this.commitmentText = Lang.getString("Not available");

                this.policyIdText = Lang.getString("Not available");
                this.policyHashText = Lang.getString("Not available");
                this.policyURIText = Lang.getString("Not available");

                this.hasCommitment = tieneCommit;
                this.hasPolicy = tienePolic;

            }
        }

        /// <summary>
        /// A grade with a short and a long text. As a struct, LowToLevel changes only the variable
        /// it is called on, so the helpers lower local values and assign them to the fields
        /// afterwards.
        /// </summary>
        [SerializableAttribute()]
        public struct ValorCRIC
        {
            public Estado estado;
            public string textShort;
            public string textLong;

            public ValorCRIC(Estado state, string mini, string maxi)
            {
                this.estado = state;
                this.textShort = mini;
                this.textLong = maxi;
            }

            /// <summary>
            /// Keeps the lower of the current and new grade by Estado's numeric order: incierto
            /// then invalido gives invalido, invalido then incierto stays invalido, and the grade
            /// can never be raised this way.
            /// </summary>
            public void LowToLevel(Org.Melrotor.MisaTo.API_verificacion.Common.DatosVerificacion.Estado newEstado)
            {
                if (newEstado < (this.estado))
                {
                    this.estado = newEstado;
                }
            }

        }
        /// <summary>
        /// Ordered from worst to best; LowToLevel compares the numeric values, so this order has to
        /// be kept.
        /// </summary>
        [SerializableAttribute()]
        public enum Estado
        {
            invalido = 0,
            incierto = 1,
            mediovalido = 2,
            correcto = 3,
        }
        /// <summary>
        /// Flag bits for the sources of the signing time, combinable in origenTiempo: Sello with
        /// Signer gives 0x3, and NONE, zero, means no source was found.
        /// </summary>
        [SerializableAttribute()]
        [FlagsAttribute()]
        public enum origenTime
        {
            NONE = 0x0,
            Sello = 0x1,
            Signer = 0x2,
            PDF = 0x4,
        }
        /// <summary>
        /// Value 0 is PKCS7, which is what tipoFirma holds before detectTipoFirma assigns it.
        /// </summary>
        public enum tipoCMS
        {
            PKCS7 = 0,
            CMS = 1,
            TSR = 2,
            PDF = 3,
            CAdES_BES = 4,
            CAdES_C = 5,
            CAdES_T = 6,
            PKCS7yT = 7,
            CAdES_XL = 8,
            XMLDSig = 9
        };

        /// <summary>
        /// Field initializers run before the constructor body, so both collections exist when
        /// fillVerificationData is called from the constructor. origenTiempo is read by the trust
        /// and revocation helpers, and dic_tiempo maps each found source to its MiTiempo entry.
        /// </summary>
        public NortaRio.EnumFlags<origenTime> origenTiempo = new NortaRio.EnumFlags<origenTime>(origenTime.NONE);
        public Dictionary<origenTime, MiTiempo> dic_tiempo = new Dictionary<origenTime, MiTiempo>();


    }
}
