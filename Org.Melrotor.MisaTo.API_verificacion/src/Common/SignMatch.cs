/*
 * Holds the result of checking one signature: an error code, the signer's certificate, two digest
 * objects and three match flags, with no logic of its own.
 */
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    public class SignMatch
    {
        /// <summary>
        /// NONE is the first member, so a new instance's error field reads NONE until a caller sets
        /// it.
        /// </summary>
        public enum Error
        {
            NONE,
            CERTIFICATE_NOT_FOUND,
            ERROR_DECRYPTING,
            NO_MESSAGEDIGEST,
            CORRUPT_MESSAGEDIGEST,
            INTEGRITY_COMPLAINS,
        }
        public Error error;
        /// <summary>
        /// These default to false, so each match flag reads false until set.
        /// </summary>
        private bool _matchAttributes,_matchData,_matchCounterSign;
        public Org.BouncyCastle.X509.X509Certificate signerCert;
        public BaseDigest dataDigest, dataDigestCMP;

        /// <summary>
        /// Virtual, so a subclass can override how this flag is stored or reported.
        /// </summary>
        public virtual bool matchAttributes
        {
            get
            {
                return _matchAttributes;
            }
            set
            {
                _matchAttributes = value;
            }
        }
        public virtual bool matchData
        {
            get
            {
                return _matchData;
            }
            set
            {
                _matchData = value;
            }
        }
        public virtual bool matchCounterSign
        {
            get
            {
                return _matchCounterSign;
            }
            set
            {
                _matchCounterSign = value;
            }
        }
    }

}
