using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Cms;

using System;
using System.Security.Cryptography.X509Certificates;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /// <summary>
    /// Class to build the list of certificates between the certificate signer and its CA.
    /// </summary>
    public class X509CertificateChain
    {
        /// <summary>
        /// List cert store with the list of certificates.
        /// </summary>
        private List<X509Certificate> _middleCerts;
        /// <summary>
        /// List cert store with the roots certificates.
        /// </summary>
        private List<X509Certificate> _rootsCerts;
        /// <summary>
        /// List cert store that merges the Middle and Root certificates. Root certificates take precedience to avoid having multiple certificates.
        /// </summary>
        private List<X509Certificate> allCertificates;
        /// <summary>
        /// List of certificates which conforms the chain to the signer certificate.
        /// </summary>
        public List<X509Certificate> chain;
        /// <summary>
        /// List of booleans to indicate if the certificate in the same index on the chain list has been downloaded from the server (true) or is included on the certificate list (false).
        /// </summary>
        public List<bool> chainCertDownloaded;
        /// <summary>
        /// List of statuses associated to the chain.
        /// </summary>
        public List<X509ChainStatus> ChainStatus;
        /// <summary>
        /// Indicates if the mode of try to download the parent on case of some certificates unavailable.
        /// </summary>
        private bool _autoDownloadParent;
        /// <summary>
        /// Dictionary with the URIs and its certificates downloaded temporally for check if the certificate parents available in the server changes on process.
        /// </summary>
        private Dictionary<string, List<X509Certificate>> downloadCertUris;

        /// <summary>
        /// Set the mode to download (true) or not (false) the parent.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void setAutoDownloadParent(bool mode){
            _autoDownloadParent = mode;
        }

        /// <summary>
        /// Constructor of the X509CertificateChain
        /// </summary>
        public X509CertificateChain()
        {
            _middleCerts = new List<X509Certificate>();

            _rootsCerts = new List<X509Certificate>();

            allCertificates = new List<X509Certificate>();

            chain = new List<X509Certificate>();

            chainCertDownloaded = new List<bool>();

            ChainStatus = new List<X509ChainStatus>();
        }

        /// <summary>
        /// Load a range of certificates for the chain. Allows download missing certificates for completing the chain.
        /// Use the param autoDownloadParent to enable or disable this function when the Build method is called.
        /// </summary>
        /// <param name="certs">The list of certificates to add to the chain.</param>
        public void LoadCertificates(params X509Certificate[] certs){
            _middleCerts.AddRange(certs);
        }

        /// <summary>
        /// Load a range of certificates for the chain. Allows download missing certificates for completing the chain.
        /// Use the param autoDownloadParent to enable or disable this function when the Build method is called.
        /// </summary>
        /// <param name="certs">The list of certificates to add to the chain.</param>
        public void LoadCertificates(IEnumerable<X509Certificate> certs){
            _middleCerts.AddRange(certs);
        }

        /// <summary>
        /// Set a range of certificates as trusted. Allows the chain finish when certificate is included on this roots list.
        /// </summary>
        /// <param name="certs">The list of certificates to add as trusted roots.</param>
        public void LoadTrustedCertificates(params X509Certificate[] certs){
            _rootsCerts.AddRange(certs);
        }

        /// <summary>
        /// Set a range of certificates as trusted. Allows the chain finish when certificate is included on this roots list.
        /// </summary>
        /// <param name="certs">The list of certificates to add as trusted roots.</param>
        public void LoadTrustedCertificates(IEnumerable<X509Certificate> certs){
            _rootsCerts.AddRange(certs);
        }


        /// <summary>
        /// Build the full certificates store to allow findCertificateParent operation.
        /// </summary>
        private void buildAllCertificates(){
            allCertificates.Clear();

            Dictionary<string, X509Certificate> hashcerts = new Dictionary<string, X509Certificate>();

            string hashCert;

            // First roots
            foreach (X509Certificate cert in _rootsCerts){

                hashCert = Utils.ToHex(DigestUtilities.CalculateDigest("SHA256", cert.GetEncoded()));

                if(!hashcerts.ContainsKey(hashCert)){
                    hashcerts.Add(hashCert, cert);
                }
            }

            // After middle certificates
            foreach (X509Certificate cert in _middleCerts) {
                hashCert = Utils.ToHex(DigestUtilities.CalculateDigest("SHA256", cert.GetEncoded()));
                
                if(!hashcerts.ContainsKey(hashCert)){
                    hashcerts.Add(hashCert, cert);
                }
            }

            // Merge of both lists without duplicates
            allCertificates.AddRange(hashcerts.Values);
        }

        /// <summary>
        /// Build the certification chain for a certificate.
        /// Check that the certificate is right, that each certificate is included on the certificate parent.
        /// Verify the flags in each intermediate certificates. Try to download parent certificate when it is not included.
        /// </summary>
        /// <param name="certificate">The certificate to check the chain.</param>
        /// <returns>true if it created a full chain and the certificate has not bad status.</returns>
        public bool Build(X509Certificate certificate)
        {
            chain.Clear();
            chainCertDownloaded.Clear();

            X509Certificate certFound = certificate;

            X509Certificate cert = certFound;

            // Build the store of covered certificates
            buildAllCertificates();

            // Clear the state of the certification chain
            ChainStatus.Clear();

            bool lastCertDownloaded = false;

            // To check
            List<X509Certificate> parentsFound = new List<X509Certificate>();
            List<CertSha1Id> hashCertsFound = new List<CertSha1Id>();

            while (certFound != null && !IsSelfSigned(certFound))
            {
                cert = certFound;
                chain.Add(certFound);
                chainCertDownloaded.Add(lastCertDownloaded);

                hashCertsFound.Add(CertSha1Id.Create(certFound));
                
                lastCertDownloaded = false;

                // Search the parent
                parentsFound.Clear();
                certFound = FindCertificateParent(certFound, null, hashCertsFound, _autoDownloadParent);

                if (certFound == null &&  _autoDownloadParent)
                {
                    // Try to download
                    tryDownloadParent(cert, parentsFound);

                    lastCertDownloaded = true;

                    certFound = FindCertificateParent(cert, parentsFound, hashCertsFound, false);
                }
            }

            if (certFound != null)
            {
                chain.Add(certFound);
                chainCertDownloaded.Add(lastCertDownloaded);
            }

            // Validity of certificates in chain

            for (int i = 0; i < chain.Count; i++) {
                X509Certificate cert1 = chain[i];
                if (!IsValid(cert1)) {
                   throw new Exception("Certificate invalid");
                }
            }

            X509Certificate lastCert = chain[chain.Count - 1];
            bool rootFound = IsSelfSigned(lastCert);

            if (rootFound)
            {
                // But not confiable
                if (!_rootsCerts.Contains(lastCert))
                {
                    ChainStatus.Add(createStatus(X509ChainStatusFlags.UntrustedRoot));
                }
            }
            else
            {
                ChainStatus.Add(createStatus(X509ChainStatusFlags.PartialChain));
            }

            // Verificacion de los flags CA en los certificados
            if (!VerifyCAFlags(rootFound)) {
                ChainStatus.Add(createStatus(X509ChainStatusFlags.InvalidBasicConstraints));
            }

            return ChainStatus.Count == 0;
        }

        /// <summary>
        /// Auxiliar function to create the reported statuses.
        /// </summary>
        /// <param name="x509ChainStatusFlags">The status flag.</param>
        /// <returns>A X509ChainStatus with the flag defined.</returns>
        private X509ChainStatus createStatus(X509ChainStatusFlags x509ChainStatusFlags)
        {
            return new X509ChainStatus() {Status = x509ChainStatusFlags};
        }

        /// <summary>
        /// Verify if the certificates except signer and not-CA are right on the BasicConstraints.
        /// Each leven have a limit and other thinks as if it is the CA.
        /// </summary>
        /// <param name="rootFound">Define the chain as closed when a root certificate was found.</param>
        /// <returns>true if it is verified.</returns>
        private bool VerifyCAFlags(bool rootFound) {
            int chainCount = chain.Count - 1;
            if (rootFound)
                chainCount--;

            if (chainCount > 0) {
                for (int i = 1; i <= chainCount; i++) {
                    try {

                        X509Certificate cert = chain[i];

                        // Roots or frontier CA do not need to be validated for this
                        if (cert.Version > 2) {
                            Asn1OctetString ext = cert.GetExtensionValue(new DerObjectIdentifier(X509Extensions.BasicConstraints.Id));
                            if (ext != null) {
                                BasicConstraints bc = BasicConstraints.GetInstance(X509ExtensionUtilities.FromExtensionValue(ext));
                                if (bc == null || !bc.IsCA())
                                    return false;

                                if (bc.PathLenConstraint != null)
                                    if (bc.PathLenConstraint.CompareTo(new BigInteger((i - 1).ToString())) < 0)
                                        return false;
                            } else {
                                return false;
                            }
                        }
                    } catch (Exception e) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// To implement the validity of the certificate. Allows implement a more restrictive validation in another class.
        /// </summary>
        /// <param name="x">The certificate to validate</param>
        /// <returns>true if it is a valid certificate (by default always returns true).</returns>
        private bool IsValid(X509Certificate x) {
            return true;
        }

        /// <summary>
        /// Find the parent certificate.
        /// </summary>
        /// <param name="x">The certificate to find the parent.</param>
        /// <param name="otherCertificates">Other relation of certificates should be used to find the parent.</param>
        /// <param name="alreadyFound">The list of certificates which have been already found on another process.</param>
        /// <param name="skipBadParent">Allow to continue without this parent.</param>
        /// <returns>The parent certificate. null if it can not be found.</returns>
        private X509Certificate FindCertificateParent(X509Certificate x, List<X509Certificate> otherCertificates, List<CertSha1Id> alreadyFound, bool skipBadParent)
        {
            bool intregrityValid = true;

            X509Certificate foundCert = null;

            foreach (X509Certificate parent in allCertificates)
            {
                if (alreadyFound != null && alreadyFound.Contains(CertSha1Id.Create(parent)))
                    continue;

                if (IsParent(x, parent, ref intregrityValid))
                {
                    foundCert = parent;

                    // Cortamos si encontramos uno valido
                    if (intregrityValid)
                        break;
                }
            }

            if (otherCertificates != null)
            {
                if (foundCert == null || !intregrityValid)
                {
                    // first other found and not in the alreadyFound
                    CertSha1Id hashCert = CertSha1Id.CreateEmpty();

                    foreach (X509Certificate cert in otherCertificates)
                    {
                        hashCert.Reuse(cert);

                        if (alreadyFound == null || !alreadyFound.Contains(hashCert))
                        {
                            if (IsParent(x, cert, ref intregrityValid))
                            {
                                foundCert = cert;

                                if(intregrityValid){
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (!intregrityValid)
            {
                // The signature of the parent is not valid
                if (skipBadParent)
                    return null;
                ChainStatus.Add(createStatus(X509ChainStatusFlags.NotSignatureValid));
            }

            return foundCert;
        }

        /// <summary>
        /// Try to download the parent certificate lifting audia information descriptors.
        /// </summary>
        /// <param name="x">The certificate to download the parent cert.</param>
        /// <param name="foundCertificates">The list of certificates where we should append the parent certificate. If found.</param>
        private void tryDownloadParent(X509Certificate x, List<X509Certificate> foundCertificates)
        {
            Asn1Object obj = null;
            string url = null;

            try {

                if(downloadCertUris == null){
                    downloadCertUris = new Dictionary<string, List<X509Certificate>>();
                }
                obj = CryptoUtils.GetExtensionValue(x, X509Extensions.AuthorityInfoAccess.Id);

                if (obj == null)
                    return;

                AuthorityInformationAccess xaia = AuthorityInformationAccess.GetInstance(obj);

                foreach (AccessDescription accessDescriptor in xaia.GetAccessDescriptions())
                {
                    if (accessDescriptor.AccessMethod.Equals(AccessDescription.IdADCAIssuers))
                    {
                        GeneralName gn = accessDescriptor.AccessLocation;

                        if (gn.TagNo == GeneralName.UniformResourceIdentifier)
                        { // Identificador de recurso universal
                            url = gn.Name.ToString();
                            if (url != null)
                            {

                                // Iniciamos descarga del certificado
                                if (downloadCertUris.ContainsKey(url))
                                {
                                    foundCertificates.AddRange(downloadCertUris[url]);
                                }
                                else
                                {
                                    X509Certificate cert = null;

                                    try
                                    {
                                        byte[] rawCert = null;
                                        rawCert = new Connection().DoGet(url);

                                        if (rawCert == null)
                                            return;

                                        // Comprobamos si es un PKCS#7 (Collection)
                                        bool pkcs7 = false;

                                        try
                                        {
                                            CmsSignedData cms = new CmsSignedData(rawCert);

                                            foreach(X509Certificate cert1 in cms.GetCertificates("COLLECTION").GetMatches(null)){
                                                foundCertificates.Add(cert1);
                                            }

                                            pkcs7 = true;
                                        }
                                        catch (Exception ex)
                                        {

                                        }

                                        if (!pkcs7)
                                        {
                                            // First try and in DER
                                            try
                                            {
                                                cert = new X509CertificateParser().ReadCertificate(rawCert);
                                                if (cert != null)
                                                {
                                                    foundCertificates.Add(cert);
                                                }
                                            }
                                            catch (Exception ex)
                                            {

                                            }
                                        }

                                        // If we haven't got the cert from the memory storage, save it
                                        List<X509Certificate> certsTemp = new List<X509Certificate>();

                                        // We need a new list and don't pass the same reference!
                                        certsTemp.AddRange(foundCertificates);

                                        downloadCertUris.Add(url, certsTemp);

                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                            }
                        }
                    }
                }
            } catch(Exception e) {
            }
        }

        /// <summary>
        /// Determine if a certificate is parent of other or not,
        /// compare the and names between the potential child and parent.
        /// </summary>
        /// <param name="child">The certificate to check as children.</param>
        /// <param name="parent">The certificate to check as parent.</param>
        /// <param name="signatureIntegrity">Define if the signature was valiated (true) or nor (false).</param>
        /// <returns>true if the certificate was the parent and false if it is not.</returns>
        private bool IsParent(X509Certificate child, X509Certificate parent, ref bool signatureIntegrity) {
            if (!parent.SubjectDN.Equivalent(child.IssuerDN))
            {
                return false;
            }

            signatureIntegrity = Verify(child, parent.GetPublicKey());

            return true;
        }

        /// <summary>
        /// Verify for a key is the correct for a certificate.
        /// </summary>
        /// <param name="child">The certificate to validate.</param>
        /// <param name="key">The key to check with the certificate signer.</param>
        /// <returns>true if the key verifies the signature of the certificate.</returns>
        private bool Verify(X509Certificate child, AsymmetricKeyParameter key) {
            try {
                child.Verify(key);

                return true;
            } catch(Exception ex){
            }
            
            return false;
        }

        /// <summary>
        /// Indicates if the certificate send as parameter is auto signed.
        /// </summary>
        /// <param name="x">The certificate to check.</param>
        /// <returns>true if the certificate is self signed.</returns>
        private bool IsSelfSigned(X509Certificate x) {
            return (x.IssuerDN.Equivalent(x.SubjectDN) && Verify(x, x.GetPublicKey()));
        }
    }
}
