using Org.BouncyCastle.Asn1;
using Org.Melrotor.MisaTo.NortaRio;
using System.Collections.Generic;
using System.Collections;

namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    /// <summary>
    /// Generamos una tabla hash "asociando" múltiples referencias similares a un mismo bloque humanfriendly,
    /// por ejemplo en XADES múltiples ocurrencias pueden "emparejar" con un mismo objeto humanfriendly
    /// esta clase se utiliza para agrupar {RefenciaObjeto,TipoHash} y su asociación a un hash concreto (resultado de TipoHash)
    /// Con el objetivo de no recalcular hashes idénticos para referencias (tipo XADES)
    /// </summary>
    /// <typeparam name="DigestLinkType"></typeparam>
    public class DigestsGroup<DigestLinkType> : IEnumerable<KeyValuePair<DigestLinkType, BaseDigest>>
    {
        /// <summary>
        /// Lista de hashes presentes a calcular, por ejemplo "SHA256,SHA1"
        /// </summary>
        private List<BaseDigest> listDigests = new List<BaseDigest>();
        /// <summary>
        /// Maps each reference to the shared digest object for its algorithm, so several references
        /// with the same algorithm read one computed hash.
        /// </summary>
        private Dictionary<DigestLinkType, BaseDigest> dic = new Dictionary<DigestLinkType, BaseDigest>();

        public DigestsGroup()
        {
        }

        public void addDigest(DigestLinkType reference, DerObjectIdentifier algorithm)
        {
            addDigest(reference, new DigestAlgorithm(algorithm));
        }

        /// <summary>
        /// Reuses the active digest whose algorithm OID matches; a new Digest is created only for
        /// an algorithm not yet in the list, so each algorithm is fed once per block.
        /// </summary>
        public void addDigest(DigestLinkType reference, DigestAlgorithm algorithm)
        {
            // Comprobamos si ya tenemos una referencia para el algoritmo...
            BaseDigest d = getDigest(algorithm);
            if (d == null)
            {
                // No, asi que lo creamos...
                d = new Digest(algorithm);
                // ... y lo añadimos a la lista de hash activos...
                listDigests.Add(d);
            }
            addDigestFinale(reference, d);
        }

        /// <summary>
        /// The given digest object joins the active list only if no digest of its algorithm exists
        /// yet; otherwise the reference is linked to the existing active digest of that algorithm.
        /// </summary>
        public void addDigest(DigestLinkType reference, BaseDigest digest)
        {
            // Comprobamos si ya tenemos una referencia para el algoritmo...
            BaseDigest d = getDigest(digest.digestAlg);
            if (d == null)
            {
                d = digest;
                listDigests.Add(d);
            }
            addDigestFinale(reference, d);
        }

        /// <summary>
        /// A reference already present keeps its first digest; later additions for the same
        /// reference are ignored instead of throwing from Dictionary.Add.
        /// </summary>
        private void addDigestFinale(DigestLinkType reference, BaseDigest digest)
        {
            if (dic.ContainsKey(reference))
            {
                return;
            }
            dic.Add(reference, digest);
        }

        /// <summary>
        /// Feeds the same bytes to every active digest, so one pass over the data yields all
        /// requested hashes.
        /// </summary>
        public void updateBlock(byte[] data)
        {
            foreach (BaseDigest d in listDigests)
            {
                d.updateBlock(data);
            }
        }

        public void updateBlock(byte[] data, int pos, int len)
        {
            foreach (BaseDigest d in listDigests)
            {
                d.updateBlock(data, pos, len);
            }
        }


        /// <summary>
        /// Returns null for an unknown reference instead of throwing KeyNotFoundException.
        /// </summary>
        public BaseDigest this[DigestLinkType index]
        {
            get
            {
                if (!dic.ContainsKey(index))
                {
                    return null;
                }
                return dic[index];
            }
        }

        /// <summary>
        /// Busca un hash en la lista de hashes activos
        /// </summary>
        /// <param name="digest"></param>
        /// <returns> Digest o NULL si no se ha encontrado</returns>
        private BaseDigest getDigest(DigestAlgorithm digest)
        {

            // Algorithms are matched by OID string, not by object identity, so two DigestAlgorithm
            // instances for the same OID share one digest.
            foreach (BaseDigest d in listDigests)
            {
                if (d.digestAlg.id.Id == digest.id.Id)
                {
                    return d;
                }
            }
            return null;
        }

        /// <summary>
        /// Enumerates reference to digest pairs; references sharing an algorithm yield the same
        /// BaseDigest instance.
        /// </summary>
        public IEnumerator<KeyValuePair<DigestLinkType, BaseDigest>> GetEnumerator()
        {
            foreach (KeyValuePair<DigestLinkType, BaseDigest> d in dic)
            {
                yield return d;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
