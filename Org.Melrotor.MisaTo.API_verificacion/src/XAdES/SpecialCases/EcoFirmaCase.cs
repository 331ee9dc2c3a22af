/*
 * Tags a signature as the ECOFIRMA special case.
 */
using System;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.SpecialCases
{
    public class EcoFirmaCase : XMLSpecialCase
    {
        public EcoFirmaCase() {
            this.type = Type.ECOFIRMA;
        }
    }
}
