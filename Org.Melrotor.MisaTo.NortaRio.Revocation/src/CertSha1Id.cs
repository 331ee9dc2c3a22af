using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /// <summary>
    /// Identificador de un certificado por el SHA-1 de su codificación. Dos identificadores son iguales
    /// si lo son sus huellas, por lo que sirve de clave en listas y diccionarios.
    /// </summary>
    public class CertSha1Id
    {
        private byte[] hash;

        public static CertSha1Id Create(X509Certificate cert)
        {
            CertSha1Id id = new CertSha1Id();
            id.Reuse(cert);
            return id;
        }

        public static CertSha1Id CreateEmpty()
        {
            return new CertSha1Id();
        }

        /// <summary>
        /// Reutiliza este objeto para identificar otro certificado
        /// </summary>
        public void Reuse(X509Certificate cert)
        {
            hash = DigestUtilities.CalculateDigest("SHA1", cert.GetEncoded());
        }

        public override bool Equals(object obj)
        {
            CertSha1Id other = obj as CertSha1Id;
            return other != null && Arrays.AreEqual(hash, other.hash);
        }

        public override int GetHashCode()
        {
            return Arrays.GetHashCode(hash);
        }
    }
}
