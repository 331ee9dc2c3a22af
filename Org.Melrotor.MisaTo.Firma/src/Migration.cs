using System;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// The old TSA list format, read by MigrateConfig, is API_Firma.TSAServerData; this turns one
    /// of its entries into the present TSAServerData.
    /// </summary>
    public static class Migration
    {
        /// <summary>
        /// The old int id gets a new uuid. Of the old algorithm names only SHA256 has its own
        /// TSAHashAlg; every other name becomes SHA1.
        /// </summary>
        public static TSAServerData ToNormalTSAServerData(this API_Firma.TSAServerData old)
        {
            TSAServerData.TSAHashAlg alg = old.signAlgorithm == "SHA256" ? TSAServerData.TSAHashAlg.SHA256 : TSAServerData.TSAHashAlg.SHA1;
            return new TSAServerData(old.Nombre, TSAServerData.genUUID(), old.Url, old.Usuario, old.Password, old.Autenticado, old.DeSistema, old.PolicyId, alg, old.Preemptive, old.IncludeNonce);
        }
    }
}
