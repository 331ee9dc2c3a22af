/*
 * Identifies a hash algorithm by its OID and optional parameters. Equality treats a signature OID
 * and the digest OID it maps to as the same algorithm. Equals and DirectEqualityComparer both
 * route to operator ==, and hash codes follow the same normalization. Normalization runs through
 * getEncryptionOIDAsDigestOID, which uses a shared, lazily created CmsSignedHelper plus
 * DigestUtilities. GetName turns the OID into a readable name, trying a fixed table before the
 * BouncyCastle lookups.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace Org.Melrotor.MisaTo.NortaRio
{
    public class DigestAlgorithm
    {
        /// <summary>
        /// Shared by every instance and created on first use by getSignedHelper.
        /// </summary>
        private static CmsSignedHelper cmsSignedHelper;

        public DerObjectIdentifier id;
        public Object parameters;

        #region sameresult

        /// <summary>
        /// Compares with the overloaded == and hashes with the overridden GetHashCode. Keys that
        /// differ only as signature versus digest OID therefore land in the same dictionary slot.
        /// </summary>
        public class DirectEqualityComparer : IEqualityComparer<DigestAlgorithm>
        {
            public bool Equals(DigestAlgorithm x, DigestAlgorithm y) {
                return x == y;
            }

            public int GetHashCode(DigestAlgorithm obj) {
                return obj.GetHashCode();
            }
        }

        #endregion sameresult

        private static CmsSignedHelper getSignedHelper()
        {
            if (cmsSignedHelper == null)
            {
                cmsSignedHelper = new CmsSignedHelper();
            }
            return cmsSignedHelper;
        }

        /// <summary>
        /// Asks the helper for a digest name for this OID. If the helper returns something other
        /// than the OID string itself, that name is resolved back to a digest OID through
        /// DigestUtilities. For example, a name of "SHA256" yields the OID DigestUtilities holds
        /// for SHA256. When no name is found, the lookup throws, or it returns null, the original
        /// OID string comes back unchanged.
        /// </summary>
        public string getEncryptionOIDAsDigestOID() {
            string idString = id.Id;
            string digestName = getSignedHelper().GetDigestAlgName(idString);
            if (digestName != idString) {
                try {
                    DerObjectIdentifier oid = DigestUtilities.GetObjectIdentifier(digestName);
                    if (oid != null) {
                        return oid.Id;
                    }
                } catch (Exception) {
                }
            }
            return idString;
        }

        public DigestAlgorithm() { }
        public DigestAlgorithm(DerObjectIdentifier id)
        {
            this.id = id;
        }
        /// <summary>
        /// An Asn1Null parameter is stored as null. An AlgorithmIdentifier with explicit NULL
        /// parameters therefore compares equal to one with absent parameters.
        /// </summary>
        public DigestAlgorithm(DerObjectIdentifier id, Object parameters)
        {
            this.id = id;
            if (parameters != null && !(parameters is Asn1Null))
            {
                this.parameters = parameters;
            }
        }
        /// <summary>
        /// Checks run in this order: both null gives true; one null gives false; parameters must
        /// both be absent or be Equal. After that, the raw OID strings are compared, and only if
        /// they differ are both sides normalized to digest OIDs and compared again.
        /// </summary>
        public static bool operator ==(DigestAlgorithm d1, DigestAlgorithm d2)
        {
            if ((object)d1 == null && (object)d2 == null)
            {
                return true;
            }
            if ((object)d1 == null || (object)d2 == null)
            {
                return false;
            }
            if ((d1.parameters == null) ^ (d2.parameters == null))
            {
                return false;
            }
            if (d1.parameters != null && !d1.parameters.Equals(d2.parameters))
            {
                return false;
            }

            if (d1.id.Id == d2.id.Id) {
                return true;
            }

            if (d1.getEncryptionOIDAsDigestOID() == d2.getEncryptionOIDAsDigestOID()) {
                return true;
            }

            return false;
        }

        public static bool operator !=(DigestAlgorithm d1, DigestAlgorithm d2)
        {
            return !(d1 == d2);
        }

        /// <summary>
        /// Hashes the OID after mapping a signature OID to its digest OID, so instances that ==
        /// reports equal share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return this.getEncryptionOIDAsDigestOID().GetHashCode();
        }
        /// <summary>
        /// Both sides are typed DigestAlgorithm, so this uses the overloaded == and not reference
        /// equality.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (!(obj is DigestAlgorithm))
            {
                return false;
            }
            DigestAlgorithm that = (DigestAlgorithm)obj;
            return that == this;

        }

        public static DigestAlgorithm FromName(String algName)
        {
            return new DigestAlgorithm(DigestUtilities.GetObjectIdentifier(algName));
        }

        public static DigestAlgorithm FromAlgorithmIdentifier(AlgorithmIdentifier ai) {
            return new DigestAlgorithm(ai.ObjectID, ai.Parameters);
        }

        private static Dictionary<string, string> mapInverse;

        /// <summary>
        /// Built once on first access and then shared through the static field.
        /// </summary>
        private Dictionary<string, string> MapInverse {
            get {
                if (mapInverse == null) {
                    mapInverse = new Dictionary<string, string>();
                    mapInverse.Add("1.3.14.3.2.26", "SHA1");
                    mapInverse.Add("2.16.840.1.101.3.4.2.1", "SHA256");
                    mapInverse.Add("2.16.840.1.101.3.4.2.2", "SHA384");
                    mapInverse.Add("2.16.840.1.101.3.4.2.3", "SHA512");
                    mapInverse.Add("1.3.36.3.2.1", "RIPEMD160");
                    mapInverse.Add("1.2.840.113549.2.5", "MD5");
                    mapInverse.Add("1.2.840.113549.1.9.16.3.6", "TripleDESKeyWrap");
                    mapInverse.Add("1.2.840.113549.3.2", "RC2");
                    mapInverse.Add("1.3.14.3.2.7", "DES");
                    mapInverse.Add("1.2.840.113549.3.7", "TripleDES");

                }
                return mapInverse;
            }
        }

        public String GetName()
        {
            String retorno = String.Empty;
            // The table wins over DigestUtilities. If the table and the direct lookup both fail,
            // the OID string is re-resolved through DigestUtilities.GetObjectIdentifier and named
            // again. The result can still be null.
            if (MapInverse.ContainsKey(id.Id))
            {
                retorno = MapInverse[id.Id];
                if (retorno != null)
                {
                    return retorno;
                }
            }
            retorno = DigestUtilities.GetAlgorithmName(id);
            if (retorno == null)
            {
                retorno = DigestUtilities.GetAlgorithmName(DigestUtilities.GetObjectIdentifier(id.Id));
            }
            return retorno;
        }

    }
}
