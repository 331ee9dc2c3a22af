/*
 * Stream helpers for signed content. StreamReference lets a holder give one stream for the signed
 * bytes and one for display, plus an optional name. XMLTextNodeStream exposes an XmlTextReader's
 * element text as a forward-only byte stream. PemStreamReader reads a text stream line by line,
 * skipping everything up to the BEGIN line of the requested type. It returns the lines before the
 * matching END line and then reports end of stream. TimeStampedDataReference hands out either a
 * signer's signature value or a stored byte array.
 */
using System;
using System.IO;
using System.Xml;

namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    public abstract class StreamReference
    {
        public abstract Stream getDataSignedStream();
        public abstract Stream getDataShowStream();

        public virtual String getSuggestedName() {
            return null;
        }
    }

    public class XMLTextNodeStream : System.IO.Stream
    {
        /// <summary>
        /// Set only by getStream, and Read needs it assigned.
        /// </summary>
        private XmlTextReader reader;

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Length and Position report -1 instead of throwing. The stream cannot be sized or
        /// positioned.
        /// </summary>
        public override long Length
        {
            get
            {
                return -1;
            }
        }

        public override long Position
        {
            get
            {
                return -1;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reads up to count characters of element text and encodes them as ASCII, one byte each.
        /// The result never exceeds count, and non-ASCII characters become '?', so "año" comes out
        /// as "a?o".
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if ((buffer.Length - offset) < count)
            {
                throw new Exception("Invalid params");
            }

            char[] cbuffer = new char[count];

            int readed = reader.ReadChars(cbuffer, 0, count);

            if (readed == 0) return 0;

            byte[] tmp = System.Text.Encoding.ASCII.GetBytes(cbuffer, 0, readed);
            Array.Copy(tmp, 0, buffer, offset, tmp.Length);


            return tmp.Length;
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The only way to set reader, since the class has no constructor taking it.
        /// </summary>
        public static XMLTextNodeStream getStream(XmlTextReader reader)
        {
            return new XMLTextNodeStream() { reader = reader };
        }
    }

    public class PemStreamReader : System.IO.Stream
    {
        private bool isStop()
        {
            if (stream == null) return true;
            return false;
        }


        private System.IO.Stream unbufferedStream;
        private System.IO.Stream stream;

        /// <summary>
        /// endReached is set by the END line or by end of input. endNotified is set once 0 has been
        /// returned.
        /// </summary>
        private bool endReached = false;
        private bool endNotified = false;
        private const int MAX_BUFFER = 160;

        private byte[] bufferIn = new byte[MAX_BUFFER];
        private byte[] bufferOut = new byte[MAX_BUFFER];

        private int readed;
        /// <summary>
        /// Stays 0, so every line is read into the start of bufferIn.
        /// </summary>
        private int offsetIn = 0;
        /// <summary>
        /// pendingOut counts how many of the offsetOut bytes of the current payload line in
        /// bufferOut have already gone to callers.
        /// </summary>
        private int pendingOut = 0;
        private int offsetOut = 0;

        /// <summary>
        /// Limit on lines skipped while looking for BEGIN. Past 1000 such lines, Read gives up and
        /// reports end of stream.
        /// </summary>
        long pem_max_line = PEM_MAX_LINE;
        const long PEM_MAX_LINE = 1000;

        bool beforeBegin = true;
        bool beforeEnd = false;
        long lines_processed_before = 0;

        System.Text.RegularExpressions.Regex beginS;
        System.Text.RegularExpressions.Regex endS;

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override long Position
        {
            get
            {
                return -1;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// type is upper-cased into the markers, so "certificate" matches "-----BEGIN
        /// CERTIFICATE-----". A marker must fill a whole line, optionally ending in \r.
        /// </summary>
        public PemStreamReader(System.IO.Stream reader, string type)
        {
            beginS = new System.Text.RegularExpressions.Regex("^-----BEGIN " + type.ToUpper() + "-----\r?$", System.Text.RegularExpressions.RegexOptions.Multiline);
            endS = new System.Text.RegularExpressions.Regex("^-----END " + type.ToUpper() + "-----\r?$", System.Text.RegularExpressions.RegexOptions.Multiline);

            unbufferedStream = reader;
            stream = new System.IO.BufferedStream(unbufferedStream, 8096);

            endReached = false;
            endNotified = false;

            pendingOut = 0;
        }

        public override int ReadTimeout
        {
            get
            {
                return base.ReadTimeout;
            }
            set
            {
                base.ReadTimeout = value;
            }
        }

        public override bool CanTimeout
        {
            get
            {
                return stream.CanTimeout;
            }
        }

        /// <summary>
        /// Copies bytes up to and including '\n', stopping early at count bytes or at end of input,
        /// and returns 0 only at end of input. A line longer than 160 bytes arrives in pieces, for
        /// example 160 and then 40 for a 200-byte line. Each piece is matched against the markers
        /// on its own.
        /// </summary>
        private int ReadLine(System.IO.Stream s, byte[] buffer, int offset, int count)
        {
            if ((buffer.Length - offset) < count) throw new System.IO.InternalBufferOverflowException();

            byte c;
            int readed = 0;
            int next = 0;
            int readIndex = offset;

            do
            {
                next = s.ReadByte();
                if (next == -1) break;

                c = (byte)next;

                buffer[readIndex++] = c;
                readed++;
            }
            while (readed < count && c != '\n');

            return readed;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {

            // Once 0 has been returned, any further Read throws EndOfStreamException rather than
            // returning 0 again.
            if (endNotified)
            {
                throw new System.IO.EndOfStreamException();
            }
            if (endReached && !endNotified)
            {
                if (offsetOut == 0 || pendingOut >= offsetOut)
                {
                    endNotified = true;
                    return 0;
                }
            }

            if ((buffer.Length - offset) < count) throw new System.IO.InternalBufferOverflowException();
            if (count <= 0) throw new System.ArgumentException();


            int toReturn = 0;
            do
            {
                // Serves leftover bytes of the previous line first. With a 65-byte line and count
                // 10, a call returns 10 bytes and keeps 55 for the following calls.
                if (pendingOut < offsetOut)
                {
                    int toRead = System.Math.Min(count, offsetOut - pendingOut);
                    for (int i = 0; i < toRead; i++)
                    {
                        buffer[offset++] = bufferOut[pendingOut++];
                    }
                    count = count - toRead;
                    toReturn = toReturn + toRead;
                }
                if (count == 0 || endReached)
                {
                    break;
                }

                // Reached only with room left in the caller's buffer and bufferOut fully consumed,
                // so bufferOut is reset and refilled with one more line.
                offsetOut = 0;
                pendingOut = 0;
                int rellenar = 0;

                if (offsetIn + rellenar < bufferIn.Length && !endReached)
                {
                    readed = ReadLine(stream, bufferIn, offsetIn + rellenar, bufferIn.Length - offsetIn - rellenar);

                    if (readed == 0) endReached = true;
                    else rellenar += readed;
                }

                string s = System.Text.Encoding.ASCII.GetString(bufferIn, offsetIn, rellenar);

                // The BEGIN line itself is not returned, and continue goes straight to reading the
                // next line.
                if (beforeBegin)
                {
                    if (beginS.Match(s).Success)
                    {
                        beforeBegin = false;
                        beforeEnd = true; //el siguiente
                        continue;
                    }

                    // Counts each line skipped before BEGIN, including the empty read at end of
                    // input. Input that ends before BEGIN reaches the end check on the next pass
                    // and returns 0.
                    lines_processed_before++;
                    if (lines_processed_before > pem_max_line)
                    {
                        toReturn = 0;
                        break;
                    }

                    //si llego aquí es que me salto este buffer porque no encuentro el principio
                    continue;

                }


                if (beforeEnd)
                {
                    // The END line is not returned either. Lines in between are copied whole, line
                    // endings included, so callers get the base64 body of the block.
                    if (endS.Match(s).Success)
                    {
                        beforeEnd = false;
                        endReached = true;
                    }
                    else
                    {
                        for (int i = offsetIn; i < rellenar; i++)
                        {
                            bufferOut[i] = bufferIn[offsetIn + i];
                        }
                        offsetOut = rellenar;

                    }
                }
            }
            while (true);

            // Any call that yields no bytes marks the end as notified. That covers end of input, a
            // missing BEGIN and the skip limit.
            if (toReturn == 0) endNotified = true;

            return toReturn;

        }


        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            // Answers -1 without moving, and SetLength does nothing.
            return -1;
        }

        public override void SetLength(long value)
        {
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new System.IO.IOException("Reader no soporta escritura");
        }

        /// <summary>
        /// Closes the BufferedStream built around the stream passed to the constructor.
        /// </summary>
        public override void Close()
        {
            stream.Close();
        }
    }

    public class TimeStampedDataReference {
        private Org.BouncyCastle.Cms.SignerInformation info;
        byte[] data;

        public TimeStampedDataReference(Org.BouncyCastle.Cms.SignerInformation info) {
            this.info = info;
        }

        public TimeStampedDataReference(byte[] data) {
            this.data = data;
        }

        /// <summary>
        /// The signer's signature value is preferred. Each constructor sets only one source, so
        /// null comes back only when null was passed in.
        /// </summary>
        public byte[] getData() {
            if (info != null) return info.GetSignature();
            if (data != null) return data;
            return null;
        }    

    }

}
