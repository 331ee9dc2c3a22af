/*
 * Gives typed access to the version 1 user settings: each property's name is a key in the old
 * user.config, its attribute marks it per-user, and its default string is what it returns when the
 * old file lacks that key. All reads go through the shared Default instance; the settings provider
 * loads the values on the first property read, and each getter then only casts the held value. The
 * namespace and class name stay as they are because the default provider finds the section by the
 * class's full name, so a rename would read no old values and give only defaults.
 */
using System.Configuration;

namespace MisaTo.Properties
{
    /// <summary>
    /// The settings of version 1 of the suite (one program, root namespace MisaTo), as its
    /// user.config stored them under the section MisaTo.Properties.Settings. Program reads an old
    /// user.config through these names and types and hands the values on to the new settings and
    /// to the sign plug-in, which keeps the same names.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Built once when the type is first used, so every caller shares one instance and one
        /// loaded copy of the values. Synchronized wraps it so that calls from several threads take
        /// a lock in turn instead of running into each other.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Returns the same wrapped instance on every call, so a value set through one reader is
        /// seen by all others.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Every property below follows one pattern: UserScopedSetting makes it a setting the base
        /// class knows (a property without it is not read from the file), the string in the indexer
        /// must equal the property name, since that name is the key in the file, and the default is
        /// parsed into the property's type. Flags default to False, so an old file that never
        /// stored one reads as off.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")] public bool activeChecks { get { return (bool)this["activeChecks"]; } set { this["activeChecks"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool cancExpCert { get { return (bool)this["cancExpCert"]; } set { this["cancExpCert"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool cancNoRev { get { return (bool)this["cancNoRev"]; } set { this["cancNoRev"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool cancNoTime { get { return (bool)this["cancNoTime"]; } set { this["cancNoTime"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool cancRevCert { get { return (bool)this["cancRevCert"]; } set { this["cancRevCert"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool checkOnStart { get { return (bool)this["checkOnStart"]; } set { this["checkOnStart"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool extendedSignature { get { return (bool)this["extendedSignature"]; } set { this["extendedSignature"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool onlyReferencesSignature { get { return (bool)this["onlyReferencesSignature"]; } set { this["onlyReferencesSignature"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool noSignLog { get { return (bool)this["noSignLog"]; } set { this["noSignLog"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool nativPDF { get { return (bool)this["nativPDF"]; } set { this["nativPDF"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool onlyImage4PDF { get { return (bool)this["onlyImage4PDF"]; } set { this["onlyImage4PDF"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool showSign { get { return (bool)this["showSign"]; } set { this["showSign"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool useOnlyDSPurpose { get { return (bool)this["useOnlyDSPurpose"]; } set { this["useOnlyDSPurpose"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool useTimeStamp { get { return (bool)this["useTimeStamp"]; } set { this["useTimeStamp"] = value; } }
        [UserScopedSetting, DefaultSettingValue("False")] public bool requiresUserPass { get { return (bool)this["requiresUserPass"]; } set { this["requiresUserPass"] = value; } }
        /// <summary>
        /// Whole numbers default to 0; a missing key reads as 0, which callers cannot tell apart
        /// from a stored 0.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")] public int certType { get { return (int)this["certType"]; } set { this["certType"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int csizeConf { get { return (int)this["csizeConf"]; } set { this["csizeConf"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int modeExpression { get { return (int)this["modeExpression"]; } set { this["modeExpression"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int PDF_pagePosition { get { return (int)this["PDF_pagePosition"]; } set { this["PDF_pagePosition"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int PDF_pageSpecific { get { return (int)this["PDF_pageSpecific"]; } set { this["PDF_pageSpecific"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int selPosition { get { return (int)this["selPosition"]; } set { this["selPosition"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public int timeCacheR { get { return (int)this["timeCacheR"]; } set { this["timeCacheR"] = value; } }
        /// <summary>
        /// The PDF_rel* and PDF_size* values are doubles; DefaultSettingValue("0") parses to 0.0,
        /// the same result as a key that was never written.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")] public double PDF_relh { get { return (double)this["PDF_relh"]; } set { this["PDF_relh"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public double PDF_relw { get { return (double)this["PDF_relw"]; } set { this["PDF_relw"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public double PDF_relx { get { return (double)this["PDF_relx"]; } set { this["PDF_relx"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public double PDF_rely { get { return (double)this["PDF_rely"]; } set { this["PDF_rely"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public double PDF_sizeh { get { return (double)this["PDF_sizeh"]; } set { this["PDF_sizeh"] = value; } }
        [UserScopedSetting, DefaultSettingValue("0")] public double PDF_sizew { get { return (double)this["PDF_sizew"]; } set { this["PDF_sizew"] = value; } }
        /// <summary>
        /// Strings default to the empty string rather than null when the key is absent, so callers
        /// that test for empty, as Utils.isEmpty does, treat a missing key and an empty stored
        /// value alike.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string hashCert { get { return (string)this["hashCert"]; } set { this["hashCert"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string locatPDF { get { return (string)this["locatPDF"]; } set { this["locatPDF"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string logSignPath { get { return (string)this["logSignPath"]; } set { this["logSignPath"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string expression { get { return (string)this["expression"]; } set { this["expression"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string motivPDF { get { return (string)this["motivPDF"]; } set { this["motivPDF"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string nSerie { get { return (string)this["nSerie"]; } set { this["nSerie"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string outputFolder { get { return (string)this["outputFolder"]; } set { this["outputFolder"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string passPDF { get { return (string)this["passPDF"]; } set { this["passPDF"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string PDF_imagePath { get { return (string)this["PDF_imagePath"]; } set { this["PDF_imagePath"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string pKId { get { return (string)this["pKId"]; } set { this["pKId"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string sName { get { return (string)this["sName"]; } set { this["sName"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string startFolder { get { return (string)this["startFolder"]; } set { this["startFolder"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string tsaValues { get { return (string)this["tsaValues"]; } set { this["tsaValues"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string servURL { get { return (string)this["servURL"]; } set { this["servURL"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string servUser { get { return (string)this["servUser"]; } set { this["servUser"] = value; } }
        [UserScopedSetting, DefaultSettingValue("")] public string servPass { get { return (string)this["servPass"]; } set { this["servPass"] = value; } }
        /// <summary>
        /// Same name and type as selLanguage in the current per-user settings, so an old language
        /// choice can be handed on unchanged before MigrateConfig copies it, lowercased, into the
        /// global configuration.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string selLanguage { get { return (string)this["selLanguage"]; } set { this["selLanguage"] = value; } }
        /// <summary>
        /// Like the others, its setter changes only the value in memory; nothing reaches
        /// user.config unless Save, inherited from the base class, is called on this instance.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string uniqueID { get { return (string)this["uniqueID"]; } set { this["uniqueID"] = value; } }
    }
}
