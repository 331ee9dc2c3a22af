/*
 * Holds the OCSP result for one certificate and drives the lookup through ManageOCSP. getInfo
 * builds the CertID and the request, posts the request to URL and processes the answer. tryGetInfo
 * skips the network and processes a basic response the caller already holds, wrapped as a
 * successful response. Both reset the verdict first and let processResponse write state,
 * serverInfo, times and data into this object.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using System;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{

    /// <summary>
    /// Perfecrt OO implementation of the Revocation Information based upon OCSP
    /// </summary>
    public class OCSPRevocationInfo : RevocationInfo
    {
        
        // Times
        public DateTime producedTime; // Response produced at
        public DateTime thisUpdate; // Revocation time is valid from
        public DateTime nextUpdate; //Revocation time is valid until

        // Data
        public OcspResp data;

        /// <summary>
        /// Kept from the last getInfo or tryGetInfo call.
        /// </summary>
        private ManageCert referencedChain;

        public OCSPRevocationInfo(string URL)
        {
            this.URL = URL;
            state = RevocationInfo._status.UNKNOWN;
        }

        /// <summary>
        /// Clears only the verdict, the server state and data; the times, serverStatus and
        /// responseIsDownloaded keep values from an earlier run.
        /// </summary>
        private void resetInfo()
        {
            state = RevocationInfo._status.UNKNOWN;
            serverInfo = ServerRevocationInformation.unknown;
            data = null;
        }

        /// <summary>
        /// Returns false when there is no issuer or no CertID can be built; otherwise it returns
        /// true once the response has been processed, whatever verdict that produced.
        /// </summary>
        public bool tryGetInfo(CertificateInfo info, Org.BouncyCastle.Asn1.Ocsp.BasicOcspResponse resp,
            ManageCert referencedChain)
        {
            this.referencedChain = referencedChain;
            ManageOCSP m_ocsp = new ManageOCSP(this.referencedChain);


            resetInfo();
            // There is no father
            if (info.father == null)
            {                
                serverInfo = ServerRevocationInformation.incomplete_chain_for_verify;
                return false;
            }

            Org.BouncyCastle.Asn1.Ocsp.CertID CertID = ManageOCSP.createCertID(info.certificate, info.father,
                referencedChain);

            if (CertID == null)
            {                
                return false;
            }

            Org.BouncyCastle.Ocsp.CertificateID cID = new Org.BouncyCastle.Ocsp.CertificateID(CertID);

            String pk = Convert.ToBase64String(Org.BouncyCastle.X509.SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(info.father.GetPublicKey()).PublicKeyData.GetBytes());
            // The caller's basic response is wrapped with a successful status so that
            // processResponse follows the same path as for a downloaded reply.
            Org.BouncyCastle.Ocsp.OcspResp r = new OcspResp(new OcspResponse(new OcspResponseStatus(OCSPRespGenerator.Successful),
                new ResponseBytes(OcspObjectIdentifiers.PkixOcspBasic, new DerOctetString(resp.ToAsn1Object()))));

                    
            m_ocsp.processResponse(r, cID, pk, "", this, info.father);
            
            return true;
        }

        public override void getInfo(CertificateInfo info, ManageCert referencedChain)
        {
            this.referencedChain = referencedChain;
            ManageOCSP m_ocsp = new ManageOCSP(referencedChain);
                        
            resetInfo();
            
            Org.BouncyCastle.Asn1.Ocsp.CertID CertID = ManageOCSP.createCertID(info.certificate, info.father,
                referencedChain);

            if (CertID == null)
            {
                return;
            }

            Org.BouncyCastle.Ocsp.CertificateID cID = new Org.BouncyCastle.Ocsp.CertificateID(CertID);

            OcspReq req = m_ocsp.generateOcspRequest(CertID);

           

            // There is no father
            if (info.father == null)
            {                
                // createCertID falls back to the certificate itself when father is null, so this
                // test, not the null CertID test, catches a missing issuer.
                serverInfo = ServerRevocationInformation.incomplete_chain_for_verify;
                return;
            }

            //Copy of the public key in TS            
            String pk = Convert.ToBase64String(Org.BouncyCastle.X509.SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(info.father.GetPublicKey()).PublicKeyData.GetBytes());

            OcspResp r = m_ocsp.obtainResponse(req, URL,this);

            if (r != null)
            {
                try
                {
                    
                    // Exceptions from processing are swallowed, so this object keeps whatever
                    // serverInfo and state were set before the throw.
                    m_ocsp.processResponse(r, cID, pk, "", this, info.father);
                }catch(Exception e)
                {

                }
                
                
            }
            
        }

    }
}
