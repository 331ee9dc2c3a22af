/*
 * Checks XML signature verification end to end. Sign builds a SignedXml signature over one
 * reference and can add XAdES SignedProperties. Enveloped wraps content in a root element, signs
 * it and writes the file to a temp directory. Verify runs DoSmartVerification on the file and
 * takes its single result and signer. Every test uses the same static CA, signer and TSA. Each
 * test class instance has its own directory, which Dispose deletes. Tests then alter the written
 * file or the document beside it and check the integrity, correspondence, timestamp and format
 * results.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.API_verificacion.XAdES;
using Security.Tests.Verification;
using Xunit;
using Estado = Org.Melrotor.MisaTo.API_verificacion.Common.DatosVerificacion.Estado;

namespace Security.Tests.XAdES
{
    /// <summary>
    /// XML signatures made with the framework's SignedXml (plus the XAdES qualifying properties),
    /// verified through Verification.DoSmartVerification.
    /// </summary>
    public class XAdESVerificationTests : IDisposable
    {
        const string DS = SignedXml.XmlDsigNamespaceUrl, XADES = "http://uri.etsi.org/01903/v1.3.2#";
        const string SHA256 = "http://www.w3.org/2001/04/xmlenc#sha256";
        static readonly SampleFiles pki = new SampleFiles();
        /// <summary>
        /// A fixed UTC time lets the test compare the time read back exactly.
        /// </summary>
        static readonly DateTime signingTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        /// <summary>
        /// xUnit makes a new instance for each test, so each test writes into its own directory.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xades-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// SignedXml finds the SignedProperties, not yet in the document, through this lookup.
        /// </summary>
        class XadesSignedXml : SignedXml
        {
            public XmlElement props;
            public XadesSignedXml(XmlDocument d) : base(d) { }
            public override XmlElement GetIdElement(XmlDocument d, string id)
            {
                // Only an Id equal to the pending SignedProperties' Id is diverted. Any other Id
                // falls back to the normal document lookup.
                return props != null && props.GetAttribute("Id") == id ? props : base.GetIdElement(d, id);
            }
        }

        static XmlElement Add(XmlNode parent, string ns, string name)
        {
            // The prefix follows the namespace: ds for XML-DSig, xades for everything else.
            XmlElement e = parent.OwnerDocument.CreateElement(ns == DS ? "ds" : "xades", name, ns);
            parent.AppendChild(e);
            return e;
        }

        /// <summary>
        /// Signs reference (enveloped when its URI is ""); with xades, SignedProperties with
        /// SigningTime and SigningCertificate are signed too, under a SignedProperties reference.
        /// </summary>
        static XmlElement Sign(XmlDocument doc, Reference reference, bool xades)
        {
            XadesSignedXml sx = new XadesSignedXml(doc);
            // The cast assumes SignerKey is an RSA CRT private key, which holds for the RSA keys
            // SampleFiles generates.
            sx.SigningKey = DotNetUtilities.ToRSA((RsaPrivateCrtKeyParameters)pki.SignerKey);
            // The Id "Sig" is what the QualifyingProperties Target "#Sig" points at.
            sx.Signature.Id = "Sig";
            sx.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
            reference.DigestMethod = SHA256;
            // An empty URI signs the whole document that will contain the signature. The enveloped
            // transform removes the Signature element before digesting, otherwise adding the
            // signature would change the digested data.
            if (reference.Uri == "") reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            sx.AddReference(reference);
            KeyInfoX509Data x509 = new KeyInfoX509Data(new X509Certificate2(pki.Signer.GetEncoded()));
            if (xades)
            {
                // qp is created in doc but never appended to it. It reaches the output only as the
                // content of the signature's Object.
                XmlElement qp = doc.CreateElement("xades", "QualifyingProperties", XADES);
                qp.SetAttribute("Target", "#Sig");
                XmlElement sp = Add(qp, XADES, "SignedProperties");
                sp.SetAttribute("Id", "SP");
                XmlElement ssp = Add(sp, XADES, "SignedSignatureProperties");
                Add(ssp, XADES, "SigningTime").InnerText = XmlConvert.ToString(signingTime, XmlDateTimeSerializationMode.Utc);
                XmlElement cd = Add(Add(Add(ssp, XADES, "SigningCertificate"), XADES, "Cert"), XADES, "CertDigest");
                Add(cd, DS, "DigestMethod").SetAttribute("Algorithm", SHA256);
                Add(cd, DS, "DigestValue").InnerText = Convert.ToBase64String(DigestUtilities.CalculateDigest("SHA256", pki.Signer.GetEncoded()));
                sx.props = sp;
                // SelectNodes(".") gives a node list holding just qp, which DataObject.Data takes.
                sx.AddObject(new DataObject { Data = qp.SelectNodes(".") });
                Reference r2 = new Reference("#SP") { DigestMethod = SHA256, Type = "http://uri.etsi.org/01903#SignedProperties" };
                // Exclusive C14N gives the same octets before and after the properties are placed.
                r2.AddTransform(new XmlDsigExcC14NTransform());
                sx.AddReference(r2);
                // With several certificates the signer is the one SigningCertificate names.
                x509.AddCertificate(new X509Certificate2(pki.Ca.GetEncoded()));
            }
            sx.KeyInfo.AddClause(x509);
            sx.ComputeSignature();
            return sx.GetXml();
        }

        string Enveloped(string rootName, string content, string uri)
        {
            // Whitespace is kept, so the file written and read back gives the same bytes to
            // digest.
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<" + rootName + ">" + content + "</" + rootName + ">");
            // ImportNode copies the signature into doc whatever document the returned element
            // belongs to, and it is appended as the root's last child.
            doc.DocumentElement.AppendChild(doc.ImportNode(Sign(doc, new Reference(uri), true), true));
            // The file is named after the root element, so a second call with the same root in one
            // test overwrites the first file.
            string path = Path.Combine(dir, rootName + ".xml");
            File.WriteAllText(path, doc.OuterXml);
            return path;
        }

        static DatosVerificacion Verify(string path, out XAdESSigner signer)
        {
            // Single requires exactly one signature result for the file.
            DatosVerificacion d = new Org.Melrotor.MisaTo.API_verificacion.Verification().DoSmartVerification(path).fileResults[path].data.Single();
            signer = (XAdESSigner)d.elfirmante;
            return d;
        }

        [Fact]
        public void EnvelopedXadesBes_VerifiesWithSignerTimeAndChain()
        {
            XAdESSigner s;
            DatosVerificacion d = Verify(Enveloped("doc", "<data>hola</data>", ""), out s);
            Assert.Equal("XAdES", d.textFormat);
            Assert.Equal(Estado.correcto, d.gradoIntegridad.estado);
            Assert.Equal(Estado.correcto, d.gradoCorrespondencia.estado);
            Assert.Equal("Firmante Prueba", d.textName);
            Assert.Equal(signingTime, s.getSigningTime().Value.ToUniversalTime());
            // The chain runs from the signer to the CA, both in SampleFiles' BouncyCastle form.
            Assert.Equal(new[] { pki.Signer, pki.Ca }, s.getMGCert().GetSimpleChain());
        }

        [Fact]
        public void ChangedSignedContentOrSignedInfo_FailIntegrity()
        {
            string path = Enveloped("doc", "<data>hola</data>", "");
            string xml = File.ReadAllText(path);
            XAdESSigner s;

            // Changing the signed text breaks the enveloped reference digest, so matchData is
            // false and integrity is invalid.
            File.WriteAllText(path, xml.Replace("hola", "hOla"));
            DatosVerificacion d = Verify(path, out s);
            Assert.Equal(Estado.invalido, d.gradoIntegridad.estado);
            Assert.False(s.getMatch().matchData);

            // Every reference still matches, but SignedInfo no longer matches the SignatureValue.
            File.WriteAllText(path, xml.Replace("01903#SignedProperties", "01903#SignedPropertie"));
            d = Verify(path, out s);
            // signatureCoincidence stays Unset when SignedInfo no longer matches the
            // SignatureValue.
            Assert.Equal(XAdESMatch.state.Unset, s.getXmlMatch().signatureCoincidence);
            Assert.Equal(Estado.invalido, d.gradoIntegridad.estado);
        }

        [Fact]
        public void DetachedSignature_MatchesTheFileBesideIt()
        {
            string docPath = Path.Combine(dir, "doc.txt");
            File.WriteAllText(docPath, "contenido firmado");
            // The reference digests the file's bytes from a stream but records the relative URI
            // doc.txt. The verifier has to find that file beside the .xsig. xades is false, so the
            // format is plain XmlDSig.
            XmlElement sig = Sign(new XmlDocument(), new Reference(new MemoryStream(File.ReadAllBytes(docPath))) { Uri = "doc.txt" }, false);
            string path = docPath + ".xsig";
            File.WriteAllText(path, sig.OuterXml);

            XAdESSigner s;
            DatosVerificacion d = Verify(path, out s);
            Assert.Equal("XmlDSig", d.textFormat);
            Assert.Equal(Estado.correcto, d.gradoCorrespondencia.estado);
            Assert.Equal(docPath, d.nameOfFile);

            // Changing the file beside the signature after signing must make the reference digest
            // stop matching.
            File.WriteAllText(docPath, "contenido cambiado");
            Verify(path, out s);
            Assert.False(s.getMatch().matchData);
        }

        [Fact]
        public void XadesT_SignatureTimeStampIsChecked()
        {
            // true timestamps the canonical SignatureValue element alone, and false timestamps the
            // whole canonical document. globalMatch must be true only in the first case.
            foreach (bool overSignatureValue in new[] { true, false })
            {
                string path = Enveloped("doc", "<data>hola</data>", "");
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                doc.Load(path);
                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("ds", DS);
                ns.AddNamespace("xades", XADES);
                XmlDocument stamped = new XmlDocument { PreserveWhitespace = true };
                // Loading SignatureValue into its own document makes the C14N output cover that
                // element alone, with its ds namespace declaration.
                stamped.LoadXml(doc.SelectSingleNode("//ds:SignatureValue", ns).OuterXml);
                XmlDsigC14NTransform c14n = new XmlDsigC14NTransform();
                c14n.LoadInput(overSignatureValue ? stamped : doc);
                byte[] token = pki.Stamp(((MemoryStream)c14n.GetOutput(typeof(Stream))).ToArray()).TimeStampToken.GetEncoded();

                // UnsignedProperties are added after signing and are not covered by the signature,
                // so integrity must still be correct.
                XmlNode sts = Add(Add(Add(doc.SelectSingleNode("//xades:QualifyingProperties", ns), XADES, "UnsignedProperties"),
                    XADES, "UnsignedSignatureProperties"), XADES, "SignatureTimeStamp");
                // This names inclusive C14N, the same algorithm XmlDsigC14NTransform applied to
                // produce the stamped octets.
                Add(sts, DS, "CanonicalizationMethod").SetAttribute("Algorithm", "http://www.w3.org/TR/2001/REC-xml-c14n-20010315");
                Add(sts, XADES, "EncapsulatedTimeStamp").InnerText = Convert.ToBase64String(token);
                File.WriteAllText(path, doc.OuterXml);

                XAdESSigner s;
                DatosVerificacion d = Verify(path, out s);
                Assert.Equal(overSignatureValue, s.ts.globalMatch);
                // The Sello time entry must come from the stamp, with the TSA's CN as signer.
                Assert.Equal("TSA Prueba", d.dic_tiempo[DatosVerificacion.origenTime.Sello].textoFirmante);
                Assert.Equal(Estado.correcto, d.gradoIntegridad.estado);
            }
        }

        [Fact]
        public void AFirmaEnvelope_IsRecognised()
        {
            // The AFIRMA root holds a CONTENT element whose Id is the reference target
            // "#CONTENT-1". Its text is "hola" in Base64, and the verifier is expected to decode
            // it back, with the MIME type given on the element.
            string content = "<CONTENT Id=\"CONTENT-1\" MimeType=\"text/plain\">" + Convert.ToBase64String(Encoding.ASCII.GetBytes("hola")) + "</CONTENT>";
            XAdESSigner s;
            DatosVerificacion d = Verify(Enveloped("AFIRMA", content, "#CONTENT-1"), out s);
            Assert.Equal("@Firma/XAdES", d.textFormat);
            Assert.True(s.getMatch().matchData);
            Assert.Equal(Estado.correcto, d.gradoIntegridad.estado);
            ObjSigned signed = ((SignatureObject)s.getICms()).getSignedObjects().Single();
            Assert.Equal("hola", Encoding.ASCII.GetString(signed.getData()));
            Assert.Equal("text/plain", signed.getMimeType());
        }
    }
}
