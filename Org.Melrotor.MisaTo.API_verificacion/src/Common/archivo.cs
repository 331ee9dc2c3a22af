/*
 * Decides whether a signature file name and a data file name refer to the same document. Directory
 * parts are dropped first. A strict match needs the signature name minus its last extension to
 * equal the data file name. The non-strict mode also accepts equal base names, and base names
 * where one extends the other after a separator.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Org.Melrotor.MisaTo.NortaRio;
using System.Text.RegularExpressions;

namespace Org.Melrotor.MisaTo.API_verificacion.Common
{
    class archivo
    {
        static public bool checkFileCoincidence(String nameSign, String nameFile, bool tryStrict)
        {
            String fname1 = (nameSign.IndexOf(Path.DirectorySeparatorChar) == -1) ? nameSign : (new FileInfo(nameSign).Name);
            String fname2 = (nameFile.IndexOf(Path.DirectorySeparatorChar) == -1) ? nameFile : (new FileInfo(nameFile).Name);

            String name1 = chopExtension(fname1);

            // Example: "doc.pdf.p7s" loses ".p7s" to become "doc.pdf", which equals the data name
            // "doc.pdf".
            if (fname2.Equals(name1) && !name1.Equals(fname1))
            {
                return true;
            }

            if (!tryStrict)
            {
                String name2 = chopExtension(fname2);
                List<String> signExtensions = SpecialExtensions.signExtensionsWOPDF;
                // Equal base names count only when the full names differ and the data file's
                // extension is not in signExtensionsWOPDF.
                if (name2.Equals(name1) && !fname1.Equals(fname2) && !(signExtensions.Contains(getExtension(fname2))))
                {
                    return true;
                }
                else if ((name1.Length > name2.Length) && name1.Substring(0, name2.Length).Equals(name2))
                {
                    List<char> separators = new List<char>() { ' ', '_', '.', '-' };
                    // A longer name without a separator, such as "document" against "doc", is
                    // rejected here without trying the following branch.
                    if (separators.Contains(name1[name2.Length]))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                else if ((name2.Length > name1.Length) && name2.Substring(0, name1.Length).Equals(name1))
                {
                    List<char> separators = new List<char>() { ' ', '_', '.', '-' };
                    if (separators.Contains(name2[name1.Length]))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                
            }
            return false;
        }
        private static String chopExtension(String file)
        {
            // The greedy group keeps everything before the last dot: "a.b.c" gives "a.b".
            Regex regex = new Regex("^(.*)[.][^.]+$", RegexOptions.Compiled);
            Match m = regex.Match(file);
            if (m.Groups.Count >= 2)
            {
                return m.Groups[1].ToString();
            }
            else
            {
                return file;
            }
        }
        private static String getExtension(String file)
        {
            // Captures the text after the last dot: "a.b.c" gives "c".
            Regex regex = new Regex("^.*[.]([^.]+)$", RegexOptions.Compiled);
            Match m = regex.Match(file);
            if (m.Groups.Count >= 2)
            {
                return m.Groups[1].ToString();
            }
            else
            {
                return "";
            }
        }
    }
}
