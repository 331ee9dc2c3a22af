/*
 * Lists the file extensions treated as signature files and exposes them as lists or file-dialog
 * patterns. Each getter builds a new result from the private list on every call, so changing a
 * returned list does not affect later calls.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Org.Melrotor.MisaTo.NortaRio {
    public static class SpecialExtensions {
        private static List<string> signExtensionsPrivate = new List<string>(){"p7b", "p7s", "p7m", "p7", "sig",
                                                                        "sign", "signature", "pkcs7", "tsr",
                                                                        "ts", "dfg", "csig","firm", "xml", "xsig","xades"};

        /// <summary>
        /// Returns a copy of the list without any "pdf" entry.
        /// </summary>
        public static List<string> signExtensionsWOPDF {
            get {
                List<string> ret = new List<string>();
                foreach (string ext in signExtensionsPrivate) {
                    if (!ext.Equals("pdf")) {
                        ret.Add(ext);
                    }
                }
                return ret;
            }
            set { }
        }

        /// <summary>
        /// Produces patterns such as "*.p7b;*.p7s;", with every entry including the last followed
        /// by a semicolon.
        /// </summary>
        public static string signFilterExtensions {
            get {
                StringBuilder sb = new StringBuilder();
                foreach (string ext in signExtensionsPrivate) {
                    sb.Append("*.");
                    sb.Append(ext);
                    sb.Append(";");
                }
                return sb.ToString();
            }
            set { }
        }

        public static string signFilterExtensionsWOPDF {
            get {
                StringBuilder sb = new StringBuilder();
                foreach (string ext in signExtensionsPrivate) {
                    if (!ext.Equals("pdf")) {
                        sb.Append("*.");
                        sb.Append(ext);
                        sb.Append(";");
                    }
                }
                return sb.ToString();
            }
            set { }
        }
    }
}
