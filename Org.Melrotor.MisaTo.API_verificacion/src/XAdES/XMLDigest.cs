/*
 * Maps XML-DSig DigestMethod URIs to BouncyCastle digest OIDs and back, and turns a DigestValue
 * into raw bytes. The constructor resolves the algorithm through getOid, which checks the URI
 * table first and then falls back to a BouncyCastle name lookup. createDigest wraps the result in
 * a precalculated Digest for comparison. The two getUrlDigest overloads run the other way: a name
 * becomes an OID, and that OID is found by a linear scan of the same table.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.TeleTrust;
using Org.BouncyCastle.Security;
using Org.Melrotor.MisaTo.NortaRio;
using System;
using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// A DigestMethod URI with its DigestValue, and the mapping between digest URIs and OIDs.
    /// </summary>
    public class XMLDigest
    {
        /// <summary>
        /// Keys must match exactly, since the default string comparer is ordinal and
        /// case-sensitive; a URI missing here can still resolve through the name lookup in getOid.
        /// </summary>
        private static Dictionary<string, DerObjectIdentifier> digestAsoc = new Dictionary<string, DerObjectIdentifier>
        {
            {"http://www.w3.org/2000/09/xmldsig#sha1", OiwObjectIdentifiers.IdSha1},
            {"http://www.w3.org/2001/04/xmldsig-more#sha224", NistObjectIdentifiers.IdSha224},
            {"http://www.w3.org/2001/04/xmlenc#sha256", NistObjectIdentifiers.IdSha256},
            {"http://www.w3.org/2001/04/xmldsig-more#sha384", NistObjectIdentifiers.IdSha384},
            {"http://www.w3.org/2001/04/xmlenc#sha512", NistObjectIdentifiers.IdSha512},
            {"http://www.w3.org/2001/04/xmldsig-more#md5", PkcsObjectIdentifiers.MD5},
            {"http://www.w3.org/2001/04/xmlenc#ripemd160", TeleTrusTObjectIdentifiers.RipeMD160}
        };

        public DerObjectIdentifier algorithm;
        public byte[] value;

        /// <summary>
        /// algUri may also be a digest name such as "SHA1" or "SHA-256"; an unknown algorithm
        /// throws.
        /// </summary>
        public XMLDigest(string algUri, string valueB64)
        {
            algorithm = getOid(algUri);
            if (algorithm == null) throw new ArgumentException("Unsupported digest algorithm: " + algUri);
            // Invalid Base64 throws FormatException, and a null value throws before any decoding.
            value = Convert.FromBase64String(valueB64.Trim());
        }

        private static DerObjectIdentifier getOid(string algUri)
        {
            if (algUri == null) return null;
            // XML URIs are tried first, so only strings absent from the table, such as "SHA-256",
            // reach BouncyCastle.
            if (digestAsoc.ContainsKey(algUri)) return digestAsoc[algUri];
            return DigestUtilities.GetObjectIdentifier(algUri);
        }

        public static Digest createDigest(string algUri, string b64)
        {
            XMLDigest x = new XMLDigest(algUri, b64);
            return Digest.FromPrecalculatedData(x.algorithm, x.value);
        }

        /// <summary>
        /// The DigestMethod URI of a digest name ("SHA256"); null when it has none.
        /// </summary>
        public static string getUrlDigest(string digestName)
        {
            DerObjectIdentifier oid = DigestUtilities.GetObjectIdentifier(digestName);
            return oid == null ? null : getUrlDigest(oid);
        }

        public static string getUrlDigest(DerObjectIdentifier oid)
        {
            foreach (KeyValuePair<string, DerObjectIdentifier> kv in digestAsoc)
            {
                // Dotted Id strings are compared, so an equal OID from another instance still
                // matches.
                if (kv.Value.Id == oid.Id) return kv.Key;
            }
            return null;
        }
    }
}
