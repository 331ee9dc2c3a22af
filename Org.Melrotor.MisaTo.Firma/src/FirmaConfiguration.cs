/*
 * Holds the user's signing settings; the fields marked CustomSerializable are the stored ones.
 * getDefaultInstance builds an instance with its defaults and then lets the shared static
 * restrictions overwrite selected settings. Clone makes an independent copy, calling Clone on the
 * certificate info and the TSA server group. Fix is run on an existing instance to repair its TSA
 * server group.
 */
using System;
using System.Collections.Generic;
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.Firma {
    [CustomSerializable]
    public class FirmaConfiguration: ICloneable {

        /// <summary>
        /// Shared by every instance; while it is null, SetupRestrictions changes nothing.
        /// </summary>
        public static FirmaConfigurationRestrictions restrictions;

        public static FirmaConfiguration getDefaultInstance() {
            FirmaConfiguration defaultFirmaConfig = new FirmaConfiguration(true);
            SetupRestrictions(defaultFirmaConfig, RestrictionType.fixedAdministration);
            return defaultFirmaConfig;
        }

        /// <summary>
        /// Each setting group is replaced by the override value only when its restriction level is
        /// at or above levelRestriction. getDefaultInstance passes fixedAdministration, so only
        /// groups restricted at that level or higher are overwritten.
        /// </summary>
        public static void SetupRestrictions(FirmaConfiguration firmaConfig, RestrictionType levelRestriction) {
            if (restrictions == null) return;
            FirmaConfiguration firmaConfigOverride = restrictions.firmaConfigOverride;

            if (restrictions.servidoresTSA >= levelRestriction) {
                // The override's server group is cloned so that the two configurations do not
                // share one group object.
                firmaConfig.TSAServers = firmaConfigOverride.TSAServers.Clone();
            }
            if (restrictions.configPDF_TS_ByDefault >= levelRestriction) {
                firmaConfig.usePDF_Sign_ByDefault = firmaConfigOverride.usePDF_Sign_ByDefault;
                firmaConfig.usePDF_TS_ByDefault = firmaConfigOverride.usePDF_TS_ByDefault;
            }
        }

        [CustomSerializable]
        public string themeCode;

        [CustomSerializable]
        private bool usePDFByDefault;

        public bool usePDF_Sign_ByDefault { get { return usePDFByDefault; } set { usePDFByDefault = value; } }


        [CustomSerializable]
        public bool usePDF_TS_ByDefault;

        [CustomSerializable]
        private bool useFacturaeOnXML;
        public bool useFacturaE_Sign_XML { get { return useFacturaeOnXML; } set { useFacturaeOnXML = value; } }


        [CustomSerializable]
        public bool onlineChecksOnCertSel;


        [CustomSerializable]
        public bool checkOnStart;


        [CustomSerializable]
        private int _timeCache;
        public int timeCache {
            get { return _timeCache; }
            // Clamps the value: a negative value becomes 5 rather than 0, and anything above 99999
            // is capped. For example, -1 gives 5 and 120000 gives 99999.
            set {
                if (value < 0) {
                    _timeCache = 5;
                } else if (value > 99999) {
                    _timeCache = 99999;
                } else _timeCache = value;
            }
        }

        [CustomSerializable]
        public string lastDirectorySelectFiles;

        /// <summary>
        /// Data about a certificate selected previously
        /// </summary>
        [CustomSerializable] public Org.Melrotor.MisaTo.API_Firma.Crypto.StoreManager.preloadInfo infoCert;

        [CustomSerializable]
        private TSAServerData.GrupoServidores _TSAServers;

        public TSAServerData.GrupoServidores TSAServers {
            get {
                // Creates an empty group on first read, so this getter never returns null.
                if (_TSAServers == null) {
                    _TSAServers = new TSAServerData.GrupoServidores(new List<TSAServerData>());
                }
                return _TSAServers;
            }
            set {
                _TSAServers = value;
            }
        }
        

        /// <summary>
        /// Creates a new instance of FirmaConfiguration
        /// </summary>
        public FirmaConfiguration() {

        }

        /// <summary>
        /// With true, sets infoCert to empty preload info and then applies the defaults. With
        /// false, the fields keep their language defaults, as they do with the parameterless
        /// constructor.
        /// </summary>
        public FirmaConfiguration(bool doDefaultInitialization): this() {
            if (doDefaultInitialization) {
                Initializate();
                SetDefaultValues();
            }
        }

        


        private void SetDefaultValues() {
            checkOnStart = false;
            onlineChecksOnCertSel = true;
            usePDF_Sign_ByDefault = true;
            usePDF_TS_ByDefault = false;
            timeCache = 5;
            useFacturaE_Sign_XML = true;
            // Starts from the system TSA list.
            TSAServers = new TSAServerData.GrupoServidores(SystemTSA.listaSystemTSA);
        }

        /// <summary>
        /// Utilizado cuando se actualiza la versión, y las opciones cambian, así que es necesario que tengamos ambas versiones 
        /// para no perder los datos almacenados en el fichero de usuario de la versión antigua.
        /// </summary>
        public void Fix() {
            // Reading TSAServers creates an empty group if none is set, so the group's own Fix
            // then runs on that group.
            if (TSAServers == null) {
                _TSAServers = new TSAServerData.GrupoServidores(SystemTSA.listaSystemTSA);
            } else _TSAServers.Fix();
        }

        private void Initializate() {
            this.infoCert = new StoreManager.preloadInfo(null, null, null, null, 0);
        }

        /// <summary>
        /// Builds the copy with the parameterless constructor, so no defaults are applied first.
        /// Every stored field is then copied across.
        /// </summary>
        public FirmaConfiguration Clone() {
            FirmaConfiguration firmaConfig = new FirmaConfiguration();

            if (this.infoCert != null) {
                firmaConfig.infoCert = this.infoCert.Clone();
            }else {
                firmaConfig.infoCert = null;
            }
            firmaConfig.checkOnStart = this.checkOnStart;
            firmaConfig.onlineChecksOnCertSel = this.onlineChecksOnCertSel;
            firmaConfig.usePDF_Sign_ByDefault = this.usePDF_Sign_ByDefault;
            firmaConfig.usePDF_TS_ByDefault = this.usePDF_TS_ByDefault;
            firmaConfig.useFacturaE_Sign_XML = this.useFacturaE_Sign_XML;
            firmaConfig.lastDirectorySelectFiles = this.lastDirectorySelectFiles;
            // Copies the backing field directly, so the value is not clamped again by the setter.
            firmaConfig._timeCache = this._timeCache;
            firmaConfig.themeCode = this.themeCode;
            // If no group is set, the copy's group stays null until its getter creates an empty
            // one.
            if (this._TSAServers != null) firmaConfig._TSAServers = this._TSAServers.Clone();
            return firmaConfig;
        }

        /// <summary>
        /// Forwards the ICloneable call to the typed Clone.
        /// </summary>
        object ICloneable.Clone() {
            return this.Clone();
        }

    }
}
