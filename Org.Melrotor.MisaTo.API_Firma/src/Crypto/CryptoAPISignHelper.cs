using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.API_Firma.Crypto
{
    /// <summary>
    /// Signs an already computed hash with the private key of a store certificate through the key
    /// object the platform hands out for it (CryptoAPI/CNG on Windows), the path taken when the
    /// RSACryptoServiceProvider formatter can't use the key. RSA PKCS#1 v1.5 only; null for other keys.
    /// </summary>
    public static class CryptoAPISignHelper
    {
        public static LogReg logReg = new LogReg(null);

        public static byte[] tryCryptoAPISignHash(Digest digest, X509Certificate2 cert)
        {
            using (RSA rsa = cert.GetRSAPrivateKey())
            {
                if (rsa == null)
                {
                    logReg.Log("CryptoAPI: el certificado no tiene clave privada RSA");
                    return null;
                }
                string alg = digest.digestAlg.GetName();
                logReg.Log("CryptoAPI: firmando hash " + alg);
                return rsa.SignHash(digest.getHash(), new HashAlgorithmName(alg), RSASignaturePadding.Pkcs1);
            }
        }
    }
}
