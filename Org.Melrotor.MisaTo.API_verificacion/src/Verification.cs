/*
 * Runs signature verification over a set of paths and collects one result per file. Each run
 * clears the shared state (files, filesDic, globalMatches), wraps every path in a FileData2 and
 * starts its firmaAsociada on it. It then classifies each file as document or signature, searches
 * for signed content or signatures, marks finished files verified, and links signatures to the
 * files they name. Finally it builds a VerificationResultFile per path. Smart mode also matches
 * external digest references across all given files, while manual mode ties every signature to one
 * chosen file. The last result is kept so UpdateVerification can replace one file's entry.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;

using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.API_verificacion.CAdES;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.API_verificacion
{
    /// <summary>
    /// Define el proceso de verificación
    /// </summary>
    public class Verification
    {


        /// <summary>Certificates and Revocation</summary>      
        public GlobalCertStores globalCertStores;       


        /// <summary>Delegado que define un método que usa los resultados de la verificación.</summary>
        /// <param name="data">Verificación.</param>
        public delegate void LogDelegate(string data);

        /// <summary>Delegado que define un método que usa los resultados de la verificación.</summary>
        public LogDelegate Log;

        /// <summary>
        /// Set only through SetDelegateStatus and SetDelegateType; internal, so other classes of
        /// the assembly read them.
        /// </summary>
        internal DelegateStatus delStat;
 
        internal DelegateType delType;

        /// <summary>
        /// Each call wraps the signer in a new DatosVerificacion, and VerificationResultFile calls
        /// it once per signer.
        /// </summary>
        public DatosVerificacion GetDatosVerificacion(Interfaces.ICmsSigner sig) { return new DatosVerificacion(sig); }

        /// <summary>
        /// Default target of Log, so Log can be invoked without a null check until a caller assigns
        /// another delegate.
        /// </summary>
        private void LogVoid(string data) { }

        /// <summary>
        /// Datos sobre las firmas CAdES en el proceso de verificación
        /// </summary>
        internal GlobalDigestsSearch globalMatches = new GlobalDigestsSearch();

        /// <summary>
        /// Datos sobre los archivos a verificar
        /// </summary>
        public List<FileData2> files = new List<FileData2>();
        /// <summary>
        /// Holds the same FileData2 objects as files, keyed by filePath. Smart mode lets Add throw
        /// on a repeated path, while manual mode skips repeats.
        /// </summary>
        public Dictionary<string, FileData2> filesDic = new Dictionary<string, FileData2>();

        /// <summary>Constructor de Verification</summary>
        public Verification()
        {
            this.Log = new LogDelegate(this.LogVoid);
        }

        /// <summary>
        /// Configura el delegado que se llama para notificar el estado de la verificación
        /// </summary>
        /// <param name="del">Sin Uso</param>
        public void SetDelegateStatus(DelegateStatus del)
        {
            delStat = del;
        }

        /// <summary>
        /// Configura el delegado que se llama para notificar el estado de la verificación
        /// </summary>
        /// <param name="type">Tipo de Notificación</param>
        public void SetDelegateType(DelegateType type)
        {
            delType = type;
        }

        /// <summary>
        /// Any exception while creating the manager yields null instead.
        /// </summary>
        static private ResourceManager startResource()
        {
            try
            {
                return new ResourceManager("Org.Melrotor.MisaTo.Verificador.API_verificacion.Resources.info", Assembly.GetExecutingAssembly());

            }
            catch { }
            return null;
        }

        /// <summary>
        /// Realiza la verificación inteligente de los archivos para las firmas electrónicas
        /// </summary>
        /// <param name="pathSignaturesOrFiles">Tamaño de la matriz.</param>
        /// <returns>Resultados de la verificación para cada archivo.</returns>
        public VerificationResult DoSmartVerification(params string[] pathSignaturesOrFiles)
        {
            VerificationResult ver = new VerificationResult();
            ver.modeVerification = VerificationResult.mode.Smart;
            ver.v = this;
            Dictionary<string, VerificationResultFile> results = new Dictionary<string, VerificationResultFile>();
            ver.fileResults = results;

            // State from a previous run is cleared first, so one Verification instance handles one
            // run at a time.
            globalMatches.clean();
            files.Clear();
            filesDic.Clear();
            // A path whose filePath repeats makes filesDic.Add throw ArgumentException, which
            // aborts the run.
            foreach (string fullFileFirmaPath in pathSignaturesOrFiles)
            {
                FileData2 fd = new FileData2(fullFileFirmaPath, this);
                files.Add(fd);
                filesDic.Add(fd.filePath, fd);
            }


            // Verificamos el tipo (Firma o Documento)
            foreach (FileData2 fd in files)
            {
                // First pass: each file is started, then typed. A detached signature that names no
                // file searches for its signed content with the second argument true. The same
                // search runs again later with false, for files still unverified.
                fd.change_status(FileData2.status.TYPECHECKING);
                // SIGN ENGINE FROM HERE

                fd.firmaAsociada.start(fd.filePath, fd);

                // SIGN ENGINE END HERE
                fd.change_status(FileData2.status.PROCESSING);
                if (fd.checkProcessAsFile())
                    fd.change_type(FileData2.fileTypeEnum.FILE);
                if (fd.checkProcessAsSign() )
                {
                    if ( fd.firmaAsociada.isSignDetach() && (!fd.firmaAsociada.hasFileReference()) )
                    {
                        foreach (Interfaces.ICms c in fd.firmaAsociada.myCms)
                            Cms.searchFileSigned(c, true, this);
                    }
                    fd.change_type(FileData2.fileTypeEnum.SIGN);
                }


                fd.change_status(FileData2.status.PROCESSING_FINISHED);
               
            }

            // Second pass: collects every external digest reference not yet found, so the hash
            // search below only deals with missing content.
            foreach(FileData2 f in files)
            {
                if (f.checkProcessAsSign())
                {
                    foreach (Interfaces.ICms c in f.firmaAsociada.myCms)
                    {
                        List<FileDigestReference> fdrs = c.getExternalFileReferences();
                        if (fdrs != null && fdrs.Count > 0)
                        {
                            foreach (FileDigestReference fdr in c.getExternalFileReferences())
                            {
                                if (!fdr.found)
                                    globalMatches.addSigners(fdr);
                            }
                        }
                    }
                }
            }

            // Find documents
            if (globalMatches.hashPendingMatches())
            {
                // Every file, signatures included, is offered to globalMatches as a candidate
                // before processHashes runs.
                foreach (FileData2 fd in files)
                {
                    globalMatches.addFile(fd.filePath, fd);
                }
                globalMatches.processHashes();
            }
            // Verificamos el tipo (Firma o Documento)
            foreach (FileData2 fd in files)
            {
                // Third pass: skips files whose getVerified is already true.
                if (fd.getVerified() == false) // For part which matches the content and the sign
                {
                    fd.change_status(FileData2.status.SIGNING);
                    if (fd.checkProcessAsSign())
                    {

                        fd.change_type(FileData2.fileTypeEnum.SIGN);
                        if (fd.firmaAsociada.isSignDetach() && (!fd.firmaAsociada.hasFileReference() ) )
                        {
                            foreach (Interfaces.ICms c in fd.firmaAsociada.myCms)
                                Cms.searchFileSigned(c, false, this);
                        }
                    }


                    if (fd.checkProcessAsFile())
                    {
                        fd.change_type(FileData2.fileTypeEnum.FILE);
                        fd.searchSign();
                    }


                    fd.change_status(FileData2.status.PROCESSING);

                    // Both branches set FINISHED, but only a signature that is not also a document
                    // is marked verified.
                    if (fd.checkProcessAsSign()&& (!fd.checkProcessAsFile()) )
                    {
                        fd.change_status(FileData2.status.FINISHED);
                        fd.setVerified();
                    }
                    else
                    {
                        fd.change_status(FileData2.status.FINISHED);
                    }
                   
                }
                // A signature that names its file is linked to the first other FileData2 whose
                // filePath equals that name; with no such file nothing is linked. The link lets
                // that document's result include this signature's signers.
                if (fd.checkProcessAsSign() && fd.firmaAsociada.hasFileReference())
                {
                    foreach (FileData2 lookForChilds in files)
                    {
                        if (!lookForChilds.Equals(fd) && lookForChilds.filePath.Equals(fd.firmaAsociada.getFileReference()))
                        {
                            lookForChilds.AddLinkedFData(fd);
                            break;
                        }
                    }
                }
            }


            // Results are keyed by filePath, one per entry in files.
            foreach (FileData2 fd in files)
            {
                results.Add(fd.filePath, new VerificationResultFile(this, fd));

            }

            // Kept for UpdateVerification.
            this.lastvr = ver;
            return ver;

        }

        VerificationResult lastvr = null;

        /// <summary>
        /// Realiza la verificación manual de un archivo
        /// </summary>
        /// <param name="pathFile">Archivo a verificar.</param>
        /// <param name="pathSignatures">firmas asociadas.</param>
        /// <returns>Resultados de la verificación del archivo.</returns>
        public VerificationResult DoManualVerification(string pathFile, params string[] pathSignatures)
        {
            VerificationResult ver = new VerificationResult();
            ver.modeVerification = VerificationResult.mode.Manual;
            ver.v = this;
            Dictionary<string, VerificationResultFile> results = new Dictionary<string, VerificationResultFile>();
            ver.fileResults = results;

            globalMatches.clean();
            files.Clear();
            this.filesDic.Clear();

            // Unlike smart mode, a repeated path or a FileData2 without filePath is skipped rather
            // than throwing.
            foreach (string fullFileFirmaPath in pathSignatures)
            {
                FileData2 fd = new FileData2(fullFileFirmaPath, this);
                if (fd != null && fd.filePath != null)
                {
                    if (!this.filesDic.ContainsKey(fd.filePath))
                    {
                        files.Add(fd);
                        this.filesDic.Add(fd.filePath, fd);
                    }
                }
            }

            // pathFile is not opened on its own; it is flagged as the document only if it also
            // appears among pathSignatures. Example: pathFile "doc.pdf" with pathSignatures
            // "doc.pdf", "doc.p7s" gives two entries, doc.pdf flagged processAsFile, and the last
            // loop links doc.p7s to it.
            if (pathFile != null && this.filesDic.ContainsKey(pathFile))
                this.filesDic[pathFile].processAsFile = true;

            // Verificamos el tipo (Firma o Documento)
            foreach (FileData2 fd in files)
            {
                fd.change_status(FileData2.status.TYPECHECKING);
                // SIGN ENGINE FROM HERE

                fd.firmaAsociada.start(fd.filePath, pathFile, fd);

                fd.change_status(FileData2.status.PROCESSING);

                // Every external digest reference of every CMS is tried directly against pathFile,
                // instead of the cross-file hash search of smart mode.
                if (fd.firmaAsociada != null && pathFile != null)
                {
                    foreach (Interfaces.ICms c in fd.firmaAsociada.myCms)
                    {
                        if (c.getExternalFileReferences() != null && c.getExternalFileReferences().Count > 0)
                        {
                            foreach (FileDigestReference fdr in c.getExternalFileReferences())
                            {
                                fdr.tryFile(pathFile, true);
                            }
                        }
                    }
                }
                if (fd.checkProcessAsFile())
                    fd.change_type(FileData2.fileTypeEnum.FILE);
                if (fd.checkProcessAsSign())
                {
                    if (fd.firmaAsociada.isSignDetach() && (!fd.firmaAsociada.hasFileReference()))
                    {
                        foreach (Interfaces.ICms c in fd.firmaAsociada.myCms)
                            Cms.searchFileSigned(c, true, this);
                    }
                    fd.change_type(FileData2.fileTypeEnum.SIGN);
                }

                // SIGN ENGINE END HERE
                fd.change_status(FileData2.status.PROCESSING_FINISHED);

            }
            // Verificamos el tipo (Firma o Documento)
            foreach (FileData2 fd in files)
            {
                // There is no second search pass here; this loop only finishes statuses, marks
                // sign-only files verified and links signatures to the files they name.
                if (fd.getVerified() == false) // For part which matches the content and the sign
                {
                    fd.change_status(FileData2.status.PROCESSING);

                    if (fd.checkProcessAsSign()&& (!fd.checkProcessAsFile()) )
                    {
                        fd.change_status(FileData2.status.FINISHED);
                        fd.setVerified();
                    }
                    else
                    {
                        fd.change_status(FileData2.status.FINISHED);
                    }

                }
                if (fd.checkProcessAsSign() && fd.firmaAsociada.hasFileReference())
                {
                    foreach (FileData2 lookForChilds in files)
                    {
                        if (!lookForChilds.Equals(fd) && lookForChilds.filePath.Equals(fd.firmaAsociada.getFileReference()))
                        {
                            lookForChilds.AddLinkedFData(fd);
                            break;
                        }
                    }
                }
            }

            // Every other file is linked to the pathFile entry, whatever its type, so a document
            // result for it gathers the signers of all given signatures.
            foreach (FileData2 fd in files)
            {
                if(fd.filePath!= pathFile)
                    if (pathFile != null && this.filesDic.ContainsKey(pathFile))
                        this.filesDic[pathFile].AddLinkedFData(fd);
            }


            foreach (FileData2 fd in files)
            {
                results.Add(fd.filePath, new VerificationResultFile(this, fd));

            }

            this.lastvr = ver;
            return ver;
        }


        /// <summary>
        /// Actualiza los datos de la verificación de un archivo que ya estaba verificado. (Ojo, debe estar marcado como verificado).
        /// </summary>
        /// <param name="data">Archivo a verificar.</param>
        /// <returns>Resultados de la verificación actualizados.</returns>
        public VerificationResult UpdateVerification(FileData2 data)
        {
            // Returns null before any verification has run. Otherwise the file's entry in the last
            // result is rebuilt from the current state of data, and the same VerificationResult
            // object is returned, so earlier holders of it see the change too.
            if(this.lastvr == null)
                return null;
            if (this.lastvr.fileResults.ContainsKey(data.filePath))
                this.lastvr.fileResults.Remove(data.filePath);
            this.lastvr.fileResults.Add( data.filePath, new VerificationResultFile(this, data));

            return this.lastvr;
        }

    }

}
