/*
 * Matches the digests that signatures record for external files against candidate files on disk.
 * References are collected with addSigners and candidate paths with addFile. processHashes then
 * reads each candidate once, feeding every block to a DigestsGroup holding each algorithm the
 * references use. It caches that group per path in hashes4File and offers each file's digests to
 * every reference through tryCmsDigest. While a file is hashed, its FileData2 shows HASHING with
 * progress and gets its earlier status back afterwards. clean empties every list and the cache.
 */
using Org.Melrotor.MisaTo.NortaRio;
using System;
using System.Collections.Generic;
using System.IO;


namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    public class GlobalDigestsSearch
    {
        public class HashFilterGlobal
        {
            public Org.BouncyCastle.Crypto.IDigest filter;
            public byte[] value;
            public bool processed;
            public string document;
            
            public HashFilterGlobal(Org.BouncyCastle.Asn1.DerObjectIdentifier doi)
            {
                this.filter = Org.BouncyCastle.Security.DigestUtilities.GetDigest(doi);
            }
            /// <summary>
            /// Resolves an algorithm name or OID string to its object identifier first, then builds
            /// the digest as the OID constructor does.
            /// </summary>
            public HashFilterGlobal(string id) : this(Org.BouncyCastle.Security.DigestUtilities.GetObjectIdentifier(id))
            {
            }

        }

        /// <summary>
        /// Per-file digest cache filled by processHash4File, keyed by the same paths as files.
        /// </summary>
        public Dictionary<string, DigestsGroup<DigestAlgorithm>> hashes4File = new Dictionary<string, DigestsGroup<DigestAlgorithm>>();


        public List<FileDigestReference> lfdr = new List<FileDigestReference>();
        public List<String> files = new List<String>();
        public Dictionary<string, FileData2> fileData4files = new Dictionary<string, FileData2>();


        public void clean() {
            this.files.Clear();
            this.fileData4files.Clear();
            this.lfdr.Clear();
            this.hashes4File.Clear();
        }

        public void addSigners(FileDigestReference fdr) {
            this.lfdr.Add(fdr);
        }

        /// <summary>
        /// A repeated path is ignored, and the first FileData2 is kept. f may be null.
        /// </summary>
        public void addFile(String path, FileData2 f) {
            if (!files.Contains(path)) {
                this.files.Add(path);
                this.fileData4files.Add(path, f);
            }
            
            //ya está en lista, no hago nada
        }

        /// <summary>
        /// True while any collected reference still lacks a matching file. False when there are no
        /// references.
        /// </summary>
        public bool hashPendingMatches() {

            foreach (FileDigestReference fdr in lfdr) {
                if (!fdr.found) {
                    return true;
                }
            }

            return false;
        }

        public void processHashes() {

            foreach (string file in files) {
                // Saves the status so it can be restored after hashing. Files registered with a
                // null FileData2 are hashed without status changes.
                FileData2.status st = FileData2.status.HASHING;
                if (fileData4files[file] != null) {
                    st = fileData4files[file]._status;
                    fileData4files[file].change_status(FileData2.status.HASHING);
                }

                processHash4File(file);

                if (fileData4files[file] != null) {
                    fileData4files[file].change_status(st);
                }
            }

            searchMatches();
        }

        private void processHash4File(string fName) {
            // Cached by path, so a later processHashes does not rehash a file. Algorithms of
            // references added after that first pass are not computed for it.
            if (hashes4File.ContainsKey(fName)) {
                return;
            }


            DigestsGroup<DigestAlgorithm> dg = new DigestsGroup<DigestAlgorithm>();

            foreach (FileDigestReference fdr in lfdr) {
                foreach (FileDigestReference.DigestReference fdrd in fdr.listDigest) {
                    dg.addDigest(fdrd.digest.digestAlg, fdrd.digest.digestAlg);
                }
            }


            Stream fData;
            // An unreadable file is hashed as empty input instead of failing, so its cached
            // digests are those of zero bytes.
            try {
                fData = new FileStream(fName, FileMode.Open, FileAccess.Read);
            }
            catch {
                fData = new MemoryStream(0);
            }

            int n;
            int i = 0;
            long read = 0;

            long length = 0;
            if (fData.CanSeek) {
                length = fData.Length;
            }

            FileData2 fileData = null;
            if (fileData4files.ContainsKey(fName)) {
                fileData = fileData4files[fName];
            }


            byte[] buffer = new byte[8192];
            while (true) {
                i++;
                // Progress goes out about every 100 blocks of 8192 bytes, and only for inputs over
                // 1,000,000 bytes. Reading 4,096,000 of 8,192,000 bytes gives the detail "(50%)".
                if (i >= 100) {
                    //actualizo información estado
                    if (fileData != null) {
                        if (length > 1000000) { //si el tamaño es pequeño ni tocar info status (para que no muestre los posibles valores) 
                            fileData.change_status(FileData2.status.HASHING, "(" + (((double)read) * 100 / length).ToString("0") + "%)"); 
                        }
                    }

                    i = 0;
                }

                n = fData.Read(buffer, 0, buffer.Length);
                if (n <= 0) {
                    break;
                }

                read += n;

                dg.updateBlock(buffer, 0, n);
                
            }

            Utilities.tryClose(fData);
            hashes4File.Add(fName, dg);
        }

        private void searchMatches() {

            foreach (String file in files) {
                DigestsGroup<DigestAlgorithm> dg = hashes4File[file];
               
                foreach (FileDigestReference fdr in lfdr) {
                    foreach (FileDigestReference.DigestReference dr in fdr.listDigest) {
                        // Every listed file has a cache entry here, because processHashes hashed
                        // it just before. Each reference gets the file's digest for each algorithm
                        // it lists, along with the path.
                        fdr.tryCmsDigest(dg[dr.digest.digestAlg], file);
                    }
                }
            }

        }

    }
}
