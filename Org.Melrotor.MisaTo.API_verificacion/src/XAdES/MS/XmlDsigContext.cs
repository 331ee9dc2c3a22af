/*
 * An XsltContext for XML-DSig XPath transform expressions whose only custom function is here().
 * ResolveFunction binds a new XmlDSigContextFunction to whatever list xnl holds at that moment, so
 * setDefaultList has to run before the function is resolved. Variables are not supported,
 * whitespace is always preserved, and all documents compare as equal.
 */
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.MS
{
    public class XmlDsigContext : XsltContext
    {
        XmlNodeList xnl;
        private XmlDsigContext() : base()
        {
        }
        private XmlDsigContext(NameTable table) : base (table) { }

        public XmlDsigContext(NameTable table, XmlNodeList xnl) : base(table)
        {
            this.xnl = xnl;
        }

        public override XmlNameTable NameTable
        {
            get
            {
                return base.NameTable;
            }
        }

        public override string DefaultNamespace
        {
            get
            {
                return base.DefaultNamespace;
            }
        }

        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return 0;
        }

        public override bool PreserveWhitespace(XPathNavigator node)
        {
            return true;
        }

        public override IXsltContextFunction ResolveFunction(string prefix, string name, XPathResultType[] ArgTypes)
        {
            // Matches on the name only and ignores the prefix, so a prefixed here() also resolves.
            // Every other function name is unknown.
            if (name != "here") return null;
            return new XmlDSigContextFunction(xnl);
        }

        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            return null;
        }

        public override bool Whitespace
        {
            get
            {
                return true;
            }
        }

        internal void setDefaultList(XmlNodeList xmlNodeList)
        {
            xnl = xmlNodeList;
            return;
        }
    }
}
