/*
 * Encodes a certificate's revocation outcome as a DER SEQUENCE. The first element is an INTEGER
 * status derived from the certificate's revocation flags. If servers were recorded, it is followed
 * by a [0]-tagged SEQUENCE with one entry per server. Only addAllServers fills the server list, so
 * it has to be called before ToAsn1Object for servers to be written; otherwise only the status is
 * encoded.
 */
using System;
using System.Collections.Generic;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    public class MelrotorRevValue: Asn1Encodable
    {
        CertificateInfo cert;
        List<RevocationInfo> listOfServers;

        public MelrotorRevValue(CertificateInfo cert)
        {
             this.cert = cert;
        }

        /**
         * Return a MelrotorRevValue object from the passed in object.
         *
         * @param obj a MelrotorRevValue object or null.
         * @return an MelrotorRevValue instance.
         * @exception ArgumentException if the object cannot be converted.
         */
        public static MelrotorRevValue GetInstance(
            object obj)
        {
            // Accepts only null or an existing instance and returns it unchanged; any other type,
            // including a decoded ASN.1 sequence, throws.
            if (obj == null || obj is MelrotorRevValue)
            {
                return (MelrotorRevValue)obj;
            }

            throw new ArgumentException("Unknown object in 'MelrotorRevValue' factory: "
                    + obj.GetType().Name, "obj");
        }

        /// <summary>
        /// GOOD or REVOKED is tested first and maps to exists (0), so it wins over NO_INFO;
        /// otherwise NO_INFO gives no_revocation_information (2), and anything else gives unknown
        /// (1).
        /// </summary>
        private MelrotorRevocationStatus certRevStatus2MelrotorRevocationStatus(CertificateInfo info)
        {
            if (info.certificateRevocationStatus.checkFlag(CertificateInfo._CertificateRevocationStatus.GOOD) ||
                info.certificateRevocationStatus.checkFlag(CertificateInfo._CertificateRevocationStatus.REVOKED))
            {
                return MelrotorRevocationStatus.exists;
            }
            else if (info.certificateRevocationStatus.checkFlag(CertificateInfo._CertificateRevocationStatus.NO_INFO))
            {
                return MelrotorRevocationStatus.no_revocation_information;
            }

            return MelrotorRevocationStatus.unknown;
        }

        public void addAllServers(){
            // Replaces any earlier list; ToAsn1Object reads this field at encode time.
            listOfServers = cert.GetAllList();
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector v = new Asn1EncodableVector();

            v.Add(new DerInteger((int)certRevStatus2MelrotorRevocationStatus(cert)));

            // A null list, meaning addAllServers was never called, counts as empty, and an empty
            // list leaves out the [0] element.
            List<RevocationInfo> servers = listOfServers == null ? new List<RevocationInfo>() : listOfServers;

            if (servers.Count > 0)
            {
                Asn1EncodableVector vProvidersTime = new Asn1EncodableVector();
                for (int i = 0; i < servers.Count; i++)
                {
                    Asn1EncodableVector seqObject = new Asn1EncodableVector();

                    seqObject.Add(new DerInteger((int)servers[i].type));
                    seqObject.Add(new DerIA5String(servers[i].URL));

                    seqObject.Add(new DerInteger((int)servers[i].serverInfo));

                    // Statuses of zero or below are omitted, so an entry with status 0 encodes the
                    // same as an entry with no status.
                    if (servers[i].serverStatus > 0)
                    {
                        // Tagging the optional status
                        seqObject.Add(new DerTaggedObject(0, new DerInteger(servers[i].serverStatus)));
                    }

                    vProvidersTime.Add(new DerSequence(seqObject));
                } 

                v.Add(new DerTaggedObject(0, new DerSequence(vProvidersTime)));
            }

            return new DerSequence(v);
        }
    }
}
