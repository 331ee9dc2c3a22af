/*
 * Base class for signer-specific cases. It holds a type tag that defaults to UNKNOWN, file digest
 * references and a SignatureObject.
 */
using Org.Melrotor.MisaTo.API_verificacion.Common;
using System;
using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.SpecialCases
{
    public class XMLSpecialCase : SpecialSigned
    {
        public enum Type
        {
            UNKNOWN = 0,
            AFIRMA = 1,
            ECOFIRMA = 2
        }
        public Type type = 0;
        public List<FileDigestReference> lfdr;

        public SignatureObject reference;
    }
}
