/*
 * Static helpers for resolving XML-DSig references: attribute lookup that ignores namespaces,
 * parsing URIs into ids, building XPath queries for ids, and matching nodes to references.
 * getNode4Uri chains them: GetIdFromLocalUri extracts the id, getIdXPath and XPathLiteral build
 * the query, and the document is searched first for unqualified id attributes and then in any
 * namespace.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    public class XMLUtilities
    {
        /// <summary>
        /// Returns the first attribute whose local name is id in any casing and any namespace, or
        /// null. The node must have a non-null Attributes collection, which an element does.
        /// </summary>
        public static XmlAttribute GetIDAttribute(XmlNode node)
        {
            foreach (XmlAttribute att in node.Attributes)
            {
                if (att.LocalName.ToLower() == "id") {
                    return att;
                }
            }
            return null;
        }

        public static XmlAttribute GetGenericAttribute(XmlNode node, string nameAttribute)
        {
            return GetGenericAttribute(node, nameAttribute, false);
        }

        public static XmlDocument getXmlDocument(XmlNode node)
        {
            if (node == null) return null;
            if (node is XmlDocument)
                return (XmlDocument)node;
            return node.OwnerDocument;
        }

        /// <summary>
        /// Compares local names only, so xml:lang matches lang, and lowercases both sides unless
        /// caseSensitive is set. The first match in attribute order wins.
        /// </summary>
        public static XmlAttribute GetGenericAttribute(XmlNode node, string nameAttribute, bool caseSensitive)
        {
            if (!caseSensitive)
            {
                string nameLow = nameAttribute.ToLower();
                foreach (XmlAttribute att in node.Attributes)
                {
                    if (att.LocalName.ToLower() == nameLow)
                    {
                        return att;
                    }
                }
            }
            else
            {
                foreach (XmlAttribute att in node.Attributes)
                {
                    if (att.LocalName == nameAttribute)
                    {
                        return att;
                    }
                }
            }
            return null;
        }

        public static string CompletePath(string p, bool descentNodes)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(p).Append('|');
            if (descentNodes)
            {
                sb.Append(p).Append("//*").Append('|');
                sb.Append(p).Append("//@*").Append('|');
                sb.Append(p).Append("//node()").Append('|');
                sb.Append(p).Append("//text()");
            }
            else
            {
                sb.Append(p).Append("/@*").Append('|');
                sb.Append(p).Append("/node()").Append('|');
                sb.Append(p).Append("/text()");
            }
            return sb.ToString();
        }

        public static string CompletePath(string p)
        {
            return CompletePath(p, true);
        }
        
        /// <summary>
        /// Compares byte by byte. A null on either side, including both null, counts as unequal.
        /// </summary>
        public static bool CompareArray(byte[] a, byte[] b) {
            if (a == null || b == null) {
                return false;
            }
            if (a.Length != b.Length) {
                return false;
            }
            for (int j = 0; j < a.Length; j++) {
                if (a[j] != b[j]) {
                    return false;
                }
            }
            return true;
        }

        public static bool isEmpty(string p)
        {
            if (p == null || p.Length == 0) return true;
            return false;
        }

        public static string GetIdFromLocalUri(string uri)
        {
            bool discardComments = true;
            bool externalNode = false;
            return GetIdFromLocalUri(uri, out discardComments, out externalNode);
        }

        /// <summary>
        /// Examples: "#abc" gives abc with discardComments true, and "#xpointer(id('abc'))" gives
        /// abc with discardComments false. "doc.xml" gives doc.xml with externalNode true.
        /// "#xpointer(/)" comes back as xpointer(/), which getNode4Uri treats as the whole
        /// document.
        /// </summary>
        public static string GetIdFromLocalUri(string uri, out bool discardComments, out bool externalNode)
        {
            externalNode = false;
            discardComments = true;
            if (uri == null)
                return null;

            if (uri.Length == 0)
                return uri;
            // Make sure that an empty URI is never referring to the Id.
            String idref;
            if (uri[0] != '#')
            {
                externalNode = true;
                idref = uri;
            }
            else
                idref = uri.Substring(1);

            if (idref.StartsWith("xpointer(id(", StringComparison.Ordinal))
            {
                // For "xpointer(id('abc'))", start is 9 and end is 17, the first ')'. The
                // substring from 12 with length 5 is 'abc', and stripping the quotes leaves abc.
                int start = idref.IndexOf("id(", StringComparison.Ordinal);
                int end = idref.IndexOf(")", StringComparison.Ordinal);

                // Throws when there is no ')' or when it comes before the end of "id(". An empty
                // id() passes and yields an empty string.
                if (end < 0 || end < start + 3)
                    throw new System.Security.Cryptography.CryptographicException("Cryptography_Xml_InvalidReference");

                idref = idref.Substring(start + 3, end - start - 3).Replace("'", "").Replace("\"", "");
                discardComments = false;
            }

            return idref;
        }

        public static string getIdXPath(string id, bool ignoreNameSpace)
        {
            string literal = XPathLiteral(id);
            if (ignoreNameSpace)
                return "//*[@*[local-name() = 'id']=" + literal + "]|" +
                    "//*[@*[local-name() = 'Id']=" + literal + "]|" +
                    "//*[@*[local-name() = 'ID']=" + literal + "]";
            else
                return "//*[@id=" + literal + "]|" +
                    "//*[@Id=" + literal + "]|" +
                    "//*[@ID=" + literal + "]";
        }

        /// <summary>
        /// XPath 1.0 literals have no escape character, so the value is wrapped in whichever quote
        /// it lacks. If it holds both, it is split on apostrophes and rebuilt with concat, so a'b"c
        /// becomes concat('a',"'",'b"c'). Null becomes an empty literal.
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value == null) value = "";
            if (value.IndexOf('\'') < 0) return "'" + value + "'";
            if (value.IndexOf('"') < 0) return "\"" + value + "\"";
            StringBuilder sb = new StringBuilder("concat(");
            string[] parts = value.Split('\'');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0) sb.Append(",\"'\",");
                sb.Append('\'').Append(parts[i]).Append('\'');
            }
            sb.Append(')');
            return sb.ToString();
        }

        /// <summary>
        /// Walks up through ParentNode from nodeCheck itself, so a node counts as its own ancestor.
        /// An attribute has a null ParentNode, so it matches only itself. The self-parent test
        /// stops the loop on a node that is its own parent.
        /// </summary>
        public static bool XMLisAncestor(XmlNode ancestor, XmlNode nodeCheck)
        {
            XmlNode node = nodeCheck;
            do
            {
                if (Object.ReferenceEquals(node, ancestor))
                    return true;
                if (Object.ReferenceEquals(node, node.ParentNode))
                    return false;
                node = node.ParentNode;
            }
            while (node != null);
            return false;
        }

        public static XmlNode getNodeInObject(XmlNode node)
        {
            if (node.LocalName == "Object")
            {
                XmlNodeList nl = node.SelectNodes("./*");
                if (nl != null && nl.Count > 0)
                {
                    return nl[0];
                }
            }

            if (node.ParentNode == null) return null;

            if (node.ParentNode.LocalName == "Object")
            {
                return node;
            }
            return null;
        }

        public static XMLReference GetReferenceForNode(XmlNode node, List<XMLReference> references, bool reference4AncestorValid)
        {
            if (references == null || references.Count == 0)
            {
                return null;
            }

            // When ancestors count, an exact match anywhere in the list beats an earlier reference
            // that only contains the node. The recursive call with false runs that exact search
            // first.
            if (reference4AncestorValid)
            {
                XMLReference xr = GetReferenceForNode(node, references, false);
                if (xr != null) return xr;
            }

            foreach (XMLReference reference in references)
            {
                if (reference4AncestorValid)
                {
                    if (XMLisAncestor(reference.startPointer, node))
                    {
                        return reference;
                    }
                }
                else if (reference.startPointer.Equals(node))
                {
                    return reference;
                }
            }
            return null;
        }

        internal static string GetPrefix(List<NameSpacesUtil.nameSpaceInfo> nsList, string p)
        {
            foreach (NameSpacesUtil.nameSpaceInfo ns in nsList)
            {
                if (ns.URI == p)
                {
                    return ns.name;
                }
            }
            return null;
        }

        internal static XmlElement GetFirstElement(XmlNodeList xmlNodeList)
        {
            if (xmlNodeList == null) return null;
            foreach (XmlNode node in xmlNodeList)
            {
                if (node is XmlElement)
                    return (XmlElement)node;
            }
            return null;
        }

        /// <summary>
        /// An empty id, from "" or "#", or xpointer(/) selects the whole document. Otherwise
        /// unqualified id, Id and ID attributes are searched first, and the same names in any
        /// namespace only if none match. The first match in document order is returned, or null if
        /// nothing matches.
        /// </summary>
        internal static XmlNode getNode4Uri(string uri, XmlDocument xmldoc)
        {
            string idref = GetIdFromLocalUri(uri);
            if (idref == "xpointer(/)" || idref == "") {
                return xmldoc;
            }

            XmlNodeList nl = xmldoc.SelectNodes(getIdXPath(idref, false));
            if (nl.Count == 0)
            {
                nl = xmldoc.SelectNodes(getIdXPath(idref, true));
            }
            if (nl.Count > 0)
                return nl[0];
            return null;
        }
    }
}
