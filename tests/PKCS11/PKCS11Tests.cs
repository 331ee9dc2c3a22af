/*
 * Runs the PKCS#11 layer against a SoftHSM2 token that the SoftHsmToken fixture builds once for
 * the whole test class. The tests cover certificate listing, signing in process and through a
 * server process, and PIN prompts, including wrong, cancelled and locked PINs. They also cover
 * card ids and loading a library twice. Each test builds its control through Control, whose PIN
 * delegate records every status it sees in asked, so a test can assert the exact prompt sequence.
 * The in-process tests release their modules with resetModules in finally, so the next test can
 * initialize the library again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using Xunit;

namespace Security.Tests.PKCS11
{
    /// <summary>
    /// A SoftHSM2 token in a temporary folder (SOFTHSM2_CONF), holding an RSA key and its
    /// certificate under the id 01, made with softhsm2-util, openssl and pkcs11-tool.
    /// </summary>
    public class SoftHsmToken : IDisposable
    {
        /// <summary>
        /// Must match the PIN used by the setup script.
        /// </summary>
        public const string Pin = "1234";
        /// <summary>
        /// dir is the token folder and the working directory of Run. lib is the module path, and
        /// serial is the token's serial as softhsm2-util shows it.
        /// </summary>
        public readonly string dir, lib, serial;
        public readonly byte[] cert;

        public SoftHsmToken()
        {
            // Tries the direct path first, then a softhsm folder under each /usr/lib subfolder.
            // First throws when no path exists, so the fixture fails early.
            lib = new[] { "/usr/lib/softhsm/libsofthsm2.so" }
                .Concat(Directory.GetDirectories("/usr/lib").Select(d => Path.Combine(d, "softhsm/libsofthsm2.so")))
                .First(File.Exists);
            dir = Path.Combine(Path.GetTempPath(), "p11test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "tokens"));
            File.WriteAllText(Path.Combine(dir, "softhsm2.conf"), "directories.tokendir = " + dir + "/tokens\nobjectstore.backend = file\n");
            // The variable is set for the whole process, so both the tools started by Run and the
            // library the tests load use this folder's tokens.
            Environment.SetEnvironmentVariable("SOFTHSM2_CONF", Path.Combine(dir, "softhsm2.conf"));
            // The steps are chained with &&, so the first failing tool stops the rest and Run
            // fails with its output. The key and the certificate share id 01, so they pair on the
            // token.
            Run("softhsm2-util --init-token --free --label misato --pin 1234 --so-pin 123456"
                + " && openssl req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=Token -days 2"
                + " && openssl x509 -in cert.pem -outform der -out cert.der"
                + " && softhsm2-util --import key.pem --token misato --label firma --id 01 --pin 1234"
                + " && pkcs11-tool --module " + lib + " --token-label misato --login --pin 1234 --write-object cert.der --type cert --id 01 --label firma");
            cert = File.ReadAllBytes(Path.Combine(dir, "cert.der"));
            // Takes the first non-blank value from the Serial number lines of the slot listing.
            serial = Run("softhsm2-util --show-slots").Split('\n').Where(l => l.Contains("Serial number:"))
                .Select(l => l.Split(':')[1].Trim()).First(s => s != "");
        }

        public string Run(string script)
        {
            // The script goes inside double quotes for bash -c, so it must not contain any double
            // quotes itself.
            ProcessStartInfo psi = new ProcessStartInfo("bash", "-c \"" + script + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir };
            Process p = Process.Start(psi);
            // Both output streams are kept in the result, and they become the assertion message on
            // a non-zero exit.
            string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, output);
            return output;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }
    }

    public class PKCS11Tests : IClassFixture<SoftHsmToken>
    {
        readonly SoftHsmToken token;
        /// <summary>
        /// xUnit builds a new test class instance for each test, so each test starts with an empty
        /// list, filled by its control's PIN delegate.
        /// </summary>
        readonly List<PKCS11Operations.PinStatus> asked = new List<PKCS11Operations.PinStatus>();

        public PKCS11Tests(SoftHsmToken token)
        {
            this.token = token;
        }

        // The control with the token's library configured and a PIN delegate that answers the given PINs in turn.
        PKCS11Control Control(bool remote, string lib, params string[] pins)
        {
            PKCS11Control control = new PKCS11Control(remote);
            control.LoadConfigModules(new List<PKCS11Library> { new PKCS11Library { Nombre = "SoftHSM", Ruta = lib } });
            Queue<string> answers = new Queue<string>(pins);
            // Only REQUEST_PIN gets an answer from the queue; other statuses, and any request once
            // the queue is empty, get null. With 0000 then the right PIN, the prompts run
            // REQUEST_PIN, BAD_PIN, REQUEST_PIN.
            control.operations.SetPinDelegate((t, op, status) => {
                if (!Ours(t)) { return null; }
                asked.Add(status);
                return status == PKCS11Operations.PinStatus.REQUEST_PIN && answers.Count > 0 ? answers.Dequeue() : null;
            });
            return control;
        }

        // SoftHSM2 also shows an empty token in a free slot: only this token's PIN is given.
        bool Ours(PKCS11Module.RefToken t)
        {
            // The serial bytes are decoded as ASCII and trimmed before they are compared with the
            // fixture's serial.
            return Encoding.ASCII.GetString(t.idCard.serial).Trim() == token.serial;
        }

        void ListAndSign(PKCS11Control control)
        {
            CertWithKeyCollection certs = control.operations.getAllCertificates(true);
            Assert.Single(certs);
            // The listed certificate must match the DER file written by openssl byte for byte.
            Assert.Equal(token.cert, certs[0].BC.GetEncoded());
            Assert.Equal(CertWithKey.certType.PKCS11, certs[0].Type);
            Assert.Equal("SoftHSM", control.operations.getModuleTitle(certs[0].Token.idModule));

            byte[] hash = DigestUtilities.CalculateDigest("SHA-256", Encoding.ASCII.GetBytes("datos"));
            // DoPKCS1 takes a DER DigestInfo wrapped around the hash, so its raw result is a
            // SHA256withRSA signature over datos. The signature is checked here with the
            // certificate's public key.
            byte[] digestInfo = new DigestInfo(new AlgorithmIdentifier(NistObjectIdentifiers.IdSha256), hash).GetEncoded();
            signingOperationResult r = control.operations.DoPKCS1(certs[0].Token, certs[0].BC, digestInfo);
            Assert.Equal(signingOperationResult.enumResult.OK, r.result);
            Org.BouncyCastle.Crypto.ISigner verifier = SignerUtilities.GetSigner("SHA256withRSA");
            verifier.Init(false, certs[0].BC.GetPublicKey());
            verifier.BlockUpdate(Encoding.ASCII.GetBytes("datos"), 0, 5);
            Assert.True(verifier.VerifySignature((byte[])r.data));
        }

        [Fact]
        public void ListsAndSignsInProcess()
        {
            PKCS11Control control = Control(false, token.lib, SoftHsmToken.Pin);
            try
            {
                ListAndSign(control);
                // There is one prompt for listing and signing together, so the PIN given while
                // listing also serves the signature.
                Assert.Equal(new[] { PKCS11Operations.PinStatus.REQUEST_PIN }, asked.ToArray());
            }
            finally
            {
                control.resetModules();
            }
        }

        [Fact]
        public void ListsAndSignsThroughTheServerProcess()
        {
            PKCS11Control control = Control(true, token.lib, SoftHsmToken.Pin);
            // The remote control must report up at once, and down after CloseClient.
            Assert.True(control.operations.isUp());
            try
            {
                ListAndSign(control);
            }
            finally
            {
                control.operations.CloseClient();
            }
            Assert.False(control.operations.isUp());
        }

        [Fact]
        public void WrongPinIsReportedAndAskedAgain()
        {
            PKCS11Control control = Control(false, token.lib, "0000", SoftHsmToken.Pin);
            try
            {
                Assert.Single(control.operations.getAllCertificates(true));
                Assert.Equal(new[] { PKCS11Operations.PinStatus.REQUEST_PIN, PKCS11Operations.PinStatus.BAD_PIN,
                    PKCS11Operations.PinStatus.REQUEST_PIN }, asked.ToArray());
                // the good PIN stays cached: a second listing needs no PIN
                Assert.Single(control.operations.getAllCertificates(true));
                Assert.Equal(3, asked.Count);
            }
            finally
            {
                control.resetModules();
            }
        }

        [Fact]
        public void PinDialogGivesTheTypedPin()
        {
            // The dialog is shown modeless and driven through its controls, so no user input is
            // needed. Clicking the accept button must set DialogResult to OK and copy the text
            // into pin.
            using (FormPinRequest form = new FormPinRequest(new Language()) { nameModule = "SoftHSM" })
            {
                form.Show();
                Assert.EndsWith(" SoftHSM", form.Controls.OfType<Label>().First().Text);
                form.Controls.OfType<TextBox>().Single().Text = SoftHsmToken.Pin;
                ((Button)form.AcceptButton).PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal(SoftHsmToken.Pin, form.pin);
            }
        }

        [Fact]
        public void CancellingThePinListsNothing()
        {
            PKCS11Control control = Control(false, token.lib);
            try
            {
                // No PINs are queued, so the single request gets null and nothing is listed.
                Assert.Empty(control.operations.getAllCertificates(true));
                Assert.Equal(new[] { PKCS11Operations.PinStatus.REQUEST_PIN }, asked.ToArray());
            }
            finally
            {
                control.resetModules();
            }
        }

        // SoftHSM2 has no PIN retry counter, so a small PKCS#11 library stands for a card whose PIN
        // is blocked: it hands every call on to SoftHSM2 and answers the user's C_Login with
        // CKR_PIN_LOCKED (the only login it sees).
        const string LockedCard = @"#include <dlfcn.h>
#include <stdlib.h>
typedef unsigned long RV;
typedef struct { unsigned char major, minor; void *f[68]; } List;
static List list;
static RV login(unsigned long s, unsigned long user, void *pin, unsigned long len) { return 0xA4; }
RV C_GetFunctionList(List **out) {
  List *real;
  ((RV (*)(List **))dlsym(dlopen(getenv(""LOCKED_CARD_LIB""), RTLD_NOW), ""C_GetFunctionList""))(&real);
  list = *real;
  list.f[18] = (void *)login;
  *out = &list;
  return 0;
}
";

        [Fact]
        public void LockedTokenIsReported()
        {
            File.WriteAllText(Path.Combine(token.dir, "locked.c"), LockedCard);
            token.Run("cc -shared -fPIC -o locked.so locked.c -ldl");
            // The wrapper reads LOCKED_CARD_LIB when its C_GetFunctionList runs, so the variable
            // must be set before the control loads locked.so.
            Environment.SetEnvironmentVariable("LOCKED_CARD_LIB", token.lib);
            PKCS11Control control = Control(false, Path.Combine(token.dir, "locked.so"), SoftHsmToken.Pin);
            try
            {
                Assert.Empty(control.operations.getAllCertificates(true));
                // The PIN is asked for once, the wrapped login then reports the lock, and the
                // listing yields nothing.
                Assert.Equal(new[] { PKCS11Operations.PinStatus.REQUEST_PIN, PKCS11Operations.PinStatus.PIN_LOCKED }, asked.ToArray());
            }
            finally
            {
                control.resetModules();
            }
        }

        [Fact]
        public void CardIdIsSha1OfRawManufacturerAndSerial()
        {
            PKCS11Control control = Control(false, token.lib);
            try
            {
                PKCS11Module.RefToken card = control.operations.getAllTokens().Single(Ours);
                // The id is SHA-1 over length-prefixed fields: length 32 as four BitConverter
                // bytes, the manufacturer space-padded to 32, then length 16 and the serial padded
                // to 16. BitConverter uses host byte order, so on a little-endian host 32 is
                // written as 20 00 00 00.
                byte[] summary = BitConverter.GetBytes(32).Concat(Encoding.ASCII.GetBytes("SoftHSM project".PadRight(32)))
                    .Concat(BitConverter.GetBytes(16)).Concat(Encoding.ASCII.GetBytes(token.serial.PadRight(16))).ToArray();
                Assert.Equal(DigestUtilities.CalculateDigest("SHA-1", summary), card.idCard.id);
            }
            finally
            {
                control.resetModules();
            }
        }

        [Fact]
        public void LibraryInitializedTwiceLoadsOnlyWhenAllowed()
        {
            PKCS11Control first = Control(false, token.lib);
            PKCS11Control second = new PKCS11Control();
            try
            {
                // first has already initialized the library, so a second load is refused with -1
                // while the flag is off.
                Assert.Equal(-1, second.operations.LoadModule("again", token.lib, 1));
                // The flag is static and shared by every control, which is why it is reset in
                // finally.
                PKCS11Module.allowAlreadyInitializatedUse = true;
                Assert.NotEqual(-1, second.operations.LoadModule("again", token.lib, 1));
            }
            finally
            {
                PKCS11Module.allowAlreadyInitializatedUse = false;
                second.resetModules();
                first.resetModules();
            }
        }
    }
}
