using System;
using System.IO;
using System.Text;

namespace Org.Melrotor.MisaTo.API_Firma
{
    /// <summary>
    /// Signing register: one CSV line (';'-separated) per operation, appended to the file set by
    /// setPath. The header line is written when the file is created. Nothing is written while
    /// isActive is false.
    /// </summary>
    public class LogSign
    {
        private const string HEADER = "FechaHora;IdOperacion;Fichero;Tipo;HashFichero;Firmante;HashCertificado;Resultado";

        private string path;

        public bool isActive = true;

        public string cn;
        public string hashCert;
        public string idOperacion;
        public string nfile;
        public string fechaHora;
        public string tipoFile;
        public string hashFile;
        public string resultOperacion;

        public void setPath(string path)
        {
            this.path = path;
        }

        public void FinishOperation()
        {
            if (!isActive || NortaRio.Utils.isEmpty(path))
            {
                return;
            }
            string line = string.Join(";", new string[] { field(fechaHora), field(idOperacion), field(nfile), field(tipoFile),
                field(hashFile), field(cn), field(hashCert), field(resultOperacion) });
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            bool isNew = !File.Exists(path);
            using (StreamWriter sw = new StreamWriter(path, true, new UTF8Encoding(false)))
            {
                if (isNew)
                {
                    sw.Write(HEADER + "\r\n");
                }
                sw.Write(line + "\r\n");
            }
        }

        /// <summary>
        /// Values holding ';', quotes or line breaks are quoted, with inner quotes doubled.
        /// </summary>
        private static string field(string value)
        {
            if (value == null)
            {
                return "";
            }
            if (value.IndexOfAny(new char[] { ';', '"', '\r', '\n' }) < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        public LogSign Clone()
        {
            return (LogSign)MemberwiseClone();
        }
    }
}
