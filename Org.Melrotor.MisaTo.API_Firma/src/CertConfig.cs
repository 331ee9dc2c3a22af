/*
 * Stores four boolean switches for certificate handling, named for cancelling on a missing
 * revocation answer, a revoked or expired certificate, or a wrong key purpose, together with a
 * ManageCert reference. Only the switches carry [CustomSerializable]. Clone copies just the
 * switches, and SetDefaultValues gives them a fixed starting set.
 */
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using System;
using System.Xml.Serialization;

namespace Org.Melrotor.MisaTo.API_Firma
{
    [CustomSerializable]
    public class CertConfig : ICloneable
    {

        //Configuracion de revocación de certificados
        public ManageCert mgr;
        [CustomSerializable]
        public bool cancelIfNoRevocation;
        [CustomSerializable]
        public bool cancelIfCertRevoked;
        [CustomSerializable]
        public bool cancelIfCertExpired;

        //validacion del certificado
        [CustomSerializable]
        public bool cancelIfBadPurpose;
      

        /// <summary>
        /// Both parameterless Clone entry points end in Clone(false), so all three give the same
        /// kind of copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone(false);
        }
        public CertConfig Clone()
        {
            return this.Clone(false);
        }
        /// <summary>
        /// Whatever recursive is, the copy gets the four flags and a null mgr, because the object
        /// initializer never assigns mgr.
        /// </summary>
        public CertConfig Clone(bool recursive)
        {
            return new CertConfig()
            {
                cancelIfBadPurpose = this.cancelIfBadPurpose,
                cancelIfCertRevoked = this.cancelIfCertRevoked,
                cancelIfCertExpired = this.cancelIfCertExpired,
                cancelIfNoRevocation = this.cancelIfNoRevocation
            };
        }
        /// <summary>
        /// Three flags become true and cancelIfNoRevocation becomes false, while mgr keeps its
        /// current value.
        /// </summary>
        public void SetDefaultValues()
        {
            this.cancelIfBadPurpose = true;
            this.cancelIfCertExpired = true;
            this.cancelIfCertRevoked = true;
            this.cancelIfNoRevocation = false;
        }
        public void Fix() { }
    }




}
