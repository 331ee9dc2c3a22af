namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /// <summary>
    /// Define the status informative values to report a Revocation status checking of the session.
    /// </summary>
    public enum ServerRevocationInformation
    {
        // Problems for have enough info (incomplete)
        incomplete_rev_information = 0,

        // Problems connecting the server
        server_unknown = 1,
        /// <summary>
        /// MelrotorRevValue writes these numbers as each server's serverInfo INTEGER, so a changed
        /// value changes the encoded data.
        /// </summary>
        unaccesible_server = 2,
        overloaded_server = 3,
        bad_url_server = 4,
        bad_authenticated_server = 5,

        // Problems with the data of the source
        invalid_data = 6,
        compromised_data = 7,
        malformed_request = 8,
        
        // Problems with the actions
        sig_required = 9,
        try_later = 10,
        unauthorized = 11,

        // Problems with the process
        internal_error = 12,
        /// <summary>
        /// Codes below 1000 report a failure. Values from 1000 up are summary states.
        /// </summary>
        incomplete_chain_for_verify = 13,

        // The basic status if everything is in order.
        ok = 1000,

        // Problems with the server but the revocation is on valid the certificate is not revocated
        unknown = 1001,

        // Problems with the server but the revocation is on risk, this client has not a revocation server
        no_revocation_information = 1002,
    }
}
