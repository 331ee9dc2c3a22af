/*
 * Matches a candidate file, or an already computed digest, against a list of expected digests,
 * each paired with a caller's reference object. tryFile streams the file once through a
 * DigestsGroup, so references that share an algorithm share one computed digest. It then compares
 * each expected digest with the computed one and reports results through callback, recording found
 * and filePath on a match. tryCmsDigest does the same comparison against a digest the caller
 * already has, without reading any file. callback is invoked without a null check, so it must be
 * set before either method can report a match.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Org.Melrotor.MisaTo.API_verificacion.NortaRioExp;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    public class FileDigestReference 
    {

        /// <summary>
        /// Set to true by any matching attempt and never cleared here, so it stays true across
        /// later calls on other files.
        /// </summary>
        public bool found;
        public string filePath;
        public string referencePath;
        public int size = -1;
        public List<DigestReference> listDigest = new List<DigestReference>();
        /// <summary>
        /// Invoked with this object, the expected digest, its reference, whether it matched, and
        /// the digest it was compared against.
        /// </summary>
        public Delegates.Proc<FileDigestReference, BaseDigest, object, bool, BaseDigest> callback;

        /// <summary>
        /// Also serves as the key inside DigestsGroup in tryFile; Equals is not overridden, so
        /// lookups there go by object identity.
        /// </summary>
        public class DigestReference
        {
            public BaseDigest digest;
            public object reference;
            public DigestReference(BaseDigest digest)
            {
                this.digest = digest;
            }
        }

        public FileDigestReference(string referencePath)
        {
            this.referencePath = referencePath;
        }

        public void addDigest(BaseDigest digest, object reference)
        {
            DigestReference dr = new DigestReference(digest);
            dr.reference = reference;
            listDigest.Add(dr);
        }

        // Progreso
        public class ProgressEventArgs : EventArgs
        {
            private double percent;

            public ProgressEventArgs(double percent)
            {
                this.percent = percent;
            }

        }

        public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
        public event ProgressEventHandler ProgressEvent;

        protected virtual void OnProgress(ProgressEventArgs e)
        {
            if (ProgressEvent != null)
            {
                ProgressEvent(this, e);
            }
        }

        /// <summary>
        /// Reports every expected digest of the same algorithm that equals the given digest,
        /// calling callback once per match. Returns true if at least one matched.
        /// </summary>
        public bool tryCmsDigest(BaseDigest digest, String file)
        {
            bool ret = false;
            foreach (DigestReference dr in listDigest)
            {
                if (dr.digest.digestAlg == digest.digestAlg)
                {
                    if (dr.digest.compare(digest))
                    {
                        this.found = true;
                        this.filePath = file;
                        callback(this, dr.digest, dr.reference, true, digest);
                        ret = true;
                    }
                }
            }
            return ret;
        }


        public void tryFile(String file)
        {
            tryFile(file, false);
        }

        /// <summary>
        /// With forced true, callback runs for every expected digest with its real match result,
        /// even when nothing matched. Otherwise callback runs only for the matching ones, and only
        /// when at least one matched. Any exception ends the attempt silently.
        /// </summary>
        public void tryFile(String file, bool forced)
        {
            Stream stream = null;
            try
            {
                stream = new FileStream(file, FileMode.Open, FileAccess.Read);
                // Example: two SHA-256 references and one SHA-1 reference produce two digest
                // objects, and each block read from the file updates only those two.
                DigestsGroup<DigestReference> digs = new DigestsGroup<DigestReference>();
                foreach (DigestReference dr in listDigest)
                {
                    digs.addDigest(dr, dr.digest.digestAlg);
                }
                byte[] buff = new byte[8192];
                long size = 0;
                if (stream.CanSeek)
                {
                    size = stream.Length;
                }
                long soFar = 0;
                int percentPos = 0;

                // A seekable empty file still gets one zero-length update, so every digest is fed
                // before the comparison.
                if (stream.Length == 0 && stream.CanSeek)
                {
                     digs.updateBlock(new byte[0]);
                }
                else
                {
                    while (true)
                    {
                        int len = stream.Read(buff, 0, buff.Length);
                        if (len <= 0)
                        {
                            break;
                        }
                        soFar += len;
                        // A progress event is raised once every 101 reads of up to 8192 bytes,
                        // reporting bytes read as a percentage of the stream length.
                        percentPos++;
                        if (percentPos > 100)
                        {
                            percentPos = 0;
                            OnProgress(new ProgressEventArgs(soFar * 100d / size));
                        }
                        digs.updateBlock(buff, 0, len);
                    }
                }
                stream.Close();
                // Starting from forced lets a forced run report even when no digest matched.
                bool found = forced;
                foreach (DigestReference dr in listDigest)
                {
                    if (dr.digest.compare(digs[dr]))
                    {
                        found = true;
                    }
                }
                if (found)
                {
                    this.found = true;
                    this.filePath = file;
                    foreach (DigestReference dr in listDigest)
                    {
                        if (forced)
                        {
                            callback(this, dr.digest, dr.reference, dr.digest.compare(digs[dr]), digs[dr]);
                            continue;
                        }
                        if (dr.digest.compare(digs[dr]))
                        {
                            callback(this, dr.digest, dr.reference, true, digs[dr]);
                        }
                    }
                }

            }
            catch
            {
            }
            
            // Closes the stream again here so it is also closed when an exception skipped the
            // close after reading.
            try
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            catch
            {
            }
        }
    }


}
