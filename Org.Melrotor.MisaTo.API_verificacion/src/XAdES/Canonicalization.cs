/*
 * Maps a canonicalization algorithm identifier to the matching .NET XML-DSig transform and runs
 * node lists through it. The canonical bytes are either streamed into a Digest or returned as one
 * array. The constructors accept a URI string, an enum value, a method element or an
 * XMLCanonTransform, resolving URIs through canonAsoc and keeping any inclusive-namespace prefix
 * list. Each operation calls SetupTransform first, so every call gets a fresh transform built from
 * canon.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Security.Cryptography.Xml;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    public class Canonicalization
    {
        /// <summary>
        /// Stays UNKNOWN when the URI is not a canonAsoc key, and SetupTransform has no case for
        /// UNKNOWN, so transform stays null.
        /// </summary>
        public canonType canon;

        public enum canonType
        {
            UNKNOWN = 0,
            XML_C14N_20010315 = 1,
            XML_EXCL_C14N_20010315 = 2,
            XML_COMM_C14N_20010315 = 3,
            XML_EXCL_COMM_C14N_20010315 = 4
        }

        public enum canonDevelop
        {
            CHANGED,
            OK
        }

        /// <summary>
        /// Lookups are exact and case-sensitive, so a URI that differs by one character, or by a
        /// fragment, resolves to nothing.
        /// </summary>
        private Dictionary<String, canonType> canonAsoc = new Dictionary<string, canonType>
        {
            {"http://www.w3.org/TR/2001/REC-xml-c14n-20010315", canonType.XML_C14N_20010315},
            {"http://www.w3.org/2001/10/xml-exc-c14n#", canonType.XML_EXCL_C14N_20010315},
            {"http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments", canonType.XML_COMM_C14N_20010315},
            {"http://www.w3.org/2001/10/xml-exc-c14n#WithComments", canonType.XML_EXCL_COMM_C14N_20010315}
        };

        private Dictionary<canonType, canonDevelop> canonStatus = new Dictionary<canonType, canonDevelop>
        {
            {canonType.XML_C14N_20010315, canonDevelop.CHANGED}
        };
        

        internal Canonicalization(XMLCanonTransform transform)
            : this(transform.canonTransform, transform.inclusiveNamespaces)
        {
        }

        public Canonicalization(String canonMethod) : this(canonMethod, null)
        {
        }

        /// <summary>
        /// canonMethod must not be null, because Dictionary.ContainsKey throws
        /// ArgumentNullException for a null key. Only the two exclusive variants use the prefix
        /// list.
        /// </summary>
        public Canonicalization(String canonMethod, String inclusiveNamespacePrefixList)
        {

            if (canonAsoc.ContainsKey(canonMethod))
            {
                this.canon = canonAsoc[canonMethod];
            }
            this.inclusiveNamespacePrefixList = inclusiveNamespacePrefixList;
        }

        /// <summary>
        /// Leaves the prefix list null, so the exclusive variants run without InclusiveNamespaces.
        /// </summary>
        public Canonicalization (canonType canontype)
        {
            this.canon = canontype;
        }

        public Canonicalization(XmlNode canonMethod) :
            this(getCanonAlgorithm(canonMethod), getInclusiveNamespaces(canonMethod))
        {
        }

        private static String getInclusiveNamespaces(XmlNode canonMethod)
        {
            // Matches the InclusiveNamespaces child by local name in any namespace. If there are
            // several, the first PrefixList wins; null means none.
            XmlNodeList inclusiveList = canonMethod.SelectNodes("*[local-name()='InclusiveNamespaces']/@PrefixList");
            return inclusiveList.Count <= 0 ? (null) : (inclusiveList[0].InnerText);
        }

        private static String getCanonAlgorithm(XmlNode canonMethod)
        {
            foreach (XmlNode a in canonMethod.Attributes)
            {
                if (a.LocalName == "Algorithm")
                {
                    // Algorithm counts only when it is unprefixed or carries the element's own
                    // prefix. Otherwise the method returns an empty string, which is no canonAsoc
                    // key, so canon stays UNKNOWN.
                    if (a.Prefix == canonMethod.Prefix || a.Prefix == "") {
                        if (a.NodeType == XmlNodeType.Attribute)
                        {
                            return a.InnerText;
                        }
                    }
                }
            }
            return "";
        }
        private String inclusiveNamespacePrefixList;

        private Transform transform;

        /// <summary>
        /// Caps the digest read buffer. Output of 1000 bytes gets a 1000-byte buffer. Output of
        /// 200000 bytes gets 65536 and takes four reads: three of 65536, then 3392. Empty output
        /// gives a zero-length buffer, so the first Read returns 0 and the digest gets no data.
        /// </summary>
        private const int MAX_BUFFER = 65536;

        /// <summary>
        /// Limit for DoCanonicalization: 65536000 bytes, which is 1000 × 65536. Longer output makes
        /// it return null, so callers must check for null.
        /// </summary>
        private const long MAX_TOTAL_OBJECT = 65536000;

        internal Digest DoCanonicalizationDigest(XmlNodeList xnl, DigestAlgorithm digestAlg)
        {
            SetupTransform();

            transform.LoadInput(xnl);
            Digest digest = new Digest(digestAlg);
            int read;

            Stream stream = (Stream)transform.GetOutput(typeof(Stream));
            byte[] buf = new byte[Math.Min(stream.Length, MAX_BUFFER)];
            while (true)
            {
                read = stream.Read(buf, 0, buf.Length);
                if (read == 0) break;
                digest.updateBlock(buf, 0, read);
            }
            stream.Close();

            return digest;
        }

        internal Digest DoCanonicalizationDigest(XmlNode xmlNode, DigestAlgorithm digestAlg)
        {
            // Delegates to the node-list overload, using nodes selected relative to xmlNode by the
            // path that XMLUtilities.CompletePath builds.
            return DoCanonicalizationDigest(xmlNode.SelectNodes(XMLUtilities.CompletePath(".", true)), digestAlg);
        }

        public byte[] DoCanonicalization(XmlNodeList xnl)
        {
            SetupTransform();

            transform.LoadInput(xnl);
            Stream stream = (Stream)transform.GetOutput(typeof(Stream));
            if (stream.Length > MAX_TOTAL_OBJECT) return null;
            byte[] ret = new byte[stream.Length];
            stream.Read(ret, 0, ret.Length);
            stream.Close();
            return ret;
        }

        private void SetupTransform()
        {
            transform = null;
            switch (canon)
            {
                case canonType.XML_C14N_20010315:
                    transform = new XmlDsigC14NTransform();
                    break;

                case canonType.XML_EXCL_C14N_20010315:
                    if (inclusiveNamespacePrefixList != null)
                    {
                        transform = new XmlDsigExcC14NTransform(inclusiveNamespacePrefixList);
                    }
                    else
                    {
                        transform = new XmlDsigExcC14NTransform();
                    }
                    break;

                case canonType.XML_COMM_C14N_20010315:
                    transform = new XmlDsigC14NWithCommentsTransform();
                    break;

                case canonType.XML_EXCL_COMM_C14N_20010315:
                    if (inclusiveNamespacePrefixList != null)
                    {
                        transform = new XmlDsigExcC14NWithCommentsTransform(inclusiveNamespacePrefixList);
                    }
                    else
                    {
                        transform = new XmlDsigExcC14NWithCommentsTransform();
                    }
                    break;
            }
        }
    }
}
