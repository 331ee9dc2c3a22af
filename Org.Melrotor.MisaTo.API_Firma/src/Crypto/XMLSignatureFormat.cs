/*
 * Describes XML document formats that can carry an enveloped signature and tells whether a file
 * matches one of them. The formats list is built on first access and cached in a static field. It
 * holds five FacturaE entries, one per namespace URI, each keyed on its root element and using
 * that root as the signature parent. Verify parses a file and passes the document to
 * XMLSignatureEngine.getFormat, returning true only when a format is found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.API_Firma.Crypto
{
    public class XMLSignatureFormat
    {
        /// <summary>
        /// Several entries share the same Name, so Name alone doesn't identify an entry.
        /// </summary>
        public string Name;
        /// <summary>
        /// Maps the prefixes used in the XPath fields to namespace URIs; each built-in entry
        /// defines only the one prefix its own XPaths use.
        /// </summary>
        public Dictionary<string, string> Namespaces;
        /// <summary>
        /// XPath naming the root element expected for this format, for example /fe32:Facturae.
        /// </summary>
        public string XPathDetect;
        /// <summary>
        /// Empty in every built-in entry.
        /// </summary>
        public string XPathSignatureData;
        /// <summary>
        /// Element that receives the signature; in every built-in entry it is the same root that
        /// XPathDetect names.
        /// </summary>
        public string XPathSignatureFather;
        public bool Enveloped;

        static private List<XMLSignatureFormat> _formats;
        static public List<XMLSignatureFormat> formats
        {
            get
            {
                // Later calls return the cached list, so changes to it or to its entries last for
                // the rest of the process.
                if (_formats != null)
                    return _formats;
                _formats = new List<XMLSignatureFormat>();
                XMLSignatureFormat p;
                p = new XMLSignatureFormat();
                p.Name = "FacturaE";
                p.Namespaces = new Dictionary<string, string>();
                p.Namespaces.Add("fe322", "http://www.facturae.gob.es/formato/Versiones/Facturaev3_2_2.xml");
                p.XPathDetect = "/fe322:Facturae";
                p.XPathSignatureData = "";
                p.XPathSignatureFather = "/fe322:Facturae";
                p.Enveloped = true;
                _formats.Add(p);
                p = new XMLSignatureFormat();
                p.Name = "FacturaE";
                p.Namespaces = new Dictionary<string, string>();
                p.Namespaces.Add("fe321", "http://www.facturae.es/Facturae/2014/v3.2.1/Facturae");
                p.XPathDetect = "/fe321:Facturae";
                p.XPathSignatureData = "";
                p.XPathSignatureFather = "/fe321:Facturae";
                p.Enveloped = true;
                _formats.Add(p);
                p = new XMLSignatureFormat();
                p.Name = "FacturaE";
                p.Namespaces = new Dictionary<string, string>();
                p.Namespaces.Add("fe32", "http://www.facturae.es/Facturae/2009/v3.2/Facturae");
                p.XPathDetect = "/fe32:Facturae";
                p.XPathSignatureData = "";
                p.XPathSignatureFather = "/fe32:Facturae";
                p.Enveloped = true;
                _formats.Add(p);
                p = new XMLSignatureFormat();
                p.Name = "FacturaE";
                p.Namespaces = new Dictionary<string, string>();
                p.Namespaces.Add("fe31", "http://www.facturae.es/Facturae/2007/v3.1/Facturae");
                p.XPathDetect = "/fe31:Facturae";
                p.XPathSignatureData = "";
                p.XPathSignatureFather = "/fe31:Facturae";
                p.Enveloped = true;
                _formats.Add(p);
                p = new XMLSignatureFormat();
                p.Name = "FacturaE";
                p.Namespaces = new Dictionary<string, string>();
                p.Namespaces.Add("fe30", "http://www.facturae.es/Facturae/2007/v3.0/Facturae");
                p.XPathDetect = "/fe30:Facturae";
                p.XPathSignatureData = "";
                p.XPathSignatureFather = "/fe30:Facturae";
                p.Enveloped = true;
                _formats.Add(p);

                return _formats;
            }
        }

        public static bool Verify(string filename)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlReaderSettings settings = new XmlReaderSettings();
                // Whitespace-only text nodes are dropped while loading.
                settings.IgnoreWhitespace = true;
                XmlParserContext xmlContext = new XmlParserContext(null, null, "", XmlSpace.Preserve);
                Stream f = new FileStream(filename, FileMode.Open, FileAccess.Read);
                XmlReader xmlReader = XmlReader.Create(f, settings, xmlContext);
                XMLSignatureFormat format = null;
                if (xmlReader != null)
                {
                    xmlDoc.Load(xmlReader);
                    format = XMLSignatureEngine.getFormat(xmlDoc);
                }
                // Errors on close are ignored, so a format that was found still yields true.
                try { xmlReader.Close(); }
                catch { }
                NortaRio.Utils.tryClose(f);
                return format != null;
            }
            catch (Exception) { };
            // Any failure to open, parse or inspect the file returns false instead of throwing.
            return false;
        }
    }
}
