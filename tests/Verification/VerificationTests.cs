/*
 * Tests drive the verifier's smart and manual verification over signed sample files and check the
 * grades reported for each signature found. TrustedSamples is a class fixture: it shares one
 * SampleFiles and keeps that builder's CA in the current user's root store until the test class
 * ends. Each VerificationTests instance writes its inputs into a fresh temporary folder and
 * deletes it on Dispose. Results are looked up by the written path, then checked through Only
 * (type and signature count) and Good (the grades of a sound signature). SignerRevocationTests
 * builds its samples from the TestPki fixture's CA and its good or revoked signer, and checks the
 * revocation grade.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.Melrotor.MisaTo.API_verificacion;
using Org.Melrotor.MisaTo.API_verificacion.Common;
using Security.Tests.Revocation;
using Xunit;
using Verifier = Org.Melrotor.MisaTo.API_verificacion.Verification;
using Estado = Org.Melrotor.MisaTo.API_verificacion.Common.DatosVerificacion.Estado;

namespace Security.Tests.Verification
{
    /// <summary>
    /// The test CA, trusted in the user's root store while the tests run.
    /// </summary>
    public class TrustedSamples : IDisposable
    {
        /// <summary>
        /// Sample builder whose CA is the one trusted here, so every sample it signs chains to a
        /// trusted root.
        /// </summary>
        internal readonly SampleFiles Files = new SampleFiles();
        readonly X509Certificate2 root;

        public TrustedSamples()
        {
            // Kept in a field so Dispose removes the very certificate that was added.
            root = new X509Certificate2(Files.Ca.GetEncoded());
            using (X509Store s = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                s.Open(OpenFlags.ReadWrite);
                s.Add(root);
            }
        }

        public void Dispose()
        {
            using (X509Store s = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                s.Open(OpenFlags.ReadWrite);
                // Removing it keeps the test CA from staying trusted after the test class has run.
                s.Remove(root);
            }
        }
    }

    public class VerificationTests : IClassFixture<TrustedSamples>, IDisposable
    {
        /// <summary>
        /// The document that CAdES and time-stamp samples sign; the mismatch test writes the same
        /// text with one added character.
        /// </summary>
        static readonly byte[] Doc = Encoding.UTF8.GetBytes("Hola mundo\n");
        readonly SampleFiles f;
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder under the
        /// temp path.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "verif-" + Guid.NewGuid().ToString("N"));

        public VerificationTests(TrustedSamples samples)
        {
            f = samples.Files;
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Recursive delete, since the folder still holds the files the test wrote.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Returns the full path, which is also the key the result's fileResults dictionary is read
        /// with.
        /// </summary>
        string Write(string name, byte[] data)
        {
            string p = Path.Combine(dir, name);
            File.WriteAllBytes(p, data);
            return p;
        }

        /// <summary>
        /// Asserts the result type and the number of signature entries, then returns the result so
        /// callers can go on to data[0]; a count of 0 means a file with no matching signature.
        /// </summary>
        static VerificationResultFile Only(VerificationResultFile r, typeResult type, int signatures)
        {
            Assert.Equal(type, r.type);
            Assert.Equal(signatures, r.data.Count);
            return r;
        }

        /// <summary>
        /// General grade only has to avoid invalido, so mediovalido passes; the trust check passes
        /// textLong as its message so a failure shows the verifier's reason.
        /// </summary>
        static void Good(DatosVerificacion d, string format)
        {
            Assert.Equal(format, d.textFormat);
            Assert.True(Estado.correcto == d.gradoConfianza.estado, d.gradoConfianza.textLong);
            Assert.Equal(Estado.correcto, d.gradoIntegridad.estado);
            Assert.Equal(Estado.correcto, d.gradoCorrespondencia.estado);
            Assert.NotEqual(Estado.invalido, d.gradoGeneral.estado);
        }

        [Fact]
        public void DetachedCadesBesideItsDocumentIsPairedAndValid()
        {
            string doc = Write("doc.txt", Doc);
            string sig = Write("doc.txt.p7b", f.Cades(Doc, false));
            // Both paths are given, so the result has an entry for the signature (as Sign) and one
            // for the document (as Document), each with one signature.
            VerificationResult r = new Verifier().DoSmartVerification(sig, doc);
            Good(Only(r.fileResults[sig], typeResult.Sign, 1).data[0], "CAdES-BES");
            Assert.Equal("Firmante Prueba", r.fileResults[sig].data[0].textName);
            Good(Only(r.fileResults[doc], typeResult.Document, 1).data[0], "CAdES-BES");
        }

        [Fact]
        public void DetachedCadesAfterTheDocumentChangedDoesNotMatch()
        {
            string sig = Write("doc.txt.p7b", f.Cades(Doc, false));
            // Written after the signature was made over Doc, so the signature still checks against
            // itself but no longer matches this file.
            string doc = Write("doc.txt", Encoding.UTF8.GetBytes("Hola mundo!\n"));
            VerificationResult r = new Verifier().DoSmartVerification(sig, doc);
            DatosVerificacion d = Only(r.fileResults[sig], typeResult.Sign, 1).data[0];
            Assert.Equal(Estado.correcto, d.gradoIntegridad.estado);
            Assert.Equal(Estado.invalido, d.gradoCorrespondencia.estado);
            Assert.Equal(Estado.invalido, d.gradoGeneral.estado);
            // A document that matches no signature gets zero entries rather than an invalid one.
            Only(r.fileResults[doc], typeResult.Document, 0);
        }

        [Fact]
        public void DetachedCadesFindsItsDocumentByNameInItsFolder()
        {
            string doc = Write("doc.txt", Doc);
            string sig = Write("doc.txt.p7b", f.Cades(Doc, false));
            // Only the signature path is given; the nameOfFile assertion requires the verifier to
            // have found doc.txt in the same folder on its own.
            DatosVerificacion d = Only(new Verifier().DoSmartVerification(sig).fileResults[sig], typeResult.Sign, 1).data[0];
            Good(d, "CAdES-BES");
            Assert.Equal(doc, d.nameOfFile);
        }

        [Theory]
        [InlineData("bin")]
        [InlineData("b64")]
        [InlineData("pem")]
        public void AttachedCadesIsValid(string encoding)
        {
            byte[] cms = f.Cades(Doc, true);
            // InsertLineBreaks wraps the text every 76 characters, as PEM files do.
            string b64 = Convert.ToBase64String(cms, Base64FormattingOptions.InsertLineBreaks);
            if (encoding == "b64")
            {
                cms = Encoding.ASCII.GetBytes(b64);
            }
            else if (encoding == "pem")
            {
                // Same Base64 text wrapped in PKCS7 PEM armour, the third encoding the verifier
                // must detect.
                cms = Encoding.ASCII.GetBytes("-----BEGIN PKCS7-----\n" + b64 + "\n-----END PKCS7-----\n");
            }
            string sig = Write("adjunta.p7b", cms);
            Good(Only(new Verifier().DoSmartVerification(sig).fileResults[sig], typeResult.Sign, 1).data[0], "CAdES-BES");
        }

        [Fact]
        public void AttachedCadesWithAChangedSignedAttributeFailsIntegrity()
        {
            ContentInfo ci = ContentInfo.GetInstance(Asn1Object.FromByteArray(f.Cades(Doc, true)));
            SignedData sd = SignedData.GetInstance(ci.Content);
            SignerInfo si = SignerInfo.GetInstance(sd.SignerInfos[0]);
            // Drops the signing-time attribute from the signed attributes while the old signature
            // value is kept below, so the signature no longer fits what it claims to sign.
            Asn1Set attrs = new DerSet(new AttributeTable(si.AuthenticatedAttributes).Remove(CmsAttributes.SigningTime).ToAsn1EncodableVector());
            si = new SignerInfo(si.SignerID, si.DigestAlgorithm, attrs, si.DigestEncryptionAlgorithm, si.EncryptedDigest, si.UnauthenticatedAttributes);
            sd = new SignedData(sd.DigestAlgorithms, sd.EncapContentInfo, sd.Certificates, sd.CRLs, new DerSet(si));
            // Rewrapped with the original content type so the file still parses as signed data and
            // only the signature check can fail.
            string sig = Write("cambiada.p7b", new ContentInfo(ci.ContentType, sd).GetEncoded());
            DatosVerificacion d = Only(new Verifier().DoSmartVerification(sig).fileResults[sig], typeResult.Sign, 1).data[0];
            Assert.Equal(Estado.invalido, d.gradoIntegridad.estado);
            Assert.Equal(Estado.invalido, d.gradoGeneral.estado);
        }

        [Fact]
        public void DetachedCadesWithACorruptedSignatureValueFailsIntegrity()
        {
            byte[] cms = f.Cades(Doc, false);
            cms[cms.Length - 20] ^= 0xff; // inside the signature value, the last field
            string doc = Write("doc.txt", Doc);
            string sig = Write("doc.txt.p7b", cms);
            DatosVerificacion d = Only(new Verifier().DoSmartVerification(sig, doc).fileResults[sig], typeResult.Sign, 1).data[0];
            // Only integrity is asserted; the corrupted file is still expected to parse into
            // exactly one signature.
            Assert.Equal(Estado.invalido, d.gradoIntegridad.estado);
        }

        [Fact]
        public void PdfWithACorruptedSignatureValueFailsIntegrity()
        {
            // The trailing true is the only difference from the valid PDF samples, and the test
            // expects it to break the signature's integrity.
            string p = Write("rota.pdf", f.SignPdf(SampleFiles.Pdf("Hola"), "adbe.pkcs7.detached", true));
            DatosVerificacion d = Only(new Verifier().DoSmartVerification(p).fileResults[p], typeResult.Document, 1).data[0];
            Assert.Equal(Estado.invalido, d.gradoIntegridad.estado);
        }

        [Fact]
        public void PdfWithTwoSignaturesGivesBoth()
        {
            // The second signing runs over the output of the first, giving a PDF with two signed
            // revisions.
            byte[] pdf = f.SignPdf(f.SignPdf(SampleFiles.Pdf("Hola"), "adbe.pkcs7.detached"), "adbe.pkcs7.detached");
            string p = Write("dos.pdf", pdf);
            VerificationResultFile r = Only(new Verifier().DoSmartVerification(p).fileResults[p], typeResult.Document, 2);
            // The first signature covers only the revision it signed.
            Assert.Equal(Estado.mediovalido, r.data[0].gradoCorrespondencia.estado);
            Assert.Equal(Estado.correcto, r.data[0].gradoIntegridad.estado);
            // The last signature covers the whole file, so it must pass every check of a sound
            // signature.
            Good(r.data[1], "PDF");
        }

        [Theory]
        [InlineData("ETSI.RFC3161", "TSA Prueba")]
        [InlineData("adbe.x509.rsa_sha1", "Firmante Prueba")]
        public void PdfWithOneSignatureIsValid(string subFilter, string signer)
        {
            // For ETSI.RFC3161 the signature is a document time-stamp, so the expected name is the
            // TSA's and isTimeStamp must be true only in that case.
            string p = Write("una.pdf", f.SignPdf(SampleFiles.Pdf("Hola"), subFilter));
            DatosVerificacion d = Only(new Verifier().DoSmartVerification(p).fileResults[p], typeResult.Document, 1).data[0];
            Good(d, "PDF");
            Assert.Equal(signer, d.textName);
            Assert.Equal(subFilter == "ETSI.RFC3161", d.isTimeStamp);
        }

        [Fact]
        public void TimeStampResponseMatchesItsDocument()
        {
            string doc = Write("doc.txt", Doc);
            // The encoded time-stamp response is verified against the document given beside it.
            string tsr = Write("doc.txt.tsr", f.Stamp(Doc).GetEncoded());
            VerificationResult r = new Verifier().DoSmartVerification(tsr, doc);
            DatosVerificacion d = Only(r.fileResults[tsr], typeResult.Sign, 1).data[0];
            Good(d, "TimeStamp");
            // sello is nullable and must be filled for a time-stamp result.
            Assert.True(d.sello.HasValue);
            Only(r.fileResults[doc], typeResult.Document, 1);
        }

        [Fact]
        public void F64PackageIsValidAndGivesItsDocument()
        {
            // F64 returns text, so it is written as ASCII bytes; it packages the document under
            // the name factura.txt.
            string p = Write("factura.f64", Encoding.ASCII.GetBytes(f.F64("factura.txt", Doc)));
            Verifier v = new Verifier();
            Good(Only(v.DoSmartVerification(p).fileResults[p], typeResult.Sign, 1).data[0], "CMS");
            // filesDic is read from the same Verifier that ran the verification, so a new instance
            // would not hold this entry.
            firmaContenedor fc = v.filesDic[p].firmaAsociada;
            Assert.Equal("factura.txt", fc.getSuggestedName());
            MemoryStream shown = new MemoryStream();
            // The shown stream must give back exactly the packaged bytes.
            fc.getDataShowStream().CopyTo(shown);
            Assert.Equal(Doc, shown.ToArray());
        }

        [Fact]
        public void FileWithoutSignatureIsDocumentWithoutSignatures()
        {
            string p = Write("nada.txt", Doc);
            // A file with no signature is reported as a document with zero signatures, not as an
            // error.
            Only(new Verifier().DoSmartVerification(p).fileResults[p], typeResult.Document, 0);
        }

        [Fact]
        public void ManualVerificationChecksTheChosenFileOnly()
        {
            string sig = Write("firma.p7b", f.Cades(Doc, false));
            string good = Write("elegido.bin", Doc);
            string bad = Write("otro.bin", Encoding.UTF8.GetBytes("otro"));
            // The chosen file is given as both first and third argument; the signature is checked
            // against it alone, not against a file found by name.
            VerificationResult r = new Verifier().DoManualVerification(good, sig, good);
            Good(Only(r.fileResults[good], typeResult.Document, 1).data[0], "CAdES-BES");
            r = new Verifier().DoManualVerification(bad, sig, bad);
            // Unlike the smart mismatch case, manual verification keeps one entry for the chosen
            // file and marks its correspondence invalid.
            Assert.Equal(Estado.invalido, Only(r.fileResults[bad], typeResult.Document, 1).data[0].gradoCorrespondencia.estado);
        }
    }

    /// <summary>Signers of the revocation tests' CA, checked by its OCSP responder.</summary>
    public class SignerRevocationTests : IClassFixture<TestPki>
    {
        readonly TestPki pki;

        public SignerRevocationTests(TestPki pki)
        {
            this.pki = pki;
        }

        [Theory]
        [InlineData(false, Estado.correcto)]
        [InlineData(true, Estado.invalido)]
        public void SignerRevocationIsShown(bool revoked, Estado expected)
        {
            // Both signer certificates are paired with the same end-entity key; only the
            // certificate differs between the two cases.
            SampleFiles f = new SampleFiles(pki.ca, pki.caKey.Private, revoked ? pki.revoked : pki.good, pki.eeKey.Private);
            // Written to the shared temp folder rather than a per-test folder, so the finally
            // block deletes it.
            string p = Path.Combine(Path.GetTempPath(), "verif-" + Guid.NewGuid().ToString("N") + ".p7b");
            File.WriteAllBytes(p, f.Cades(Encoding.UTF8.GetBytes("Hola"), true));
            try
            {
                DatosVerificacion d = new Verifier().DoSmartVerification(p).fileResults[p].data[0];
                Assert.Equal(expected, d.gradoRevocacion.estado);
                // A revoked signer must make the general grade invalido, and a good one must leave
                // it anything else.
                Assert.Equal(revoked, d.gradoGeneral.estado == Estado.invalido);
            }
            finally
            {
                File.Delete(p);
            }
        }

        /// <summary>A trusted good signer whose PDF signature covers only its own revision.</summary>
        [Fact]
        public void PdfSignatureCoveringPartOfTheDocumentIsOnlyPartlyValid()
        {
            SampleFiles f = new SampleFiles(pki.ca, pki.caKey.Private, pki.good, pki.eeKey.Private);
            string p = Path.Combine(Path.GetTempPath(), "verif-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(p, f.SignPdf(f.SignPdf(SampleFiles.Pdf("Hola"), "adbe.pkcs7.detached"), "adbe.pkcs7.detached"));
            // TestPki's CA is not the one TrustedSamples adds, so this test trusts it itself and
            // removes it in finally along with the file.
            X509Certificate2 root = new X509Certificate2(pki.ca.GetEncoded());
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(root);
            try
            {
                DatosVerificacion d = new Verifier().DoSmartVerification(p).fileResults[p].data[0];
                Assert.Equal(Estado.correcto, d.gradoConfianza.estado);
                Assert.Equal(Estado.correcto, d.gradoRevocacion.estado);
                // data[0] is the first signature, so even with trust and revocation correct the
                // general grade is only mediovalido.
                Assert.Equal(Estado.mediovalido, d.gradoGeneral.estado);
            }
            finally
            {
                store.Remove(root);
                store.Close();
                File.Delete(p);
            }
        }
    }
}
