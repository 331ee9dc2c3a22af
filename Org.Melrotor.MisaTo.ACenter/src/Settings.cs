/*
 * Holds the suite's global configuration as one GlobalConfig value, loaded and saved through
 * CustomXmlSettingsProvider, which the attributes name; ProviderSpecific leaves the GlobalConfig's
 * serialized form to that provider.
 */
using System.Configuration;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.ACenter
{
    /// <summary>
    /// The suite's configuration file, global.xml; Program sets its path before reading it.
    /// </summary>
    [SettingsProvider(typeof(CustomXmlSettingsProvider))]
    [SettingsSerializeAs(SettingsSerializeAs.ProviderSpecific)]
    public sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// StoreLibs runs first so its changes to gconfig go into both saves that follow; with no
        /// gconfig loaded the saves still run.
        /// </summary>
        public override void Save()
        {
            if (gconfig != null) gconfig.StoreLibs();
            base.Save();
            CustomXmlSettingsProvider.Save(this);
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        public GlobalConfig gconfig
        {
            get
            {
                return (GlobalConfig)this["gconfig"];
            }
            set
            {
                this["gconfig"] = value;
            }
        }
    }
}
