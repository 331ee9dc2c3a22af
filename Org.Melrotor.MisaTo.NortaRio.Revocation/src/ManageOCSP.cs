/*
 * Builds OCSP requests, sends them over HTTP and checks the answers for one certificate.
 * createCertID derives the certificate ID from the certificate's issuer name and the issuer's
 * public key, and generateOcspRequest wraps that ID in a request. obtainResponse posts the request
 * and parses the reply, and processResponse checks the reply against the expected ID and its
 * signer before writing the verdict into an OCSPRevocationInfo. The signer checks use
 * referencedChain, which can supply an explicit validity checker and collects signer certificates
 * for their own revocation lookup.
 */
using System;
using System.Collections;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Utilities;
using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /**
     * Clase propia para generar los requerimientos OCSP necesarios.
     */   
    public class ManageOCSP
    {

        /// <summary>
        /// The chain being validated; the parameterless constructor leaves it null.
        /// </summary>
        private ManageCert referencedChain;

        public ManageOCSP()
        {

        }

        public ManageOCSP(ManageCert referencedChain)
        {

            this.referencedChain = referencedChain;
        }

        /// <summary>
        /// Shared by all instances for their OCSP POSTs.
        /// </summary>
        private static Connection conexion = new Connection();

       

       

        /// <summary>
        /// Builds an unsigned request with a single entry for ID; no nonce or extensions are added.
        /// </summary>
        public OcspReq generateOcspRequest(Org.BouncyCastle.Asn1.Ocsp.CertID ID)
        {

            Org.BouncyCastle.Ocsp.CertificateID c = (new Org.BouncyCastle.Ocsp.CertificateID(ID));

            Org.BouncyCastle.Ocsp.OcspReqGenerator ocspReqGen = new Org.BouncyCastle.Ocsp.OcspReqGenerator();
            ocspReqGen.AddRequest(c);

            return ocspReqGen.Generate();
        }

        public OcspReq generateOcspRequest(string hashAlg, string X509issName, string isspubKey,  Org.BouncyCastle.Math.BigInteger serialNumber)
        {
            Org.BouncyCastle.Asn1.Ocsp.CertID ID = this.generateCertID(hashAlg, X509issName, isspubKey, serialNumber);

            return this.generateOcspRequest(ID);
        }

        /// <summary>
        /// Builds the CertID from base64 inputs: X509issName is the DER-encoded issuer name and
        /// isspubKey the issuer's public key bits. Each is hashed with the chosen algorithm, and
        /// the serial number is added as an INTEGER.
        /// </summary>
        public CertID generateCertID(string hashAlg,string X509issName, string isspubKey, Org.BouncyCastle.Math.BigInteger serialNumber)
        {
            
            DerObjectIdentifier hashOid = null;

            // Algorithm names match case-sensitively against "MD5", "SHA1" or "SHA-1"; anything
            // else, such as "sha1" or "SHA256", leaves hashOid null and throws below.
            if (hashAlg.Equals("MD5"))
            {
                hashOid = new DerObjectIdentifier(Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers.MD5.Id);
            }
            else
                if (hashAlg.Equals("SHA1") || hashAlg.Equals("SHA-1"))
                {                    
                    hashOid = new DerObjectIdentifier("1.3.14.3.2.26");
                }

            if (hashOid == null)
            {
                throw new Exception("Only SHA1 and MD5 supported");
            }
            // The hash algorithm identifier carries an explicit NULL parameter.
            AlgorithmIdentifier hashAlgorithm = new AlgorithmIdentifier(hashOid, DerNull.Instance);

            // Convert.FromBase64String throws FormatException on malformed input, and that
            // exception propagates to the caller.
            byte[] issName = Convert.FromBase64String(X509issName);
            Asn1OctetString issuerNameHash = new DerOctetString(computeHash(issName, hashOid));

            byte[] PubK = Convert.FromBase64String(isspubKey);
            Asn1OctetString issuerKeyHash = new DerOctetString(computeHash(PubK, hashOid));

           

            Org.BouncyCastle.Asn1.DerInteger serialNumb = new Org.BouncyCastle.Asn1.DerInteger(serialNumber);

            return new Org.BouncyCastle.Asn1.Ocsp.CertID(hashAlgorithm, issuerNameHash, issuerKeyHash, serialNumb);
        }

        /// <summary>
        /// Hashes all of p with the digest looked up from doi and returns the finished digest
        /// bytes.
        /// </summary>
        private byte[] computeHash(byte[] p, DerObjectIdentifier doi)
        {
            IDigest di = DigestUtilities.GetDigest(doi);
            di.BlockUpdate(p, 0, p.Length);
            return DigestUtilities.DoFinal(di);
        }

       

       
        /// <summary>
        /// This method download an ocsp response. it doesn't process it
        /// </summary>
        /// <param name="request">OCSP request</param>
        /// <param name="url">OCSP URL</param>
        /// <param name="ri">The object to fill in with connection results</param>
        /// <returns></returns>
        public OcspResp obtainResponse(OcspReq request, string url, OCSPRevocationInfo ri)
        {
            byte[] binaryResp = null;

            try
            {
                int status = 0;
                // Posts the DER-encoded request with OCSP content types; DoPost reports the HTTP
                // status through the ref argument.
                binaryResp = conexion.DoPost(url, request.GetEncoded(), "application/ocsp-request",
                    "application/ocsp-response", null, null, ref status);
                ri.serverStatus = status;
                // A 4xx status is noted, but the body is still parsed and, if it parses, returned.
                if(status>=400 && status<500)
                {
                    ri.serverInfo = ServerRevocationInformation.bad_url_server;
                }
            }
            catch (Exception e)
            {
                // Error accessing the internet
                ri.addExtraInfo("Connection failure: "+e.Message);
                ri.serverInfo = ServerRevocationInformation.unaccesible_server;                
                // Returns null on failure, and the caller in OCSPRevocationInfo tests for null
                // before processing.
                return null;
            }
            // The response is parsed
            try
            {
                // This only decodes the outer envelope; the status and signature are checked later
                // in processResponse.
                OcspResp r = new OcspResp(binaryResp);
                return r;

            }
            catch (Exception e)
            {
                // Invalid response
                ri.addExtraInfo(e.Message);
                ri.serverInfo = ServerRevocationInformation.invalid_data;
                return null;
            }
        }
        /// <summary>
        /// Checks that the response is signed by the issuer or by a certificate authorised by it
        /// </summary>
        /// <param name="resp">Basic OCSP response</param>
        /// <param name="father">Issuer certificate</param>
        /// <returns>True if the response signer is valid and False if not</returns>
        private bool checkAncestorValid(BasicOcspResp resp, X509Certificate father,
            OCSPRevocationInfo ri, ref bool verify_explicit)
        {
            // Each embedded certificate is tried in order as the signer, and the first whose key
            // verifies the response is taken.
            X509Certificate[] embeded = resp.GetCerts();
            bool signatureRight = false;
            X509Certificate foundCert=null;
            for (int j = 0; j < embeded.Length; j++)
            {
                foundCert = embeded[j];
                signatureRight = resp.Verify(foundCert.GetPublicKey());
                if (signatureRight == true)
                {
                    break;
                }
            }
            if (!signatureRight)
            {                
                // When no embedded certificate verifies, the issuer itself must have signed the
                // response; otherwise it is rejected.
                if (!resp.Verify(father.GetPublicKey()))
                {                    
                    return false;
                }
                else
                {
                    foundCert = father;
                }
            }
            // A response signed by the issuer needs no further checks.
            if (CryptoUtils.compareCerts(foundCert, father)) return true;
            try
            {
                // A delegated responder must be signed by the issuer, and Verify throws if it is
                // not.
                foundCert.Verify(father.GetPublicKey());
            }
            catch (Exception e)
            {

                // Without an explicit checker, a responder not signed by the issuer is rejected.
                // With one, the checker's verdict decides, and a pass sets verify_explicit so the
                // final state is marked explicit.
                if (referencedChain.getExplicitValidChecker() == null)
                {                    
                    return false;
                }

                if (referencedChain.getExplicitValidChecker().Verify(foundCert, referencedChain, ri))
                {
                    verify_explicit = true;                    
                    return true;
                }
                return false;
            }

            CertificateInfo item = new CertificateInfo(foundCert, father, null);
            if (referencedChain != null && (!referencedChain.certificateRevocation.ContainsKey(item.Id)))
            {
                // The responder certificate is added once per Id to the chain's revocation map,
                // and GetRevocationInfo is called for it; that result is not consulted here.
                referencedChain.certificateRevocation.Add(item.Id, item);                
                item.GetRevocationInfo(false, false, referencedChain); 
            }
            
            // The certficate for OCSP is not valid
            IList extKeyUsage = foundCert.GetExtendedKeyUsage();
            // A delegated responder must carry an extended key usage listing OCSP signing; having
            // no such extension at all means rejection.
            if (extKeyUsage == null)
            {                
                return false;
            }
            for (int i = 0; i < extKeyUsage.Count; i++)
            {
                // OIDs compare as dotted strings.
                if (KeyPurposeID.IdKPOcspSigning.Id.Equals((string)extKeyUsage[i]))
                {                    
                    return true;
                }
            }     
       
            return false;
        }
        /// <summary>
        /// Turns a parsed OCSP response into serverInfo and state on ri. A non-successful response
        /// status maps straight to a serverInfo value. A successful one must hold exactly one
        /// single response whose serial, issuer name hash and issuer key hash match expectedId, and
        /// whose signer passes checkAncestorValid; any failed check leaves state UNKNOWN.
        /// </summary>
        public void processResponse(OcspResp r, CertificateID expectedId, String pk,
            String keytype, OCSPRevocationInfo ri, X509Certificate father)
        {
            // Starts from UNKNOWN so that every early return leaves a neutral verdict.
            ri.state = RevocationInfo._status.UNKNOWN;

            // We verify basic status OK status
            switch (r.Status)
            {
                case OCSPRespGenerator.Successful:  // Both are correct. We verify the response
                    // Basic verifications
                    // Response value verification
                    ri.serverInfo = ServerRevocationInformation.ok; 
                    // The cast expects a basic response; any other response type throws to the
                    // caller.
                    BasicOcspResp br = (BasicOcspResp)r.GetResponseObject();

                    
                    

                    SingleResp[] resps = br.Responses;
                    SingleResp resp = null;
                    // Exactly one single response is accepted; zero or several are treated as
                    // invalid data.
                    if (resps.Length == 0)
                    {
                        ri.addExtraInfo("There is no response");
                        ri.serverInfo = ServerRevocationInformation.invalid_data;                                                                        
                        return;
                    }
                    else
                    {
                        if (resps.Length > 1)
                        {

                            // The most common case is the one retrieving a single certificate
                            // I do find that is a HighlyUnusual to demand informaction for a
                            // lot of certificates at once in one OCSP Request
                            ri.addExtraInfo("More than one response received");
                            ri.serverInfo = ServerRevocationInformation.invalid_data;                                                                            
                            return;
                        }
                        resp = resps[0];                        
                        ri.responseIsDownloaded = true;
                        // The ID checks do not return at once: each mismatch sets
                        // compromised_data, and the method returns only after the time fields are
                        // read, at the serverInfo test below.
                        if (!expectedId.SerialNumber.Equals(resp.GetCertID().SerialNumber))
                        {
                            // The responses does not match the newRequest
                            ri.addExtraInfo("Invalid Certificate ID for this response. Unexpected ID");
                            ri.serverInfo = ServerRevocationInformation.compromised_data;
                            
                        }
                        
                        if (!Arrays.AreEqual(expectedId.GetIssuerNameHash(), resp.GetCertID().GetIssuerNameHash()))
                        {
                            // The responses does not match the newRequest
                            ri.addExtraInfo("Invalid IssuerNameHash for this response. Unexpected Issuer Name");
                            ri.serverInfo = ServerRevocationInformation.compromised_data;                                                                                    
                        }

                        if (!Arrays.AreEqual(expectedId.GetIssuerKeyHash(), resp.GetCertID().GetIssuerKeyHash()))
                        {
                            // The responses does not match the newRequest
                            ri.addExtraInfo("Invalid IssuerKeyHash for this response. Unexpected Key Hash");
                            ri.serverInfo = ServerRevocationInformation.compromised_data;                                                                                   
                        }
                    }
                    object status = resp.GetCertStatus();
                    ri.producedTime = br.ProducedAt;
                    ri.updateTime = br.ProducedAt;
                    try
                    {
                        // ThisUpdate and NextUpdate are read in separate try blocks; NextUpdate is
                        // nullable and Value throws when it is absent, which leaves nextUpdate
                        // unchanged.
                        ri.thisUpdate= resp.ThisUpdate;
                    }
                    catch (Exception e)
                    {
                    }
                    try
                    {
                        ri.nextUpdate = resp.NextUpdate.Value;
                    }
                    catch (Exception e)
                    {
                    }

                    bool verify_explicit = false;
                    // The signer check runs even after an ID mismatch, and either failure leaves
                    // serverInfo other than ok.
                    if(!checkAncestorValid(br,father, ri, ref verify_explicit))
                    {                           
                        ri.serverInfo = ServerRevocationInformation.compromised_data;
                    }
                    if(ri.serverInfo != ServerRevocationInformation.ok)
                    {
                        // Any earlier problem stops processing here with state still UNKNOWN, but
                        // the cache time is still stamped.
                        ri.timeOfRevocationCached = DateTime.Now;
                        return;
                    }
                    // If everything is correct, we can return status
                    if (status == null || status == (Object)CertificateStatus.Good)
                    {
                        // In BouncyCastle GetCertStatus returns null for a good status, so the
                        // test above covers that case; a signer that passed only through the
                        // explicit checker is carried into the state.
                        if(verify_explicit)
                        {
                            ri.state = RevocationInfo._status.GOOD_EXPLICIT;
                        }
                        else
                        {
                            ri.state = RevocationInfo._status.GOOD;
                        }
                        ri.timeOfRevocationCached = DateTime.Now;
                        // For a good answer, updateTime moves from ProducedAt to the single
                        // response's ThisUpdate; a revoked answer keeps ProducedAt.
                        ri.updateTime = resp.ThisUpdate;
                        ri.data = r;
                    }
                    else if (status is RevokedStatus)
                    {
                        ri.timeOfRevocationCached = DateTime.Now;
                        if(verify_explicit)
                        {
                            ri.state = RevocationInfo._status.REVOKED_EXPLICIT;
                        }
                        else
                        {
                            ri.state = RevocationInfo._status.REVOKED;
                        }
                        ri.data = r;


                        RevokedStatus rs = (RevokedStatus)status;

                        // Revocation date
                        if (rs!= null)
                        {
                            // The revocation time is tagged as UTC without being shifted.
                            ri.revocationTime = DateTime.SpecifyKind(rs.RevocationTime, DateTimeKind.Utc);
                        }
                    }
                    // If else, as the given status is not expected 
                    // we return unknwon
                    else
                    {
                        // Any other status, such as an unknown-status answer, stays UNKNOWN, and
                        // ri.data is not set.
                        ri.state = RevocationInfo._status.UNKNOWN;                                            
                    }
                    break;

                // Each failure code below maps to a serverInfo value, and state stays UNKNOWN for
                // all of them.
                case OCSPRespGenerator.MalformedRequest: // Malformed request
                    ri.serverInfo = ServerRevocationInformation.compromised_data;
                    break;

                case OCSPRespGenerator.InternalError: // Internal error
                    ri.serverInfo = ServerRevocationInformation.server_unknown;
                    break;

                case OCSPRespGenerator.TryLater:                    
                    ri.serverInfo = ServerRevocationInformation.overloaded_server;
                    break;

                case OCSPRespGenerator.SigRequired: // Signature required
                    ri.serverInfo = ServerRevocationInformation.bad_authenticated_server;
                    break;

                case OCSPRespGenerator.Unauthorized: // Unauthorized                    
                    ri.serverInfo = ServerRevocationInformation.bad_authenticated_server;
                    break;

                default: // Failure OCSPRespStatus 
                    // Any status code not listed is reported with its number as an unknown server
                    // state.
                    ri.addExtraInfo("Failure OCSPRespStatus: " + r.Status);
                    ri.serverInfo = ServerRevocationInformation.server_unknown;
                    break;
            }
            return;
        }

        

        /// <summary>
        /// Computes the SHA-1 CertID for c from c's issuer name and cP's public key, and returns
        /// null if any step throws.
        /// </summary>
        public static CertID createCertID(X509Certificate c, X509Certificate cP, ManageCert referencedChain)
        {
            ManageOCSP mOCSP = new ManageOCSP(referencedChain);
            if (cP == null)
            {
                // With no issuer certificate, c's own key is used, as for a self-signed
                // certificate.
                cP = c;
            }
            //Lets copy the certificate's issuer AS TS in order to get bytes easily
            try
            {
                // The issuer name is taken from the re-parsed TBS structure so that its DER
                // encoding can be hashed.
                TbsCertificateStructure tsc = (TbsCertificateStructure)TbsCertificateStructure.GetInstance(new Asn1InputStream(c.GetTbsCertificate()).ReadObject());                
                String str = Convert.ToBase64String((tsc.Issuer).GetEncoded());
                // Only the contents of the public key bit string are hashed, not the full
                // SubjectPublicKeyInfo.
                String pk = Convert.ToBase64String(Org.BouncyCastle.X509.SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(cP.GetPublicKey()).PublicKeyData.GetBytes());
                //Now we're ready to build the CertID
                return mOCSP.generateCertID("SHA1", str, pk,  c.SerialNumber);
                
            }catch(Exception e)
            {
                return null;
            }
        }
        
        
    }
    
}
