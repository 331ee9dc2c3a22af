using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Org.Melrotor.MisaTo.NortaRio
{
    /// <summary>
    /// The digest name of a digest or signature OID, as BouncyCastle's internal CmsSignedHelper
    /// gives it; an OID it has no name for comes back unchanged. GetDigestInstance gives the digest of a name.
    /// </summary>
    public class CmsSignedHelper
    {
        public string GetDigestAlgName(string oid)
        {
            DerObjectIdentifier id = new DerObjectIdentifier(oid);
            string name = DigestUtilities.GetAlgorithmName(id);
            if (name != null)
                return name;
            name = SignerUtilities.GetEncodingName(id);
            if (name != null)
            {
                int with = name.ToUpperInvariant().IndexOf("WITH");
                if (with > 0)
                    return name.Substring(0, with);
            }
            return oid;
        }

        public IDigest GetDigestInstance(string algorithm)
        {
            return DigestUtilities.GetDigest(algorithm);
        }
    }
}
