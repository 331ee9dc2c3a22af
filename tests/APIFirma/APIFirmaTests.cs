/*
 * Builds a throwaway PKI and drives the signing library end to end against it, then checks each
 * output with the library's own verifier. FirmaPki is shared by the class through the xUnit class
 * fixture. It creates a CA in the user's Root store, a signer whose CRL comes from a local
 * HttpListener and whose RSA key is persisted in a CSP container, and a local TSA set as the
 * library's only listed server. Each test gets a SignConfig from Config, which first selects the
 * signer again from the store, writes input into a per-instance temp folder, runs DoSign, and
 * reads back the CSV log and the named output. ERROR notifications collect in a list that the
 * tests assert on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.Melrotor.MisaTo.API_Firma;
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using Security.Tests.PKCS11;
using Tsa;
using Xunit;
using BcCert = Org.BouncyCastle.X509.X509Certificate;
using Lang = Org.Melrotor.MisaTo.API_Firma.Lang;
using Estado = Org.Melrotor.MisaTo.API_verificacion.Common.DatosVerificacion.Estado;
using Verifier = Org.Melrotor.MisaTo.API_verificacion.Verification;

namespace Security.Tests.APIFirma
{
    /// <summary>
    /// A CA of its own (trusted in the user's root store while the tests run) with its CRL on
    /// 127.0.0.1, a signer in Mono's CurrentUser\MY store with its key where Mono's store looks
    /// for it (the key container named by the hex SHA-256 of the to-be-signed certificate, as
    /// `certmgr -importKey` puts it), and the stand-in TSA, certified by that CA, in the TSA settings.
    /// </summary>
    public class FirmaPki : IDisposable
    {
        /// <summary>
        /// Public so the tests can compare the signer's thumbprint and take it out of, or put it
        /// back into, the MY store.
        /// </summary>
        public readonly X509Certificate2 ca, signer;
        readonly TsaServer tsa;
        readonly CspParameters keyContainer;
        readonly HttpListener http = new HttpListener();
        /// <summary>
        /// Static counter for serial numbers, seeded from the clock; Issue increments it
        /// atomically, so every certificate issued in the process gets a different serial.
        /// </summary>
        static long serial = DateTime.UtcNow.Ticks;

        public FirmaPki()
        {
            RsaKeyPairGenerator g = new RsaKeyPairGenerator();
            // A single generator with 1024-bit keys supplies the CA, TSA and signer key pairs.
            g.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair caKey = g.GenerateKeyPair(), key, tsaKey = g.GenerateKeyPair();
            // Mono's store drops a private key one of whose parameters starts with a zero byte (its PKCS#8 is then not DER): take a key without.
            RSAParameters keyParams;
            // ToRSAParameters gives the big-endian bytes of each parameter, so b[0] is the leading
            // byte; any zero there makes the loop generate another key pair.
            do keyParams = DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)(key = g.GenerateKeyPair()).Private);
            while (new[] { keyParams.D, keyParams.P, keyParams.Q, keyParams.DP, keyParams.DQ, keyParams.InverseQ }.Any(b => b[0] == 0));
            // A fresh GUID in the CA name keeps this fixture's CA apart from any other in the Root
            // store, and the CRL issuer set below matches only it.
            string caName = "CN=Firma Test CA " + Guid.NewGuid().ToString("N");
            // The port is picked before the signer is issued because its URL goes into the
            // signer's CRL distribution point.
            int crlPort = TsaServer.FreePort();
            BcCert cert = Issue("CN=Juan Prueba,O=Pruebas", caName, caKey, key.Public, x =>
                x.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { new DistributionPoint(new DistributionPointName(
                    new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, "http://127.0.0.1:" + crlPort + "/ca.crl"))), null, null) })));
            // An empty CRL with no revoked entries, signed by the CA, valid from five minutes ago
            // until a day ahead, so the signer checks as not revoked.
            X509V2CrlGenerator crl = new X509V2CrlGenerator();
            crl.SetIssuerDN(new X509Name(caName));
            crl.SetThisUpdate(DateTime.UtcNow.AddMinutes(-5));
            crl.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            byte[] crlBytes = crl.Generate(new Asn1SignatureFactory("SHA256WithRSA", caKey.Private)).GetEncoded();
            http.Prefixes.Add("http://127.0.0.1:" + crlPort + "/");
            http.Start();
            // Answers every request with the same CRL bytes, whatever the path. The loop ends when
            // GetContext throws, as it does once Dispose closes the listener, and the catch
            // swallows that.
            new Thread(() => {
                try {
                    while (true) {
                        HttpListenerContext c = http.GetContext();
                        c.Response.OutputStream.Write(crlBytes, 0, crlBytes.Length);
                        c.Response.Close();
                    }
                } catch (Exception) { }
            }) { IsBackground = true }.Start();

            // Self-signed (subject and issuer are both caName, signed with its own key), with a
            // critical CA=true basic constraint; adding it to Root makes chains through it count
            // as trusted.
            ca = new X509Certificate2(Issue(caName, caName, caKey, caKey.Public, x =>
                x.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true))).GetEncoded());
            Store(StoreName.Root.ToString(), s => s.Add(ca));
            // BitConverter.ToString gives uppercase pairs joined by hyphens, e.g. bytes 0A 1B →
            // "0A-1B" → "0A1B", the 64-character container name the summary describes.
            keyContainer = new CspParameters { KeyContainerName = BitConverter.ToString(DigestUtilities.CalculateDigest("SHA256", cert.GetTbsCertificate())).Replace("-", "") };
            RSACryptoServiceProvider csp = new RSACryptoServiceProvider(keyContainer);
            csp.ImportParameters(keyParams);
            // Keeps the key in the container after this provider goes; Dispose sets it back to
            // false and clears it to delete the key.
            csp.PersistKeyInCsp = true;
            signer = new X509Certificate2(cert.GetEncoded());
            // The store name the signing code opens ("MY"; Mono's store folders are case-sensitive).
            Store("MY", s => s.Add(signer));

            // The TSA certificate chains to the same CA and carries a critical extended key usage
            // of time stamping only.
            tsa = new TsaServer(TsaServer.FreePort(), tsaKey.Private, new[] { Issue("CN=TSA Prueba", caName, caKey, tsaKey.Public, x =>
                x.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPTimeStamping))) });
            tsa.Start();
            // The one-entry list goes through MySerialize and back through ObtainDictionaryTSA to
            // fill ListaServidores; TsaActive is cleared afterwards, and Config later reads it as
            // the timestamp server.
            TSAServerData.ListaServidores = TSAServerData.ObtainDictionaryTSA(TSAServerData.MySerialize(new List<TSAServerData> {
                new TSAServerData("TSA de prueba", tsa.Url, "", "", false, false, true, null, "SHA256", false, true) }));
            TSAServerData.TsaActive = null;
        }

        /// <summary>
        /// Opens the CurrentUser store read-write, runs the action and disposes the store; the name
        /// is a string so "MY" can be passed as written.
        /// </summary>
        public static void Store(string name, Action<X509Store> act)
        {
            using (X509Store s = new X509Store(name, StoreLocation.CurrentUser))
            {
                s.Open(OpenFlags.ReadWrite);
                act(s);
            }
        }

        /// <summary>
        /// Valid from a day back for thirty days and signed SHA256withRSA with the CA key; the
        /// callback adds extensions before signing. For the CA itself, dn equals issuer and pub is
        /// the CA's own key.
        /// </summary>
        static BcCert Issue(string dn, string issuer, AsymmetricCipherKeyPair caKey, AsymmetricKeyParameter pub, Action<X509V3CertificateGenerator> ext)
        {
            X509V3CertificateGenerator g = new X509V3CertificateGenerator();
            g.SetSerialNumber(BigInteger.ValueOf(Interlocked.Increment(ref serial)));
            g.SetIssuerDN(new X509Name(issuer));
            g.SetSubjectDN(new X509Name(dn));
            g.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            g.SetNotAfter(DateTime.UtcNow.AddDays(30));
            g.SetPublicKey(pub);
            ext(g);
            return g.Generate(new Asn1SignatureFactory("SHA256WithRSA", caKey.Private));
        }

        /// <summary>
        /// Stops both servers, then takes both certificates out of the stores, then deletes the
        /// persisted key through a new provider on the same container.
        /// </summary>
        public void Dispose()
        {
            tsa.Stop();
            http.Close();
            Store("MY", s => s.Remove(signer));
            Store(StoreName.Root.ToString(), s => s.Remove(ca));
            new RSACryptoServiceProvider(keyContainer) { PersistKeyInCsp = false }.Clear();
        }
    }

    /// <summary>
    /// Run alone: the tests change the user's certificate stores and load SoftHSM2 with a
    /// configuration of their own.
    /// </summary>
    [CollectionDefinition("Firma", DisableParallelization = true)]
    public class FirmaCollection
    {
    }

    [Collection("Firma")]
    public class APIFirmaTests : IClassFixture<FirmaPki>, IDisposable
    {
        readonly FirmaPki pki;
        /// <summary>
        /// xUnit makes a new instance per test, so each test writes into its own folder, which
        /// Dispose deletes.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "firma-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled by the notifyCallback set in Config; Sign requires it empty, and the refusal
        /// tests compare its exact content.
        /// </summary>
        readonly List<string> errors = new List<string>();

        public APIFirmaTests(FirmaPki pki)
        {
            this.pki = pki;
            Directory.CreateDirectory(dir);
            // The visible stamp writes the date in the user's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// As the signing program does: the certificate remembered from an earlier session is
        /// selected again from the store (or the token), then one DoSign per file.
        /// </summary>
        SignConfig Config(ModoDeSalida.modeExpressionValues mode, OperationType type, PKCS11Control control = null, StoreManager.preloadInfo info = null)
        {
            // Starts from getDefaultInstance and overwrites the output folder, log, mode, type and
            // timestamp server for each test.
            SignConfig sc = SignConfig.getDefaultInstance();
            StoreManager store = new StoreManager(control);
            // Selection must return OK; without an info it is the fixture signer, and the token
            // test passes the token certificate instead.
            Assert.Equal(StoreManager.SelResult.OK, store.selCert(null, info ?? StoreManager.preloadInfo.GetInstanceFromCertKey(new CertWithKey(pki.signer)), true));
            sc.certConfig.mgr = store.mgr;
            sc.type = type;
            sc.usePDFIfAvailable = true;
            sc.try_XMLFacturaE = true;
            sc.genericConfig.PathCarpetaSalida = dir;
            sc.genericConfig.PathRegistroSalida = Path.Combine(dir, "registro.csv");
            sc.genericConfig.modoDeSalida.modeExpression = mode;
            // Fixes the transaction id, date and time that the log line and the CUSTODY folder
            // name are read back against.
            sc.genericConfig.modoDeSalida.initializeTrans(null);
            sc.timeStampConfig.server = TSAServerData.TsaActive;
            // Only ERROR notifications are kept, as their detail text.
            sc.notifyCallback = (path, st, detail) => { if (st == status.ERROR) errors.Add(detail); };
            return sc;
        }

        string Sign(SignConfig sc, string input, PKCS11Control control = null)
        {
            Sign sign = new Sign();
            sign.SetOperations(control);
            sign.DoSign(sc, new DataToSign(input));
            // The log is closed before the CSV is read, so the line of this run is there; its last
            // line must then end in ";OK".
            sign.CloseLog();
            Assert.Empty(errors);
            string line = File.ReadAllLines(Path.Combine(dir, "registro.csv")).Last();
            Assert.EndsWith(";OK", line);
            return line;
        }

        string Write(string name, string text)
        {
            string p = Path.Combine(dir, name);
            File.WriteAllText(p, text);
            return p;
        }

        /// <summary>
        /// Two pages, so the all-pages mark can be checked on page 2; with a user password the file
        /// gets 128-bit standard encryption with a fixed owner password and printing allowed.
        /// </summary>
        string Pdf(string name, string userPassword = null)
        {
            string p = Path.Combine(dir, name);
            iTextSharp.text.Document d = new iTextSharp.text.Document();
            PdfWriter w = PdfWriter.GetInstance(d, new FileStream(p, FileMode.Create));
            if (userPassword != null)
            {
                w.SetEncryption(Encoding.ASCII.GetBytes(userPassword), Encoding.ASCII.GetBytes("owner"), PdfWriter.AllowPrinting, PdfWriter.STANDARD_ENCRYPTION_128);
            }
            d.Open();
            d.Add(new iTextSharp.text.Paragraph("Documento de prueba"));
            d.NewPage();
            d.Add(new iTextSharp.text.Paragraph("2"));
            d.Close();
            return p;
        }

        /// <summary>
        /// 001's verification of the output: each signature whole, matching its data and from a
        /// trusted signer, in the expected format.
        /// </summary>
        static void Verified(string file, string format, int signatures = 1)
        {
            // The result is keyed by the file path, with one DatosVerificacion per signature
            // found.
            List<DatosVerificacion> data = new Verifier().DoSmartVerification(file).fileResults[file].data;
            Assert.Equal(signatures, data.Count);
            foreach (DatosVerificacion d in data)
            {
                Assert.Equal(format, d.textFormat);
                Assert.True(Estado.correcto == d.gradoIntegridad.estado, d.gradoIntegridad.textLong);
                // A PDF signature followed by a later revision (another signature, the LTV data)
                // covers only part of the file.
                Assert.True(Estado.invalido != d.gradoCorrespondencia.estado, d.gradoCorrespondencia.textLong);
                Assert.True(Estado.correcto == d.gradoConfianza.estado, d.gradoConfianza.textLong);
            }
        }

        string Named(string name)
        {
            // Fills {f} and {t} with the library's localized words, e.g. "doc_{f}.txt.p7b" becomes
            // doc_, the "signed" word, then .txt.p7b, inside dir.
            return Path.Combine(dir, name.Replace("{f}", Lang.getString("signed")).Replace("{t}", Lang.getString("timestamped")));
        }

        [Fact]
        public void DetachedCadesBesNamedByTheOutputModeWithItsLogLine()
        {
            SignConfig sc = Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature);
            string[] line = Sign(sc, Write("doc.txt", "Datos de prueba")).Split(';');
            Verified(Named("doc_{f}.txt.p7b"), "CAdES-BES");
            // Field 0 is skipped; fields 1 to 3 are the transaction id, the input path and
            // "PKCS7".
            Assert.Equal(new[] { sc.genericConfig.modoDeSalida.idTrans, Path.Combine(dir, "doc.txt"), "PKCS7" }, line.Skip(1).Take(3));
            Assert.Equal(64, line[4].Length);
            // Skip(5) must leave exactly three fields, so the line has eight: subject, thumbprint,
            // OK.
            Assert.Equal(new[] { "CN=Juan Prueba,O=Pruebas", pki.signer.Thumbprint, "OK" }, line.Skip(5));
        }

        [Fact]
        public void CadesTCarriesATimestampOfTheConfiguredTsa()
        {
            SignConfig sc = Config(ModoDeSalida.modeExpressionValues.AUTHEN, OperationType.Signature);
            sc.timeStampConfig.useTS = true;
            Sign(sc, Write("doc.txt", "Datos de prueba"));
            // In AUTHEN mode the name carries the signed_by word and the signer's CN with its
            // space turned into an underscore.
            Verified(Named("doc_" + Lang.getString("signed_by") + "_Juan_Prueba.txt.p7b"), "CAdES-T");
        }

        const string Factura = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<fe:Facturae xmlns:fe=\"http://www.facturae.gob.es/formato/Versiones/Facturaev3_2_2.xml\">"
            + "<FileHeader><SchemaVersion>3.2.2</SchemaVersion></FileHeader></fe:Facturae>";

        [Theory]
        [InlineData("doc.txt", "Datos de prueba", "doc_{f}.txt.p7b")]
        [InlineData("factura.xml", Factura, "factura_{f}.xsig")]
        public void WithoutTheTsaAndCancelIfBadTimeStampNothingIsLeft(string input, string text, string output)
        {
            SignConfig sc = Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature);
            sc.timeStampConfig.useTS = true;
            sc.timeStampConfig.cancelIfBadTimeStamp = true;
            // Nothing listens on a port that was just found free, so the timestamp request fails;
            // the two data rows cover the CMS and the XAdES output.
            sc.timeStampConfig.server = new TSAServerData("Caida", "http://127.0.0.1:" + TsaServer.FreePort() + "/tsa", "", "", false, false, true, null, "SHA256", false, true);
            // Sign is not used because it requires no errors; exactly one error and no output file
            // are expected instead.
            Sign sign = new Sign();
            sign.DoSign(sc, new DataToSign(Write(input, text)));
            Assert.Single(errors);
            Assert.False(File.Exists(Named(output)));
        }

        [Fact]
        public void Pkcs7WithoutSignedAttributesSignsTheDigestItself()
        {
            SignConfig sc = Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature);
            // Plain PKCS7 is reported by the verifier as "PKCS7" instead of CAdES-BES.
            sc.cmstype = CMSType.PKCS7;
            Sign(sc, Write("doc.txt", "Datos de prueba"));
            Verified(Named("doc_{f}.txt.p7b"), "PKCS7");
        }

        [Fact]
        public void AttachedCmsHoldsTheData()
        {
            SignConfig sc = Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature);
            sc.attachSignature = true;
            Sign(sc, Write("doc.txt", "Datos de prueba"));
            string p7b = Named("doc_{f}.txt.p7b");
            Verified(p7b, "CAdES-BES");
            // Parsed without detached content, CmsSignedData exposes the encapsulated data, which
            // must equal the UTF-8 input.
            Assert.Equal("Datos de prueba", Encoding.UTF8.GetString((byte[])new Org.BouncyCastle.Cms.CmsSignedData(File.ReadAllBytes(p7b)).SignedContent.GetContent()));
        }

        [Fact]
        public void PadesWithImageAndTextStampThenASecondSignature()
        {
            SignConfig sc = Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature);
            sc.pdfConfig.showStampSign = true;
            sc.pdfConfig.reason = "Conforme";
            sc.pdfConfig.location = "Madrid";
            sc.pdfConfig.allPagesMark = true;
            sc.pdfConfig.imagePath = Path.Combine(dir, "sello.png");
            // A blank 60×20 PNG is enough for the image stamp.
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(60, 20))
            {
                b.Save(sc.pdfConfig.imagePath, System.Drawing.Imaging.ImageFormat.Png);
            }
            Sign(sc, Pdf("doc.pdf"));
            string once = Named("doc_{f}.pdf");
            PdfReader r = new PdfReader(once);
            // The first annotation on page 1 must have an appearance dictionary, and page 2 must
            // carry an XObject resource from allPagesMark.
            PdfDictionary widget = r.GetPageN(1).GetAsArray(PdfName.Annots).GetAsDict(0);
            Assert.NotNull(widget.GetAsDict(PdfName.Ap));
            Assert.NotNull(r.GetPageN(2).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject));
            r.Close();

            // The second pass signs the already signed output, so the name gains a second signed
            // word and the verifier must find two signatures.
            sc.pdfConfig.Position = PdfConfig.sigPosition.SIDE_LEFT;
            sc.pdfConfig.imagePath = null;
            sc.pdfConfig.allPagesMark = false;
            Sign(sc, once);
            Verified(Named("doc_{f}_{f}.pdf"), "PDF", 2);
        }

        [Fact]
        public void PadesLtvAddsTheRevocationDataInADss()
        {
            SignConfig sc = Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature);
            sc.pdfConfig.Type = PdfConfig.PAdESType.LTV;
            Sign(sc, Pdf("doc.pdf"));
            string signedPdf = Named("doc_{f}.pdf");
            Verified(signedPdf, "PDF");
            PdfDictionary dss = new PdfReader(signedPdf).Catalog.GetAsDict(new PdfName("DSS"));
            // The DSS must hold exactly one CRL, matching the single distribution point the
            // fixture puts in the signer certificate.
            Assert.Equal(1, dss.GetAsArray(new PdfName("CRLs")).Size);
        }

        [Fact]
        public void PdfDocumentTimestamp()
        {
            // A TimeStamp operation on a PDF yields a document timestamp, named with the
            // timestamped word and verified as PDF.
            Sign(Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.TimeStamp), Pdf("doc.pdf"));
            Verified(Named("doc_{t}.pdf"), "PDF");
        }

        [Fact]
        public void FacturaeIsSignedAsXadesEpesOnceOnly()
        {
            SignConfig sc = Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature);
            Sign(sc, Write("factura.xml", Factura));
            string xsig = Named("factura_{f}.xsig");
            Verified(xsig, "XAdES");

            // Signing the XAdES output again must fail with exactly the localized "already signed"
            // message; errors was still empty after the first Sign.
            new Sign().DoSign(Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature), new DataToSign(xsig));
            Assert.Equal(new[] { Lang.getString("XML document already signed.") }, errors);
        }

        [Fact]
        public void DetachedTimestampInTheCustodyFolder()
        {
            SignConfig sc = Config(ModoDeSalida.modeExpressionValues.CUSTODY, OperationType.TimeStamp);
            Sign(sc, Write("doc.txt", "Datos de prueba"));
            ModoDeSalida ms = sc.genericConfig.modoDeSalida;
            // In CUSTODY mode the output goes into a folder named date_time_id, and its name
            // includes the TSA name with spaces as underscores; Substring strips dir and its
            // separator to get the bare file name from Named.
            string tsr = Path.Combine(dir, ms.dateTrans + "_" + ms.timeTrans + "_" + ms.idTrans, Named("doc_{t}_TSA_de_prueba.txt.tsr").Substring(dir.Length + 1));
            Verified(tsr, "TimeStamp");
        }

        [Fact]
        public void PasswordProtectedPdfWithoutItsPasswordIsRefused()
        {
            SignConfig sc = Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature);
            // Without the user password the PDF cannot be opened: exactly one error with the
            // localized password message, and no output.
            new Sign().DoSign(sc, new DataToSign(Pdf("doc.pdf", "secreto")));
            Assert.Equal(new[] { Lang.getString("Invalid PDF password.") }, errors);
            Assert.False(File.Exists(Named("doc_{f}.pdf")));
        }

        [Fact]
        public void CadesWithTheTokenKey()
        {
            using (SoftHsmToken token = new SoftHsmToken())
            {
                PKCS11Control control = new PKCS11Control(false);
                control.LoadConfigModules(new List<PKCS11Library> { new PKCS11Library { Nombre = "SoftHSM", Ruta = token.lib } });
                // Returns the PIN only to a PIN request from the token whose ASCII serial,
                // trimmed, matches this token's; null otherwise.
                control.operations.SetPinDelegate((t, op, st) =>
                    st == PKCS11Operations.PinStatus.REQUEST_PIN && Encoding.ASCII.GetString(t.idCard.serial).Trim() == token.serial ? SoftHsmToken.Pin : null);
                X509Certificate2 tokenCert = new X509Certificate2(token.cert);
                // The token certificate goes into Root so the verifier's trust check passes;
                // finally removes it again.
                FirmaPki.Store(StoreName.Root.ToString(), s => s.Add(tokenCert));
                try
                {
                    // A certificate with no key, so selection has to find the key through the
                    // PKCS#11 control.
                    StoreManager.preloadInfo info = StoreManager.preloadInfo.GetInstanceFromCertKey(new CertWithKey(token.cert, null));
                    Sign(Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature, control, info), Write("doc.txt", "Datos de prueba"), control);
                    Verified(Named("doc_{f}.txt.p7b"), "CAdES-BES");
                    // openssl cross-checks the detached CMS against the original content and
                    // cert.pem.
                    token.Run("openssl cms -verify -binary -inform DER -in " + Named("doc_{f}.txt.p7b") + " -content " + Path.Combine(dir, "doc.txt") + " -CAfile cert.pem -out /dev/null");
                    Sign(Config(ModoDeSalida.modeExpressionValues.DEFAULT, OperationType.Signature, control, info), Write("factura.xml",
                        "<?xml version=\"1.0\"?><fe:Facturae xmlns:fe=\"http://www.facturae.gob.es/formato/Versiones/Facturaev3_2_2.xml\"/>"), control);
                    // xmlsec1 checks the XAdES signature made with the token key.
                    token.Run("xmlsec1 --verify --trusted-pem cert.pem " + Named("factura_{f}.xsig"));
                }
                finally
                {
                    FirmaPki.Store(StoreName.Root.ToString(), s => s.Remove(tokenCert));
                    // Unloads the token's module so later tests do not keep this configuration.
                    control.resetModules();
                }
            }
        }
    }
}
