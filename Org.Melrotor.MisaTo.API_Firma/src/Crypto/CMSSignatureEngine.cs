/*
 * Builds CMS and CAdES signatures with BouncyCastle and returns them as encoded bytes or writes
 * them to the output streams of a DataToSign. DoSignatureToCms does the core work. It digests the
 * data, builds the signed attributes and the CAdES-C/XL unsigned attributes, and hands a delegate
 * to cryptHash to CryptHashSignatureFactory to make the signature value. It can then add a
 * timestamp through incrustTS. cryptHash tries a reflection-loaded CNG path, Windows CSP
 * formatters, a CryptoAPI helper, an exported BouncyCastle key or a PKCS#11 token, and checks
 * every result against the public key. DoSignatureToCms sets the sign and DigestFromData fields
 * before cryptHash reads them, so two signatures run at once on one instance would share that
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Nist;

using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;

using Org.BouncyCastle.Pkcs;

using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using Org.Melrotor.MisaTo.PKCS11_proxy;

using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using AttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace Org.Melrotor.MisaTo.API_Firma.Crypto {
	/// <summary>
	/// Holds the state of one signing run at a time; SetPKCS11 must be called before signing with
	/// token-backed certificates.
	/// </summary>
	public class CMSSignatureEngine {
		/// <summary>
		/// Stays null until SetPKCS11 is called; while null, the PKCS#11 branch of cryptHash always
		/// ends in a CryptographicException.
		/// </summary>
		private PKCS11Control pkcs11_control = null;

		/// <summary>
		/// Hex of the content digest from the most recent DoSignatureToCms, set when the
		/// messageDigest attribute is built or, for PKCS7, just before signing; a run that fails
		/// earlier leaves the previous value in place.
		/// </summary>
		public string lastHashCrypted = null;

		/// <summary>
		/// Assigned at the start of DoSignatureToCms so the cryptHash callback, which only receives
		/// the hash and OIDs, can reach the certificate manager and the logger.
		/// </summary>
		private SignConfig sign;

		/// <summary>
		/// The content digest computed in DoSignatureToCms; cryptHash uses it when it is called
		/// with an empty hash.
		/// </summary>
		private Digest DigestFromData = null;
		/// <summary>
		/// Reset to true on every DoSignatureToCms call and cleared only when a revocation
		/// attribute was actually added, so callers read it after signing.
		/// </summary>
		private bool failPDFRevocAttr = true;
		public bool isPDFFailAttribute() {
			return failPDFRevocAttr;
		}

		public void SetPKCS11(PKCS11Control pkcs11_control) {
			this.pkcs11_control = pkcs11_control;
		}

		/// <summary>
		/// Requires stream data: it resolves the output and signature paths, opens a streaming
		/// generator in attached mode, signs through DoSignatureToCms and records the file status
		/// at each stage.
		/// </summary>
		public ResultDetailed DoSignatureToFile(SignConfig sign, DataToSign data) {
			if (!data.IsStream()) {
				throw new Exception("DoSignatureToFile requiere DataToSign por Stream");
			}
			IOStreams streams = data.outStreams;

			string outpath = null;
			string signpath = null;
			try {
				// outpath y signpath
				outpath = sign.genericConfig.modoDeSalida.getPathSalida(data.FileName, sign);
				// A null path from the output mode is turned into an IOException, so the catch
				// below marks the file as ERROR and returns FAIL before any stream is opened.
				if (outpath == null) {
					throw new IOException(Lang.getString("Problem on file access"));
				}
				// The output file is registered only when it differs from the input file name.
				if (outpath != data.FileName)
					streams.Add("outfile", outpath);

				signpath = sign.genericConfig.modoDeSalida.getPathFirma(data.FileName, sign);
				if (signpath == null) {
					throw new IOException(Lang.getString("Problem on file access"));
				}
				streams.Add("signfile", signpath);
			} catch (IOException e) {
				sign.LogReg.Log(e);
				sign.change_status(data.FileName, status.ERROR, e.Message);
				return new ResultDetailed(ResultDetailed.Result.FAIL, e.Message);
			}

			// PROCESSING is set only after both paths have resolved.
			sign.change_status(data.FileName, status.PROCESSING);

			Stream strSignFile = null;
			CmsSignedDataStreamGenerator sgen = null;


			// Attached mode writes the content and the signature into one signfile through a
			// streaming generator whose content stream is registered as outfile2; detached mode
			// writes the encoded CMS on its own after signing.
			if (sign.attachSignature) {
				sgen = new CmsSignedDataStreamGenerator();

				// The streaming generator writes its digest algorithm set before the content, so
				// the algorithm has to be declared before Open.
				sgen.AddDigests(DigestAlgorithm.FromName(sign.signAlgorithm).id.Id);

				// Obtenemos la cadena del almacen para ponerlos en el CMS.
				List<X509Certificate> list = new List<X509Certificate>(sign.certConfig.mgr.GetSimpleChain());

				IX509Store x509Chain = X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(list));
				sgen.AddCertificates(x509Chain);

				strSignFile = streams.Open("signfile", FileMode.Create);
				Stream signStream = sgen.Open(strSignFile, true);
				streams.Add("outfile2", signStream);
			}
			ResultDetailed result;
			// Stream data with useDigestAsContent false yields a CMS without encapsulated content;
			// in attached mode only its signer infos are used.
			CmsSignedData cms = DoSignatureToCms(sign, data, out result);
			try {
				if (result == ResultDetailed.Result.OK) {
					streams.Close("outfile");
					if (!sign.attachSignature) {
						// Detached: the DER encoding of the whole CMS is the signature file.
						Stream strAux = streams.Open("signfile", FileMode.Create);
						byte[] firma = cms.GetEncoded();
						strAux.Write(firma, 0, firma.Length);
						strAux.Close();
					} else {
						// The signer infos must be added before outfile2 is closed, because the
						// streaming generator writes them when its content stream closes; signfile
						// is closed after that.
						sgen.AddSigners(cms.GetSignerInfos());
						streams.Close("outfile2");
						streams.Close("signfile");
					}
					sign.change_status(data.FileName, status.FINISHED);
					streams.CloseAll();
				} else {
					sign.change_status(data.FileName, status.ERROR, result.info);
				}
			} catch (PathTooLongException e) {
				sign.LogReg.Log(e);
				sign.change_status(data.FileName, status.ERROR, Lang.getString("Output file name is too long. It can't be opened."));

				result = new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Output file name is too long. It can't be opened."));
			} catch (IOException e) {
				sign.LogReg.Log(e);
				sign.change_status(data.FileName, status.ERROR, Lang.getString("Problem on file access"));
				result = new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Problem on file access"));
			} catch (Exception e) {
				sign.LogReg.Log(e);
				sign.change_status(data.FileName, status.ERROR);
				result = ResultDetailed.Result.FAIL;

			}
			// Reached after both success and failure once the paths have been resolved.
			streams.EraseAllOpen();

			return result;
		}

		/// <summary>
		/// Returns null when the result is FAIL, otherwise the DER bytes of the CMS.
		/// </summary>
		public byte[] DoSignature(SignConfig sign, DataToSign data) {
			ResultDetailed result;
			CmsSignedData cms = DoSignatureToCms(sign, data, out result);
			if (result == ResultDetailed.Result.FAIL) {
				return null;
			}
			return cms.GetEncoded();
		}

		/// <summary>
		/// Returns null whenever no CMS was produced and leaves the reason in result.
		/// </summary>
		public byte[] DoSignature(SignConfig sign, DataToSign data, out ResultDetailed result) {
			CmsSignedData cms = DoSignatureToCms(sign, data, out result);
			if (cms == null) {
				return null;
			}
			return cms.GetEncoded();
		}

		/*
		 * Method to encrypt a digest using Pkcs#11 or MSAPI(CERT) or MSAPI(CNG)
		 */
		private byte[] cryptHash(byte[] hash, string encryptionOID, string digestOID) {
			// mgr exposes the certificate and key through its MS and BC members and a Type that
			// selects the signing branch.
			CertWithKey mgr = sign.certConfig.mgr.GetCertificateWithKey();
			Digest calcdHashed = null;

			// An empty input selects the content digest saved by DoSignatureToCms; other input is
			// itself digested with digestOID before it is signed.
			if(hash.Length == 0) {
				calcdHashed = DigestFromData;
			} else {
				calcdHashed = Digest.FromData(DigestAlgorithm.FromName(digestOID), hash);
			}
			// For CERT the attempts run in order and stop at the first one that yields bytes;
			// whatever is produced is verified below before it is returned.
			if (mgr.Type == CertWithKey.certType.CERT) {
				byte[] hashSigned = null;
				Exception noCSPException = null;
				bool tryNormal = true;
				try {
					// For RSA keys the CNG route is tried first; cryptHashCng returns null on any
					// failure, which falls back to RSAPKCS1SignatureFormatter with the same hash
					// algorithm name.
					if (mgr.MS.PublicKey.Key is RSACryptoServiceProvider) {
						hashSigned = cryptHashCng(calcdHashed.digestAlg.GetName(), calcdHashed.getHash(), mgr.MS);

						if (hashSigned == null) {
							// RSA
							RSACryptoServiceProvider provider = (RSACryptoServiceProvider)mgr.MS.PrivateKey;
							sign.LogReg.Log("Preparando firma RSA");
							RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(provider);
							sign.LogReg.Log("Estableciendo algoritmo " + calcdHashed.digestAlg.GetName());
							formatter.SetHashAlgorithm(calcdHashed.digestAlg.GetName());
							byte[] hash_bytes = calcdHashed.getHash();
							sign.LogReg.Log("Firmando Hash " + NortaRio.Utils.ToHex(hash_bytes));
							hashSigned = formatter.CreateSignature(hash_bytes);
							sign.LogReg.Log("Retornado " + NortaRio.Utils.ToHex(hashSigned));
						}
					} else {
						// DSA
						DSACryptoServiceProvider provider = (DSACryptoServiceProvider)mgr.MS.PrivateKey;

						DSASignatureFormatter formatter = new DSASignatureFormatter(provider);
						// tryNormal false switches the verification step below from RSA DigestInfo
						// comparison to DSA verification.
						tryNormal = false;
						// Para DSA hay que forzarle que lo haga con SHA1
						formatter.SetHashAlgorithm("SHA1");

						// SignHash here returns R followed by S, which DSAMapToDer re-encodes as
						// DER for CMS.
						hashSigned = DSAMapToDer(provider.SignHash(calcdHashed.getHash(), null));
					}
				} catch (Exception e) {
					try {
						sign.LogReg.Log("Intento 1");
						sign.LogReg.Log(e);
						noCSPException = e;

						CryptoAPISignHelper.logReg = sign.LogReg;
						// Second attempt through CryptoAPISignHelper; its errors are only logged.
						hashSigned = CryptoAPISignHelper.tryCryptoAPISignHash(calcdHashed, mgr.MS);
					} catch (Exception e2) {
						sign.LogReg.Log("Intento 2");
						sign.LogReg.Log(e2);
					}


					// Intentamos con BouncyCastle firmador
					if (hashSigned == null) {
						try {
							AsymmetricAlgorithm aa = mgr.MS.PrivateKey;
							if (aa is RSACryptoServiceProvider) {
								RSAParameters rsaparam = (aa as RSACryptoServiceProvider).ExportParameters(true);

								RsaPrivateCrtKeyParameters par2 = new RsaPrivateCrtKeyParameters(
									new Org.BouncyCastle.Math.BigInteger(1, rsaparam.Modulus),
									new Org.BouncyCastle.Math.BigInteger(1, rsaparam.Exponent),
									new Org.BouncyCastle.Math.BigInteger(1, rsaparam.D),
									new Org.BouncyCastle.Math.BigInteger(1, rsaparam.P),
									new Org.BouncyCastle.Math.BigInteger(1, rsaparam.Q),
									new Org.BouncyCastle.Math.BigInteger(1, rsaparam.DP),
									new Org.BouncyCastle.Math.BigInteger(1, rsaparam.DQ),
									new Org.BouncyCastle.Math.BigInteger(1, rsaparam.InverseQ)
								);
								// Esquema BC
								DigestInfo dinfoaux = new DigestInfo(new AlgorithmIdentifier(NistObjectIdentifiers.IdSha256.Id), calcdHashed.getHash());
								// With a private key, BouncyCastle's PKCS#1 encryption pads with
								// block type 1, which yields a PKCS#1 v1.5 signature over the
								// DigestInfo encoding.
								IBufferedCipher bc = CipherUtilities.GetCipher("RSA//PKCS1Padding");
								bc.Init(true, par2);
								hashSigned = bc.DoFinal(dinfoaux.GetEncoded());
							}
						} catch {
						}
					}

				}
				// RSA results are opened with the public key, parsed as a DigestInfo and compared
				// with calcdHashed; DSA results are checked with NONEwithDSA over the raw hash. An
				// error during verification becomes a SignException, and a mismatch falls through.
				if (hashSigned != null) {
					try {
						if (tryNormal) {
							IBufferedCipher bc = CipherUtilities.GetCipher("RSA//PKCS1Padding");
							bc.Init(false, mgr.BC.GetPublicKey());
							Digest aux = Digest.FromDigestInfo(bc.DoFinal(hashSigned));
							if (aux.compare(calcdHashed)) {
								return hashSigned;
							}
						} else {
							ISigner sg = SignerUtilities.GetSigner("NONEwithDSA");
							byte[] h = calcdHashed.getHash();
							sg.Init(false, mgr.BC.GetPublicKey());
							sg.BlockUpdate(h, 0, h.Length);
							if (sg.VerifySignature(hashSigned)) {
								return hashSigned;
							}
						}
					} catch (Exception) {
						throw new SignException("Error in Cryptographic Verification", ResultDetailed.FailReason.Unknown);
					}
				}
				// A signature that did not verify, or none at all, surfaces the first exception if
				// one was caught; otherwise the method returns null.
				if (noCSPException != null) {
					throw noCSPException;
				}
				return null;
			} else if (mgr.Type == CertWithKey.certType.CERT_PKCS11) {
				// CERT por pkcs11
				try {
					// The token receives a full DigestInfo with explicit NULL parameters and the
					// result is verified like the RSA case; any failure, including a missing
					// PKCS#11 control, ends in the exception below.
					DigestInfo dinfoaux = new DigestInfo(new AlgorithmIdentifier(calcdHashed.digestAlg.id, DerNull.Instance), calcdHashed.getHash());
					if (pkcs11_control != null) {
						var q = pkcs11_control.operations.DoPKCS1(mgr.Token, mgr.BC, dinfoaux.GetEncoded());
						if (q.result == signingOperationResult.enumResult.OK && q.data is byte[]) {
							byte[] o = q.data as byte[];

							IBufferedCipher bc = CipherUtilities.GetCipher("RSA//PKCS1Padding");
							bc.Init(false, mgr.BC.GetPublicKey());
							Digest aux = Digest.FromDigestInfo(bc.DoFinal(o));
							if (aux.compare(calcdHashed)) {
								return o;
							}
						}
					}
				} catch { }

				
				throw new CryptographicException("Error in PKCS11.");
			}
			// Certificate types other than CERT and CERT_PKCS11 get no signature.
			return null;
		}

		/// <summary>
		/// Signs through CNG by reflection only: it loads CryptoCNG.dll from the folder of the
		/// executing assembly, reads the CNG private key, builds an RSACng over it and calls
		/// SignHash. Any failure returns null so that cryptHash can fall back.
		/// </summary>
		private byte[] cryptHashCng(string algName, byte[] hash, X509Certificate2 x509Certificate2) {
			try {
				Assembly cryptoCngAssembly = Assembly.LoadFrom(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\CryptoCNG.dll");
				var cngKey = cryptoCngAssembly.GetType("Security.Cryptography.X509Certificates.X509Certificate2ExtensionMethods").GetMethod("GetCngPrivateKey", BindingFlags.Static | BindingFlags.Public, null, new[] { typeof(X509Certificate2) }, null).Invoke(null, new[] { x509Certificate2 });
				// A certificate without a CNG private key makes the method return null.
				if (cngKey == null) {
					return null;
				}
				Type systemcngKey = null;
				// CngKey is looked up in the assemblies that the helper references, taking the
				// first one that defines it; the same search is repeated for CngAlgorithm.
				foreach (var cada in cryptoCngAssembly.GetReferencedAssemblies()) {
					systemcngKey = Assembly.Load(cada).GetType("System.Security.Cryptography.CngKey");
					if (systemcngKey != null) {
						break;
					}
				}
			

				var RSAcng = cryptoCngAssembly.GetType("Security.Cryptography.RSACng").GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, new[] { systemcngKey}, null).Invoke(new[]  { cngKey });

				Type systemCngAlgoritm = null;
				foreach (var cada in cryptoCngAssembly.GetReferencedAssemblies()) {
					systemCngAlgoritm = Assembly.Load(cada).GetType("System.Security.Cryptography.CngAlgorithm");
					if (systemCngAlgoritm != null) {
						break;
					}
				}
				// The CngAlgorithm is built from the same algorithm name that the RSA formatter
				// path uses.
				var auxAlg = systemCngAlgoritm.GetConstructor(BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(string) }, null).Invoke(new[] { algName});


				

				return (byte[])(RSAcng.GetType().GetMethod("SignHash", BindingFlags.Instance | BindingFlags.Public, null, new[] { hash.GetType(), systemCngAlgoritm }, null).Invoke(RSAcng, new object[] { hash, auxAlg }));
			} catch (Exception) {
			}
			return null;
		}

		/// <summary>
		/// Splits a raw R||S signature into equal halves and encodes them as a DER SEQUENCE of two
		/// INTEGERs, e.g. 40 bytes give a 20-byte r and a 20-byte s. The positive sign flag keeps
		/// values whose top bit is set from being read as negative.
		/// </summary>
		private byte[] DSAMapToDer(byte[] data) {
			int v = data.Length / 2;

			byte[] r = new byte[v];
			byte[] s = new byte[v];

			// Bouncycastle esta esperando que la firma DSA tenga R&S y el DSASignatureFormatter en NET 4.0 da R||S


			System.Array.Copy(data, 0, r, 0, v);
			System.Array.Copy(data, v, s, 0, v);

			return new DerSequence(
				new Asn1Encodable[] {
							new DerInteger(new Org.BouncyCastle.Math.BigInteger(1, r)),
							new DerInteger(new Org.BouncyCastle.Math.BigInteger(1, s))
						}).GetDerEncoded();
		}

		/// <summary>
		/// The default leaves stream data unencapsulated.
		/// </summary>
		public CmsSignedData DoSignatureToCms(SignConfig sign, DataToSign data, out ResultDetailed result) {
			return DoSignatureToCms(sign, data, out result, false);
		}
		/// <summary>
		/// Returns the signed CMS and an OK result. Any exception is logged and returned as null
		/// with FAIL, and a timestamp failure with cancelIfBadTimeStamp set also returns null.
		/// </summary>
		public CmsSignedData DoSignatureToCms(SignConfig sign, DataToSign data, out ResultDetailed result, bool useDigestAsContent) {
			CmsSignedData ret = null;

			try {
				failPDFRevocAttr = true;
				// Guardamos la configuracion de firma
				this.sign = sign;
				string algName = sign.signAlgorithm;

				CertWithKey mgr = sign.certConfig.mgr.GetCertificateWithKey();

				DigestAlgorithm encAlg = null;
				string encryptOID = null;
				// RSA keys use the configured algorithm; DSA is fixed to SHA1 to match the SHA1
				// used in cryptHash's DSA branch.
				if (mgr.MS.PublicKey.Key is RSACryptoServiceProvider) {
					encryptOID = CmsSignedGenerator.EncryptionRsa;
					encAlg = DigestAlgorithm.FromName(algName);
				} else {
					encryptOID = CmsSignedGenerator.EncryptionDsa;
					encAlg = DigestAlgorithm.FromName("SHA1");
				}

				// The digest is computed once here; the messageDigest attribute, lastHashCrypted
				// and cryptHash's empty-hash case all reuse it.
				Digest calcdDigest = SignatureEngine.GetDigestFromData(sign, data, encAlg);
				DigestFromData = calcdDigest;

				// Obtenemos la cadena del almacen para ponerlos en el CMS.
				List<X509Certificate> list = new List<X509Certificate>(sign.certConfig.mgr.GetSimpleChain());

				// Refactor para evitar que el bucle for compare constantemente
				IList x509ChainAux = new ArrayList();
				for (int i = 0; i < list.Count; i++) {
					x509ChainAux.Add(list[i]);
				}

				// Revocation checking is needed only for CAdES-C and CAdES-XL and never for
				// timestamp or XML signatures, e.g. CAdES_XL with PDFSignature gives true.
				bool checkRevocations = false;
				if(sign.signatureType != SignatureType.TimeStampDetached && sign.signatureType != SignatureType.XMLSignature) {
					if (sign.cmstype == CMSType.CAdES_C || sign.cmstype == CMSType.CAdES_XL) {
						checkRevocations = true;
					}
				}
				SignatureEngine.CheckChainFlags(sign, sign.certConfig.cancelIfCertRevoked || checkRevocations);

				IX509Store x509Chain = X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(x509ChainAux));

				CryptHashSignatureFactory.cryptDelegate del = new CryptHashSignatureFactory.cryptDelegate(cryptHash);

				Hashtable firmados = null;
				Hashtable noFirmados = null;

				// CADES   -E, -C and XL
				if (sign.cmstype != CMSType.PKCS7) {
					firmados = new Hashtable();
					noFirmados = new Hashtable();

					DerObjectIdentifier denOidAux = CryptoUtils.OID.getDOI("data");

					{
						Attribute attrAux = new Attribute(CmsAttributes.ContentType, new DerSet(new DerObjectIdentifier(denOidAux.Id)));
						firmados.Add(CryptoUtils.OID.getDOI("contentType"), attrAux);
					}

					{
						// messageDigest must hold the digest of the signed content, here
						// calcdDigest.
						Attribute attrAux = new Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(calcdDigest.getHash())));
						lastHashCrypted = NortaRio.Utils.ToHex(calcdDigest.getHash());
						firmados.Add(CryptoUtils.OID.getDOI("messageDigest"), attrAux);
					}

					{
						X509Certificate signcert = mgr.BC;

						string digestName = sign.signAlgorithm;

						// SHA1 uses the ESS signingCertificate attribute, whose EssCertID implies
						// SHA-1; any other algorithm uses signingCertificateV2, which names the
						// hash algorithm. Both carry the certificate hash and the issuer and
						// serial.
						if (digestName == "SHA1") {
							Digest dest = Digest.FromData(DigestAlgorithm.FromName(digestName), signcert.GetEncoded());
							IssuerSerial ise = new IssuerSerial(new GeneralNames(new GeneralName(PrincipalUtilities.GetIssuerX509Principal(signcert))), new DerInteger(signcert.SerialNumber));
							Org.BouncyCastle.Asn1.Ess.SigningCertificate sc = new Org.BouncyCastle.Asn1.Ess.SigningCertificate(new Org.BouncyCastle.Asn1.Ess.EssCertID(dest.getHash(), ise));

							Attribute aa = new Attribute(CryptoUtils.OID.getDOI("signingCertificate"), new DerSet(sc.ToAsn1Object()));
							firmados.Add(CryptoUtils.OID.getDOI("signingCertificate"), aa);
						}else {
							Digest dest = Digest.FromData(DigestAlgorithm.FromName(digestName), signcert.GetEncoded());
							IssuerSerial ise = new IssuerSerial(new GeneralNames(new GeneralName(PrincipalUtilities.GetIssuerX509Principal(signcert))), new DerInteger(signcert.SerialNumber));

							Org.BouncyCastle.Asn1.Ess.EssCertIDv2 essAux = new Org.BouncyCastle.Asn1.Ess.EssCertIDv2( new AlgorithmIdentifier(CryptoUtils.getDigestOid(digestName)), dest.getHash(), ise);
							Org.BouncyCastle.Asn1.Ess.SigningCertificateV2 sigV2 = new Org.BouncyCastle.Asn1.Ess.SigningCertificateV2(new Org.BouncyCastle.Asn1.Ess.EssCertIDv2[] { essAux });

							Attribute aa = new Attribute(CryptoUtils.OID.getDOI("signingCertificateV2"), new DerSet(sigV2.ToAsn1Object()));
							firmados.Add(CryptoUtils.OID.getDOI("signingCertificateV2"), aa);
						}
					}

					// Adding Melrotor Sign Version
					string s = sign.genericConfig.xsVersion;
					// The version attribute is added only when xsVersion is configured.
					if (s != null) {
						{
							Attribute attrAux = new Attribute(CryptoUtils.OID.getDOI("misaToVersion"), new DerSet(new DerIA5String(s)));
							firmados.Add(CryptoUtils.OID.getDOI("misaToVersion"), attrAux);
						}
					}

					//  Puesto a pelo en PDF y no es necesario en firma de documento.
					if (sign.signatureType != SignatureType.PDFSignature) {
						// Signing time is taken from the local clock and converted to UTC.
						Org.BouncyCastle.Asn1.Cms.Time t = new Org.BouncyCastle.Asn1.Cms.Time(DateTime.Now.ToUniversalTime());
						Attribute attrAux = new Attribute(CmsAttributes.SigningTime, new DerSet(t.ToAsn1Object()));
						firmados.Add(CryptoUtils.OID.getDOI("signingTime"), attrAux);
					}

					// CADES  - Version C
					if (checkRevocations) {
						Attribute attrAux = null;
						
						failPDFRevocAttr = false;
						attrAux = sign.certConfig.mgr.GetMelrotorRevInfoSigned();
						DerObjectIdentifier doidAux = CryptoUtils.OID.getDOI("melrotorRevInfoSigned");
						firmados.Add(doidAux, attrAux);
					}

					// Compromiso del firmante.
					// Solo lo agregamos cuando la política está activa.
					if (sign.policyConfig != null && sign.policyConfig.enableCommitment && sign.policyConfig.signerCommit != SignerCommitments.Undefined) {
						CommitmentTypeIndication cti = null;

						// Each SignerCommitments value maps to the OID of the same name.
						switch (sign.policyConfig.signerCommit) {
							case SignerCommitments.proofOfOrigin:
								cti = new CommitmentTypeIndication(CryptoUtils.OID.getDOI("proofOfOrigin"));
								break;

							case SignerCommitments.proofOfReceipt:
								cti = new CommitmentTypeIndication(CryptoUtils.OID.getDOI("proofOfReceipt"));
								break;

							case SignerCommitments.proofOfDelivery:
								cti = new CommitmentTypeIndication(CryptoUtils.OID.getDOI("proofOfDelivery"));
								break;

							case SignerCommitments.proofOfSender:
								cti = new CommitmentTypeIndication(CryptoUtils.OID.getDOI("proofOfSender"));
								break;

							case SignerCommitments.proofOfApproval:
								cti = new CommitmentTypeIndication(CryptoUtils.OID.getDOI("proofOfApproval"));
								break;

							case SignerCommitments.proofOfCreation:
								cti = new CommitmentTypeIndication(CryptoUtils.OID.getDOI("proofOfCreation"));
								break;
						}
						Attribute aux = new Attribute(CryptoUtils.OID.getDOI("commitmentType"), new DerSet(cti));
						firmados.Add(CryptoUtils.OID.getDOI("commitmentType"), aux);
					}

					// Política de firma.
					if (sign.policyConfig != null &&
						sign.policyConfig.enablePolicy &&
						sign.policyConfig.policyData != null) {
						// The policy identifier is added only when id, URI and hash are all
						// non-empty. The hash value is Base64-decoded, so invalid text throws and
						// the call fails. SHA2 maps to SHA256.
						if (!Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(sign.policyConfig.policyData.policyId) &&
							!Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(sign.policyConfig.policyData.policyUri) &&
							!Org.Melrotor.MisaTo.NortaRio.Utils.isEmpty(sign.policyConfig.policyData.policyHashValue)) {
							DerObjectIdentifier hashAlgOid = null;
							switch (sign.policyConfig.policyData.policyHashAlg) {
								case PolicyHashAlg.SHA1:
									hashAlgOid = DigestAlgorithm.FromName("SHA1").id;
									break;

								case PolicyHashAlg.SHA2:
									hashAlgOid = DigestAlgorithm.FromName("SHA256").id;
									break;
							}

							OtherHashAlgAndValue oh = new OtherHashAlgAndValue(new AlgorithmIdentifier(hashAlgOid), new DerOctetString(Convert.FromBase64String(sign.policyConfig.policyData.policyHashValue)));
							SigPolicyQualifierInfo sqi1 = new SigPolicyQualifierInfo(CryptoUtils.OID.getDOI("sigPolicyQualifierURI"), new DerIA5String(sign.policyConfig.policyData.policyUri));
							SigPolicyQualifierInfo[] sqi = { sqi1 };

							SignaturePolicyId sia = new SignaturePolicyId(new DerObjectIdentifier(sign.policyConfig.policyData.policyId),
								oh,
								sqi
								);

							Attribute attrRetAux = new Attribute(CryptoUtils.OID.getDOI("idSigningPolicy"), new DerSet(SignaturePolicyIdentifier.GetInstance(sia)));
							firmados.Add(CryptoUtils.OID.getDOI("idSigningPolicy"), attrRetAux);
						}

						// added if implicit polycies and data
						if (sign.signatureType != SignatureType.PDFSignature) {
							DerObjectIdentifier denOidAux0 = CryptoUtils.OID.getDOI("data");

							Attribute attrAux = new Attribute(new DerObjectIdentifier("1.2.840.113549.1.9.16.2.4"), new DerSet(new DerSequence(denOidAux0)));
							firmados.Add(new DerObjectIdentifier("1.2.840.113549.1.9.16.2.4"), attrAux);
						}
					}

					// CAdES-C and CAdES-XL
					if (sign.cmstype == CMSType.CAdES_C || sign.cmstype == CMSType.CAdES_XL) {
						// CAdES-C and CAdES-XL add certificate and revocation references as
						// unsigned attributes; a flag reporting that revocation data could not be
						// obtained aborts signing only when cancelIfNoRevocation is set.
						bool flag;

						{
							Attribute attrRetAux = sign.certConfig.mgr.GetCertificateRefs();
							if (attrRetAux != null) {
								DerObjectIdentifier doidAux = CryptoUtils.OID.getDOI("certificateRefs");
								noFirmados.Add(doidAux, attrRetAux);
							}
						}

						{
							Attribute attrRetAux = sign.certConfig.mgr.GetRevocationRefs(out flag);
							if (flag && sign.certConfig.cancelIfNoRevocation) {
								throw new SignException(Lang.getString("Can't obtaing revocation values or references for the signature."));
							}
							if (attrRetAux != null) {
								DerObjectIdentifier doidAux = CryptoUtils.OID.getDOI("revocationRefs");
								noFirmados.Add(doidAux, attrRetAux);
							}
						}
					}

					// only CAdES - XL
					if (sign.cmstype == CMSType.CAdES_XL) {
						// For PDF XL, revocationInfoArchival becomes a signed attribute, and
						// failPDFRevocAttr reports whether it could be built, overriding the
						// earlier value.
						if (sign.signatureType == SignatureType.PDFSignature) {
							Attribute xx = sign.certConfig.mgr.GetPDFSignedAttribute();
							if (xx != null) {
								firmados.Add(CryptoUtils.OID.getDOI("revocationInfoArchival"), xx);
								failPDFRevocAttr = false;
							}else {
								failPDFRevocAttr = true;
							}
						}
								

						{
							// XL also embeds the certificate and revocation values themselves as
							// unsigned attributes, with the same cancel rule for missing
							// revocation data.
							Attribute attrRetAux = sign.certConfig.mgr.GetCertificateValues();
							if (attrRetAux != null) {
								DerObjectIdentifier doidAux = CryptoUtils.OID.getDOI("certificateValues");
								noFirmados.Add(doidAux, attrRetAux);
							}
						}

						{
							bool b;
							Attribute attrRetAux = sign.certConfig.mgr.GetRevocationValues(out b);
							if (b && sign.certConfig.cancelIfNoRevocation) {
								throw new SignException(Lang.getString("Can't obtaing revocation values or references for the signature.") , ResultDetailed.FailReason.Revocation);
							}
							if (attrRetAux != null) {
								DerObjectIdentifier doidAux = CryptoUtils.OID.getDOI("revocationValues");
								noFirmados.Add(doidAux, attrRetAux);
							}
						}
					}
				}

				{
					//- COMIENZO FIRMA.
					SimpleAttributeTableGenerator signedAttr = null;
					if (firmados != null && firmados.Count > 0) { // PAdES quiere salir por aqui
						signedAttr = new SimpleAttributeTableGenerator(new AttributeTable(firmados));
					} else {

						// Reached for PKCS7, where no messageDigest attribute recorded the digest.
						lastHashCrypted = NortaRio.Utils.ToHex(calcdDigest.getHash());
					}

					SimpleAttributeTableGenerator unsignedAttr = null;
					if (noFirmados != null && noFirmados.Count > 0) {
						unsignedAttr = new SimpleAttributeTableGenerator(new AttributeTable(noFirmados));
					}

					CmsProcessable payload = null;
					// Byte data is always encapsulated. Stream data carries only the DigestInfo
					// encoding as content when useDigestAsContent is set, and is otherwise left
					// detached.
					bool encapsulate = true;
					if (!data.IsStream()) {
						payload = new CmsProcessableByteArray(data.GetData());
					} else {
						if (useDigestAsContent) {
							payload = new CmsProcessableByteArray(calcdDigest.getDigestInfo().GetEncoded());
						} else {
							encapsulate = false;
						}
					}

					CmsSignedDataGenerator sData = new CmsSignedDataGenerator();
					// Without signed attributes the signer is direct: cryptHash then signs the content digest.
					sData.AddSignerInfoGenerator(new SignerInfoGeneratorBuilder().SetDirectSignature(signedAttr == null)
						.WithSignedAttributeGenerator(signedAttr).WithUnsignedAttributeGenerator(unsignedAttr)
						.Build(new CryptHashSignatureFactory(del, encryptOID, encAlg.id.Id, signedAttr == null), mgr.BC));
					// The whole simple chain is embedded alongside the signer certificate.
					sData.AddCertificates(x509Chain);

					CmsSignedData inputData = sData.Generate(payload, encapsulate);

					// The signature timestamp goes into the unsigned attributes. If stamping
					// fails, cancelIfBadTimeStamp returns null with incrustTS's result; otherwise
					// the unstamped CMS is kept and the result is set to OK.
					if (sign.timeStampConfig.useTS) {
						CmsSignedData stamped = incrustTS(inputData, sign, out result);
						if (stamped == null) {
							if (sign.timeStampConfig.cancelIfBadTimeStamp) {
								return null;
							}
						} else {
							inputData = stamped;
						}
					}

					ret = inputData;
					result = new ResultDetailed(ResultDetailed.Result.OK);
					return ret;
				}

			} catch (SignException ex) {
				// SignException carries its text in msg, whereas any other exception contributes
				// Message.
				sign.LogReg.Log(ex);
				result = new ResultDetailed(ResultDetailed.Result.FAIL, ex.msg);
			} catch (Exception ex) {
				sign.LogReg.Log(ex);
				result = new ResultDetailed(ResultDetailed.Result.FAIL, ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Requires exactly one signer, which holds for CMS built by DoSignatureToCms; any other
		/// count throws SignException.
		/// </summary>
		private SignerInformation GetUniqueSigner(CmsSignedData cms) {
			SignerInformationStore signers = cms.GetSignerInfos();
			System.Collections.ICollection cSigners = signers.GetSigners();

			if (cSigners.Count != 1) {
				throw new SignException("Internal Error. Signers != 1.");
			}

			SignerInformation imported = null;
			foreach (Object signerObj in cSigners) {
				imported = (SignerInformation)signerObj;
				break;
			}
			return imported;
		}

		/// <summary>
		/// Timestamps the signer's signature value through TimeStampEngine and adds the token as a
		/// timeStampToken unsigned attribute. A FAIL result returns null. Any exception, including
		/// a SignException rethrown for cancelIfBadTimeStamp, leaves as the generic SignException
		/// of the outer catch.
		/// </summary>
		private CmsSignedData incrustTS(CmsSignedData cms, SignConfig sign, out ResultDetailed result) {
			try {
				// Obtenemos el signer information del objeto PKCS7
				SignerInformation importedsigner = GetUniqueSigner(cms);

				// Obtenemos las unsigned attributes del mismo
				Hashtable aux = null;
				// Existing unsigned attributes such as the CAdES-C/XL references are kept and the
				// token is added next to them.
				if (importedsigner.UnsignedAttributes != null) {
					aux = importedsigner.UnsignedAttributes.ToHashtable();
				}
				if (aux == null) {
					aux = new Hashtable();
				}


				// Añadimos un nuevo atributo unsigned con el sello de tiempo
				try {
					// Obtenemos el HASH
					DataToSign tsdata = new DataToSign(importedsigner.GetSignature());

					TimeStampEngine tsa = new TimeStampEngine();
					TimeStampResponse tsr = tsa.DoSignatureToTSR(sign, tsdata, out result);

					if (result == ResultDetailed.Result.FAIL) {
						sign.LogReg.Log("Internal timeStamp failed.");
						return null;
					}

					Org.BouncyCastle.Asn1.Cms.Attribute newAttribute =
										new Org.BouncyCastle.Asn1.Cms.Attribute(
											CryptoUtils.OID.getDOI("timeStampToken"),
											new DerSet(
												new Asn1InputStream(tsr.TimeStampToken.GetEncoded()).ReadObject()
											)
										);

					// Hashtable.Add throws if a timeStampToken attribute is already present, and
					// the outer catch reports that as a timestamp failure.
					aux.Add(CryptoUtils.OID.getDOI("timeStampToken"), newAttribute);
				} catch (SignException ex) {
					if (sign.timeStampConfig.cancelIfBadTimeStamp) {
						throw ex;
					}
					sign.LogReg.Log("Internal timeStamp failed.");
					sign.LogReg.Log(ex);
					result = ResultDetailed.Result.FAIL;
					return null;
				}

				// Replace the unsigned properties of the signer information of the PKCS7 Object
				AttributeTable unsAttr = new AttributeTable(aux);
				// SignerInformation is immutable, so a new one with the new unsigned table
				// replaces the old signer in a copy of the CMS.
				importedsigner = SignerInformation.ReplaceUnsignedAttributes(importedsigner, unsAttr);

				// Add the signer information to the PKCS7 Object
				SignerInformationStore cmsSignedInfo = new SignerInformationStore(new ArrayList() { importedsigner });

				// Create the signed reply
				return CmsSignedData.ReplaceSigners(cms, cmsSignedInfo);
			} catch (Exception ex) {
				sign.LogReg.Log("Internal timeStamp failed.");
				sign.LogReg.Log(ex);
				throw new SignException("Internal Error. TimeStamp Creation.");
			}
		}

		private void GetHashFromData(DataToSign data, DigestAlgorithm alg, bool copyStream) {

		}
	}
}
