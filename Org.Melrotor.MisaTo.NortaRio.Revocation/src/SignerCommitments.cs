/*
 * Signer commitment kinds numbered from one, with Undefined as zero, the default value of an unset
 * field.
 */
namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /// <summary>
    /// Define the signer commitments.
    /// </summary>
    public enum SignerCommitments
    {
        Undefined = 0,
        proofOfOrigin = 1,
        proofOfReceipt = 2,
        proofOfDelivery = 3,
        proofOfSender = 4,
        proofOfApproval = 5,
        proofOfCreation = 6,
    }
}
