namespace Org.Melrotor.MisaTo.Firma.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    [global::System.Configuration.SettingsProviderAttribute(typeof(global::Org.Melrotor.MisaTo.NortaRio.Configuration.CustomXmlSettingsProvider))]
    [global::System.Configuration.SettingsSerializeAs(global::System.Configuration.SettingsSerializeAs.ProviderSpecific)]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::Org.Melrotor.MisaTo.Firma.Configuration Configuration {
            get {
                return ((global::Org.Melrotor.MisaTo.Firma.Configuration)(this["Configuration"]));
            }
            set {
                this["Configuration"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::Org.Melrotor.MisaTo.Firma.FirmaConfiguration FirmaConfiguration {
            get {
                return ((global::Org.Melrotor.MisaTo.Firma.FirmaConfiguration)(this["FirmaConfiguration"]));
            }
            set {
                this["FirmaConfiguration"] = value;
            }
        }

        // Settings of version 1. migrateV1 sets them by these names, and MigrateConfig and
        // MigrateTimeStamp read them.
        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool activeChecks { get { return ((bool)(this["activeChecks"])); } set { this["activeChecks"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cancExpCert { get { return ((bool)(this["cancExpCert"])); } set { this["cancExpCert"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cancNoRev { get { return ((bool)(this["cancNoRev"])); } set { this["cancNoRev"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cancNoTime { get { return ((bool)(this["cancNoTime"])); } set { this["cancNoTime"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool cancRevCert { get { return ((bool)(this["cancRevCert"])); } set { this["cancRevCert"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool checkOnStart { get { return ((bool)(this["checkOnStart"])); } set { this["checkOnStart"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool extendedSignature { get { return ((bool)(this["extendedSignature"])); } set { this["extendedSignature"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool onlyReferencesSignature { get { return ((bool)(this["onlyReferencesSignature"])); } set { this["onlyReferencesSignature"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool noSignLog { get { return ((bool)(this["noSignLog"])); } set { this["noSignLog"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool nativPDF { get { return ((bool)(this["nativPDF"])); } set { this["nativPDF"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool onlyImage4PDF { get { return ((bool)(this["onlyImage4PDF"])); } set { this["onlyImage4PDF"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool showSign { get { return ((bool)(this["showSign"])); } set { this["showSign"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool useOnlyDSPurpose { get { return ((bool)(this["useOnlyDSPurpose"])); } set { this["useOnlyDSPurpose"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool useTimeStamp { get { return ((bool)(this["useTimeStamp"])); } set { this["useTimeStamp"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool requiresUserPass { get { return ((bool)(this["requiresUserPass"])); } set { this["requiresUserPass"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool migrateTSA { get { return ((bool)(this["migrateTSA"])); } set { this["migrateTSA"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int certType { get { return ((int)(this["certType"])); } set { this["certType"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int csizeConf { get { return ((int)(this["csizeConf"])); } set { this["csizeConf"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int modeExpression { get { return ((int)(this["modeExpression"])); } set { this["modeExpression"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int PDF_pagePosition { get { return ((int)(this["PDF_pagePosition"])); } set { this["PDF_pagePosition"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int PDF_pageSpecific { get { return ((int)(this["PDF_pageSpecific"])); } set { this["PDF_pageSpecific"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int selPosition { get { return ((int)(this["selPosition"])); } set { this["selPosition"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int timeCacheR { get { return ((int)(this["timeCacheR"])); } set { this["timeCacheR"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double PDF_relh { get { return ((double)(this["PDF_relh"])); } set { this["PDF_relh"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double PDF_relw { get { return ((double)(this["PDF_relw"])); } set { this["PDF_relw"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double PDF_relx { get { return ((double)(this["PDF_relx"])); } set { this["PDF_relx"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double PDF_rely { get { return ((double)(this["PDF_rely"])); } set { this["PDF_rely"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double PDF_sizeh { get { return ((double)(this["PDF_sizeh"])); } set { this["PDF_sizeh"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double PDF_sizew { get { return ((double)(this["PDF_sizew"])); } set { this["PDF_sizew"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string hashCert { get { return ((string)(this["hashCert"])); } set { this["hashCert"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string locatPDF { get { return ((string)(this["locatPDF"])); } set { this["locatPDF"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string logSignPath { get { return ((string)(this["logSignPath"])); } set { this["logSignPath"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string expression { get { return ((string)(this["expression"])); } set { this["expression"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string motivPDF { get { return ((string)(this["motivPDF"])); } set { this["motivPDF"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string nSerie { get { return ((string)(this["nSerie"])); } set { this["nSerie"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string outputFolder { get { return ((string)(this["outputFolder"])); } set { this["outputFolder"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string passPDF { get { return ((string)(this["passPDF"])); } set { this["passPDF"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PDF_imagePath { get { return ((string)(this["PDF_imagePath"])); } set { this["PDF_imagePath"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string pKId { get { return ((string)(this["pKId"])); } set { this["pKId"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string sName { get { return ((string)(this["sName"])); } set { this["sName"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string startFolder { get { return ((string)(this["startFolder"])); } set { this["startFolder"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string tsaValues { get { return ((string)(this["tsaValues"])); } set { this["tsaValues"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string servURL { get { return ((string)(this["servURL"])); } set { this["servURL"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string servUser { get { return ((string)(this["servUser"])); } set { this["servUser"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string servPass { get { return ((string)(this["servPass"])); } set { this["servPass"] = value; } }

        [global::System.Configuration.UserScopedSettingAttribute(), global::System.Configuration.DefaultSettingValueAttribute("")]
        public string selLanguage { get { return ((string)(this["selLanguage"])); } set { this["selLanguage"] = value; } }

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }

        public override void Save()
        {
            
            base.Save();
            // For CustomXmlSettingsProvider derived classes
            global::Org.Melrotor.MisaTo.NortaRio.Configuration.CustomXmlSettingsProvider.Save(this);
        }
    }
}
