using Org.BouncyCastle.X509;
using Org.Melrotor.MisaTo.API_verificacion.CAdES;
using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.API_verificacion.Interfaces;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Org.Melrotor.MisaTo.API_verificacion.XAdES
{
    /// <summary>
    /// Signer of an XML signature: its certificate chain and revocation, set up as CmsSigner does,
    /// its match results and the SignatureTimeStamp (ts) when there is one.
    /// </summary>
    public class XAdESSigner : ICmsSigner
    {
        public SignatureObject reference;
        public ManageCert mgcert = null;
        public X509Certificate2Collection extracert = new X509Certificate2Collection();
        public Cms ts = null;
        private XAdESMatch match = new XAdESMatch();

        public XAdESSigner(SignatureObject reference)
        {
            this.reference = reference;
        }

        /// <summary>
        /// Builds the signer's chain with the certificates found in the signature and the global
        /// stores, sets the time reference (the timestamp time, else the signing time) and loads
        /// revocation online, since XML signatures carry no revocation this code reads.
        /// </summary>
        public void updateCertificate(X509Certificate cert, List<X509Certificate> certs)
        {
            match.signerCert = cert;
            if (cert == null) return;

            extracert.Clear();
            if (certs != null)
            {
                foreach (X509Certificate c in certs)
                {
                    extracert.Add(CryptoUtils.X509_BC2MS(c));
                }
            }
            Verification v = reference.getReference().reference.reference;
            if (v.globalCertStores != null)
            {
                foreach (X509Certificate c in v.globalCertStores.extra)
                {
                    extracert.Add(CryptoUtils.X509_BC2MS(c));
                }
            }

            mgcert = new ManageCert();
            mgcert.SetCertificate(cert);
            DateTime? vtime = null;
            if (ts != null && ts.isTs && ts.tinfo != null)
            {
                vtime = ts.tinfo.GenTime.ToDateTime().ToLocalTime();
            }
            if (!vtime.HasValue)
            {
                vtime = reference.SigninTimeDateTime;
            }
            mgcert.ExtraStore = extracert;
            mgcert.BuildChain();
            if (vtime.HasValue)
            {
                mgcert.SetTimeReference(vtime.Value);
            }
            update_revocation();
        }

        public void update_revocation()
        {
            if (mgcert == null) return;
            FileData2 fileData = reference.getReference().reference;
            FileData2.status st = fileData._status;
            // The file is shown as checking revocation only while the online fetch runs.
            fileData.change_status(FileData2.status.CHECKING_REVOCATION);
            mgcert.GetRevocation4Chain();
            fileData.change_status(st);
        }

        public XAdESMatch getXmlMatch()
        {
            return match;
        }

        /// <summary>
        /// Records a data comparison: its result and the two digests compared.
        /// </summary>
        public void SetMatch(bool isOk, Digest digest, Digest digestCMP)
        {
            match.matchData = isOk;
            match.dataDigest = digest;
            match.dataDigestCMP = digestCMP;
        }

        public void SetMatch(bool matchAttributes, bool matchData, Digest digest, Digest digestCMP)
        {
            match.matchAttributes = matchAttributes;
            SetMatch(matchData, digest, digestCMP);
        }

        #region ICmsSigner
        public string getSignerSubjectDN()
        {
            return match.signerCert.SubjectDN.ToString(true, Org.BouncyCastle.Asn1.X509.X509Name.DefaultSymbols);
        }

        public ICms getICms()
        {
            return reference;
        }

        public ManageCert getMGCert()
        {
            return mgcert;
        }

        public DateTime? getSigningTime()
        {
            return reference.SigninTimeDateTime;
        }

        public SignMatch getMatch()
        {
            return match;
        }

        public BaseDigest getDataDigest()
        {
            return match.dataDigest;
        }

        public BaseDigest getExternalDigest()
        {
            return match.dataDigestCMP;
        }

        /// <summary>
        /// Revocation values inside XML signatures are not read, so revocation is always fetched.
        /// </summary>
        public bool IsAttachedRevocation()
        {
            return false;
        }

        /// <summary>
        /// EPES data is only read from CMS signed attributes (CmsSigner); none is kept for XML.
        /// </summary>
        public void fillEpes()
        {
        }

        public EpesData getEpes()
        {
            return null;
        }
        #endregion
    }
}
