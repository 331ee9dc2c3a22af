/*
 * Serves the parts of an XML file whose elements NOMFIC, FACB64 and FIRB64 hold a file name, the
 * data and the CMS signature. Each getter reopens the file and scans forward to the first element
 * with the requested name. The data stream is exposed as is for display, while the stream
 * presented as signed is the uppercase hex SHA-1 of that data. CheckIfF64Valid is a quick format
 * test that looks only at the first tag name.
 */
using System;
using System.IO;
using System.Xml;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    public class F64StreamReference : StreamReference
    {

        private String filename;

        public F64StreamReference(String filename)
        {
            this.filename = filename;
        }

        /// <summary>
        /// A 20-byte SHA-1 hash becomes 40 uppercase ASCII hex characters, and those characters,
        /// not the raw data, form the stream returned as signed content.
        /// </summary>
        public override Stream getDataSignedStream()
        {
            Stream s = getStreamLabel("FACB64");
            Digest digest = new Digest(DigestAlgorithm.FromName("SHA-1"));
            digest.updateStream(s);
            byte[] hashBuffered = System.Text.Encoding.ASCII.GetBytes(Utils.ToHex(digest.getHash()).ToUpper());
            MemoryStream tmpStream = new MemoryStream();
            tmpStream.Write(hashBuffered, 0, hashBuffered.Length);
            // Rewound so readers start from the first hex character.
            tmpStream.Seek(0, SeekOrigin.Begin);
            return tmpStream;
        }

        public override Stream getDataShowStream()
        {
            return getStreamLabel("FACB64");
        }

        public override String getSuggestedName()
        {
            // Reads NOMFIC as plain text and trims surrounding whitespace.
            return ((String)getStreamLabel("NOMFIC", true)).Trim();
        }

        public Stream getCmsStream()
        {
            return getStreamLabel("FIRB64");
        }

        private Stream getStreamLabel(String label)
        {
            return (Stream)getStreamLabel(label, false);
        }
        /// <summary>
        /// Opens a new FileStream on every call. Returns either the element's text or a
        /// Base64StreamReader over its text node stream, and returns null when the label is absent
        /// or reading throws.
        /// </summary>
        private Object getStreamLabel(String label, bool directContent)
        {
            Stream filestream = new FileStream(filename, FileMode.Open, FileAccess.Read);
            XmlTextReader reader = new XmlTextReader(filestream, XmlNodeType.Element, null);
            // With no resolver, external resources referenced by the XML are not fetched.
            reader.XmlResolver = null;
            reader.WhitespaceHandling = WhitespaceHandling.All;
            try
            {
                while (reader.Read())
                {
                    // The match is an exact, case-sensitive name comparison, and only the first
                    // matching element is used.
                    if (reader.NodeType == XmlNodeType.Element
                        && reader.Name == label)
                    {
                        if (directContent)
                        {
                            return reader.ReadElementContentAsString();
                        }
                        else
                        {
                            return new Base64StreamReader(XMLTextNodeStream.getStream(reader));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            Utilities.tryClose(filestream);
            return null;
        }

        public bool CheckIfF64Valid()
        {
            StreamReader sr = new StreamReader(filename);
            bool val = CheckIfF64Valid(sr);
            sr.Close();
            return val;
        }

        /// <summary>
        /// Skips leading spaces, tabs and line breaks, then requires '&lt;' followed by a name
        /// whose first six characters, upper-cased, are one of the three labels. For example, "
        /// &lt;facb64&gt;" gives "FACB64&gt;" and passes.
        /// </summary>
        private bool CheckIfF64Valid(StreamReader sr)
        {
            char[] buffer = new char[10];
            char c = '\0';
            do
            {
                if (sr.EndOfStream)
                {
		    break;
                }
                int i = sr.Read(buffer, 0, 1);
		if (i == 0){
		  return false;
		}
                c = buffer[0];
            }
            while ((c == ' ') || (c == '\t') || (c == '\n') || (c == '\r'));
            // A '<' that is the last character in the file fails here.
            if (sr.EndOfStream)
            {
                return false;
            }
            if (c != '<')
            {
                return false;
            }
            // Reads up to 10 characters; positions left unread keep their previous contents, and
            // new String(buffer) always has length 10, so Substring(0, 6) is always in range.
            int j = sr.ReadBlock(buffer, 0, buffer.Length);
	    if (j == 0){
	      return false;
	    }
            String label = (new String(buffer)).ToUpper();
            if (label.Substring(0, 6) == "NOMFIC")
            {
                return true;

            }
            else if (label.Substring(0, 6) == "FACB64")
            {
                return true;

            }
            else if (label.Substring(0, 6) == "FIRB64")
            {
                return true;

            }
            else
            {
                return false;
            }
        }
    }
}
