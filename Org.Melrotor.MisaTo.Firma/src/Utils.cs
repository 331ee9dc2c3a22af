/*
 * Gathers helpers for the signing module: the interface language from the selLanguage setting, and
 * file names stripped of characters Windows rejects. It also selects a certificate through
 * StoreManager and then checks its chain against the cancellation rules in the sign configuration.
 * The certificate accessors and setupCryptoConf read Principal.manageCert, so a certificate has to
 * be selected before they are used.
 */
using Org.Melrotor.MisaTo.Firma.Properties;
using Org.Melrotor.MisaTo.PluginBase;
using Org.Melrotor.MisaTo.API_Firma;
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Graphic;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Globalization;
using System.Threading;
using System.Security.Cryptography;

namespace Org.Melrotor.MisaTo.Firma
{
    class Utils
    {
        public MainControl main;
        public mySelCertificate callback;
        private Form formporpase;
        private int sign_count;
        private ArrayList file_list;
        public delegate void mySelCertificate(StoreManager.SelResult result);
        /// <summary>
        /// Empty or auto, in any letter case, falls back to the thread culture's two-letter name;
        /// any other value is returned in lowercase, so EN gives en.
        /// </summary>
        public static String getCulture()
        {
            if (Utils.isEmpty(Firma.Properties.Settings.Default.selLanguage) || Firma.Properties.Settings.Default.selLanguage.ToLower().Equals("auto"))
            {
                return Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString();
            }
            else { return Firma.Properties.Settings.Default.selLanguage.ToLower(); }
        }
        /// <summary>
        /// When selectedLanguage is empty or auto, the culture changes only if the thread culture
        /// is not Spanish, and then becomes en and en-US. Otherwise the stored selLanguage decides:
        /// en gives English, and any other value gives es and es-ES.
        /// </summary>
        public static void setupCulture(string selectedLanguage)
        {
            if (Utils.isEmpty(selectedLanguage) || selectedLanguage.ToLower().Equals("auto"))
            {
                if (!Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToString().Equals("es"))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                }
            }
            else if (Firma.Properties.Settings.Default.selLanguage.ToLower().Equals("en"))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            }
            else
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("es");
                Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            }
        }

        public static bool isEmpty(string cad)
        {
            // Only null and the empty string count as empty; a string of spaces does not.
            if (cad == null) { return true; }
            if (cad.Equals("")) { return true; }
            return false;
        }
        /// <summary>
        /// With onlyCheck no dialog opens, and the certificate already in the store is checked. A
        /// selection that is not OK is returned as is; a failed check turns OK into NoValidCerts.
        /// </summary>
        public StoreManager.SelResult SelCertificate(StoreManager store, Boolean onlyCheck, System.Windows.Forms.Form f, SignConfig sc, FirmaConfiguration fc)
        {
            Boolean valida = false;
            StoreManager.SelResult okSel;
            if (!onlyCheck) { okSel = store.selCert(f, null, fc.onlineChecksOnCertSel); }
            else { okSel = StoreManager.SelResult.OK; }
            if (okSel == StoreManager.SelResult.OK)
            {
                //Comprobando los flags de cancelación del certificado
                ManageCert._ChainFlagsEnum flags = ManageCert._ChainFlagsEnum.NONE;
                // Each cancellation option adds its failure flags. For example, cancelling on
                // expiry and on bad purpose gives NOT_TIME_VALID, CERT_EXPIRED, CERT_NOT_YET_VALID
                // and CERT_PURPOSE_INVALID.
                if (sc.certConfig.cancelIfCertExpired)
                { flags |= ManageCert._ChainFlagsEnum.NOT_TIME_VALID | ManageCert._ChainFlagsEnum.CERT_EXPIRED | ManageCert._ChainFlagsEnum.CERT_NOT_YET_VALID; }
                if (sc.certConfig.cancelIfCertRevoked)
                { flags |= ManageCert._ChainFlagsEnum.CERT_REVOKED | ManageCert._ChainFlagsEnum.OTHER_REVOKED; }
                if (sc.certConfig.cancelIfBadPurpose)
                { flags |= ManageCert._ChainFlagsEnum.CERT_PURPOSE_INVALID; }
                var cancNoRev = Settings.Default.cancNoRev;
                if (sc.certConfig.cancelIfNoRevocation)
                { flags |= ManageCert._ChainFlagsEnum.CERT_TEMP_FAIL | ManageCert._ChainFlagsEnum.CERT_PERM_FAIL | ManageCert._ChainFlagsEnum.OTHER_TEMP_FAIL | ManageCert._ChainFlagsEnum.OTHER_PERM_FAIL; }
                ManageCert._ChainFlagsEnum flagscheck;
                if (fc.onlineChecksOnCertSel) { flagscheck = ManageCert._ChainFlagsEnum.ALL; }//ALL without chainins errors. necesary to allow incomplete chains
                else { flagscheck = ManageCert._ChainFlagsEnum.ALL_OFFLINE; } //only trust store
                valida = store.checkCert(flags, flagscheck, f);
            }
            else
            {
                return okSel;
            }
            if (valida)
            {
                return okSel;
            }
            else { return StoreManager.SelResult.NoValidCerts; }
        }
        /// <summary>
        /// Spaces and dots become underscores, and the characters \ / : * ? " &lt; &gt; | are
        /// dropped; for example, a b.c/d becomes a_b_cd. A null name throws.
        /// </summary>
        public static string makeValidName(string name)
        {
            string toUnderscore = " .";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (toUnderscore.Contains(name[i].ToString()))
                {
                    sb.Append('_');
                }
                else if (!"\\/:*?\"<>|".Contains(name[i].ToString()))
                {
                    sb.Append(name[i]);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// A missing infoCert falls back to empty preload info. Each call builds a new StoreManager
        /// and returns its mgr, or null unless selection was OK.
        /// </summary>
        public Org.Melrotor.MisaTo.NortaRio.Revocation.ManageCert preLoadCert(FirmaConfiguration firmaConfiguration, Form f, bool activeChecks)
        {
            StoreManager.preloadInfo prl = firmaConfiguration.infoCert;
            if (prl == null)
            {
                prl = new StoreManager.preloadInfo("", "", "", "", 0);
            }
            // The store works on the shared PKCS11 control, logs through the plugin log and gets
            // the host's global stores as its extra store.
            StoreManager store = new StoreManager(Principal.pkcs11Control);
            store.LogReg = new API_Firma.LogReg(PluginConnect.Log);
            store.extraStore = Principal.globalCertStores;
            // activeChecks goes in the same argument position that SelCertificate fills from
            // onlineChecksOnCertSel.
            var result = store.selCert(f, prl, activeChecks);
            if (result != StoreManager.SelResult.OK) { return null; }
            return store.mgr;
        }
        /// <summary>
        /// Converts the certificate held by Principal.manageCert to an X509Certificate2 and returns
        /// its subject distinguished name; a null manageCert throws.
        /// </summary>
        public string getCertName()
        {
            X509Certificate2 cert = CryptoUtils.X509_BC2MS(Principal.manageCert.GetCertificate().certificate);
            return cert.SubjectName.Name;
        }
        public X509Certificate2 obtainCertSel()
        {
            return CryptoUtils.X509_BC2MS(Principal.manageCert.GetCertificate().certificate);
        }
        public CryptoConfig conf = new CryptoConfig();
        /// <summary>
        /// Copies the current manageCert reference into conf; after a new certificate is selected
        /// this must run again, or conf keeps the previous one.
        /// </summary>
        public void setupCryptoConf()
        {
            conf.manageCert = Principal.manageCert;
        }
    }
}
