/*
 * Represents one signer of a CMS structure and evaluates it. SetupChain gathers candidate
 * certificates from this CMS, its enclosing structures and any global PDF store. It then picks a
 * validation time, builds the signer's chain in a ManageCert and calls update_revocation, which
 * uses embedded revocation data first and fetches it for the whole chain when that is missing or
 * invalid. Callers should run SetupChain before the getters that read match.signerCert or mgcert.
 * The digest getters choose between this signer's own digests and the container's global ones, and
 * fillEpes separately parses the commitment and signature policy attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;

using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509.Store;
using System.Security.Cryptography;

using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Revocation;
using Org.Melrotor.MisaTo.API_verificacion.Common;
using Org.Melrotor.MisaTo.API_verificacion.Interfaces;
using Org.Melrotor.MisaTo.API_verificacion.CAdES;
using System.Security.Cryptography.X509Certificates;

namespace Org.Melrotor.MisaTo.API_verificacion.CAdES
{
    public class CmsSigner : ICmsSigner // firma en CMS
    {
        /// <summary>
        /// Source of the attributes read here: unsigned ones give timestamps and embedded
        /// revocation data, signed ones give signing time and EPES attributes.
        /// </summary>
        public SignerInformation sig; // la información de la firma CMS
        /// <summary>
        /// Replaced by a new instance in SetupChain, so anything set on the initial instance is
        /// discarded once the chain is built.
        /// </summary>
        public ManageCert mgcert = new ManageCert();
        public SignMatch match = new SignMatch();
        /// <summary>
        /// Cleared and refilled on each SetupChain call, so repeated calls do not pile up
        /// certificates.
        /// </summary>
        public X509Certificate2Collection extracert = new X509Certificate2Collection();
        /// <summary>
        /// Set only by the three-argument constructor; the two-argument one leaves it false.
        /// </summary>
        public bool isCounterSigner;
        public Cms reference;
        private EpesData epesFirmante;
        public List<Cms> cmsChilds = new List<Cms>();
        public List<CmsSigner> sinfoChilds = new List<CmsSigner>();
        /// <summary>
        /// True only when revocation data was embedded in the signature and is valid; see the end
        /// of update_revocation.
        /// </summary>
        public bool revocationFromCades = false;
        public CmsSigner(SignerInformation si, Cms cms, bool isCounterSigner) : this(si, cms)
        {
            this.isCounterSigner = isCounterSigner;
        }

        public CmsSigner(SignerInformation si, Cms cms)
        {
            this.sig = si;
            reference = cms;
            this.match = new SignMatch();
        }


        /// <summary>
        /// The certificate pool is this signer's internal certificates, plus the caller's certs
        /// when non-empty, plus every certificate found recursively through the enclosing
        /// structure, plus the global PDF store.
        /// </summary>
        public void SetupChain(Org.BouncyCastle.X509.X509Certificate signerCert,
                               List<Org.BouncyCastle.X509.X509Certificate> certs)
        {
            match.signerCert = signerCert;
            // The returned list is appended to below, so the caller's and enclosing certificates
            // end up in the same list as the internal ones.
            List<Org.BouncyCastle.X509.X509Certificate> extra = CryptoUtils.getAllInternalX509(reference.originalCMS, sig);
            if (certs != null && certs.Count > 0)
            {
                extra.AddRange(certs);
            }
            if (reference.backreference != null)
            {
                List<Org.BouncyCastle.X509.X509Certificate> inner = reference.backreference.getAllInternalX509Recursive();
                extra.AddRange(inner);
            }

            extracert.Clear();
            foreach (Org.BouncyCastle.X509.X509Certificate cert in extra)
            {
                extracert.Add(CryptoUtils.X509_BC2MS(cert));
            }
            // Add certificates attached to PDF at any signature level 
            if (reference.reference.reference.reference.globalCertStores != null)
            {
                // Reached through four levels of reference, which assumes every level is non-null.
                foreach (Org.BouncyCastle.X509.X509Certificate cert in reference.reference.reference.reference.globalCertStores.extra)
                {
                    extracert.Add(CryptoUtils.X509_BC2MS(cert));
                }
            }

            mgcert = new Org.Melrotor.MisaTo.NortaRio.Revocation.ManageCert();
            mgcert.SetCertificate(match.signerCert);
            // http://archive.nsonb.com/issue%201/pdf/xades.pdf  3.2.2.2 Request for archived revocation informatio
            // estampaciones de xades-t sin revinfo la firma no es valida (LT) pero si es valida xades-t ,se usa el certificado de
            // la estampacion como referencia para las listas de revocacion
            DateTime? vtime = null;
            // The validation time is the first source that yields a value, in this order: an
            // attached timestamp token, this CMS's own timestamp info when it is itself a
            // timestamp, the signing-time attribute, and the PDF date.
            List<CmsSignedData> tsas = CryptoUtils.getSignedData(sig.UnsignedAttributes, "timeStampToken");
            if (tsas != null && tsas.Count > 0)
            {
                try
                {
                    // Only the first timestamp token is used; its signed content is decoded as
                    // TSTInfo, and GenTime is converted to local time.
                    Org.BouncyCastle.Asn1.Tsp.TstInfo tstInfo = Org.BouncyCastle.Asn1.Tsp.TstInfo.GetInstance(Asn1Object.FromByteArray((byte[])tsas[0].SignedContent.GetContent()));
                    vtime = tstInfo.GenTime.ToDateTime().ToLocalTime();
                }
                catch (Exception)
                {
                    // A token that fails to parse is ignored, so the fallbacks below still run.
                    vtime = null;
                }
            }

            if ((!vtime.HasValue) && (reference.isTs))
            {
                vtime = reference.tinfo.GenTime.ToDateTime().ToLocalTime();
            }

            if (!vtime.HasValue)
            {
                vtime = CryptoUtils.getSigningTime(sig.SignedAttributes);
            }

            if ((!vtime.HasValue) && (reference.isPDF))
            {
                vtime = reference.pdfData.datePDF;
            }
            
            // The extra store is assigned before BuildChain runs, and the time reference is
            // applied after the chain is built.
            mgcert.ExtraStore = extracert;            
            mgcert.BuildChain();
            // When no source gave a time, no time reference is set.
            if (vtime.HasValue)
            {
                mgcert.SetTimeReference(vtime.Value);
            }
            // Revocation checking runs last, once the chain and time reference exist.
            update_revocation();
        }

        /// <summary>
        /// Works only when both sig and mgcert are non-null; otherwise revocationFromCades keeps
        /// its previous value.
        /// </summary>
        public void update_revocation()
        {
            if (sig != null && mgcert != null)
            {
                bool attached = false;
                attached = mgcert.GetRevocation4Signer(sig);
                // Online retrieval runs when nothing was attached, or when what was attached is
                // not valid.
                if (!attached || (!mgcert.hasValidRevocationInfo()))
                {
                    // if there is no revinfo inside signature or there is not valid revinfo try to get it online
                    Cms cms = reference;
                    // Climbs to the outermost Cms; if any enclosing object is not a Cms, cms
                    // becomes null and no file status is touched.
                    while (cms.backreference != null)
                    {
                        if (cms.backreference is Cms)
                        {
                            cms = (Cms)cms.backreference;
                            continue;
                        }
                        else
                        {
                            cms = null;
                            break;
                        }
                    }
                    FileData2 fileData = null;
                    FileData2.status st = FileData2.status.CHECKING_REVOCATION;
                    // The previous status is saved so it can be restored once the online lookup
                    // finishes.
                    if (cms != null && cms.reference != null && cms.reference.reference != null)
                    {
                        fileData = cms.reference.reference;
                        st = fileData._status;
                    }
                    if (fileData != null)
                    {
                        fileData.change_status(FileData2.status.CHECKING_REVOCATION);
                    }
                    // The status is set to CHECKING_REVOCATION only for the duration of this call.
                    mgcert.GetRevocation4Chain();
                    if (fileData != null)
                    {
                        fileData.change_status(st);
                    }
                }
                // Non-short-circuit AND: validity is checked even when nothing was attached, and
                // the result is true only when both hold.
                revocationFromCades = mgcert.hasValidRevocationInfo() & attached;
            }
        }

        /// <summary>
        /// Timestamps and some top-level PDF signatures use the container's global digest instead
        /// of this signer's match digest; see digestFromGlobal.
        /// </summary>
        public BaseDigest getDataDigest()
        {
            if (digestFromGlobal())
            {
                return reference.GlobalCmsDigest;
            }
            return match.dataDigest;
        }

        /// <summary>
        /// Counterpart of getDataDigest for the comparison digest, using the same global-or-own
        /// decision.
        /// </summary>
        public BaseDigest getExternalDigest()
        {
            if (digestFromGlobal())
            {
                return reference.GlobalCmsDigestCMP;
            }
            return match.dataDigestCMP;
        }

        /// <summary>
        /// Returns true for a timestamp CMS, or for a top-level signature (no backreference) in a
        /// PDF_SIGNED container whose PDF data is SHA-1. Any exception while reading the reference
        /// chain yields false.
        /// </summary>
        private bool digestFromGlobal()
        {
            if (this.reference.isTs)
            {
                return true;
            }
            try
            {
                if ((this.reference.reference.tipo == firmaContenedor.Tipo.PDF_SIGNED)
                    && (this.reference.backreference == null) && (this.reference.pdfData.isSHA1))
                {
                    return true;
                }
            }
            catch
            {
                // reference can be null for some objects
            }
            return false;
        }

	/// <summary>
	/// Relies on match.signerCert, which SetupChain sets. The first ToString argument reverses the
	/// order of the DN components.
	/// </summary>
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

        /// <summary>
        /// Reads only the signed signing-time attribute and returns null when there are no signed
        /// attributes, unlike the wider fallback used in SetupChain.
        /// </summary>
        public DateTime? getSigningTime()
        {
            if ((sig != null) && (sig.SignedAttributes != null))
            {
                return CryptoUtils.getSigningTime(sig.SignedAttributes);
            }
            return null;
        }

        public SignMatch getMatch()
        {
            return match;
        }

        public bool IsAttachedRevocation()
        {
            return revocationFromCades;
        }

        /// <summary>
        /// Leaves epesFirmante untouched unless the signed attributes hold a commitment type or a
        /// signing policy attribute. Since &amp;&amp; binds tighter, the test is "attribs is null,
        /// or neither attribute exists".
        /// </summary>
        public void fillEpes()
        {
            if (sig.SignedAttributes == null)
            {
                return;
            }
            Hashtable attribs = sig.SignedAttributes.ToHashtable();
            if ((attribs == null) ||
                !attribs.ContainsKey(CryptoUtils.OID.getDOI("commitmentType")) &&
                !attribs.ContainsKey(CryptoUtils.OID.getDOI("idSigningPolicy")))
            {
                return;
            }

            epesFirmante = new EpesData();
            // Either attribute may be missing, so each is looked up and null-checked on its own.
            Org.BouncyCastle.Asn1.Cms.Attribute commitAttribute = (Org.BouncyCastle.Asn1.Cms.Attribute)attribs[CryptoUtils.OID.getDOI("commitmentType")];
            if (commitAttribute != null)
            {
                // Only the first attribute value is parsed, and its CommitmentTypeID is compared
                // by dotted OID string against six known commitment types.
                CommitmentTypeIndication commitmentType = CommitmentTypeIndication.GetInstance(commitAttribute.AttrValues[0].ToAsn1Object());
                epesFirmante.hasCommitment = true;
                if (commitmentType.CommitmentTypeID.Id == CryptoUtils.OID.getDOI("proofOfOrigin").Id)
                {
                    epesFirmante.signerCommitment = SignerCommitments.proofOfOrigin;//"Origen de la firma";
                }
                else if (commitmentType.CommitmentTypeID.Id == CryptoUtils.OID.getDOI("proofOfReceipt").Id)
                {
                    epesFirmante.signerCommitment = SignerCommitments.proofOfReceipt;//"Recibo de documento firmado";
                }
                else if (commitmentType.CommitmentTypeID.Id == CryptoUtils.OID.getDOI("proofOfDelivery").Id)
                {
                    epesFirmante.signerCommitment = SignerCommitments.proofOfDelivery;//"Envío de documento firmado";
                }
                else if (commitmentType.CommitmentTypeID.Id == CryptoUtils.OID.getDOI("proofOfSender").Id)
                {
                    epesFirmante.signerCommitment = SignerCommitments.proofOfSender;//"Origen de documento firmado";
                }
                else if (commitmentType.CommitmentTypeID.Id == CryptoUtils.OID.getDOI("proofOfApproval").Id)
                {
                    epesFirmante.signerCommitment = SignerCommitments.proofOfApproval;//"Aprobación de documento firmado";
                }
                else if (commitmentType.CommitmentTypeID.Id == CryptoUtils.OID.getDOI("proofOfCreation").Id)
                {
                    epesFirmante.signerCommitment = SignerCommitments.proofOfCreation;//"Creación de documento firmado";
                }
                else
                {
                    // An unknown commitment OID clears hasCommitment, so a present but
                    // unrecognised commitment reads as having none.
                    epesFirmante.hasCommitment = false;
                }
            }

            Org.BouncyCastle.Asn1.Cms.Attribute policyAttribute = (Org.BouncyCastle.Asn1.Cms.Attribute)attribs[CryptoUtils.OID.getDOI("idSigningPolicy")];
            if (policyAttribute != null)
            {
                try
                {
                    // An exception anywhere in this block is swallowed, so fields assigned before
                    // the failure remain set while hasPolicy may stay false.
                    SignaturePolicyId policyId = SignaturePolicyId.GetInstance((object)(policyAttribute.AttrValues[0]));
                    epesFirmante.policyId = policyId.SigPolicyIdentifier.Id;
                    // Any other algorithm matches neither branch and policyHashAlg keeps its
                    // default.
                    if (policyId.SigPolicyHash.HashAlgorithm.ObjectID.Equals(DigestAlgorithm.FromName("SHA1").id))
                    {
                        epesFirmante.policyHashAlg = PolicyHashAlg.SHA1;
                    }
                    else if (policyId.SigPolicyHash.HashAlgorithm.ObjectID.Equals(DigestAlgorithm.FromName("SHA256").id))
                    {
                        epesFirmante.policyHashAlg = PolicyHashAlg.SHA2;
                    }
                    // hasPolicy is set only after the policy id and hash value have been read
                    // successfully.
                    epesFirmante.policyHashValue = Convert.ToBase64String(policyId.SigPolicyHash.GetHashValue());
                    epesFirmante.hasPolicy = true;

                    // Only the first qualifier is examined, and policyUri is filled only when that
                    // qualifier is the URI type.
                    SigPolicyQualifierInfo[] qualifiers = policyId.GetSigPolicyQualifiers();
                    if ((qualifiers != null) && (qualifiers.Length > 0))
                    {
                        // Just consider SPURI qualifier and avoid SPUserNotice qualifier
                        SigPolicyQualifierInfo qualifierInfo = qualifiers[0];
                        if (qualifierInfo.SigPolicyQualifierId.Id == CryptoUtils.OID.getDOI("sigPolicyQualifierURI").Id)
                        {
                            DerIA5String uri = DerIA5String.GetInstance(qualifierInfo.SigQualifier.ToAsn1Object());
                            epesFirmante.policyUri = uri.GetString();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public EpesData getEpes()
        {
            return epesFirmante;
        }
    }
}
