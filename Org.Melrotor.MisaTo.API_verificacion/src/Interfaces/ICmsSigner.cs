using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using System;

namespace Org.Melrotor.MisaTo.API_verificacion.Interfaces
{
    public interface ICmsSigner
    {
        String getSignerSubjectDN();

        Org.Melrotor.MisaTo.API_verificacion.Interfaces.ICms getICms();

        ManageCert getMGCert(); //puede ser null si es un signed pero un sello de tiempo
        
        DateTime? getSigningTime();

        Org.Melrotor.MisaTo.API_verificacion.Common.SignMatch getMatch();

        /// <summary>
        /// May be null until verification has computed it.
        /// </summary>
        BaseDigest getDataDigest(); //computed in the process

        BaseDigest getExternalDigest(); //if there is not match this is the computed digest

        Boolean IsAttachedRevocation();

        
        void fillEpes();

        EpesData getEpes();
    }
}
