using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    public partial class CertificateInfo
    {
        /// <summary>
        /// Get OCSP list.
        /// </summary>
        private void getOCSPList()
        {
            try
            {
                // If there is no authority information access extension, nothing is added.
                Asn1Object obj = CryptoUtils.GetExtensionValue(this.certificate, X509Extensions.AuthorityInfoAccess.Id);
                if (obj == null)
                {
                    return;
                }
                AuthorityInformationAccess aia = AuthorityInformationAccess.GetInstance(obj);
                foreach (AccessDescription ad in aia.GetAccessDescriptions())
                {
                    // Only the id-ad-ocsp entries given as an URI are OCSP responders.
                    if (ad.AccessMethod.Equals(AccessDescription.IdADOcsp) && ad.AccessLocation.TagNo == GeneralName.UniformResourceIdentifier)
                    {
                        DerStringBase dbs = (DerStringBase)ad.AccessLocation.Name;

                        listOCSP.Add(new OCSPRevocationInfo(dbs.GetString()));
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
