/*
 * Base type for a certificate's revocation result from a CRL or OCSP. It stores the server
 * outcome, the status verdict and the timing fields, and each subclass fills them in through
 * getInfo. GetAsCertificateRevocationStatus combines serverInfo and state into a single
 * CertificateInfo status.
 */
using System;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation {
    /// <summary>
    /// RevocationInfo.
    /// </summary>
    public abstract class RevocationInfo {
        /// <summary>
        /// Type of revocation information. CRL or OCSP.
        /// </summary>
        public enum RevocationType
        {
            CRL,
            OCSP
        }
        
        /// <summary>
        /// Server info.
        /// </summary>
        public string URL;
        /// <summary>
        /// Stays unknown until a lookup sets it.
        /// </summary>
        public ServerRevocationInformation serverInfo = ServerRevocationInformation.unknown;

        /// <summary>
        /// Explicit checker.
        /// </summary>
        public ExplicitValidChecker validChecker;

        /// <summary>
        /// Status of the file in the server.
        /// </summary>
        public int serverStatus;

        /// <summary>
        /// Serverfile flag.
        /// </summary>
        public bool responseIsDownloaded; // Serverfile, not Fake file
        
        /// <summary>
        /// Revocation status.
        /// </summary>
        public enum _status
        {
            UNKNOWN,
            GOOD,
            REVOKED,
            GOOD_EXPLICIT,
            REVOKED_EXPLICIT
        }

        /// <summary>
        /// Revocation time.
        /// </summary>
        public DateTime revocationTime;        

        public DateTime updateTime;
        
        /// <summary>
        /// Set to the local time when a verdict is recorded.
        /// </summary>
        public DateTime timeOfRevocationCached;
        
        
        public _status state;

        protected RevocationInfo() { }

        /// <summary>
        /// Each subclass performs its own lookup; referencedChain may be null.
        /// </summary>
        public abstract void getInfo(CertificateInfo info, ManageCert referencedChain);



        public void getInfo(CertificateInfo info)
        {
            // Runs the lookup without a chain.
            this.getInfo(info, null);
        }
        
        public void addExtraInfo(string s) { }

        /// <summary>
        /// Get data, whichever.
        /// </summary>
        public Object data
        {
            get
            {
                // Both subclasses declare their own data field, which hides this property. Reading
                // through a RevocationInfo reference lands here and the runtime type picks the
                // field, while any other subclass yields null.
                if (this is OCSPRevocationInfo)
                {
                    return ((OCSPRevocationInfo)this).data;
                }
                else if (this is CRLRevocationInfo)
                {
                    return ((CRLRevocationInfo)this).data;
                }
                return null;
            }
        }

        /// <summary>
        /// Revocation information. Either CRL or OCSP.
        /// </summary>
        public RevocationType type
        {
            get
            {
                // Anything that is not OCSP reports CRL, including any other subclass.
                if (this is OCSPRevocationInfo)
                {
                    return RevocationType.OCSP;
                }
                
                // Default value
                return RevocationType.CRL;
            }
        }

        // Translates RevocationInfo to CertificateInfo._CertificateRevocationStatus
        public CertificateInfo._CertificateRevocationStatus GetAsCertificateRevocationStatus()
        {
            // Only an ok server outcome consults state; for example, ok with GOOD_EXPLICIT gives
            // GOOD combined with EXPLICIT, while ok with UNKNOWN gives a temporary failure.
            switch (serverInfo)
            {
                case ServerRevocationInformation.ok:

                    if (this.state == _status.GOOD)
                    {
                        return CertificateInfo._CertificateRevocationStatus.GOOD;
                    }
                    else if (this.state == _status.GOOD_EXPLICIT)
                    {
                        return CertificateInfo._CertificateRevocationStatus.GOOD | CertificateInfo._CertificateRevocationStatus.EXPLICIT;
                    }
                    else if (this.state == _status.REVOKED)
                    {
                        return CertificateInfo._CertificateRevocationStatus.REVOKED;
                    }
                    else if (this.state == _status.REVOKED_EXPLICIT)
                    {
                        return CertificateInfo._CertificateRevocationStatus.REVOKED | CertificateInfo._CertificateRevocationStatus.EXPLICIT;
                    }
                    else if (this.state == _status.UNKNOWN)
                    {
                        // Unknown state
                        return CertificateInfo._CertificateRevocationStatus.TEMP_FAIL;
                    }
                    // Reached only if state holds a value outside the five named members, and that
                    // case ends in the exception below.
                    break;

                case ServerRevocationInformation.no_revocation_information:
                    return CertificateInfo._CertificateRevocationStatus.NO_INFO;

                case ServerRevocationInformation.incomplete_rev_information:
                    return CertificateInfo._CertificateRevocationStatus.INCOMPLETE_INFO;

                // A bad URL or an internal error counts as permanent; every other outcome, such as
                // compromised_data, unaccesible_server or unknown, falls to the default temporary
                // failure.
                case ServerRevocationInformation.bad_url_server:
                case ServerRevocationInformation.internal_error:
                    return CertificateInfo._CertificateRevocationStatus.PERM_FAIL;

                default: return CertificateInfo._CertificateRevocationStatus.TEMP_FAIL;
            }

            // This exception should never be executed. Left it for debug reasons.
            throw new Exception("Error en GetAsCertificateRevocationStatus");
        }        
    }
}
