using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.MS
{
    /// <summary>
    /// XPath filtering transform (XMLDSig 6.6.3) whose here() context is given by the caller
    /// through setNSMgr: each input node is kept when boolean(expression) is true with that node as
    /// the context node.
    /// </summary>
    public class XmlDsigXPathTransformAlt
    {
        private string xpathExpr;
        private XmlDsigContext nsMgr;
        private XmlNodeList input;
        private XmlElement xpathElement;

        /// <summary>
        /// The element the expression is compiled against.
        /// </summary>
        public XmlElement Context { get; set; }

        public XmlDsigXPathTransformAlt()
        {
        }

        public void setXpathExpr(string xpathExpr)
        {
            this.xpathExpr = xpathExpr;
        }

        public void setNSMgr(XmlDsigContext nsMgr)
        {
            this.nsMgr = nsMgr;
        }

        public void LoadInput(XmlNodeList input)
        {
            this.input = input;
        }

        /// <summary>
        /// Takes the expression from the XPath element in the list; its in-scope namespaces are
        /// used while it is evaluated.
        /// </summary>
        public void LoadInnerXml(XmlNodeList nodeList)
        {
            foreach (XmlNode n in nodeList)
            {
                if (n is XmlElement && n.LocalName == "XPath")
                {
                    xpathElement = (XmlElement)n;
                    xpathExpr = n.InnerText;
                    return;
                }
            }
            throw new System.Security.Cryptography.CryptographicException("Unknown transform: no XPath element");
        }

        public object GetOutput(Type type)
        {
            if (!typeof(XmlNodeList).IsAssignableFrom(type))
                throw new ArgumentException("Output type not supported", "type");
            CanonicalXmlNodeListAlt output = new CanonicalXmlNodeListAlt();
            if (input == null) return output;

            nsMgr.PushScope();
            try
            {
                if (xpathElement != null)
                {
                    // Outer declarations first, so the closest one wins.
                    List<XmlNode> ancestors = new List<XmlNode>();
                    for (XmlNode a = xpathElement; a is XmlElement; a = a.ParentNode) ancestors.Insert(0, a);
                    foreach (XmlNode a in ancestors)
                    {
                        foreach (XmlAttribute att in a.Attributes)
                        {
                            if (att.Prefix == "xmlns") nsMgr.AddNamespace(att.LocalName, att.Value);
                        }
                    }
                }
                XPathNavigator nav = (Context != null ? (XmlNode)Context : input[0]).CreateNavigator();
                XPathExpression expr = nav.Compile("boolean(" + xpathExpr + ")");
                expr.SetContext(nsMgr);
                foreach (XmlNode n in input)
                {
                    XPathNavigator current = n.CreateNavigator();
                    if (current == null || (bool)current.Evaluate(expr))
                        output.Add(n);
                }
            }
            finally
            {
                nsMgr.PopScope();
            }
            return output;
        }
    }
}
