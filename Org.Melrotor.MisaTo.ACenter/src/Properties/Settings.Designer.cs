namespace Org.Melrotor.MisaTo.ACenter.Properties {
    
    
    /// <summary>
    /// Per-user settings kept by the runtime's LocalFileSettingsProvider (user.config); they exist
    /// to carry values over from previous versions into global.xml.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// True until the first run of this version has tried to upgrade the old settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool callUpgrade {
            get {
                return ((bool)(this["callUpgrade"]));
            }
            set {
                this["callUpgrade"] = value;
            }
        }
        
        /// <summary>
        /// Version that last ran with these settings; empty when none did.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RunVersion {
            get {
                return ((string)(this["RunVersion"]));
            }
            set {
                this["RunVersion"] = value;
            }
        }
        
        /// <summary>
        /// Language chosen in an old version ("auto", "es", "en"...).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string selLanguage {
            get {
                return ((string)(this["selLanguage"]));
            }
            set {
                this["selLanguage"] = value;
            }
        }
    }
}
