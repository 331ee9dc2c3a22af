/*
 * Detects a PDF/A declaration by parsing the reader's XMP metadata as XML and looking for
 * pdfaid:part and pdfaid:conformance under the same rdf:Description, given either as attributes or
 * as descendant elements. Missing metadata, no Description element and any parse or query
 * exception all give false.
 */
using iTextSharp.text.pdf;
using System;
using System.Text;
using System.Xml;
using System.IO;
using Org.Melrotor.MisaTo.API_verificacion.XAdES.MS;

namespace Org.Melrotor.MisaTo.API_Firma
{
    public class PdfUtil
    {
        /// <summary>
        /// Checks whether the PDF metadata declares a PDF/A part and conformance level.
        /// </summary>
        /// <param name="reader">Reader of the PDF to check.</param>
        /// <returns>True if both PDF/A part and conformance are declared.</returns>
        public static bool getPDFAConformance(PdfReader reader)
        {
            byte[] m = reader.Metadata;
            if (m == null) return false;
            try
            {
                string metadataString = System.Text.Encoding.UTF8.GetString(m);
                XmlDocument doc = new XmlDocument();
                XmlReaderSettings xrs = new XmlReaderSettings();
                xrs.IgnoreWhitespace = true;
                XmlParserContext ctx = new XmlParserContext(null, null, "", System.Xml.XmlSpace.Preserve);
                XmlReader xdr = XmlReader.Create(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(metadataString)), xrs, ctx);
                if (xdr == null) return false;
                XmlNamespaceManager nsmanager = new XmlDsigContext((NameTable)doc.NameTable, null);
                // These prefixes are the ones the XPath expressions below use; they are bound to
                // the namespace URIs, not to the prefixes written in the metadata.
                nsmanager.AddNamespace("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
                nsmanager.AddNamespace("pdfaid", "http://www.aiim.org/pdfa/ns/id/");
                doc.Load(xdr);
                // Matches rdf:Description elements at any depth below the root element.
                XmlNodeList xnl = doc.SelectNodes(@"//*/rdf:Description", nsmanager);
                if (xnl.Count == 0) return false;

                foreach (XmlNode node in xnl)
                {
                    // Looks up the attribute by its qualified name first, then falls back to the
                    // first descendant pdfaid:part element.
                    XmlNode part = node.Attributes["pdfaid:part"];
                    if (part == null)
                    {
                        XmlNodeList part_nodeList = node.SelectNodes(@".//pdfaid:part", nsmanager);
                        if(part_nodeList.Count>0)
                        {
                            part = part_nodeList[0];
                        }
                    }
                    XmlNode conformance = node.Attributes["pdfaid:conformance"];
                    if (conformance == null)
                    {
                        XmlNodeList conformance_nodeList = node.SelectNodes(@".//pdfaid:conformance", nsmanager);
                        if (conformance_nodeList.Count > 0)
                        {
                            conformance = conformance_nodeList[0];
                        }
                    }
                    // The first Description carrying both decides; their values are not checked,
                    // so an empty part still counts.
                    if (part != null && conformance != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return false;
        }
    }
}
