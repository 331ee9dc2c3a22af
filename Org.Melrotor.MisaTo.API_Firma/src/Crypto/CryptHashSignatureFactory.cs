using System;
using System.IO;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.API_Firma.Crypto
{
    /// <summary>
    /// ISignatureFactory for BouncyCastle's SignerInfoGeneratorBuilder whose signature comes from a
    /// cryptHash-style method (store key, token key): it receives the DER signed attributes, or an
    /// empty array when the signer has no signed attributes (direct signature), which tells it to
    /// sign the content digest it already holds.
    /// </summary>
    internal class CryptHashSignatureFactory : ISignatureFactory
    {
        internal delegate byte[] cryptDelegate(byte[] toSign, string encryptionOID, string digestOID);

        private readonly cryptDelegate crypt;
        private readonly string encryptionOID;
        private readonly string digestOID;
        private readonly bool direct;
        private readonly AlgorithmIdentifier algId;

        /// <summary>
        /// encryptionOID is CmsSignedGenerator.EncryptionRsa or EncryptionDsa; digestOID the digest
        /// algorithm OID. The SignerInfo gets the matching signature algorithm (e.g. sha256WithRSA).
        /// </summary>
        internal CryptHashSignatureFactory(cryptDelegate crypt, string encryptionOID, string digestOID, bool direct)
        {
            this.crypt = crypt;
            this.encryptionOID = encryptionOID;
            this.digestOID = digestOID;
            this.direct = direct;
            string encName = encryptionOID == CmsSignedGenerator.EncryptionDsa ? "DSA" : "RSA";
            string digName = DigestAlgorithm.FromName(digestOID).GetName();
            algId = new DefaultSignatureAlgorithmIdentifierFinder().Find(digName + "WITH" + encName);
        }

        public object AlgorithmDetails
        {
            get { return algId; }
        }

        public IStreamCalculator CreateCalculator()
        {
            return new Calculator(this);
        }

        private class Calculator : IStreamCalculator
        {
            private readonly CryptHashSignatureFactory factory;
            private readonly MemoryStream toSign = new MemoryStream();

            internal Calculator(CryptHashSignatureFactory factory)
            {
                this.factory = factory;
            }

            public Stream Stream
            {
                get { return toSign; }
            }

            public object GetResult()
            {
                byte[] data = factory.direct ? new byte[0] : toSign.ToArray();
                return new SimpleBlockResult(factory.crypt(data, factory.encryptionOID, factory.digestOID));
            }
        }
    }
}
