/*
 * Signs an XML document as an enveloped XAdES signature and writes the signed document to an
 * output stream. DoSignatureToFile resolves the output path, parses the input and detects its
 * signature format with getFormat. It rejects documents that already carry a signature, then hands
 * off to BuildSignature. BuildSignature builds the ds:Signature tree and inserts it into the
 * document. It then fills in the reference digests, signs the SignedInfo hash through _cryptHash,
 * may add a timestamp, and writes the canonicalized document. The SignConfig passed to
 * DoSignatureToFile is kept in a field that _cryptHash reads, and token-based keys also need
 * SetPKCS11 to have been called first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509.Store;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using System.Collections;
using Org.Melrotor.MisaTo.PKCS11_proxy;

using Org.Melrotor.MisaTo.API_verificacion.XAdES;
using Org.Melrotor.MisaTo.API_verificacion.XAdES.MS;



namespace Org.Melrotor.MisaTo.API_Firma.Crypto {


	/// <summary>
	/// Clase para la generación de firmas en formato XAdES
	/// </summary>
	public class XMLSignatureEngine {

		/// <summary>
		/// Token controller used only by the PKCS11 branch of _cryptHash; while it is null, that
		/// branch ends in a CryptographicException.
		/// </summary>
		private PKCS11Control pkcs11_control;

		/// <summary>
		/// Stores the last hash crypted
		/// </summary>
		public string lastHashCrypted;

		/// <summary>
		/// Bound to the prefix "ds" by getNamespaceManager and used for every XMLDSig element
		/// created here; the enveloped-signature XPath in getHashNodeContent relies on that prefix.
		/// </summary>
		private const string XMLDSIG_URI = "http://www.w3.org/2000/09/xmldsig#";
		/// <summary>
		/// Bound to the prefix "etsi" and used for all XAdES qualifying-property elements built in
		/// BuildSignature.
		/// </summary>
		private const string ETSI_URI = "http://uri.etsi.org/01903/v1.3.2#";

		/// <summary>
		/// Set at the start of each DoSignatureToFile call and read later by _cryptHash to reach
		/// the certificate manager, so a second call on the same instance replaces the
		/// configuration of the first.
		/// </summary>
		SignConfig sign;

		/// <summary>
		/// Establece el control de dispositivos PKCS11 – Tarjeta/USB
		/// </summary>
		public void SetPKCS11(PKCS11Control pkcs11_control)
		{
			// Stored as given with no checks; passing null makes later token signatures fail with
			// "Error in PKCS11".
			this.pkcs11_control = pkcs11_control;
		}
		

		/// <summary>
		/// Inicia el proceso de firma en formato XAdES
		/// </summary>
		/// <param name="sign">Conjunto de parámetros para la firma</param>
		/// <param name="data">Datos que se desean firmar</param>
		/// <returns>Resultado de la operación</returns>
		[CLSCompliant(false)]
		public ResultDetailed DoSignatureToFile(SignConfig sign, DataToSign data) {
			/* Validamos la entrada */
			if (!data.IsStream()) {
				// Only stream-backed input is accepted, and this case throws instead of returning
				// FAIL, so no status change is recorded for it.
				throw new Exception("DoSignatureToFile requiere DataToSign por Stream");
			}
			// The named stream collection receives the output under the key "outfile", which
			// BuildSignature opens at the very end to write the signed document.
			IOStreams streams = data.outStreams;
			this.sign = sign;
			string path_salida = null;
			try {
				// The output mode derives the target path from the input file name and the
				// configuration; a null result is treated as a file-access failure.
				path_salida = sign.genericConfig.modoDeSalida.getPathSalida(data.FileName, sign);
				if (path_salida == null) {
					throw new IOException(Lang.getString("Problem on file access"));
				}
				// A new "outfile" entry is added only when the output path differs, by string
				// value, from the input file name.
				if (path_salida!=data.FileName) {
					streams.Add("outfile", path_salida);
				}
			} catch (IOException ex) {
				// Path failures are logged, the file is marked ERROR and a FAIL result is returned
				// before any XML is read.
				sign.LogReg.Log(ex);
				sign.change_status(data.FileName, status.ERROR, ex.Message);
				return new ResultDetailed(ResultDetailed.Result.FAIL, ex.Message);
			}
			// PROCESSING is reported only once an output location is known.
			sign.change_status(data.FileName, status.PROCESSING);

			try {
				/* Cargamos el documento XML original */
				XmlDocument doc = new XmlDocument();
				// Whitespace handling at load time determines which text nodes reach the canonical
				// bytes that are later hashed and written, so changing these settings changes the
				// signed content.
				XmlReaderSettings settings = new XmlReaderSettings();
				settings.IgnoreWhitespace = true;
				XmlParserContext context = new XmlParserContext(null, null, "", XmlSpace.Preserve);
				XmlReader xmlReader = XmlReader.Create(data.OpenStream(), settings, context);
				if (xmlReader == null) {
					return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Error processing XML document."));
				}
				// Parse errors throw here and are turned by the outer catch into an ERROR status
				// and a FAIL result.
				doc.Load(xmlReader);
				// The detected format supplies every XPath used later: the detection expression,
				// the data to sign and the parent that receives the Signature.
				XMLSignatureFormat format = getFormat(doc);
				if (format==null) {
					sign.change_status(data.FileName, status.ERROR, Lang.getString("Unrecognized XML format."));
					return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("Unrecognized XML format."));
				}
				// This manager carries the format's prefixes plus ds and etsi, and it is reused
				// for all later queries on this document.
				XmlNamespaceManager manager = getNamespaceManager(doc, format);

				// si hay firmas anteriores salimos
				if (this.hasOlderSignatures(format, doc, manager)) {
					// Only documents without a ds:Signature directly under the format's signature
					// parent are signed; any existing one causes rejection.
					sign.change_status(data.FileName, status.ERROR, Lang.getString("XML document already signed."));
					return new ResultDetailed(ResultDetailed.Result.FAIL, Lang.getString("XML document already signed."));
				}

				/* Generamos la firma final y la escribimos en el fichero de salida */
				BuildSignature(format, doc, manager, sign, streams);

				// FINISHED is set before the streams are closed; the streams are closed only on
				// this success path.
				sign.change_status(data.FileName, status.FINISHED);

				streams.CloseAll();
				return ResultDetailed.Result.OK;
			}
			catch (Exception ex) {
				// Any failure while building, signing, timestamping or writing ends here with
				// status ERROR and the exception message as the result text.
				sign.change_status(data.FileName, status.ERROR, ex.Message);
				return new ResultDetailed(ResultDetailed.Result.FAIL, ex.Message);
			}
		}

		/// <summary>
		/// Obtener el formato de firma para un documento XML
		/// </summary>
		/// <param name="doc">Documento XML</param>
		/// <returns>Formato de firma asociado</returns>
		public static XMLSignatureFormat getFormat(XmlDocument doc) {
			// A null document yields null, which callers treat the same as an unrecognized format.
			if (doc == null) {
				return null;
			}

			XMLSignatureFormat ret = null;
			XmlNamespaceManager mgr = null;

			// Formats are tried in list order and the first whose detection XPath matches at least
			// one node wins, so list order decides between formats that could both match a
			// document.
			foreach (XMLSignatureFormat format in XMLSignatureFormat.formats) {
				// Each format's own prefixes must be registered before its detection XPath can be
				// evaluated.
				mgr = getNamespaceManager(doc, format);
				XmlNodeList list = doc.SelectNodes(format.XPathDetect, mgr);
				if ((list != null) && (list.Count > 0)) {
					ret = format;
					break;
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Obtiene el hash del contenido firmado del doc
		/// </summary>
		/// <param name="format">Formato de firma</param>
		/// <param name="doc">Nodo a clasificar</param>
		/// <param name="mgr">Acceso a los nodos</param>
		/// <param name="transformEnveloped">Infraestructura de transformación</param>
		/// <param name="alg">Algoritmo utilizado</param>
		/// <returns>Hash</returns>
		private byte[] getHashNodeContent(XMLSignatureFormat format, XmlDocument doc, XmlNamespaceManager mgr, XmlNode transformEnveloped, string alg) {
			XmlNode node;
			// An empty data XPath means the whole document is the signed content; otherwise the
			// first match is used, and BuildSignature has already required exactly one match
			// through getStartPointer.
			if (format.XPathSignatureData == "") {
				node = doc;
			} else {
				node = doc.SelectNodes(format.XPathSignatureData, mgr)[0];
			}
			// This XPath filter performs the enveloped-signature transform relative to the
			// transform node. For a node outside any signature, its own Signature count is 0 and
			// the union with the transform's enclosing Signature gives 1, so 1 > 0 keeps it. For a
			// node inside the new Signature, both counts are 1, so 1 > 1 drops it.
			XMLXPathTransform envelopedTransform = XMLXPathTransform.Create(transformEnveloped, mgr, "count(ancestor-or-self::ds:Signature | here()/ancestor::ds:Signature[1]) > count(ancestor-or-self::ds:Signature)");
			// The data subtree is filtered through the enveloped transform, then canonicalized and
			// hashed by the stream overload.
			XMLOutputTransform output = new XMLOutputTransform(node.SelectNodes(XMLUtilities.CompletePath("."), mgr));
			return getHashNode(envelopedTransform.getXmlTransform(output), mgr, alg);
		}

		/// <summary>
		/// Obtiene el hash de un nodo del doc
		/// </summary>
		/// <param name="node">Nodo a clasificar</param>
		/// <param name="mgr">Acceso a los nodos</param>
		/// <param name="alg">Algoritmo utilizado</param>
		/// <returns>Hash</returns>
		private byte[] getHashNode(XmlNode node, XmlNamespaceManager mgr, string alg) {
			// Used for SignedProperties, KeyInfo and SignedInfo only after the Signature element
			// has been attached to the document, so each subtree is canonicalized in its final
			// position with its in-scope namespaces.
			XMLOutputTransform output = new XMLOutputTransform(node.SelectNodes(XMLUtilities.CompletePath(".")));
			return getHashNode(output, mgr, alg);
		}

		/// <summary>
		/// Obtiene el hash de un flujo de nodos del doc
		/// </summary>
		/// <param name="xnlOutput">Flujo del documento</param>
		/// <param name="mgr">Acceso a los nodos</param>
		/// <param name="alg">Algoritmo utilizado</param>
		/// <returns>Hash</returns>
		private byte[] getHashNode(XMLOutputTransform xnlOutput, XmlNamespaceManager mgr, string alg) {
			/* Creamos la infraestructura para obtener el hash */
			Digest digest = Digest.CreateDigest(alg);
			// Inclusive canonicalization without comments, which matches the
			// CanonicalizationMethod written into SignedInfo; its output stream is fed straight
			// into the digest.
			XmlDsigC14NTransform transform = new XmlDsigC14NTransform();
			transform.LoadInput(xnlOutput.getNodeList());
			Stream streamResult = (Stream)transform.GetOutput(typeof(Stream));
			digest.updateStream(streamResult);

			return digest.getHash();
		}

		/// <summary>
		/// Posición de inicio de firma en el documento
		/// </summary>
		/// <param name="doc">Documento XML</param>
		/// <param name="mgr"></param>
		/// <returns></returns>
		private XmlNode getStartPointer(XMLSignatureFormat format, XmlDocument doc, XmlNamespaceManager mgr) {
			// The whole document is the start node when the data XPath is empty.
			if (format.XPathSignatureData == "") {
				return doc;
			}
			XmlNodeList nodes=doc.SelectNodes(format.XPathSignatureData, mgr);
			// Zero or several matches give null, and BuildSignature then aborts before writing
			// anything.
			if (nodes.Count==1) {
				return nodes[0];
			}
			return null;

		}

		/// <summary>
		/// Obtiene un Id con número aleatorio longitud fija
		/// </summary>
		/// <returns></returns>
		string getUnique(string p) {
			// The suffix is a random integer in the range 0 to 99999999, so its length varies. For
			// example, "Signature" plus 4821 gives "Signature4821".
			SecureRandom random = new SecureRandom();
			return p + random.Next(100000000).ToString();
		}

		/// <summary>
		/// Devuelve el manejador de espacio de nombres
		/// </summary>
		/// <param name="doc">documento fuente</param>
		/// <returns>Manejador de Namespaces</returns>
		public static XmlNamespaceManager getNamespaceManager(XmlDocument doc, XMLSignatureFormat format) {
			// Format prefixes are added first and ds and etsi afterwards, so if a format maps
			// either prefix, the fixed XMLDSig and XAdES URIs replace that mapping.
			XmlNamespaceManager mgr = new XmlDsigContext((NameTable)doc.NameTable, (XmlNodeList)null);
			if (format.Namespaces != null) {
				foreach (KeyValuePair<string, string> kv in format.Namespaces) {
					mgr.AddNamespace(kv.Key, kv.Value);
				}
			}
			mgr.AddNamespace("ds", XMLDSIG_URI);
			mgr.AddNamespace("etsi", ETSI_URI);

			return mgr;
		}

		/// <summary>
		/// Devuelve si el fichero tiene firmas previas
		/// </summary>
		/// <param name="format">Formato del documento</param>
		/// <param name="contentXML">COntebbuo del documento</param>
		/// <param name="mgr">Manejador para el espacio de nombres</param>
		/// <returns>Si el documento esta firmado</returns>
		internal bool hasOlderSignatures(XMLSignatureFormat format, XmlDocument contentXML, XmlNamespaceManager mgr)
		{
			// Only ds:Signature elements that are direct children of the signature parent are
			// counted; signatures located elsewhere do not block signing.
			XmlNodeList signatures = contentXML.SelectNodes(format.XPathSignatureFather + "/ds:Signature", mgr);
			return signatures.Count > 0;
		}

		/// <summary>
		/// Construye el proceso de firma
		/// </summary>
		/// <param name="format"></param>
		/// <param name="doc"></param>
		/// <param name="mgr"></param>
		/// <param name="sign"></param>
		/// <param name="streams"></param>
		private void BuildSignature(XMLSignatureFormat format, XmlDocument doc, XmlNamespaceManager mgr, SignConfig sign, IOStreams streams)
		{
			// signAlgorithm names the digest used for every hash below, and its URL form is
			// written as the DigestMethod of all three references.
			string signAlgorithm = sign.signAlgorithm;
			string urlAlgorithm = XMLDigest.getUrlDigest(signAlgorithm);

			List<XmlNode> topElements = new List<XmlNode>();
			// Top-level comments, processing instructions, whitespace and doctype nodes are
			// dropped so they are neither hashed nor written. They are collected first because
			// removing them while enumerating ChildNodes would disturb the enumeration.
			foreach (XmlNode node in doc.ChildNodes) {
				if (node.NodeType != XmlNodeType.XmlDeclaration && node.NodeType != XmlNodeType.Element) {
					topElements.Add(node);
				}
			}
			foreach (XmlNode node in topElements) {
				doc.RemoveChild(node);
			}

			// The start node must be located after the cleanup above so the data XPath runs on the
			// trimmed document.
			XmlNode startPointer = getStartPointer(format, doc, mgr);
			// With no start node, which happens when the data XPath matches zero or several nodes,
			// the method throws without writing anything.
			if (startPointer == null) {
				throw new Exception("Imposible obtener el nodo de datos a firmar");
			}

			XmlAttribute attr;

			XMLOutputTransform signedNode = new XMLOutputTransform(startPointer.SelectNodes(XMLUtilities.CompletePath(".")));

			// Every Id is random and several are cross-referenced. The reference Id is the target
			// of DataObjectFormat/ObjectReference, signatureID is the QualifyingProperties target,
			// and the SignedProperties and KeyInfo Ids are the URIs of the first two references.
			string referenceID = getUnique("Reference-ID-");
			string signatureID = getUnique("Signature");
			string signedPropertiesID = getUnique(signatureID + "-SignedProperties");
			string signedPropertiesIDValue = getUnique("SignedPropertiesID");
			string signedInfoID = getUnique("Signature-SignedInfo");
			string signatureValueID = getUnique("SignatureValue");
			string certificateInfoID = getUnique("Certificate");
			string keyInfoID = getUnique(signatureID + "-Object");

			/* Cálculo del primer Digest. Algoritmo de cálculo sobre el nodo raíz que contiene todo el XML. */
			 
			XmlDsigC14NTransform transform = new XmlDsigC14NTransform();

			transform.LoadInput(signedNode.getNodeList());
			Stream streamResult = (Stream)transform.GetOutput(typeof(Stream));
			Digest.CreateDigest(signAlgorithm).updateStream(streamResult);
			
			/* Calculo del segundo Digest. Algoritmo de cálculo sobre el certificado actual. */
			 
			Digest digest = Digest.CreateDigest(signAlgorithm);
			// The DigestMethod URL for the certificate digest comes from the digest object's own
			// algorithm id rather than from signAlgorithm directly.
			string digestMethod = XMLDigest.getUrlDigest(digest.digestAlg.id);

			/* Construimos DigestMethod */
			XmlNode cDigestMethod = doc.CreateElement("ds", "DigestMethod", XMLDSIG_URI);
			XmlAttribute attribDigestMethod = doc.CreateAttribute("Algorithm");
			attribDigestMethod.Value = digestMethod;
			cDigestMethod.Attributes.Append(attribDigestMethod);

			/* Construimos CertDigest */
			XmlNode cCertDigest = doc.CreateElement("etsi", "CertDigest", ETSI_URI);
			cCertDigest.AppendChild(cDigestMethod);
			
			/* Construimos DigestValue */
			XmlNode cDigestValue = doc.CreateElement("ds", "DigestValue", XMLDSIG_URI);
			// The certificate digest is taken over the DER encoding of the signing certificate.
			digest.updateBlock(sign.certConfig.mgr.GetCertificateBC().GetEncoded());
			cDigestValue.AppendChild(doc.CreateTextNode(Convert.ToBase64String(digest.getHash())));
			cCertDigest.AppendChild(cDigestValue);
			
			/* Empaquetamos en Cert */
			XmlNode rDigestValue = cCertDigest;
			cCertDigest = doc.CreateElement("etsi", "Cert", ETSI_URI);
			cCertDigest.AppendChild(rDigestValue);


			/* Construimos IssuerSerial. Información del emisor para añadir a SigningCertificate */
			XmlNode cIssuerSerial = doc.CreateElement("etsi", "IssuerSerial", ETSI_URI);
			// The variable moves into IssuerSerial so that the issuer name and serial number
			// created next become its children.
			cCertDigest.AppendChild(cIssuerSerial);
			cCertDigest=cIssuerSerial;
			
			/* Construimos X509IssuerName */
			XmlNode cX509IssuerName = doc.CreateElement("ds", "X509IssuerName", XMLDSIG_URI);
			// The issuer DN is rendered in reversed order with RFC 2253 attribute symbols.
			cX509IssuerName.AppendChild(doc.CreateTextNode(sign.certConfig.mgr.GetCertificateBC().IssuerDN.ToString(true, X509Name.RFC2253Symbols)));
			cCertDigest.AppendChild(cX509IssuerName);
			
			/* Construimos X509SerialNumber */
			XmlNode cX509SerialNumber = doc.CreateElement("ds", "X509SerialNumber", XMLDSIG_URI);
			// The serial number is written in decimal, taken from the first certificate of the
			// simple chain.
			cX509SerialNumber.AppendChild(doc.CreateTextNode(sign.certConfig.mgr.GetSimpleChain()[0].SerialNumber.ToString()));
			cCertDigest.AppendChild(cX509SerialNumber);
			
			/* Empaquetamos en SigningCertificate */
			rDigestValue = cCertDigest.ParentNode;
			cCertDigest = doc.CreateElement("etsi", "SigningCertificate", ETSI_URI);
			cCertDigest.AppendChild(rDigestValue);

			/* Construimos SigningTime*/
			XmlNode cty = doc.CreateElement("etsi", "SignedSignatureProperties", ETSI_URI);
			cty.AppendChild(cCertDigest);

			XmlNode cSigningTime = doc.CreateElement("etsi", "SigningTime", ETSI_URI);
			string signingTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
			cSigningTime.AppendChild(doc.CreateTextNode(signingTime));
			// SigningTime is inserted ahead of SigningCertificate so it is the first child. It is
			// local time with its UTC offset, in a form such as yyyy-MM-ddTHH:mm:ss+01:00.
			cty.InsertBefore(cSigningTime, cty.ChildNodes[0]);

			/* Construimos SignaturePolicyIdentifier => SignaturePolicyId => SigPolicyId */
			XmlNode cSignaturePolicyIdentifier = doc.CreateElement("etsi", "SignaturePolicyIdentifier", ETSI_URI);
			cty.AppendChild(cSignaturePolicyIdentifier);
			cty = cSignaturePolicyIdentifier;

			XmlNode cSignaturePolicyId = doc.CreateElement("etsi", "SignaturePolicyId", ETSI_URI);
			cty.AppendChild(cSignaturePolicyId);
			cty = cSignaturePolicyId;

			XmlNode cSigPolicyId = doc.CreateElement("etsi", "SigPolicyId", ETSI_URI);
			cty.AppendChild(cSigPolicyId);
			cty = cSigPolicyId;

			/* Añadimos Identifier con la URI de la política de firma según Facturae */
			XmlNode cIdentifier = doc.CreateElement("etsi", "Identifier", ETSI_URI);
			// The policy identifier and its description are fixed literals, not configuration
			// values.
			cIdentifier.AppendChild(doc.CreateTextNode("http://www.facturae.es/politica_de_firma_formato_facturae/politica_de_firma_formato_facturae_v3_1.pdf"));
			cty.AppendChild(cIdentifier);

			/* Añadimos Description */
			XmlNode cDescription = doc.CreateElement("etsi", "Description", ETSI_URI);
			cDescription.AppendChild(doc.CreateTextNode("Política de Firma FacturaE v3.1"));
			cty.AppendChild(cDescription);

			/* Pasamos al pariente */
			cty = cty.ParentNode;

			/* Construimos SigPolicyHash => DigestMethod, DigestValue */
			XmlNode cSigPolicyHash = doc.CreateElement("etsi", "SigPolicyHash", ETSI_URI);
			cty.AppendChild(cSigPolicyHash);
			cty = cSigPolicyHash;

			// Both the policy hash method and the policy hash value are literals; nothing in this
			// code computes them.
			XmlNode cDigestValu = doc.CreateElement("ds", "DigestMethod", XMLDSIG_URI);
			attribDigestMethod = doc.CreateAttribute("Algorithm");
			attribDigestMethod.Value = "http://www.w3.org/2000/09/xmldsig#sha1";
			cDigestValu.Attributes.Append(attribDigestMethod);
			cty.AppendChild(cDigestValu);

			cDigestValu = doc.CreateElement("ds", "DigestValue", XMLDSIG_URI);
			cDigestValu.AppendChild(doc.CreateTextNode("Ohixl6upD6av8N7pEvDABhEL6hM="));
			cty.AppendChild(cDigestValu);

			/* Pasamos al pariente SignedSignatureProperties */
			cty = cty.ParentNode.ParentNode.ParentNode;
			XmlNode cSignerRole = doc.CreateElement("etsi", "SignerRole", ETSI_URI);
			cty.AppendChild(cSignerRole);
			cty = cSignerRole;

			XmlNode cClaimedRoles = doc.CreateElement("etsi", "ClaimedRoles", ETSI_URI);
			cty.AppendChild(cClaimedRoles);
			cty = cClaimedRoles;

			XmlNode cClaimedRole = doc.CreateElement("etsi", "ClaimedRole", ETSI_URI);
			// The claimed role is always the fixed text "emisor".
			cClaimedRole.AppendChild(doc.CreateTextNode("emisor"));
			cty.AppendChild(cClaimedRole);

			/* Pasamos al pariente */
			cty = cty.ParentNode.ParentNode;

			/* Empaquetamos en SignedProperties */
			XmlNode cSignedProperties = doc.CreateElement("etsi", "SignedProperties", ETSI_URI);
			// Keeps a handle on SignedProperties because the variable is reused below; this node
			// is hashed for the first reference.
			XmlNode etsiSigProps = cSignedProperties;
			attr = doc.CreateAttribute("Id");
			attr.Value = signedPropertiesID;
			cSignedProperties.Attributes.Append(attr);
			cSignedProperties.AppendChild(cty);

			XmlNode cSignedDataObjectProperties = doc.CreateElement("etsi", "SignedDataObjectProperties", ETSI_URI);
			cSignedProperties.AppendChild(cSignedDataObjectProperties);
			cSignedProperties = cSignedDataObjectProperties;

			XmlNode cDataObjectFormat = doc.CreateElement("etsi", "DataObjectFormat", ETSI_URI);
			attr = doc.CreateAttribute("ObjectReference");
			// Points at the Id of the data reference created further down, tying the description
			// and MIME type to the signed content.
			attr.Value = "#" + referenceID;
			cDataObjectFormat.Attributes.Append(attr);
			cSignedProperties.AppendChild(cDataObjectFormat);
			cSignedProperties = cDataObjectFormat;

			XmlNode cDecription = doc.CreateElement("etsi", "Description", ETSI_URI);
			cDecription.AppendChild(doc.CreateTextNode("Factura electrónica"));
			cSignedProperties.AppendChild(cDecription);

			XmlNode cMimeType = doc.CreateElement("etsi", "MimeType", ETSI_URI);
			cMimeType.AppendChild(doc.CreateTextNode("text/xml"));
			cSignedProperties.AppendChild(cMimeType);

			/* Pasamos al pariente */
			cSignedProperties = cSignedProperties.ParentNode.ParentNode;
			XmlNode propiedadesElementoFirmado = doc.CreateElement("etsi", "QualifyingProperties", ETSI_URI);
			// Keeps QualifyingProperties so UnsignedProperties can be attached to it after
			// signing.
			XmlNode propiedadesElementoFirmado1 = propiedadesElementoFirmado;
			attr = doc.CreateAttribute("Target");
			attr.Value = "#" + signatureID;
			propiedadesElementoFirmado.Attributes.Append(attr);
			propiedadesElementoFirmado.AppendChild(cSignedProperties);

			cSignedProperties = propiedadesElementoFirmado;
			// A ds:Object with its own Id wraps QualifyingProperties; no reference points at this
			// Object.
			XmlNode cKeyInfo = doc.CreateElement("ds", "Object", XMLDSIG_URI);
			attr = doc.CreateAttribute("Id");
			attr.Value = keyInfoID;
			cKeyInfo.Attributes.Append(attr);
			cKeyInfo.AppendChild(cSignedProperties);

			/* Añadimos la información del certificado de firma */
			XmlNode keyInfo = doc.CreateElement("ds", "KeyInfo", XMLDSIG_URI);
			cty = keyInfo;
			attr = doc.CreateAttribute("Id");
			attr.Value = certificateInfoID;
			cty.Attributes.Append(attr);

			cSignedProperties = doc.CreateElement("ds", "X509Data", XMLDSIG_URI);
			cty.AppendChild(cSignedProperties);
			cty = cSignedProperties;

			// Every certificate returned by GetChain is written, in order, as base64 DER inside
			// X509Data.
			CertificateInfo[] chain=sign.certConfig.mgr.GetChain();
			Org.BouncyCastle.X509.X509Certificate originalCert=sign.certConfig.mgr.GetCertificateBC();
			for(int i=0;i<chain.Length;i++) {
				cSignedProperties = doc.CreateElement("ds", "X509Certificate", XMLDSIG_URI);
				string d=Convert.ToBase64String(chain[i].certificate.GetEncoded());
				cSignedProperties.AppendChild(doc.CreateTextNode(d));
				cty.AppendChild(cSignedProperties);
			}
			// The cursor goes back up to KeyInfo so KeyValue becomes a sibling of X509Data.
			cty = cty.ParentNode;
			cSignedProperties = doc.CreateElement("ds", "KeyValue", XMLDSIG_URI);
			cty.AppendChild(cSignedProperties);
			cty = cSignedProperties;

			/* La siguiente llamada puede generar una excepción: Falla para certificados que no son de tipo RSA */
			if (originalCert == null || !(originalCert.GetPublicKey() is RsaKeyParameters))
			{
				throw new Exception("La firma XML solo está soportada con clave RSA");
			}
			RsaKeyParameters rkp = (RsaKeyParameters)originalCert.GetPublicKey();
			cSignedProperties = doc.CreateElement("ds", "RSAKeyValue", XMLDSIG_URI);
			cty.AppendChild(cSignedProperties);
			cty = cSignedProperties;

			cSignedProperties = doc.CreateElement("ds", "Modulus", XMLDSIG_URI);
			// Unsigned big-endian modulus, base64 with a line break every 76 characters, with CRLF
			// turned into LF. Keeping only LF matters because canonicalization would write a
			// carriage return as a character reference. A 2048-bit modulus is 256 bytes, which
			// gives 344 characters on 5 lines.
			cSignedProperties.AppendChild(doc.CreateTextNode(Convert.ToBase64String(rkp.Modulus.ToByteArrayUnsigned(), Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n")));
			cty.AppendChild(cSignedProperties);
			cSignedProperties = doc.CreateElement("ds", "Exponent", XMLDSIG_URI);
			// For example, the common exponent 65537 gives the bytes 01 00 01, which encode as
			// "AQAB".
			cSignedProperties.AppendChild(doc.CreateTextNode(Convert.ToBase64String(rkp.Exponent.ToByteArrayUnsigned())));
			cty.AppendChild(cSignedProperties);

			/* Construimos la signed_Info que se va a firmar */

			/* signed_Info */
			XmlNode objectSignedInfo = doc.CreateElement("ds", "SignedInfo", XMLDSIG_URI);
			attr = doc.CreateAttribute("Id");
			attr.Value = signedInfoID;
			objectSignedInfo.Attributes.Append(attr);

			/* CanonicalizationMethod */
			cSignedProperties = doc.CreateElement("ds", "CanonicalizationMethod", XMLDSIG_URI);
			attr = doc.CreateAttribute("Algorithm");
			// Declares the same inclusive canonicalization, without comments, that getHashNode
			// applies when hashing SignedInfo and the other referenced nodes.
			attr.Value = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
			cSignedProperties.Attributes.Append(attr);
			objectSignedInfo.AppendChild(cSignedProperties);

			/* SignatureMethod */
			cSignedProperties = doc.CreateElement("ds", "SignatureMethod", XMLDSIG_URI);
			attr = doc.CreateAttribute("Algorithm");
			// The signature algorithm URL is derived from the same signAlgorithm name used for the
			// digests.
			attr.Value = XMLSignAlgorithm.getAlgorithmURL(signAlgorithm);
			cSignedProperties.Attributes.Append(attr);
			objectSignedInfo.AppendChild(cSignedProperties);

			/* First Reference = SignedProperties. Se calcula el DigestValue en el proceso del cálculo final */
			cSignedProperties = doc.CreateElement("ds", "Reference", XMLDSIG_URI);
			attr = doc.CreateAttribute("Id");
			attr.Value = signedPropertiesIDValue;
			cSignedProperties.Attributes.Append(attr);
			attr = doc.CreateAttribute("URI");
			attr.Value = "#" + signedPropertiesID;
			cSignedProperties.Attributes.Append(attr);
			attr = doc.CreateAttribute("Type");
			attr.Value = "http://uri.etsi.org/01903#SignedProperties";
			cSignedProperties.Attributes.Append(attr);

			cty = doc.CreateElement("ds", "DigestMethod", XMLDSIG_URI);
			attr = doc.CreateAttribute("Algorithm");
			attr.Value = urlAlgorithm;
			cty.Attributes.Append(attr);
			cSignedProperties.AppendChild(cty);

			cty = doc.CreateElement("ds", "DigestValue", XMLDSIG_URI);
			XmlNode valuedigestNode3 = doc.CreateTextNode("Pending");
			cty.AppendChild(valuedigestNode3);
			cSignedProperties.AppendChild(cty);

			objectSignedInfo.AppendChild(cSignedProperties);

			/* Second Reference = Key. Se calcula el DigestValue en el proceso del cálculo final */
			cSignedProperties = doc.CreateElement("ds", "Reference", XMLDSIG_URI);
			attr = doc.CreateAttribute("URI");
			attr.Value = "#" + certificateInfoID;
			cSignedProperties.Attributes.Append(attr);

			cty = doc.CreateElement("ds", "DigestMethod", XMLDSIG_URI);
			attr = doc.CreateAttribute("Algorithm");
			attr.Value = urlAlgorithm;
			cty.Attributes.Append(attr);
			cSignedProperties.AppendChild(cty);

			cty = doc.CreateElement("ds", "DigestValue", XMLDSIG_URI);
			XmlNode valuedigestNode2 = doc.CreateTextNode("Pending");
			cty.AppendChild(valuedigestNode2);
			cSignedProperties.AppendChild(cty);

			objectSignedInfo.AppendChild(cSignedProperties);

			/* Third Reference = Node signed XML. Se calcula el DigestValue en el proceso del cálculo final */
			cSignedProperties = doc.CreateElement("ds", "Reference", XMLDSIG_URI);
			attr = doc.CreateAttribute("URI");
			// The data XPath string is copied verbatim into URI. An empty XPath gives URI "",
			// which in XMLDSig means the whole document, matching getHashNodeContent's use of the
			// document node.
			attr.Value = format.XPathSignatureData;
			cSignedProperties.Attributes.Append(attr);
			attr = doc.CreateAttribute("Id");
			attr.Value = referenceID;
			cSignedProperties.Attributes.Append(attr);

			cty = doc.CreateElement("ds", "Transforms", XMLDSIG_URI);
			cSignedProperties.AppendChild(cty);
			/* Información para el cálculo del DigestValue */
			XmlNode rxt = doc.CreateElement("ds", "Transform", XMLDSIG_URI);
			XmlNode rxt2 = rxt;
			attr = doc.CreateAttribute("Algorithm");
			attr.Value = "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
			rxt.Attributes.Append(attr);
			cty.AppendChild(rxt);
			cty = cty.ParentNode;

			cty = doc.CreateElement("ds", "DigestMethod", XMLDSIG_URI);
			attr = doc.CreateAttribute("Algorithm");
			attr.Value = urlAlgorithm;
			cty.Attributes.Append(attr);
			cSignedProperties.AppendChild(cty);

			cty = doc.CreateElement("ds", "DigestValue", XMLDSIG_URI);
			XmlNode valuedigestNode = doc.CreateTextNode("Pending");
			cty.AppendChild(valuedigestNode);
			cSignedProperties.AppendChild(cty);

			objectSignedInfo.AppendChild(cSignedProperties);

			// SignatureValue stays empty until the SignedInfo hash has been signed below.
			XmlNode firmaNodo = doc.CreateElement("ds", "SignatureValue", XMLDSIG_URI);
			attr = doc.CreateAttribute("Id");
			attr.Value = signatureValueID;
			firmaNodo.Attributes.Append(attr);

			// Children are appended in XMLDSig order: SignedInfo, SignatureValue, KeyInfo, then
			// the Object holding the qualifying properties.
			cSignedProperties = doc.CreateElement("ds", "Signature", XMLDSIG_URI);
			attr = doc.CreateAttribute("Id");
			attr.Value = signatureID;
			cSignedProperties.Attributes.Append(attr);

			// Copied into a local flag so a failed timestamp request can suppress
			// UnsignedProperties without touching the configuration.
			bool usesTS = false;
			if (sign.timeStampConfig.useTS)
			{
				usesTS = true;
			}
			cSignedProperties.AppendChild(objectSignedInfo);
			cSignedProperties.AppendChild(firmaNodo);
			cSignedProperties.AppendChild(keyInfo);
			cSignedProperties.AppendChild(cKeyInfo);
			XmlNodeList signatureParentList = doc.SelectNodes(format.XPathSignatureFather, mgr);
			// The signature parent XPath must match exactly one node, otherwise nothing is
			// written.
			if (signatureParentList.Count != 1)
			{
				throw new Exception("Imposible obtener posición de firma XML");
			}
			// The Signature is attached before any digest is computed. This lets the enveloped
			// filter find its ancestor Signature and lets subtrees be hashed in their final
			// context.
			signatureParentList[0].AppendChild(cSignedProperties);

			
			// The three reference digests must be filled in before SignedInfo is hashed, because
			// they are part of SignedInfo's canonical bytes.
			byte[] hash = getHashNode(etsiSigProps, mgr, signAlgorithm);
			valuedigestNode3.Value = Convert.ToBase64String(hash);

			hash = getHashNode(keyInfo, mgr, signAlgorithm);
			valuedigestNode2.Value = Convert.ToBase64String(hash);
			
			// The data digest is computed with the Signature already in place; the enveloped
			// filter keeps it out of the hashed node set.
			hash = getHashNodeContent(format, doc, mgr, rxt2, signAlgorithm);
			valuedigestNode.Value = Convert.ToBase64String(hash);

			hash = getHashNode(objectSignedInfo, mgr, signAlgorithm);
			// The SignedInfo hash is signed as precomputed data, and its base64 result becomes the
			// SignatureValue text.
			hash = cryptHashDirect(hash, "1.2.840.113549.1.1.1", signAlgorithm);
			firmaNodo.AppendChild(doc.CreateTextNode(Convert.ToBase64String(hash)));

			/* Añadimos nodo UnsignedProperties (TimeStamp) */
			if (usesTS)
			{
				// UnsignedProperties is built separately and kept in propiedadesElementoFirmado2
				// so it can be attached only if a timestamp is obtained.
				propiedadesElementoFirmado = doc.CreateElement("etsi", "UnsignedProperties", ETSI_URI);
				XmlNode propiedadesElementoFirmado2 = propiedadesElementoFirmado;

				cty = doc.CreateElement("etsi", "UnsignedSignatureProperties", ETSI_URI);
				propiedadesElementoFirmado.AppendChild(cty);
				propiedadesElementoFirmado = cty;

				/***** Añadimos nodo TimeStamp *****/
				if (sign.timeStampConfig.useTS)
				{
					cty = doc.CreateElement("etsi", "SignatureTimeStamp", ETSI_URI);
					propiedadesElementoFirmado.AppendChild(cty);
					propiedadesElementoFirmado = cty;
					/* Canonicalization para cálculo del TSR */
					cty = doc.CreateElement("ds", "CanonicalizationMethod", XMLDSIG_URI);
					attr = doc.CreateAttribute("Algorithm");
					attr.Value = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
					cty.Attributes.Append(attr);
					propiedadesElementoFirmado.AppendChild(cty);
					/* Algoritmo de codificación del TSR */
					cty = doc.CreateElement("etsi", "EncapsulatedTimeStamp", ETSI_URI);
					// The timestamp covers the canonical bytes of the SignatureValue element, so
					// it must be requested after the SignatureValue text is appended. If the
					// time-stamp request does not return OK, the signature fails when
					// cancelIfBadTimeStamp is set and is otherwise written without the timestamp.
					byte[] signatureNode = new Canonicalization(Canonicalization.canonType.XML_COMM_C14N_20010315).DoCanonicalization(firmaNodo.SelectNodes(XMLUtilities.CompletePath(".")));
					TimeStampEngine timeStEngine = new TimeStampEngine();
					DataToSign dataTSR = new DataToSign(signatureNode);
					ResultDetailed rd;
					TimeStampResponse response = timeStEngine.DoSignatureToTSR(sign, dataTSR, out rd);
					if (rd == ResultDetailed.Result.OK) {
						// The timestamp token is stored as DER in base64 on a single line.
						cty.AppendChild(doc.CreateTextNode(Convert.ToBase64String(response.TimeStampToken.GetEncoded(), Base64FormattingOptions.None)));
					} else if (sign.timeStampConfig.cancelIfBadTimeStamp) {
						throw new Exception("Error obteniendo el sello de tiempo");
					} else {
						usesTS = false;
					}
					propiedadesElementoFirmado.AppendChild(cty);
				}

				// UnsignedProperties is added after signing, which leaves every digest unchanged
				// because neither it nor its Object is covered by any reference.
				if (usesTS) propiedadesElementoFirmado1.AppendChild(propiedadesElementoFirmado2);
			}

			XmlDeclaration xmldecl;
			Encoding encoding = null; ;
			xmldecl = null;
			// A declared encoding is honoured. An empty declared encoding or any UTF-8 encoding
			// becomes UTF-8 without a byte order mark, and an unknown encoding name aborts with
			// that name in the message.
			if (doc.ChildNodes[0].NodeType == XmlNodeType.XmlDeclaration) {
				xmldecl = (XmlDeclaration)doc.ChildNodes[0];
				if (!NortaRio.Utils.isEmpty(xmldecl.Encoding)) {
					try {
						encoding = Encoding.GetEncoding(xmldecl.Encoding);
					}
					catch {
						throw new Exception(Lang.getString("XML file has an invalid encoding") + ": '" + xmldecl.Encoding + "'");
					}
				}
				if (encoding == null || encoding is System.Text.UTF8Encoding) {
					encoding = new System.Text.UTF8Encoding(false);
				}
			}
			else {
				// Without a declaration, the output is written as UTF-8 without a byte order mark.
				xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
				encoding = new System.Text.UTF8Encoding(false);
			}

			Canonicalization canon=new Canonicalization(Canonicalization.canonType.XML_COMM_C14N_20010315);
			// The whole document, now including the Signature and any timestamp, is serialized
			// through the Canonicalization helper, and its bytes are read back as UTF-8 text.
			byte[] docCanon=canon.DoCanonicalization(doc.SelectNodes(XMLUtilities.CompletePath(".")));
			string CanonicalizedString=System.Text.Encoding.UTF8.GetString(docCanon);
			// For any other encoding, the text makes a round trip through that encoding with
			// XMLEncoderFallback applied. For example, ISO-8859-1 has the header name
			// "iso-8859-1", which differs from "UTF-8" after upper-casing.
			if (encoding.HeaderName.ToUpper() != "UTF-8") {
				Encoding encod = Encoding.GetEncoding(encoding.HeaderName, new XMLEncoderFallback(), DecoderFallback.ExceptionFallback);
				CanonicalizedString=encoding.GetString(encod.GetBytes(CanonicalizedString));
			}

			// FileMode.Create replaces any existing content at the output target.
			StreamWriter sw=new StreamWriter(streams.Open("outfile", FileMode.Create), encoding);
			// The declaration is written by hand ahead of the canonical text, always with the
			// upper-cased encoding name and standalone="yes".
			sw.WriteLine("<?xml version=\"1.0\" encoding=\"" + encoding.HeaderName.ToUpper() + "\" standalone=\"yes\" ?>");
			sw.Write(CanonicalizedString);
			sw.Close();
			
		}

		/// <summary>
		/// Firmar directamente un hash
		/// </summary>
		/// <param name="hash">Hash</param>
		/// <param name="encryptionOID">OID de encriptación</param>
		/// <param name="digestOID">OID del digest</param>
		/// <returns>Hash encriptado</returns>
		[CLSCompliant(false)]
		private byte[] cryptHashDirect(byte[] hash, string encryptionOID, string digestOID) {
			// Wraps the precomputed hash in a Digest so _cryptHash can sign it without hashing
			// again; the algorithm is looked up by name.
			Digest digest;
			digest = Digest.FromPrecalculatedData(DigestAlgorithm.FromName(digestOID), hash);
			return _cryptHash(digest, encryptionOID, digestOID);
		}

		/// <summary>
		/// Firmar un digest con información adicional
		/// </summary>
		/// <param name="digest">Información dle digest</param>
		/// <param name="encryptionOID">OID de encriptación</param>
		/// <param name="digestOID">OID del digest</param>
		/// <returns>Digest encriptado</returns>
		[CLSCompliant(false)]
		private byte[] _cryptHash(Digest digest, string encryptionOID, string digestOID)
		{
			// For software keys, up to three attempts are made in order: the PKCS#1 formatter on
			// an RSA crypto-service-provider key, the CryptoAPI helper, and a BouncyCastle PKCS#1
			// operation on the exported private key. Whatever signature results is then checked
			// against the public key.
			byte[] signedBytes = null;
			CertWithKey info = sign.certConfig.mgr.GetCertificateWithKey();
			if (info.Type == CertWithKey.certType.Software){

				signedBytes = null;
				Exception oldEx = null;
				bool isRsa = true;
				try {
					if (info.MS.PrivateKey is RSACryptoServiceProvider) {
						RSACryptoServiceProvider key = (RSACryptoServiceProvider)info.MS.PrivateKey;
						sign.LogReg.Log("Preparando firma RSA");
						RSAPKCS1SignatureFormatter signer = new RSAPKCS1SignatureFormatter(key);
						sign.LogReg.Log("Estableciendo algoritmo " + digest.digestAlg.GetName());
						signer.SetHashAlgorithm(digest.digestAlg.GetName());
						byte[] hash = digest.getHash();
						sign.LogReg.Log("Firmando Hash " + NortaRio.Utils.ToHex(hash));
						signedBytes = signer.CreateSignature(hash);
						sign.LogReg.Log("Retornado " + NortaRio.Utils.ToHex(signedBytes));
					} else {
						// Non-RSA software keys throw here, which sends them into the fallback
						// attempts below rather than out of the method.
						throw new Exception(Lang.getString("DSA not supported in XML signature"));
					}
				} catch (Exception ex) {
					try {
						sign.LogReg.Log("Intento 1");
						sign.LogReg.Log(ex);
						oldEx = ex;
						// The first failure is kept in oldEx so it can be rethrown if no verified
						// signature is produced.
						signedBytes = CryptoAPISignHelper.tryCryptoAPISignHash(digest, info.MS);
					} catch (Exception ex3) {
						try {
							sign.LogReg.Log("Intento 2");
							sign.LogReg.Log(ex3);
							AsymmetricAlgorithm alg = info.MS.PrivateKey;
							if (alg is RSACryptoServiceProvider) {
								// Exporting with private parameters works only for exportable
								// keys; any failure in this last attempt is swallowed and leaves
								// signedBytes null.
								RSAParameters rp = ((RSACryptoServiceProvider)alg).ExportParameters(true);
								RsaPrivateCrtKeyParameters privkeyparams = new RsaPrivateCrtKeyParameters(
									new BigInteger(1, rp.Modulus),
									new BigInteger(1, rp.Exponent),
									new BigInteger(1, rp.D),
									new BigInteger(1, rp.P),
									new BigInteger(1, rp.Q),
									new BigInteger(1, rp.DP),
									new BigInteger(1, rp.DQ),
									new BigInteger(1, rp.InverseQ));
								DigestInfo doi = new DigestInfo(new AlgorithmIdentifier(digest.digestAlg.id), digest.getHash());

								IBufferedCipher cipher = CipherUtilities.GetCipher("RSA//PKCS1Padding");
								cipher.Init(true, privkeyparams);
								// The DigestInfo for the digest algorithm and hash is encrypted
								// with the private key under PKCS#1 v1.5 padding.
								signedBytes = cipher.DoFinal(doi.GetEncoded());
							}

						} catch {
						}
					}
				}
				if (signedBytes != null) {
					try {
						// isRsa is always true here, so the DSA branch is never taken.
						if (isRsa) {
							// Decrypting the signature with the public key recovers the
							// DigestInfo, which must match the expected digest before the
							// signature is returned.
							IBufferedCipher cipher = CipherUtilities.GetCipher("RSA//PKCS1Padding");
							cipher.Init(false, info.BC.GetPublicKey());
							if (Digest.FromDigestInfo(cipher.DoFinal(signedBytes)).compare(digest)) {
								return signedBytes;
							}
						} else {
							ISigner verify = SignerUtilities.GetSigner("NONEwithDSA");
							byte[] hash = digest.getHash();
							verify.Init(false, info.BC.GetPublicKey());
							verify.BlockUpdate(hash, 0, hash.Length);
							if (verify.VerifySignature(signedBytes)) {
								return signedBytes;
							}
						}
					} catch (Exception) {
						// Any exception during verification is reported as a SignException, not as
						// the original error.
						throw new SignException("Error in Cryptographic Verification", ResultDetailed.FailReason.Unknown);
					}
				}
				// When there is no verified signature, the first attempt's exception is rethrown;
				// otherwise the method returns null.
				if (oldEx != null) {
					throw oldEx;
				}
				return null;


			} else if (info.Type == CertWithKey.certType.PKCS11)
			{
				try{
					 // The token receives the encoded DigestInfo, with an explicit NULL algorithm
					 // parameter, for its raw PKCS#1 operation.
					 DigestInfo doi = new DigestInfo(new AlgorithmIdentifier(digest.digestAlg.id, DerNull.Instance), digest.getHash());
					 if (pkcs11_control != null)
					 {
						 signingOperationResult r = pkcs11_control.operations.DoPKCS1(info.Token, info.BC, doi.GetEncoded());
						 if (r.result == signingOperationResult.enumResult.OK && r.data is byte[])
						 {
							 byte[] signature = (byte[])r.data;

							 IBufferedCipher cipher2 = CipherUtilities.GetCipher("RSA//PKCS1Padding");
							 cipher2.Init(false, info.BC.GetPublicKey());
							 // A token signature is returned only if public-key decryption yields
							 // the same digest.
							 if (Digest.FromDigestInfo(cipher2.DoFinal(signature)).compare(digest))
							 {
								 return signature;
							 }
						 }
					 }
				} catch { }

				// A missing controller, a non-OK or non-byte result, a failed check or any
				// exception all end in this same error.
				throw new System.Security.Cryptography.CryptographicException("Error in PKCS11.");
			}
			/* Tipo de certificado no soportado */
			return null;

		}



		/// <summary>
		/// Returns the only signer of a CMS structure and throws a SignException unless there is
		/// exactly one signer.
		/// </summary>
		[CLSCompliant(false)]
		private SignerInformation GetUniqueSigner(CmsSignedData cms) {
			ICollection signers = cms.GetSignerInfos().GetSigners();
			if (signers.Count != 1) {
				throw new SignException("Internal Error. Signers != 1.");
			}
			SignerInformation signer = null;
			foreach (object o in signers) {
				signer = (SignerInformation)o;
				break;
			}
			return signer;
		}

	}       
}
