using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Org.Melrotor.MisaTo.NortaRio;
using System;
using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// Public key of an XML signature, taken from KeyInfo: the chosen X509Certificate and/or the
    /// RSAKeyValue modulus and exponent.
    /// </summary>
    public class XMLSigner
    {
        public X509Certificate cert = null;
        public BigInteger rsaModulus = null, rsaExponent = null;

        public XMLSigner()
        {
        }

        /// <summary>
        /// The KeyInfo values are Base64 big-endian unsigned integers (ds:CryptoBinary).
        /// </summary>
        public void SetModulus(string b64)
        {
            rsaModulus = new BigInteger(1, Convert.FromBase64String(b64.Trim()));
        }

        public void SetExponent(string b64)
        {
            rsaExponent = new BigInteger(1, Convert.FromBase64String(b64.Trim()));
        }

        public void SetCertificate(X509Certificate cert)
        {
            this.cert = cert;
        }

        /// <summary>
        /// Parses the Base64 DER text of a certificate node.
        /// </summary>
        public static X509Certificate parseCertificate(XmlNode n)
        {
            X509CertificateParser reader = new X509CertificateParser();
            return reader.ReadCertificate(Convert.FromBase64String(n.InnerText));
        }

        public bool hasPublicKey()
        {
            if (cert != null) return true;
            return rsaModulus != null && rsaExponent != null;
        }

        /// <summary>
        /// When both a certificate and an RSAKeyValue are given, they must hold the same key.
        /// </summary>
        public bool hasIntegrity()
        {
            if (cert == null || rsaModulus == null || rsaExponent == null) return true;
            RsaKeyParameters k = cert.GetPublicKey() as RsaKeyParameters;
            if (k == null) return false;
            return k.Modulus.Equals(rsaModulus) && k.Exponent.Equals(rsaExponent);
        }

        /// <summary>
        /// The certificate key is preferred; the RSAKeyValue is used when there is no certificate.
        /// </summary>
        public RsaKeyParameters getRSAKey()
        {
            if (cert != null) return (RsaKeyParameters)cert.GetPublicKey();
            return new RsaKeyParameters(false, rsaModulus, rsaExponent);
        }

        /// <summary>
        /// Splits an XML ECDSA value (r and s joined) into its two integers; null when it cannot.
        /// </summary>
        public BigInteger[] getEC_R_S(byte[] signatureValue)
        {
            ECPublicKeyParameters key = cert == null ? null : cert.GetPublicKey() as ECPublicKeyParameters;
            if (key == null) return null;
            return CryptoUtils.getEC_R_S(key, signatureValue);
        }
    }
}
