/*
 * Fetches a certificate revocation list over HTTP or anonymous LDAP, parses it with BouncyCastle
 * into the public crl field, then checks one serial number against it. obtainCRL or obtainCRL_ldap
 * must have set crl before processCRL is called. Every step reports through the CRLRevocationInfo
 * passed in: serverInfo records the transport and parse outcome, while state and the time fields
 * record the verdict. The raw bytes sit in binaryResp between download and parse, and one static
 * Connection serves the HTTP downloads of all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /// <summary>
    /// Downloads and processes CRLs, either over HTTP or LDAP.
    /// </summary>
    public class ManageCRL
    {
        /// <summary>
        /// Last downloaded body, either the HTTP response or an LDAP attribute value; each fetch
        /// overwrites it.
        /// </summary>
        private byte[] binaryResp;

        /// <summary>
        /// Parsed CRL from the latest successful fetch; the same object is also handed to ri.data.
        /// </summary>
        public X509Crl crl;

        /// <summary>
        /// Process the downloaded CRL. The CRL signature is verified with the issuer key, then the
        /// certificate serial number is looked for among the revoked entries and ri is filled
        /// with the result
        /// </summary>
        /// <param name="isskey">Issuer key</param>
        /// <param name="sn">Serial number of the certificate to check</param>
        /// <param name="ri">The object to fill in with results</param>
        public void processCRL(AsymmetricKeyParameter isskey, BigInteger sn, CRLRevocationInfo ri)
        {
            
            // Signature verification
            try
            {
                // Verify throws when the signature does not match isskey, so reaching the next
                // lines means the CRL was signed with that key.
                crl.Verify(isskey);
                ri.signaturevalid = true;
                ri.authorityvalid = true;
            }
            catch (Exception e)
            {
                ri.addExtraInfo(e.Message);
                // A failed verification returns before any status is set, so state keeps whatever
                // value ri already held.
                ri.serverInfo = ServerRevocationInformation.compromised_data;
                return;
            }
            //Last and final update
            try
            {
                 // Stored as text; a failure here is ignored and leaves thisUpdate unchanged.
                 ri.thisUpdate = crl.ThisUpdate.ToString();
            } catch(Exception e)
            {
            }
            //Next Update: If a new CRL is not published when this date arrives, the last one
            //will be valid anyway.
            try
            {
                // NextUpdate is nullable and Value throws when the CRL has no next update, so in
                // that case the catch leaves nextUpdate as it was.
                ri.nextUpdate = crl.NextUpdate.Value.ToString();
            }
            catch (Exception ex)
            {
            }

            // There are no revoked certificates
            if(crl.GetRevokedCertificates() == null)
            {
                // GetRevokedCertificates returns null when the CRL has no entries, so any serial
                // is good; this early return also skips the updateTime assignment at the end.
                ri.state = RevocationInfo._status.GOOD;
                ri.timeOfRevocationCached = DateTime.Now;
                return;
            }
            // Load all revoked certificates
            X509CrlEntry[] certscrl = new X509CrlEntry[crl.GetRevokedCertificates().Count];           
            // The entries are copied into an array sized from Count; for example, a CRL with 3
            // entries fills indices 0, 1 and 2.
            IEnumerable revokedEntries = crl.GetRevokedCertificates();
            IEnumerator ien = revokedEntries.GetEnumerator();
            int x = 0;
            while (ien.MoveNext())
            {
                certscrl[x] = (X509CrlEntry)ien.Current;
                x++;
            }
            
            // Verification if current certificate is revoked
            bool found = false;
            for(int i = 0; i < certscrl.Length; i++)
            {               
              
                // Serial numbers compare by BigInteger value, and the first matching entry decides
                // the result.
                if(certscrl[i].SerialNumber.Equals(sn))
                {
                    ri.state = RevocationInfo._status.REVOKED;
                    ri.timeOfRevocationCached = DateTime.Now;
                    // CRL entry dates are taken as UTC; SpecifyKind only tags the value and does
                    // not shift it.
                    ri.revocationTime = DateTime.SpecifyKind(certscrl[i].RevocationDate, DateTimeKind.Utc);
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                // No entry matched the serial, so the certificate is good as of this CRL.
                ri.state = RevocationInfo._status.GOOD;
                ri.timeOfRevocationCached = DateTime.Now;
            }
            // Reached only when the CRL lists entries; it records when this CRL was issued.
            ri.updateTime = crl.ThisUpdate;         
        }


        /// <summary>
        /// This method tries to download and parse the crl from a given url
        /// </summary>
        /// <param name="dir">CRL URL</param>
        /// <param name="ri">The object to fill in with results</param>
        public void obtainCRL(string dir,CRLRevocationInfo ri)
        {
            // Reset first so that a failure in either later step is not hidden by a value left
            // from an earlier call on the same ri.
            ri.serverInfo = ServerRevocationInformation.unknown;
            //First the CRL is downloaded
            try
            {
                int status = 0;
                // DoGet fills status through the ref argument; only a thrown exception counts as
                // an unreachable server.
                binaryResp = conexion.DoGet(dir, ref status);
                ri.serverStatus = status;
                // A 4xx answer is noted, but parsing still runs afterwards and sets serverInfo
                // either way.
                if(status >=400 && status <=499)
                {
                    ri.serverInfo = ServerRevocationInformation.bad_url_server;
                }
            }
            catch (Exception exc)
            {
                // Error accessing
                ri.addExtraInfo("Connection failure: " + exc.Message);
                ri.serverInfo = ServerRevocationInformation.unaccesible_server;                
                return;
            }
            // The CRL is parsed
            try
            {
                Org.BouncyCastle.X509.X509CrlParser pars = new X509CrlParser();               
                // ReadCrl takes the raw bytes as returned; on success the same object goes to both
                // crl and ri.data, and any exception becomes invalid_data with crl left as it was.
                crl = pars.ReadCrl(binaryResp);
                ri.responseIsDownloaded = true;
                ri.serverInfo = ServerRevocationInformation.ok;
                ri.data = crl;
            }
            catch (Exception e)
            {
                // Invalid data
                ri.addExtraInfo("Bad response: " + e.Message);
                ri.serverInfo = ServerRevocationInformation.invalid_data;                
        }


        }
        // URI must be LDAP
        public bool isLdapUri(String URI)
        {
            return URI.ToLower().StartsWith("ldap");
        }

        /// <summary>
        /// Fetches a CRL from an LDAP URL of the form shown below. It splits out host, base DN,
        /// attributes, scope and filter, binds anonymously, searches, and parses the first binary
        /// attribute value that reads as a CRL.
        /// </summary>
        public void obtainCRL_ldap(String ldap, CRLRevocationInfo ri)
        {

            // LDAP URI Parsing
            String host = null;
            String dn = null;
            String attribute = null;
            String scope = null;
            String filter = null;

            try
            {
                // Format ldap://[host]:[port]/[baseDN]?[attributes]?[scope]?[filter]?
                if (!ldap.StartsWith("ldap"))
                {                    
                    // The prefix test here is case-sensitive, and both early returns in this block
                    // end the call without touching serverInfo.
                    return;
                }
                String[] components = ldap.Split(("//").ToCharArray());

                if (components.Length < 4)
                {                    
                    return;
                }

                host = components[2];
                // The separator string holds a backslash and a question mark, so either character
                // splits. The pieces fill dn, attribute, scope and filter in that order and any
                // fifth piece is ignored; for example, "cn=CA?crl" sets dn and attribute and
                // leaves scope and filter null.
                String[] components2 = components[3].Split(("\\?").ToCharArray());
                for (int j = 0; j < components2.Length; j++)
                {
                    switch (j)
                    {
                        case 0: dn = components2[j]; break;
                        case 1: attribute = components2[j]; break;
                        case 2: scope = components2[j]; break;
                        case 3: filter = components2[j]; break;
                    }
                }
            }
            catch (Exception e)
            {
                // A parsing error does not stop the method; any field still null is handled
                // further on, and a null dn ends the call at the DN check.
                ri.addExtraInfo("Problem parsing LDAP URI");
            }

            LdapConnection ldapConnection = null;

            try
            {
                // initializeLDAP rethrows any bind failure, which lands in the catch and leaves
                // ldapConnection null.
                ldapConnection = initializeLDAP(host);
            }
            catch (Exception e)
            {
                ri.addExtraInfo("Problem connecting LDAP: " + e.Message);
                ri.serverInfo = ServerRevocationInformation.unaccesible_server;
            }

            //If it is not possible to build the LDAP connection 
            if (ldapConnection == null)
            {
                // Covers the failed-bind case, where serverInfo has already been set to
                // unaccesible_server.
                return;
            }

            //Build the LDAP search
            SearchRequest searchReciept = new SearchRequest();            
            // The search needs a base DN; without one the result is reported as incomplete
            // revocation information.
            if (dn == null)
            {
                ri.addExtraInfo("No DN for search");
                            ri.serverInfo = ServerRevocationInformation.incomplete_rev_information;
                return;
            }
            

            try
            {
                // Percent-escapes from the URL are decoded, so "cn=CA%20One" becomes "cn=CA One".
                String dn2 = System.Web.HttpUtility.UrlDecode(dn);
                searchReciept.DistinguishedName = dn2;

                // Scope matching ignores case: "one" and "sub" select one-level and subtree
                // searches, while null, empty or any other text falls back to a base search of the
                // DN itself.
                if (scope != null && scope.Equals("one", StringComparison.CurrentCultureIgnoreCase))
                {                    
                    searchReciept.Scope = System.DirectoryServices.Protocols.SearchScope.OneLevel;
                }
                else if (scope != null && scope.Equals("sub", StringComparison.CurrentCultureIgnoreCase))
                {                    
                    searchReciept.Scope = System.DirectoryServices.Protocols.SearchScope.Subtree;
                }
                else
                {                    
                    searchReciept.Scope = System.DirectoryServices.Protocols.SearchScope.Base;
                }
                searchReciept.Attributes.Clear();
                // With no attribute list, every attribute is requested through "*"; a list such as
                // "a,b" requests a and b.
                String[] req_attrs = new String[] { "*"};
                if (attribute != null && !attribute.Equals(""))
                {
                    req_attrs = attribute.Split((",").ToCharArray());
                }
                
                for (int i = 0; i < req_attrs.Length; i++)
                {                    
                    searchReciept.Attributes.Add(req_attrs[i]);
                }
                
                // Any non-null filter, even an empty one, replaces the match-all default.
                String Strfilter = "(objectClass=*)";
                if (filter != null)
                {
                    Strfilter = filter;
                }
                searchReciept.Filter = Strfilter;
                
            }
            catch (Exception e)
            {
                ri.addExtraInfo(e.Message);
                // An error while building the request is reported as a bad URL.
                ri.serverInfo = ServerRevocationInformation.bad_url_server;
                return;
            }

            //Build the LDAP request and send        
            try
            {
                SearchResponse response = (SearchResponse)ldapConnection.SendRequest(searchReciept);
                // The flag is cleared before results are read, so it ends true only if some
                // attribute parses as a CRL; if none does, serverInfo keeps its earlier value.
                ri.responseIsDownloaded = false;
                for (int i = 0; i < response.Entries.Count; i++)
                {
                    System.DirectoryServices.Protocols.SearchResultAttributeCollection atributoscoleccction = response.Entries[i].Attributes;
                    foreach (DictionaryEntry attibEntry in atributoscoleccction)
                    {
                        DirectoryAttribute atribValue = (DirectoryAttribute)attibEntry.Value;
                        // Only a binary first value is tried; text attributes and any further
                        // values are skipped.
                        if (!(atribValue[0] is byte[]))
                        {
                            continue;
                        }
                        binaryResp = (byte[])atribValue[0];
                        try
                        {
                            Org.BouncyCastle.X509.X509CrlParser pars = new X509CrlParser();
                            crl = pars.ReadCrl(binaryResp);
                            ri.responseIsDownloaded = true;
                            ri.serverInfo = ServerRevocationInformation.ok;
                            ri.data = crl;
                            // This break leaves only the attribute loop; the entry loop carries
                            // on, so a later entry with a parsable value would replace crl and
                            // ri.data.
                            break;
                        }
                        catch (Exception e)
                        {
                            ri.addExtraInfo("Bad response: " + e.Message);
                            // A value that fails to parse marks invalid_data, but the next
                            // attribute is still tried, and a later success resets serverInfo to
                            // ok.
                            ri.serverInfo = ServerRevocationInformation.invalid_data;
                        }
                        if (ri.responseIsDownloaded)
                        {                            
                            break;
                        }
                    }
                }         
            }
            catch (Exception e)
            {
                // A failure in the search or in reading its results is reported as invalid data
                // rather than as an unreachable server.
                ri.addExtraInfo("Error in LDAP consult: " + e.Message);
                ri.serverInfo = ServerRevocationInformation.invalid_data;
            }                       
        }

        /// <summary>
        /// Opens an LDAP v3 connection to host without SSL and binds anonymously with empty
        /// credentials; Bind throws on failure and the exception goes to the caller.
        /// </summary>
        private LdapConnection initializeLDAP(String host)
        {
            try
            {
                LdapDirectoryIdentifier ldapIdent = new LdapDirectoryIdentifier(host);
                NetworkCredential ncred = new NetworkCredential(string.Empty, string.Empty);
                LdapConnection lconection = new LdapConnection(ldapIdent);
                lconection.SessionOptions.ProtocolVersion = 3; // LDAP v3
                lconection.SessionOptions.SecureSocketLayer = false;
                lconection.Credential = ncred;
                lconection.AuthType =AuthType.Anonymous;
                lconection.Bind();
                return lconection;
            }
            catch (Exception e)
            {
                throw e;
            }            
        }

        /// <summary>
        /// One Connection is shared by all ManageCRL instances for their HTTP downloads.
        /// </summary>
        private static Connection conexion = new Connection();

    }
}
