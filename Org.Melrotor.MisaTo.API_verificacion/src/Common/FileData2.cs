/*
 * Tracks one file during a signature verification: its current step, an optional error detail, the
 * signature container built for it and the files linked to it. Every status change goes through
 * change_status, which turns the step into display text through Lang and passes it to the
 * Verification's delStat callback. Type changes go only through delType. searchSign scans the
 * file's folder for siblings whose names match. It builds or reuses their FileData2 from the
 * Verification's filesDic and lets their external digest references try this file. Those whose
 * signatures reference it are linked.
 */
using Org.Melrotor.MisaTo.API_verificacion.Interfaces;
using System;
using System.Collections.Generic;

using System.IO;


namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    public class FileData2
    {
        public enum status { START, TYPECHECKING, PROCESSING, HASHING, SIGNING, FINISHED, ERROR, SEARCHING_MATCHES, PROCESSING_FINISHED, CHECKING_REVOCATION, CHECKING_EXTENDED };
        public enum fileTypeEnum { PENDING, UNKNOWN, FILE, SIGN };

        /// <summary>
        /// Last display text built by update_status. A status with no branch there, such as
        /// CHECKING_EXTENDED, keeps the previous text.
        /// </summary>
        String state = "";
        
        public Verification reference;

        //para firmas en formato que requieren el de verificación de sus firmas
        public FileData2 extendedFile = null;
        public bool fromOutside = true; //para distinguir entre ficheros añadidos y archivos sacados directamente del contenedor

        public status _status;
        String _error;
        public String filePath;
        public firmaContenedor firmaAsociada;

        /// <summary>
        /// Only setVerified assigns this, and no method of the class clears it.
        /// </summary>
        bool isVerified =false;
        public bool processAsFile = false;

        public fileTypeEnum fileType;
        public List<FileData2> linkedFData = null; //útil para cuando un fichero puede ser hijo de mas de uno padre

        public FileData2(String filePath, Verification reference) {
            this.filePath = filePath;
            this.reference = reference;
            this.firmaAsociada = new firmaContenedor(reference.globalMatches, this);
        }

        public FileData2(String filePath, Verification reference, FileData2 extendedFile)
        {
            this.filePath = filePath;
            this.reference = reference;
            this.extendedFile = extendedFile;
            
            // _status and _error have not been assigned yet, so they hold START and null. The
            // change_status call below therefore sends "Waiting for verification" to delStat once
            // firmaAsociada exists. The first constructor sends no such notice.
            status st = this._status;
            String tmp_str = this._error;

            this.firmaAsociada = new firmaContenedor(reference.globalMatches, this);

            change_status(st, tmp_str);
        }

        //para ficheros que se añaden en la verificación que puede no ser ylo mismo que en la firma por alguna cuestión de transformada o alguna otra cuestión (excepciones CMS)
        public void setVerified() {
            isVerified = true;
        }

        public bool getVerified()
        {
            return isVerified;
        }

        public void change_status(status st) {
            this._status = st;
            this._error = null;
            update_status();
        }

        public void change_status(status st, string errorDetail) {
            this._status = st;
            this._error = errorDetail;
            update_status();
        }

        /// <summary>
        /// Text lookup and the delStat call are guarded separately. A failing lookup still notifies
        /// listeners, with the older text. A failing handler never reaches the caller of
        /// change_status.
        /// </summary>
        void update_status() {
            
            try {
                if (_status == status.START) { 
                    state = Lang.getString("Waiting for verification");
                }
                else if (_status == status.PROCESSING_FINISHED) { 
                    state = Lang.getString("Preprocess completed"); 
                }
                else if (_status == status.TYPECHECKING)
                {
                    state = Lang.getString("Checking file type");
                }
                else if (_status == status.PROCESSING)
                {
                    if (Utilities.isEmpty(_error)) {
                        state = Lang.getString("Processing verification"); 
                    }
                    else {
                        state = Lang.getString("Processing verification")+" "+_error; 
                    }
                }
                else if (_status == status.HASHING) {
                    if (Utilities.isEmpty(_error)) {
                        state = Lang.getString("Obtaining hash");
                    }
                    else {
                        // GlobalDigestsSearch reports progress through this branch. A detail of
                        // "(40%)" gives the hashing text followed by " (40%)".
                        state = Lang.getString("Obtaining hash");
                        state += " " + _error; 
                    }
                }
                else if (_status == status.SEARCHING_MATCHES) {
                    state = Lang.getString("Analyzing coincidences"); 
                }
                else if (_status == status.ERROR) {  
                    // Unlike the other branches, this text is not localized. ERROR with the detail
                    // "not found" gives "Error. not found".
                    state = _error == null ? "Error" : "Error. "+_error;
                }
                else if (_status == status.SIGNING) {
                    state = Lang.getString("Computing verification data");
                }
                else if (_status == status.CHECKING_REVOCATION) {
                    state = Lang.getString("Checking revocation");
                }
                else if (_status == status.FINISHED)
                {
                    state = Lang.getString("Process completed.");
                }
            }
            catch { }

            try {
                if (reference.delStat != null) {
                    reference.delStat(this, _status, state, _error);
                }
            }
            catch { }

        }

        /// <summary>
        /// Files in no signature format and signed PDFs are always handled as documents, whatever
        /// processAsFile says.
        /// </summary>
        public bool checkProcessAsFile() {
            if (firmaAsociada != null) {
                if (firmaAsociada.tipo == firmaContenedor.Tipo.NONE || firmaAsociada.tipo == firmaContenedor.Tipo.PDF_SIGNED) return true;
            }

                return processAsFile;
        }

        /// <summary>
        /// A signed PDF counts both as a document and as a signature. With tipo NONE, the file
        /// check is true and the sign check false. With PDF_SIGNED, both are true. With any other
        /// tipo and processAsFile false, the file check is false and the sign check true.
        /// </summary>
        public bool checkProcessAsSign()
        {
            if (!checkProcessAsFile()) return true;

            if(firmaAsociada != null && firmaAsociada.tipo == firmaContenedor.Tipo.PDF_SIGNED) return true;

            return false;
        }

        /// <summary>
        /// Only forwards the type to delType, when one is set. The fileType field is not assigned
        /// here.
        /// </summary>
        public void change_type(fileTypeEnum type) {
            if (reference.delType != null) {
                reference.delType(this, type);
            }
        }

        public void searchSign() {

            System.IO.FileInfo[] files = System.IO.Directory.GetParent(filePath).GetFiles();
            for (int j = 0; j < files.Length; j++) {
                if (files[j].Name.Equals(filePath)) continue;

                if (archivo.checkFileCoincidence(files[j].FullName, this.filePath, false))
                {
                    FileData2 fdPos;

                    String nameP = files[j].FullName;
                    // Reuses the FileData2 already registered under the sibling's full path. A new
                    // one gets this file as extendedFile, and its container is started on its own
                    // path before it is inspected.
                    if (reference.filesDic.ContainsKey(nameP)) {
                        fdPos = reference.filesDic[nameP];
                    }
                    else {
                        fdPos = new FileData2(files[j].FullName, reference, this);
                        fdPos.firmaAsociada.start(fdPos.filePath, null, fdPos);
                    }

                    // For signatures other than signed PDFs, each CMS's external digest references
                    // that are still unmatched try this file's path. References already found keep
                    // their result.
                    if (fdPos.firmaAsociada.hasPossibleFileReference() && fdPos.firmaAsociada.tipo != firmaContenedor.Tipo.PDF_SIGNED) {
                        foreach(ICms icms in fdPos.firmaAsociada.myCms) {
                            icms.getReference().setupBw(null);

                            List<FileDigestReference> lfdr = icms.getExternalFileReferences();
                            if (lfdr != null && lfdr.Count > 0) {
                                //si no tiene adjunta, comprobar si tiene referencias a este fichero si no se ha encontrado ya anteriormente
                                foreach (FileDigestReference fdr in lfdr) {
                                    if (!fdr.found) {
                                        fdr.tryFile(filePath);
                                    }
                                }
                            }
                        }
                    }

                    // Linking needs a reference to this exact path and at least one CMS.
                    // AddLinkedFData ignores a sibling that is already linked.
                    if (fdPos.firmaAsociada.hasFileReference(filePath) && fdPos.firmaAsociada.myCms != null && fdPos.firmaAsociada.myCms.Count > 0) {
                        this.AddLinkedFData(fdPos);
                    }


                }
            }
        }

        /// <summary>
        /// Creates the list on first use. It skips any file whose filePath is already present,
        /// compared with case-sensitive string equality.
        /// </summary>
        public void AddLinkedFData(FileData2 f) { 
			if (linkedFData == null) {
				linkedFData = new List<FileData2>();
			} 
	
			foreach (FileData2 fd in linkedFData) {
				if (fd.filePath == f.filePath) {
					return;
				}	
			}
			
			linkedFData.Add(f);
			
		}
		
    }
}
