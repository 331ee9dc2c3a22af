/*
 * Wraps one input file path and opens it for reading through a FileStream subclass that records
 * whether Close ran, so closeAllFiles closes it at most once. setFileIn, which the path
 * constructor also runs, derives the parent folder and file name from the path. Static members
 * hold process-wide settings and values: the output folder, copy flags, and transaction and signer
 * data read through id and datetime. validateExpression screens user text against a fixed set of
 * forbidden characters.
 */
using Org.Melrotor.MisaTo.API_verificacion.XAdES;
using Org.Melrotor.MisaTo.NortaRio;
using System;
using System.IO;

namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    public class FileDataIO
    {
        private static string dateTrans;
        private static string timeTrans;
        private static string timeTransAlt;

        private static string dateSign;
        private static string timeSign;

        private static string idSign;
        private static string idTrans;

        public static string SubjectSign = "";
        public static string NameSign = "";

        /// <summary>
        /// Defaults to a MisaTo folder inside the user's Personal folder. setOutputFolder replaces
        /// it for every instance.
        /// </summary>
        public static string outputFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar.ToString() + "MisaTo";

        public string nameComplete {
            get 
            {
                return pathIn;
            }
        }

        public enum SignType { PDF, PKCS7, TST }

        /// <summary>
        /// The closed flag is set only after base.Close succeeds, so isClosed reports a completed
        /// Close.
        /// </summary>
        public class SignStream : FileStream {
            private bool closed;
            public SignStream(string fileName, FileMode mode) : base(fileName,mode) {

            }
            public SignStream(string fileName, FileMode mode, FileAccess access) : base(fileName,mode,access) {

            }
            public bool isClosed() {
                return closed;
            }
            public override void Close() {
                base.Close();
                this.closed = true;
            }
        }
        public class SignStreamIn : SignStream
        {
            /// <summary>
            /// FileMode.Open opens read-only and throws when the file does not exist. SignStreamOut
            /// uses FileMode.Create, which creates the file or truncates an existing one.
            /// </summary>
            public SignStreamIn(string file) : base(file, FileMode.Open, FileAccess.Read) { }
        }

        public class SignStreamOut : SignStream
        {
            public SignStreamOut(string pathout) : base(pathout, FileMode.Create) { }
        }

        private const int BUFFER_SIZE = 80960; //80 kb de buffer
        /// <summary>
        /// Maps each member to its own name. A value outside the enum falls through to "TST".
        /// </summary>
        public static string getSignType(SignType st) {
            switch (st) {
                case SignType.PDF: return "PDF";
                case SignType.PKCS7: return "PKCS7";
                case SignType.TST: return "TST";
            }
            return "TST";
        }

        private string pathIn;
        private string nameIn;
        public string inputFolder;

        public static bool useOutputFolder = true;
        public static bool copyOriginalFile = true;

        public SignType type = SignType.PKCS7;


        public struct expressionResult
        {
            public enum expResultValue { OK, BAD }
            public expResultValue value;
            public String info;
        }

        /// <summary>
        /// Starts as BAD and returns at the first problem, naming the offending character in info.
        /// For example, "out/2" fails on '/' and a doubled backslash fails too. A single backslash,
        /// as in a folder path, is accepted.
        /// </summary>
        public expressionResult validateExpression(String expression)
        {
            expressionResult er = new expressionResult();

            er.value = expressionResult.expResultValue.BAD;

            char[] myStrange = new System.Char[] { '/', ':', '*', '?', '"', '<', '>', '|' };
            foreach (char ch in myStrange)
            {
                if (expression.Contains(ch.ToString()))
                {
                    er.info = "La expresión no puede contener el carecter " + ch.ToString();
                    return er;
                }
            }

            if (expression.Contains("\\\\"))
            {
                er.info = "La expresión no puede contener dos caracteres \\ seguidos";
                return er;
            }

            er.value = expressionResult.expResultValue.OK;
            return er;
        }

        public FileDataIO(string pathFileIn)
        {
            setFileIn(pathFileIn);
            
        }

        public FileDataIO() { }

        public static string id {
            get
            {
                return FileDataIO.idTrans;
            }
        }

        /// <summary>
        /// Joins the transaction date and the alternative time with a space. When neither is set,
        /// C# treats null as empty, and the result is a single space.
        /// </summary>
        public static string datetime {
            get
            {
                return dateTrans + " " + timeTransAlt;
            }
        }

        public static void setOutputFolder(String folder)
        {
            outputFolder = folder;
        }
        public string fileIn { 
            get {
                return pathIn;
            }
        }

        public string name {
            get {
                return nameIn;
            }
        }

        SignStreamIn Source;
        /// <summary>
        /// Each call opens a new stream and replaces Source, so closeAllFiles closes only the most
        /// recently opened one.
        /// </summary>
        public FileStream openSourceFile() {
            Source = new SignStreamIn(pathIn);
            return Source;
        }

       

        

        private void createOutputFolder()
        {
            CryptoUtils.createRecursiveFolder(outputFolder);
        }

        /// <summary>
        /// Creates the directory that contains path, not path itself.
        /// </summary>
        private void createOutputFolder(string path)
        {
            path = System.IO.Directory.GetParent(path).ToString();
            CryptoUtils.createRecursiveFolder(path);
        }

        /// <summary>
        /// path must have a parent directory. inputFolder comes from Directory.GetParent and nameIn
        /// is the last path segment.
        /// </summary>
        public void setFileIn(String path)
        {
            this.pathIn = path;
            this.inputFolder = System.IO.Directory.GetParent(path).ToString();
            FileInfo fileInfo = new FileInfo(path);
            this.nameIn = fileInfo.Name;
        }

        /// <summary>
        /// Exceptions while closing are swallowed. abortFiles does exactly the same.
        /// </summary>
        public void closeAllFiles() {
            try {
                if (Source != null && !Source.isClosed()) Source.Close();
            }
            catch { }
        }

        public void abortFiles() {
            closeAllFiles();
        }

    }
}
