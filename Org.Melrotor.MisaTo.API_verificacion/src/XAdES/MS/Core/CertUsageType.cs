/*
 * Distinguishes certificate use for verification from use for decryption.
 */
namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.MS.Core
{
    internal enum CertUsageType
    {
        Verification,
        Decryption
        }
}
