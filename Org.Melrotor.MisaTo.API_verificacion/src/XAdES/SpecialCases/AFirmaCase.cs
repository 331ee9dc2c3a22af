/*
 * Tags a signature as the AFIRMA case, with isAttachedContent and isJCyl both false by default.
 */
using System;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.SpecialCases
{
    public class AFirmaCase : XMLSpecialCase
    {
        public bool isAttachedContent = false;
        public bool isJCyl = false;
        public AFirmaCase() {
            this.type = Type.AFIRMA;
        }
    }
}
