/*
 * Client-side front end for PKCS#11 tokens that passes module, token, PIN and signing requests to
 * a PKCS11Proxy. The proxy is either created in-process or obtained through a Remoting gateway.
 * Most methods catch exceptions and return null, an empty list, false, 0, -1 or an Error result.
 * Certificate retrieval drives a PIN dialogue: when the proxy reports an unset PIN, the delegate
 * held by a PinHelper is asked for one, the PIN is pushed to the proxy and the call is retried,
 * and bad or locked PINs are reported back through the same delegate. That path needs
 * SetPinDelegate to have been called first. The nested TokenInfo and SPVersion types are
 * MarshalByRefObject snapshots of the library's token data.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.X509;
using Net.Sf.Pkcs11.Wrapper;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities;
using static Org.Melrotor.MisaTo.NortaRio.Utils;
using Org.BouncyCastle.X509;
using System.Windows.Forms;
using System.Collections.Generic;
using System;
namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    public class PKCS11Operations
    {
        public IntPtr IWinReference = new IntPtr();
        /// <summary>
        /// Tells the PIN delegate why it is being called: to supply a PIN, to learn that the last
        /// PIN was rejected, or to learn that the PIN is locked.
        /// </summary>
        public enum PinStatus
        {
            REQUEST_PIN,
            BAD_PIN,
            PIN_LOCKED,
        }

        /// <summary>
        /// Optional log sinks; the Log overloads do nothing while these are null.
        /// </summary>
        Proc<string> _Log;
        Proc<Exception> _LogExc;

        private void Log(string data)
        {
            if (_Log != null)
            {
                _Log(data);
            }
        }
        private void Log(Exception exc)
        {
            if (_LogExc != null)
            {
                _LogExc(exc);
            }
        }
        /// <summary>
        /// Stores the delegate and also hands it to the proxy when one exists, so both layers log
        /// to the same sink; if the proxy is null, only the local sink is set.
        /// </summary>
        public void SetupLog(Proc<string> logDelegate)
        {
            _Log = logDelegate;
            if (P11Proxy != null)
            {
                P11Proxy.SetupLog(logDelegate);
            }
        }
        public void SetupLog(Proc<Exception> logDelegate)
        {
            _LogExc = logDelegate;
            if (P11Proxy != null)
            {
                P11Proxy.SetupLog(_LogExc);
            }
        }

        /// <summary>
        /// Set by the constructor; stays null when the remote side could not be reached, and the
        /// try blocks of most wrappers then absorb the resulting exceptions.
        /// </summary>
        private PKCS11Proxy P11Proxy;
        /// <summary>
        /// Holds the caller's PIN delegate under a process-wide number, so the helper can be
        /// reached either directly or by number through the static DoPin; deriving from
        /// MarshalByRefObject lets it be passed by reference over remoting.
        /// </summary>
        public class PinHelper : MarshalByRefObject, IDisposable
        {
            public delegate string PinRequestDel(PKCS11Module.RefToken token, 
                PKCS11Operations opertations,
                PinStatus status);
            /// <summary>
            /// Next number to hand out; it starts at 1 and only counts up, so the first helper gets
            /// 1, the second 2, and no number is issued twice in the process.
            /// </summary>
            private static int globalPin = 1;
            /// <summary>
            /// Lookup table from the static DoPin(int, ...) to a helper. The constructor adds each
            /// helper and Dispose removes it.
            /// </summary>
            private static Dictionary<int,PinHelper> pinHelpers = new Dictionary<int,PinHelper>();
            private int _npin;
            public int npin
            {
                get
                {
                    return _npin;
                }
            }
            private PinRequestDel pinDelegate;

            /// <summary>
            /// Takes the next number and registers the helper in the static table, where it stays
            /// until Dispose.
            /// </summary>
            public PinHelper(PinRequestDel pinDelegate)
            {
                this.pinDelegate = pinDelegate;
                this._npin = globalPin++;
                pinHelpers[this._npin] = this;
            }
            /// <summary>
            /// Returns null when there is no delegate, which getP11Certificates treats like a
            /// cancelled PIN request.
            /// </summary>
            public string DoPin(PKCS11Module.RefToken token, 
                PKCS11Operations operations)
            {
                if (pinDelegate == null)
                {
                    return null;
                }
                return pinDelegate(token,operations, PinStatus.REQUEST_PIN);
            }
            /// <summary>
            /// Only notifies the delegate; its return value is discarded. AlertPinLocked works the
            /// same way.
            /// </summary>
            public void AlertBadPin(PKCS11Module.RefToken token,
                PKCS11Operations operations)
            {
                if (pinDelegate == null)
                {
                    return;
                }
                pinDelegate(token, operations, PinStatus.BAD_PIN);
            }
            public void AlertPinLocked(PKCS11Module.RefToken token,
                PKCS11Operations operations)
            {
                if (pinDelegate == null)
                {
                    return;
                }
                pinDelegate(token, operations, PinStatus.PIN_LOCKED);
            }

            /// <summary>
            /// Looks the helper up by number; an unknown or disposed number, or a helper without a
            /// delegate, gives null rather than an exception.
            /// </summary>
            internal static string DoPin(int npin, PKCS11Module.RefToken token,
                PKCS11Operations operations)
            {
                if (!pinHelpers.ContainsKey(npin))
                {
                    return null;
                }
                PinHelper ph = pinHelpers[npin];
                if (ph.pinDelegate == null)
                {
                    return null;
                }
                return ph.pinDelegate(token,
                    operations,
                    PinStatus.REQUEST_PIN);
            }

            /// <summary>
            /// After removal, the static DoPin with this number returns null.
            /// </summary>
            public void Dispose()
            {
                pinHelpers.Remove(this._npin);
            }

            /// <summary>
            /// Replaces the delegate but keeps the number, so references that were handed out by
            /// number stay valid.
            /// </summary>
            internal void UpdatePinDelegate(PinRequestDel del)
            {
                this.pinDelegate = del;
            }
        }
        /// <summary>
        /// Created by SetPinDelegate; null until that method is first called.
        /// </summary>
        PinHelper pinHelper;
        /// <summary>
        /// Creates the helper once per instance and afterwards only swaps its delegate, so the
        /// number given to the proxy stays the same across calls.
        /// </summary>
        public void SetPinDelegate(PinHelper.PinRequestDel del)
        {
            if (pinHelper == null)
            {
                pinHelper = new PinHelper(del);
            }
            else
            {
                pinHelper.UpdatePinDelegate(del);
            }
            // This call is not inside a try block, so it needs P11Proxy to be set.
            this.P11Proxy.UpdatePinRef(pinHelper.npin);
        }
        /// <summary>
        /// Removes the helper from the static table when this object is collected, so its entry
        /// does not outlive the object.
        /// </summary>
        ~PKCS11Operations()
        {
            if (pinHelper != null)
            {
                pinHelper.Dispose();
            }
        }

        int nOperation;
        Remoting remoteGW;
        public bool isRemote;
        public Form FormReference;

        public object thread;

        /// <summary>
        /// Returns null if the proxy is missing, the call throws, or the module number is unknown
        /// to the proxy.
        /// </summary>
        public string getModuleTitle(int nModule)
        {
            try
            {
                return P11Proxy.getModuleTitle(nModule);
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Returns 0 both for an unknown module and on any failure, so a 0 cannot tell those cases
        /// apart.
        /// </summary>
        public int getModulePriority(int nModule)
        {
            try
            {
                return P11Proxy.getModulePriority(nModule);
            }
            catch (Exception) { }
            return 0;
        }
        /// <summary>
        /// Answers true without consulting the proxy; isModuleLoaded further down asks the proxy by
        /// module path.
        /// </summary>
        public bool IsModuleLoaded(string module)
        {
            return true;
        } 
        /// <summary>
        /// Remote mode starts a remoting client, waits for the other side and fetches its proxy. If
        /// the wait fails, P11Proxy stays null. If an exception is thrown, the message and stack
        /// trace are shown in a message box and P11Proxy also stays null.
        /// </summary>
        public PKCS11Operations(bool isRemote)
        {
            this.isRemote = isRemote;
            if (isRemote)
            {
                try
                {
                    remoteGW = new Remoting();
                    remoteGW.StartClient();
                    if (remoteGW.WaitRemote())
                    {
                        P11Proxy = remoteGW.GetPKCS11Proxy();
                    }
                } catch(Exception e ){
                    MessageBox.Show(e.Message + e.StackTrace);
                }
            } else {
                P11Proxy = new PKCS11Proxy();
            }
        }

        /// <summary>
        /// Has no effect in local mode; errors while closing the remote client are ignored.
        /// </summary>
        public void CloseClient()
        {
            try
            {
                if (remoteGW != null)
                {
                    remoteGW.CloseClient();
                }
            }
            catch { }
        }
        /// <summary>
        /// In local mode, the service is up if the proxy exists. In remote mode it needs a gateway
        /// and a Client2Server reference, and ping must return true; any exception counts as down.
        /// </summary>
        public bool isUp()
        {
            if (!isRemote)
            {
                return P11Proxy != null;
            }
            if (remoteGW == null)
            {
                return false;
            }
            if (remoteGW.C2S == null)
            {
                return false;
            }
            try
            {
                if (remoteGW.C2S.ping())
                {
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Carries a version's major and minor bytes in a MarshalByRefObject, so the values can be
        /// referenced across remoting.
        /// </summary>
        public class SPVersion : MarshalByRefObject
        {
            public Byte major;
            public Byte minor;
            public static SPVersion Create(Net.Sf.Pkcs11.Version v)
            {
                return new SPVersion() { major = v.Major, minor = v.Minor };
            }
        }
        /// <summary>
        /// Read-only copy of a token's information; MarshalByRefObject lets it be handed across the
        /// remoting boundary, and the private constructor makes Clone the only way to create one.
        /// </summary>
        public class TokenInfo : MarshalByRefObject
        {
            protected String label;
            protected String manufacturerID;
            protected String model;
            protected String serialNumber;
            protected Int64 maxSessionCount;
            protected Int64 sessionCount;
            protected Int64 maxRwSessionCount;
            protected Int64 rwSessionCount;
            protected Int64 maxPinLen;
            protected Int64 minPinLen;
            protected Int64 totalPublicMemory;
            protected Int64 freePublicMemory;
            protected Int64 totalPrivateMemory;
            protected Int64 freePrivateMemory;
            protected SPVersion hardwareVersion;
            protected DateTime time;
            protected bool rng;
            protected bool writeProtected;
            protected bool loginRequired;
            protected bool userPinInitialized;
            protected bool restoreKeyNotNeeded;
            protected bool clockOnToken;
            protected bool protectedAuthenticationPath;
            protected bool dualCryptoOperations;
            protected bool tokenInitialized;
            protected bool secondaryAuthentication;
            protected bool userPinCountLow;
            protected bool userPinFinalTry;
            protected bool userPinLocked;
            protected bool userPinToBeChanged;
            protected bool soPinCountLow;
            protected bool soPinFinalTry;
            protected bool soPinLocked;
            protected bool soPinToBeChanged;

            private TokenInfo()
            {
            }

            public string Label
            {
                get { return label; }
            }
            public string ManufacturerID
            {
                get { return manufacturerID; }
            }
            public string Model
            {
                get { return model; }
            }
            public string SerialNumber
            {
                get { return serialNumber; }
            }
            public Int64 MaxSessionCount
            {
                get { return maxSessionCount; }
            }
            public Int64 SessionCount
            {
                get { return sessionCount; }
            }
            public Int64 MaxRwSessionCount
            {
                get { return maxRwSessionCount; }
            }
            public Int64 RwSessionCount
            {
                get { return rwSessionCount; }
            }
            public Int64 MaxPinLen
            {
                get { return maxPinLen; }
            }
            public Int64 MinPinLen
            {
                get { return minPinLen; }
            }
            public Int64 TotalPublicMemory
            {
                get { return totalPublicMemory; }
            }
            public Int64 FreePublicMemory
            {
                get { return freePublicMemory; }
            }
            public Int64 TotalPrivateMemory
            {
                get { return totalPrivateMemory; }
            }
            public Int64 FreePrivateMemory
            {
                get { return freePrivateMemory; }
            }
            public DateTime Time
            {
                get { return time; }
            }
            public bool Rng
            {
                get { return rng; }
            }
            public bool WriteProtected
            {
                get { return writeProtected; }
            }
            public bool LoginRequired
            {
                get { return loginRequired; }
            }
            public bool UserPinInitialized
            {
                get { return userPinInitialized; }
            }
            public bool RestoreKeyNotNeeded
            {
                get { return restoreKeyNotNeeded; }
            }
            public bool ClockOnToken
            {
                get { return clockOnToken; }
            }
            public bool ProtectedAuthenticationPath
            {
                get { return protectedAuthenticationPath; }
            }
            public bool DualCryptoOperations
            {
                get { return dualCryptoOperations; }
            }
            public bool TokenInitialized
            {
                get { return tokenInitialized; }
            }
            public bool SecondaryAuthentication
            {
                get { return secondaryAuthentication; }
            }
            public bool UserPinCountLow
            {
                get { return userPinCountLow; }
            }
            public bool UserPinFinalTry
            {
                get { return userPinFinalTry; }
            }
            public bool UserPinLocked
            {
                get { return userPinLocked; }
            }
            public bool UserPinToBeChanged
            {
                get { return userPinToBeChanged; }
            }
            public bool SoPinCountLow
            {
                get { return soPinCountLow; }
            }
            public bool SoPinFinalTry
            {
                get { return soPinFinalTry; }
            }
            public bool SoPinLocked
            {
                get { return soPinLocked; }
            }
            public bool SoPinToBeChanged
            {
                get { return soPinToBeChanged; }
            }
            /// <summary>
            /// Copies every flag, counter and string from the library's token info, so the copy
            /// does not follow later changes on the token.
            /// </summary>
            public static TokenInfo Clone(Net.Sf.Pkcs11.TokenInfo clonable)
            {
                return new TokenInfo()
                {
                    clockOnToken = clonable.ClockOnToken,
                    dualCryptoOperations = clonable.DualCryptoOperations,
                    freePrivateMemory = clonable.FreePrivateMemory,
                    freePublicMemory = clonable.FreePublicMemory,
                    label = clonable.Label,
                    loginRequired = clonable.LoginRequired,
                    manufacturerID = clonable.ManufacturerID,
                    maxPinLen = clonable.MaxPinLen,
                    maxRwSessionCount = clonable.MaxRwSessionCount,
                    maxSessionCount = clonable.MaxSessionCount,
                    minPinLen = clonable.MinPinLen,
                    model = clonable.Model,
                    protectedAuthenticationPath = clonable.ProtectedAuthenticationPath,
                    restoreKeyNotNeeded = clonable.RestoreKeyNotNeeded,
                    rng = clonable.Rng,
                    rwSessionCount = clonable.RwSessionCount,
                    secondaryAuthentication = clonable.SecondaryAuthentication,
                    serialNumber = clonable.SerialNumber,
                    sessionCount = clonable.SessionCount,
                    soPinCountLow = clonable.SoPinCountLow,
                    soPinFinalTry = clonable.SoPinFinalTry,
                    soPinLocked = clonable.SoPinLocked,
                    soPinToBeChanged = clonable.SoPinToBeChanged,
                    time = clonable.Time,
                    tokenInitialized = clonable.TokenInitialized,
                    totalPrivateMemory = clonable.TotalPrivateMemory,
                    totalPublicMemory = clonable.TotalPublicMemory,
                    userPinCountLow = clonable.UserPinCountLow,
                    userPinFinalTry = clonable.UserPinFinalTry,
                    userPinInitialized = clonable.UserPinInitialized,
                    userPinLocked = clonable.UserPinLocked,
                    userPinToBeChanged = clonable.UserPinToBeChanged,
                    writeProtected = clonable.WriteProtected
                };
            }
            /// <summary>
            /// Copies another wrapper field by field through its public getters.
            /// </summary>
            public static TokenInfo Clone(TokenInfo clonable)
            {
                return new TokenInfo()
                {
                    clockOnToken = clonable.ClockOnToken,
                    dualCryptoOperations = clonable.DualCryptoOperations,
                    freePrivateMemory = clonable.FreePrivateMemory,
                    freePublicMemory = clonable.FreePublicMemory,
                    label = clonable.Label,
                    loginRequired = clonable.LoginRequired,
                    manufacturerID = clonable.ManufacturerID,
                    maxPinLen = clonable.MaxPinLen,
                    maxRwSessionCount = clonable.MaxRwSessionCount,
                    maxSessionCount = clonable.MaxSessionCount,
                    minPinLen = clonable.MinPinLen,
                    model = clonable.Model,
                    protectedAuthenticationPath = clonable.ProtectedAuthenticationPath,
                    restoreKeyNotNeeded = clonable.RestoreKeyNotNeeded,
                    rng = clonable.Rng,
                    rwSessionCount = clonable.RwSessionCount,
                    secondaryAuthentication = clonable.SecondaryAuthentication,
                    serialNumber = clonable.SerialNumber,
                    sessionCount = clonable.SessionCount,
                    soPinCountLow = clonable.SoPinCountLow,
                    soPinFinalTry = clonable.SoPinFinalTry,
                    soPinLocked = clonable.SoPinLocked,
                    soPinToBeChanged = clonable.SoPinToBeChanged,
                    time = clonable.Time,
                    tokenInitialized = clonable.TokenInitialized,
                    totalPrivateMemory = clonable.TotalPrivateMemory,
                    totalPublicMemory = clonable.TotalPublicMemory,
                    userPinCountLow = clonable.UserPinCountLow,
                    userPinFinalTry = clonable.UserPinFinalTry,
                    userPinInitialized = clonable.UserPinInitialized,
                    userPinLocked = clonable.UserPinLocked,
                    userPinToBeChanged = clonable.UserPinToBeChanged,
                    writeProtected = clonable.WriteProtected
                };
            }
        }

        /// <summary>
        /// Collects the certificates of every token the proxy reports, running the PIN dialogue of
        /// getP11Certificates per token as needed; a token that yields null is skipped.
        /// </summary>
        public CertWithKeyCollection getAllCertificates(bool withPrivateKey)
        {
            CertWithKeyCollection cwp = new CertWithKeyCollection();
            try
            {
                List<PKCS11Module.RefToken> allTokens = getAllTokens();
                foreach (PKCS11Module.RefToken token in allTokens)
                {
                    List<X509Certificate> resCertificates = getP11Certificates(token, withPrivateKey);
                    if (resCertificates != null)
                    {
                        foreach (X509Certificate cert in resCertificates)
                        {
                            // Stores each certificate by its DER encoding, together with the token
                            // it came from.
                            CertWithKey cp = new CertWithKey(cert.GetEncoded(), token);
                            try
                            {
                                // The priority comes from the token's module; if this throws, the
                                // entry keeps its default priority.
                                cp.Priority = getModulePriority(token.idModule);
                            }
                            catch { }
                            cwp.Add(cp);
                        }
                    }
                }
            }
            catch { }
            // An exception stops the scan, but the certificates gathered up to that point are
            // still returned.
            return cwp;
        }
        /// <summary>
        /// Returns parsed certificates, or null when the user cancels the PIN prompt, the final
        /// result is not OK, the token returns no certificates, or any step throws. Because
        /// pinHelper is used directly, the PIN path needs SetPinDelegate to have been called.
        /// </summary>
        public List<X509Certificate> getP11Certificates(PKCS11Module.RefToken token, bool withPrivateKey)
        {
            try
            {
                signingOperationResult result = P11Proxy.getP11Certificates(token, withPrivateKey);
                if (result.result == signingOperationResult.enumResult.Pin_Not_set)
                {
                    // Example: the first call reports Pin_Not_set and the user enters a PIN. If
                    // the retry returns Bad_Pin, the user is alerted, the stored PIN is cleared
                    // and the prompt repeats. If it returns OK or Pin_Locked, the loop ends.
                    while (true)
                    {
                        string pin = this.pinHelper.DoPin(token, this);
                        // A null or empty answer is treated as a cancel and ends the method
                        // without another proxy call.
                        if (pin == null || pin == "")
                        {
                            return null;
                        }
                        P11Proxy.SetPin(token, pin);
                        result = P11Proxy.getP11Certificates(token, withPrivateKey);
                        // If the PIN is still reported as not set after the first retry, it is set
                        // once more and one further attempt is made before the result is checked.
                        if (result.result == signingOperationResult.enumResult.Pin_Not_set)
                        {
                            P11Proxy.SetPin(token, pin);
                            result = P11Proxy.getP11Certificates(token, withPrivateKey);
                        }
                        // Every result other than Bad_Pin leaves the loop, including errors, which
                        // are then rejected by the OK check below.
                        if (result.result != signingOperationResult.enumResult.Bad_Pin)
                        {
                            break;
                        }
                        pinHelper.AlertBadPin(token, this);
                        // Clears the rejected PIN in the proxy before prompting again.
                        P11Proxy.SetPin(token, null);
                    }
                    // A locked PIN is only reported to the delegate; the non-OK check below then
                    // makes the method return null.
                    if (result.result == signingOperationResult.enumResult.Pin_Locked)
                    {
                        pinHelper.AlertPinLocked(token, this);
                    }
                }
                if (result.result != signingOperationResult.enumResult.OK)
                {
                    return null;
                }
                // The proxy delivers plain DER byte arrays, which are parsed here into
                // BouncyCastle certificates.
                List<byte[]> resCertificates = (List<byte[]>)result.data;
                if (resCertificates == null || resCertificates.Count == 0)
                {
                    return null;
                }
                List<X509Certificate> _ret = new List<X509Certificate>();
                X509CertificateParser x509p = new X509CertificateParser();
                foreach (byte[] resCert in resCertificates)
                {
                    _ret.Add(x509p.ReadCertificate(resCert));
                }
                return _ret;
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Sends the certificate's DER encoding and the data to the proxy and returns its result;
        /// if an exception is thrown (for example, when the certificate is null or the remote call
        /// fails), the result is Error.
        /// </summary>
        public signingOperationResult DoPKCS1(PKCS11Module.RefToken token, 
            X509Certificate cert,
            byte[] data)
        {
            signingOperationResult sers = new signingOperationResult();
            try
            {
                return P11Proxy.DoPKCS1(token, cert.GetEncoded(), data);
            }
            catch (Exception e)
            {
            }
            sers.result = signingOperationResult.enumResult.Error;
            return sers;
        }

        /// <summary>
        /// Returns false when the proxy call throws, so false can also mean that the question was
        /// not answered.
        /// </summary>
        public bool isPinActive(PKCS11Module.RefToken token)
        {
            try
            {
                return P11Proxy.isPinActive(token);
            }
            catch (Exception e)
            {
            }
            return false;
        }
        /// <summary>
        /// Failures are ignored, so the caller gets no sign that the PIN was not stored.
        /// </summary>
        public void SetPin(PKCS11Module.RefToken token, string pin)
        {
            try
            {
                P11Proxy.SetPin(token, pin);
            }
            catch { }
        }
        public void removeModules()
        {
            try
            {
                P11Proxy.removeModules();
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// The proxy returns null when there are no tokens; this method turns that into an empty
        /// list so callers can iterate without a null check. An exception is shown in a message box
        /// and also gives an empty list.
        /// </summary>
        public List<PKCS11Module.RefToken> getAllTokens()
        {
            try
            {
                List<PKCS11Module.RefToken> _ret = (P11Proxy.getAllTokens());
                if (_ret == null)
                {
                    return new List<PKCS11Module.RefToken>();
                }
                return _ret;
            }
            catch (Exception e)
            {
                MessageBox.Show("operations.gelAllTokens: " + e.Message);
            }
            return new List<PKCS11Module.RefToken>();
        }
        public bool isModuleLoaded(string module)
        {
            try
            {
                return P11Proxy.isModuleLoaded(module);
            }
            catch
            { }
            return false;
        }
        /// <summary>
        /// Returns the module number from the proxy, or -1 if the call throws, which matches the
        /// proxy's own failure value.
        /// </summary>
        public int LoadModule(string title, string module, int priority)
        {
            try
            {
                return P11Proxy.LoadModule(title, module, priority);
            }
            catch { }
            return -1;
        }
    }
}
