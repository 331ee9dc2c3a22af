using Org.Melrotor.MisaTo.API_verificacion.XAdES.MS;
using Org.Melrotor.MisaTo.NortaRio;
using System;
using System.Text;
using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// One ds:Reference of a SignedInfo: it dereferences the URI, applies the transforms, digests
    /// the result (digestCMP) and compares it with the DigestValue (digest).
    /// </summary>
    public class XMLReference : ObjSigned
    {
        /// <summary>
        /// EXTERNAL_OBJECT: a file outside the document (or no URI at all), matched later against
        /// files. INTERNAL_OBJECT: data inside a ds:Object of the signature. OTHER_OBJECT: any other
        /// node of the document (the document itself, an element by Id, signed properties...).
        /// </summary>
        public enum Type { EXTERNAL_OBJECT, INTERNAL_OBJECT, OTHER_OBJECT }

        public enum StatusCoincidence { NOT_CHECKED, MATCH, FAILURE }

        internal SignatureObject signature;
        private XmlNode reference;
        public string uri;
        public string type;
        public Type internalType = Type.OTHER_OBJECT;
        /// <summary>
        /// True when the referenced node is signed content rather than signature metadata.
        /// </summary>
        public bool isData = false;
        public XmlNode startPointer;
        public StatusCoincidence status = StatusCoincidence.NOT_CHECKED;
        public BaseDigest digest, digestCMP;

        private XMLOutputTransform output;
        private Canonicalization canon;
        private byte[] octets;

        public XMLReference(XmlNode reference, SignatureObject signature)
        {
            this.reference = reference;
            this.signature = signature;
        }

        public void Process()
        {
            string p = signature.myPrefix;
            XmlNamespaceManager nsMgr = signature.nsMgr;
            XmlAttribute att = XMLUtilities.GetGenericAttribute(reference, "URI", true);
            uri = att == null ? null : att.Value;
            att = XMLUtilities.GetGenericAttribute(reference, "Type", true);
            type = att == null ? null : att.Value;

            XmlNode alg = reference.SelectSingleNode("./" + p + "DigestMethod/@Algorithm", nsMgr);
            XmlNode value = reference.SelectSingleNode("./" + p + "DigestValue", nsMgr);
            try
            {
                digest = XMLDigest.createDigest(alg == null ? null : alg.Value, value.InnerText);
            }
            catch
            {
                status = StatusCoincidence.FAILURE;
                return;
            }

            bool discardComments, externalNode;
            string id = XMLUtilities.GetIdFromLocalUri(uri, out discardComments, out externalNode);
            if (uri == null || externalNode)
            {
                // Detached data: compared by the file search with the FileDigestReference built
                // from digest.
                internalType = Type.EXTERNAL_OBJECT;
                isData = true;
                return;
            }

            startPointer = XMLUtilities.getNode4Uri(uri, XMLUtilities.getXmlDocument(signature.node));
            if (startPointer == null)
            {
                status = StatusCoincidence.FAILURE;
                return;
            }
            XmlNode inObject = XMLUtilities.getNodeInObject(startPointer);
            if (inObject != null)
            {
                internalType = signature.reference.nsUtil.checkInSignNS(inObject) ? Type.OTHER_OBJECT : Type.INTERNAL_OBJECT;
            }
            else if (startPointer.LocalName == "Object" && startPointer.NamespaceURI == XAdES.XMLDSIG_URI)
            {
                // An Object holding only text (e.g. Base64 data) is data as well.
                internalType = Type.INTERNAL_OBJECT;
            }
            isData = internalType == Type.INTERNAL_OBJECT || !signature.reference.nsUtil.checkInSignNS(startPointer)
                || type == XAdES.XMLDSIG_URI + "Object";

            try
            {
                digestCMP = computeDigest(discardComments, p, nsMgr);
                status = digestCMP != null && digest.compare(digestCMP) ? StatusCoincidence.MATCH : StatusCoincidence.FAILURE;
            }
            catch
            {
                status = StatusCoincidence.FAILURE;
            }
        }

        /// <summary>
        /// Dereferenced node set, then each transform in order. The node set is turned into octets
        /// with the last canonicalization transform, or inclusive C14N when there is none. Returns
        /// null when a transform cannot be applied.
        /// </summary>
        private Digest computeDigest(bool discardComments, string p, XmlNamespaceManager nsMgr)
        {
            CanonicalXmlNodeListAlt nodes = new CanonicalXmlNodeListAlt();
            foreach (XmlNode n in startPointer.SelectNodes(XMLUtilities.CompletePath(".")))
            {
                if (discardComments && n.NodeType == XmlNodeType.Comment) continue;
                nodes.Add(n);
            }
            output = new XMLOutputTransform(nodes);
            XMLCanonTransform lastCanon = null;
            XmlNodeList transforms = reference.SelectNodes("./" + p + "Transforms/" + p + "Transform", nsMgr);
            foreach (XmlNode t in transforms)
            {
                XmlAttribute alg = XMLUtilities.GetGenericAttribute(t, "Algorithm");
                if (alg != null && alg.Value == XMLTransform.BASE64)
                {
                    // Base64 ends the chain: the text of the node set, decoded, is what is digested.
                    StringBuilder sb = new StringBuilder();
                    foreach (XmlNode n in output.getNodeList())
                    {
                        if (n.NodeType == XmlNodeType.Text || n.NodeType == XmlNodeType.CDATA) sb.Append(n.Value);
                    }
                    octets = Convert.FromBase64String(sb.ToString());
                    return Digest.FromData(digest.digestAlg, octets);
                }
                XMLTransform transform = XMLTransform.Create(t, this);
                if (transform == null) return null;
                if (transform is XMLCanonTransform) lastCanon = (XMLCanonTransform)transform;
                output = transform.getXmlTransform(output);
                if (output == null) return null;
            }
            canon = lastCanon != null ? new Canonicalization(lastCanon) : new Canonicalization(Canonicalization.canonType.XML_C14N_20010315);
            return canon.DoCanonicalizationDigest(output.getNodeList(), digest.digestAlg);
        }

        #region ObjSigned
        /// <summary>
        /// The octets that were digested; null for an external or unchecked reference.
        /// </summary>
        public byte[] getData()
        {
            if (octets != null) return octets;
            if (canon == null || output == null) return null;
            return canon.DoCanonicalization(output.getNodeList());
        }

        public string getMimeType()
        {
            XmlNode n = startPointer;
            if (n != null && n.LocalName != "Object") n = n.ParentNode;
            if (n == null || n.LocalName != "Object") return "text/xml";
            XmlAttribute att = XMLUtilities.GetGenericAttribute(n, "MimeType");
            return att != null ? att.Value : "text/xml";
        }

        public string getFileName()
        {
            return internalType == Type.EXTERNAL_OBJECT ? uri : null;
        }
        #endregion
    }
}
