using System.Collections.Generic;
using Org.Melrotor.MisaTo.API_Firma;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Convierte de la antigua configuración <see cref="Org.Melrotor.MisaTo.Firma.Properties.Settings"/>
    /// a la nueva configuración completada <see cref="Org.Melrotor.MisaTo.API_Firma.SignConfig"/>,
    /// <see cref="Org.Melrotor.MisaTo.Firma.FirmaConfiguration"/> y el sub-objeto
    /// <see cref="Org.Melrotor.MisaTo.Firma.TSAServerData.GrupoServidores"/>
    /// </summary>
    public class MigrateConfig
    {
        /// <summary>
        /// Migra de la antigua configuración basada en Settings (que es la forma de acceder a este antiguo objeto) 
        /// y migrará los datos de la antigua configuración a las actuales.
        /// </summary>
        /// <param name="sc">Configuración de firma destino de la migración</param>
        /// <param name="fc">Configuración del firmador destino de la migración</param>
        public static void migrate(SignConfig sc, FirmaConfiguration fc)
        {
            // Legacy values come from the default Settings instance. Both targets must already
            // hold their sub-objects (certConfig, pdfConfig, infoCert and the rest), which are
            // written in place.
            Org.Melrotor.MisaTo.Firma.Properties.Settings s = Org.Melrotor.MisaTo.Firma.Properties.Settings.Default;

            fc.onlineChecksOnCertSel= s.activeChecks;
            sc.certConfig.cancelIfCertExpired = s.cancExpCert;
            sc.certConfig.cancelIfNoRevocation = s.cancNoRev;
            sc.timeStampConfig.cancelIfBadTimeStamp = s.cancNoTime;
            sc.certConfig.cancelIfCertRevoked = s.cancRevCert;
            fc.infoCert.certType = s.certType;
            fc.checkOnStart = s.checkOnStart;
            sc.pdfConfig.csizeConf = s.csizeConf;
            // extendedSignature takes precedence over onlyReferencesSignature. With neither set,
            // the enveloping type is used.
            sc.cmstype = s.extendedSignature == true ? CMSType.CAdES_XL : s.onlyReferencesSignature == true ? CMSType.CAdES_C : CMSType.CAdES_BES;
            fc.infoCert.hCert = s.hashCert;
            sc.pdfConfig.location = s.locatPDF;
            sc.genericConfig.PathRegistroSalida = s.logSignPath;
            // The legacy flag is negated: noSignLog set to true disables the signing log.
            sc.genericConfig.enableLogFirma = !(s.noSignLog);
            sc.genericConfig.modoDeSalida.modeExpression = (ModoDeSalida.modeExpressionValues)s.modeExpression;
            // The expression is migrated only for CUSTOM; other modes leave it as it
            // was.
            if (sc.genericConfig.modoDeSalida.modeExpression == ModoDeSalida.modeExpressionValues.CUSTOM)
            {
                sc.genericConfig.modoDeSalida.expression = s.expression;
            }
            sc.pdfConfig.reason = s.motivPDF;
            fc.usePDF_Sign_ByDefault = s.nativPDF;
            fc.infoCert.nSerie = s.nSerie;
            sc.pdfConfig.onlyImage = s.onlyImage4PDF;
            sc.genericConfig.PathCarpetaSalida = s.outputFolder;
            sc.pdfConfig.pass4PDF = s.passPDF;
            sc.pdfConfig.imagePath = s.PDF_imagePath;
            sc.pdfConfig.Page = PdfConfig.sigPage.getPosition(s.PDF_pagePosition);
            sc.pdfConfig.pageSpecific = s.PDF_pageSpecific;
            #region PDF_RelativeRegion
            sc.pdfConfig.h = s.PDF_relh;
            sc.pdfConfig.w = s.PDF_relw;
            sc.pdfConfig.x = s.PDF_relx;
            sc.pdfConfig.y = s.PDF_rely;
            sc.pdfConfig.pageH = s.PDF_sizeh;
            sc.pdfConfig.pageW = s.PDF_sizew;
            #endregion
            fc.infoCert.pKeySt = s.pKId;
            sc.pdfConfig.Position = PdfConfig.getSigPos(s.selPosition);
            sc.pdfConfig.showStampSign = s.showSign;
            fc.infoCert.sName = s.sName;
            fc.lastDirectorySelectFiles = s.startFolder;
            fc.timeCache = s.timeCacheR;
            sc.certConfig.cancelIfBadPurpose = s.useOnlyDSPurpose;
            sc.timeStampConfig.useTS = s.useTimeStamp;
            TSAServerData sel = null;
            List<TSAServerData> llista = new List<TSAServerData>();
            try
            {
                // Any exception from here or from deserialization is swallowed. Entries added
                // before the failure are kept, and an empty group is created if none were added.
                Principal.MigrateTimeStamp();
                // User servers already in this configuration, such as the single V1 server that
                // MigrateTimeStamp put there, stay; the group drops the system ones.
                llista.AddRange(fc.TSAServers.getListaServidores().Values);
                foreach (API_Firma.TSAServerData dd in API_Firma.TSAServerData.MyDeSerialize(s.tsaValues))
                {
                    // System entries are not migrated, only user-added servers.
                    if (dd.DeSistema == false)
                    {
                        TSAServerData aa = dd.ToNormalTSAServerData();
                        llista.Add(aa);
                        // If several entries are marked as chosen, the last one wins. A chosen
                        // system entry leaves no selection.
                        if (dd.ElElegido == true)
                        {
                            sel = aa;
                        }
                    }
                }
            }
            catch //nothing to do
            {
            }

            fc.TSAServers = new TSAServerData.GrupoServidores(llista);
            if (sel != null)
            {
                fc.TSAServers.setStablishedTSA(sel);
            }
        }
    }
}
