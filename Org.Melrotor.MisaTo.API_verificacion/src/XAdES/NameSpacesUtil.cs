/*
 * Collects namespace declarations from an XML document and registers them with an
 * XmlNamespaceManager for XPath queries. Declarations whose URI is one of five known
 * signature-related namespaces are also sorted into per-type lists. searchNameSpaces walks the
 * tree and produces nameSpaceInfo records. AddDsNameSpaces then registers each record, renaming
 * empty or repeated prefixes, and routes known URIs through updateNameSpaces into the public
 * lists. validURIs is the single table deciding which URIs are known, both for that sorting and
 * for checkInSignNS.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    public class NameSpacesUtil
    {
        public enum NSType
        {
            XMLDSig = 1,
            XAdES = 2,
            Oasis = 3,
            WSSE = 4,
            EC = 5
        }
        public const string wsseUri = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        public const string excUri = "http://www.w3.org/2001/10/xml-exc-c14n#";
        public struct NSDef
        {
            public NSType nsType;
        }

        /// <summary>
        /// Keyed by exact namespace URI; NSDef wraps only the type. The table is static and shared
        /// by all instances, while the result lists belong to each instance.
        /// </summary>
        private static Dictionary<String, NSDef> validURIs = new Dictionary<String, NSDef>
        {
            {"http://www.w3.org/2000/09/xmldsig#", new NSDef{nsType = NSType.XMLDSig }},
            {"http://uri.etsi.org/01903/v1.3.2#", new NSDef{nsType = NSType.XAdES }},
            {"urn:oasis:names:tc:dss:1.0:core:schema", new NSDef{nsType = NSType.Oasis }},
            {"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd", new NSDef{nsType = NSType.WSSE }},
            {"http://www.w3.org/2001/10/xml-exc-c14n#", new NSDef{nsType = NSType.EC }}
        };


        public void AddDsNameSpaces(XmlNamespaceManager nsMgr, List<nameSpaceInfo> nsList)
        {
            cleanNameSpaces();
            int counter = 0;
            List<String> usedNames = new List<string>();
            foreach (nameSpaceInfo ns in nsList)
            {
                // An empty name is the default namespace, which XPath can only address through a
                // prefix. That entry, and any name already registered, gets a generated prefix:
                // names ds, "" and ds become ds, xs_ns_virtual_0 and xs_ns_virtual_1. The new name
                // is written back into the caller's nameSpaceInfo, so the records in nsList
                // change.
                if (!usedNames.Contains(ns.name) && ns.name != "")
                {
                    nsMgr.AddNamespace(ns.name, ns.URI);
                    usedNames.Add(ns.name);
                }
                else
                {
                    String nameNS = "xs_ns_virtual_" + counter.ToString();
                    counter++;
                    ns.name = nameNS;
                    nsMgr.AddNamespace(ns.name, ns.URI);
                }
                // Every entry is registered with the manager; only entries whose URI is in
                // validURIs also go into a typed list.
                if (isValidDSNameSpaceURI(ns.URI))
                {
                    updateNameSpaces(ns);
                }
            }
        }

        private void cleanNameSpaces()
        {
            signatureNS.Clear();
            extensionNS.Clear();
            oasisNS.Clear();
        }

        private void updateNameSpaces(nameSpaceInfo ns)
        {
            if (validURIs.ContainsKey(ns.URI))
            {
                switch (validURIs[ns.URI].nsType)
                {
                    case NSType.XMLDSig:
                        signatureNS.Add(ns);
                        break;
                    case NSType.XAdES:
                        extensionNS.Add(ns);
                        break;
                    case NSType.Oasis:
                        oasisNS.Add(ns);
                        break;
                    case NSType.WSSE:
                        wsseNS.Add(ns);
                        break;
                    case NSType.EC:
                        ecNS.Add(ns);
                        break;
                }
            }
        }

        /// <summary>
        /// These lists hold the same nameSpaceInfo objects as the caller's list, carrying the
        /// prefixes as registered in the manager.
        /// </summary>
        public List<nameSpaceInfo> signatureNS = new List<nameSpaceInfo>();
        public List<nameSpaceInfo> extensionNS = new List<nameSpaceInfo>();
        public List<nameSpaceInfo> oasisNS = new List<nameSpaceInfo>();
        public List<nameSpaceInfo> wsseNS = new List<nameSpaceInfo>();
        public List<nameSpaceInfo> ecNS = new List<nameSpaceInfo>();

        private bool isValidDSNameSpaceURI(string p)
        {
            if (validURIs.ContainsKey(p))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The document must have a root element. Declarations come back in document order, with
        /// each element's own declarations before its descendants'.
        /// </summary>
        public List<nameSpaceInfo> searchNameSpaces(XmlDocument contentXML)
        {
            XmlNode nd = contentXML.DocumentElement;
            List<nameSpaceInfo> ret = new List<nameSpaceInfo>();
            searchNSRecursive(nd, "", ret);
            return ret;
        }

        private void searchNSRecursive(XmlNode node, String path, List<nameSpaceInfo> ns)
        {
            if (node.NodeType == XmlNodeType.Element)
            {
                foreach (XmlAttribute attr in node.Attributes)
                {
                    // Matches xmlns:p declarations (prefix xmlns, local name p) and the default
                    // xmlns declaration (no prefix, local name xmlns), recording "" as the name
                    // for the latter. Example: element a declaring xmlns:ds=X, with child b
                    // declaring xmlns=Y, yields ("/a", X, "ds") and ("/a/b", Y, ""), because the
                    // path includes the declaring element.
                    if (attr.Prefix == "xmlns" || (attr.Prefix == "" && attr.LocalName == "xmlns"))
                    {
                        ns.Add(new nameSpaceInfo(path + "/" + node.Name, attr.Value, attr.LocalName == "xmlns" ? "" : attr.LocalName, attr));
                    }
                }
            }
            if (node.NodeType == XmlNodeType.Element)
            {
                path = path + "/" + node.Name;
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                if (!(child.NodeType == XmlNodeType.Attribute && node.NodeType == XmlNodeType.Element))
                {
                    searchNSRecursive(child, path, ns);
                }
            }
        }

        public class nameSpaceInfo
        {
            public String path;
            public String URI;
            public String name;
            public XmlAttribute reference;


            public nameSpaceInfo()
            {

            }

            /// <summary>
            /// reference keeps the declaring XmlAttribute itself, so callers can reach that
            /// attribute in the document.
            /// </summary>
            public nameSpaceInfo(String path, String URL, String name, XmlAttribute reference)
            {
                this.path = path;
                this.URI = URL;
                this.name = name;
                this.reference = reference;
            }
        }

        /// <summary>
        /// True only when the node's namespace URI is a validURIs key; a null node returns false.
        /// </summary>
        internal bool checkInSignNS(XmlNode nodeInObject)
        {
            if (nodeInObject == null)
            {
                return false;
            }
            if (validURIs.ContainsKey(nodeInObject.NamespaceURI))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
