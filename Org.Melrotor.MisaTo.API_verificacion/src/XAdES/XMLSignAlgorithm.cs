using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Security;
using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// SignatureMethod URIs for signing: the reverse of SignatureMethod's table.
    /// </summary>
    public class XMLSignAlgorithm
    {
        /// <summary>
        /// The RSA PKCS#1 v1.5 SignatureMethod URI for a digest name ("SHA256"); null when none.
        /// </summary>
        public static string getAlgorithmURL(string digestName)
        {
            DerObjectIdentifier oid = DigestUtilities.GetObjectIdentifier(digestName);
            if (oid == null) return null;
            foreach (KeyValuePair<string, SignatureMethod.SignatureConf> kv in new SignatureMethod("").SigAsoc)
            {
                if (kv.Value.signatureType == SignatureMethod.SignatureType.RSA && kv.Value.paddingType == SignatureMethod.PaddingType.PKCS1
                    && kv.Value.digestAlgorithm.Id == oid.Id)
                {
                    return kv.Key;
                }
            }
            return null;
        }
    }
}
