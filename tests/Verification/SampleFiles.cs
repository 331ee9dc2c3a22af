using System;
using System.Collections;
using System.IO;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace Security.Tests.Verification
{
    /// <summary>
    /// Makes the small files the verification tests run on: a CA with a signer and a TSA
    /// certificate, CAdES signatures, signed and timestamped PDFs, RFC 3161 responses and F64
    /// packages.
    /// </summary>
    internal class SampleFiles
    {
        static readonly SecureRandom Rnd = new SecureRandom();
        static int serial = 1;

        public readonly AsymmetricKeyParameter SignerKey;
        public readonly X509Certificate Ca, Signer, Tsa;
        readonly AsymmetricKeyParameter caKey, tsaKey;

        /// <summary>
        /// ca and caKey: an existing CA to issue from (null makes a new one); signer and
        /// signerKey: an existing signer (null issues a new one).
        /// </summary>
        public SampleFiles(X509Certificate ca = null, AsymmetricKeyParameter caKey = null, X509Certificate signer = null, AsymmetricKeyParameter signerKey = null)
        {
            if (ca == null)
            {
                AsymmetricCipherKeyPair k = NewKey();
                this.caKey = k.Private;
                // A name of its own, so no other test CA in the store is taken for this one.
                Ca = Issue("CN=Verificacion Test CA " + Guid.NewGuid().ToString("N"), k.Public, true, null);
            }
            else
            {
                Ca = ca;
                this.caKey = caKey;
            }
            if (signer == null)
            {
                AsymmetricCipherKeyPair s = NewKey();
                signerKey = s.Private;
                signer = Issue("CN=Firmante Prueba", s.Public, false, null);
            }
            Signer = signer;
            SignerKey = signerKey;
            AsymmetricCipherKeyPair t = NewKey();
            tsaKey = t.Private;
            Tsa = Issue("CN=TSA Prueba", t.Public, false, KeyPurposeID.IdKPTimeStamping);
        }

        static AsymmetricCipherKeyPair NewKey()
        {
            RsaKeyPairGenerator g = new RsaKeyPairGenerator();
            g.Init(new KeyGenerationParameters(Rnd, 1024));
            return g.GenerateKeyPair();
        }

        X509Certificate Issue(string dn, AsymmetricKeyParameter pub, bool isCa, KeyPurposeID eku)
        {
            X509V3CertificateGenerator g = new X509V3CertificateGenerator();
            g.SetSerialNumber(BigInteger.ValueOf(serial++ + DateTime.UtcNow.Ticks % 100000 * 1000));
            g.SetIssuerDN(new X509Name(isCa ? dn : Ca.SubjectDN.ToString()));
            g.SetSubjectDN(new X509Name(dn));
            g.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            g.SetNotAfter(DateTime.UtcNow.AddYears(1));
            g.SetPublicKey(pub);
            g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(isCa));
            g.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(isCa ? KeyUsage.KeyCertSign | KeyUsage.CrlSign : KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            if (eku != null)
            {
                g.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(eku));
            }
            return g.Generate(new Asn1SignatureFactory("SHA256WithRSA", caKey));
        }

        IX509Store Store(params X509Certificate[] certs)
        {
            return X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(certs));
        }

        /// <summary>CAdES-BES (signingCertificateV2, SHA-256) over data, attached or detached.</summary>
        public byte[] Cades(byte[] data, bool attached)
        {
            Hashtable attrs = new Hashtable();
            EssCertIDv2 id = new EssCertIDv2(DigestUtilities.CalculateDigest("SHA256", Signer.GetEncoded()));
            attrs[PkcsObjectIdentifiers.IdAASigningCertificateV2] = new Attribute(PkcsObjectIdentifiers.IdAASigningCertificateV2,
                new DerSet(new SigningCertificateV2(new[] { id })));
            CmsSignedDataGenerator gen = new CmsSignedDataGenerator();
            gen.AddSigner(SignerKey, Signer, CmsSignedGenerator.DigestSha256, new AttributeTable(attrs), null);
            gen.AddCertificates(Store(Signer, Ca));
            return gen.Generate(new CmsProcessableByteArray(data), attached).GetEncoded();
        }

        /// <summary>An RFC 3161 response from the test TSA over the SHA-256 of data.</summary>
        public TimeStampResponse Stamp(byte[] data)
        {
            TimeStampTokenGenerator tg = new TimeStampTokenGenerator(tsaKey, Tsa, CmsSignedGenerator.DigestSha256, "1.2.3.4.1");
            tg.SetCertificates(Store(Tsa, Ca));
            TimeStampRequestGenerator rq = new TimeStampRequestGenerator();
            rq.SetCertReq(true);
            BigInteger n = BigInteger.ValueOf(serial++);
            TimeStampRequest req = rq.Generate(TspAlgorithms.Sha256, DigestUtilities.CalculateDigest("SHA256", data), n);
            return new TimeStampResponseGenerator(tg, TspAlgorithms.Allowed).Generate(req, n, DateTime.UtcNow);
        }

        /// <summary>A one-page PDF with the given text.</summary>
        public static byte[] Pdf(string text)
        {
            MemoryStream ms = new MemoryStream();
            Document doc = new Document();
            PdfWriter.GetInstance(doc, ms);
            doc.Open();
            doc.Add(new Paragraph(text));
            doc.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// Appends a signature to the PDF with the given subfilter: adbe.pkcs7.detached (a detached
        /// CMS), ETSI.RFC3161 (a document timestamp) or adbe.x509.rsa_sha1 (a bare PKCS#1 value).
        /// With corrupt, a byte of the CMS's signature value is flipped.
        /// </summary>
        public byte[] SignPdf(byte[] pdf, string subFilter, bool corrupt = false)
        {
            PdfReader reader = new PdfReader(pdf);
            MemoryStream ms = new MemoryStream();
            PdfStamper st = PdfStamper.CreateSignature(reader, ms, '\0', null, true);
            PdfSignatureAppearance sap = st.SignatureAppearance;
            PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, new PdfName(subFilter));
            dic.Date = new PdfDate(DateTime.Now);
            bool rsa = subFilter == "adbe.x509.rsa_sha1";
            if (rsa)
            {
                dic.Cert = Signer.GetEncoded();
            }
            sap.CryptoDictionary = dic;
            // A bare RSA-1024 value is an OCTET STRING of 131 bytes, written with no padding.
            int size = rsa ? 131 : 4096;
            System.util.NullValueDictionary<PdfName, int> exc = new System.util.NullValueDictionary<PdfName, int>();
            exc[PdfName.Contents] = size * 2 + 2;
            sap.PreClose(exc);
            MemoryStream range = new MemoryStream();
            byte[] buf = new byte[8192];
            int n;
            Stream rs = sap.RangeStream;
            // The range stream ends with -1, not 0.
            while ((n = rs.Read(buf, 0, buf.Length)) > 0)
            {
                range.Write(buf, 0, n);
            }
            byte[] cms;
            if (rsa)
            {
                ISigner signer = SignerUtilities.GetSigner("SHA1withRSA");
                signer.Init(true, SignerKey);
                signer.BlockUpdate(range.ToArray(), 0, (int)range.Length);
                cms = new DerOctetString(signer.GenerateSignature()).GetEncoded();
            }
            else if (subFilter == "ETSI.RFC3161")
            {
                cms = Stamp(range.ToArray()).TimeStampToken.GetEncoded();
            }
            else
            {
                cms = Cades(range.ToArray(), false);
            }
            if (corrupt)
            {
                cms[cms.Length - 20] ^= 0xff;
            }
            byte[] padded = new byte[size];
            Array.Copy(cms, padded, cms.Length);
            PdfDictionary upd = new PdfDictionary();
            upd.Put(PdfName.Contents, new PdfString(padded).SetHexWriting(true));
            sap.Close(upd);
            return ms.ToArray();
        }

        /// <summary>
        /// An F64 package: the file name, the document in Base64 and, in Base64, a detached CMS
        /// over the uppercase hex SHA-1 of the document.
        /// </summary>
        public string F64(string name, byte[] doc)
        {
            string hex = BitConverter.ToString(DigestUtilities.CalculateDigest("SHA1", doc)).Replace("-", "").ToUpper();
            byte[] cms = Cades(Encoding.ASCII.GetBytes(hex), false);
            return "<NOMFIC>" + name + "</NOMFIC>\n<FACB64>" + Convert.ToBase64String(doc) + "</FACB64>\n<FIRB64>" + Convert.ToBase64String(cms) + "</FIRB64>\n";
        }
    }
}
