/*
 * Implements the XPath function that XmlDsigContext returns for here(). It takes no arguments and
 * yields, as a node set, the node list it was given at construction. Each Invoke wraps that list
 * in a new XPathNodeIteratorNodeList, so every call starts a fresh iteration over the same nodes
 * and ignores the context node.
 */
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.MS
{
    public class XmlDSigContextFunction : IXsltContextFunction
    {
        XmlNodeList xnl;
        public XmlDSigContextFunction(XmlNodeList xnl)
        {
            this.xnl = xnl;
        }
        #region MÉTODOS INTERFACE
        public XPathResultType[] ArgTypes
        {
            get
            {
                return new XPathResultType[0];
            }
        }

        public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
        {
            return new XPathNodeIteratorNodeList(xnl);
        }

        public int Maxargs
        {
            get
            {
                return 0;
            }
        }

        public int Minargs
        {
            get
            {
                return 0;
            }
        }

        public XPathResultType ReturnType
        {
            get
            {
                return XPathResultType.NodeSet;
            }
        }
        #endregion MÉTODOS INTERFACE
    }
}
