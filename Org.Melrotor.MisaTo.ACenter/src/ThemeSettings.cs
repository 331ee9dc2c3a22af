/*
 * Holds a theme's GlobalConfigRestrictions as one value, read and written through the same custom
 * XML provider as Settings.
 */
using System.Configuration;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.ACenter
{
    /// <summary>
    /// Global configuration a theme plug-in brings (read-only); it holds the restrictions on the
    /// global options.
    /// </summary>
    [SettingsProvider(typeof(CustomXmlSettingsProvider))]
    [SettingsSerializeAs(SettingsSerializeAs.ProviderSpecific)]
    public sealed class ThemeSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// Unlike Settings there is no shared Default instance; each ThemeSettings built here is a
        /// separate object with its own values.
        /// </summary>
        public ThemeSettings()
        {
        }

        /// <summary>
        /// The same two-step save as Settings, without the StoreLibs step.
        /// </summary>
        public override void Save()
        {
            base.Save();
            CustomXmlSettingsProvider.Save(this);
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        public GlobalConfigRestrictions globalConfigRestrictions
        {
            get
            {
                return (GlobalConfigRestrictions)this["globalConfigRestrictions"];
            }
            set
            {
                this["globalConfigRestrictions"] = value;
            }
        }
    }
}
