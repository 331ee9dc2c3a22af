/*
 * Reads one XML signature element, works out which format it is (XmlDSig, XAdES, OASIS timestamp,
 * AFirma or EcoFirma), verifies the signature over SignedInfo and exposes the outcome through
 * ICms. Process drives the work, and its order matters. References are collected first, because
 * GetXAdESInfo accepts SignedProperties only when a reference points at them. XAdES properties,
 * timestamp data and special root formats come next. Then the public key is chosen from the
 * certificate digest and certificates gathered earlier, SignedInfo is checked, and
 * UpdateInformation folds reference and special-case states into the shared XAdESSigner match.
 * Later steps may overwrite the format type set by earlier ones.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Org.Melrotor.MisaTo.API_verificacion.CAdES;
using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.API_verificacion.Interfaces;
using Org.Melrotor.MisaTo.API_verificacion.XAdES.SpecialCases;
using Org.Melrotor.MisaTo.NortaRio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using static Org.Melrotor.MisaTo.API_verificacion.NortaRioExp.Delegates;
namespace Org.Melrotor.MisaTo.API_verificacion.XAdES {
    /// <summary>
    /// Class for manage Signature.
    /// This class has the information that this signFormat can have like signature, type, match...
    /// </summary>
#pragma warning disable
    public class SignatureObject : ICms {

        /// <summary>
        /// Owning XAdES document; its reference field is the signature container returned by
        /// getReference, and it also supplies the namespace helper and the file path used for
        /// external digests.
        /// </summary>
        internal XAdES reference;
        /// <summary>
        /// Namespace prefix of the signature element including the trailing colon, or empty for the
        /// default namespace, so it can be concatenated straight into XPath steps.
        /// </summary>
        internal String myPrefix;
        /// <summary>
        /// Set within this class only by GetTSInfo, when an OASIS TstInfo carries a parsable
        /// CreationTime; both timestamp queries of the interface return it.
        /// </summary>
        public Boolean isTs = false;
        private XmlNode SignedInfo = null;
        private XmlNode SignatureValue = null;
        private XmlNode KeyInfo = null;
        private XmlNode XAdESSignedProperties = null;
        private XmlNode XAdESUnsignedProperties = null;
        private XMLSigner signer = null;
        /// <summary>
        /// Signing time from XAdES SigningTime, replaced by the OASIS CreationTime when that
        /// parses; it stays null when neither parses.
        /// </summary>
        public DateTime? SigninTimeDateTime = null;
        /// <summary>
        /// Receives the XAdESSigner only after Process gets past key selection and the SignedInfo
        /// check; otherwise it remains empty.
        /// </summary>
        private List<ICmsSigner> signers = new List<ICmsSigner>();
        /// <summary>
        /// Detached-content digests built from external references and from special cases with
        /// precalculated digests; its count drives the detached-signature queries.
        /// </summary>
        private List<FileDigestReference> externalFileReferences = new List<FileDigestReference>();
        /// <summary>
        /// Certificates from XAdES CertificateValues and from KeyInfo, collected in that order;
        /// preparePublicKey picks the signing certificate from this list.
        /// </summary>
        private List<X509Certificate> certificates = new List<X509Certificate>();
        internal XmlNode node;
        internal XmlNamespaceManager nsMgr;
        private XAdESSigner xmlSigner;
        /// <summary>
        /// Digest from SigningCertificate or SigningCertificateV2, used to pick the signing
        /// certificate by hash.
        /// </summary>
        private Digest XAdESCertDigest = null;
        /// <summary>
        /// Set when SignedInfo verification throws; it forces matchAttributes to false in
        /// UpdateInformation.
        /// </summary>
        private bool otherIntegrityFailures = false;
        /// <summary>
        /// Starts as Unknown, becomes XmlDSig when Process starts and may be upgraded by later
        /// steps; Process resets it to Unknown on any exception.
        /// </summary>
        private typeSignature type = typeSignature.Unknown;
        private Canonicalization canon = null;
        private SignatureMethod sig = null;
        private bool signatureOK = false;
        public List<XMLSpecialCase> specialCases = new List<XMLSpecialCase>();

        /// <summary>
        /// All processed SignedInfo references; the three lists below partition them by reference
        /// type.
        /// </summary>
        private List<XMLReference> references = new List<XMLReference>();
        private List<XMLReference> outReferences = new List<XMLReference>();
        private List<XMLReference> otherReferences = new List<XMLReference>();
        /// <summary>
        /// Internal signed objects; when there are no internal or external references, data-typed
        /// other references are also placed here.
        /// </summary>
        private List<XMLReference> internalSigned = new List<XMLReference>();

        /// <summary>
        /// Namespace declarations of the document, kept for resolving the WS-Security prefix in
        /// preparePublicKey.
        /// </summary>
        private List<NameSpacesUtil.nameSpaceInfo> origNsList;

        /// <summary>
        /// Constructor for Signature.
        /// </summary>
        /// <param name="reference">Owning XAdES document.</param>
        /// <param name="node">Signature XML Node</param>
        /// <param name="nsMgr">Names space</param>
        /// <param name="prefix">Prefix associated with the element node</param>
        /// <param name="nsList">Space names that appear in the document</param>
        public SignatureObject(XAdES reference, XmlNode node, XmlNamespaceManager nsMgr, String prefix, List<NameSpacesUtil.nameSpaceInfo> nsList) {
            this.reference = reference;
            this.origNsList = nsList;
            // The prefix is the explicit argument, else the prefix bound in nsList to the node's
            // namespace, else the node's own prefix.
            if (prefix != null)
                this.myPrefix = prefix;
            else {
                myPrefix = XMLUtilities.GetPrefix(nsList, node.NamespaceURI);
                if (myPrefix == null)
                    myPrefix = node.Prefix;
            }
            // A colon is appended to a non-empty prefix, so "ds" becomes "ds:" and later queries
            // read "./ds:SignedInfo", while an empty prefix yields "./SignedInfo".
            this.myPrefix = myPrefix != "" ? myPrefix + ":" : "";
            this.node = node;
            this.nsMgr = nsMgr;
        }


        ///<summary>
        /// Starts the processing node
        /// This method has code to process the node. 
        ///</summary>
        /// <returns>Return boolean. Processed successfully</returns>
        public bool Process() {
            try {
                //-----------Initialization--------------
                type = typeSignature.XmlDSig;
                XmlNodeList nodes;

                // Only the first match of each child element is used.
                nodes = node.SelectNodes("./" + myPrefix + "SignedInfo", nsMgr);
                if (nodes != null && nodes.Count > 0)
                    SignedInfo = nodes[0];

                nodes = node.SelectNodes("./" + myPrefix + "SignatureValue", nsMgr);
                if (nodes != null && nodes.Count > 0)
                    SignatureValue = nodes[0];

                nodes = node.SelectNodes("./" + myPrefix + "KeyInfo", nsMgr);
                if (nodes != null && nodes.Count > 0)
                    KeyInfo = nodes[0];

                // A signature missing SignedInfo, SignatureValue or KeyInfo is rejected before any
                // signer is created, leaving signers empty.
                if (SignedInfo == null || SignatureValue == null || KeyInfo == null) return false;
                // Both signer objects must exist before the helper calls, since GetXAdESInfo
                // stores the signature timestamp on xmlSigner.
                signer = new XMLSigner();
                xmlSigner = new XAdESSigner(this);

                // Order is required: GetXAdESInfo matches SignedProperties against the references,
                // GetTSInfo and GetSpecialInfo may override the type it set, and GetSpecialInfo
                // reads internalSigned.
                this.GetObjectReference();
                this.GetXAdESInfo();
                this.GetTSInfo();
                this.GetSpecialInfo();

                // Key selection uses the certificate digest and certificates from GetXAdESInfo; a
                // missing key or a failed integrity check ends processing with false.
                if (!this.preparePublicKey()) return false;
                xmlSigner.updateCertificate(signer.cert, certificates);
                // SignedInfo is verified only after the key is set; its failures are recorded
                // rather than thrown, so processing continues.
                this.CheckSignedInfoIntegrity();
                signers.Add(xmlSigner);

                // Runs last because it reads otherIntegrityFailures and the reference states
                // gathered above.
                UpdateInformation();
            } catch (Exception ex) {
                // Any exception marks the format as unknown and reports failure.
                type = typeSignature.Unknown;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get timestamp information.
        /// </summary>
        private void GetTSInfo() {
            try {
                String oasisNS = "", extNS;
                //---<Extensions> element---
                if (this.reference.nsUtil.extensionNS.Count > 0)
                {
                    extNS = reference.nsUtil.extensionNS[0].name + ":";
                    if (extNS == ":")
                    {
                        extNS = "";
                    }
                }
                //---<Oasis> element---
                if (this.reference.nsUtil.oasisNS.Count > 0)
                {
                    // The first OASIS namespace prefix is used; an empty prefix name gives ":",
                    // which is reduced to no prefix.
                    oasisNS = reference.nsUtil.oasisNS[0].name + ":";
                    if (oasisNS == ":") oasisNS = "";
                }
                // Looks for TstInfo inside a ds:Object of this signature.
                XmlNode xmlTstInfo = this.node.SelectSingleNode("./" + this.myPrefix + "Object/" + oasisNS + "TstInfo", this.nsMgr);
                if (xmlTstInfo != null)
                {
                    XMLUtilities.GetReferenceForNode(xmlTstInfo.ParentNode, otherReferences, true);
                    XmlNode timeNode = xmlTstInfo.SelectSingleNode("./" + oasisNS + "CreationTime", this.nsMgr);
                    if (timeNode != null)
                    {
                        // Spaces, tabs and line breaks are trimmed because XmlConvert does not
                        // accept them around the value; round-trip mode keeps the offset or UTC
                        // kind written in the text.
                        String inn = timeNode.InnerText.Trim(new char[] { ' ', '\t', '\n', '\r' });
                        DateTime? dt = null;
                        try
                        {
                            dt = XmlConvert.ToDateTime(inn, XmlDateTimeSerializationMode.RoundtripKind);
                        }
                        catch
                        {
                        }
                        // A value that does not parse leaves the timestamp flag, time and type
                        // unchanged.
                        if (dt != null)
                        {
                            // A parsed CreationTime replaces any XAdES SigningTime and marks the
                            // signature as an OASIS timestamp.
                            this.SigninTimeDateTime = dt;
                            this.isTs = true;
                            this.type = typeSignature.OASIS;
                        }
                    };
                }
            } catch (Exception ex) {
                // Errors are shown to the user instead of failing Process, so the signature is
                // still evaluated without timestamp data.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// This method exclusively processes information for the different types of signature. 
        /// Books are an exception that can be processed with the values of standard XmlDSig.
        /// </summary>
        private void GetSpecialInfo() {
            byte[] data;
            XMLSpecialCase xmlSpecialCase = null;
            // The special formats are recognised by the local name of the document root, not of
            // the signature element.
            XmlNode root = XMLUtilities.getXmlDocument(this.node).SelectSingleNode("/*", this.nsMgr);
            /////AFIRMA
            if (root != null) {
                // AFirma case: CONTENT holds either the signed bytes or, for hash/ MIME types, a
                // precalculated digest.
                if (root.LocalName == "AFIRMA") { /*For this signature a document is needed*/
                    type = typeSignature.AFirma; ;
                    AFirmaCase aFirmaCase = new AFirmaCase();
                    XmlNode nContent = root.SelectSingleNode("./CONTENT", this.nsMgr);
                    if (nContent != null && nContent.LocalName == "CONTENT") {
                        try {
                            // CONTENT that is not base64 ends the method after the type was
                            // already set to AFirma, and no special case is added.
                            data = Convert.FromBase64String(nContent.InnerText);
                        } catch {
                            return;
                        }

                        XmlNode nMimeType = nContent.SelectSingleNode("./@MimeType", this.nsMgr);
                        if (nMimeType != null) aFirmaCase.mimeType = nMimeType.Value;

                        aFirmaCase.isAttachedContent = true;
                        // For hash MIME types the content is a digest, so there is no attached
                        // content; without a hashAlgorithm attribute the case is marked as failing
                        // integrity.
                        if (aFirmaCase.mimeType.ToLower().Substring(0, 5) == "hash/") {
                            XmlNode nHashMethod = nContent.SelectSingleNode("./@hashAlgorithm", this.nsMgr);
                            if (nHashMethod != null) {
                                aFirmaCase.isAttachedContent = false;
                                // The algorithm is resolved through XMLDigest and the decoded
                                // CONTENT bytes become a precalculated digest; it is kept only
                                // when its hash length equals the decoded length, and it is then
                                // bound to the file path so the file can be compared later.
                                var xa = new XMLDigest(nHashMethod.Value, nContent.InnerText);
                                Digest dnew = Digest.FromPrecalculatedData(new DigestAlgorithm(xa.algorithm), data);
                                if (dnew.getHash().Length == data.Length) {
                                    aFirmaCase.lfdr = new List<FileDigestReference>();
                                    FileDigestReference fdr = new FileDigestReference(this.reference.reference.reference.filePath);
                                    fdr.addDigest(dnew, aFirmaCase);
                                    aFirmaCase.lfdr.Add(fdr);
                                } else {
                                    aFirmaCase.integrity = false;
                                }
                            } else {
                                aFirmaCase.integrity = false;
                            }
                        }

                        // A 20-byte CONTENT, the size of a SHA-1 digest, next to a DOCUMENTO
                        // element marks the isJCyl variant: DOCUMENTO's bytes are hashed with
                        // SHA-1 and compared with CONTENT, and the document itself becomes the
                        // data with a PDF MIME type.
                        XmlNode nDocumento = root.SelectSingleNode("./DOCUMENTO", this.nsMgr);
                        if (nDocumento != null && data.Length == 20) {
                            aFirmaCase.isJCyl = true;
                            var bin = Convert.FromBase64String(nDocumento.InnerText);
                            Digest checkH = Digest.CreateDigest("SHA-1");
                            checkH.updateBlock(bin);
                            if (!Digest.FromPrecalculatedData(checkH.digestAlg, data).compare(checkH)) {
                                aFirmaCase.integrity = false; ;
                            }
                            data = bin;
                            aFirmaCase.data = data;
                            aFirmaCase.mimeType = "application/pdf";
                        }

                        // Other AFirma cases keep the decoded CONTENT as their data.
                        if (!aFirmaCase.isJCyl) {
                            aFirmaCase.data = data;
                        }

                    }
                    xmlSpecialCase = aFirmaCase;
                }
                //////ECOFIRMA
                else if (root.LocalName == "documento") { /*For this signature a document is needed*/
                    // EcoFirma case: each element child named parts becomes a special case only
                    // when GetReferenceForNode finds it among the internal signed references.
                    XmlNodeList nodeList4EcoFirma = root.SelectNodes("./parts");
                    List<EcoFirmaCase> listEco = new List<EcoFirmaCase>();
                    if (nodeList4EcoFirma != null) {
                        foreach (XmlNode n in nodeList4EcoFirma) {
                            if (n.LocalName == "parts" && n.NodeType == XmlNodeType.Element) {
                                EcoFirmaCase ecoFirmaCase = new EcoFirmaCase();
                                if (XMLUtilities.GetReferenceForNode(n, internalSigned, true) != null) {
                                    ecoFirmaCase.integrity = true;
                                    try {
                                        XmlNode att = n.SelectSingleNode("./@FileName", this.nsMgr);
                                        if (att != null) {
                                            ecoFirmaCase.nameFound = att.Value;
                                        }
                                        // A part whose text is not base64 is skipped; the type
                                        // becomes EcoFirma only once a part decodes.
                                        ecoFirmaCase.data = Convert.FromBase64String(n.InnerText);
                                        type = typeSignature.EcoFirma;
                                        listEco.Add(ecoFirmaCase);
                                    } catch {}
                                }
                            }
                        }
                        if (listEco.Count > 0) foreach (EcoFirmaCase e in listEco) specialCases.Add(e);
                    }
                }
            }
            if (xmlSpecialCase != null) {
                // Callback run when an external file's digest is compared. Its reference argument
                // is the special case passed to addDigest; the case's integrity and the signer's
                // data match follow the result, and a match counts as a found external object.
                Org.Melrotor.MisaTo.API_verificacion.NortaRioExp.Delegates.Proc<FileDigestReference, NortaRio.BaseDigest, Object, bool,NortaRio.BaseDigest> do4xmlSpecialCase = (
                    FileDigestReference fdr, NortaRio.BaseDigest d, Object reference, bool issigned, NortaRio.BaseDigest cmsC) => {
                    XMLSpecialCase x = ((XMLSpecialCase)reference);
                    try {
                        x.integrity = issigned;
                        this.xmlSigner.getMatch().matchData = issigned;
                        this.xmlSigner.getMatch().dataDigestCMP = cmsC;
                        if (issigned) {
                            xmlSpecialCase.reference.xmlSigner.getXmlMatch().externalFoundObjects++;
                        }
                    } catch {}
                };
                if (xmlSpecialCase.lfdr != null)
                    foreach (FileDigestReference fdr in xmlSpecialCase.lfdr) {
                        fdr.callback = do4xmlSpecialCase;
                    }
                // Set before the case is stored, because the callback reaches the owning signer
                // through this reference.
                xmlSpecialCase.reference = this;
                specialCases.Add(xmlSpecialCase);
            }
        }

        /// <summary>
        /// Get XAdES information
        /// </summary>
        private void GetXAdESInfo() {
            try {
                String extNS = "";
                //---<Extensions> element---
                if (this.reference.nsUtil.extensionNS.Count > 0)
                {
                    // The first extension namespace prefix is used for all XAdES elements, while
                    // ds elements keep myPrefix.
                    extNS = reference.nsUtil.extensionNS[0].name + ":";
                    if (extNS == ":")
                    {
                        extNS = "";
                    }
                }
                // SignedProperties count only when a SignedInfo reference starts at that node, so
                // unreferenced properties are ignored; the first such node sets the type to XAdES.
                XmlNodeList nodes = node.SelectNodes("./" + myPrefix + "Object/" + extNS + "QualifyingProperties/" + extNS + "SignedProperties", nsMgr);
                this.XAdESSignedProperties = null;
                if (nodes != null && nodes.Count > 0) {
                    bool found = false;
                    foreach (XmlNode n in nodes) {
                        foreach (XMLReference xr in references) {
                            if (n == xr.startPointer) {
                                this.XAdESSignedProperties = n;
                                type = typeSignature.XAdES;
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            break;
                    }
                }
                // Without referenced SignedProperties, neither signed nor unsigned properties are
                // read.
                if (this.XAdESSignedProperties == null) return;
                nodes = XAdESSignedProperties.SelectNodes("./" + extNS + "SignedSignatureProperties", nsMgr);
                if (nodes != null && nodes.Count > 0) {
                    XmlNode sigProps = nodes[0];
                    nodes = sigProps.SelectNodes("./" + extNS + "SigningTime", nsMgr);
                    if (nodes != null && nodes.Count > 0) {
                        XmlNode nSign = nodes[0];
                        try {
                            String inn = nSign.InnerText.Trim(new char[] { ' ', '\t', '\n', '\r' });
                            // An unparsable SigningTime is ignored and the time stays as it was.
                            SigninTimeDateTime = XmlConvert.ToDateTime(inn, XmlDateTimeSerializationMode.RoundtripKind);
                        } catch (Exception ex) {}
                    }
                    // Only the first Cert is examined; its digest method and value use the ds
                    // prefix.
                    nodes = sigProps.SelectNodes("./" + extNS + "SigningCertificate/" + extNS + "Cert", nsMgr);
                    if (nodes != null && nodes.Count > 0) {
                        nodes = nodes[0].SelectNodes("./" + extNS + "CertDigest", nsMgr);
                        if (nodes != null && nodes.Count > 0) {
                            XmlNode n = nodes[0];
                            String alg = null, hash = null;
                            nodes = n.SelectNodes("./" + myPrefix + "DigestMethod/@Algorithm", nsMgr);
                            if (nodes != null && nodes.Count > 0) {
                                alg = nodes[0].Value;
                            }
                            nodes = n.SelectNodes("./" + myPrefix + "DigestValue", nsMgr);
                            if (nodes != null && nodes.Count > 0) {
                                hash = nodes[0].InnerText;
                            }
                            if (hash != null) {
                                try {
                                    this.XAdESCertDigest = XMLDigest.createDigest(alg, hash);
                                } catch {}
                            }
                        }
                    }

                    // SigningCertificateV2 is read after SigningCertificate, so when both carry a
                    // digest the V2 one is kept.
                    nodes = sigProps.SelectNodes("./" + extNS + "SigningCertificateV2/" + extNS + "Cert", nsMgr);
                    if (nodes != null && nodes.Count > 0) {
                        nodes = nodes[0].SelectNodes("./" + extNS + "CertDigest", nsMgr);
                        if (nodes != null && nodes.Count > 0) {
                            XmlNode n = nodes[0];
                            String alg = null, hash = null;
                            nodes = n.SelectNodes("./" + myPrefix + "DigestMethod/@Algorithm", nsMgr);
                            if (nodes != null && nodes.Count > 0) {
                                alg = nodes[0].Value;
                            }
                            nodes = n.SelectNodes("./" + myPrefix + "DigestValue", nsMgr);
                            if (nodes != null && nodes.Count > 0) {
                                hash = nodes[0].InnerText;
                            }
                            if (hash != null) {
                                try {
                                    this.XAdESCertDigest = XMLDigest.createDigest(alg, hash);
                                } catch {}
                            }
                        }
                    }
                }
                //unsigned properties
                nodes = node.SelectNodes("./" + myPrefix + "Object/" + extNS + "QualifyingProperties/" + extNS + "UnsignedProperties", nsMgr);
                this.XAdESUnsignedProperties = null;
                XmlNode tstoken = null, canonNode = null;
                byte[] etsCBuff = null;
                if (nodes != null && nodes.Count > 0) {
                    XAdESUnsignedProperties = nodes[0];
                    // The signature timestamp covers the canonicalised SignatureValue, using the
                    // timestamp's own CanonicalizationMethod when present, otherwise the default
                    // XML C14N type.
                    nodes = XAdESUnsignedProperties.SelectNodes("./" + extNS + "UnsignedSignatureProperties/" + extNS + "SignatureTimeStamp", nsMgr);
                    if (nodes != null && nodes.Count > 0) {
                        tstoken = nodes[0];
                        try {
                            nodes = tstoken.SelectNodes("./" + myPrefix + "CanonicalizationMethod", nsMgr);
                            if (nodes != null && nodes.Count > 0) {
                                canonNode = nodes[0];
                            }
                        } catch {}
                        nodes = tstoken.SelectNodes("./" + extNS + "EncapsulatedTimeStamp", nsMgr);
                        if (nodes != null && nodes.Count > 0) {
                            // The base64 decode lies outside the inner try, so a malformed token
                            // jumps to the outer catch and certificate values are then not read.
                            etsCBuff = Convert.FromBase64String(nodes[0].InnerText);
                            try {
                                // A CMS parse or canonicalisation failure leaves xmlSigner.ts
                                // unset without affecting the rest.
                                CmsSignedData cms = new CmsSignedData(etsCBuff);
                                Canonicalization c;
                                if (canonNode != null)
                                    c = new Canonicalization(canonNode);
                                else c = new Canonicalization(Canonicalization.canonType.XML_C14N_20010315);
                                byte[] d = c.DoCanonicalization(this.SignatureValue.SelectNodes(XMLUtilities.CompletePath(".")));
                                Cms ts = new Cms(cms, this.reference.reference, this, new TimeStampedDataReference(d));
                                this.xmlSigner.ts = ts;
                            } catch {} ;
                        }
                    }
                    //***certs
                    try {
                        // Each EncapsulatedX509Certificate is decoded into certificates; a bad
                        // entry stops the loop but keeps those already added.
                        nodes = XAdESUnsignedProperties.SelectNodes("./" + extNS + "UnsignedSignatureProperties/" + extNS + "CertificateValues/" + extNS + "EncapsulatedX509Certificate", nsMgr);
                        if (nodes != null && nodes.Count > 0) {
                            X509CertificateParser reader = new X509CertificateParser();
                            foreach (XmlNode n in nodes) {
                                certificates.Add(reader.ReadCertificate(Convert.FromBase64String(n.InnerText)));
                            }
                        }
                    } catch {}
                }
            } catch (Exception ex) {
                // Failures are reported in a message box and the properties read so far are kept.
                MessageBox.Show(ex.Message);
            }
        }

        #region debug
        /// <summary>
        /// Diagnostic helper: compiles the XPath, shows its result type and the names it selects on
        /// the whole document, then returns this node's selection, or null after showing the error.
        /// </summary>
        private XmlNodeList tryEnvelope(String xpath) {
            System.Xml.XPath.XPathExpression x = System.Xml.XPath.XPathExpression.Compile(xpath);
            x.SetContext(this.nsMgr);
            MessageBox.Show(x.ReturnType.ToString());
            if (x.ReturnType == System.Xml.XPath.XPathResultType.NodeSet) {
                System.Xml.XPath.XPathNodeIterator iter = this.node.OwnerDocument.CreateNavigator().Select(x);
                while (iter.MoveNext()) {
                    MessageBox.Show(iter.Current.Name);
                }
            }
            XmlNodeList nodes = null;
            try {
                nodes = this.node.SelectNodes(xpath, nsMgr);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
                return null;
            }
            return nodes;
        }
        #endregion
        /// <summary>
        /// Collects the references of SignedInfo and sorts them into external, internal and other references.
        /// </summary>
        private void GetObjectReference() {
            if (SignedInfo == null) return;
            // The relative step without "./" is still a child step, so only direct Reference
            // children of SignedInfo are taken.
            XmlNodeList refs = this.SignedInfo.SelectNodes(myPrefix + "Reference", nsMgr);
            this.references.Clear();
            foreach (XmlNode r in refs) {
                XMLReference xr = new XMLReference(r, this);
                xr.Process();
                references.Add(xr);
            }
            // The lists are cleared so repeated calls do not accumulate entries.
            this.outReferences.Clear();
            this.otherReferences.Clear();
            this.internalSigned.Clear();
            foreach (XMLReference xr in references) {
                if (xr.internalType == XMLReference.Type.EXTERNAL_OBJECT) {
                    this.outReferences.Add(xr);
                } else if (xr.internalType == XMLReference.Type.INTERNAL_OBJECT) {
                    this.internalSigned.Add(xr);
                } else {
                    this.otherReferences.Add(xr);
                }
            }
            // With only other references present, those marked as data are also treated as
            // internally signed content, so signed objects can still be listed.
            if (this.internalSigned.Count == 0 && this.outReferences.Count == 0 && this.otherReferences.Count > 0) {
                foreach (XMLReference xr in otherReferences) {
                    if (xr.isData) this.internalSigned.Add(xr);
                }
            }
        }

        /// <summary>
        /// Get all content if it exists and is XmlDSig Data type.
        /// </summary>
        /// <returns>List with all ObjSigned.</returns>
        public List<ObjSigned> getSignedObjects() {
            // Special cases take precedence: internal references are returned only when no special
            // case exists, and the result is empty when neither exists.
            List<ObjSigned> ob = new List<ObjSigned>();
            if (this.specialCases != null && this.specialCases.Count > 0) {
                foreach (XMLSpecialCase sc in this.specialCases)
                    ob.Add(sc);
            } else
            if (this.internalSigned != null && this.internalSigned.Count > 0) {
                foreach (ObjSigned o in this.internalSigned)
                    ob.Add(o);
            }
            return ob;
        }

        /// <summary>
        /// Update to CAdES information if it exists.
        /// </summary>
        private void UpdateInformation() {
            XAdESMatch xm = xmlSigner.getXmlMatch();
            // Callback for external references: the reference argument is the xmlSigner passed to
            // addDigest, the result and both digests go to SetMatch, and a match increments the
            // found count and external state.
            Proc <FileDigestReference, NortaRio.BaseDigest, Object, bool, NortaRio.BaseDigest> fdrCallBack = (
                    FileDigestReference fdr, NortaRio.BaseDigest digest, Object reference, bool isOk, NortaRio.BaseDigest digestCMP) => { XAdESSigner x = ((XAdESSigner)reference); 
                try {
                    
                    xmlSigner.SetMatch(isOk, (Digest)digest, (Digest)digestCMP);
                    if (isOk) {
                        x.getXmlMatch().externalFoundObjects++;
                        XAdESMatch.AddState(ref x.getXmlMatch().externalObjects, isOk);
                    }
                } catch {}
            };
            //Adding XAdESMatch
            //Parse object of reference
            foreach (XMLReference r in this.outReferences) {
                // Each external reference gets a FileDigestReference on the file path, counted as
                // an external referenced object before any file is compared.
                FileDigestReference fdr = new FileDigestReference(this.reference.reference.reference.filePath);
                fdr.addDigest(r.digest, xmlSigner);
                fdr.callback = fdrCallBack;
                externalFileReferences.Add(fdr);
                xm.externalReferencedObjects++;
            }

            bool isGlobal = true;
            // isGlobal turns false when any other reference has FAILURE status; for example MATCH
            // and FAILURE give false, while both states are still added to otherObjects.
            xm.otherObjects = XAdESMatch.state.Unset;
            foreach (XMLReference r in this.otherReferences) {
                isGlobal &= !(r.status == XMLReference.StatusCoincidence.FAILURE);
                XAdESMatch.AddState(ref xm.otherObjects, r.status == XMLReference.StatusCoincidence.FAILURE ? false : true);
            }
            // Internal references are scored here only alongside external ones; the internal-only
            // case scores them in the branch below.
            if (this.outReferences.Count > 0)
                foreach (XMLReference r in this.internalSigned) {
                    isGlobal &= !(r.status == XMLReference.StatusCoincidence.FAILURE);
                    XAdESMatch.AddState(ref xm.internalObjects, r.status == XMLReference.StatusCoincidence.FAILURE ? false : true);
                }
        // matchAttributes reflects reference results and SignedInfo errors, before special cases
        // are folded in.
        xmlSigner.getMatch().matchAttributes = isGlobal && !this.otherIntegrityFailures;
            // Precalculated digests from special cases join the external references, and each
            // case's integrity narrows isGlobal.
            if (this.specialCases.Count > 0) {
                foreach (XMLSpecialCase sc in this.specialCases) {
                    if (sc.lfdr != null) {
                        externalFileReferences.AddRange(sc.lfdr);
                        xm.externalReferencedObjects += sc.lfdr.Count;
                    }
                    isGlobal &= sc.integrity;
                    XAdESMatch.AddState(ref xm.specialObjects, sc.integrity);
                }
            }
            // Data match is chosen by case: special cases without external references; external
            // references, with a timestamp variant; internal references only; or nothing, where
            // isGlobal decides.
            if (this.specialCases.Count >= 1 && this.outReferences.Count == 0) {
                xmlSigner.getMatch().matchData = isGlobal;
                foreach (XMLSpecialCase sc in this.specialCases) {
                    if (sc.lfdr != null) {
                        // A special case with file digests starts unmatched with no comparison
                        // digest; the callback set in GetSpecialInfo fills these in when the file
                        // is compared.
                        var fdr = sc.lfdr[0];
                        xmlSigner.getMatch().matchData = false;
                        xmlSigner.getMatch().dataDigest = fdr.listDigest[0].digest;
                        xmlSigner.getMatch().dataDigestCMP = null;
                    }
                    isGlobal &= sc.integrity;
                    XAdESMatch.AddState(ref xm.specialObjects, sc.integrity);
                }
            } else if (this.outReferences.Count >= 1 && this.isTs) {
                xmlSigner.getMatch().matchData = false;
                xmlSigner.getMatch().matchAttributes = isGlobal && !this.otherIntegrityFailures;
                xmlSigner.getMatch().dataDigest = this.outReferences[0].digest;
                xmlSigner.getMatch().dataDigestCMP = this.outReferences[0].digestCMP;
            } else if (this.outReferences.Count >= 1) {
                xmlSigner.getMatch().matchData = false;
                xmlSigner.getMatch().dataDigest = this.outReferences[0].digest;
                xmlSigner.getMatch().dataDigestCMP = this.outReferences[0].digestCMP;
            } else if (this.internalSigned.Count >= 1) {
                xm.hasOutReferences = false;
                // Data match follows the first internal reference; all are scored, and any
                // non-match stores the first reference's digests. For MATCH then FAILURE,
                // matchData is true and the comparison digest ends equal to dataDigest.
                xmlSigner.getMatch().matchData = internalSigned[0].status == XMLReference.StatusCoincidence.MATCH;
                xmlSigner.getMatch().dataDigest = this.internalSigned[0].digest;
                foreach (XMLReference xx in this.internalSigned) {
                    bool goodValue = xx.status == XMLReference.StatusCoincidence.MATCH;

                    XAdESMatch.AddState(ref xm.internalObjects, goodValue);
                    if (!goodValue) {
                        xmlSigner.getMatch().dataDigestCMP = this.internalSigned[0].digestCMP;
                        xmlSigner.getMatch().dataDigest = this.internalSigned[0].digest;
                    }
                    
                }
                if (xmlSigner.getMatch().matchData)
                    xmlSigner.getMatch().dataDigestCMP = xmlSigner.getMatch().dataDigest;
            } else {
                xm.hasOutReferences = false;
                xmlSigner.getMatch().matchData = isGlobal;
            }

            // The signing time, when known, is handed to the signer's certificate information as
            // its time reference.
            if (xmlSigner != null && xmlSigner.getMGCert() != null &&
                this.SigninTimeDateTime != null) {
                xmlSigner.getMGCert().SetTimeReference((DateTime)this.SigninTimeDateTime);
            }
        }

        #region signatureAlgorithms
        /// <summary>
        /// From the information collected in SignedInfo if the canonicalization method and the calculation of the digest algorithm are correct, 
        /// we proceed to verify the integrity of the SignedInfo.
        ///  </summary>
        private void CheckSignedInfoIntegrity() {
            try {
                XmlNodeList nodes;
                XmlNode cMethod = null;
                // Canonicalization and signature method come from SignedInfo; without a
                // SignatureMethod the check returns before any match state is set.
                nodes = this.SignedInfo.SelectNodes("./" + myPrefix + "CanonicalizationMethod", nsMgr);
                if (nodes != null && nodes.Count > 0) {
                    cMethod = nodes[0];
                }
                if (cMethod != null)
                    canon = new Canonicalization(cMethod);
                XmlNode sMethod = null;
                nodes = this.SignedInfo.SelectNodes("./" + myPrefix + "SignatureMethod", nsMgr);
                if (nodes != null && nodes.Count > 0) {
                    sMethod = nodes[0];
                }
                if (sMethod != null)
                    sig = new SignatureMethod(sMethod);
                // Decoded before the algorithm checks, so malformed base64 lands in the catch and
                // is recorded as an error.
                byte[] signatureValue = Convert.FromBase64String(SignatureValue.InnerText);
                #region checkValues
                if (sig == null) return;
                // An unknown algorithm throws so that the catch records Error and sets
                // otherIntegrityFailures.
                if (sig.signatureConf == null) throw new Exception("Unsupported signature algorithm");
                if (sig.signatureConf.signatureType == SignatureMethod.SignatureType.RSA) {
                    RsaKeyParameters param = signer.getRSAKey();
                    // The digest is computed over canonicalised SignedInfo with the algorithm
                    // named in SignatureMethod.
                    Digest digest = canon.DoCanonicalizationDigest(SignedInfo, new DigestAlgorithm(sig.signatureConf.digestAlgorithm));
                    if (sig.signatureConf.paddingType == SignatureMethod.PaddingType.PKCS1) {
                        // PKCS#1 v1.5: the public-key operation recovers the DigestInfo, whose
                        // algorithm must equal the configured digest and whose hash must equal the
                        // computed one.
                        BufferedAsymmetricBlockCipher engine = new BufferedAsymmetricBlockCipher(new Pkcs1Encoding(new RsaBlindedEngine()));
                        engine.Init(false, param);
                        Asn1InputStream istream = new Asn1InputStream(engine.DoFinal(signatureValue));

                        DigestInfo di = null;
                        try {
                            di = DigestInfo.GetInstance(istream.ReadObject());
                        } catch {}
                        // An unparsable DigestInfo or a differing digest algorithm returns early,
                        // leaving signatureOK false and signatureCoincidence untouched.
                        if (di == null) return;
                        if (sig == null) return;
                        if (sig.signatureConf == null) throw new Exception("Unsupported signature algorithm");
                        if (di.AlgorithmID.ObjectID.Id != sig.signatureConf.digestAlgorithm.Id) return; /*Not coincidences with algorithms, so not necessary to continue*/
                        signatureOK = XMLUtilities.CompareArray(digest.getHash(), di.GetDigest());
                        xmlSigner.SetMatch(signatureOK, digest, Digest.FromPrecalculatedData(di.AlgorithmID.ObjectID, di.GetDigest()));
                    } else if (sig.signatureConf.paddingType == SignatureMethod.PaddingType.MGF1) {
                        ISigner verifier;
                        IDigest d = digest.getInternalDigest();
                        int digestSize = d.GetDigestSize();
                        // RSA-PSS uses the same digest for message and MGF1, a salt as long as the
                        // digest, and the implicit trailer. d already holds the canonicalised
                        // SignedInfo; Init does not reset it, and VerifySignature finishes it.
                        verifier = new PssSigner(new RsaBlindedEngine(), d, d, digestSize, PssSigner.TrailerImplicit);
                        verifier.Init(false, param);
                        signatureOK = verifier.VerifySignature(signatureValue);
                        xmlSigner.SetMatch(signatureOK, digest, digest);
                    }
                } else if (sig.signatureConf.signatureType == SignatureMethod.SignatureType.EC) {
                    // ECDSA: the key comes from the chosen certificate, and getEC_R_S splits the
                    // signature value into r and s; a null result leaves signatureOK false.
                    DigestAlgorithm dalg = new DigestAlgorithm(sig.signatureConf.digestAlgorithm);
                    Digest digest = canon.DoCanonicalizationDigest(SignedInfo, dalg);
                    ECDsaSigner ev = new ECDsaSigner();
                    Org.BouncyCastle.Crypto.AsymmetricKeyParameter keyParam = signer.cert.GetPublicKey();
                    ev.Init(false, keyParam);
                    BigInteger[] RS = signer.getEC_R_S(signatureValue);
                    if (RS != null) {
                        signatureOK = ev.VerifySignature(digest.getHash(), RS[0], RS[1]);
                        xmlSigner.SetMatch(signatureOK, digest, digest);
                    }
                }
                #endregion
                // Set means verified; Unset means the check ran without success.
                this.xmlSigner.getXmlMatch().signatureCoincidence = signatureOK ? XAdESMatch.state.Set : XAdESMatch.state.Unset;
            } catch {
                // Any exception clears the match, marks other integrity failures for
                // UpdateInformation and records Error.
                signatureOK = false;
                xmlSigner.SetMatch(false, false, null, null);
                otherIntegrityFailures = true;
                this.xmlSigner.getXmlMatch().signatureCoincidence = XAdESMatch.state.Error;
            }

        }
        #endregion

        /// <summary>
        /// The class can get the certificate from ds:X509Data, wsse:SecurityTokenReference->sse:BinarySecurityToken. 
        /// The check is subsequently done if the certificate pulled for this reference is the same that the X509Data.
        /// </summary>
        /// <returns>Valid certificate available.</returns>
        private bool preparePublicKey() {
            if (this.KeyInfo == null) return false;
            XmlNodeList nodes;
            // RSAKeyValue modulus and exponent are stored first; they select among several
            // certificates when no digest matches.
            nodes = node.SelectNodes("./" + myPrefix + "KeyInfo/" + myPrefix + "KeyValue/" + myPrefix + "RSAKeyValue/" + myPrefix + "Modulus", this.nsMgr);
            if (nodes != null && nodes.Count > 0) {
                this.signer.SetModulus(nodes[0].InnerText);
            }
            nodes = node.SelectNodes("./" + myPrefix + "KeyInfo/" + myPrefix + "KeyValue/" + myPrefix + "RSAKeyValue/" + myPrefix + "Exponent", this.nsMgr);
            if (nodes != null && nodes.Count > 0) {
                this.signer.SetExponent(nodes[0].InnerText);
            }

            // Certificates come from X509Data; a WS-Security SecurityTokenReference is followed
            // only when there is no X509Certificate.
            nodes = node.SelectNodes("./" + myPrefix + "KeyInfo/" + myPrefix + "X509Data/" + myPrefix + "X509Certificate", nsMgr);
            if (nodes != null && nodes.Count > 0) {
                foreach (XmlNode n in nodes) {
                    try {
                        // A certificate that fails to parse is skipped.
                        this.certificates.Add(XMLSigner.parseCertificate(n));
                    } catch { }
                }
            } else {
                //Use WS-Security token reference
                String wsPrefix = XMLUtilities.GetPrefix(origNsList, NameSpacesUtil.wsseUri);
                // Without a WS-Security prefix in the document, no token is looked up.
                nodes = wsPrefix == null ? null : node.SelectNodes("./" + myPrefix + "KeyInfo/" + wsPrefix + ":SecurityTokenReference/" + wsPrefix + ":Reference", nsMgr);
                if (nodes != null && nodes.Count > 0) {
                    XmlNode data = nodes[0];
                    XmlAttribute att = XMLUtilities.GetGenericAttribute(data, "uri");
                    String id = XMLUtilities.GetIdFromLocalUri(att.Value);
                    // The referenced token is parsed only when it is in the WS-Security namespace
                    // and declares the Base64Binary encoding.
                    XmlNode dataRef = XMLUtilities.getNode4Uri(att.Value, data.OwnerDocument);
                    if (dataRef.NamespaceURI == NameSpacesUtil.wsseUri) {
                        att = XMLUtilities.GetGenericAttribute(dataRef, "EncodingType", false);
                        if (att != null) {
                            if (att.Value == "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary") {
                                this.certificates.Add(XMLSigner.parseCertificate(dataRef));
                            }
                        }
                    }
                }
            }
            #region establish_de_public_key
            X509Certificate pubCert = null;
            // Selection order: the certificate whose encoded bytes hash to the XAdES certificate
            // digest; else the only certificate; else the first RSA certificate whose modulus and
            // exponent equal the KeyValue. The list also holds CertificateValues from
            // GetXAdESInfo, so the count includes those.
            if (this.XAdESCertDigest != null) {
                foreach (var c in this.certificates) {
                    Digest d = new Digest(XAdESCertDigest.digestAlg);
                    d.updateBlock(c.GetEncoded());
                    if (d.compare(this.XAdESCertDigest)) {
                        pubCert = c;
                        break;
                    }
                }
            }
            if (pubCert == null) {
                if (this.certificates.Count == 1) {
                    pubCert = this.certificates[0];
                } else if (this.certificates.Count > 1) {
                    // An error while comparing keys leaves pubCert as it was.
                    try {
                        foreach (var c in this.certificates) {
                            var key = c.GetPublicKey();
                            if (key is RsaKeyParameters) {
                                RsaKeyParameters k = (RsaKeyParameters)key;
                                if (k.Modulus.CompareTo(this.signer.rsaModulus) == 0 && k.Exponent.CompareTo(signer.rsaExponent) == 0) {
                                    pubCert = c;
                                    break;
                                }
                            }
                        }
                    } catch { };
                }
            }
            if (pubCert != null) this.signer.SetCertificate(pubCert);
            #endregion

            // Both a public key and the signer's integrity check are required for true.
            if (!this.signer.hasPublicKey()) return false;
            if (!this.signer.hasIntegrity()) return false;
            return true;
        }


        #region ICmsMethods
        /// <summary>
        /// Empty unless Process got past the key and SignedInfo steps.
        /// </summary>
        public List<ICmsSigner> getSigners() {
            return signers;
        }

        /// <summary>
        /// Both timestamp queries report the OASIS TstInfo flag.
        /// </summary>
        public bool isDirectTS() {
            return this.isTs;
        }

        public bool isTimeStamp() {
            return this.isTs;
        }

        /// <summary>
        /// Detached when any external digest exists, from external references or special-case
        /// precalculated digests.
        /// </summary>
        public bool isNormalSignDetach() {
            return externalFileReferences.Count > 0;
        }

        public bool isSignDetach() {
            return externalFileReferences.Count > 0;
        }

        /// <summary>
        /// True once any external digest has been found against a file.
        /// </summary>
        public bool hasFileReference() {
            if (externalFileReferences != null && externalFileReferences.Count > 0)
                foreach (FileDigestReference fdr in externalFileReferences) {
                    if (fdr.found) return true;
                }
            return false;
        }

        /// <summary>
        /// Also requires the found file's path to equal s exactly.
        /// </summary>
        public bool hasFileReference(String s) {
            if (externalFileReferences != null)
                foreach (FileDigestReference fdr in externalFileReferences) {
                    if (fdr.found && fdr.filePath != null && fdr.filePath.Equals(s)) return true;
                }
            return false;
        }

        /// <summary>
        /// A single external reference supplies its path; otherwise the container's signed-file
        /// path, when not empty; else null.
        /// </summary>
        public string getFileReference() {
            if (externalFileReferences != null && externalFileReferences.Count == 1) return externalFileReferences[0].filePath;
            if (!Org.Melrotor.MisaTo.API_verificacion.Common.Utilities.isEmpty(reference.reference.fileSignedPath)) return reference.reference.fileSignedPath;
            return null;
        }

        public bool hasPossibleFileReference() {
            return externalFileReferences.Count > 0;
        }

        public List<FileDigestReference> getExternalFileReferences() {
            return externalFileReferences;
        }

        /// <summary>
        /// Returns the signature container.
        /// </summary>
        /// <returns>Signature container this signature belongs to.</returns>
        public firmaContenedor getReference() {
            return reference.reference;
        }

        /// <summary>
        /// No TstInfo object is kept for XML signatures, so this and the global CMS digest getters
        /// return null.
        /// </summary>
        public TstInfo getTinfo() {
            return null;
        }

        /// <summary>
        /// Reports the data match of the first signer; false when Process did not add one.
        /// </summary>
        public bool getGlobalMatch() {
            var sgs=getSigners();
            if (sgs == null) return false;
            if (sgs.Count ==0) return false;
            return this.getSigners()[0].getMatch().matchData;
        }

        public BaseDigest getGlobalCmsDigest() {
            return null;
        }

        public BaseDigest getGlobalCmsDigestCMP() {
            return null;
        }

        /// <summary>
        /// Returns the field's own list, not a copy.
        /// </summary>
        public List<X509Certificate> getAllInternalX509Recursive() {
            return this.certificates;
        }

        /// <summary>
        /// Only valid when a signing time was read; the cast throws when it is null.
        /// </summary>
        public DateTime getTinfoTime() {
            return (DateTime)SigninTimeDateTime;
        }

        /// <summary>
        /// Unknown, including after a failed Process, maps to null.
        /// </summary>
        public string getFormat() {
            switch (this.type) {
                case typeSignature.XmlDSig:
                    return "XmlDSig";
                case typeSignature.XAdES:
                    return "XAdES";
                case typeSignature.EcoFirma:
                    return "EcoFirma/XAdES";
                case typeSignature.AFirma:
                    return "@Firma/XAdES";
                case typeSignature.OASIS:
                    return "OASIS TS/XAdES";
                default:
                    return null;
            }
        }

        #endregion
    }
}
