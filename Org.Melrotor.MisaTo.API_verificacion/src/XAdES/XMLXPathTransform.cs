/*
 * An XPath filter step in a reference's transform chain. It runs the incoming node list through
 * XmlDsigXPathTransformAlt with an XmlDsigContext, so the expression can call here(). The
 * expression comes from an XPath child of the transform element or from an override given to
 * Create. getXmlTransform casts nsMgr to XmlDsigContext, so nsMgr must be one.
 */
using Org.Melrotor.MisaTo.API_verificacion.XAdES.MS;
using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    public class XMLXPathTransform : XMLTransform
    {
        private string xpath;
        private XmlNode xpathNode;

        private string xpathoverride;
        
        internal XMLXPathTransform()
            : base()
        { }

        internal XMLXPathTransform(string xpathoverride)
            : base()
        {
            this.xpathoverride = xpathoverride;
        }

        /// <summary>
        /// _Create calls the base Initialize directly, so the XPath child lookup in the override
        /// below does not run for transforms built here.
        /// </summary>
        public static XMLXPathTransform Create(XmlNode node,
            XmlNamespaceManager mgr, string xpathoverride)
        {
            XMLXPathTransform transform = new XMLXPathTransform(xpathoverride);
            transform._Create(node, mgr, xpathoverride);
            return transform;
        }

        void _Create(XmlNode node,
            XmlNamespaceManager mgr, string xpathoverride)
        {
            base.Initialize(node, null);
            this.xpath = xpathoverride;
            xpathNode = node;
            this.nsMgr = mgr;
        }

        protected override bool Initialize(XmlNode node, XMLReference reference)
        {
            base.Initialize(node, reference);
            if (xpathoverride == null)
            {
                // Reads the expression from the prefixed XPath child of the transform element.
                // Returning false signals that there is no such child.
                xpathNode = node.SelectSingleNode("./" + prefix + "XPath", nsMgr);
                if (xpathNode == null)
                    return false;
                xpath = xpathNode.InnerText;
            }
            else
            {
                xpath = xpathoverride;
                xpathNode = node;
            }
            return true;
        }


        public override XMLOutputTransform getXmlTransform(XMLOutputTransform xnl)
        {
            if (xnl == null) return null;
            if (xnl.getNodeList().Count == 0)
                return xnl;
            
            XmlNode firstNode = getFirstNode(xnl.getNodeList());
             
           
            XmlDsigXPathTransformAlt transformXPath = new XmlDsigXPathTransformAlt();

            XMLUtilities.getXmlDocument(firstNode);

        
            if (xpathoverride != null)
            {
                transformXPath.setXpathExpr(this.xpathoverride);
            }

            XmlDsigContext context1 = (XmlDsigContext)this.nsMgr;

            // here() resolves to this list, which holds only the XPath element, or the transform
            // node when an override is used.
            context1.setDefaultList(xpathNode.SelectNodes("."));
            

            transformXPath.setNSMgr(context1);
            // The context is the first element among firstNode and its descendants. That is
            // firstNode itself when it is an element, and the document element when it is a
            // document.
            transformXPath.Context = XMLUtilities.GetFirstElement(firstNode.SelectNodes(XMLUtilities.CompletePath(".")));

            if (xpathNode == null) return null;
            XmlNodeList defaultNodeXPath = xnl.getNodeList();
            
            transformXPath.LoadInput(xnl.getNodeList());

            if (xpathoverride == null)
            {
                defaultNodeXPath = xpathNode.SelectNodes(".");
                if (defaultNodeXPath == null) return null;
                transformXPath.LoadInnerXml(defaultNodeXPath);
            }

            return new XMLOutputTransform(
                (XmlNodeList)transformXPath.GetOutput(defaultNodeXPath.GetType()));
        }
        
    }
}
