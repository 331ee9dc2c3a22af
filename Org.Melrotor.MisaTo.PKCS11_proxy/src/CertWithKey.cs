using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    /// <summary>
    /// Certificado con clave privada, del almacén del sistema o de un token PKCS11.
    /// </summary>
    public class CertWithKey
    {
        public enum certType
        {
            CERT = 0,
            CERT_PKCS11 = 1,
            Software = CERT,
            PKCS11 = CERT_PKCS11
        }

        public X509Certificate BC;
        public X509Certificate2 MS;
        public certType Type;
        public PKCS11Module.RefToken Token;
        public int Priority;

        /// <summary>
        /// Certificado (DER) de un token.
        /// </summary>
        public CertWithKey(byte[] der, PKCS11Module.RefToken token)
        {
            BC = new X509CertificateParser().ReadCertificate(der);
            MS = new X509Certificate2(der);
            Type = certType.CERT_PKCS11;
            Token = token;
        }

        /// <summary>
        /// Certificado del almacén, con su clave en el propio X509Certificate2.
        /// </summary>
        public CertWithKey(X509Certificate2 cert)
        {
            MS = cert;
            BC = CryptoUtils.X509_MS2BC(cert);
            Type = certType.CERT;
        }
    }

    public class CertWithKeyCollection : List<CertWithKey>
    {
        public void Add(X509Certificate2 cert)
        {
            Add(new CertWithKey(cert));
        }

        public void Add(X509Certificate2Collection certs)
        {
            foreach (X509Certificate2 cert in certs)
            {
                Add(cert);
            }
        }

        public X509Certificate2Collection GetMSCollection()
        {
            X509Certificate2Collection ret = new X509Certificate2Collection();
            foreach (CertWithKey cert in this)
            {
                ret.Add(cert.MS);
            }
            return ret;
        }

        /// <summary>
        /// El primero cuyo certificado es igual al dado, o null.
        /// </summary>
        public CertWithKey getCertWithKey(X509Certificate2 cert)
        {
            foreach (CertWithKey c in this)
            {
                if (c.MS.Equals(cert)) { return c; }
            }
            return null;
        }
    }
}
