/*
 * Checks one certificate against one revocation list and records the outcome on this object.
 * tryGetInfo takes a list that was already obtained, while getInfo fetches it from URL over HTTP
 * or LDAP. Both first clear earlier results. They then pick the issuer's key, or the certificate's
 * own key when it is self-signed. Finally they pass that key, the serial number and this object to
 * ManageCRL.processCRL.
 */
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using System;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    public class CRLRevocationInfo : RevocationInfo
    {
        public Boolean signaturevalid;
        public Boolean authorityvalid;

        public String thisUpdate;
        public String nextUpdate;

        public X509Crl data;

        /// <summary>
        /// True when URL holds a directory name rather than a fetchable URI; getInfo then downloads
        /// nothing.
        /// </summary>
        public bool isLdap;

        /// <summary>
        /// Class extension for RevocationInfo that represents a revocation list HTTP/LDAP
        /// </summary>
        /// <param name="URL">URL of the list</param>
        public CRLRevocationInfo(string URL, bool isLdap)
        {
            this.URL = URL;
            signaturevalid = false;
            this.state = _status.UNKNOWN;
            this.isLdap = isLdap;
        }

        /// <summary>
        /// Class extension for RevocationInfo that represents a revocation list HTTP/LDAP
        /// </summary>
        /// <param name="URL">URL of the list</param>
        public CRLRevocationInfo(string URL)
            : this(URL, false)
        {
        }

        /// <summary>
        /// Clears the earlier outcome so that a reused object carries no stale state, server result
        /// or list.
        /// </summary>
        private void resetInfo()
        {
            this.state = RevocationInfo._status.UNKNOWN;
            this.serverInfo = ServerRevocationInformation.unknown;
            this.data = null;
        }

        public bool tryGetInfo(CertificateInfo info, Org.BouncyCastle.Asn1.X509.CertificateList resp)
        {
            resetInfo();
            ManageCRL manage = new ManageCRL();
            X509Certificate father = info.father;
            this.responseIsDownloaded = true;
            this.serverInfo = ServerRevocationInformation.ok;
            this.data = new X509Crl(resp);
            manage.crl = this.data;
            // With no issuer known, a self-signed certificate is checked against its own key.
            if (father == null && info.isSelfSigned())
            {
                father = info.certificate;
            }
            // With no key, the list is kept but not checked, and state stays UNKNOWN.
            if (father != null)
            {
                try
                {
                    manage.processCRL(father.GetPublicKey(), info.certificate.SerialNumber, this);
                }
                catch
                {
                }
            }
            // Returns true even when processCRL throws, so the caller counts the supplied list as
            // used.
            return true;
        }

        public override void getInfo(CertificateInfo info, ManageCert referencedChain)
        {

            resetInfo();

            ManageCRL manage = new ManageCRL();

            if (this.isLdap)
            {
                // A directory name cannot be fetched here, so the information is marked
                // incomplete.
                this.serverInfo = ServerRevocationInformation.incomplete_rev_information;
            }
            else if (manage.isLdapUri(URL))
            {
                manage.obtainCRL_ldap(URL, this);
            }
            else
            {
                manage.obtainCRL(URL, this);
            }

            // serverInfo is still unknown after resetInfo unless a fetch set it to ok, so a failed
            // fetch skips the check.
            if (this.serverInfo == ServerRevocationInformation.ok)
            {
                X509Certificate father = info.father;
                if (father == null && info.isSelfSigned())
                {
                    father = info.certificate;
                }
                if (father != null)
                {
                    manage.processCRL(father.GetPublicKey(), info.certificate.SerialNumber, this);
                }
            }
            manage = null;
        }
    }
}
