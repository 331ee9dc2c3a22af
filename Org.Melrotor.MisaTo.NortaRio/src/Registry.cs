/*
 * Opens a Windows registry key from a backslash-separated path such as HKCU\Software\X. The first
 * segment, compared case-insensitively, picks the hive by abbreviation, and each following segment
 * is opened with OpenSubKey in turn. The result is null if the hive abbreviation is unknown or any
 * segment is missing.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.Melrotor.MisaTo.NortaRio;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Utilities;



namespace Org.Melrotor.MisaTo.NortaRio {
    public class Registry {

        /**
         * Lee la ruta del registro , por ejemplo:
         * HKLM\Software\Fedaration
         */
        public static Microsoft.Win32.RegistryKey getRegistryPath(string path) {
            Microsoft.Win32.RegistryKey r = null;
            string part = getFirstPart(path).ToUpperInvariant();
            if (part == null || part == "") {
                throw new ArgumentException();
            } else if ("HKLM".Equals(part)) {
                r = Microsoft.Win32.Registry.LocalMachine;
            } else if ("HKCR".Equals(part)) {
                r = Microsoft.Win32.Registry.ClassesRoot;
            } else if ("HKCU".Equals(part)) {
                r = Microsoft.Win32.Registry.CurrentUser;
            } else if ("HKCC".Equals(part)) {
                r = Microsoft.Win32.Registry.CurrentConfig;
            } else if ("HKU".Equals(part)) {
                r = Microsoft.Win32.Registry.Users;
            } else if ("HKDD".Equals(part)) {
                r = Microsoft.Win32.Registry.DynData;
            }
            // An unknown abbreviation leaves r null, so the lookup stops here.
            if (r == null) {
                return null;
            }
            return recursiveRegistry(getNextPart(path), r);
        }

        /// <summary>
        /// Opens the first segment under r and recurses on the rest. Any missing level makes the
        /// whole lookup return null.
        /// </summary>
        private static Microsoft.Win32.RegistryKey recursiveRegistry(string path, Microsoft.Win32.RegistryKey r) {
            Microsoft.Win32.RegistryKey aux;
            string part = getFirstPart(path);
            aux = r.OpenSubKey(part);
            if (aux == null) {
                return null;
            }
            string next = getNextPart(path);
            if (next != null && next != "") {
                aux = recursiveRegistry(next, aux);
            }
            return aux;
        }

        /// <summary>
        /// For HKCU\Software\X this returns HKCU, and getNextPart returns Software\X.
        /// </summary>
        private static string getFirstPart(string path) {
            int pos;
            pos = path.IndexOf('\\'); //Barra invertida
            if (pos == -1) {
                return path;
            }
            return path.Substring(0, pos);
        }

        /// <summary>
        /// Returns an empty string when there is no backslash or the backslash is the last char,
        /// which ends the recursion.
        /// </summary>
        private static string getNextPart(string path) {
            int pos;
            pos = path.IndexOf('\\'); //Barra invertida
            if (pos == -1 || pos + 1 >= path.Length) {
                return "";
            }
            return path.Substring(pos + 1);
        }
    }
}
