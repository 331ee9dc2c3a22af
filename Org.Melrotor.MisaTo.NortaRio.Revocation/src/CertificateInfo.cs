using Org.BouncyCastle.X509;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using Org.BouncyCastle.Asn1;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Ocsp;
using System.Security.Cryptography.X509Certificates;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /// <summary>
    /// Bit positions of the X.509 KeyUsage bit string, used as indexes into the array from
    /// GetKeyUsage().
    /// </summary>
    public abstract class _KeyUsageFlags
    {
        public const int digitalSignature = 0;
        public const int nonRepudiation = 1;
        public const int keyEncipherment = 2;
        public const int dataEncipherment = 3;
        public const int keyAgreement = 4;
        public const int keyCertSign = 5;
        public const int cRLSign = 6;
        public const int encipherOnly = 7;
        public const int decipherOnly = 8;
    }

    public partial class CertificateInfo
    {
        /// <summary>
        /// Interface for delegating time cache for crl to client.
        /// 
        /// Acquire time in minutes
        /// </summary>
        public delegate int TimeDelegate();
        /// <summary>
        /// Certificate Validity Flags.
        /// 
        /// CERT_NOT_YET_VALID
        /// CERT_EXPIRED
        /// CERT_PURPOSE_INVALID
        /// </summary>
        [Flags]
        public enum _CertValidity
        {
            UNKNOWN = 0,
            OK = 1,
            CERT_NOT_YET_VALID = 2,
            CERT_EXPIRED = 4,
            CERT_PURPOSE_INVALID = 8
        };
        /// <summary>
        /// REvocation list Status.
        /// 
        /// Values:
        /// NOT_COLLECTED,
        /// OK,
        /// NOT_EXISTS
        /// </summary>
        public enum _RevocationListStatus
        {
            NOT_COLLECTED = 1,
            OK = 2,
            NOT_EXISTS = 3
        };
        /// <summary>
        /// Certificate Revocation Status.
        /// 
        /// Values
        ///  NONE,
        /// NO_INFO
        /// INCOMPLETE_INFO
        /// GOOD
        /// REVOKED
        /// TEMP_FAIL
        /// PERM_FAIL
        /// EXPLICIT
        /// </summary>
        [Flags]
        public enum _CertificateRevocationStatus
        {
            NONE = 0,
            NO_INFO = 1,
            INCOMPLETE_INFO = 2,
            GOOD = 4,
            REVOKED = 8,
            TEMP_FAIL = 16,
            PERM_FAIL = 32,
            EXPLICIT = 64
        };
        /// <summary>
        /// Revocation list Type.
        /// 
        /// Values:
        /// URI
        /// LDAP
        /// OCSP
        /// </summary>
        public enum _RevocationListType
        {
            URI,
            LDAP,
            OCSP
        };

        /// <summary>
        /// URI entries are fetched as HTTP CRLs and OCSP entries as OCSP responders. Any other type
        /// is ignored when the lists are collected.
        /// </summary>
        public class extraList
        {
            public _RevocationListType type;
            public string URL;

            /// <summary>
            ///  Class to store external lists
            /// </summary>
            /// <param name="type">Type of list</param>
            /// <param name="URL">Associated URL</param>
            public extraList(_RevocationListType type, String URL)
            {
                this.type = type;
                this.URL = URL;
            }
        }

        /// <summary>
        /// Bouncy Castle's X509 certificate object
        /// </summary>
        public X509Certificate certificate;
        /// <summary>
        /// .NET's X509 certificate object
        /// </summary>
        public X509Certificate2 certificateMS;
        /// <summary>
        /// Used in the PKCS11 API contains the X509 certificates object
        /// </summary>
        public CertWithKey certificateWithKey;
        /// <summary>
        /// Bouncy Castle's X509 certificate object of this certificates parent 
        /// </summary>
        public X509Certificate father;
        /// <summary>
        /// Custom object implementing the interface ExplicitValidChecker
        /// </summary>
        public ExplicitValidChecker validChecker;
        /// <summary>
        /// Flags the use of an external source of revocation information instead of the one obtained
        /// from HTTP, LDAP..
        /// </summary>
        public bool certDownloaded;

        /// <summary>
        /// Computed once, on first read. Replacing `certificate` afterwards does not change the Id.
        /// </summary>
        private string _id;
        /// <summary>
        /// Certificate ID. Calculated by making the sha256 of the full certificate's data.
        /// </summary>
        public string Id
        {
            get
            {
                if (_id == null)
                {
                    _id = Utils.ToHex(Org.BouncyCastle.Security.DigestUtilities.CalculateDigest("SHA256", this.certificate.GetEncoded()));
                }

                return _id;
            }
        }

        /// <summary>
        /// Used to set the envinronement cache time. 
        /// Note that the cache will be ignored if try get the crl 
        /// when try get the certificate's revocation information ( http, ldap, ocsp )
        /// </summary>
        /// <param name="tDelegate">Implemented TimeDelegation</param>
        public static void setTimeCache(TimeDelegate tDelegate)
        {
            timeDelegateGlobal = tDelegate;
        }

        private static TimeDelegate timeDelegateGlobal = null;
        /// <summary>
        /// Interval of time to cache the certificate's revocation information, 
        /// so it doesn't reask the server for the same entries, repetaedly
        /// </summary>
        public static TimeSpan intervalCache
        {
            get
            {
                int time = 5;

                if (timeDelegateGlobal != null)
                {
                    time = timeDelegateGlobal();
                }

                return new TimeSpan(0, time, 0);
            }
        }

        private RevocationInfo _mainRevocationObject = null;
        /// <summary>
        /// Object decribing the revocation information of this certificate. 
        /// </summary>
        public RevocationInfo mainRevocationObject
        {
            get
            {
                return _mainRevocationObject;
            }
        }

        /// <summary>
        /// List of extra revocation list sources. LDAP || CRL_URL
        /// </summary>
        public List<extraList> extraLists = new List<extraList>();

        /// <summary>
        /// Certificate Validity Information
        /// </summary>
        public EnumFlags<_CertValidity> certValidity = new EnumFlags<_CertValidity>();
        private _RevocationListStatus _revocationListStatus = _RevocationListStatus.NOT_COLLECTED;
        private EnumFlags<_CertificateRevocationStatus> _certificateRevocationStatus = new EnumFlags<_CertificateRevocationStatus>(_CertificateRevocationStatus.NO_INFO);

        /// <summary>
        /// Constructor of an instance of CertificateInfo with only the .NET's X509Certificate
        /// </summary>
        /// <param name="certificate">X509Certificate2 object</param>
        /// <param name="checker">Custom object implementing the interface ExplicitValidChecker</param>
        public CertificateInfo(X509Certificate2 certificate, ExplicitValidChecker checker)
        {
            this.certificate = CryptoUtils.X509_MS2BC(certificate);
            this._revocationListStatus = _RevocationListStatus.NOT_COLLECTED;
            this.validChecker = checker;

        }
        /// <summary>
        /// Constructor of an instance of CertificateInfo with only the .BouncyCastle's X509Certificate
        /// </summary>
        /// <param name="certificate">Bouncy Castle's X509 certificate object</param>
        /// <param name="father">Bouncy Castle's X509 certificate object of this certificates parent</param>
        /// <param name="checker">Custom object implementing the interface ExplicitValidChecker</param>
        public CertificateInfo(X509Certificate certificate, X509Certificate father, ExplicitValidChecker checker)
        {
            this.certificate = certificate;
            this.father = father;
            this.validChecker = checker;
            this.certValidity.set(_CertValidity.UNKNOWN);
        }
        /// <summary>
        /// Constructor of an instance of CertificateInfo with the .BouncyCastle's X509Certificate, .NET's X509Certificate, CertWithKey 
        /// </summary>
        /// <param name="certificate">Bouncy Castle's X509 certificate object</param>
        /// <param name="father">Bouncy Castle's X509 certificate object of this certificates parent</param>
        /// <param name="certificateMS">.NET's X509 certificate object</param>
        /// <param name="certificateWithKey">Used in the PKCS11 API contains the X509 certificates object</param>
        /// <param name="checker">Custom object implementing the interface ExplicitValidChecker</param>
        public CertificateInfo(X509Certificate certificate, X509Certificate father, X509Certificate2 certificateMS, CertWithKey certificateWithKey, ExplicitValidChecker checker)
        {
            this.certificate = certificate;
            this.father = father;
            this.certificateMS = certificateMS;
            this.certificateWithKey = certificateWithKey;
            this.validChecker = checker;
            this.certValidity.set(_CertValidity.UNKNOWN);
        }

        /// <summary>
        /// Refresh certificate validity
        /// </summary>
        /// <param name="refTime">New reference time</param>
        public void RefreshValidity(DateTime refTime)
        {
            certValidity = GetValidity(refTime, this.certValidity);
        }

        /// <summary>
        /// Get the certificate's validity
        /// </summary>
        /// <param name="refTime">Date to the check the validity</param>
        /// <param name="validity">Reference to EnumFlags<_CertValidity></param>
        /// <returns></returns>
        public EnumFlags<_CertValidity> GetValidity(DateTime refTime, EnumFlags<_CertValidity> validity)
        {

            if (validity == null)
            {
                validity = new EnumFlags<_CertValidity>();
                validity.set(_CertValidity.UNKNOWN);
            }

            //Clean validity flags
            validity.delete(_CertValidity.OK | _CertValidity.CERT_NOT_YET_VALID | _CertValidity.CERT_EXPIRED | _CertValidity.CERT_PURPOSE_INVALID);

            DateTime d = refTime.ToUniversalTime();

            //Check if the certificate is valid over the time

            if (d.CompareTo(this.certificate.NotAfter.ToUniversalTime()) > 0)
            {
                validity.add(_CertValidity.CERT_EXPIRED);
            }
            else
            {
                d = refTime.ToUniversalTime();
                if (d.CompareTo(this.certificate.NotBefore.ToUniversalTime()) < 0)
                {

                    validity.add(_CertValidity.CERT_NOT_YET_VALID);
                }
            }

            //Check if the certificate contains purpose for signing or no purpose

            bool[] purposes = this.certificate.GetKeyUsage();
            if (purposes != null && !purposes[_KeyUsageFlags.digitalSignature])
            {

                if (purposes[_KeyUsageFlags.keyEncipherment] || purposes[_KeyUsageFlags.dataEncipherment] || purposes[_KeyUsageFlags.keyAgreement] || purposes[_KeyUsageFlags.encipherOnly] || purposes[_KeyUsageFlags.decipherOnly])
                {
                    validity.add(_CertValidity.CERT_PURPOSE_INVALID);
                }
            }

            if (validity.enumValue == _CertValidity.UNKNOWN)
            {
                validity.set(_CertValidity.OK);
            }

            return validity;
        }

        /// <summary>
        /// Check if the certificate is rsa.
        /// </summary>
        /// <returns>boolean indicating if certificate is rsa</returns>
        private bool isRSA()
        {
            //se for RSA
            string s = this.certificate.GetPublicKey().GetType().ToString();
            if (s.ToLower().Contains("rsa"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check is the certificate is self-signed.
        /// </summary>
        /// <returns>boolean indicating if certificate is self-signed</returns>
        public bool isSelfSigned()
        {
            try
            {
                this.certificate.Verify(this.certificate.GetPublicKey());
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Get certificate's revocation list.
        /// </summary>
        public List<RevocationInfo> GetAllList()
        {
            List<RevocationInfo> list = new List<RevocationInfo>();
            foreach (var listO in new IEnumerable<RevocationInfo>[] { listOCSP, listHTTPCRL, listLDAPCRL })
            {
                foreach (RevocationInfo obj in listO)
                {
                    obj.validChecker = this.validChecker;
                    list.Add(obj);
                }
            }
            return list;
        }
        /// <summary>
        /// Reset the cached values.
        /// </summary>
        private void resetRevocationInfo()
        {
            listHTTPCRL = new List<CRLRevocationInfo>();
            listLDAPCRL = new List<CRLRevocationInfo>();
            listOCSP = new List<OCSPRevocationInfo>();
            this._revocationListStatus = _RevocationListStatus.NOT_COLLECTED;
        }

        private List<CRLRevocationInfo> listHTTPCRL;
        private List<CRLRevocationInfo> listLDAPCRL;
        private List<OCSPRevocationInfo> listOCSP;

        /// <summary>
        /// Revocation list status.
        /// </summary>
        public _RevocationListStatus revocationListStatus
        {
            get
            {
                return this._revocationListStatus;
            }
        }

        /// <summary>
        /// Certificate Revocation Status Flags and no flags.
        /// 
        /// NONE,
        /// NO_INFO
        /// INCOMPLETE_INFO
        /// GOOD
        /// REVOKED
        /// TEMP_FAIL
        /// PERM_FAIL
        /// EXPLICIT
        /// </summary>
        public EnumFlags<_CertificateRevocationStatus> certificateRevocationStatus
        {
            get
            {
                return this._certificateRevocationStatus;
            }
        }

        /// <summary>
        /// Get certificate's revocation list.
        /// </summary>
        private void GetListRevocation()
        {
            this.resetRevocationInfo();
            getCRLList();
            getOCSPList();
            if (extraLists.Count > 0)
            {
                getExtraList();
            }

            if (listHTTPCRL.Count == 0 && listLDAPCRL.Count == 0 && listOCSP.Count == 0)
            {
                this._revocationListStatus = _RevocationListStatus.NOT_EXISTS;
            }
            else
            {
                this._revocationListStatus = _RevocationListStatus.OK;
            }
        }

        /// <summary>
        /// Extract the list that was manually added. LDAP and CRL.
        /// </summary>
        private void getExtraList()
        {
            // URI entries go into the LDAP list but with isLdap false, so they are still
            // downloaded by URL.
            foreach (extraList l in extraLists)
            {
                if (l.type == _RevocationListType.URI)
                {
                    listLDAPCRL.Add(new CRLRevocationInfo(l.URL));
                }
                else if (l.type == _RevocationListType.OCSP)
                {
                    listOCSP.Add(new OCSPRevocationInfo(l.URL));
                }
            }
        }

        /// <summary>
        /// Causes the list resolution to map revocation status to certificate revocation status
        /// </summary>
        /// <param name="ri">Main revocation info</param>
        private void mapRevocationStatus(RevocationInfo ri)
        {
            if (ri.serverInfo == ServerRevocationInformation.ok)
            {

                switch (ri.state)
                {
                    case RevocationInfo._status.GOOD:
                        this._certificateRevocationStatus.set(_CertificateRevocationStatus.GOOD);
                        break;
                    case RevocationInfo._status.GOOD_EXPLICIT:
                        this._certificateRevocationStatus.set(_CertificateRevocationStatus.GOOD);
                        this._certificateRevocationStatus.add(_CertificateRevocationStatus.EXPLICIT);
                        break;
                    case RevocationInfo._status.REVOKED_EXPLICIT:
                        this._certificateRevocationStatus.set(_CertificateRevocationStatus.REVOKED);
                        this._certificateRevocationStatus.add(_CertificateRevocationStatus.EXPLICIT);
                        break;
                    case RevocationInfo._status.REVOKED:
                        this._certificateRevocationStatus.set(_CertificateRevocationStatus.REVOKED);
                        break;
                    default://UNKNOWN or EXPIRED
                        this._certificateRevocationStatus.set(_CertificateRevocationStatus.PERM_FAIL);
                        break;
                }
            }
            else
            {
                this._certificateRevocationStatus.set(_CertificateRevocationStatus.PERM_FAIL);
            }
        }
        /// <summary>
        /// Causes the list resolution, on all the certificates in the chain, 
        /// in use of external revocation sources in both list Ocsp and CRL format. 
        /// </summary>
        /// <param name="ocsp">External OCSP List</param>
        /// <param name="crl">External CRL List</param>
        /// <param name="referencedChain">Objecto of type ManageCert specifying the chain</param>
        public void UseExternalRevocation(List<BasicOcspResponse> ocsp, List<CertificateList> crl, ManageCert referencedChain)
        {
            // GetListRevocation resets the lists as well, so the sources are always collected
            // again here.
            this.resetRevocationInfo();
            this.GetListRevocation();
            this._certificateRevocationStatus.set(_CertificateRevocationStatus.NO_INFO);
            this._mainRevocationObject = null;
            if (this._revocationListStatus == _RevocationListStatus.OK)
            {
                List<RevocationInfo> _list = this.GetAllList();
                int ocspIt = 0;
                int crlIt = 0;
                if (_list.Count > 0)
                {
                    for (int i = 0; i < _list.Count; i++)
                    {
                        RevocationInfo ri = _list[i];

                        if (ri is OCSPRevocationInfo)
                        {
                            // The index moves on only when the response is accepted, so a rejected
                            // OCSP response is offered to the next OCSP entry.
                            if (ocspIt < ocsp.Count && ((OCSPRevocationInfo)ri).tryGetInfo(this, ocsp[ocspIt], referencedChain))
                            {
                                ocspIt++;
                            }
                        }
                        else if (ri is CRLRevocationInfo && crlIt < crl.Count && ((CRLRevocationInfo)ri).tryGetInfo(this, crl[crlIt]))
                        {

                            crlIt++;
                        }

                        mapRevocationStatus(ri);
                        this._mainRevocationObject = ri;
                        // This path always stops at the first entry with a known state. It has no
                        // completeChain option.
                        if (ri.state != RevocationInfo._status.UNKNOWN)
                        {
                            break;
                        }
                    }

                    updateFlags(_list);
                }

            }

        }

        public void GetRevocationInfo()
        {
            GetRevocationInfo(false);
        }

        public void GetRevocationInfo(bool updateTempFail)
        {
            GetRevocationInfo(updateTempFail, false);
        }



        public void GetRevocationInfo(bool updateTempFail, bool completeChain)
        {
            GetRevocationInfo(updateTempFail, completeChain, null);
        }

        /// <summary>
        /// Gets certificate's revocation information
        /// </summary>
        /// <param name="updateTempFail"></param>
        /// <param name="completeChain">Complete the revocation status list</param>
        /// <param name="referencedChain"></param>
        public void GetRevocationInfo(bool updateTempFail, bool completeChain, ManageCert referencedChain)
        {
            bool listCached = false;
            if (this.revocationListStatus == _RevocationListStatus.NOT_COLLECTED)
            {
                this.GetListRevocation();
            }
            else
            {
                listCached = true;
            }

            // Reset before the loop, so when no source exists the status stays NO_INFO and
            // mainRevocationObject stays null.
            this._certificateRevocationStatus.set(_CertificateRevocationStatus.NO_INFO);
            this._mainRevocationObject = null;
            if (this._revocationListStatus == _RevocationListStatus.OK)
            {
                List<RevocationInfo> _list = this.GetAllList();
                if (_list.Count > 0)
                {
                    for (int i = 0; i < _list.Count; i++)
                    {
                        RevocationInfo ri = _list[i];
                        //for cache
                        if (listCached)
                        {

                            // A cached entry is queried again only if updateTempFail is set and
                            // the entry is TEMP_FAIL, or if the entry is older than intervalCache.
                            bool shouldRefresh = true;
                            if (!updateTempFail)
                            {
                                shouldRefresh = false;
                            }
                            else
                            {
                                if (ri.GetAsCertificateRevocationStatus() != _CertificateRevocationStatus.TEMP_FAIL)
                                {
                                    shouldRefresh = false;
                                }
                            }

                            // Example with a 5-minute interval: an entry cached 7 minutes ago is
                            // queried again, and a GOOD entry cached 3 minutes ago is kept.
                            TimeSpan diff = DateTime.Now - ri.timeOfRevocationCached;
                            if (CertificateInfo.intervalCache.CompareTo(diff) == -1)
                            {
                                shouldRefresh = true;
                            }


                            if (shouldRefresh)
                            {
                                ri.getInfo(this, referencedChain);
                            }
                        }
                        else
                        {
                            ri.getInfo(this, referencedChain);
                        }

                        mapRevocationStatus(ri);
                        this._mainRevocationObject = ri;
                        // Without completeChain, the first entry whose state is not UNKNOWN ends
                        // the loop. mainRevocationObject is the last entry looked at.
                        if (!completeChain && ri.state != RevocationInfo._status.UNKNOWN)
                        {
                            break;
                        }
                    }

                    updateFlags(_list);
                }
                else
                {
                    this._certificateRevocationStatus.set(_CertificateRevocationStatus.NO_INFO);
                }
            }

        }
        /// <summary>
        /// Update certificateRevocationStatus bitflags based on the given list of revocation information
        /// </summary>
        /// <param name="listRevInfo">List of RevocationInfo</param>
        private void updateFlags(List<RevocationInfo> listRevInfo)
        {
            EnumFlags<_CertificateRevocationStatus> flags = new EnumFlags<_CertificateRevocationStatus>();
            EnumFlags<_CertificateRevocationStatus> flagsIntersection = new EnumFlags<_CertificateRevocationStatus>();
            for (int i = 0; i < listRevInfo.Count; i++)
            {
                flags.add(listRevInfo[i].GetAsCertificateRevocationStatus());
                if (i == 0)
                {
                    flagsIntersection.set(listRevInfo[i].GetAsCertificateRevocationStatus());
                }
                else
                {
                    // INCOMPLETE_INFO counts only when every entry has it. Any entry without it
                    // leads to NO_INFO.
                    flagsIntersection.intersec(listRevInfo[i].GetAsCertificateRevocationStatus());
                }
            }

            if (flags.checkFlag(_CertificateRevocationStatus.REVOKED))
            {
                this._certificateRevocationStatus.set(_CertificateRevocationStatus.REVOKED);
                if (flags.checkFlag(_CertificateRevocationStatus.EXPLICIT))
                {
                    this._certificateRevocationStatus.add(_CertificateRevocationStatus.EXPLICIT);
                }
            }
            else if (flags.checkFlag(_CertificateRevocationStatus.GOOD))
            {
                this._certificateRevocationStatus.set(_CertificateRevocationStatus.GOOD);
                if (flags.checkFlag(_CertificateRevocationStatus.EXPLICIT))
                {
                    this._certificateRevocationStatus.add(_CertificateRevocationStatus.EXPLICIT);
                }
            }
            else if (flags.checkFlag(_CertificateRevocationStatus.TEMP_FAIL))
            {
                this._certificateRevocationStatus.set(_CertificateRevocationStatus.TEMP_FAIL);
            }
            else if (flags.checkFlag(_CertificateRevocationStatus.PERM_FAIL))
            {
                this._certificateRevocationStatus.set(_CertificateRevocationStatus.PERM_FAIL);
            }
            else if (flagsIntersection.checkFlag(_CertificateRevocationStatus.INCOMPLETE_INFO))
            {
                this._certificateRevocationStatus.set(_CertificateRevocationStatus.INCOMPLETE_INFO);
            }
            else
            {
                this._certificateRevocationStatus.set(_CertificateRevocationStatus.NO_INFO);
            }
        }

        /// <summary>
        /// Get CRL list.
        /// </summary>
        private void getCRLList()
        {
            try
            {
                // If there is no CRL distribution points extension, nothing is added.
                Asn1Object obj = CryptoUtils.GetExtensionValue(this.certificate, X509Extensions.CrlDistributionPoints.Id);
                if (obj == null)
                {
                    return;
                }
                CrlDistPoint dist = CrlDistPoint.GetInstance((Asn1Sequence)obj);
                DistributionPoint[] ds = dist.GetDistributionPoints();
                // Any parse failure ends the scan and keeps the entries added so far. A
                // distribution point with no name, or given as a name relative to the CRL issuer,
                // is such a failure.
                foreach (DistributionPoint dp in ds)
                {
                    GeneralName[] names = ((GeneralNames)dp.DistributionPointName.Name).GetNames();
                    for (int j = 0; j < names.Length; j++)
                    {
                        // A URI is added as a CRL to download.
                        if (names[j].TagNo == GeneralName.UniformResourceIdentifier)
                        {
                            DerStringBase dbs = (DerStringBase)names[j].Name;

                            listHTTPCRL.Add(new CRLRevocationInfo(dbs.GetString()));
                        }
                        else if (names[j].TagNo == GeneralName.DirectoryName)
                        {
                            String derName = X509Name.GetInstance(names[j].Name).ToString();
                            listLDAPCRL.Add(new CRLRevocationInfo(derName, true));
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }
    }

    public class ExplicitValidChecker
    {
        /// <summary>
        /// Returns true only when the last certificate of the chain has one of the three fixed Ids
        /// below. Any exception, such as an empty chain, gives false.
        /// </summary>
        public Boolean Verify(X509Certificate cert, ManageCert manageCert, RevocationInfo ri)
        {
            try
            {
                CertificateInfo[] certInfoList = manageCert.GetChain();
                CertificateInfo last = certInfoList[certInfoList.Length - 1];
                if (last.Id == "F5792110817A86D4FE244AC2A8B10B5B0BF4CE8626661AB984470A87879830F5")
                {
                    return true;
                }
                else if(last.Id == "739710C5245E33EC8A243A1B20048FC9D5F4528599213845C164D004B8B667F9") {
                    return true;
                }
                else if (last.Id == "C5C380EB9240FB36A16E15F5D6BAD0BF611F6D03F0EF24229919E7D2D8126C11")
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
    }
}
