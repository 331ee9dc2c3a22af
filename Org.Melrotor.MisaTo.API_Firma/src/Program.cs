/*
 * Runs a single signing test. The user picks a certificate through StoreManager, and a CMS
 * signature is computed over a fixed UTF-8 text with that certificate. The encoded result is then
 * written to a file, and the process exits.
 */
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using Org.Melrotor.MisaTo.NortaRio;
using System;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.API_Firma
{
    /// <summary>
    /// Main program to execute signature
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] argv)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ThreadHelper th = new ThreadHelper();
            PKCS11Control mgr_p11 = null;
            StoreManager aux_mgr = new StoreManager(mgr_p11);
            // selCert is called with two null arguments and true. Any result other than
            // SelResult.OK shows a message and ends Main before anything is signed.
            int selcertR=(int)aux_mgr.selCert(null, null, true);
            if (selcertR != (int)StoreManager.SelResult.OK) {
                MessageBox.Show("Problema con certificado");
                return;
            }
            ContentInfo content = new ContentInfo(Encoding.UTF8.GetBytes("Datos de prueba"));
            // detached is false, so the test text is embedded in the encoded CMS. ComputeSignature
            // with silent set to true asks not to show a prompt while opening the key.
            SignedCms signedCms = new SignedCms(SubjectIdentifierType.NoSignature, content, false);
            CmsSigner cmsSigner = new CmsSigner(aux_mgr.mgr.GetCertificateMS());
            signedCms.ComputeSignature(cmsSigner, true);
            var resultcms = signedCms.Encode();
            // FileMode.Create replaces any existing file at the fixed output path. The stream is
            // closed explicitly before Environment.Exit ends the process with code 0.
            FileStream fs = new FileStream("C:\\testSalida\\outcmsdsa.p7b",FileMode.Create, FileAccess.Write);
            fs.Write(resultcms, 0, resultcms.Length);
            fs.Close();
            Environment.Exit(0);
        }

    }
}
