namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /// <summary>
    /// Define the hash algorithms of the policy.
    /// </summary>
    public enum PolicyHashAlg
    {
        /// <summary>
        /// Explicit numbers keep each member's value fixed when members are reordered.
        /// </summary>
        SHA1 = 0,
        SHA2 = 1
    }
}
