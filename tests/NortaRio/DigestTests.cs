/*
 * Checks digest comparison across algorithm identifiers, and checks an RSA signature against a
 * computed digest.
 */
using System.Text;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.Melrotor.MisaTo.NortaRio;
using Xunit;

namespace Security.Tests.NortaRio
{
    public class DigestTests
    {
        [Fact]
        public void DigestIsComparedAndRsaSignatureValueChecked()
        {
            byte[] data = Encoding.UTF8.GetBytes("documento");
            DigestAlgorithm sha256 = new DigestAlgorithm(NistObjectIdentifiers.IdSha256);
            Digest d = Digest.FromData(sha256, data);
            // The RSA-with-SHA-256 identifier yields the same digest as plain SHA-256, while SHA-1
            // of the same data must not compare equal.
            Assert.True(d.compare(Digest.FromData(new DigestAlgorithm(PkcsObjectIdentifiers.Sha256WithRsaEncryption), data)));
            Assert.False(d.compare(Digest.FromData(new DigestAlgorithm(OiwObjectIdentifiers.IdSha1), data)));

            RsaKeyPairGenerator gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair kp = gen.GenerateKeyPair();
            ISigner signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, kp.Private);
            signer.BlockUpdate(data, 0, data.Length);
            // The signature covers the raw data. Wrapped with the public key, it must match the
            // SHA-256 digest d and fail against a digest of other bytes.
            EncryptedDigest signed = EncryptedDigest.CreateFromEncrypted(NistObjectIdentifiers.IdSha256, kp.Public, signer.GenerateSignature());
            Assert.True(signed.compare(d));
            Assert.False(signed.compare(Digest.FromData(sha256, new byte[] { 1 })));
        }
    }
}
