/*
 * Holds the restrictions placed on the signing configuration: an overriding FirmaConfiguration and
 * two RestrictionType settings, one for TSA servers and one for the default PDF timestamp
 * configuration. Cloning is exposed both through ICloneable and through a typed method.
 */
using System;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Restricciones aplicables sobre la configuración de firma.
    /// </summary>
    [CustomSerializable]
    public class FirmaConfigurationRestrictions : ICloneable
    {
        [CustomSerializable]
        public FirmaConfiguration firmaConfigOverride;

        [CustomSerializable]
        public RestrictionType servidoresTSA;

        [CustomSerializable]
        public RestrictionType configPDF_TS_ByDefault;

#region ICloneable Members

        /// <summary>
        /// Explicit ICloneable implementation; it hands back the typed Clone result.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

#endregion

        /// <summary>
        /// Returns a new instance of this object.
        /// </summary>
        public FirmaConfigurationRestrictions Clone()
        {
            // The two RestrictionType values are assigned as they stand, while the override goes
            // through its own Clone call.
            return new FirmaConfigurationRestrictions()
            {
                servidoresTSA = servidoresTSA,
                configPDF_TS_ByDefault = configPDF_TS_ByDefault,
                firmaConfigOverride = firmaConfigOverride.Clone()
            };
        }
    }
}
