/*
 * Wraps a revocation value and encodes it as a reference: the wrapped value is encoded, that
 * encoding is hashed with SHA-1, and the hash is emitted as an OtherHash. The encoding is rebuilt
 * on every ToAsn1Object call, so the hash follows the wrapped value's current state.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

using System;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    public class MelrotorRevRef: Asn1Encodable
    {
        readonly private MelrotorRevValue rev;

        public static MelrotorRevValue GetInstance(object obj)
        {
            if (obj == null || obj is MelrotorRevValue)
            {
                return (MelrotorRevValue)obj;
            }

            throw new ArgumentException("Unknown object in 'MelrotorRevValue' factory: "
                    + obj.GetType().Name, "obj");
        }

        public MelrotorRevRef(CertificateInfo certInfo)
        {
            rev = new MelrotorRevValue(certInfo);
        }

        public MelrotorRevRef(MelrotorRevValue rev)
        {
            this.rev = rev;
        }

        /**
         * <pre>
         *      revRef ::= OtherHash -- SHA-1 of the encoded MelrotorRevValue
         * </pre>
         */
        public override Asn1Object ToAsn1Object()
        {
            // The hash covers the full encoding, so whether addAllServers ran on the wrapped value
            // before this call changes the resulting hash.
            Digest d = Digest.FromData(DigestAlgorithm.FromName("SHA1"), rev.GetEncoded());

            return new Org.BouncyCastle.Asn1.Esf.OtherHash(d.getHash()).ToAsn1Object();
        }
    }
}
