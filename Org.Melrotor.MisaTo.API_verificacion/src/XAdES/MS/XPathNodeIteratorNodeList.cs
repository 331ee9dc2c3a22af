using System.Xml;
using System.Xml.XPath;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.MS
{
    /// <summary>
    /// XPath node iterator over a fixed XmlNodeList, in list order. A null list is empty.
    /// </summary>
    public class XPathNodeIteratorNodeList : XPathNodeIterator
    {
        private XmlNodeList xnl;
        /// <summary>
        /// Starts before the first node: Current is null and CurrentPosition is 0 until MoveNext
        /// succeeds.
        /// </summary>
        private int index = -1;

        public XPathNodeIteratorNodeList(XmlNodeList xnl)
        {
            this.xnl = xnl;
        }

        public override XPathNodeIterator Clone()
        {
            // The clone shares the list but keeps its own position, so advancing one does not move
            // the other.
            XPathNodeIteratorNodeList clone = new XPathNodeIteratorNodeList(xnl);
            clone.index = index;
            return clone;
        }

        public override XPathNavigator Current
        {
            get
            {
                if (index < 0 || index >= Count) return null;
                return xnl[index].CreateNavigator();
            }
        }

        public override int CurrentPosition
        {
            get
            {
                return index + 1;
            }
        }

        public override int Count
        {
            get
            {
                return xnl == null ? 0 : xnl.Count;
            }
        }

        public override bool MoveNext()
        {
            if (index + 1 >= Count) return false;
            index++;
            return true;
        }
    }
}
