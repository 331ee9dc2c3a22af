/*
 * Builds a throwaway PKI and checks how ManageCert builds chains and gets revocation data from it.
 * TestPki makes one CA key and one end-entity key shared by every leaf, starts an `openssl ocsp`
 * child process that answers from an index file, and runs a background HttpListener thread that
 * serves whatever bytes the crl field holds at the moment of each request. RevocationTests gets a
 * single TestPki for the whole class. Most tests chain a certificate against the CA in an extra
 * store and ask for revocation, then assert on the status, the server outcome and the chain flags.
 * Tests that change shared state (the CRL bytes or the user Root store) restore it in finally
 * blocks. The last test puts the built revocation attributes into a CMS signature and reads them
 * back with a new ManageCert.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Org.BouncyCastle.Asn1;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using Xunit;
using BcCert = Org.BouncyCastle.X509.X509Certificate;
using Flags = Org.Melrotor.MisaTo.NortaRio.Revocation.ManageCert._ChainFlagsEnum;

namespace Security.Tests.Revocation
{
    /// <summary>
    /// A test CA on 127.0.0.1: its end-entity certificates name an OCSP responder (Debian's
    /// `openssl ocsp`, started here) and a CRL served over HTTP by an HttpListener. Serials 2 and 4
    /// are good, 3 and 5 revoked; 4 and 5 name an OCSP port where nothing listens.
    /// </summary>
    public class TestPki : IDisposable
    {
        /// <summary>
        /// caKey signs the CA, every certificate Issue makes by default, the normal CRL, and
        /// (through ca.key) the OCSP responses. eeKey is the public key of every end-entity
        /// certificate and of the intermediate. Its private half signs the leaf in the intermediate
        /// test and the bogus CRL.
        /// </summary>
        public readonly AsymmetricCipherKeyPair caKey, eeKey;
        public readonly BcCert ca, good, revoked, goodOcspDown, revokedOcspDown;
        /// <summary>
        /// Field initializers run before the constructor body, so MakeCrl and index.txt both use
        /// this value, and OCSP and CRL report the same revocation time. It lies two hours back, so
        /// a test can set a reference time one hour before it and still be in the past.
        /// </summary>
        public readonly DateTime revokedAt = DateTime.UtcNow.AddHours(-2);
        /// <summary>
        /// deadPort is never listened on, so OCSP requests for serials 4 and 5 fail to connect and
        /// the CRL has to decide.
        /// </summary>
        public readonly int ocspPort = FreePort(), crlPort = FreePort(), deadPort = FreePort();
        /// <summary>
        /// ServeCrl reads this field on every request, so assigning new bytes changes what the next
        /// fetch returns without restarting anything.
        /// </summary>
        public byte[] crl;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "rev004-" + Guid.NewGuid().ToString("N"));
        private readonly Process ocsp;
        private readonly HttpListener http = new HttpListener();

        public TestPki()
        {
            RsaKeyPairGenerator g = new RsaKeyPairGenerator();
            g.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            caKey = g.GenerateKeyPair();
            eeKey = g.GenerateKeyPair();
            // Passing ocspAt 0 marks the CA: it gets basicConstraints and keyCertSign/cRLSign
            // instead of OCSP and CRL locations.
            ca = Issue(1, "CN=Revocation Test CA", caKey.Public, 0);
            good = Issue(2, "CN=Good", eeKey.Public, ocspPort);
            revoked = Issue(3, "CN=Revoked", eeKey.Public, ocspPort);
            goodOcspDown = Issue(4, "CN=Good OCSP down", eeKey.Public, deadPort);
            revokedOcspDown = Issue(5, "CN=Revoked OCSP down", eeKey.Public, deadPort);
            crl = MakeCrl(caKey.Private);

            // openssl reads ca.pem and ca.key from its working directory, so they must be written
            // before the process starts.
            Directory.CreateDirectory(dir);
            WritePem("ca.pem", ca);
            WritePem("ca.key", caKey.Private);
            // index.txt is tab-separated: status, expiry, revocation time (empty for V), hex
            // serial, file name, subject. Both times use the UTC yyMMddHHmmssZ form. Only serials
            // 02 and 03 are listed, because 4 and 5 never reach this responder.
            string exp = DateTime.UtcNow.AddDays(30).ToString("yyMMddHHmmss") + "Z";
            File.WriteAllText(Path.Combine(dir, "index.txt"),
                "V\t" + exp + "\t\t02\tunknown\t/CN=Good\n" +
                "R\t" + exp + "\t" + revokedAt.ToString("yyMMddHHmmss") + "Z\t03\tunknown\t/CN=Revoked\n");
            ocsp = Process.Start(new ProcessStartInfo("openssl",
                "ocsp -index index.txt -port " + ocspPort + " -rsigner ca.pem -rkey ca.key -CA ca.pem -ignore_err")
            { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Listening once it says ACCEPT: a probe connection would hang `openssl ocsp`.
            ManualResetEvent listening = new ManualResetEvent(false);
            ocsp.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("ACCEPT")) listening.Set(); };
            // stderr is redirected and read asynchronously with an empty handler, so the output is
            // drained instead of filling the pipe.
            ocsp.ErrorDataReceived += (s, e) => { };
            ocsp.BeginOutputReadLine();
            ocsp.BeginErrorReadLine();

            // Any path under this prefix reaches ServeCrl, including the /ca.crl path the
            // certificates name.
            http.Prefixes.Add("http://127.0.0.1:" + crlPort + "/");
            http.Start();
            // The thread is a background thread, so it does not keep the test process alive.
            new Thread(ServeCrl) { IsBackground = true }.Start();
            // This waits only after the HTTP side is up. If it throws, the fixture fails and so
            // does every test in the class.
            if (!listening.WaitOne(10000))
            {
                throw new Exception("openssl ocsp did not start");
            }
        }

        /// <summary>
        /// ocspAt 0 issues a CA certificate. Any other value issues an end entity whose AIA names
        /// an OCSP responder on that port and whose CRL distribution point is crlPort/ca.crl.
        /// issuer and signer default to the test CA, and passing both issues under another CA.
        /// Validity runs from one day back to 30 days ahead.
        /// </summary>
        public BcCert Issue(long serial, string subject, AsymmetricKeyParameter key, int ocspAt, string issuer = "CN=Revocation Test CA", AsymmetricKeyParameter signer = null)
        {
            X509V3CertificateGenerator gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(BigInteger.ValueOf(serial));
            gen.SetIssuerDN(new X509Name(issuer));
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddDays(30));
            gen.SetPublicKey(key);
            if (ocspAt == 0)
            {
                gen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
                gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));
            }
            else
            {
                gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
                gen.AddExtension(X509Extensions.AuthorityInfoAccess, false, new AuthorityInformationAccess(new AccessDescription(
                    AccessDescription.IdADOcsp, new GeneralName(GeneralName.UniformResourceIdentifier, "http://127.0.0.1:" + ocspAt + "/"))));
                gen.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { new DistributionPoint(
                    new DistributionPointName(new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, "http://127.0.0.1:" + crlPort + "/ca.crl"))), null, null) }));
            }
            return gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", signer ?? caKey.Private));
        }

        /// <summary>A CRL revoking serials 3 and 5, signed with the given key.</summary>
        public byte[] MakeCrl(AsymmetricKeyParameter signer)
        {
            X509V2CrlGenerator gen = new X509V2CrlGenerator();
            gen.SetIssuerDN(new X509Name("CN=Revocation Test CA"));
            gen.SetThisUpdate(DateTime.UtcNow.AddMinutes(-5));
            gen.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            // Serials 3 and 5 are listed with the same time and reason as the OCSP index, so
            // serial 4 is good and serial 5 revoked by CRL.
            gen.AddCrlEntry(BigInteger.ValueOf(3), revokedAt, CrlReason.KeyCompromise);
            gen.AddCrlEntry(BigInteger.ValueOf(5), revokedAt, CrlReason.KeyCompromise);
            return gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", signer)).GetEncoded();
        }

        /// <summary>
        /// Every request gets the same body whatever its path. crl is copied into body once, so the
        /// length and the bytes come from one array even if a test swaps the field mid-request.
        /// After Dispose closes the listener, GetContext throws, and the empty catch ends the
        /// thread.
        /// </summary>
        private void ServeCrl()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext c = http.GetContext();
                    byte[] body = crl;
                    c.Response.ContentType = "application/pkix-crl";
                    c.Response.ContentLength64 = body.Length;
                    c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private void WritePem(string name, object o)
        {
            using (StreamWriter w = new StreamWriter(Path.Combine(dir, name)))
            {
                new PemWriter(w).WriteObject(o);
            }
        }

        /// <summary>
        /// Binding port 0 lets the OS pick a free loopback port, which is released at once so
        /// openssl, HttpListener or nothing can take it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill is wrapped because the process may already have exited.
            try { ocsp.Kill(); } catch (Exception) { }
            http.Close();
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// IClassFixture gives every test in this class the same TestPki, so the ports, the keys and
    /// the crl field are shared between tests.
    /// </summary>
    public class RevocationTests : IClassFixture<TestPki>
    {
        private readonly TestPki pki;

        public RevocationTests(TestPki pki)
        {
            this.pki = pki;
        }

        /// <summary>As 005 Crypto.cs does: extra store, SetCertificate, BuildChain.</summary>
        private ManageCert Chain(BcCert cert)
        {
            ManageCert mgr = new ManageCert();
            GlobalCertStores stores = new GlobalCertStores();
            stores.extra.Add(pki.ca);
            mgr.ExtraStore = stores.getAllMsCollection();
            mgr.SetCertificate(CryptoUtils.X509_BC2MS(cert));
            mgr.BuildChain();
            return mgr;
        }

        private ManageCert Check(BcCert cert)
        {
            ManageCert mgr = Chain(cert);
            mgr.GetRevocation4Chain(true);
            return mgr;
        }

        /// <summary>Each certificateRefs entry names the serial of the certificate it references.</summary>
        [Fact]
        public void CertificateRefsNameEachCertificatesOwnSerial()
        {
            // inter is a CA certificate (ocspAt 0) issued by the test CA. leaf names
            // CN=Intermediate as issuer and is signed with eeKey.Private, which is inter's key.
            // That gives leaf → inter → ca, three certificates.
            BcCert inter = pki.Issue(2001, "CN=Intermediate", pki.eeKey.Public, 0);
            BcCert leaf = pki.Issue(3001, "CN=Leaf", pki.eeKey.Public, pki.deadPort, "CN=Intermediate", pki.eeKey.Private);
            ManageCert mgr = new ManageCert();
            GlobalCertStores stores = new GlobalCertStores();
            stores.extra.Add(pki.ca);
            stores.extra.Add(inter);
            mgr.ExtraStore = stores.getAllMsCollection();
            mgr.SetCertificate(CryptoUtils.X509_BC2MS(leaf));
            mgr.BuildChain();
            Assert.Equal(3, mgr.GetChain().Length);
            // The leaf itself has no entry, so refs[0] is the intermediate and refs[1] the CA,
            // each holding its own serial.
            Org.BouncyCastle.Asn1.Esf.OtherCertID[] refs = Org.BouncyCastle.Asn1.Esf.CompleteCertificateRefs.GetInstance(mgr.GetCertificateRefs().AttrValues[0]).GetOtherCertIDs();
            Assert.Equal(inter.SerialNumber, refs[0].IssuerSerial.Serial.Value);
            Assert.Equal(pki.ca.SerialNumber, refs[1].IssuerSerial.Serial.Value);
        }

        [Fact]
        public void ChainIsBuiltAndTrustedOnlyWithTheCaInTheRootStore()
        {
            ManageCert mgr = Chain(pki.good);
            Assert.Equal(2, mgr.GetChain().Length);
            // Two elements prove the chain reaches the CA, while UNTRUSTED_ROOT shows it is not
            // trusted.
            Assert.True(mgr.chainFlagsOnNow.checkFlag(Flags.UNTRUSTED_ROOT));

            // This adds the CA to the current user's Root store. The finally block removes it
            // again, so other tests still see an untrusted root.
            X509Certificate2 caMs = CryptoUtils.X509_BC2MS(pki.ca);
            X509Store root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            root.Add(caMs);
            try
            {
                mgr = Chain(pki.good);
                Assert.Equal(pki.ca, mgr.GetSimpleChain()[1]);
                Assert.False(mgr.chainFlagsOnNow.checkFlag(Flags.UNTRUSTED_ROOT));
                Assert.False(mgr.chainFlagsOnNow.checkFlag(Flags.PARTIAL_CHAIN));
            }
            finally
            {
                root.Remove(caMs);
                root.Close();
            }
        }

        [Fact]
        public void GoodCertificateIsGoodByOcsp()
        {
            // The responder listens on ocspPort, so OCSP is expected to decide serial 2.
            ManageCert mgr = Check(pki.good);
            RevocationInfo ri = mgr.GetCertificate().mainRevocationObject;
            Assert.IsType<OCSPRevocationInfo>(ri);
            Assert.Equal(RevocationInfo._status.GOOD, ri.state);
            Assert.False(mgr.isRevoked());
            Assert.True(mgr.hasValidRevocationInfo());
        }

        [Fact]
        public void RevokedCertificateIsRevokedByOcspFromItsRevocationTimeOn()
        {
            ManageCert mgr = Check(pki.revoked);
            RevocationInfo ri = mgr.GetCertificate().mainRevocationObject;
            Assert.IsType<OCSPRevocationInfo>(ri);
            Assert.Equal(RevocationInfo._status.REVOKED, ri.state);
            Assert.True(mgr.isRevoked());

            // SetTimeReference takes local time. One hour before revocation, the flags for that
            // date must not show CERT_REVOKED, while the flags for now still do.
            mgr.SetTimeReference(pki.revokedAt.AddHours(-1).ToLocalTime());
            Assert.False(mgr.chainFlagsOnDate.checkFlag(Flags.CERT_REVOKED));
            Assert.True(mgr.chainFlagsOnNow.checkFlag(Flags.CERT_REVOKED));
        }

        [Theory]
        [InlineData(4, RevocationInfo._status.GOOD)]
        [InlineData(5, RevocationInfo._status.REVOKED)]
        public void WithOcspDownTheHttpCrlDecides(int serial, RevocationInfo._status expected)
        {
            // Serials 4 and 5 name deadPort. The first entry of GetAllList must report the server
            // as unreachable, and the CRL decides: 4 is not listed (GOOD) and 5 is listed
            // (REVOKED).
            ManageCert mgr = Check(serial == 4 ? pki.goodOcspDown : pki.revokedOcspDown);
            CertificateInfo ci = mgr.GetCertificate();
            Assert.Equal(ServerRevocationInformation.unaccesible_server, ci.GetAllList()[0].serverInfo);
            Assert.IsType<CRLRevocationInfo>(ci.mainRevocationObject);
            Assert.Equal(expected, ci.mainRevocationObject.state);
        }

        [Fact]
        public void CrlNotSignedByTheIssuerDecidesNothing()
        {
            byte[] real = pki.crl;
            // The replacement CRL carries the CA's name and the same entries, but it is signed
            // with eeKey, so its signature does not verify against the CA.
            pki.crl = pki.MakeCrl(pki.eeKey.Private);
            try
            {
                ManageCert mgr = Check(pki.revokedOcspDown);
                RevocationInfo ri = mgr.GetCertificate().mainRevocationObject;
                // The rejected CRL gives compromised_data. Then nothing counts as revoked, and
                // there is no valid revocation info either.
                Assert.Equal(ServerRevocationInformation.compromised_data, ri.serverInfo);
                Assert.False(mgr.isRevoked());
                Assert.False(mgr.hasValidRevocationInfo());
            }
            finally
            {
                pki.crl = real;
            }
        }

        /// <summary>
        /// The attributes 005 adds to a CAdES-XL signature are read back by a new ManageCert as
        /// 001 does (GetRevocation4Signer), with no server asked.
        /// </summary>
        [Theory]
        [InlineData(2, RevocationInfo._status.GOOD)]
        [InlineData(5, RevocationInfo._status.REVOKED)]
        public void RevocationAttributesAreBuiltAndReadBack(int serial, RevocationInfo._status expected)
        {
            // Serial 2 is decided by OCSP, and serial 5 by the CRL because its OCSP port is dead.
            BcCert cert = serial == 2 ? pki.good : pki.revokedOcspDown;
            ManageCert signer = Check(cert);
            bool onlyMelrotor, onlyMelrotorValues;
            // Hashtable.Add throws on a duplicate key, so the four attributes must have four
            // different types.
            Hashtable unsigned = new Hashtable();
            foreach (Org.BouncyCastle.Asn1.Cms.Attribute a in new[] { signer.GetCertificateRefs(), signer.GetCertificateValues(),
                signer.GetRevocationRefs(out onlyMelrotor), signer.GetRevocationValues(out onlyMelrotorValues) })
            {
                unsigned.Add(a.AttrType, a);
            }
            Assert.False(onlyMelrotor);
            Assert.NotNull(signer.GetPDFSignedAttribute());
            Hashtable signedAttrs = new Hashtable();
            Org.BouncyCastle.Asn1.Cms.Attribute revInfo = signer.GetMelrotorRevInfoSigned();
            signedAttrs.Add(revInfo.AttrType, revInfo);
            // EssCertIDv2 built from a hash alone uses SHA-256, which matches the digest taken
            // here.
            signedAttrs.Add(CryptoUtils.OID.getDOI("signingCertificateV2"), new Org.BouncyCastle.Asn1.Cms.Attribute(
                CryptoUtils.OID.getDOI("signingCertificateV2"), new DerSet(new SigningCertificateV2(new[] {
                    new EssCertIDv2(DigestUtilities.CalculateDigest("SHA256", cert.GetEncoded())) }))));

            CmsSignedDataGenerator gen = new CmsSignedDataGenerator();
            // All end-entity certificates share eeKey, so eeKey.Private is the key for cert. Its
            // attributes become the signed and unsigned tables.
            gen.AddSigner(pki.eeKey.Private, cert, CmsSignedGenerator.DigestSha256,
                new AttributeTable(signedAttrs), new AttributeTable(unsigned));
            gen.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(new[] { cert })));
            byte[] signature = gen.Generate(new CmsProcessableByteArray(new byte[] { 1, 2, 3 }), true).GetEncoded();

            // Only one signer was added, so the loop leaves si holding it.
            SignerInformation si = null;
            foreach (SignerInformation s in new CmsSignedData(signature).GetSignerInfos().GetSigners())
            {
                si = s;
            }
            // reader only builds the chain and does not call GetRevocation4Chain, so the state it
            // reports must come from the signer's attributes.
            ManageCert reader = Chain(cert);
            Assert.True(reader.GetRevocation4Signer(si));
            Assert.Equal(expected, reader.GetCertificate().mainRevocationObject.state);
            Assert.True(reader.hasValidRevocationInfo());

            // The CA has no revocation source: its value is the proprietary record, status
            // no_revocation_information (2), and the signed MelrotorRevInfo lists both certificates.
            Org.BouncyCastle.Asn1.Esf.RevocationValues values = Org.BouncyCastle.Asn1.Esf.RevocationValues.GetInstance(
                ((Org.BouncyCastle.Asn1.Cms.Attribute)unsigned[CryptoUtils.OID.getDOI("revocationValues")]).AttrValues[0]);
            Assert.Equal(CryptoUtils.OID.getDOI("melrotorRevocationVals"), values.OtherRevVals.OtherRevValType);
            // Each element of the proprietary value is a sequence per certificate. Index 0 is
            // taken as the CA's record, and its first element is the status integer.
            Asn1Sequence caValue = (Asn1Sequence)((Asn1Sequence)values.OtherRevVals.OtherRevValsObject)[0];
            Assert.Equal(2, DerInteger.GetInstance(caValue[0]).Value.IntValue);
            Assert.Equal(2, ((Asn1Sequence)revInfo.AttrValues[0]).Count);
        }
    }
}
