/*
 * Keeps the process's loaded PKCS#11 modules, keyed by module number, and sends token,
 * certificate, PIN and PKCS#1 signing calls to the module named by each token's idModule. Deriving
 * from MarshalByRefObject lets PKCS11Operations use it in-process or from another process over
 * remoting, so certificates leave as DER byte arrays inside signingOperationResult values.
 * Exceptions are logged through the optional delegates or shown in a message box, and become Error
 * results, false or null.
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
using Net.Sf.Pkcs11;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Utilities;
using System.Windows.Forms;
using static Org.Melrotor.MisaTo.NortaRio.Utils;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    public class PKCS11Proxy : MarshalByRefObject
    {
        /// <summary>
        /// Loaded modules by module number; filled only by LoadModule and emptied only by
        /// removeModules, always together with pathModules.
        /// </summary>
        Dictionary<int, PKCS11Module> modules
            = new Dictionary<int, PKCS11Module>();

        /// <summary>
        /// Maps a module's path to its number, so loading the same path again returns the existing
        /// number instead of creating a second module.
        /// </summary>
        Dictionary<string, int> pathModules
            = new Dictionary<string, int>();

        /// <summary>
        /// Number of the PinHelper registered by PKCS11Operations.SetPinDelegate; -1 means none was
        /// registered, since helper numbers start at 1.
        /// </summary>
        int pinRef = -1;

        public Proc<string> _Log = null;
        public Proc<Exception> _LogExc = null;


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
        public void SetupLog(Proc<string> logDelegate)
        {
            _Log = logDelegate;
        }
        public void SetupLog(Proc<Exception> logDelegate)
        {
            _LogExc = logDelegate;
        }
        private string PinRequestDefault(PKCS11Module.RefToken token)
        {
            return null;
        }
        public bool IsModuleLoaded(string module)
        {
            return true;
        }
        /// <summary>
        /// The result starts as Error. An unknown module keeps Error, a non-OK module result (such
        /// as a PIN status) is passed back unchanged, and an OK result with no certificates also
        /// ends as Error.
        /// </summary>
        public signingOperationResult getP11Certificates(PKCS11Module.RefToken token,bool withPrivateKey)
        {
            signingOperationResult result = new signingOperationResult();
            result.result = signingOperationResult.enumResult.Error;
            try
            {
                if (modules.ContainsKey(token.idModule))
                {
                    signingOperationResult bres = modules[token.idModule].getCertificates(token,withPrivateKey);
                    if (bres.result != signingOperationResult.enumResult.OK)
                    {
                        return bres;
                    }
                    Dictionary<X509Certificate, PKCS11Module.certPkcs11> certs = (Dictionary<X509Certificate, PKCS11Module.certPkcs11>)bres.data;
                    if (certs != null && certs.Count > 0)
                    {
                        List<byte[]> _ret = new List<byte[]>();
                        foreach (KeyValuePair<X509Certificate, PKCS11Module.certPkcs11> entry in certs)
                        {
                            // Only the certificate keys are sent back, as DER bytes; the key
                            // handles in the values stay on this side.
                            _ret.Add(entry.Key.GetEncoded());
                        }
                        result.result = signingOperationResult.enumResult.OK;
                        result.data = _ret;
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return result;
        }
        public bool isModuleLoaded(string pathModule)
        {
            return pathModules.ContainsKey(pathModule);
        }
        /// <summary>
        /// Example: the first load of a path whose module reports number 3 stores 3 under both maps
        /// and returns 3; a second call with the same path returns 3 without creating a new module.
        /// </summary>
        public int LoadModule(string title, string pathmodule, int priority)
        {
            if (isModuleLoaded(pathmodule))
            {
                return pathModules[pathmodule];
            }
            PKCS11Module module = new PKCS11Module(title,pathmodule, priority);
            // A module that failed to load, or whose number is 0 or negative, is not stored, and
            // the caller gets -1.
            if (module.isLoaded() && module.nModule > 0)
            {
                modules.Add(module.nModule, module);
                
                pathModules.Add(pathmodule, module.nModule);
                return module.nModule;
            }
            return -1;
        }
        public string getModuleTitle(int nModule)
        {
            if (!modules.ContainsKey(nModule))
            {
                return null;
            }
            return modules[nModule].Title;
        }
        public int getModulePriority(int nModule)
        {
            if (!modules.ContainsKey(nModule))
            {
                return 0;
            }
            return modules[nModule].priority;
        }
        /// <summary>
        /// Returns the module's answer, or false if it cannot be obtained.
        /// </summary>
        public bool isPinActive(PKCS11Module.RefToken token)
        {
            try
            {
                return modules[token.idModule].isPinActive(token);
            }
            catch(Exception e){ 
                Log(e);
            }
            return false;
        }
        /// <summary>
        /// Finalizes every module and then clears both maps; if a Finalize throws, the exception is
        /// logged and neither map is cleared.
        /// </summary>
        public void removeModules()
        {
            try
            {
                foreach (KeyValuePair<int, PKCS11Module> entry in modules)
                {
                    entry.Value.Finalize();
                }
                modules.Clear();
                pathModules.Clear();
            }
            catch (Exception e) {
                Log(e);
            }
        }

        public void SetPin(PKCS11Module.RefToken token,string pin)
        {
            try
            {
                modules[token.idModule].SetPin(token, pin);
            }
            catch (Exception e)
            {
                Log(e);
            }
        }

        /// <summary>
        /// A module that throws is logged and skipped, so the other modules' tokens are still
        /// returned; when no module yields a token, the result is null rather than an empty list.
        /// </summary>
        public List<PKCS11Module.RefToken> getAllTokens()
        {
            try
            {
                List<PKCS11Module.RefToken> _ret = new List<PKCS11Module.RefToken>();
                foreach (KeyValuePair<int, PKCS11Module> entry in modules)
                {
                    try
                    {
                        List<PKCS11Module.RefToken> ltoks = entry.Value.getAllTokens();
                        if (ltoks != null)
                        {
                            _ret.AddRange(ltoks);
                        }
                    }
                    catch (Exception e) {
                        Log(e);
                    }
                }
                if (_ret.Count == 0)
                {
                    return null;
                }
                return _ret;
            }
            catch (Exception e)
            {
                Log(e);
                MessageBox.Show("GetAllTokens: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// A token whose module is not loaded makes the dictionary lookup throw; that exception is
        /// logged and becomes an Error result.
        /// </summary>
        public signingOperationResult DoPKCS1(PKCS11Module.RefToken token, byte[] cert, byte[] data)
        {
            signingOperationResult sers = new signingOperationResult();
            try
            {
                return modules[token.idModule].DoPKCS1(token, cert, data);
            }
            catch (Exception e)
            {
                Log(e);
            }
            sers.result = signingOperationResult.enumResult.Error;
            return sers;
        }

        public void UpdatePinRef(int p)
        {
            pinRef = p;
        }
    }
}
