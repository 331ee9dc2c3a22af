using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.API_verificacion.Interfaces;
using Org.Melrotor.MisaTo.API_verificacion.XAdES.MS;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// An XML document read as a signature container: every ds:Signature found in it becomes one
    /// SignatureObject in objects. A stream that is not XML throws from the constructor.
    /// </summary>
    public class XAdES
    {
        public const string XMLDSIG_URI = "http://www.w3.org/2000/09/xmldsig#";

        public List<ICms> objects = new List<ICms>();
        public NameSpacesUtil nsUtil = new NameSpacesUtil();
        public firmaContenedor reference;
        internal XmlDocument document;

        public XAdES(Stream s, firmaContenedor reference)
        {
            this.reference = reference;
            document = new XmlDocument();
            // Whitespace is part of the signed data, so it must be kept as read.
            document.PreserveWhitespace = true;
            document.Load(s);

            // The here() node list is set by each XPath transform before it runs.
            XmlDsigContext nsMgr = new XmlDsigContext((NameTable)document.NameTable, (XmlNodeList)null);
            List<NameSpacesUtil.nameSpaceInfo> nsList = nsUtil.searchNameSpaces(document);
            nsUtil.AddDsNameSpaces(nsMgr, nsList);
            if (nsUtil.signatureNS.Count == 0) return;

            // Signatures are matched by namespace URI, so any prefix (or the default namespace)
            // finds them; nested signatures, such as countersignatures, are listed too.
            XmlNodeList signatures = document.SelectNodes("//*[local-name()='Signature' and namespace-uri()='" + XMLDSIG_URI + "']");
            foreach (XmlNode node in signatures)
            {
                SignatureObject so = new SignatureObject(this, node, nsMgr, null, nsList);
                if (so.Process())
                {
                    objects.Add(so);
                }
            }
        }
    }
}
