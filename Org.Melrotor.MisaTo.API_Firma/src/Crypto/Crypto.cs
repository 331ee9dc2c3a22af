/*
 * Selects a signing certificate, checks its chain status, and computes the digest of the data to
 * sign. GetDigestFromData hashes in-memory data in one update, or reads a stream in chunks and
 * copies each chunk to optional output streams. StoreManager.selCert finds the certificate, either
 * by matching stored preloadInfo or through a selection dialog over the user's personal store and
 * PKCS#11 tokens. It then builds the chain and, only when a form is given, fetches revocation
 * data. The worker routines run through ThreadHelper and report back only through StoreManager
 * fields, so selCert reads returnData after each run. CheckChainFlags and checkCert both need the
 * mgr that selection sets up.
 */
using Org.Melrotor.MisaTo.API_Firma.Crypto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using System.Security.Cryptography.Xml;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.API_Firma.Crypto
{
    /// <summary>
    /// Static helpers for signing: digest computation and a check of chain flags against the
    /// signature configuration's cancel rules.
    /// </summary>
    public static class SignatureEngine
    {
        /// <summary>
        /// Chunk size in bytes for streamed digests (640 KiB). One buffer of this size is allocated
        /// per streamed digest call.
        /// </summary>
        internal const int MAX_BUFFER = 655360;
        

        /////////////////////////////////////////////
        /////////////////////////////////////////////
        /////     DIGESTS
        /////////////////////////////////////////////
        /////////////////////////////////////////////

        internal static Digest GetDigestFromData(SignConfig sign, DataToSign data, DigestAlgorithm alg)
        {
            // In-memory data is hashed in a single update. Streamed data goes through the chunked
            // overload, which also copies the bytes to "outfile" and "outfile2" when they are
            // available.
            if (!data.IsStream())
            {
                Digest digest = new Digest(alg);
                digest.updateBlock(data.GetData());
                return digest;
            }
            else
            {
                Stream divertedInterceptor = data.OpenStream();
                List<Stream> divertedOuts = new List<Stream>();
                IOStreams ioss = data.outStreams;
                if (ioss.Exists("outfile"))
                {
                    // FileMode.Create truncates an existing file, so "outfile" holds only the
                    // bytes read in this call.
                    divertedOuts.Add(ioss.Open("outfile", FileMode.Create));
                }
                // "outfile2" is only joined when it is already open; its existing stream is reused
                // rather than opened here.
                if (ioss.isOpen("outfile2"))
                {
                    divertedOuts.Add(ioss.GetStream("outfile2"));
                }
                return GetDigestFromData(sign, divertedInterceptor, divertedOuts, alg);
            }
        }
        /// <summary>
        /// Reads inStream until Read returns 0 or less, hashing exactly the bytes read and writing
        /// the same bytes to every output stream in list order. A null or empty list means hash
        /// only. The input stream is closed through tryClose at the end, but the output streams are
        /// left open for the caller.
        /// </summary>
        internal static Digest GetDigestFromData(SignConfig sign, Stream inStream, List<Stream> outStreams, DigestAlgorithm alg)
        {
            byte[] buffer = new byte[MAX_BUFFER];
            int read = 0;
            Digest digest = new Digest(alg);
            digest.updateBlock(null, 0, 0);
            while (true)
            {
                read = inStream.Read(buffer, 0, buffer.Length);
                // For example, if each Read fills the buffer, a 1,000,000-byte stream arrives as
                // 655,360 bytes, then 344,640 bytes, then 0, which ends the loop.
                if (read <= 0) break;
                digest.updateBlock(buffer, 0, read);
                if (outStreams != null)
                {
                    if (outStreams.Count > 0)
                    {
                        foreach (Stream outStream in outStreams)
                        {
                            // Only the count actually read is written, so each output gets an
                            // exact copy of the input, not trailing bytes from an earlier chunk.
                            outStream.Write(buffer, 0, read);
                        }
                    }
                }
            }
            NortaRio.Utils.tryClose(inStream);
            return digest;

        }

        /////////////////////////////////////////////
        /////////////////////////////////////////////
        /////     SIGNING
        /////////////////////////////////////////////
        /////////////////////////////////////////////


        internal static void CheckChainFlags(SignConfig sign, bool withRevocationCheck)
        {
            // Same check without requesting a complete chain for the revocation fetch.
            CheckChainFlags(sign, withRevocationCheck, false);
        }
        /// <summary>
        /// Optionally refreshes revocation data first, then reads mgr.chainFlagsOnNow and throws
        /// SignException for the first rule that applies. The rules are checked in order: missing
        /// revocation, time validity, revocation, purpose. It returns normally when no enabled rule
        /// matches. certConfig.mgr must already hold a selected certificate.
        /// </summary>
        internal static void CheckChainFlags(SignConfig sign, bool withRevocationCheck, bool completeChain)
        {
            if (withRevocationCheck)
            {
                try
                {
                    // Any exception from the fetch is swallowed. Everything below depends only on
                    // the flags the manager holds afterwards.
                    sign.certConfig.mgr.GetRevocation4Chain(false, completeChain);
                }
                catch { }
            }
            EnumFlags<ManageCert._ChainFlagsEnum> chainFlagsOnNowFlags = sign.certConfig.mgr.chainFlagsOnNow;
            // Non-short-circuit OR over four flags: a temporary or permanent revocation failure,
            // for the selected certificate or for any other chain certificate, cancels when
            // cancelIfNoRevocation is set.
            if (sign.certConfig.cancelIfNoRevocation && (chainFlagsOnNowFlags.checkFlag(ManageCert._ChainFlagsEnum.CERT_PERM_FAIL) | chainFlagsOnNowFlags.checkFlag(ManageCert._ChainFlagsEnum.CERT_TEMP_FAIL) | chainFlagsOnNowFlags.checkFlag(ManageCert._ChainFlagsEnum.OTHER_TEMP_FAIL) | chainFlagsOnNowFlags.checkFlag(ManageCert._ChainFlagsEnum.OTHER_PERM_FAIL)))
            {
                throw new SignException(Lang.getString("Can't obtaing revocation values or references for the signature."));
            }
            // One setting covers three cases: the certificate is expired, it is not yet valid, or
            // another certificate in the chain fails its time check.
            if (sign.certConfig.cancelIfCertExpired)
            {
                if (chainFlagsOnNowFlags.checkFlag(ManageCert._ChainFlagsEnum.CERT_EXPIRED))
                {
                    throw new SignException(Lang.getString("Selected cert is expired."));
                }
                if (chainFlagsOnNowFlags.checkFlag(ManageCert._ChainFlagsEnum.CERT_NOT_YET_VALID))
                {
                    throw new SignException(Lang.getString("Selected certificate has not yet entered into its validity interval. "));
                }
                if (chainFlagsOnNowFlags.checkFlag(ManageCert._ChainFlagsEnum.NOT_TIME_VALID))
                {
                    throw new SignException(Lang.getString("Some cert on chain does not fulfil time requirements."));
                }
            }
            // Revocation of the selected certificate and revocation of another chain certificate
            // produce the same message.
            if (sign.certConfig.cancelIfCertRevoked)
            {
                if (chainFlagsOnNowFlags.checkFlag(ManageCert._ChainFlagsEnum.CERT_REVOKED))
                {
                    throw new SignException(Lang.getString("Selected cert is revoked."));
                }
                if (chainFlagsOnNowFlags.checkFlag(ManageCert._ChainFlagsEnum.OTHER_REVOKED))
                {
                    throw new SignException(Lang.getString("Selected cert is revoked."));
                }
            }
            if (sign.certConfig.cancelIfBadPurpose && chainFlagsOnNowFlags.checkFlag(ManageCert._ChainFlagsEnum.CERT_PURPOSE_INVALID))
            {
                throw new SignException(Lang.getString("Selected cert has not digital signature purpose."));
            }
        }
    }

    /// <summary>
    /// Exception whose Message is the public msg field rather than the base message. A later change
    /// to msg shows up in Message. Constructors without a fail reason leave FailT at the enum's
    /// default value.
    /// </summary>
    public class SignException : Exception
    {
        public string msg;
        private ResultDetailed.FailReason failT;
        public override string Message
        {
            get
            {
                return msg;
            }
        }
        public ResultDetailed.FailReason FailT
        {
            get { return failT; }
        }

        public SignException()
        {
            // Empty string, so Message is never null for this constructor.
            msg = "";
        }
        public SignException(string msg)
        {
            this.msg = msg;
        }
        public SignException(string msg, ResultDetailed.FailReason FailT)
        {
            this.msg = msg;
            this.failT = FailT;
        }

    }

    /// <summary>
    /// Finds and checks the signing certificate. Fields are shared between selCert and the worker
    /// routines it runs through ThreadHelper, which take no arguments and return nothing. mgr stays
    /// null until a selection completes.
    /// </summary>
    public class StoreManager
    {
        // Constants used to determine parameters for certificate display.
        const bool acceptPublicCertificate = false;
        const int NOT_TIME_VALID = 0x00000002;
        const int SELF_SIGNED = 0x00000004;
        const int UNTRUSTED_ROOT = 0x00000008;
        const int PARTIAL_CHAIN = 0x00000010;
        const int NOT_SIGNATURE_VALID = 0x00000020;
        const int UNKNOWN_STATUS = 0x00000040;
        const int REVOKED_STATUS = 0x00000080;
        const int OFFLINE_REVOCATION = 0x00000100;

        /// <summary>
        /// Receives messages from caught exceptions and selection failures; created without a
        /// target here.
        /// </summary>
        public LogReg LogReg = new LogReg(null);
        public int resultCheck = 0;

        /// <summary>
        /// Replaced on every successful selCert; checkCert reads its chainFlagsOnNow.
        /// </summary>
        public ManageCert mgr;
        private X509Certificate2Collection selCol;
        /// <summary>
        /// Filled by getCerts4Choose and offered in the selection dialog; also used to map the
        /// chosen certificate back to its key holder.
        /// </summary>
        private CertWithKeyCollection certs4Collection;
        /// <summary>
        /// Output of preloadCertBack, read by selCert after the run.
        /// </summary>
        private CertWithKey certPreselected;
        /// <summary>
        /// Result code set by the worker routines and inspected by selCert right after each
        /// ThreadHelper run.
        /// </summary>
        private SelResult returnData = SelResult.OK;
        /// <summary>
        /// Assigned by selCert before preloadCertBack runs, since the worker reads it from here.
        /// </summary>
        private preloadInfo info;
        
        /// <summary>
        /// Handed to the PKCS#11 operations as FormReference only while tokens are enumerated.
        /// </summary>
        private Form form4Choose;
        /// <summary>
        /// Read by the chain-building code, so it must be set before that code runs.
        /// </summary>
        private bool onLineCheck;

        public PKCS11Control pkcs11Control = null;
        public GlobalCertStores extraStore = null;

        private StoreManager()
        {
        }

        /// <summary>
        /// The control may be null; the store lookups check for that, and in preloadCertBack any
        /// failure on the token path is swallowed.
        /// </summary>
        public StoreManager(PKCS11Control pkcs11Control)
            : this()
        {
            this.pkcs11Control = pkcs11Control;
        }

        /// <summary>
        /// Collects every personal-store certificate that has a private key, plus the token
        /// certificates, and sets returnData. The result is NoCerts if the store is empty and
        /// nothing usable was found, NoValidCerts if the store had certificates but none qualified,
        /// NoRSACerts if none is RSA, and otherwise OK. Exceptions map to CryptoEXC or EXC.
        /// </summary>
        private void getCerts4Choose()
        {
            try
            {
                X509Store NetStore = new X509Store("MY", StoreLocation.CurrentUser);
                // OpenExistingOnly makes a missing store throw instead of creating it; that ends
                // up as CryptoEXC below.
                NetStore.Open(OpenFlags.OpenExistingOnly);
                X509Certificate2Collection certs = new X509Certificate2Collection();
                // Copied: Mono's store empties its own collection on Close.
                certs.AddRange(NetStore.Certificates);
                NetStore.Close();

                certs4Collection = new CertWithKeyCollection();

                for (int i = 0; i < certs.Count; i++)
                {
                    if (certs[i].HasPrivateKey)
                    {
                        certs4Collection.Add(certs[i]);
                    }
                }
                if (pkcs11Control != null)
                {
                    if (pkcs11Control.operations!=null) 
                    {
                        // FormReference is set only around getAllCertificates. Both it and the
                        // thread that selCert stored are cleared right after.
                        pkcs11Control.operations.FormReference = form4Choose;
                        CertWithKeyCollection pkcs11Certs = null;
                        pkcs11Certs = pkcs11Control.operations.getAllCertificates(true);
                        pkcs11Control.operations.thread = null;
                        pkcs11Control.operations.FormReference = null;
                        if (pkcs11Certs != null && pkcs11Certs.Count > 0)
                        {
                            certs4Collection.AddRange(pkcs11Certs);
                        }
                    }
                }
                if (certs4Collection.Count == 0)
                {
                    // For example, three store certificates without private keys and no token
                    // certificates give NoValidCerts, while an empty store gives NoCerts even if
                    // tokens were queried.
                    if (certs.Count == 0)
                    {
                        returnData = SelResult.NoCerts;
                    }
                    else
                    {
                        returnData = SelResult.NoValidCerts;
                    }
                }
                else
                {
                    // One RSA certificate is enough for OK. Non-RSA certificates stay in the
                    // collection and still appear in the dialog.
                    bool noRSA = true;
                    foreach (CertWithKey auxCert in certs4Collection)
                    {
                        if (NortaRio.CryptoUtils.isRSA(auxCert.BC))
                        {
                            noRSA = false;
                            break;
                        }
                    }
                    if (noRSA)
                    {
                        returnData = SelResult.NoRSACerts;
                    }
                    else
                    {
                        returnData = SelResult.OK;
                    }
                }
                return;
            }
            catch (CryptographicException e)
            {
                LogReg.Log(e.Message);
                returnData = SelResult.CryptoEXC;
            }
            catch (Exception e)
            {
                LogReg.Log(e.Message);
                returnData = SelResult.EXC;
            }
        }


        /// <summary>
        /// Looks up the certificate described by info without any dialog. It matches the personal
        /// store, and optionally tokens, by serial number and subject name, and by hash code and
        /// public key when several match. It sets NoConf if serial, subject or hash is null, NoDisp
        /// if nothing or no exact match is found, and otherwise OK.
        /// </summary>
        private void preloadCertBack()
        {
            string nSerie = info.nSerie;
            string sName = info.sName;
            string hCert = info.hCert;
            string pKeySt = info.pKeySt;

            if (nSerie == null || hCert == null || sName == null)
            {
                returnData = SelResult.NoConf;
            }
            else
            {
                X509Store NetStore = new X509Store("MY", StoreLocation.CurrentUser);
                NetStore.Open(OpenFlags.OpenExistingOnly);

                X509Certificate2Collection certs = NetStore.Certificates;

                X509Certificate2Collection wantCol = null;
                CertWithKeyCollection certWithKeyCollection = null;

                // A non-zero certType means the certificate may come from a token, so token
                // certificates are also searched. Any failure here is swallowed and the lookup
                // continues with the store alone.
                if (info.certType != 0)
                {
                    try
                    {
                        pkcs11Control.operations.FormReference = form4Choose;
                        certWithKeyCollection = pkcs11Control.operations.getAllCertificates(true);
                        pkcs11Control.operations.FormReference = null;
                        pkcs11Control.operations.thread = null;
                        certs.AddRange(certWithKeyCollection.GetMSCollection());
                    }
                    catch { }
                }

                if (certWithKeyCollection == null)
                {
                    certWithKeyCollection = new CertWithKeyCollection();
                }
                // The key-holder collection gets the store certificates too, so getCertWithKey can
                // map store and token matches alike. Extra-store certificates are added only here,
                // not to certs, so Find below does not search them.
                certWithKeyCollection.Add(certs);
                if (extraStore != null && extraStore.extra != null)
                    certWithKeyCollection.Add(extraStore.getAllMsCollection());


                if (nSerie != null && hCert != null && sName != null)
                {

                    // validOnly is false, so expired or otherwise invalid certificates are still
                    // found by serial number and then by subject name.
                    wantCol = certs.Find(X509FindType.FindBySerialNumber, nSerie, acceptPublicCertificate).
                        Find(X509FindType.FindBySubjectDistinguishedName, sName, acceptPublicCertificate);
                    if (wantCol.Count < 1)//signing cert not in the original store, need the selection
                    {
                        LogReg.Log("No previous cert session -1");
                        returnData = SelResult.NoDisp;
                        return;
                    }
                    else if (wantCol.Count > 1)//several posibilities, which one is the original????
                    {
                        //wantCol is compared to check if it has the private key and has been used exactly the sames
                        bool found = false;
                        // The loop does not stop at the first match, so the last entry whose
                        // hash-code string and public key both match decides certPreselected and
                        // found.
                        for (int i = 0; i < wantCol.Count; i++)
                        {
                            // The hash code is compared as a decimal string, the same form
                            // GetValuesFromCertKey stores.
                            if (wantCol[i].GetHashCode().ToString().Equals(hCert) &&
                                wantCol[i].GetPublicKeyString().Equals(pKeySt))
                            {
                                certPreselected = certWithKeyCollection.getCertWithKey(wantCol[i]); 
                                found = certPreselected != null;
                            }
                        }
                        if (!found)
                        {
                            LogReg.Log("No previous cert session -2");
                            returnData = SelResult.NoDisp;
                            return;
                        }
                    }
                    else
                    {
                        // A single match is accepted on serial number and subject alone; hCert and
                        // pKeySt are not compared.
                        certPreselected = certWithKeyCollection.getCertWithKey(wantCol[0]); 
                    }
                }
                returnData = SelResult.OK;
            }
        }

        /// <summary>
        /// Builds the chain of mgr, then fetches revocation data only when the onLineCheck field is
        /// set.
        /// </summary>
        private void buildChainBack()
        {
            mgr.BuildChain();
            if (onLineCheck)
            {
                mgr.GetRevocation4Chain(true);
            }
        }


        /// <summary>
        /// With info, the certificate is taken silently from the stored identity; without it,
        /// certificates are collected and the user picks one in a dialog. Either way a new
        /// ManageCert is built for the choice, its chain is built, and revocation is fetched when
        /// requested with a form. Failures return a SelResult code; exceptions are logged and
        /// mapped to CryptoEXC or EXC.
        /// </summary>
        public SelResult selCert(Form f, preloadInfo info, bool onLineCheck)
        {

            CertWithKey selCert;

            try
            {
                if (info != null)
                {
                    ThreadHelper th = new ThreadHelper();
                    this.info = info;
                    th.RunLockInputEvents(new ThreadHelper.THCodeDel(preloadCertBack));
                    // returnData now holds the preload outcome; anything but OK ends selection
                    // with that code.
                    if (returnData != SelResult.OK)
                    {
                        return returnData;
                    }
                    selCert = certPreselected;
                }
                else //(info==null)
                {
                    this.form4Choose = f;
                    ThreadHelper th = new ThreadHelper();
                    // With token operations present, f is locked and the ThreadHelper is handed to
                    // the operations for the duration of enumeration. getCerts4Choose clears it
                    // again.
                    if (pkcs11Control != null && pkcs11Control.operations != null)
                        th.RunLockForm(f, new ThreadHelper.THCodeDel(
                            delegate
                            {
                                pkcs11Control.operations.thread = th;
                                getCerts4Choose();
                            }
                            ));
                    else
                        th.RunLockInputEvents(new ThreadHelper.THCodeDel(getCerts4Choose));
                    if (returnData != SelResult.OK)
                    {
                        return returnData;
                    }
                    X509Certificate2Collection selectedCol = null;

                    // The dialog is given an owner window only when a form was passed.
                    if (f != null)
                    {
                        IntPtr myIntPtr = IntPtr.Zero;
                        myIntPtr = f.Handle;
                        selectedCol = X509Certificate2UI.SelectFromCollection(
                            certs4Collection.GetMSCollection(),
                            Lang.getString("List of personal available certificates"),
                            Lang.getString("Select a certificate to sign"),
                            X509SelectionFlag.SingleSelection, myIntPtr);
                    }
                    else
                    {
                        selectedCol = X509Certificate2UI.SelectFromCollection(
                            certs4Collection.GetMSCollection(),
                            Lang.getString("List of personal available certificates"),
                            Lang.getString("Select a certificate to sign"),
                            X509SelectionFlag.SingleSelection);
                    }

                    // A cancelled dialog or an empty choice yields NoCertSel.
                    if (selectedCol.Count != 1)
                    {
                        return SelResult.NoCertSel;
                    }
                    selCert = certs4Collection.getCertWithKey(selectedCol[0]); 
                }
                // A fresh manager replaces any earlier one, so later checks see only this
                // selection's flags.
                mgr = new ManageCert();
                if (extraStore != null)
                    mgr.ExtraStore = extraStore.getAllMsCollection();
                mgr.SetCertificate(selCert);

                ThreadHelper th2 = new ThreadHelper();
                CertWait auxForm2 = null;
                // The field is set true only when online checking is asked for and a form exists.
                // With f null, the else branch sets it false, so revocation is not fetched even if
                // onLineCheck was true.
                if (onLineCheck && f != null)
                {
                    f.Enabled = false;
                    this.onLineCheck = true;
                    th2.LockInputEvents(false);
                    // The wait window is shown modeless and owned by f while the chain is built.
                    auxForm2 = new CertWait(Lang.getString("Checking Certificate Validity..."), Properties.Resources.comprobandoelestadodelfiche);
                    f.Enabled = false;
                    f.Focus();
                    f.Refresh();
                    auxForm2.Show(f);
                    auxForm2.Focus();
                }
                else
                {
                    th2.LockInputEvents(true);
                    this.onLineCheck = false;
                }
                
                // The same chain work runs in both branches; only the ThreadHelper locking call
                // differs.
                if (onLineCheck && f != null)
                {
                    th2.RunLockForm(null, new ThreadHelper.THCodeDel(
                        delegate { 
                            mgr.BuildChain(); 
                            if (this.onLineCheck) { 
                                mgr.GetRevocation4Chain(true); 
                            } 
                        }));
                }
                else
                {
                    th2.RunLockInputEvents(new ThreadHelper.THCodeDel(
                        delegate { 
                            mgr.BuildChain();
                            if (this.onLineCheck) {
                                mgr.GetRevocation4Chain(true);
                            } 
                        }));
                }
                // Closes the wait window and re-enables f after the chain work, only on the path
                // that opened them.
                if (onLineCheck && f != null)
                {
                    auxForm2.Close();
                    auxForm2 = null;
                    if (f != null)
                    {
                        f.Enabled = true;
                        f.Focus();
                    }
                }
                // Chain length is logged for every successful selection.
                LogReg.Log("Cert in chain: " + mgr.GetChain().Length);
                return SelResult.OK;
            }
            catch (CryptographicException e)
            {
                LogReg.Log(e.Message);
                return SelResult.CryptoEXC;
            }
            catch (Exception e)
            {
                LogReg.Log(e.Message);
                return SelResult.EXC;
            }
        }


        /// <summary>
        /// Critical messages get an OK button and an error icon, and the result is forced to No
        /// whatever the user clicks. Warnings get Yes/No with a question appended. Callers pass
        /// untranslated text, since translation happens here.
        /// </summary>
        private DialogResult CheckFlagsMsg(IWin32Window owner, string msg, bool isCritical)
        {
            MessageBoxButtons mbc = MessageBoxButtons.YesNo;
            MessageBoxIcon mbi = MessageBoxIcon.Warning;
            if (isCritical)
            {
                mbc = MessageBoxButtons.OK;
                mbi = MessageBoxIcon.Error;
            }

            DialogResult dr;
            string auxMsg = Lang.getString(msg);
            if (!isCritical)
            {
                auxMsg += "\n" + Lang.getString("Would you like to continue working with it?");
            }
            dr = MessageBox.Show(owner, auxMsg, Lang.getString("Certificate verification alert"), mbc, mbi);            
            if (isCritical)
            {
                dr = DialogResult.No;
            }
            return dr;
        }

        /// <summary>
        /// Walks the known flags in a fixed order, showing one message per set flag and returning
        /// false at the first No. The result is true only if the last answer is Yes. Flags not
        /// listed here show nothing, so a set with none of them returns true. In critical mode, any
        /// listed flag returns false.
        /// </summary>
        private bool CheckFlags(IWin32Window owner, EnumFlags<ManageCert._ChainFlagsEnum> flags, bool isCritical)
        {
            DialogResult result = DialogResult.Yes;
            //Cert with no purpose "Document Signature"
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.CERT_PURPOSE_INVALID))
            {
                result = CheckFlagsMsg(owner, "Selected cert has not digital signature purpose.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //Cert is expired
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.CERT_EXPIRED))
            {
                result = CheckFlagsMsg(owner, "Selected cert is expired.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //Revocated cert
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.CERT_REVOKED))
            {
                result = CheckFlagsMsg(owner, "Selected cert is revoked.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //No online can check cert revocation status 
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.CERT_TEMP_FAIL)||flags.checkFlag(ManageCert._ChainFlagsEnum.CERT_PERM_FAIL))
            {
                result = CheckFlagsMsg(owner, "There was a problem obtaining revocation information of selected certificate.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //Cert is not yet valid
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.CERT_NOT_YET_VALID))
            {
                result = CheckFlagsMsg(owner, "Selected certificate has not yet entered into its validity interval. ", isCritical);
                if (result == DialogResult.No) return false;
            }
            //Some cert on the chain is out of its validity interval
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.NOT_TIME_VALID))
            {
                result = CheckFlagsMsg(owner, "Some cert on chain does not fulfil time requirements.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //SelfSigned Cert
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.CERT_SELF_SIGNED))
            {
                result = CheckFlagsMsg(owner, "Selected cert is a selfsigned certificate and would not be recognized for a third authority.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //Untrusted root, not self signed
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.UNTRUSTED_ROOT) && !flags.checkFlag(ManageCert._ChainFlagsEnum.CERT_SELF_SIGNED))
            {
                result = CheckFlagsMsg(owner, "Selected cert is endorsed by a not recognized authority.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //Gap in the chain, not all certs are known
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.PARTIAL_CHAIN))
            {
                result = CheckFlagsMsg(owner, "Selected cert is part of a chain that can not be completed.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //No revocation Reference data
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.CERT_REV_INCOMPLETE_INFO))
            {
                result = CheckFlagsMsg(owner, "Selected cert has an incomplete source data for obtaining revocation info. Revoked status can not be stablished.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //No revocation Reference data
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.CERT_REV_NO_INFO))
            {
                result = CheckFlagsMsg(owner, "Selected cert has not revocation source available. Revoked status can not be stablished.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //Cert has an invalid signature
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.NOT_SIGNATURE_VALID))
            {
                result = CheckFlagsMsg(owner, "Selected cert has an invalid digital signature.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //No revocation info for some cert in the chain
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.OTHER_PERM_FAIL) || flags.checkFlag(ManageCert._ChainFlagsEnum.OTHER_TEMP_FAIL))
            {
                result = CheckFlagsMsg(owner, "There was a problem obtaining revocation information of some certificate in certificate chain.", isCritical);
                if (result == DialogResult.No) return false;
            }
            //Revocated cert in chain
            if (flags.checkFlag(ManageCert._ChainFlagsEnum.OTHER_REVOKED))
            {
                // No early return here; the final comparison turns a No into false.
                result = CheckFlagsMsg(owner, "Some certificate in certificate chain is revoked.", isCritical);
            }
            return result == DialogResult.Yes;
        }

        /// <summary>
        /// Intersects each mask with the current chain flags, shows critical findings first and
        /// warnings only if no critical one stopped it. For example, critical
        /// CERT_EXPIRED|CERT_REVOKED and warning PARTIAL_CHAIN against current
        /// CERT_EXPIRED|PARTIAL_CHAIN shows the expiry error and returns false, so the warning
        /// never appears.
        /// </summary>
        public bool checkCert(ManageCert._ChainFlagsEnum critical, ManageCert._ChainFlagsEnum warning, Form owner)
        {
            // Before a successful selCert there is nothing to check, so no message is shown and
            // the result is false.
            if (mgr == null)
            {
                return false;
            }
            EnumFlags<ManageCert._ChainFlagsEnum> criticalFlags = new EnumFlags<ManageCert._ChainFlagsEnum>(critical);
            EnumFlags<ManageCert._ChainFlagsEnum> warningFlags = new EnumFlags<ManageCert._ChainFlagsEnum>(warning);
            criticalFlags.intersec(mgr.chainFlagsOnNow.enumValue);
            warningFlags.intersec(mgr.chainFlagsOnNow.enumValue);
            if (criticalFlags.hasFlags() && !CheckFlags(owner, criticalFlags, true))
            {
                return false;
            }
            return !warningFlags.hasFlags() || CheckFlags(owner, warningFlags, false);
        }



        /// <summary>
        /// Stored identity of a chosen certificate, used by preloadCertBack to find it again. The
        /// certificate is identified by serial number, subject name, hash-code string, public-key
        /// string and the numeric CertWithKey type.
        /// </summary>
        [CustomSerializable]
        public class preloadInfo : ICloneable
        {
            [CustomSerializable]
            public string nSerie;
            [CustomSerializable]
            public string sName;
            [CustomSerializable]
            public string hCert;
            [CustomSerializable]
            public string pKeySt;
            [CustomSerializable]
            public int certType;

            private preloadInfo()
            {
                //initialize with null values;
            }
            public preloadInfo(string nSerie, string sName, string hCert, string pKeySt, int certType)
            {
                this.nSerie = nSerie;
                this.sName = sName;
                this.hCert = hCert;
                this.pKeySt = pKeySt;
                this.certType = certType;
            }

            public preloadInfo Clone()
            {
                return new preloadInfo(nSerie, sName, hCert, pKeySt, certType);
            }

            object ICloneable.Clone()
            {
                return Clone();
            }

            /// <summary>
            /// Fills the same five values that GetInstanceFromCertKey passes to the constructor,
            /// taken from the certificate's MS form.
            /// </summary>
            public void GetValuesFromCertKey(CertWithKey certWithKey)
            {
                this.certType = (int)certWithKey.Type;
                this.nSerie = certWithKey.MS.SerialNumber;
                this.sName = certWithKey.MS.SubjectName.Name;
                this.pKeySt = certWithKey.MS.GetPublicKeyString();
                this.hCert = certWithKey.MS.GetHashCode().ToString();
            }

            public static preloadInfo GetInstanceFromCertKey(CertWithKey certWithKey)
            {
                return new preloadInfo(certWithKey.MS.SerialNumber, certWithKey.MS.SubjectName.Name,
                    certWithKey.MS.GetHashCode().ToString(), certWithKey.MS.GetPublicKeyString(), (int)certWithKey.Type);
            }

            /// <summary>
            /// Two nulls are equal, and one null is unequal to anything. Otherwise the four strings
            /// are compared by value; certType is not compared, so the same certificate stored with
            /// different types counts as equal.
            /// </summary>
            public static bool operator ==(preloadInfo p1, preloadInfo p2) 
            {
                if ((object)p1 == null && (object)p2 == null) return true;
                if ((object)p1 == null || (object)p2 == null) return false;
                if (p1.hCert != p2.hCert) return false;
                if (p1.nSerie != p2.nSerie) return false;
                if (p1.pKeySt != p2.pKeySt) return false;
                if (p1.sName != p2.sName) return false;
                return true;
            }

            public static bool operator !=(preloadInfo p1, preloadInfo p2)
            {
                return !(p1 == p2);
            }

            /// <summary>
            /// Empty or missing subject gives a fixed English text that does not pass through Lang.
            /// </summary>
            public string getSName()
            {
                if (NortaRio.Utils.isEmpty(sName)) return "There is not a preselected certificate";
                return sName;
            }
        }


        // Constants used for return values.
        public enum SelResult
        {
            /// <summary>
            /// OK is also the initial value of returnData.
            /// </summary>
            OK,
            NoCerts,
            NoValidCerts,
            NoRSACerts,
            NoCertSel,
            DSACert,
            NoPrivKey,
            CryptoEXC,
            EXC,
            /// <summary>
            /// The stored certificate was not found, or several candidates existed and none matched
            /// exactly.
            /// </summary>
            NoDisp,
            /// <summary>
            /// The stored preload info lacks its serial number, subject or hash.
            /// </summary>
            NoConf
        }


    }
}
