/*
 * Caches file digests per path and algorithm so a file is read at most once per algorithm set.
 * processDigestGroup copies cached results into matching digests and resets the rest. It then
 * hashes the file in one pass, feeding every missing digest from the same buffer, and stores only
 * the finished hash values back into the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Org.Melrotor.MisaTo.NortaRio;

// Esta clase es para evitar tener que recalcular los resúmenes del Fichero/PDF... 
// cada vez que se usa
namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    class CacheFileDigests
    {
        /// <summary>
        /// Keyed by the exact path string, so two spellings of one file get separate entries;
        /// entries are never removed.
        /// </summary>
        private Dictionary<String, Dictionary<DigestAlgorithm, BaseDigest>> cache =
            new Dictionary<string, Dictionary<DigestAlgorithm, BaseDigest>>();

        public void processDigestGroup<TypeReference>(DigestsGroup<TypeReference> group, String filePath)
        {
            List<BaseDigest> missingDigest = new List<BaseDigest>();
            foreach (KeyValuePair<TypeReference, BaseDigest> entry in group)
            {
                BaseDigest digest = entry.Value;
                BaseDigest candidate = getCachedDigest(filePath, digest.digestAlg);
                if (candidate == null)
                {
                    // Reset before being fed the file, so no earlier partial state is mixed into
                    // the new hash.
                    digest.resetCalculation();
                    missingDigest.Add(digest);
                }
                else
                {
                    digest.copyData(candidate);
                }
            }
            if (missingDigest.Count == 0)
            {
                return;
            }
            // We have missing digest which need to be computed
            using (Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // 64 KiB blocks; a 150 KiB file takes three reads, each passed to all missing
                // digests before the next read.
                byte[] buffer = new byte[65536];
                int readed;
                while ((readed = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (BaseDigest d in missingDigest)
                    {
                        d.updateBlock(buffer, 0, readed);
                    }
                }
            }
            foreach (BaseDigest d in missingDigest)
            {
                cacheDigest(filePath, d);
            }
        }

        private BaseDigest getCachedDigest(String filePath, DigestAlgorithm digestAlgorithm)
        {
            if (!cache.ContainsKey(filePath))
            {
                return null;
            }
            Dictionary<DigestAlgorithm, BaseDigest> cache4Document = cache[filePath];
            foreach (KeyValuePair<DigestAlgorithm, BaseDigest> entry in cache4Document)
            {
                // Matching uses the == operator on DigestAlgorithm.
                if (entry.Key == digestAlgorithm)
                {
                    return entry.Value;
                }
            }
            return null;
        }

        private void cacheDigest(String filePath, BaseDigest digest)
        {
            if (!cache.ContainsKey(filePath))
            {
                cache.Add(filePath, new Dictionary<DigestAlgorithm, BaseDigest>());
            }
            // If a group holds two digests with the same algorithm, both are computed, but only
            // the first is stored.
            if (!cache[filePath].ContainsKey(digest.digestAlg))
            {
                // Solo hacemos la copia si es necesario
                Digest d = Digest.FromPrecalculatedData(digest.digestAlg, 
                    digest.getHash());
                cache[filePath].Add(digest.digestAlg, d);
            }
        }
    }
}
