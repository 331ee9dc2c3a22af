/*
 * Holds two lists of BouncyCastle certificates, trusted and extra, and can merge them into one
 * .NET X509Certificate2Collection. Trusted certificates are added first, then the extra ones.
 */
using System.Collections.Generic;
using Org.BouncyCastle.X509;
using System.Security.Cryptography.X509Certificates;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Org.Melrotor.MisaTo.NortaRio
{
    public class GlobalCertStores
    {
        public List<X509Certificate> trusted = new List<X509Certificate>();
        public List<X509Certificate> extra = new List<X509Certificate>();

        /// <summary>
        /// Builds a new collection on each call from whatever CryptoUtils.X509_BC2MS returns for
        /// each certificate. A null list is skipped instead of failing.
        /// </summary>
        public X509Certificate2Collection getAllMsCollection() {
            X509Certificate2Collection retorno = new X509Certificate2Collection();
            if (trusted!=null) {
                foreach (X509Certificate bcCert in trusted) {
                    retorno.Add(CryptoUtils.X509_BC2MS(bcCert));
                }
            }
            if (extra!=null) {
                foreach (X509Certificate bcCert in extra) {
                    retorno.Add(CryptoUtils.X509_BC2MS(bcCert));
                }
            }
            return retorno;
        }
    }
}
