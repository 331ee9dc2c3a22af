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
