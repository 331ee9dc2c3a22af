using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using Org.Melrotor.MisaTo.API_Firma;

namespace Org.Melrotor.MisaTo.Firma {
    /// <summary>
    /// Clase FileDataIO: Clase donde se guardan y se obtienen los datos de los ficheros necesarios para firmar.
    /// </summary>
    public class FileDataIO {

        #region CONTANTES
        /// <summary>
        /// Buffer en bytes que se usa para la lectura y escritura de ficheros.
        /// </summary>
        private const int BUFFER_SIZE = 80960;
        #endregion

        #region INTERFAZ PÚBLICA
        /// <summary>
        /// public class SignStream
        /// </summary>
        public class SignStream : FileStream {
            private bool closed = false;
            public bool isClosed() {
                return this.closed;
            }

            /// <summary>
            /// The flag is set only after base.Close returns, so if closing throws, isClosed still
            /// reports false.
            /// </summary>
            public override void Close() {
                base.Close();
                this.closed = true;
            }
            public SignStream(string fileName, FileMode mode) : base(fileName, mode) {}
            public SignStream(string fileName, FileMode mode, FileAccess access) : base(fileName, mode, access) {}
        }
        

        public string nameComplete { get { return this.pathIn; } }

        /// <summary>
        /// These flags are static and shared by every FileDataIO instance, so changing one affects
        /// all files being processed.
        /// </summary>
        public static bool useOutputFolder = true;
        public static bool copyOriginalFile = true;
        /// <summary>
        /// Obtiene el tipo de firma según el tipo pasado por parámetro.
        /// </summary>
        /// <param name="st">Valor de tipo SignType - Tipo de firma</param>
        /// <returns>string - Tipo de firma seleccionado</returns>
        public static string getSignType(SignType st) {
            // Any value other than PDF or PKCS7 maps to "TST", so a new enum member added later
            // would also be reported as "TST".
            if (st == SignType.PDF)
                return "PDF";
            else if (st == SignType.PKCS7)
                return "PKCS7";
            else
                return "TST";
        }
        /// <summary>
        /// public enum SignType {PDF, PKCS7, TST}
        /// </summary>
        /// <returns>Valor de tipo SignType - Especifica el tipo de firma</returns>
        public enum SignType {PDF, PKCS7, TST};

        /// <summary>
        ///  enum modeExpressionValues{DEFAULT, SIMPLE, AUTHEN,CUSTODY, CUSTOM}
        /// </summary>
        /// <returns>Modo de validación de las expresiones</returns>
        public enum modeExpressionValues { DEFAULT, SIMPLE, AUTHEN, CUSTODY, CUSTOM };

        /// <summary>
        /// Resultado de la validación de una expresión
        /// </summary>
        public struct expressionResult {
            public enum expResultValue { OK, BAD };
            public expResultValue value;
            public string info;
        }

        public static string SubjectSign = "";
        public static string NameSign = "";

        static string dateTrans;
        static string timeTrans;
        static string timeTransAlt;
        static string dateSign;
        static string timeSign;
        static string idSign;
        static string idTrans;

        /// <summary>
        /// Valida la expresión pasada por parámetros.
        /// </summary>
        /// <param name="expression">string - Expresión a validar.</param>
        /// <returns>Resultado de la validación.</returns>
        public expressionResult validateExpression(string expression) {
            // The result starts as BAD so that every early return reports failure; only a full
            // pass sets it to OK.
            expressionResult result = new expressionResult();
            result.value = expressionResult.expResultValue.BAD;
            // A match on any of these characters rejects the whole expression, and the info
            // message names the first match found in this order.
            string[] badSymbols = {"/", ":", "*", "?", "\"", "<", ">", "|"};
            foreach(string badSymbol in badSymbols) {
                if(expression.Contains(badSymbol)) {
                    result.info = "La expresión no puede contener el carecter " + badSymbol;
                    return result;
                }
            }
            // Only a doubled backslash is rejected; a single backslash passes, so an expression
            // may still name a subfolder.
            if (expression.Contains("\\\\")) {
                result.info = "La expresión no puede contener dos caracteres \\ seguidos";
                return result;
            }
            
            result.value = expressionResult.expResultValue.OK;
            return result;
        }
        #endregion

        /// <summary>
        /// Obtiene el id de transacción.
        /// </summary>
        public static string id {
            get { return idTrans; }
        }

        /// <summary>
        /// Obtiene la fecha y hora de la firma.
        /// </summary>
        public static string datetime {
            // If the date and time fields are both null, the result is a single space rather than
            // null.
            get { return dateTrans + " " + timeTransAlt; }
        }

        /// <summary>
        /// outputFolder
        /// </summary>
        public static string outputFolder = null;

        /// <summary>
        /// Establece la carpeta de salida de las firmas.
        /// </summary>
        /// <param name="folder">string - Ruta de la carpeta de salida .</param>
        public static void setOutputFolder(string folder) {
            outputFolder = folder;
        }

        //File FileIn.
        /// <summary>
        /// Ruta completa del fichero de entrada que se desea firmar.
        /// </summary>
        private string pathIn;
        /// <summary>
        /// Nombre del fichero de entrada que se desea firmar.
        /// </summary>
        private string nameIn;    
        /// <summary>
        /// Carpeta de entrada de los ficheros.
        /// </summary>
        public string inputFolder;
                
        /// <summary>
        /// Obtiene la ruta completa del fichero de entrada.
        /// </summary>
        public string fileIn { get { return pathIn; } }
        /// <summary>
        /// Obtiene el nombre del fichero de entrada.
        /// </summary>
        public string name { get { return nameIn; } }
        /// <summary>
        /// Establece el fichero de entrada en base a una ruta completa.
        /// </summary>
        /// <param name="path">Ruta del fichero de entrada.</param>
        public void setFileIn(string path) {
            pathIn = path;
            // Directory.GetParent returns null for a root path such as "C:\", so the ToString call
            // throws there; a path of only a file name also has no parent to read.
            inputFolder = Directory.GetParent(path).ToString();
            // FileInfo only parses the path and does not require the file to exist, so the name is
            // taken even for a file not yet on disk.
            FileInfo fi = new FileInfo(path);
            nameIn = fi.Name;
        }

        //Type Sign.
        /// <summary>
        /// Tipo de firma que se desea realizar.
        /// </summary>
        public SignType type = SignType.PKCS7;
        //Type Sign.

        /// <summary>
        /// Constructor de la clase FileDataIO
        /// </summary>
        /// <param name="pathFileIn"> Ruta del fichero a firmar.</param>          
        public FileDataIO(String pathFileIn) {            
            // The pathIn, nameIn and inputFolder fields are filled only here or through setFileIn;
            // the parameterless constructor leaves them null.
            setFileIn(pathFileIn);                        
        }
        /// <summary>
        /// Constructor de la clase FileDataIO.
        /// </summary>
        public FileDataIO() {}
        

    }
}
