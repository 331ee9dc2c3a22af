using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// One ds:Transform of a reference. prefix is the signature's own prefix (with its colon) and
    /// nsMgr its namespace context; both stay unset when there is no reference.
    /// </summary>
    public abstract class XMLTransform
    {
        public const string ENVELOPED = "http://www.w3.org/2000/09/xmldsig#enveloped-signature";
        public const string XPATH = "http://www.w3.org/TR/1999/REC-xpath-19991116";
        public const string BASE64 = "http://www.w3.org/2000/09/xmldsig#base64";

        protected string prefix;
        protected XmlNamespaceManager nsMgr;
        internal string algorithm;

        protected XMLTransform()
        {
        }

        protected virtual bool Initialize(XmlNode node, XMLReference reference)
        {
            XmlAttribute alg = XMLUtilities.GetGenericAttribute(node, "Algorithm");
            if (alg != null) algorithm = alg.Value;
            if (reference != null)
            {
                prefix = reference.signature.myPrefix;
                nsMgr = reference.signature.nsMgr;
            }
            return true;
        }

        /// <summary>
        /// The first node of the set, where the transform takes its context from.
        /// </summary>
        protected XmlNode getFirstNode(XmlNodeList xnl)
        {
            if (xnl == null || xnl.Count == 0) return null;
            return xnl[0];
        }

        public abstract XMLOutputTransform getXmlTransform(XMLOutputTransform xnl);

        /// <summary>
        /// Builds the transform named by the Algorithm of a ds:Transform node; null for an
        /// algorithm this code does not apply (base64 is applied by the reference itself).
        /// </summary>
        internal static XMLTransform Create(XmlNode node, XMLReference reference)
        {
            XmlAttribute alg = XMLUtilities.GetGenericAttribute(node, "Algorithm");
            if (alg == null) return null;
            XMLTransform transform;
            if (alg.Value == ENVELOPED)
            {
                // Keeps every node that is not inside the signature holding this transform.
                string sig = reference.signature.myPrefix + "Signature";
                return XMLXPathTransform.Create(node, reference.signature.nsMgr,
                    "count(ancestor-or-self::" + sig + " | here()/ancestor::" + sig + "[1]) > count(ancestor-or-self::" + sig + ")");
            }
            else if (alg.Value == XPATH)
            {
                transform = new XMLXPathTransform();
            }
            else if (XMLCanonTransform.isCanonicalization(alg.Value))
            {
                transform = new XMLCanonTransform();
            }
            else
            {
                return null;
            }
            if (!transform.Initialize(node, reference)) return null;
            return transform;
        }
    }
}
