using System;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /// <summary>
    /// Both flags start false and signerCommitment starts Undefined until set.
    /// </summary>
    public class EpesData: PolicyData
    {
        public Boolean hasCommitment = false;
        public Boolean hasPolicy = false;
        public SignerCommitments signerCommitment = SignerCommitments.Undefined;
    }
}
