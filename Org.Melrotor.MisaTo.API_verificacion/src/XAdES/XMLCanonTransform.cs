using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// A canonicalization transform. The node set passes through unchanged; the reference
    /// canonicalizes with the last one of these (see Canonicalization(XMLCanonTransform)).
    /// </summary>
    internal class XMLCanonTransform : XMLTransform
    {
        internal string canonTransform;
        internal string inclusiveNamespaces;

        internal static bool isCanonicalization(string uri)
        {
            return new Canonicalization(uri).canon != Canonicalization.canonType.UNKNOWN;
        }

        protected override bool Initialize(XmlNode node, XMLReference reference)
        {
            base.Initialize(node, reference);
            canonTransform = algorithm;
            // Only the exclusive variants read it; the first PrefixList found is used.
            XmlNodeList inclusiveList = node.SelectNodes("*[local-name()='InclusiveNamespaces']/@PrefixList");
            if (inclusiveList.Count > 0) inclusiveNamespaces = inclusiveList[0].Value;
            return true;
        }

        public override XMLOutputTransform getXmlTransform(XMLOutputTransform xnl)
        {
            return xnl;
        }
    }
}
