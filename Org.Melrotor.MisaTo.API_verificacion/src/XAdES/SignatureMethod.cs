/*
 * Maps the Algorithm URI of an XML-DSig SignatureMethod element to a SignatureConf holding the
 * object identifiers needed for verification. Callers pass either the URI string or the XML node;
 * for a node, the attribute is read first and then looked up in the same table. If the URI is not
 * in the table, signatureConf stays null, and getHashAlgorithm then returns null instead of
 * throwing. Each SignatureConf records the signature OID, the digest OID, the padding scheme and
 * whether the key is RSA or EC.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Org.Melrotor.MisaTo.NortaRio;
using System.Collections.Generic;
using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    internal class SignatureMethod
    {
        public SignatureConf signatureConf;

        /// <summary>
        /// Each instance builds its own copy of this table. RSA PKCS#1 entries pass only the
        /// signature OID, so their digest is derived. MGF1 entries use the MGF1 identifier as the
        /// signature algorithm and give the digest explicitly. ECDSA entries give the digest
        /// explicitly, with no padding and the EC type.
        /// </summary>
        internal Dictionary<string, SignatureConf> SigAsoc = new Dictionary<string, SignatureConf> {
            {
				"http://www.w3.org/2000/09/xmldsig#rsa-sha1",
                new SignatureConf(OiwObjectIdentifiers.Sha1WithRsa)
            },
            {
				"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256",
                new SignatureConf(PkcsObjectIdentifiers.Sha256WithRsaEncryption)
            },
			{
				"http://www.w3.org/2001/04/xmldsig-more#rsa-sha384",
				new SignatureConf(PkcsObjectIdentifiers.Sha384WithRsaEncryption)
			},
			{
				"http://www.w3.org/2001/04/xmldsig-more#rsa-sha512",
				new SignatureConf(PkcsObjectIdentifiers.Sha512WithRsaEncryption)
			},
			{
				"http://www.w3.org/2007/05/xmldsig-more#md2-rsa-MGF1",
				new SignatureConf(
					PkcsObjectIdentifiers.IdMgf1,
					PkcsObjectIdentifiers.MD2, PaddingType.MGF1
					)
			},
			{
				"http://www.w3.org/2007/05/xmldsig-more#md5-rsa-MGF1",
				new SignatureConf(
					PkcsObjectIdentifiers.IdMgf1,
					PkcsObjectIdentifiers.MD5,
					PaddingType.MGF1
					)
			},
			{
				"http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1",
				new SignatureConf(
					PkcsObjectIdentifiers.IdMgf1,
					OiwObjectIdentifiers.IdSha1,
					PaddingType.MGF1
					)
			},
			{
				"http://www.w3.org/2007/05/xmldsig-more#sha224-rsa-MGF1",
				new SignatureConf(
					PkcsObjectIdentifiers.IdMgf1,
					NistObjectIdentifiers.IdSha224,
					PaddingType.MGF1
					)
			},
			{
				"http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1",
				new SignatureConf(
					PkcsObjectIdentifiers.IdMgf1,
					NistObjectIdentifiers.IdSha256,
					PaddingType.MGF1
					)
			},
			{
				"http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1",
				new SignatureConf(
					PkcsObjectIdentifiers.IdMgf1,
					NistObjectIdentifiers.IdSha384,
					PaddingType.MGF1
					)
			},
			{
				"http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1",
				new SignatureConf(
					PkcsObjectIdentifiers.IdMgf1,
					NistObjectIdentifiers.IdSha512,
					PaddingType.MGF1
					)
			},
			{
				"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1",
				new SignatureConf(
                    X9ObjectIdentifiers.ECDsaWithSha1,
					OiwObjectIdentifiers.IdSha1,
					PaddingType.None,
					SignatureType.EC
				)
			},
			{
				"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha224",
				new SignatureConf(
					X9ObjectIdentifiers.ECDsaWithSha224,
					NistObjectIdentifiers.IdSha224,
					PaddingType.None,
					SignatureType.EC
				)
			},
			{
				"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256",
				new SignatureConf(
					X9ObjectIdentifiers.ECDsaWithSha256,
					NistObjectIdentifiers.IdSha256,
					PaddingType.None,
					SignatureType.EC
				)
			},
			{
				"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384",
				new SignatureConf(
					X9ObjectIdentifiers.ECDsaWithSha384,
					NistObjectIdentifiers.IdSha384,
					PaddingType.None,
					SignatureType.EC
				)
			},
			{
				"http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512",
				new SignatureConf(
					X9ObjectIdentifiers.ECDsaWithSha512,
					NistObjectIdentifiers.IdSha512,
					PaddingType.None,
					SignatureType.EC
				)
			},
		};

		/// <summary>
		/// Lookup uses the dictionary's default ordinal comparer, so a URI differing only in case
		/// is not matched. An unknown URI leaves signatureConf null.
		/// </summary>
		public SignatureMethod(string algMethod)
		{
			if (SigAsoc.ContainsKey(algMethod))
			{
				signatureConf = SigAsoc[algMethod];
			}
		}

		/// <summary>
		/// The node is reduced to its Algorithm attribute value before the string constructor runs,
		/// so both constructors share one lookup path.
		/// </summary>
		public SignatureMethod(XmlNode algMethod) : this(getAlgorithm(algMethod))
		{
		}

		private static string getAlgorithm(XmlNode canonMethod)
		{
			foreach (XmlNode item in canonMethod.Attributes)
			{
				// An attribute qualifies if it has no prefix or the same prefix as the element. In
				// ds:SignatureMethod, both Algorithm and ds:Algorithm match. The first qualifying
				// attribute wins.
				if (item.LocalName == "Algorithm" && (item.Prefix == canonMethod.Prefix || item.Prefix == "") && item.NodeType == XmlNodeType.Attribute)
				{
					return item.InnerText;
				}
			}
			// No key is an empty string, so a node without a matching attribute ends with a null
			// signatureConf.
			return "";
		}
		/// <summary>
		/// Returns the digest OID used to hash the signed data, or null when the algorithm was not
		/// recognised.
		/// </summary>
		public DerObjectIdentifier getHashAlgorithm()
		{
			if (signatureConf == null)
			{
				return null;
			}
			return signatureConf.digestAlgorithm;
		}

		public class SignatureConf
		{
			public DerObjectIdentifier digestAlgorithm;
			public DerObjectIdentifier signatureAlgorithm;
			public PaddingType paddingType;
			public SignatureType signatureType;

			/// <summary>
			/// Each shorter overload fills in one default. The digest defaults to null, which means
			/// derive it, the padding defaults to PKCS1, and the type defaults to RSA.
			/// </summary>
			public SignatureConf(DerObjectIdentifier signatureAlgorithm) : this(signatureAlgorithm, (DerObjectIdentifier)null) { }
			public SignatureConf(DerObjectIdentifier signatureAlgorithm, DerObjectIdentifier digestAlgorithm) : this(signatureAlgorithm, digestAlgorithm, PaddingType.PKCS1) { }
			public SignatureConf(DerObjectIdentifier signatureAlgorithm, DerObjectIdentifier digestAlgorithm, PaddingType paddingType) : this(signatureAlgorithm, digestAlgorithm, paddingType, SignatureType.RSA) { }
			public SignatureConf(DerObjectIdentifier signatureAlgorithm, DerObjectIdentifier digestAlgorithm, PaddingType paddingType, SignatureType signatureType)
			{
                if (digestAlgorithm == null)
                {
                    // The digest name comes from the signature OID and is then turned back into a
                    // digest OID. For example, Sha256WithRsaEncryption yields the SHA-256
                    // identifier. This step runs only when no digest was supplied.
                    digestAlgorithm = DigestUtilities.GetObjectIdentifier(new CmsSignedHelper().GetDigestAlgName(signatureAlgorithm.Id));
                }
                this.digestAlgorithm = digestAlgorithm;
				this.signatureAlgorithm = signatureAlgorithm;
				this.paddingType = paddingType;
				this.signatureType = signatureType;
			}
		}

		/// <summary>
		/// PKCS1 is the default for RSA. MGF1 marks the RSA MGF1 entries, and None is used for
		/// ECDSA.
		/// </summary>
		public enum PaddingType
        {
            PKCS1, MGF1, None
        }

		/// <summary>
		/// Tells the verifier which key family the signature needs.
		/// </summary>
		public enum SignatureType
        {
            RSA, EC
        }

		public enum canonDevelop
        {
            CHANGED, OK
        }
	}
}
