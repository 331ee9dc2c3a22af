using System;
using System.Collections.Generic;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using Org.Melrotor.MisaTo.PKCS11_proxy;

namespace Org.Melrotor.MisaTo.ACenter
{
    /// <summary>
    /// Global options of the suite, stored as gconfig in global.xml.
    /// </summary>
    [CustomSerializable]
    public class GlobalConfig : ICloneable
    {
        /// <summary>
        /// Set when a theme plug-in brings its global configuration; its restrictions override
        /// the values below.
        /// </summary>
        public static ThemeSettings themeSettings;

        public static GlobalConfig getDefaultInstance()
        {
            GlobalConfig defaultConfig = new GlobalConfig(true);
            SetupRestrictions(defaultConfig, RestrictionType.fixedAdministration);
            return defaultConfig;
        }

        public static void SetupRestrictions(GlobalConfig gc, RestrictionType levelRestriction)
        {
            // With no theme restrictions loaded, the configuration keeps its own values.
            if (themeSettings == null) return;
            GlobalConfigRestrictions restrictions = themeSettings.globalConfigRestrictions;
            if (restrictions == null || restrictions.globalConfigOverride == null) return;
            GlobalConfig over = restrictions.globalConfigOverride;

            // A restriction applies when its level is at least the requested one.
            if (restrictions.libreriasP11 >= levelRestriction)
            {
                gc.enabledP11 = over.enabledP11;
                gc.libreriasP11 = CloneLibs(over.libreriasP11);
            }
            if (restrictions.proxy >= levelRestriction && over.connectionConfig != null)
            {
                gc.connectionConfig = (ConnectionConfig)over.connectionConfig.Clone();
            }
            if (restrictions.updates >= levelRestriction)
            {
                gc.enabledUpdates = over.enabledUpdates;
            }
        }

        [CustomSerializable]
        public string themeCode;

        [CustomSerializable]
        public string lastAppVersionRunning;

        /// <summary>
        /// "auto" or a language code.
        /// </summary>
        [CustomSerializable]
        public string language;

        [CustomSerializable]
        public string uniqueID;

        /// <summary>
        /// Name of the plug-in page opened at start.
        /// </summary>
        [CustomSerializable]
        public string defaultPlugin;

        [CustomSerializable]
        public string PathLOG;

        [CustomSerializable]
        public bool enabledLOG;

        [CustomSerializable]
        public bool enabledUpdates;

        [CustomSerializable]
        public bool enabledP11;

        /// <summary>
        /// The libraries in use; global.xml keeps them in libreriasData.
        /// </summary>
        public List<PKCS11Library> libreriasP11;

        /// <summary>
        /// Base64 of the XML of the library list (PKCS11LibDataUtils); written by StoreLibs before
        /// each save and read back by Fix.
        /// </summary>
        [CustomSerializable]
        private string libreriasData;

        [CustomSerializable]
        public ConnectionConfig connectionConfig;

        public GlobalConfig()
        {
        }

        /// <summary>
        /// The parameterless constructor leaves every field at its language default; only this
        /// path with true fills in the defaults.
        /// </summary>
        public GlobalConfig(bool doDefaultInitialization) : this()
        {
            if (doDefaultInitialization)
            {
                SetDefaultValues();
            }
        }

        private void SetDefaultValues()
        {
            language = "auto";
            defaultPlugin = "sign";
            PathLOG = LogReg.getDefaultPath();
            enabledLOG = true;
            enabledUpdates = true;
            enabledP11 = true;
            libreriasP11 = new List<PKCS11Library>();
            connectionConfig = new ConnectionConfig();
        }

        /// <summary>
        /// Runs after loading: a file written by an older version may lack the lists.
        /// </summary>
        public void Fix()
        {
            if (libreriasP11 == null && !Utils.isEmpty(libreriasData))
            {
                libreriasP11 = new List<PKCS11Library>();
                foreach (PKCS11LibData d in PKCS11LibDataUtils.MyDeSerialize(libreriasData))
                {
                    libreriasP11.Add(new PKCS11Library { Nombre = d.Nombre, Ruta = d.Ruta });
                }
            }
            if (libreriasP11 == null) libreriasP11 = new List<PKCS11Library>();
            if (connectionConfig == null) connectionConfig = new ConnectionConfig();
        }

        internal void StoreLibs()
        {
            List<PKCS11LibData> data = new List<PKCS11LibData>();
            if (libreriasP11 != null)
            {
                foreach (PKCS11Library lib in libreriasP11)
                {
                    data.Add(new PKCS11LibData { Nombre = lib.Nombre, Ruta = lib.Ruta });
                }
            }
            libreriasData = PKCS11LibDataUtils.MySerialize(data);
        }

        private static List<PKCS11Library> CloneLibs(List<PKCS11Library> libs)
        {
            List<PKCS11Library> copy = new List<PKCS11Library>();
            if (libs == null) return copy;
            foreach (PKCS11Library lib in libs)
            {
                copy.Add(new PKCS11Library { Nombre = lib.Nombre, Ruta = lib.Ruta });
            }
            return copy;
        }

        public GlobalConfig Clone()
        {
            GlobalConfig gc = new GlobalConfig();
            gc.themeCode = this.themeCode;
            gc.lastAppVersionRunning = this.lastAppVersionRunning;
            gc.language = this.language;
            gc.uniqueID = this.uniqueID;
            gc.defaultPlugin = this.defaultPlugin;
            gc.PathLOG = this.PathLOG;
            gc.enabledLOG = this.enabledLOG;
            gc.enabledUpdates = this.enabledUpdates;
            gc.enabledP11 = this.enabledP11;
            gc.libreriasP11 = CloneLibs(this.libreriasP11);
            gc.connectionConfig = this.connectionConfig == null ? null : (ConnectionConfig)this.connectionConfig.Clone();
            return gc;
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }

    /// <summary>
    /// Restrictions a theme puts on the global configuration.
    /// </summary>
    [CustomSerializable]
    public class GlobalConfigRestrictions
    {
        [CustomSerializable]
        public GlobalConfig globalConfigOverride;

        [CustomSerializable]
        public RestrictionType libreriasP11;

        [CustomSerializable]
        public RestrictionType proxy;

        [CustomSerializable]
        public RestrictionType updates;
    }
}
