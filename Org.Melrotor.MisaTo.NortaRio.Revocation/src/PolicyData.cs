/*
 * Holds a certification policy's identifier, URI, hash value and hash algorithm for use in
 * configuration. The string properties read an unset field as an empty string, and cloning copies
 * through those properties.
 */
using System;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /// <summary>
    /// Clase plug-in bouncy-proof para almacenar el OID de la política de certificación
    /// el algoritmo y la huella de la política
    /// </summary>
    [CustomSerializable] // Necesario para utilización en config
    public class PolicyData : ICloneable
    {
        [CustomSerializable]
        private string _policyId = null;
        [CustomSerializable]
        private string _policyUri = null;
        [CustomSerializable]
        private string _policyHashValue = null;
        [CustomSerializable]
        private Org.Melrotor.MisaTo.NortaRio.Revocation.PolicyHashAlg _policyHashAlg;

        /// <summary>
        /// The getters map null to "", so callers never see null from the three string properties;
        /// the setters store null as given.
        /// </summary>
        public string policyId { 
            get 
            { 
                if(_policyId == null)
                    return "";
                return _policyId;
            } set { _policyId = value; } }
        public string policyUri { 
            get 
            { 
                if(_policyUri == null)
                    return "";
                return _policyUri;
            } 
            set { _policyUri = value; } 
        }
        public string policyHashValue { 
            get 
            { 
                if(_policyHashValue == null)
                    return "";
                return _policyHashValue;
            } set { _policyHashValue = value; } 
        }
        public Org.Melrotor.MisaTo.NortaRio.Revocation.PolicyHashAlg policyHashAlg { 
            get 
            { 
                return _policyHashAlg;
            } set { _policyHashAlg = value; } 
        }

        /// <summary>
        /// The ICloneable form returns the same copy as Clone(false).
        /// </summary>
        public object Clone()
        {
            return this.Clone(false);
        }

        public PolicyData Clone(Boolean recursive)
        {
            // The copy goes through the getters, so a null field becomes "" in the clone; for
            // example, a policy with no URI set clones with policyUri stored as an empty string.
            PolicyData clon = new PolicyData() { policyId = this.policyId, policyHashAlg = this.policyHashAlg, policyHashValue = this.policyHashValue, 
                policyUri = this.policyUri };
            return clon;
        }

    }
}
