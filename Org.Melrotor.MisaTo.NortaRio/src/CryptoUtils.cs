/*
 * Static helpers for reading CMS signed data with BouncyCastle. They pull values out of signer
 * attribute tables, map digest and signature algorithm names to identifiers and back, convert
 * certificates between the .NET and BouncyCastle types, and find a signer's certificate among
 * those carried in a message. Attribute readers all go through getAttributes, which turns a token
 * such as "signingTime" into an identifier with OID.getDOI. getAllInternalX509 gathers the message
 * certificates plus the signer's certificateValues attribute, and FindX509 filters that list by
 * the signer identifier. The class holds no state, so its methods can be called in any order.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Math.EC;
using Org.BouncyCastle.Crypto.Parameters;

using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Tsp;
using Org.Melrotor.MisaTo;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace Org.Melrotor.MisaTo.NortaRio {
	public static class CryptoUtils {
		/// <summary>
		/// Reports whether the first signer carries attribute doi with at least one value. It looks
		/// in the signed attributes when isSigned is true and in the unsigned ones otherwise. A
		/// missing table, a missing attribute or an empty value set all give false.
		/// </summary>
		public static bool isRequestedAttribute(DerObjectIdentifier doi, CmsSignedData cms, bool isSigned) {
			ICollection signerInfos = cms.GetSignerInfos().GetSigners();
			Org.BouncyCastle.Cms.SignerInformation info = null;
			
			foreach (object o in signerInfos) {
				info = (Org.BouncyCastle.Cms.SignerInformation) o;
				break;	// only the first is needed
			}
			
			if(isSigned) {
				if(info.SignedAttributes != null) {
					// ToHashtable keys attributes by identifier, so the Hashtable indexer yields
					// null when doi is not present.
					Org.BouncyCastle.Asn1.Cms.Attribute attr = (Org.BouncyCastle.Asn1.Cms.Attribute)info.SignedAttributes.ToHashtable()[doi];
					return attr != null && attr.AttrValues.Count != 0;
				} else {
					return false;
				}
			} else {
				if(info.UnsignedAttributes != null) {
					Org.BouncyCastle.Asn1.Cms.Attribute attr = (Org.BouncyCastle.Asn1.Cms.Attribute)info.UnsignedAttributes.ToHashtable()[doi];
					return attr != null && attr.AttrValues.Count != 0;
				} else {
					return false;
				}
			}
		}
		

		/// <summary>
		/// Parses each value of the attribute named by typeToken as a full CMS signed-data
		/// structure by re-encoding it and passing the bytes to CmsSignedData. A null table or an
		/// attribute without values gives null. Parse exceptions are not caught here and reach the
		/// caller.
		/// </summary>
		public static List<CmsSignedData> getSignedData(AttributeTable aTable, string typeToken){
			if(aTable == null)
				return null;
			List<Asn1Encodable> attrib = getAttributes(aTable, typeToken);
			if(attrib == null)
				return null;
			List<CmsSignedData> ret = new List<CmsSignedData>();
			if(attrib == null)
				return null;
			foreach(Asn1Encodable a in attrib) {
				ret.Add(new CmsSignedData(a.GetEncoded()));
			}
			return ret;
		}
		
		/// <summary>
		/// Accepts the signingTime attribute only when it holds exactly one value, and converts it
		/// whether it is UTCTime or GeneralizedTime. Any other encoding, several values, a missing
		/// attribute or an exception during conversion all give null.
		/// </summary>
		public static DateTime? getSigningTime(AttributeTable aTable) {
			try
			{
				DateTime? date = null;
				List<Asn1Encodable> attr = CryptoUtils.getAttributes(aTable, "signingTime");
				if(attr != null && attr.Count == 1) {
					if(attr[0] is DerUtcTime) {
						date = ((DerUtcTime)attr[0]).ToDateTime();
					} else if(attr[0] is DerGeneralizedTime) {
						date = ((DerGeneralizedTime)attr[0]).ToDateTime();
					}
				}						

				return date;
			}
			catch (Exception){
				return null;
			}

		}
		
		/// <summary>
		/// The value of the messageDigest attribute, or null when it is absent or not one octet
		/// string.
		/// </summary>
		public static byte[] getMessageDigest(AttributeTable aTable) {
			List<Asn1Encodable> attr = CryptoUtils.getAttributes(aTable, "messageDigest");
			// Exactly one value is required; a set holding two digests is treated as absent rather
			// than picking one.
			if(attr != null && attr.Count == 1 && attr[0] is Asn1OctetString)
				return ((Asn1OctetString)attr[0]).GetOctets();
			return null;
		}

		/// <summary>
		/// Shared lookup for the attribute readers. It resolves typeToken with OID.getDOI, indexes
		/// the table by that identifier and copies the value set into a new list in set order. A
		/// null table, a missing attribute, a null value set and an empty set all yield null.
		/// </summary>
		public static List<Asn1Encodable> getAttributes(AttributeTable aTable, string typeToken) {
			if(aTable == null)
				return null;
			Org.BouncyCastle.Asn1.Cms.Attribute attrib = aTable[CryptoUtils.OID.getDOI(typeToken)];
			if(attrib == null)
				return null;
			Asn1Set attrValues = attrib.AttrValues;
			if(attrValues == null)
				return null;
			List<Asn1Encodable> ret = new List<Asn1Encodable>();
			for(int i = 0; i < attrValues.Count; i++) {
				ret.Add(attrValues[i]);
			}
			// An empty set is turned into null so callers only have to test for null.
			if(ret.Count == 0)
				return null;
			return ret;
		}
		
		/// <summary>
		/// Decodes the first value of the signingCertificate attribute and ignores any further
		/// values. A value that does not parse as that structure yields null because the exception
		/// is discarded.
		/// </summary>
		public static SigningCertificate getSigningCertificate(AttributeTable aTable) {
			List<Asn1Encodable> attrib = getAttributes(aTable, "signingCertificate");
			if(attrib == null || attrib.Count == 0)
				return null;
			try {
				return SigningCertificate.GetInstance(attrib[0]);
			} catch {
			}
			return null;
		}
		
		/// <summary>
		/// Same as getSigningCertificate, but for the signingCertificateV2 attribute and structure.
		/// </summary>
		public static SigningCertificateV2 getSigningCertificateV2(AttributeTable aTable) {
			List<Asn1Encodable> attrib = getAttributes(aTable, "signingCertificateV2");
			if(attrib == null || attrib.Count == 0)
				return null;
			try {
				return SigningCertificateV2.GetInstance(attrib[0]);
			} catch {
			}
			return null;
		}
		
		/// <summary>
		/// Returns a new digest engine for an algorithm name, so each caller owns its instance.
		/// Matching is exact and case-sensitive: SHA-1 and SHA-256 accept both spellings, but
		/// SHA-224, SHA-384 and SHA-512 accept only the hyphenated form, so "SHA512" reaches the
		/// throw. Unknown names raise InvalidCipherTextException.
		/// </summary>
		public static IDigest GenerateDigest(string digestAlg) {
			switch (digestAlg) {
				case "SHA-1":
				case "SHA1": return new Sha1Digest();
				case "SHA256":
				case "SHA-256": return new Sha256Digest();
				case "GOST3411": return new Gost3411Digest();
				case "MD2": return new MD2Digest();
				case "MD4": return new MD4Digest();
				case "MD5": return new MD5Digest();
				case "RIPEMD128": return new RipeMD128Digest();
				case "RIPEMD160": return new RipeMD160Digest();
				case "RIPEMD256": return new RipeMD256Digest();
				case "RIPEMD320": return new RipeMD320Digest();
				case "SHA-224": return new Sha224Digest();
				case "SHA-384": return new Sha384Digest();
				case "SHA-512": return new Sha512Digest();
				case "TIGER": return new TigerDigest();
				case "WHIRLPOOL": return new WhirlpoolDigest();
			}
			throw new InvalidCipherTextException("Algoritmo inválido");
		}
		
		/// <summary>
		/// Picks a short display name from a distinguished-name string, preferring the first CN
		/// value, then OU, then O, and otherwise returning the input. X509Name parsing is tried
		/// first. Only if it throws does the regular-expression parser below split the string by
		/// hand.
		/// </summary>
		public static string getSimpleName(string nameComplete) {
			try {
				X509Name name = new X509Name(nameComplete);
				IList vales = name.GetValueList(X509Name.CN);
				if(vales != null && vales.Count > 0)
					return (string)vales[0];
				vales = name.GetValueList(X509Name.OU);
				if(vales != null && vales.Count > 0)
					return (string)vales[0];
				vales = name.GetValueList(X509Name.O);
				if(vales != null && vales.Count > 0)
					return (string)vales[0];
				return nameComplete;
			} catch {
			}
			string vals = nameComplete;
			// Matches one leading key=value pair. Group 1 is the pair without its comma, group 2
			// the key (a name or a dotted number), group 7 the value (quoted, or unquoted with
			// escaped commas) and group 12 the rest of the string from the next comma.
			Regex pattern = new Regex(@"^([ \t]*(([a-zA-Z_-][a-zA-Z0-9_-]*)|(([0-9]+)([.][0-9]+)*))[ \t]*=[ \t]*((""[^""]*"")|([^,""]((\\,)|[^,])+))?)(,.*)?$");
			Hashtable values = new Hashtable();
			string key = "";
			string val = "";
			while(true) {
				Match m = pattern.Match(vals, 0);
				if(m.Groups.Count < 2)
					break;
				// Only groups 2 and 7 are used. The key is remembered until the value group of the
				// same match appends to that key's list, so repeated keys such as two OU entries
				// keep their order. A pair with an empty value adds nothing.
				for(int idx = 0; idx < m.Groups.Count; idx++) {
					if(!m.Groups[idx].Value.Equals("")) {
						if(idx == 2) {
							key = m.Groups[idx].Value;
						} else if(idx == 7) {
							// A quoted value loses its surrounding quotes, and an unquoted one
							// turns each escaped comma back into a comma. So OU="Sales, East" and
							// OU=Sales\, East both yield Sales, East.
							if(m.Groups[idx].Value[0] == '"') {
								val = m.Groups[idx].Value.Substring(1, m.Groups[idx].Value.Length-2);
							} else {
								val = m.Groups[idx].Value.Replace("\\,", ",");
							}
							if(!values.ContainsKey(key))
								values[key] = new ArrayList();
							((ArrayList)values[key]).Add(val);
						}
					}
				}
				// Skipping the length of group 1 plus one removes the pair and its comma. For
				// "CN=Test,O=X", group 1 is "CN=Test" (7 chars), so the next round sees "O=X".
				// With no comma left, the string is too short and the loop ends.
				if(vals.Length < m.Groups[1].Length+1)
					break;
				vals = vals.Substring(m.Groups[1].Length+1);
			}
			
			// Same CN, OU, O preference as the X509Name path. Hashtable keys compare
			// case-sensitively, so a lowercase cn key is not recognised.
			if(values.ContainsKey("CN"))
				return (string)((ArrayList)values["CN"])[0];
			if(values.ContainsKey("OU")) 
				return (string)((ArrayList)values["OU"])[0];
			if(values.ContainsKey("O"))
				return (string)((ArrayList)values["O"])[0];
			return nameComplete;
		}
		
		/// <summary>
		/// Maps a digest name to its dotted identifier. The two SHA names are answered locally and
		/// every other name goes to DigestUtilities. Any exception during that lookup, including
		/// one caused by an unknown name, is reported as InvalidCipherTextException.
		/// </summary>
		public static string getDigestOid(string digestAlg) {
			switch(digestAlg) {
				case "SHA-1":
				case "SHA1": return "1.3.14.3.2.26";
				case "SHA256":
				case "SHA-256": return "2.16.840.1.101.3.4.2.1";
			}
			string alg;
			try {
				alg = DigestUtilities.GetObjectIdentifier(digestAlg).Id;
			} catch {
				throw new InvalidCipherTextException("Algoritmo inválido");
			}
			return alg;
		}
		
		/// <summary>
		/// Reverse of getDigestOid: takes a dotted identifier and returns a short name. The two SHA
		/// identifiers give "SHA1" and "SHA256", spellings that getDigestOid and GenerateDigest
		/// both accept. Other identifiers go through DigestUtilities and DigestAlgorithm, and
		/// failures become InvalidCipherTextException.
		/// </summary>
		public static string getDigestName(string digestAlg) {
			switch(digestAlg) {
				case "1.3.14.3.2.26": return "SHA1";
				case "2.16.840.1.101.3.4.2.1": return "SHA256";		
			}
			string name;
			try {
				name = new DigestAlgorithm(DigestUtilities.GetObjectIdentifier(digestAlg)).GetName();
			} catch {
				throw new InvalidCipherTextException("OID inválido");
			}
			return name;
		}
		
		/// <summary>
		/// Joins the names as cipher/digest; note the digest comes first in the arguments. For
		/// example ("SHA1", "RSA") becomes "RSA/SHA1" before going to the single-argument overload.
		/// </summary>
		public static string getEncDigestOid(string digestAlg, string cipherAlg) {
			return getEncDigestOid(cipherAlg + "/" + digestAlg);
		}
		
		/// <summary>
		/// Only the listed combinations are known. Any other pair, including any SHA-256 one or
		/// "DSA/SHA-1" with a hyphen, throws InvalidCipherTextException.
		/// </summary>
		public static string getEncDigestOid(string encAlg) {
			switch(encAlg) {
				case "RSA/SHA-1":
				case "RSA/SHA1": return "1.3.14.3.2.29";
				case "DSA/SHA1": return "1.3.14.3.2.27";
			}
			throw new InvalidCipherTextException("Algoritmo inválido");
		}
		
		public static string getEncryptionOid(string encAlg) {
			if(encAlg == "RSA") return "1.2.840.113549.1.1.1";
			throw new InvalidCipherTextException("Algoritmo inválido");
		}
		
		/// <summary>
		/// Converts by parsing the raw DER encoding of the .NET certificate with the BouncyCastle
		/// parser.
		/// </summary>
		public static X509Certificate X509_MS2BC(X509Certificate2 X509) {
			return new X509CertificateParser().ReadCertificate(X509.GetRawCertData());
		}
		
		public static X509Certificate2 X509_BC2MS(X509Certificate X509) {
			return new X509Certificate2(X509.GetEncoded());
		}
		
		/// <summary>
		/// Each element must be an X509Certificate2, or the cast throws. The output keeps the input
		/// order.
		/// </summary>
		public static X509Certificate[] IList2X509BC(IList IList) {
			X509Certificate[] ret = new X509Certificate[IList.Count];
			for(int i = 0; i < IList.Count; i++) {
				ret[i] = CryptoUtils.X509_MS2BC((X509Certificate2)IList[i]);
			}
			return ret;
		}

		/// <summary>
		/// The extension value is an octet string that wraps DER. Its octets are therefore read
		/// once more to return the inner ASN.1 object. A null certificate or an absent extension
		/// gives null.
		/// </summary>
		public static Asn1Object GetExtensionValue(X509Certificate cert, string oid)
		{
			if (cert == null)
			{
				return null;
			}

			Asn1OctetString extValue = cert.GetExtensionValue(new DerObjectIdentifier(oid));
			byte[] bytes = extValue == null ? null : extValue.GetOctets();

			if (bytes == null)
			{
				return null;
			}

			Asn1InputStream aIn = new Asn1InputStream(bytes);
			return aIn.ReadObject();
		}

		/// <summary>
		/// Classifies the key by the lower-cased runtime type name of the public key, so any key
		/// class whose name contains "rsa" counts.
		/// </summary>
		public static bool isRSA(X509Certificate x509) {
			if (x509.GetPublicKey().GetType().ToString().ToLower().Contains("rsa")) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Two certificates count as the same when their unique identifiers agree (both absent or
		/// equal), and their serial numbers, subject and issuer names and public keys match. Names
		/// are compared in order. Signatures and validity dates are not compared.
		/// </summary>
		public static bool compareCerts(X509Certificate cert, X509Certificate cert2) {
			// The XOR rejects the case where only one certificate has the field. The next check
			// handles the case where both have it.
			if (cert.SubjectUniqueID != null ^ cert2.SubjectUniqueID != null) {
				return false;
			}
			if (cert.SubjectUniqueID != null && !cert.SubjectUniqueID.Equals(cert2.SubjectUniqueID)) {
				return false;
			}
			if (cert.IssuerUniqueID != null ^ cert2.IssuerUniqueID != null) {
				return false;
			}
			if (cert.IssuerUniqueID != null && !cert.IssuerUniqueID.Equals(cert2.IssuerUniqueID)) {
				return false;
			}
			if (!cert.SerialNumber.Equals(cert2.SerialNumber)) {
				return false;
			}
			if (!cert.SubjectDN.Equivalent(cert2.SubjectDN, true)) {
				return false;
			}
			if (!cert.IssuerDN.Equivalent(cert2.IssuerDN, true)) {
				return false;
			}
			if (!cert.GetPublicKey().Equals(cert2.GetPublicKey())) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Tests whether the signature verifies with the certificate's own public key. Any
		/// verification exception gives false. Subject and issuer names are not compared.
		/// </summary>
		public static bool isSelfSigned(X509Certificate cert) {
			try {
				cert.Verify(cert.GetPublicKey());
				return true;
			} catch (Exception) {
				
			}
			return false;
		}

		/// <summary>
		/// Searches the message certificates and the signer's certificateValues attribute with a
		/// collection store, whose GetMatches takes the signer identifier as selector. A
		/// certificate is returned only on exactly one match. Zero matches, several matches or a
		/// null SignerID give null.
		/// </summary>
		public static X509Certificate FindX509(CmsSignedData cms, SignerInformation si) {
			List<X509Certificate> certs = getAllInternalX509(cms, si);
			ArrayList certsList = new ArrayList();
			foreach (X509Certificate x509 in certs) 
			{
				certsList.Add(x509);
			}

			if (si.SignerID != null) {
				ICollection matches = X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(certsList)).GetMatches(si.SignerID);
				if (matches.Count == 1)
				{
					foreach (object o in matches)
					{
						return (X509Certificate)(o);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Byte-by-byte equality that stops at the first mismatch. A null on either side gives
		/// false, even when both are null.
		/// </summary>
		public static bool CompareArray(byte[] a, byte[] b) {
			if (a == null || b == null) {
				return false;
			}
			if (a.Length != b.Length) {
				return false;
			}
			for (int i = 0; i < a.Length; ++i) {
				if (a[i] != b[i]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads the certificates stored in the first value of the signer's certificateValues
		/// unsigned attribute. Any failure, such as no unsigned attributes, no such attribute or a
		/// malformed value, is caught and returns an empty list, never null.
		/// </summary>
		private static List<X509Certificate> obtainCertificateValues(SignerInformation si) {
			try {
				CertificateValues certValues = CertificateValues.GetInstance(((Org.BouncyCastle.Asn1.Cms.Attribute) si.UnsignedAttributes.ToHashtable()[OID.getDOI("certificateValues")]).AttrValues[0]);
				X509CertificateStructure[] certs = certValues.GetCertificates();

				List<X509Certificate> list = new List<X509Certificate>(certs.Length);
				for (int i = 0; i < certs.Length; i++) {
					list.Add(new X509Certificate(certs[i]));
				}

				return list;
			} catch (Exception) {
				return new List<X509Certificate>(0);
			}
		}

		/// <summary>
		/// Lists the message certificates followed by those from the signer's certificateValues
		/// attribute, keeping duplicates. A null selector in GetMatches selects every certificate.
		/// When the message has no store, the attribute certificates are not read either.
		/// </summary>
		public static List<X509Certificate> getAllInternalX509(CmsSignedData cms, SignerInformation si) {
			IX509Store store = cms.GetCertificates("Collection");
			List<X509Certificate> list = new List<X509Certificate>();

			if (store == null) {
				return list;
			}

			foreach (X509Certificate certificate in store.GetMatches(null)) {
				list.Add(certificate);
			}

			List<X509Certificate> list2 = obtainCertificateValues(si);
			for (int i = 0; i < list2.Count; i++) {
				list.Add(list2[i]);
			}

			return list;
		}
		
		/// <summary>
		/// Creates a folder and every missing ancestor by recursing to the parent first, so folders
		/// are made from the top down. The delegate is declared null before it is assigned so that
		/// its body can call itself.
		/// </summary>
		public static void createRecursiveFolder(string path)
		{
			Utils.Proc<string> pathCreateRecursive = null;
			pathCreateRecursive = delegate(string pathRec)
			{
				string parentfolder = "";
				try
				{
					// At a root, GetParent returns null and ToString then throws. The catch leaves
					// parentfolder empty, which ends the recursion.
					parentfolder = Directory.GetParent(pathRec).ToString();
				}
				catch{
				}
				// Comparing against pathRec also stops recursion if the parent equals the path
				// itself.
				if(parentfolder!="" && parentfolder!=pathRec && !Directory.Exists(parentfolder)) {
					pathCreateRecursive(parentfolder);
				}
				if(!Directory.Exists(pathRec))
					Directory.CreateDirectory(pathRec);
			};
			pathCreateRecursive(path);
		}
		

        /// <summary>
        /// Extracts the ECDSA integers r and s from either a raw concatenation or a DER SEQUENCE of
        /// two INTEGERs. The raw form is recognised only by its length, twice the byte length of
        /// the curve order. For example, a 256-bit order gives (256+7)/8 = 32, so a 64-byte value
        /// is split into two 32-byte halves and any other length is parsed as DER.
        /// </summary>
        public static BigInteger[] getEC_R_S(ECPublicKeyParameters aK, byte[] signatureValue) {
            int orderBitLength = aK.Parameters.N.BitLength;
            int expectedSignatureLength = 2 * ((orderBitLength + 7) / 8);

            if (signatureValue.Length == expectedSignatureLength) {
                byte[] byte1 = new byte[expectedSignatureLength / 2];
                System.Array.Copy(signatureValue, byte1, byte1.Length);
                // Sign 1 keeps the value non-negative even when its first byte has the high bit
                // set.
                BigInteger r = new BigInteger(1, byte1);

                byte[] byte2 = new byte[expectedSignatureLength / 2];
                System.Array.Copy(signatureValue, expectedSignatureLength / 2, byte2, 0, expectedSignatureLength / 2);
                BigInteger s = new BigInteger(1, byte2);
				
				BigInteger[] rs = new BigInteger[2];
				rs[0] = r;
				rs[1] = s;
				
				return rs;
            } else {
				// Input that is neither form, such as truncated DER or a sequence whose items are
				// not integers, throws inside this try and ends in null.
				try {
					Asn1Object att = new Asn1InputStream(signatureValue).ReadObject();
					
					Asn1Encodable arRO = ((Asn1Sequence)att)[0];
					Asn1Encodable arSO = ((Asn1Sequence)att)[1];
	                BigInteger r = ((DerInteger)arRO).Value;
	                BigInteger s = ((DerInteger)arSO).Value;
					
					BigInteger[] rs = new BigInteger[2];
					rs[0] = r;
					rs[1] = s;
					
					return rs;
				} catch {
				}
			}
			return null;
		}
		
		/// <summary>
		/// Looks for an email in this order: the subject name under EmailAddress and then each
		/// identifier in emailOids, then the subject alternative names. There, an RFC 822 name is
		/// returned directly and a directory name is searched with the same identifier list. The
		/// first value found wins, and no match or any exception gives null.
		/// </summary>
		public static string getEmailFromCert(X509Certificate x509)
		{
			List<DerObjectIdentifier> list = new List<DerObjectIdentifier>();
			list.Add(X509Name.EmailAddress);
			List<String> emailOids = new List<String>();
			// Extra subject attribute identifiers, tried after EmailAddress in list order.
			emailOids.Add("2.16.724.1.3.5.6.1.9");
			emailOids.Add("2.16.724.1.3.5.6.2.9");
			emailOids.Add("2.16.724.1.3.5.7.1.9");
			emailOids.Add("2.16.724.1.3.5.7.2.9");
			emailOids.Add("2.16.724.1.3.5.4.1.9");
			emailOids.Add("2.16.724.1.3.5.4.2.9");
			emailOids.Add("2.16.724.1.3.5.3.1.9");
			emailOids.Add("2.16.724.1.3.5.3.2.9");
			foreach (String str in emailOids)
			{
				list.Add(new DerObjectIdentifier(str));
			}
			try
			{
				X509Name subjectDN = x509.SubjectDN;
				IList oids = subjectDN.GetOidList();
				foreach (DerObjectIdentifier o in list)
				{
					if (oids.Contains(o))
					{
						IList values = subjectDN.GetValueList(o);
						if (values != null && values.Count > 0)
						{
							return (string)(values[0]);
						}
					}
				}

				// Reached only when no subject attribute matched.
				Asn1OctetString extensionValue = x509.GetExtensionValue(X509Extensions.SubjectAlternativeName);
				if (extensionValue != null)
				{
					foreach (GeneralName generalName in GeneralNames.GetInstance(X509ExtensionUtilities.FromExtensionValue(extensionValue)).GetNames())
					{
						if (generalName.TagNo == GeneralName.Rfc822Name)
						{
							try
							{
								return generalName.Name.ToString();
							}
							catch{
								// A general name that fails to convert is skipped and the scan
								// moves on to the next one.
								continue;
							}

						}
						else if (generalName.TagNo == GeneralName.DirectoryName && generalName.Name is X509Name)
						{
							try {
								X509Name name = (X509Name)generalName.Name;
								oids = name.GetOidList();
								foreach (DerObjectIdentifier o in list)
								{
									if (oids.Contains(o))
									{
										IList values = name.GetValueList(o);
										if (values != null && values.Count > 0)
										{
											return (string)(values[0]);
										}
									}
								}
								
							}
							catch
							{
							}
							
						}
					}
				}
				return null;

			}
			catch
			{
				return null;
			}
		}
		
		/// <summary>
		/// Two-way table between tokens and dotted identifiers. getName and getDOI must be kept in
		/// step, because the attribute readers above resolve tokens only through getDOI.
		/// </summary>
		public static class OID {
			public static string getName(string idSt) {
				// Parses idSt as a dotted identifier before the lookup.
				return getName(new DerObjectIdentifier(idSt));
			}
			public static string getName(DerObjectIdentifier doi) {
				// An unknown identifier returns a fixed message string instead of null, so the
				// result is never null.
				switch(doi.Id) {
					// Atributos
					// wellknown CMS
					case "1.2.840.113549.1.9.4" : return "messageDigest";
					case "1.2.840.113549.1.9.3" : return "contentType";
					case "1.2.840.113549.1.9.5" : return "signingTime";
					case "1.2.840.113549.1.9.6" : return "counterSignature";
		
					case "1.2.840.113549.1.9.16.2.12" : return "signingCertificate";
					// RFC 3161
					case "1.2.840.113549.1.9.16.2.14" : return "timeStampToken";
					case "1.2.840.113549.1.9.16.2.16" : return "commitmentType";
					case "1.2.840.113549.1.9.16.2.22": return "revocationRefs";
					case "1.3.6.1.4.1.35788.1.1.1.1": return "melrotorRevocationRef";
					case "1.3.6.1.4.1.35788.1.1.1.2": return "melrotorRevocationVals";
					case "1.3.6.1.4.1.35788.1.1.1.3": return "melrotorRevInfoSigned";
					case "1.3.6.1.4.1.35788.1.1.1.4": return "melrotorRevInfoPDFSigned";
					case "1.3.6.1.4.1.35788.1.1.1.100": return "misaToVersion";
		
					case "1.2.840.113549.1.9.16.2.23" : return "certificateValues";
					case "1.2.840.113549.1.9.16.2.24" : return "revocationValues";
					case "1.2.840.113549.1.9.16.2.25" : return "escTimeStamp";
					case "1.2.840.113549.1.9.16.2.21" : return "certificateRefs";
					/*RFC 5035*/ 
					case "1.2.840.113549.1.9.16.2.47" : return "signingCertificateV2";
					case "1.2.840.113549.1.9.16.2.19" : return "otherSigCert";
					// RFC 5126 (CADES)
					case "1.2.840.113549.1.9.16.2.20" : return "content-time-Stamp";

					case "1.2.840.113549.1.9.16.2.15" : return "idSigningPolicy";
					
					case "1.2.840.113549.1.9.16.2.48": return "archiveTimestampV2";
					case "1.2.840.113549.1.9.16.2.27": return "archiveTimeStamp";
					case "1.2.840.113583.1.1.8": return "revocationInfoArchival";
					
					case "1.2.840.113549.1.9.16.1.6": return "contentInfo";
		
					// content-type
					case "1.2.840.113549.1.7.1": return "data";
					case "1.2.840.113549.1.7.2": return "signedData";
					case "1.2.840.113549.1.7.3": return "envelopedData";
					case "1.2.840.113549.1.7.5": return "digestedData";
					case "1.2.840.113549.1.7.6": return "encryptedData";
					
					case "1.3.6.1.4.1.35788.1.1.1.101": return "misaToedDataSize";

		
					case "1.2.840.113549.1.9.16.6.1" : return "proofOfOrigin";
					case "1.2.840.113549.1.9.16.6.2" : return "proofOfReceipt";
					case "1.2.840.113549.1.9.16.6.3" : return "proofOfDelivery";
					case "1.2.840.113549.1.9.16.6.4" : return "proofOfSender";
					case "1.2.840.113549.1.9.16.6.5" : return "proofOfApproval";
					case "1.2.840.113549.1.9.16.6.6" : return "proofOfCreation";
					
					case "1.2.840.113549.1.9.16.5.1" : return "sigPolicyQualifierURI";
	
				}
				return "OID no registrado";
			}

			public static DerObjectIdentifier getDOI(string cad) {
				// Matching is exact and case-sensitive, so "archiveTimestampV2" and
				// "archiveTimeStamp" must be spelled as written. Unknown tokens fall through to
				// null, and each call builds a new identifier object.
				switch(cad) {
					case "messageDigest" : return new DerObjectIdentifier("1.2.840.113549.1.9.4");
					case "contentType" : return new DerObjectIdentifier("1.2.840.113549.1.9.3");
					case "signingTime" : return new DerObjectIdentifier("1.2.840.113549.1.9.5");
					case "counterSignature" : return new DerObjectIdentifier("1.2.840.113549.1.9.6");

					case "signingCertificate" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.12");
					case "timeStampToken" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.14");
					case "commitmentType" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.16");
					case "revocationRefs" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.22");
					case "melrotorRevocationRef": return new DerObjectIdentifier("1.3.6.1.4.1.35788.1.1.1.1");
					case "melrotorRevocationVals": return new DerObjectIdentifier("1.3.6.1.4.1.35788.1.1.1.2");
					case "melrotorRevInfoSigned": return new DerObjectIdentifier("1.3.6.1.4.1.35788.1.1.1.3");
					case "melrotorRevInfoPDFSigned": return new DerObjectIdentifier("1.3.6.1.4.1.35788.1.1.1.4");
					case "misaToVersion": return new DerObjectIdentifier("1.3.6.1.4.1.35788.1.1.1.100");
					case "misaToedDataSize": return new DerObjectIdentifier("1.3.6.1.4.1.35788.1.1.1.101");
					
					case "certificateValues" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.23");
					case "revocationValues" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.24");
					case "escTimeStamp" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.25");
					case "certificateRefs" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.21");
					case "signingCertificateV2" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.47");
					case "otherSigCert" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.19");
					case "content-time-Stamp" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.20");

					case "idSigningPolicy" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.15");
					
					case "archiveTimestampV2": return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.48");
					case "archiveTimeStamp": return new DerObjectIdentifier("1.2.840.113549.1.9.16.2.27");
					case "revocationInfoArchival": return new DerObjectIdentifier("1.2.840.113583.1.1.8");

					case "contentInfo": return new DerObjectIdentifier("1.2.840.113549.1.9.16.1.6");

					case "data": return new DerObjectIdentifier("1.2.840.113549.1.7.1");
					case "signedData": return new DerObjectIdentifier("1.2.840.113549.1.7.2");
					case "envelopedData": return new DerObjectIdentifier("1.2.840.113549.1.7.3");
					case "digestedData": return new DerObjectIdentifier("1.2.840.113549.1.7.5");
					case "encryptedData": return new DerObjectIdentifier("1.2.840.113549.1.7.6");



					case "proofOfOrigin" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.6.1");
					case "proofOfReceipt" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.6.2");
					case "proofOfDelivery" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.6.3");
					case "proofOfSender" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.6.4");
					case "proofOfApproval" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.6.5");
					case "proofOfCreation" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.6.6");

					case "sigPolicyQualifierURI" : return new DerObjectIdentifier("1.2.840.113549.1.9.16.5.1");
				}
				return null;
			}
		}
	}
}
