/*
 * Revocation outcome codes, written as MelrotorRevValue's leading INTEGER.
 */
namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    public enum MelrotorRevocationStatus
    {
        exists = 0,
        unknown = 1,
        no_revocation_information = 2
    }
}
