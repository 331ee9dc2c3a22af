/*
 * Provides localized text in two ways. The generated info class reads each string by its key from
 * an embedded resource set through one lazily created ResourceManager, using the culture held in
 * Culture. Lang forwards key lookups and form translation to a shared NortaRio Language object.
 * Lang creates that object on the first getString call unless setLang has already supplied one,
 * and its changeFormLang methods do nothing until one exists. All state is static, so every caller
 * in the process shares the same manager, culture and Language.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.API_Firma
{
    /// <summary>
    /// Each property below fetches the resource whose key is the same text as the property name.
    /// Renaming a key in the resource file therefore means changing the matching string literal
    /// here too.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class info
    {
        /// <summary>
        /// Created on the first read of ResourceManager and reused afterwards. No lock guards it,
        /// so two threads reading it for the first time together may each build one, and the last
        /// assignment is kept.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Null until Culture is set. With a null culture, ResourceManager.GetString uses the
        /// current thread's UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal info()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is built on first use, so the resource set is not located until a
                // string is first requested.
                if ((resourceMan == null))
                {
                    // The base name must match the full name of the embedded resource in the
                    // assembly that declares info. If no such resource is found, GetString throws
                    // MissingManifestResourceException instead of returning null.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Org.Melrotor.MisaTo.Firma.Resources.info", typeof(info).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                // Assigning null switches lookups back to the current thread's UI culture.
                resourceCulture = value;
            }
        }

        internal static string accProb
        {
            get
            {
                // Each read does a fresh lookup; this class caches only the manager, not the
                // strings. A key missing from both the chosen culture and the neutral resources
                // gives null.
                return ResourceManager.GetString("accProb", resourceCulture);
            }
        }

        internal static string adFirm
        {
            get
            {
                return ResourceManager.GetString("adFirm", resourceCulture);
            }
        }

        internal static string adselCert
        {
            get
            {
                return ResourceManager.GetString("adselCert", resourceCulture);
            }
        }

        internal static string adselDir
        {
            get
            {
                return ResourceManager.GetString("adselDir", resourceCulture);
            }
        }

        internal static string adv
        {
            get
            {
                return ResourceManager.GetString("adv", resourceCulture);
            }
        }

        internal static string adviseConf
        {
            get
            {
                return ResourceManager.GetString("adviseConf", resourceCulture);
            }
        }

        internal static string adviseTSAIncomplete
        {
            get
            {
                return ResourceManager.GetString("adviseTSAIncomplete", resourceCulture);
            }
        }

        internal static string adviseTSARepeatedName
        {
            get
            {
                return ResourceManager.GetString("adviseTSARepeatedName", resourceCulture);
            }
        }

        internal static string advSello
        {
            get
            {
                return ResourceManager.GetString("advSello", resourceCulture);
            }
        }

        internal static string AlertCertText
        {
            get
            {
                return ResourceManager.GetString("AlertCertText", resourceCulture);
            }
        }

        internal static string AlertCertVerif
        {
            get
            {
                return ResourceManager.GetString("AlertCertVerif", resourceCulture);
            }
        }

        internal static string autorSig
        {
            get
            {
                return ResourceManager.GetString("autorSig", resourceCulture);
            }
        }

        internal static string avisoTSAMelrotor1
        {
            get
            {
                return ResourceManager.GetString("avisoTSAMelrotor1", resourceCulture);
            }
        }

        internal static string avisoTSAMelrotor2
        {
            get
            {
                return ResourceManager.GetString("avisoTSAMelrotor2", resourceCulture);
            }
        }

        internal static string avSelInv
        {
            get
            {
                // Same key-equals-name lookup as the other properties. A key whose case differs
                // from the resource file's is not found by the default case-sensitive lookup.
                return ResourceManager.GetString("avSelInv", resourceCulture);
            }
        }

        internal static string BadChain
        {
            get
            {
                return ResourceManager.GetString("BadChain", resourceCulture);
            }
        }

        internal static string BadRoot
        {
            get
            {
                return ResourceManager.GetString("BadRoot", resourceCulture);
            }
        }

        internal static string buffFail
        {
            get
            {
                return ResourceManager.GetString("buffFail", resourceCulture);
            }
        }

        internal static string certExpiredMsg
        {
            get
            {
                return ResourceManager.GetString("certExpiredMsg", resourceCulture);
            }
        }

        internal static string certFailMsg
        {
            get
            {
                return ResourceManager.GetString("certFailMsg", resourceCulture);
            }
        }

        internal static string certifiedPDF
        {
            get
            {
                return ResourceManager.GetString("certifiedPDF", resourceCulture);
            }
        }

        internal static string certNotYetValidMsg
        {
            get
            {
                return ResourceManager.GetString("certNotYetValidMsg", resourceCulture);
            }
        }

        internal static string certPurposeInvalidMsg
        {
            get
            {
                return ResourceManager.GetString("certPurposeInvalidMsg", resourceCulture);
            }
        }

        internal static string certRevIncompleteInfoMsg
        {
            get
            {
                return ResourceManager.GetString("certRevIncompleteInfoMsg", resourceCulture);
            }
        }

        internal static string certRevNoInfoMsg
        {
            get
            {
                return ResourceManager.GetString("certRevNoInfoMsg", resourceCulture);
            }
        }

        internal static string certWaiting
        {
            get
            {
                return ResourceManager.GetString("certWaiting", resourceCulture);
            }
        }

        internal static string checking
        {
            get
            {
                return ResourceManager.GetString("checking", resourceCulture);
            }
        }

        internal static string confirmSign
        {
            get
            {
                return ResourceManager.GetString("confirmSign", resourceCulture);
            }
        }

        internal static string continueCertMsg
        {
            get
            {
                return ResourceManager.GetString("continueCertMsg", resourceCulture);
            }
        }

        internal static string cryptoFailure
        {
            get
            {
                return ResourceManager.GetString("cryptoFailure", resourceCulture);
            }
        }

        internal static string datePDF
        {
            get
            {
                return ResourceManager.GetString("datePDF", resourceCulture);
            }
        }

        internal static string disablingAct
        {
            get
            {
                return ResourceManager.GetString("disablingAct", resourceCulture);
            }
        }

        internal static string disablingTitle
        {
            get
            {
                return ResourceManager.GetString("disablingTitle", resourceCulture);
            }
        }

        internal static string DSACert
        {
            get
            {
                return ResourceManager.GetString("DSACert", resourceCulture);
            }
        }

        internal static string EXCCert
        {
            get
            {
                return ResourceManager.GetString("EXCCert", resourceCulture);
            }
        }

        internal static string failImportIMG
        {
            get
            {
                return ResourceManager.GetString("failImportIMG", resourceCulture);
            }
        }

        internal static string FailSignature
        {
            get
            {
                return ResourceManager.GetString("FailSignature", resourceCulture);
            }
        }

        internal static string fileTooLong
        {
            get
            {
                return ResourceManager.GetString("fileTooLong", resourceCulture);
            }
        }

        internal static string filterFiles
        {
            get
            {
                return ResourceManager.GetString("filterFiles", resourceCulture);
            }
        }

        internal static string firmaPlugName
        {
            get
            {
                return ResourceManager.GetString("firmaPlugName", resourceCulture);
            }
        }

        internal static string imageFilter
        {
            get
            {
                return ResourceManager.GetString("imageFilter", resourceCulture);
            }
        }

        internal static string invalidPDFPass
        {
            get
            {
                return ResourceManager.GetString("invalidPDFPass", resourceCulture);
            }
        }

        internal static string InvalidSig
        {
            get
            {
                return ResourceManager.GetString("InvalidSig", resourceCulture);
            }
        }

        internal static string InvHash
        {
            get
            {
                return ResourceManager.GetString("InvHash", resourceCulture);
            }
        }

        internal static string LicCertFail
        {
            get
            {
                return ResourceManager.GetString("LicCertFail", resourceCulture);
            }
        }

        internal static string LicEnd
        {
            get
            {
                return ResourceManager.GetString("LicEnd", resourceCulture);
            }
        }

        internal static string LicFormat
        {
            get
            {
                return ResourceManager.GetString("LicFormat", resourceCulture);
            }
        }

        internal static string ListText
        {
            get
            {
                return ResourceManager.GetString("ListText", resourceCulture);
            }
        }

        internal static string locationPDF
        {
            get
            {
                return ResourceManager.GetString("locationPDF", resourceCulture);
            }
        }

        internal static string malformedURItsa
        {
            get
            {
                return ResourceManager.GetString("malformedURItsa", resourceCulture);
            }
        }

        internal static string nameAdvise
        {
            get
            {
                return ResourceManager.GetString("nameAdvise", resourceCulture);
            }
        }

        internal static string nameContinue
        {
            get
            {
                return ResourceManager.GetString("nameContinue", resourceCulture);
            }
        }

        internal static string nameExists
        {
            get
            {
                return ResourceManager.GetString("nameExists", resourceCulture);
            }
        }

        internal static string NoCerts
        {
            get
            {
                return ResourceManager.GetString("NoCerts", resourceCulture);
            }
        }

        internal static string NoCertSel
        {
            get
            {
                return ResourceManager.GetString("NoCertSel", resourceCulture);
            }
        }

        internal static string NoConf
        {
            get
            {
                return ResourceManager.GetString("NoConf", resourceCulture);
            }
        }

        internal static string noDirSelected
        {
            get
            {
                return ResourceManager.GetString("noDirSelected", resourceCulture);
            }
        }

        internal static string NoDisp
        {
            get
            {
                return ResourceManager.GetString("NoDisp", resourceCulture);
            }
        }

        internal static string NoPerm
        {
            get
            {
                return ResourceManager.GetString("NoPerm", resourceCulture);
            }
        }

        internal static string noPreSel
        {
            get
            {
                return ResourceManager.GetString("noPreSel", resourceCulture);
            }
        }

        internal static string NoPrivKey
        {
            get
            {
                return ResourceManager.GetString("NoPrivKey", resourceCulture);
            }
        }

        internal static string noRevocObt
        {
            get
            {
                return ResourceManager.GetString("noRevocObt", resourceCulture);
            }
        }

        internal static string NoRSACerts
        {
            get
            {
                return ResourceManager.GetString("NoRSACerts", resourceCulture);
            }
        }

        internal static string noSameDirFiles
        {
            get
            {
                return ResourceManager.GetString("noSameDirFiles", resourceCulture);
            }
        }

        internal static string NoSitePerm
        {
            get
            {
                return ResourceManager.GetString("NoSitePerm", resourceCulture);
            }
        }

        internal static string noTimeStamp
        {
            get
            {
                return ResourceManager.GetString("noTimeStamp", resourceCulture);
            }
        }

        internal static string NotTimeV
        {
            get
            {
                return ResourceManager.GetString("NotTimeV", resourceCulture);
            }
        }

        internal static string NoValidCerts
        {
            get
            {
                return ResourceManager.GetString("NoValidCerts", resourceCulture);
            }
        }

        internal static string OfflineStat
        {
            get
            {
                return ResourceManager.GetString("OfflineStat", resourceCulture);
            }
        }

        internal static string OKSignature
        {
            get
            {
                return ResourceManager.GetString("OKSignature", resourceCulture);
            }
        }

        internal static string otherFailMsg
        {
            get
            {
                return ResourceManager.GetString("otherFailMsg", resourceCulture);
            }
        }

        internal static string otherRevokedMsg
        {
            get
            {
                return ResourceManager.GetString("otherRevokedMsg", resourceCulture);
            }
        }

        internal static string PartialC
        {
            get
            {
                return ResourceManager.GetString("PartialC", resourceCulture);
            }
        }

        internal static string PKCS1err
        {
            get
            {
                return ResourceManager.GetString("PKCS1err", resourceCulture);
            }
        }

        internal static string protectedPDF
        {
            get
            {
                return ResourceManager.GetString("protectedPDF", resourceCulture);
            }
        }

        internal static string reasonPDF
        {
            get
            {
                return ResourceManager.GetString("reasonPDF", resourceCulture);
            }
        }

        internal static string RevStat
        {
            get
            {
                return ResourceManager.GetString("RevStat", resourceCulture);
            }
        }

        internal static string sameDir
        {
            get
            {
                return ResourceManager.GetString("sameDir", resourceCulture);
            }
        }

        internal static string searchUpdWait
        {
            get
            {
                return ResourceManager.GetString("searchUpdWait", resourceCulture);
            }
        }

        internal static string SelAdv
        {
            get
            {
                return ResourceManager.GetString("SelAdv", resourceCulture);
            }
        }

        internal static string selFiles
        {
            get
            {
                return ResourceManager.GetString("selFiles", resourceCulture);
            }
        }

        internal static string selFilesTittle
        {
            get
            {
                return ResourceManager.GetString("selFilesTittle", resourceCulture);
            }
        }

        internal static string SelfSigned
        {
            get
            {
                return ResourceManager.GetString("SelfSigned", resourceCulture);
            }
        }

        internal static string selloPlugName
        {
            get
            {
                return ResourceManager.GetString("selloPlugName", resourceCulture);
            }
        }

        internal static string SelText
        {
            get
            {
                return ResourceManager.GetString("SelText", resourceCulture);
            }
        }

        internal static string sign_by
        {
            get
            {
                // The key here is sign_by. ModoDeSalida's %F token asks Lang.getString for
                // "signed_by" instead, through the Language object, so the two texts are read by
                // different paths and keys.
                return ResourceManager.GetString("sign_by", resourceCulture);
            }
        }

        internal static string SignCancel
        {
            get
            {
                return ResourceManager.GetString("SignCancel", resourceCulture);
            }
        }

        internal static string signed
        {
            get
            {
                // ModoDeSalida's %f token gets its "signed" text through Lang.getString, which
                // reads from the NortaRio Language object, not from this resource set.
                return ResourceManager.GetString("signed", resourceCulture);
            }
        }

        internal static string stCompleted
        {
            get
            {
                return ResourceManager.GetString("stCompleted", resourceCulture);
            }
        }

        internal static string stProcessing
        {
            get
            {
                return ResourceManager.GetString("stProcessing", resourceCulture);
            }
        }

        internal static string stSigning
        {
            get
            {
                return ResourceManager.GetString("stSigning", resourceCulture);
            }
        }

        internal static string stWaiting
        {
            get
            {
                return ResourceManager.GetString("stWaiting", resourceCulture);
            }
        }

        internal static string thereNotUpdate
        {
            get
            {
                return ResourceManager.GetString("thereNotUpdate", resourceCulture);
            }
        }

        internal static string thereNotUpdateTittle
        {
            get
            {
                return ResourceManager.GetString("thereNotUpdateTittle", resourceCulture);
            }
        }

        internal static string TimeStampServiceFinalized
        {
            get
            {
                return ResourceManager.GetString("TimeStampServiceFinalized", resourceCulture);
            }
        }

        internal static string ts
        {
            get
            {
                // Read with the same resourceCulture as every other property, so its language
                // changes together with the rest whenever Culture is assigned.
                return ResourceManager.GetString("ts", resourceCulture);
            }
        }

        internal static string ts_by
        {
            get
            {
                return ResourceManager.GetString("ts_by", resourceCulture);
            }
        }

        internal static string tsaResetWarn
        {
            get
            {
                return ResourceManager.GetString("tsaResetWarn", resourceCulture);
            }
        }

        internal static string UnkStat
        {
            get
            {
                return ResourceManager.GetString("UnkStat", resourceCulture);
            }
        }

        internal static string Untrusted
        {
            get
            {
                return ResourceManager.GetString("Untrusted", resourceCulture);
            }
        }

        internal static string UrlSystemTsa
        {
            get
            {
                return ResourceManager.GetString("UrlSystemTsa", resourceCulture);
            }
        }

        internal static string userDefTSA
        {
            get
            {
                return ResourceManager.GetString("userDefTSA", resourceCulture);
            }
        }

        internal static string userRightsPDF
        {
            get
            {
                return ResourceManager.GetString("userRightsPDF", resourceCulture);
            }
        }
    }
    /// <summary>
    /// Static front for a single shared Language instance. getString creates that instance on
    /// demand, while the other methods only use one that already exists.
    /// </summary>
    public class Lang
    {
        /// <summary>
        /// Stays null until getString, setLang or restartLang assigns it, and setLang may put it
        /// back to null.
        /// </summary>
        private static Language lang = null;
        /// <summary>
        /// Returns the translated text for a key, creating the Language on the first call. A
        /// language assigned earlier with setLang is used as it is and is not rebuilt here.
        /// </summary>
        public static String getString(String st)
        {
            if (lang == null)
                restartLang();

            // If no Language is available, the key itself is returned as the text, so callers
            // always get back a string they can display.
            if (lang == null)
                return st;
            else
                return lang.getString(st);
        }

        /// <summary>
        /// May return null if nothing has called getString, setLang or restartLang yet.
        /// </summary>
        public static Org.Melrotor.MisaTo.NortaRio.Language getLanguage()
        {
            return lang;
        }

        /// <summary>
        /// Replaces the shared language for every caller. A later restartLang call discards it
        /// again.
        /// </summary>
        public static void setLang(NortaRio.Language lang)
        {
            Lang.lang = lang;
        }

        /// <summary>
        /// Always builds a new instance named MisaTo and discards any one set with setLang.
        /// </summary>
        public static void restartLang()
        {
            lang = new Language("MisaTo");
            // The new Language's own restartLang runs right after construction, before any lookup
            // goes through it.
            lang.restartLang();
        }

        /// <summary>
        /// Unlike getString, this does not create a Language; while lang is null the control is
        /// left as it is.
        /// </summary>
        public static void changeFormLang(System.Windows.Forms.Control c)
        {
            if (Lang.lang != null)
            {
                lang.changeFormLang(c);
            }
        }

        /// <summary>
        /// Accepts any object but acts only on Control instances; any other value is ignored.
        /// </summary>
        public static void changeFormLang(Object c)
        {
            // Every exception thrown while translating a control is swallowed, so a translation
            // failure leaves the control partly or wholly untranslated without any error.
            try
            {
                if ((c is Control))
                {
                    // The cast makes the Control overload run instead of this one calling itself
                    // again.
                    changeFormLang((Control)c);
                }
            }
            catch
            {
            }
        }
    }
    

}
