/*
 * Helpers for file names: a case-insensitive .pdf extension check and a filter that makes a string
 * usable as a file name.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Security.Permissions;

namespace Org.Melrotor.MisaTo.API_Firma
{
    public static class Utils
    {
        /// <summary>
        /// Decides by extension only; a null path gives false.
        /// </summary>
        public static bool isPdfFile(string path, bool checkFileContent)
        {
            if (path != null && path.ToLower().EndsWith(".pdf"))
            {
                return true;
            }
            return false;
        }

        public static string makeValidName(string name)
        {
            StringBuilder sb = new StringBuilder();
            // Spaces and dots become underscores and the characters \ / : * ? " < > | are dropped,
            // so "my file.v1?.pdf" gives "my_file_v1_pdf"; a null name throws.
            for (int i = 0; i < name.Length; i++)
            {
                if (" .".Contains(name[i].ToString()))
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
    }
}
