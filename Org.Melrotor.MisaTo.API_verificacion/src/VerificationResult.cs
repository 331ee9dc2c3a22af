/*
 * Holds one verification run: the mode that produced it, the Verification that ran it, and one
 * VerificationResultFile per file path. Verification fills it through the parameterless
 * constructor, which leaves mode None and both references null until they are assigned.
 */
using System.Collections.Generic;

using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.API_verificacion.Interfaces;

namespace Org.Melrotor.MisaTo.API_verificacion
{
    public class VerificationResult
    {

        public enum mode { None = 0, Smart, Manual};

        public mode modeVerification;

        public Dictionary<string, VerificationResultFile> fileResults;

        public Verification v;
        public VerificationResult(VerificationResult.mode mv, Verification v, Dictionary<string, VerificationResultFile> fileResults)
        {
            this.modeVerification = mv;
            this.v = v;
            this.fileResults = fileResults;
        }
        public VerificationResult(){}

    }

}
