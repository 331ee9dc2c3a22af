/*
 * Holds the certificate manager and exposes its signer certificate in BouncyCastle form, or null
 * when no manager is set.
 */
using Org.BouncyCastle.X509;

using Org.Melrotor.MisaTo.NortaRio.Revocation;

namespace Org.Melrotor.MisaTo.Firma {
	internal class CryptoConfig {

		public ManageCert manageCert = null;
		public X509Certificate signerBC {
			get {
				if (manageCert == null) return null;
				return manageCert.GetCertificateBC();
			}
		}
	}
}
