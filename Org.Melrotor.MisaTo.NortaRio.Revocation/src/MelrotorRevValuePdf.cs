using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;


namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    public class MelrotorRevValuePdf : Asn1Encodable
    {
        private MelrotorRevValue revValue;
        private OtherCertID id;

        //melrotorRevValuePdf ::= SEQUENCE {
        //   certId OtherCertID, -- SHA-1 of the certificate
        //   revValue MelrotorRevValue }

        /**
         * Constructor that creates an MelrotorRevValuePdf from the revocation value and the id of the certificate.
         *  @param revValue MelrotorRevValue The Revocation value to introduce in this object.
         *  @param id OtherCertID The id of the certificate.
         */
        public MelrotorRevValuePdf(MelrotorRevValue revValue, OtherCertID id)
        {
            // The id is taken as given. Making it match the value's certificate is up to the
            // caller.
            this.revValue = revValue;
            this.id = id;
        }

        /**
         * Constructor that creates an MelrotorRevValuePdf computing the id of the certificate.
         *  @param revValue MelrotorRevValue The Revocation value to introduce in this object.
         *  @param cert X509Certificate The certificate whose SHA-1 id is used.
         */
        public MelrotorRevValuePdf(MelrotorRevValue revValue, X509Certificate cert)
        {
            this.revValue = revValue;

            // The hash covers the full DER certificate. The algorithm identifier below must name
            // the same digest as this call.
            Digest d = Digest.FromData(DigestAlgorithm.FromName("SHA1"), cert.GetEncoded());

            OtherCertID certId = new OtherCertID(
                new OtherHash(new OtherHashAlgAndValue(
                new AlgorithmIdentifier(CryptoUtils.getDigestOid("SHA1")),
                new DerOctetString(d.getHash()))));

            this.id = certId;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector vPP = new Asn1EncodableVector();

            // The order is fixed by the layout above: certId comes before revValue.
            vPP.Add(id.ToAsn1Object());

            vPP.Add(revValue.ToAsn1Object());

            return new DerSequence(vPP);
        }
    }
}
