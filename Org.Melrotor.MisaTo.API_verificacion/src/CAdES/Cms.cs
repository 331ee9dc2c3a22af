/*
 * Verifies one CMS/PKCS#7 structure, or an RFC 3161 timestamp token, that belongs to a signed
 * container. It does this by finding each signer's certificate, recovering the signed digest and
 * comparing it against the signed data. Each constructor runs tryProcess, which calls the checks
 * in a fixed order. CheckInternalMatch fills signers with their expected digests, and
 * CheckExternalMatch hashes attached content against those digests. CheckRecursiveObjects builds
 * child Cms objects for embedded timestamp tokens, and CheckExtraMatches sets globalMatch from a
 * PDF ByteRange or a token's message imprint. When the data is detached, digests are parked in
 * FileDigestReference objects whose callbacks write the result back once searchFileSigned locates
 * and tries a candidate file in the container's folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.API_verificacion.Interfaces;
using static Org.Melrotor.MisaTo.API_verificacion.NortaRioExp.Delegates;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.API_verificacion.CAdES {
    public class Cms : ICms {
        public firmaContenedor reference;

        /// <summary>
        /// Filled only for detached cases: by CheckExternalMatch with one entry holding every
        /// signer's digest, and by CheckExtraMatches for a standalone timestamp token. Each entry's
        /// callback writes the comparison result back when a file is tried.
        /// </summary>
        public List<FileDigestReference> externalFileReferences = new List<FileDigestReference>();

        public CmsSignedData originalCMS;
        public PDF_data pdfData;
        /// <summary>
        /// Recomputed in tryProcess: true only for a top-level object whose container is a signed
        /// PDF.
        /// </summary>
        public bool isPDF = true;
        /// <summary>
        /// Set when the encapsulated content parses as a TSTInfo, i.e. this CMS is a timestamp
        /// token; tinfo holds the parsed value.
        /// </summary>
        public bool isTs;
        /// <summary>
        /// Parent Cms when this object is a timestamp token taken from a parent signer's unsigned
        /// attributes; null at top level. isPDF, isCmsChild, isDirectTS and isNormalSignDetach all
        /// branch on it.
        /// </summary>
        public ICms backreference;
        public List<CmsSigner> signers = new List<CmsSigner>();
        public TstInfo tinfo;
        /// <summary>
        /// Whole-object result: for a PDF it reflects the ByteRange hash, for a token the message
        /// imprint; GlobalCmsDigest holds the expected value and GlobalCmsDigestCMP the computed
        /// one.
        /// </summary>
        public bool globalMatch;
        public BaseDigest GlobalCmsDigest;
        public BaseDigest GlobalCmsDigestCMP;

        /// <summary>
        /// Only set for child tokens; supplies the parent signer's data whose hash must equal this
        /// token's message imprint.
        /// </summary>
        public TimeStampedDataReference signerReference;
        #region sobrecargas del constructor
        /// <summary>
        /// PDF signature: PDF_data is built before tryProcess because CheckInternalMatch reads its
        /// certificates and CheckExtraMatches reads its subfilter flags and ByteRange.
        /// </summary>
        public Cms(CmsSignedData cms, firmaContenedor reference, PdfDictionary d, PdfReader r, bool whole, string name) {
            originalCMS = cms;
            this.reference = reference;
            pdfData = new PDF_data(d, r, whole, name);
            tryProcess();
        }

        /// <summary>
        /// Non-PDF top-level signature; pdfData stays null, so no code path that reads it may be
        /// reached for this case.
        /// </summary>
        public Cms(CmsSignedData cms, firmaContenedor reference) {
            originalCMS = cms;
            this.reference = reference;
            tryProcess();
        }

        /// <summary>
        /// Child timestamp token; backreference and signerReference must be assigned before
        /// tryProcess, since isPDF and the match branches depend on them.
        /// </summary>
        public Cms(CmsSignedData cms, firmaContenedor reference, ICms backreference, TimeStampedDataReference signerReference) {
            this.backreference = backreference;
            this.signerReference = signerReference;
            originalCMS = cms;
            this.reference = reference;
            tryProcess();
        }
        #endregion

        /// <summary>
        /// The check order matters: external and extra matches consume the dataDigest values that
        /// the internal match stores in each signer, and child tokens are created only after the
        /// signers exist.
        /// </summary>
        private void tryProcess() {
            try {
                // A child of a PDF signature is never treated as PDF, because backreference is
                // non-null for it.
                if (backreference == null && reference.tipo.Equals(firmaContenedor.Tipo.PDF_SIGNED))
                    isPDF = true;
                else
                    isPDF = false;
                if (originalCMS.SignedContent != null) {
                    try {
                        // A failed parse is swallowed on purpose: ordinary signed content is not a
                        // TSTInfo, and isTs simply stays false.
                        TstInfo tinfo = TstInfo.GetInstance(Asn1Object.FromByteArray((byte[])originalCMS.SignedContent.GetContent()));
                        if (tinfo != null) {
                            isTs = true;
                            this.tinfo = tinfo;
                            }
                        } catch (Exception) {
                        }
                }
                CheckInternalMatch();
                CheckExternalMatch();
                CheckRecursiveObjects();
                CheckExtraMatches();
                CheckCounterSignatures();
            } catch (Exception e) {
                throw e;
            }
        }

        #region verificacion de match interna
        private void CheckInternalMatch() {
            CheckInternalMatch(originalCMS.GetSignerInfos());
        }
        /// <summary>
        /// Every SignerInformation yields a CmsSigner that is added even on failure; each goto fin
        /// skips the remaining steps but still reaches signers.Add, leaving the error code in
        /// match.
        /// </summary>
        private void CheckInternalMatch(SignerInformationStore sis) {
            foreach (SignerInformation si in sis.GetSigners()) {
                CmsSigner s = new CmsSigner(si, this);
                SignMatch sm = s.match;
                bool integrityProblems;
                X509Certificate x = FindX509(si, out integrityProblems);
                if (x == null) {
                    sm.error = SignMatch.Error.CERTIFICATE_NOT_FOUND;
                    goto fin;
                }
                // Not fatal: the error is recorded and processing continues, so a later error code
                // in this method can overwrite it.
                if (integrityProblems)
                    sm.error = SignMatch.Error.INTEGRITY_COMPLAINS;
                EncryptedDigest encDg;
                try {
                    // Uses the signer's public key to recover the digest value carried inside the
                    // signature, together with its algorithm.
                    encDg = EncryptedDigest.CreateFromEncrypted(si.EncryptionAlgorithmID.ObjectID, si.DigestAlgorithmID.ObjectID, x.GetPublicKey(), si.GetSignature());
                } catch  {

                    sm.error = SignMatch.Error.ERROR_DECRYPTING;
                    goto fin;
                }
                // With signed attributes the signature covers their DER encoding, so hashing them
                // with the same algorithm must reproduce the decrypted digest. The content digest
                // is then the messageDigest attribute, which the later checks compare against the
                // real data.
                if (si.SignedAttributes != null) {
                    Digest intDg = new Digest(encDg.digestAlg);
                    intDg.updateBlock(si.GetEncodedSignedAttributes());
                    sm.matchAttributes = encDg.compare(intDg);
                    byte[] messageDigestData = null;
                    BaseDigest realMessageDigest = null;
                    try {
                        messageDigestData = CryptoUtils.getMessageDigest(si.SignedAttributes);
                        if (messageDigestData == null) {
                            sm.error = SignMatch.Error.NO_MESSAGEDIGEST;
                            goto fin;
                        }
                        realMessageDigest = Digest.FromPrecalculatedData(si.DigestAlgorithmID.ObjectID, messageDigestData);
                    } catch  {
                        sm.error = SignMatch.Error.CORRUPT_MESSAGEDIGEST;
                        goto fin;
                    }
                    sm.dataDigest = realMessageDigest;
                } else {
                    // Without signed attributes the signature covers the content directly, so the
                    // decrypted digest is itself the content digest and there are no attributes to
                    // mismatch.
                    sm.dataDigest = encDg;
                    sm.matchAttributes = true;
                }
                // For PDF x509.rsa_sha1 signatures the certificates come from the dictionary's
                // Cert entry; otherwise no extra certificates are passed.
                s.SetupChain(x, (pdfData != null) ? pdfData.certs : null);
                fin: ;
                signers.Add(s);
            }
        }
        /// <summary>
        /// Checks the ESS signingCertificate (v1, SHA-1) and signingCertificateV2 attributes
        /// against the candidate. Each is enforced only when present with exactly one cert ID, so a
        /// missing attribute, or one listing zero or several IDs, passes. If both are present both
        /// must match, and any exception counts as failure.
        /// </summary>
        private bool verifySigningCertificatev1v2(X509Certificate x509, SignerInformation si) {
            Digest dgcompare = null;
            try {
                SigningCertificate s = CryptoUtils.getSigningCertificate(si.SignedAttributes);
                if (s != null) {
                    if (s.GetCerts() != null) {
                        if (s.GetCerts().Length == 1) {
                            dgcompare = Digest.FromPrecalculatedData(DigestAlgorithm.FromName("SHA1"), s.GetCerts()[0].GetCertHash());
                            if (!Digest.FromData(dgcompare.digestAlg, x509.GetEncoded()).compare(dgcompare)) {
                                return false;
                            }
                        }
                    }
                }
                SigningCertificateV2 scert = CryptoUtils.getSigningCertificateV2(si.SignedAttributes);
                if (scert != null) {
                    if (scert.GetCerts() != null) {
                        if (scert.GetCerts().Length == 1) {
                            EssCertIDv2 ce = scert.GetCerts()[0];
                            dgcompare = Digest.FromPrecalculatedData(new DigestAlgorithm(ce.HashAlgorithm.ObjectID, ce.HashAlgorithm.Parameters), ce.GetCertHash());
                            if (!Digest.FromData(dgcompare.digestAlg, x509.GetEncoded()).compare(dgcompare)) {
                                return false;
                            }
                        }
                    }
                }
            } catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Three strategies in turn. First, a SignerID lookup among the embedded certificates, used
        /// only if it yields exactly one match that also passes the ESS check. Second, the cert
        /// hash from signingCertificate (or V2 when v1 gives none), matched against each
        /// certificate's encoding. Third, trying each certificate's key on the signature. Returns
        /// null when all three fail.
        /// </summary>
        private X509Certificate FindX509(SignerInformation si, out bool integrityProblems) {
            integrityProblems = false;
            List<X509Certificate> certificados = CryptoUtils.getAllInternalX509(originalCMS, si);
            X509Certificate matchCert = null;
            Digest dgcompare;
            if (si.SignerID != null) {
                ICollection certs = X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(certificados)).GetMatches(si.SignerID);
                if (certs.Count == 1) {
                    foreach (X509Certificate x509 in certs) {
                        matchCert = x509;
                        break;
                    }
                }
            }
            if (matchCert != null && verifySigningCertificatev1v2(matchCert, si)) {
                return matchCert;
            }
            dgcompare = null;
            try {
                SigningCertificate s = CryptoUtils.getSigningCertificate(si.SignedAttributes);
                if (s != null && s.GetCerts() != null && s.GetCerts().Length == 1) {
                    dgcompare = Digest.FromPrecalculatedData(DigestAlgorithm.FromName("SHA1"), s.GetCerts()[0].GetCertHash());
                }
            } catch {

            }
            try {
                // V2 is consulted only when v1 produced no hash, so a present v1 hash takes
                // precedence.
                if (dgcompare == null) {
                    SigningCertificateV2 s = CryptoUtils.getSigningCertificateV2(si.SignedAttributes);
                    if (s != null && s.GetCerts() != null && s.GetCerts().Length == 1) {
                        EssCertIDv2 ce = s.GetCerts()[0];
                        dgcompare = Digest.FromPrecalculatedData(new DigestAlgorithm(ce.HashAlgorithm.ObjectID, ce.HashAlgorithm.Parameters), ce.GetCertHash());
                    }
                }
            } catch {

            }
            if (dgcompare != null) {
                foreach (X509Certificate x509 in certificados) {
                    try {
                        if (Digest.FromData(dgcompare.digestAlg, x509.GetEncoded()).compare(dgcompare)) {
                            matchCert = x509;
                            break;
                        }
                    } catch (Exception) {
                    }
                }
                if (matchCert != null && verifySigningCertificatev1v2(matchCert, si)) {
                    return matchCert;
                }
            }
            // Last resort: the first certificate whose key RSA-decrypts the signature into a
            // well-formed DigestInfo wins. No content comparison happens here, and ESS failure
            // only sets integrityProblems instead of rejecting the certificate.
            foreach (X509Certificate x509 in certificados) {
                try {
                    if (descifra(si.GetSignature(), x509.GetPublicKey()) != null) {
                        matchCert = x509;
                        break;
                    }
                } catch (Exception) {
                }
            }
            if (matchCert != null) {
                integrityProblems = !verifySigningCertificatev1v2(matchCert, si);
                return matchCert;
            }
            return matchCert;
        }

        /// <summary>
        /// RSA public-key decryption with PKCS#1 padding followed by DigestInfo decoding; any
        /// failure, including non-RSA keys, prints the message and returns null.
        /// </summary>
        private DigestInfo descifra(byte[] sigvalue, AsymmetricKeyParameter pk) {
            try {
                IBufferedCipher c = CipherUtilities.GetCipher("RSA//PKCS1Padding");
                c.Init(false, pk);
                byte[] bDigest = c.DoFinal(sigvalue);
                return DigestDecode(bDigest);
            } catch (Exception e) {
                Console.Write(e.Message);
                return null;
            }
        }
        /// <summary>
        /// Requires the first byte to be 0x30, the ASN.1 SEQUENCE tag. It also requires the
        /// re-encoded DigestInfo length to equal the input length, which rejects trailing bytes
        /// after the structure.
        /// </summary>
        private DigestInfo DigestDecode(byte[] encoding) {
            if (encoding[0] != 0x30) {
                throw new IOException("not a digest info object");
            }
            DigestInfo digInfo = DigestInfo.GetInstance(Asn1Object.FromByteArray(encoding));

            if (digInfo.GetEncoded().Length != encoding.Length) {
                throw new Exception("malformed RSA signature");
            }
            return digInfo;
        }
        #endregion
        #region utilidad para ver si el fichero referencia es externo
        /// <summary>
        /// True only for a top-level, non-attached, non-PDF container: the signed content must then
        /// live in a separate file.
        /// </summary>
        public bool isNormalSignDetach() {
            if (backreference != null)
                return false;
            if (reference.hasAttach)
                return false;
            if (reference.tipo.Equals(firmaContenedor.Tipo.PDF_SIGNED))
                return false;
            return true;
        }
        public bool isSignDetach() {
            if (isDirectTS())
                return true;
            if (isNormalSignDetach())
                return true;
            return false;
        }
        #endregion
        #region utilidad para ver si hay una referencia exterior
        /// <summary>
        /// True if any external reference has already been matched to a file. Otherwise it is true
        /// when the container names a signed file and this object is a PDF, a detached signature or
        /// a standalone token.
        /// </summary>
        public bool hasFileReference() {
            if (externalFileReferences != null && externalFileReferences.Count > 0) {
                foreach (FileDigestReference fdr in externalFileReferences) {
                    if (fdr.found)
                        return true;
                }
            }
            if (!Utilities.isEmpty(reference.fileSignedPath)) {
                if (isPDF)
                    return true;
                if (isNormalSignDetach())
                    return true;
                if (isDirectTS())
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Prefers the path of the external reference only when there is exactly one, and returns
        /// it whether or not that file was found; otherwise it falls back to fileSignedPath, else
        /// null.
        /// </summary>
        public String getFileReference() {
            if (externalFileReferences != null && externalFileReferences.Count == 1) {
                return externalFileReferences[0].filePath;
            }
            if (!Utilities.isEmpty(reference.fileSignedPath)) {
                return reference.fileSignedPath;
            }
            return null;
        }
        /// <summary>
        /// Plain string equality against fileSignedPath and every external path; paths that differ
        /// only in form will not match.
        /// </summary>
        public bool hasFileReference(String s) {
            if (reference != null && reference.fileSignedPath != null && reference.fileSignedPath.Equals(s)) {
                return true;
            }
            if (externalFileReferences != null) {
                foreach (FileDigestReference r in externalFileReferences) {
                    if (r.filePath != null && r.filePath.Equals(s))
                        return true;
                }
            }
            return false;
        }
        public bool hasPossibleFileReference() {
            if (isPDF)
                return false;
            if (isNormalSignDetach())
                return true;
            if (isDirectTS())
                return true;
            return false;
        }

        #endregion
        #region Otras funciones de utilidad

        /// <summary>
        /// A top-level timestamp token outside a PDF, such as a standalone token file; a PDF
        /// document timestamp and child tokens are excluded.
        /// </summary>
        public bool isDirectTS() {
            if (backreference != null)
                return false;
            if (isPDF)
                return false;
            if (isTs)
                return true;
            return false;
        }
        public bool isTimeStamp() {
            return isTs;
        }
        public bool isCmsChild() {
            if (backreference != null)
                return true;
            return false;
        }
        #endregion

        #region Verificacion del match externo
        /// <summary>
        /// Groups one digest per signer, using that signer's own algorithm, so a single pass over
        /// the data feeds them all; signers without a dataDigest are left out and never compared.
        /// </summary>
        private void CheckExternalMatch() {
            DigestsGroup<CmsSigner> dg = new DigestsGroup<CmsSigner>();
            foreach (CmsSigner ics in signers) {
                if (ics.match.dataDigest != null)
                    dg.addDigest(ics, ics.match.dataDigest.digestAlg);
            }
            // For a child token the encapsulated content is the TSTInfo encoding, which the token
            // signer's messageDigest covers.
            if (isCmsChild()) {
                if (originalCMS.SignedContent != null) {
                    dg.updateBlock((byte[])originalCMS.SignedContent.GetContent());
                } else {
                    throw new Exception("¿Como es posible un CMS anidado sin SignedContent?");
                }
            } else if (reference.hasAttach) {
                // Progress is reset before hashing; processAllHashes ends it with finishProgress.
                reference.resetProgress();
                if (originalCMS.SignedContent != null) {
                    MemoryStream mb = new MemoryStream((byte[])originalCMS.SignedContent.GetContent());
                    processAllHashes(mb, dg);
                } else if (reference.hasDataStream) {
                    reference.mainStatus = firmaContenedor.Status.READING_HASH;
                    Stream str = reference.getDataSignedStream();
                    processAllHashes(str, dg);
                    Utilities.tryClose(str);
                } else if (reference.overflow_data) {
                    reference.mainStatus = firmaContenedor.Status.READING_HASH;
                    Stream stream = new FileStream(reference.filePath, FileMode.Open, FileAccess.Read);
                    CmsSignedDataParser parser = null;
                    if (reference.tipo == firmaContenedor.Tipo.PKCS7_BINARY) {
                        parser = new CmsSignedDataParser(stream);
                    } else if (reference.tipo == firmaContenedor.Tipo.PKCS7_B64) {
                        parser = new CmsSignedDataParser(new Base64StreamReader(stream));
                    } else if (reference.tipo == firmaContenedor.Tipo.PKCS7_PEM) {
                        parser = new CmsSignedDataParser(new PemStreamReader(stream, "PKCS7"));
                    }
                    CmsTypedStream cts = parser.GetSignedContent();
                    processAllHashes(cts.ContentStream, dg);
                    Utilities.tryClose(cts.ContentStream);
                    Utilities.tryClose(stream);
                } else {
                    throw new Exception("No hay datos adjuntos pero debería haberlos");
                }
            } else {
                // Top-level PDF signatures are matched through the ByteRange in CheckExtraMatches
                // instead, so nothing is registered here.
                if (reference.tipo.Equals(firmaContenedor.Tipo.PDF_SIGNED)) {
                    if (backreference == null)
                        return;
                }
                // Invoked by FileDigestReference when a candidate file is hashed. The object
                // argument is the CmsSigner registered with addDigest; its lambda parameter named
                // reference shadows the field of the same name.
                Proc<FileDigestReference, BaseDigest, object, bool, BaseDigest> callback = new Proc<FileDigestReference, BaseDigest, object, bool, BaseDigest>(
                   (fdr, digest, reference, isOk, digestCMP) => {
                       CmsSigner c = (CmsSigner)reference;
                       c.match.matchData = isOk;
                       c.match.dataDigest = digest;
                       c.match.dataDigestCMP = digestCMP;
                   }
                   );
                // One FileDigestReference collects every signer's digest, so a single read of a
                // candidate file serves all signers.
                if (signers.Count > 0) {
                    FileDigestReference fdr = new FileDigestReference(reference.reference.filePath);

                    fdr.callback = callback;
                    foreach (CmsSigner c in signers) {
                        if (c.match.dataDigest != null)
                            fdr.addDigest(c.match.dataDigest, c);
                    }
                    externalFileReferences.Add(fdr);
                }
                return;
            }
            // Reached only for child tokens and attached content; the detached and PDF branches
            // return before this.
            tryMatches(dg);
        }
        /// <summary>
        /// Compares each signer's expected digest with the computed one from the group;
        /// dataDigestCMP is stored only on success. Returns true if at least one signer matched.
        /// </summary>
        private bool tryMatches(DigestsGroup<CmsSigner> dg) {
            bool found = false;
            foreach (CmsSigner cs in signers) {
                if (cs.match.dataDigest == null)
                    continue;
                bool ok = cs.match.dataDigest.compare(dg[cs]);
                cs.match.matchData = ok;
                if (ok) {
                    cs.match.dataDigestCMP = dg[cs];
                }
                found |= ok;
            }
            return found;
        }
        private void CheckExtraMatches() {
            if (reference.tipo.Equals(firmaContenedor.Tipo.PDF_SIGNED) && backreference == null) {
                // PDF with the ETSI.RFC3161 subfilter: the token's message imprint must equal the
                // hash of the ByteRange bytes. It relies on tinfo, which is set only when the
                // content parsed as a TSTInfo.
                if (originalCMS.SignedContent != null && pdfData.isTS) {
                    globalMatch = false;
                    MessageImprint messageImprint = tinfo.MessageImprint;
                    Digest d1 = Digest.FromPrecalculatedData(messageImprint.HashAlgorithm.ObjectID, messageImprint.GetHashedMessage());
                    DigestsGroup<int> dg = new DigestsGroup<int>();
                    dg.addDigest(0, d1.digestAlg);
                    computePDFDigests(dg);
                    globalMatch = dg[0].compare(d1);
                    GlobalCmsDigest = d1;
                    GlobalCmsDigestCMP = dg[0];
                    return;
                } else if (originalCMS.SignedContent != null && pdfData.isSHA1) {
                    Digest d1 = Digest.FromPrecalculatedData(Org.BouncyCastle.Asn1.Oiw.OiwObjectIdentifiers.IdSha1, (byte[])originalCMS.SignedContent.GetContent());
                    DigestsGroup<int> dg = new DigestsGroup<int>();
                    dg.addDigest(0, d1.digestAlg);
                    computePDFDigests(dg);
                    globalMatch = dg[0].compare(d1);
                    GlobalCmsDigest = d1;
                    GlobalCmsDigestCMP = dg[0];
                    return;
                } else {
                    // Other PDF subfilters: each signer's messageDigest is compared with a
                    // ByteRange hash from one shared pass. globalMatch ends true only if every
                    // signer has a digest and all of them match; with zero signers it stays true.
                    DigestsGroup<CmsSigner> dg = new DigestsGroup<CmsSigner>();
                    foreach (CmsSigner c in signers) {
                        if (c.match.dataDigest != null)
                            dg.addDigest(c, c.match.dataDigest.digestAlg);
                    }
                    computePDFDigests(dg);
                    globalMatch = true;
                    foreach (CmsSigner cs in signers) {
                        if (cs.match.dataDigest == null) {
                            globalMatch = false;
                            continue;
                        }
                        bool ok = cs.match.dataDigest.compare(dg[cs]);
                        cs.match.matchData = ok;
                        cs.match.dataDigestCMP = dg[cs];
                        if (!ok) {
                            globalMatch = false;
                        }
                    }
                }
            } else if (backreference != null) {
                globalMatch = false;
                if (isTs) {
                    MessageImprint messageImprint = tinfo.MessageImprint;
                    IDigest d1 = DigestUtilities.GetDigest(messageImprint.HashAlgorithm.ObjectID);
                    //1.- Si el tamaño del hasheo obviamente nunca sera suficiente, ergo, no se puede comparar de entrada
                    if (messageImprint.GetHashedMessage().Length == d1.GetDigestSize()) {
                        Digest dgcomp = new Digest(messageImprint.HashAlgorithm.ObjectID);
                        dgcomp.updateBlock(signerReference.getData());
                        Digest d2 = Digest.FromPrecalculatedData(messageImprint.HashAlgorithm.ObjectID, messageImprint.GetHashedMessage());
                        globalMatch = d2.compare(dgcomp);
                    }
                } else {
                    // Only timestamp tokens are created as children (see CheckRecursiveObjects),
                    // so any other child kind is rejected here.
                    throw new Exception("Tenemos un 'CounterSignature' no controlado");
                }
            } else {
                // Top-level non-PDF: only a standalone token gets a check here, deferred to an
                // external file. The callback writes globalMatch and the computed digest back onto
                // the Cms passed as reference, which is this object.
                if (isTs) {
                    globalMatch = false;
                    Proc<FileDigestReference, BaseDigest, object, bool, BaseDigest> callback = new Proc<FileDigestReference, BaseDigest, object, bool, BaseDigest>(
                        (fdr, digest, reference, isOk, digestCMP) => {
                            Cms c = (Cms)reference;
                            c.globalMatch = isOk;
                            c.GlobalCmsDigestCMP = digestCMP;
                        });
                    FileDigestReference tsFileReference = new FileDigestReference(reference.reference.filePath);
                    MessageImprint messageImprint = tinfo.MessageImprint;
                    GlobalCmsDigest = Digest.FromPrecalculatedData(messageImprint.HashAlgorithm.ObjectID, messageImprint.GetHashedMessage());
                    tsFileReference.addDigest(GlobalCmsDigest, this);
                    tsFileReference.callback = callback;
                    externalFileReferences.Add(tsFileReference);
                }
                return;
            }
        }
        private void CheckCounterSignatures() {

        }
        /// <summary>
        /// Reads an integer signed attribute whose OID is looked up by name, holding the expected
        /// size of the signed data. Returns -1 if it is absent or anything fails to decode;
        /// searchFileSigned uses it to filter candidate files by length.
        /// </summary>
        private int getSignedDataSize(SignerInformation si) {
            try {
                return ((DerInteger)si.SignedAttributes[CryptoUtils.OID.getDOI("misaToedDataSize")].AttrValues[0]).Value.IntValue;
            } catch (Exception) {
                return -1;
            }
        }

        /// <summary>
        /// Reads the stream in 8192-byte blocks and feeds each block to every digest in the group.
        /// Every 101st block (count passes 100, then resets) updates the status; e.g. 4,000,000
        /// bytes read of 8,000,000 shows "(50%)". The prior status is restored at the end, and the
        /// stream is closed here.
        /// </summary>
        private void processAllHashes(Stream mb, DigestsGroup<CmsSigner> dg) {
            FileData2 fd = null;
            try {
                // The as cast yields null when the referenced object is not a FileData2, which
                // disables status updates.
                fd = reference.reference as FileData2;
            } catch {

            }
            byte[] buffer = new byte[8192];
            long size = 0;
            // Non-seekable streams leave size at 0, so progress is reported without a percentage.
            if (mb.CanSeek) {
                size = mb.Length;
            }
            long acutal = 0;
            int count = 0;
            FileData2.status fdat = FileData2.status.ERROR;
            if (fd != null) {
                fdat = fd._status;
            }
            while (true) {
                int rbyte = mb.Read(buffer, 0, buffer.Length);
                if (rbyte <= 0)
                    break;

                acutal += rbyte;
                if (fd != null) {
                    count++;
                    if (count > 100) {
                        count = 0;
                        if (size > 0) {
                            fd.change_status(FileData2.status.HASHING, String.Format("({0:0}%)", acutal * 100.0d / size));
                        } else {
                            fd.change_status(FileData2.status.HASHING);
                        }
                    }
                }
                dg.updateBlock(buffer, 0, rbyte);
            }
            fd.change_status(fdat);
            mb.Close();
            reference.finishProgress();
        }
        /// <summary>
        /// ByteRange holds pairs of start and length. For example, [0 840 960 240] hashes bytes
        /// 0-839 and then 960-1199, skipping the signature's Contents value in between. Reads stop
        /// early at end of file, and exceptions are swallowed, so the digests then cover only what
        /// was read.
        /// </summary>
        private void computePDFDigests<T>(DigestsGroup<T> dg) {
            RandomAccessFileOrArray raf = pdfData.reader.SafeFile;
            PdfArray ba = (PdfArray)PdfReader.GetPdfObject(pdfData.dictionary.Get(PdfName.Byterange));
            try {
                raf.ReOpen();
                byte[] buffer = new byte[8192];
                IList<PdfObject> br = ba.ArrayList;
                for (int k = 0; k < br.Count; ++k) {
                    int start = ((PdfNumber)br[k]).IntValue;
                    int length = ((PdfNumber)br[++k]).IntValue;
                    raf.Seek(start);
                    while (length > 0) {
                        int rb = raf.Read(buffer, 0, Math.Min(length, buffer.Length));
                        if (rb <= 0)
                            break;
                        length -= rb;
                        dg.updateBlock(buffer, 0, rb);
                    }
                }
            } catch {
            }
            try {
                raf.Close();
            } catch {
            }
            reference.finishProgress();
        }

        #endregion
        #region Comprobaciones de CMS descrito dentro del atributo "Signed"

        /// <summary>
        /// Each timestamp token in a signer's unsigned attributes becomes a child Cms. The child is
        /// constructed immediately, so it runs the whole check pipeline recursively against that
        /// signer's data. fillEpes runs for each signer only after all children have been built.
        /// </summary>
        private void CheckRecursiveObjects() {
            foreach (CmsSigner si in signers) {
                var l = CryptoUtils.getSignedData(si.sig.UnsignedAttributes, "timeStampToken");
                List<CmsSignedData> allSig = new List<CmsSignedData>();
                if (l != null)
                    allSig.AddRange(l);
                foreach (CmsSignedData token in allSig) {
                    Cms c = new Cms(token, reference, this, new TimeStampedDataReference(si.sig));
                    si.cmsChilds.Add(c);
                }
            }
            foreach (CmsSigner si in signers) {
                si.fillEpes();
            }
        }
        /// <summary>
        /// Collects certificates for every signer here and then from each ancestor through
        /// backreference; it walks up the chain, not down into children, and duplicates are kept.
        /// </summary>
        public List<X509Certificate> getAllInternalX509Recursive() {
            List<X509Certificate> lt = new List<X509Certificate>();
            foreach (SignerInformation si in originalCMS.GetSignerInfos().GetSigners()) {
                var l = CryptoUtils.getAllInternalX509(originalCMS, si);
                if (l != null && l.Count > 0)
                    lt.AddRange(l);
            }
            if (backreference != null)
                lt.AddRange(backreference.getAllInternalX509Recursive());
            return lt;
        }
        #endregion
        /// <summary>
        /// Data taken from a PDF signature dictionary. The M entry is decoded into datePDF when
        /// possible. The SubFilter decides the mode: x509.rsa_sha1 loads certificates from Cert,
        /// pkcs7.sha1 sets isSHA1, and ETSI.RFC3161 sets isTS.
        /// </summary>
        public class PDF_data {
            public PdfReader reader;
            public List<X509Certificate> certs = new List<X509Certificate>();
            public PdfDictionary dictionary;
            public DateTime? datePDF;
            public Boolean isSHA1;
            public bool isTS;
            public bool wholeDocument;
            public string nameSignature;
            public PDF_data(PdfDictionary v, PdfReader r, bool whole, string name) {
                dictionary = v;
                reader = r;
                wholeDocument = whole;
                nameSignature = name;
                PdfString estampa = (PdfString)v.Get(PdfName.M);
                try {
                    if (estampa != null) {
                        datePDF = PdfDate.Decode(estampa.ToString());
                    }
                } catch {
                }
                PdfName subFilter = (PdfName)PdfReader.GetPdfObject(v.Get(PdfName.Subfilter));
                //vemos si está en el diccionario del PDF o en los CMS
                if (subFilter.Equals(PdfName.AdbeX509RsaSha1)) {
                    PdfString cert = (PdfString)PdfReader.GetPdfObject(v.Get(PdfName.Cert));
                    X509CertificateParser cpr = new X509CertificateParser();
                    foreach (X509Certificate x509 in cpr.ReadCertificates(cert.GetBytes())) {
                        certs.Add(x509);
                    }
                } else if (subFilter.Equals(PdfName.AdbePkcs7Sha1)) {
                    isSHA1 = true;
                    return;
                } else if (subFilter.Equals(new PdfName("ETSI.RFC3161"))) {
                    isTS = true;
                }
            }
        }
        /// <summary>
        /// Returns a new list typed as the interface, so adding or removing entries does not change
        /// signers.
        /// </summary>
        public List<ICmsSigner> getSigners() {
            List<ICmsSigner> l = new List<ICmsSigner>();
            foreach (ICmsSigner s in signers) {
                l.Add(s);
            }
            return l;
        }
        public List<FileDigestReference> getExternalFileReferences() {
            return externalFileReferences;
        }
        private delegate void checkFile(FileInfo fi, bool tryHard);
        /// <summary>
        /// Looks in the container's folder for the data file of a detached signature. When the size
        /// attribute is known, only files of exactly that length are tried. A first pass uses
        /// tryHard true; a second with false runs only if nothing was found and tryOnly is false.
        /// Both stop at the first hit, and errors are logged, shown and rethrown.
        /// </summary>
        public static void searchFileSigned(ICms me, Boolean tryOnly, Verification reference) {
            if (me.getExternalFileReferences() == null || me.getExternalFileReferences().Count < 1)
                return;
            // Taken from the first CmsSigner carrying the size attribute; the cast to Cms assumes
            // me is a Cms whenever its signers are CmsSigner objects.
            int length = -1;
            foreach (ICmsSigner cs in me.getSigners()) {
                if (cs is CmsSigner) {
                    length = ((Cms)me).getSignedDataSize(((CmsSigner)cs).sig);
                    if (length != -1) {
                        break;
                    }
                }
            }
            try {
                DirectoryInfo di = Directory.GetParent(me.getReference().filePath);
                FileInfo[] fis = di.GetFiles();
                FileInfo fAnterior = new FileInfo(me.getReference().filePath);
                bool foundOne = false;
                // Tries every external reference against fi when the name passes
                // archivo.checkFileCoincidence. foundOne is overwritten per reference, so with
                // several references it reflects the last one tried. A match on a file missing
                // from globalMatches.files marks the container as fromOutside.
                checkFile cf = delegate(FileInfo fi, bool tryHard) {
                    List<FileDigestReference> l = me.getExternalFileReferences();
                    for (int i = 0; i < l.Count; i++) {
                        if (archivo.checkFileCoincidence(me.getReference().filePath, fi.Name, tryHard)) {
                            l[i].tryFile(fi.FullName);
                            foundOne = l[i].found;
                            if (foundOne) {
                                if (!reference.globalMatches.files.Contains(fi.FullName)) {
                                    me.getReference().reference.fromOutside = true;
                                }
                            }
                        }
                    }
                };
                if (length >= 0) {
                    for (int c = 0; c < fis.Length; c++) {
                        if (fis[c].Length == length) {
                            cf(fis[c], true);
                            if (foundOne) {
                                break;
                            }
                        }
                    }
                    if (!foundOne && !tryOnly) {
                        for (int c = 0; c < fis.Length; c++) {
                            if (fis[c].Length == length) {
                                cf(fis[c], false);
                                if (foundOne) {
                                    break;
                                }
                            }
                        }
                    }
                } else {
                    for (int c = 0; c < fis.Length; c++) {
                        cf(fis[c], true);
                        if (foundOne)
                            break;
                    }
                    if (!foundOne && !tryOnly) {
                        for (int c = 0; c < fis.Length; c++) {
                            cf(fis[c], false);
                            if (foundOne)
                                break;
                        }
                    }
                }
            } catch (Exception ex) {
                reference.Log(ex.Message);
                System.Windows.Forms.MessageBox.Show(ex.Message);
                throw ex;
            }
        }
        public firmaContenedor getReference() {
            return reference;
        }
        public TstInfo getTinfo() {
            return tinfo;
        }
        /// <summary>
        /// Requires tinfo, which is non-null only when isTs is true.
        /// </summary>
        public DateTime getTinfoTime() {
            return tinfo.GenTime.ToDateTime();
        }
        public bool getGlobalMatch() {
            return globalMatch;
        }
        public BaseDigest getGlobalCmsDigest() {
            return GlobalCmsDigest;
        }
        public BaseDigest getGlobalCmsDigestCMP() {
            return GlobalCmsDigestCMP;
        }
        public String getFormat() {
            return null;
        }
    }
}
