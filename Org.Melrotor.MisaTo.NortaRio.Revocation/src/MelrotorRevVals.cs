//melrotorRevVals ::= SEQUENCE OF MelrotorRevValue

using Org.BouncyCastle.Asn1;

using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    public class MelrotorRevVals : Asn1Encodable
    {
        List<MelrotorRevValue> revVals;

        /// <summary>
        /// The list is kept by reference, so later changes to it appear in the encoding.
        /// </summary>
        public MelrotorRevVals(List<MelrotorRevValue> revVals)
        {
            this.revVals = revVals;
        }

        public override Asn1Object ToAsn1Object()
        {
            Asn1EncodableVector vRVs = new Asn1EncodableVector();

            // Entries keep list order; an empty list gives an empty SEQUENCE.
            for (int i = 0; i < revVals.Count; i++)
                vRVs.Add(new Asn1Encodable[] { revVals[i].ToAsn1Object() });

            return new DerSequence(vRVs);
        }
    }
}
