/*
 * Static helpers for verification code. They close streams without raising, test strings for null
 * or empty, convert byte counts to units and encode bytes as hex. They also find the time stamp
 * attached to a signer and decide whether a signature file name and a data file name belong
 * together.
 */
using Org.BouncyCastle.Cms;
using Org.Melrotor.MisaTo.API_verificacion.CAdES;
using Org.Melrotor.MisaTo.API_verificacion.Interfaces;
using Org.Melrotor.MisaTo.API_verificacion.XAdES;
using Org.Melrotor.MisaTo.NortaRio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;



namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    public class Utilities
    {
        public enum typeSyze {
            BYTES,
            BITS,
            KB,
            MB,
            GB
        }

        public static void tryClose(Stream f) {
            if (f == null) return;

            try {
                f.Close();
            }
            catch (Exception) { }
        }

        public static bool isEmpty(String cad) {
            if (cad == null) return true;
            if (cad.Equals("")) return true;
            return false;
        }

        /// <summary>
        /// Integer division runs before conversion to float, so 1,572,864 bytes in MB gives 1, not
        /// 1.5.
        /// </summary>
        public static float getSize(long bytes, typeSyze tipo) {
            switch (tipo) {
                case typeSyze.BYTES: return bytes;
                case typeSyze.BITS : return (bytes * 8);
                case typeSyze.KB   : return (bytes / 1024);
                case typeSyze.MB   : return (bytes / 1048576);
                case typeSyze.GB   : return (bytes / 1073741824);
            }
            return bytes;
        }

        /// <summary>
        /// Two uppercase digits per byte, so {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string ToHex(byte[] bytes) {
            StringBuilder builder = new StringBuilder(bytes.Length);

            for (int i = 0; i < bytes.Length; i++) {
                builder.Append(bytes[i].ToString("X2"));
            }

            return builder.ToString();
        }

        /// <summary>
        /// For a CmsSigner, this is the first child Cms flagged as a time stamp. For an
        /// XAdESSigner, it is its ts field. For other signers, or when none is found, the result is
        /// null.
        /// </summary>
        public static Cms getSelloTiempo(ICmsSigner signer) {
            if (signer == null) return null;

            if (signer is CmsSigner) {
                CmsSigner cmsSigner = (CmsSigner)signer;
                foreach (Cms c in cmsSigner.cmsChilds) {
                    if (c.isTs) return c;
                }
            }

            if (signer is XAdESSigner) {
                return ((XAdESSigner)signer).ts;
            }

            return null;
        }

        /// <summary>
        /// Compares the file names only. A path with a directory separator is reduced to its last segment. A name
        /// equal to the signature name with its extension removed always matches.
        /// </summary>
        public static bool checkFileCoincidence(string nameSign, string nameFile, bool tryStrict)
        {

            string nombre_f;
            if (nameSign.IndexOf(System.IO.Path.DirectorySeparatorChar) == -1) nombre_f = nameSign;
            else nombre_f = new System.IO.FileInfo(nameSign).Name;

            string nombre_m;
            if (nameFile.IndexOf(System.IO.Path.DirectorySeparatorChar) == -1) nombre_m = nameFile;
            else nombre_m = new System.IO.FileInfo(nameFile).Name;


            // Example: signature "doc.pdf.p7s" against file "doc.pdf" drops ".p7s" and matches.
            // Comparisons are case-sensitive.
            string nombre_f2 = chopExtension(nombre_f);
            if (nombre_m.Equals(nombre_f2) && !nombre_f2.Equals(nombre_f)) //si quitando la extensión queda igual
            {
                //caso documento.pdf vs documento, habrá que recortar la extension y listo.
                return true;
            }

            // The looser rules apply only when tryStrict is false. Equal stems with different full
            // names match, unless the data file's extension is in
            // SpecialExtensions.signExtensionsWOPDF.
            if (!tryStrict)
            {
                string nombre_m2 = chopExtension(nombre_m);

                //Documento.docx vs Documento new.docx
                //documento.docx.md5 vs documento.docx
                List<string> signExtensions = NortaRio.SpecialExtensions.signExtensionsWOPDF;
                if (nombre_m2.Equals(nombre_f2) && !nombre_f.Equals(nombre_m) && !signExtensions.Contains(getExtension(nombre_m)))
                {
                    return true;
                }

                // When one stem starts with the other, only the next character decides the result.
                // "informe_firmado" against "informe" matches on '_', while "informes" returns
                // false at once.
                if (nombre_f2.Length > nombre_m2.Length && nombre_f2.Substring(0, nombre_m2.Length).Equals(nombre_m2))
                {
                    if (new List<char>(){' ','_','.','-'}.Contains(nombre_f2[nombre_m2.Length]))
                            return true;
                    else 
                        return false;
                }
                if (nombre_m2.Length > nombre_f2.Length && nombre_m2.Substring(0, nombre_f2.Length).Equals(nombre_f2))
                {
                    if (new List<char>() { ' ', '_', '.', '-' }.Contains(nombre_m2[nombre_f2.Length]))
                        return true;
                    else
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Greedy matching removes only the last extension. "a.b.c" gives "a.b", ".bashrc" gives an
        /// empty string, and "noext" or "file." comes back unchanged.
        /// </summary>
        private static string chopExtension(string file) {
            Regex r = new Regex("^(.*)[.][^.]+$", RegexOptions.Compiled);
            Match m = r.Match(file);
            if (m.Success) {
                return m.Groups[1].ToString();
            }
            return file;
        }

        private static string getExtension(string file) {
            Regex r = new Regex("^.*[.]([^.]+)$", RegexOptions.Compiled);
            Match m = r.Match(file);
            // This regex always has two groups, and an unmatched group's text is empty, so a name
            // without an extension yields the empty string.
            if (m.Groups.Count >= 2) {
                return m.Groups[1].ToString();
            }
            return "";
        }

    }
}
