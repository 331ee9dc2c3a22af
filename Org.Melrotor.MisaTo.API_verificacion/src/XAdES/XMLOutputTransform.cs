using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// The node set passed from one transform of a reference to the next.
    /// </summary>
    public class XMLOutputTransform
    {
        private XmlNodeList nodeList;

        public XMLOutputTransform(XmlNodeList nodeList)
        {
            this.nodeList = nodeList;
        }

        public XmlNodeList getNodeList()
        {
            return nodeList;
        }
    }
}
