#if ! _MELROTOR_MATXE_ 

using System;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Utilities.IO.Pem;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Asn1.IsisMtt.Ocsp;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.Melrotor.MisaTo.PKCS11_proxy;
using System.Security.Cryptography;
using Org.Melrotor.MisaTo;
using OtherCertID = Org.BouncyCastle.Asn1.Esf.OtherCertID;

namespace Org.Melrotor.MisaTo.NortaRio.Revocation
{
    /// <summary>
    /// This class manages a complete chain of certificates and the inherent revocation info
    /// </summary>
    public class ManageCert
    {

        [Flags]
        public enum _ChainFlagsEnum
        {
            NONE = 0,
            NOT_TIME_VALID = 0x0002,
            CERT_SELF_SIGNED = 0x0004,
            UNTRUSTED_ROOT = 0x0008,
            PARTIAL_CHAIN = 0x0010,
            NOT_SIGNATURE_VALID = 0x0020,
            CERT_NOT_YET_VALID = 0x0200,
            CERT_EXPIRED = 0x0400,
            CERT_PURPOSE_INVALID = 0x0800,
            ALL_OFFLINE = 0xFFF,
            OTHER_NO_REV_INFO = 0x40000,
            OTHER_INCOMPLETE_REV_INFO = 0x80000,
            OTHER_REVOKED = 0x100000,
            OTHER_TEMP_FAIL = 0x200000,
            OTHER_PERM_FAIL = 0x400000,
            CERT_REV_NO_INFO = 0x800000,
            CERT_REV_INCOMPLETE_INFO = 0x1000000,
            CERT_REVOKED = 0x2000000,
            CERT_TEMP_FAIL = 0x4000000,
            CERT_PERM_FAIL = 0x8000000,
            CERT_EXPLICIT = 0x10000000,
            ALL = 0x3FFFFFFF
        }

        internal struct hashType
        {
            internal DerObjectIdentifier oid;
            internal byte[] value;
        }

        private const int certDesplazamiento = 1;
        private const string refsHashAlg = "SHA256";
        private const string hashAlgSHA1 = "SHA1";

        //Certificado en formato BouncyCastle
        private Org.BouncyCastle.X509.X509Certificate certificate;
        //Certificado en formato Microsoft
        private System.Security.Cryptography.X509Certificates.X509Certificate2 certificateMS;
        private CertWithKey certificateWithKey;

        //TRUE si la cadena ya se ha cargado
        private bool chainIsLoaded;

        //Fecha de referencia opcional para la validación
        private DateTime? timeOnDate;
        //Momento en que se construyó la cadena
        private DateTime timeOnNow;

        //Información de la cadena

        /// <summary>
        /// Nos da la cadena de este certificado .
        /// El índice 0 es el del propietario del certificado, los índices superiores son autoridades de certificación
        /// </summary>
        /// <returns></returns>
        public CertificateInfo[] GetChain()
        {
            return chain;
        }

        private CertificateInfo[] chain;

        /// <summary>
        /// Nos da la cadena simple de este objeto
        /// </summary>
        public Org.BouncyCastle.X509.X509Certificate[] GetSimpleChain()
        {
            Org.BouncyCastle.X509.X509Certificate[] simpChain;
            if (chain == null || chain.Length == 0)
            {
                return null;
            }
            simpChain = new Org.BouncyCastle.X509.X509Certificate[chain.Length];
            for (int i = 0; i < chain.Length; i++)
            {
                simpChain[i] = chain[i].certificate;
            }
            return simpChain;
        }

        /// <summary>
        /// Devuelve el certificado usado por este objeto
        /// </summary>
        public CertificateInfo GetCertificate()
        {
            if (chain == null || chain.Length == 0)
            {
                return null;
            }
            return chain[0];
        }

        /// <summary>
        /// Devuelve el certificado ya en formato BouncyCastle
        /// </summary>
        public Org.BouncyCastle.X509.X509Certificate GetCertificateBC()
        {
            return GetCertificate().certificate;
        }

        /// <summary>
        /// Devuelve el certificado ya en formato Microsoft
        /// </summary>
        public System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificateMS()
        {
            return chain[0].certificateMS;
        }

        /// <summary>
        /// Devuelve el certificado y la clave privada
        /// </summary>
        public CertWithKey GetCertificateWithKey()
        {
            return chain[0].certificateWithKey;
        }

        private EnumFlags<ManageCert._ChainFlagsEnum> _chainFlagsOnNow = new EnumFlags<_ChainFlagsEnum>();
        private EnumFlags<ManageCert._ChainFlagsEnum> _chainFlagsOnDate = new EnumFlags<_ChainFlagsEnum>();

        /// <summary>
        ///     Las cosas que han ido mal en la cadena, teniendo en cuenta el último momento en que se construyó
        /// </summary>
        public EnumFlags<_ChainFlagsEnum> chainFlagsOnNow
        {
            get
            {
                if (!chainIsLoaded)
                {
                    throw new Exception("Se intentó ver el estado de la cadena antes de cargarla");
                }
                return _chainFlagsOnNow;
            }
        }

        /// <summary>
        ///     Lo mismo que "chainFlagsOnNow" pero teniendo en cuenta la última fecha oficial seleccionada
        ///     Si no se hubiera seleccionado ninguna, se devolvería el valor de "chainFlagsOnNow"
        /// </summary>
        public EnumFlags<_ChainFlagsEnum> chainFlagsOnDate
        {
            get
            {
                if (!chainIsLoaded)
                {
                    throw new Exception("Se intentó ver el estado de la cadena antes de cargarla");
                }
                if (!timeOnDate.HasValue)
                {
                    return chainFlagsOnNow;
                }
                return _chainFlagsOnDate;
            }
        }

        /// <summary>
        /// Indica que la certificación hay que hacerla en comparación con la fecha indicada
        /// </summary>
        /// <param name="reference"></param>
        public void SetTimeReference(DateTime reference)
        {
            timeOnDate = reference;

            if (chainIsLoaded)
            {

                this._chainFlagsOnDate.enumValue = this._chainFlagsOnNow.enumValue;
                RefreshCertOfflineStatus(timeOnDate.Value, ref this._chainFlagsOnDate);
                //Actualizamos la información de revocación
                try
                {
                    updateRevocationInfo(timeOnDate.Value, ref this._chainFlagsOnDate);
                }
                catch { };
                
            }
        }

        /// <summary>
        /// Inicialización del objeto
        /// </summary>
        public ManageCert()
        {
            ResetChain();
        }

        /// <summary>
        /// Inicialización de la cadena de certificados
        /// </summary>
        private void ResetChain()
        {
            certificate = null;
            chainIsLoaded = false;
            chain = null;
            _chainFlagsOnNow.set(0);
            _chainFlagsOnDate.set(0);
        }

        /// <summary>
        /// Método necesario para algunos programas que llaman a NortaRio, cuyo espacio de nombres
        /// no tiene nada que ver con el de este dll
        /// </summary>
        public void SetExplicitValidChecker(ExplicitValidChecker checker)
        {
            _checker = checker;

        }
        public ExplicitValidChecker getExplicitValidChecker()
        {
            return _checker;
        }

        public void SetCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            ResetChain();
            this.certificateMS = certificate;
            this.certificate = CryptoUtils.X509_MS2BC(certificate);

        }

        #region Variables para la búsqueda de la cadena de certificados
        /// <summary>
        /// Satisface la búsqueda de certificados a emisores que están en un fichero no estándar. Último caso 
        /// </summary>
        private X509Certificate2Collection _store;
        public Dictionary<CertSha1Id, X509Certificate2> AltStore
        {
            get
            {
                if (_altStore == null)
                {
                    _altStore = new Dictionary<CertSha1Id, X509Certificate2>();
                }
                return _altStore;
            }
            set
            {
                _altStore = value;
            }
        }
        private Dictionary<CertSha1Id, X509Certificate2> _altStore;

        private ExplicitValidChecker _checker;

        public X509Certificate2Collection ExtraStore
        {
            get
            {
                if (_store == null)
                {
                    _store = new X509Certificate2Collection();
                }
                return _store;
            }
            set
            {
                _store = value;
            }
        }
        #endregion


        /// <summary>
        /// Define el certificado de este objeto
        /// </summary>
        public void SetCertificate(Org.BouncyCastle.X509.X509Certificate certificate)
        {
            SetCertificate(CryptoUtils.X509_BC2MS(certificate));
        }

        /// <summary>
        /// Define el certificado de este objeto
        /// </summary>
        public void SetCertificate(CertWithKey certificate)
        {
            ResetChain();
            this.certificateWithKey = certificate;
            this.certificate = certificate.BC;
            this.certificateMS = certificate.MS;
        }

        public Dictionary<string, CertificateInfo> certificateRevocation;

        public bool autoDownloadParent;

        /// <summary>
        /// Construye el diccionario de los certificados de la cadena indexado por su identificador
        /// </summary>
        private void BuildCertificateRevocation()
        {
            certificateRevocation = new Dictionary<string, CertificateInfo>();
            for (int i = 0; i < chain.Length; i++)
            {
                certificateRevocation[chain[i].Id] = chain[i];
            }
        }

        /// <summary>
        /// Calcula la cadena de certificados -> método recomendado
        /// </summary>
        public void BuildChainBC()
        {
            X509CertificateChain mcc = new X509CertificateChain();
            mcc.setAutoDownloadParent(autoDownloadParent);

            //Si el objeto tiene que considerar certificados adicionales para construir la cadena los añadimos
            if (_store != null)
            {
                X509Certificate2Enumerator Iter = _store.GetEnumerator();
                while (Iter.MoveNext())
                {
                    X509Certificate2 cur = Iter.Current;
                    mcc.LoadCertificates(new Org.BouncyCastle.X509.X509Certificate[] { CryptoUtils.X509_MS2BC(cur) });
                }
            }
            if (_altStore != null)
            {
                foreach (KeyValuePair<CertSha1Id, X509Certificate2> val in _altStore)
                {
                    mcc.LoadCertificates(new Org.BouncyCastle.X509.X509Certificate[] { CryptoUtils.X509_MS2BC(val.Value) });
                }
            }


            timeOnNow = DateTime.Now;

            if (this.certificate == null)
            {
                throw new Exception("No se estableció el certificado de la cadena");
            }
            mcc.Build(CryptoUtils.X509_MS2BC(this.certificateMS));
            if (mcc.ChainStatus.Count > 0)
            {
                _chainFlagsOnNow.set(_ChainFlagsEnum.NONE);
                for (int i = 0; i < mcc.ChainStatus.Count; i++)
                {
                    switch (mcc.ChainStatus[i].Status.ToString())
                    {
                        case "NotSignatureValid":
                            _chainFlagsOnNow.add(_ChainFlagsEnum.NOT_SIGNATURE_VALID);
                            break;
                        case "UntrustedRoot":
                            _chainFlagsOnNow.add(_ChainFlagsEnum.UNTRUSTED_ROOT);
                            break;
                        case "PartialChain":
                            _chainFlagsOnNow.add(_ChainFlagsEnum.PARTIAL_CHAIN);
                            break;
                    }
                }
            }
            if (mcc.chain.Count > 0)
            {
                chain = new CertificateInfo[mcc.chain.Count];
                Org.BouncyCastle.X509.X509Certificate mainCert, parentCert;
                bool certDownloaded = false;
                for (int i = 0; i < mcc.chain.Count; i++)
                {
                    if (i + 1 < mcc.chain.Count)
                    {
                        parentCert = mcc.chain[i + 1];
                    }
                    else
                    {
                        Org.BouncyCastle.X509.X509Certificate cer = mcc.chain[i];
                        if (CryptoUtils.isSelfSigned(cer))
                        {
                            parentCert = cer;
                        }
                        else
                        {
                            parentCert = null;
                        }
                    }
                    mainCert = mcc.chain[i];
                    certDownloaded = mcc.chainCertDownloaded.Count > i ? mcc.chainCertDownloaded[i] : false;
                    CertificateInfo ci;
                    if (i == 0)
                    {
                        ci = new CertificateInfo(mainCert, parentCert, CryptoUtils.X509_BC2MS(mcc.chain[i]), this.certificateWithKey, _checker);
                    }
                    else
                    {
                        ci = new CertificateInfo(mainCert, parentCert,_checker);
                    }
                    ci.certDownloaded = certDownloaded;
                    chain[i] = ci;
                }
                BuildCertificateRevocation();
                chainIsLoaded = true;
                RefreshCertOfflineStatus(timeOnNow, ref this._chainFlagsOnNow);
                if (timeOnDate.HasValue)
                {
                    this._chainFlagsOnDate.enumValue = this._chainFlagsOnNow.enumValue;
                    RefreshCertOfflineStatus(timeOnDate.Value, ref this._chainFlagsOnDate);
                }
            }
            else
            {
                throw new Exception("A pesar de pasarnos un certificado, .NET no ha sido capaz de construir NADA");
            }
        }

        /// <summary>
        /// Genera la cadena de certificación. Este método es el obsoleto y NO SE RECOMIENDA
        /// utilizarlo, se mantiene por retrocompatibilidad.
        /// </summary>
        public void BuildChain()
        {
            timeOnNow = DateTime.Now;
            X509Chain mcc = new X509Chain(false);
            if (this.certificate == null)
            {
                throw new Exception("No se estableció el certificado de la cadena");
            }
            mcc.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
            mcc.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            mcc.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
            mcc.ChainPolicy.UrlRetrievalTimeout = new TimeSpan(0, 0, 5);
            if (_store != null)
            {
                mcc.ChainPolicy.ExtraStore.AddRange(_store);
            }
            if (_altStore != null)
            {
                foreach (X509Certificate2 val in _altStore.Values)
                {
                    mcc.ChainPolicy.ExtraStore.Add(val);
                }
            }
            mcc.Build(this.certificateMS);
            if (mcc.ChainStatus.Length > 0)
            {
                _chainFlagsOnNow.set(0);
                for (int i = 0; i < mcc.ChainStatus.Length; i++)
                {
                    switch (mcc.ChainStatus[i].Status.ToString())
                    {
                        case "NotSignatureValid":
                            _chainFlagsOnNow.add(_ChainFlagsEnum.NOT_SIGNATURE_VALID);
                            break;
                        case "UntrustedRoot":
                            _chainFlagsOnNow.add(_ChainFlagsEnum.UNTRUSTED_ROOT);
                            break;
                        case "PartialChain":
                            _chainFlagsOnNow.add(_ChainFlagsEnum.PARTIAL_CHAIN);
                            break;
                    }
                }
            }
            if (mcc.ChainElements.Count > 0)
            {
                chain = new CertificateInfo[mcc.ChainElements.Count];
                Org.BouncyCastle.X509.X509Certificate mainCert, parentCert;
                for (int i = 0; i < mcc.ChainElements.Count; i++)
                {
                    if (i + 1 < mcc.ChainElements.Count)
                    {
                        parentCert = CryptoUtils.X509_MS2BC(mcc.ChainElements[i + 1].Certificate);
                    }
                    else
                    {
                        Org.BouncyCastle.X509.X509Certificate cer = CryptoUtils.X509_MS2BC(mcc.ChainElements[i].Certificate);
                        if (CryptoUtils.isSelfSigned(cer))
                        {
                            parentCert = cer;
                        }
                        else
                        {
                            parentCert = null;
                        }
                    }
                    mainCert = CryptoUtils.X509_MS2BC(mcc.ChainElements[i].Certificate);
                    CertificateInfo ci;
                    if (i == 0)
                    {
                        ci = new CertificateInfo(mainCert, parentCert, mcc.ChainElements[i].Certificate, this.certificateWithKey,_checker);
                    }
                    else
                    {
                        ci = new CertificateInfo(mainCert, parentCert, _checker);
                    }
                    chain[i] = ci;
                }
                BuildCertificateRevocation();
                chainIsLoaded = true;
                RefreshCertOfflineStatus(timeOnNow, ref this._chainFlagsOnNow);
                if (timeOnDate.HasValue)
                {
                    this._chainFlagsOnDate.enumValue = this._chainFlagsOnNow.enumValue;
                    RefreshCertOfflineStatus(timeOnDate.Value, ref this._chainFlagsOnDate);
                }
            }
            else
            {
                throw new Exception("A pesar de pasarnos un certificado, .NET no ha sido capaz de construir NADA");
            }
        }

        /// <summary>
        /// Método para actualizar los datos de validez fuera de línea
        /// </summary>
        /// <param name="refTime"></param>
        public void RefreshCertOfflineStatus(DateTime refTime, ref EnumFlags<_ChainFlagsEnum> flags)
        {
            if (!chainIsLoaded)
            {
                throw new Exception("No se puede obtener la revocación de una cadena inexistente");
            }
            flags.delete(_ChainFlagsEnum.NOT_TIME_VALID | _ChainFlagsEnum.CERT_SELF_SIGNED | _ChainFlagsEnum.CERT_NOT_YET_VALID | _ChainFlagsEnum.CERT_EXPIRED
                        | _ChainFlagsEnum.CERT_PURPOSE_INVALID);
            for (int i = 0; i < chain.Length; i++)
            {
                CertificateInfo ci = chain[i];
                ci.RefreshValidity(refTime);

                if (i == 0)
                {
                    if (ci.certValidity.checkFlag(CertificateInfo._CertValidity.CERT_NOT_YET_VALID))
                    {
                        flags.add(_ChainFlagsEnum.CERT_NOT_YET_VALID);
                    }
                    if (ci.certValidity.checkFlag(CertificateInfo._CertValidity.CERT_EXPIRED))
                    {
                        flags.add(_ChainFlagsEnum.CERT_EXPIRED);
                    }
                    if (ci.certValidity.checkFlag(CertificateInfo._CertValidity.CERT_PURPOSE_INVALID))
                    {
                        flags.add(_ChainFlagsEnum.CERT_PURPOSE_INVALID);
                    }
                    if (ci.isSelfSigned())
                    {
                        flags.add(_ChainFlagsEnum.CERT_SELF_SIGNED);
                    }

                }
                else
                {
                    if (ci.certValidity.checkFlag(CertificateInfo._CertValidity.CERT_NOT_YET_VALID) || ci.certValidity.checkFlag(CertificateInfo._CertValidity.CERT_EXPIRED))
                    {
                        flags.add(_ChainFlagsEnum.NOT_TIME_VALID);
                    }

                }
            }
        }

        public void GetRevocation4Chain()
        {
            GetRevocation4Chain(false);
        }
        public void GetRevocation4Chain(bool updateTempFail)
        {
            GetRevocation4Chain(updateTempFail, false);
        }
        public void GetRevocation4Chain(bool updateTempFail, bool completeChain)
        {
            if (!chainIsLoaded)
            {
                throw new Exception("No se puede obtener la revocación de una cadena inexistente");
            }
            for (int i = 0; i < chain.Length; i++)
            {
                chain[i].GetRevocationInfo(updateTempFail, completeChain, this);
            }
            updateRevocationInfo(timeOnNow, ref _chainFlagsOnNow);

            if (timeOnDate.HasValue)
            {
                updateRevocationInfo(timeOnDate.Value, ref this._chainFlagsOnDate);
            }
        }

        public bool GetRevocation4Signer(SignerInformation siv)
        {
            try
            {
                if (!chainIsLoaded)
                {
                    throw new Exception("No se puede obtener la revocación de una cadena inexistente");
                }

                IList<Asn1Encodable> refsAtt = null;
                IList<Asn1Encodable> valuesAtt = null;
                List<Org.BouncyCastle.X509.X509Certificate> certificates = new List<Org.BouncyCastle.X509.X509Certificate>();

                Dictionary<hashType, int> linkCert = new Dictionary<hashType, int>();
                Dictionary<int, hashType?> linkRef = new Dictionary<int, hashType?>();
                Dictionary<string, DerObjectIdentifier> oids = new Dictionary<string, DerObjectIdentifier>();

                IList<Asn1Encodable> signedServices = null;
                hashType cerHash = new hashType();
                signedServices = CryptoUtils.getAttributes(siv.SignedAttributes, "signingCertificateV2");
                if (signedServices != null && signedServices.Count == 1)
                {
                    DerSequence sg = (DerSequence)signedServices[0];

                    if (sg != null && sg.Count > 0)
                    {
                        EssCertIDv2 certID = EssCertIDv2.GetInstance((Asn1Sequence)((Asn1Sequence)sg[0])[0]);
                        cerHash.oid = certID.HashAlgorithm.ObjectID;
                        cerHash.value = certID.GetCertHash();
                    }
                }
                else
                {
                    signedServices = CryptoUtils.getAttributes(siv.SignedAttributes, "signingCertificate");
                    if (signedServices != null && signedServices.Count == 1)
                    {
                        DerSequence sg = (DerSequence)signedServices[0];

                        if (sg != null && sg.Count > 0)
                        {
                            EssCertID certID = EssCertID.GetInstance((Asn1Sequence)((Asn1Sequence)sg[0])[0]);
                            cerHash.oid = OiwObjectIdentifiers.IdSha1;
                            cerHash.value = certID.GetCertHash();
                        }
                    }
                }
                if (cerHash.value == null)
                {
                    return false;
                }
                int cont = 0;
                linkRef.Add(cont, cerHash);
                linkCert.Add(cerHash, cont++);
                if (!oids.ContainsKey(cerHash.oid.Id))
                {
                    oids.Add(cerHash.oid.Id, cerHash.oid);
                }

                refsAtt = CryptoUtils.getAttributes(siv.UnsignedAttributes, "certificateRefs");
                if (refsAtt != null && refsAtt.Count == 1)
                {
                    foreach (OtherCertID ocid in CompleteCertificateRefs.GetInstance(refsAtt[0]).GetOtherCertIDs())
                    {
                        hashType h = new hashType();
                        h.oid = ocid.OtherCertHash.HashAlgorithm.ObjectID;
                        h.value = ocid.OtherCertHash.GetHashValue();
                        if (h.oid != null)
                        {
                            linkCert.Add(h, cont);
                            if (!oids.ContainsKey(h.oid.Id))
                            {
                                oids.Add(h.oid.Id, h.oid);
                            }

                            linkRef.Add(cont, h);
                            cont++;
                        }
                    }
                }

                valuesAtt = CryptoUtils.getAttributes(siv.UnsignedAttributes, "certificateValues");
                certificates = new List<Org.BouncyCastle.X509.X509Certificate>();
                if (valuesAtt != null && valuesAtt.Count == 1)
                {
                    foreach (X509CertificateStructure cs in CertificateValues.GetInstance(valuesAtt[0]).GetCertificates())
                    {
                        certificates.Add(new Org.BouncyCastle.X509.X509Certificate(cs));
                    }
                }
                return GetRevocation4RevocationRefsAndValues(siv.UnsignedAttributes, linkCert, linkRef);
            }
            catch (Exception) { }
            return false;
        }

        public bool GetRevocation4RefsAndValues(Asn1Object RefsAndValues)
        {

            try
            {
                if ((RefsAndValues is DerSet) == false)
                {
                    return false;
                }
                Org.BouncyCastle.Asn1.Cms.AttributeTable at = new Org.BouncyCastle.Asn1.Cms.AttributeTable((DerSet)RefsAndValues);
                Dictionary<hashType, int> linkCert = new Dictionary<hashType, int>();
                Dictionary<int, hashType?> linkRef = new Dictionary<int, hashType?>();
                for (int i = 0; i < chain.Length; ++i)
                {
                    hashType h = new hashType();
                    Digest cd = new Digest(DigestAlgorithm.FromName(hashAlgSHA1));
                    cd.updateBlock(chain[i].certificate.GetEncoded());
                    h.oid = cd.digestAlg.id;
                    h.value = cd.getHash();
                    linkCert.Add(h, i);
                    linkRef.Add(i, h);
                }

                return GetRevocation4RevocationRefsAndValues(at, linkCert, linkRef);

            }
            catch { }
            return false;
        }

        /// <summary>
        /// Genera el DerSet con los atributos RevocationRefs y RevocationValues
        /// </summary>
        public Asn1Object GetRevocationRefsAndValues()
        {
            System.Collections.Hashtable rvs = new System.Collections.Hashtable();

            Boolean changed;
            Org.BouncyCastle.Asn1.Cms.Attribute attRevocationRefs =
                GetRevocationRefs(out changed);
            rvs.Add(CryptoUtils.OID.getDOI("revocationRefs"), attRevocationRefs);

            Org.BouncyCastle.Asn1.Cms.Attribute attRevocationValues =
                GetRevocationValues(out changed);
            rvs.Add(CryptoUtils.OID.getDOI("revocationValues"), attRevocationValues);
            Org.BouncyCastle.Asn1.Cms.AttributeTable at = new Org.BouncyCastle.Asn1.Cms.AttributeTable(rvs);
            return new DerSet(at.ToAsn1EncodableVector());
        }

        private bool GetRevocation4RevocationRefsAndValues(Org.BouncyCastle.Asn1.Cms.AttributeTable at, Dictionary<hashType, int> linkCertChain
            , Dictionary<int, hashType?> linkRefs)
        {
            IList<Asn1Encodable> refsAtt = null;
            refsAtt = CryptoUtils.getAttributes(at, "revocationRefs");

            //Refs de la firma
            List<CrlOcspRef> ocspCrlRefValues = new List<CrlOcspRef>();
            if (refsAtt != null && refsAtt.Count == 1)
            {
                foreach (CrlOcspRef ocspref in CompleteRevocationRefs.GetInstance(refsAtt[0]).GetCrlOcspRefs())
                {
                    ocspCrlRefValues.Add(ocspref);
                }
            }


            IList<Asn1Encodable> valuesAtt = null;
            valuesAtt = CryptoUtils.getAttributes(at, "revocationValues");
            BasicOcspResponse[] ocspValues = null;
            CertificateList[] crlValues = null;

            if (valuesAtt != null && valuesAtt.Count == 1)
            {
                Org.BouncyCastle.Asn1.Esf.RevocationValues r = Org.BouncyCastle.Asn1.Esf.RevocationValues.GetInstance(valuesAtt[0]);
                // BouncyCastle 1.9 throws on a list the attribute does not have: it is read as empty
                try
                {
                    ocspValues = r.GetOcspVals();
                }
                catch (NullReferenceException)
                {
                    ocspValues = new BasicOcspResponse[0];
                }
                try
                {
                    crlValues = r.GetCrlVals();
                }
                catch (NullReferenceException)
                {
                    crlValues = new CertificateList[0];
                }
            }

            if (linkCertChain.Count != 1 && linkCertChain.Count != this.chain.Length)
            {
                return false;
            }
            bool hashCorrect = true;

            for (int offset = 0; offset < linkCertChain.Count; offset++)
            {
                Org.BouncyCastle.X509.X509Certificate cert = chain[offset].certificate;
                CmsSignedHelper helper = new CmsSignedHelper();
                String hashAlgOid = helper.GetDigestAlgName(linkRefs[offset].Value.oid.Id);
                Org.BouncyCastle.Crypto.IDigest hash = helper.GetDigestInstance(hashAlgOid);
                Byte[] cert_encoded = cert.GetEncoded();
                hash.BlockUpdate(cert_encoded, 0, cert_encoded.Length);
                byte[] out1 = new byte[hash.GetDigestSize()];
                hash.DoFinal(out1, 0);
                if (!CryptoUtils.CompareArray(out1, linkRefs[offset].Value.value))
                {
                    hashCorrect = false;
                    break;
                }
            }
            if (!hashCorrect)
            {
                return false;
            }
            if (ocspCrlRefValues.Count > chain.Length)
            {
                return false;
            }
            List<BasicOcspResponse>[] usedOcspValues = new List<BasicOcspResponse>[ocspCrlRefValues.Count];
            List<CertificateList>[] usedCrlValues = new List<CertificateList>[ocspCrlRefValues.Count];
            for (int i = 0; i < ocspCrlRefValues.Count; i++)
            {
                usedOcspValues[i] = new List<BasicOcspResponse>();
                usedCrlValues[i] = new List<CertificateList>();
                if (ocspCrlRefValues[i].OcspIDs != null)
                {
                    OcspResponsesID ocspId;
                    foreach (OcspResponsesID cr in ocspCrlRefValues[i].OcspIDs.GetOcspResponses())
                    {
                        foreach (BasicOcspResponse ccValue in ocspValues)
                        {
                            ocspId = getOcspResponsesID(ccValue, cr.OcspRepHash.HashAlgorithm.ObjectID);
                            if (compareOcspResponses(ocspId, cr))
                            {
                                usedOcspValues[i].Add(ccValue);
                                break;
                            }
                        }
                    }
                }
                if (ocspCrlRefValues[i].CrlIDs != null)
                {
                    CrlValidatedID crlId;
                    foreach (CrlValidatedID cr in ocspCrlRefValues[i].CrlIDs.GetCrls())
                    {
                        foreach (CertificateList ccValue in crlValues)
                        {
                            crlId = getCrlValidatedID(ccValue, cr.CrlHash.HashAlgorithm.ObjectID);
                            if (compareCrlID(crlId, cr))
                            {
                                usedCrlValues[i].Add(ccValue);
                                break;
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < this.chain.Length; i++)
            {
                if (usedOcspValues.Length > i && usedOcspValues[i] != null &&
                    usedCrlValues.Length > i && usedCrlValues[i] != null)
                {
                    chain[i].UseExternalRevocation(usedOcspValues[i], usedCrlValues[i], this);
                }
                else
                {
                    /*El primer certificado SÍ que debe tener irrefutable información de revocación*/
                    if (i == 0)
                        return false;
                }
            }
            updateRevocationInfo(timeOnNow, ref _chainFlagsOnNow);
            if (timeOnDate.HasValue)
            {
                updateRevocationInfo(timeOnDate.Value, ref this._chainFlagsOnDate);
            }
            return true;
        }

        /// <summary>
        /// Devuelve true si el certificado tiene información de revocación actualizada y definitiva (ni TEMP_FAIL ni PERM_FAIL)
        /// </summary>
        public bool hasValidRevocationInfo()
        {
            EnumFlags<_ChainFlagsEnum> info = new EnumFlags<_ChainFlagsEnum>();

            info.set(this._chainFlagsOnNow.enumValue);
            info.intersec(_ChainFlagsEnum.CERT_TEMP_FAIL | _ChainFlagsEnum.CERT_PERM_FAIL);

            if (info.enumValue != 0)
            {
                return false;
            }
            return true;
        }

        public bool isRevoked()
        {
            if (this._chainFlagsOnNow.checkFlag(_ChainFlagsEnum.CERT_REVOKED))
                return true;
            return false;
        }

        /// <summary>
        /// <para>Recibe dos CrlValidatedID y devuelve true si ambos se refieren a la misma CRL</para>
        /// </summary>
        /// <param name="crl1"></param>
        /// <param name="crl2"></param>
        /// <returns></returns>
        public bool compareCrlID(Org.BouncyCastle.Asn1.Esf.CrlValidatedID crl1, Org.BouncyCastle.Asn1.Esf.CrlValidatedID crl2)
        {
            if (crl1.CrlHash.HashAlgorithm.ObjectID.Id.CompareTo(crl2.CrlHash.HashAlgorithm.ObjectID.Id) != 0)
            {
                return false;
            }
            if (!CryptoUtils.CompareArray(crl1.CrlHash.GetHashValue(), crl2.CrlHash.GetHashValue()))
            {
                return false;
            }
            if (crl1.CrlIdentifier == null || crl2.CrlIdentifier == null)
            {
                return true;
            }
            if (!CryptoUtils.CompareArray(crl1.CrlIdentifier.CrlIssuer.GetEncoded(), crl2.CrlIdentifier.CrlIssuer.GetEncoded()))
            {
                return false;
            }
            if (crl1.CrlIdentifier.CrlIssuedTime != crl2.CrlIdentifier.CrlIssuedTime)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Calcula el CrlValidatedID de una CRL con el algoritmo de resumen indicado (SHA1 si no se indica ninguno)
        /// </summary>
        /// <param name="crl"></param>
        /// <param name="algId"></param>
        public Org.BouncyCastle.Asn1.Esf.CrlValidatedID getCrlValidatedID(Org.BouncyCastle.Asn1.X509.CertificateList crl, Org.BouncyCastle.Asn1.DerObjectIdentifier algId)
        {

            CrlIdentifier crlId = new CrlIdentifier(crl.Issuer, crl.ThisUpdate.ToDateTime());
            String hashAlg;
            if (algId == null)
            {
                hashAlg = hashAlgSHA1;
            }
            else
            {
                CmsSignedHelper helper = new CmsSignedHelper();
                hashAlg = helper.GetDigestAlgName(algId.Id);
            }
            OtherHash hash = new OtherHash(
                Digest.FromData(DigestAlgorithm.FromName(hashAlg), crl.GetEncoded()).getHash());
            return new CrlValidatedID(hash, crlId);
        }

        /// <summary>
        /// <para>Recibe dos OcspResponsesID y devuelve true si ambos se refieren a la misma respuesta OCSP</para>
        /// </summary>
        /// <param name="ocspId1"></param>
        /// <param name="ocspId2"></param>
        /// <returns></returns>
        public bool compareOcspResponses(Org.BouncyCastle.Asn1.Esf.OcspResponsesID ocspId1, Org.BouncyCastle.Asn1.Esf.OcspResponsesID ocspId2)
        {
            if (ocspId1.OcspRepHash.HashAlgorithm.ObjectID.Id.CompareTo(ocspId2.OcspRepHash.HashAlgorithm.ObjectID.Id) != 0)
            {
                return false;
            }
            if (!CryptoUtils.CompareArray(ocspId1.OcspRepHash.GetHashValue(), ocspId2.OcspRepHash.GetHashValue()))
            {
                return false;
            }
            if (ocspId1.OcspIdentifier == null || ocspId2.OcspIdentifier == null)
            {
                return true;
            }
            if (!CryptoUtils.CompareArray(ocspId1.OcspIdentifier.OcspResponderID.GetEncoded(), ocspId2.OcspIdentifier.OcspResponderID.GetEncoded()))
            {
                return false;
            }
            if (ocspId1.OcspIdentifier.ProducedAt != ocspId2.OcspIdentifier.ProducedAt)
            {

                return false;
            }
            return true;

        }
        public Org.BouncyCastle.Asn1.Esf.OcspResponsesID getOcspResponsesID(Org.BouncyCastle.Asn1.Ocsp.BasicOcspResponse ocsp, Org.BouncyCastle.Asn1.DerObjectIdentifier algId)
        {
            OcspIdentifier ocspId = new OcspIdentifier(ocsp.TbsResponseData.ResponderID, ocsp.TbsResponseData.ProducedAt.ToDateTime());
            String hashAlg;
            if (algId == null)
            {
                hashAlg = hashAlgSHA1;
            }
            else
            {
                CmsSignedHelper helper = new CmsSignedHelper();
                hashAlg = helper.GetDigestAlgName(algId.Id);
            }
            OtherHash h = new OtherHash(
                Digest.FromData(DigestAlgorithm.FromName(hashAlg), ocsp.GetEncoded()).getHash());
            var r = new Org.BouncyCastle.Asn1.Esf.OcspResponsesID(ocspId, h);
            return r;
        }

        /// <summary>
        /// Esta función evalúa si hay elementos de los que nos informan de revocación que impiden tomar ésta como buena.
        /// Además, en caso de no haber elementos impeditivos, actualiza el dato de validez tomando la precaución de guardar
        /// en todo momento la fecha de revocación
        /// </summary>
        private void updateRevocationInfo(DateTime date_ref, ref EnumFlags<_ChainFlagsEnum> flags)
        {
            flags.delete(_ChainFlagsEnum.OTHER_NO_REV_INFO | _ChainFlagsEnum.OTHER_INCOMPLETE_REV_INFO | _ChainFlagsEnum.OTHER_REVOKED
                | _ChainFlagsEnum.OTHER_TEMP_FAIL | _ChainFlagsEnum.OTHER_PERM_FAIL | _ChainFlagsEnum.CERT_REV_NO_INFO
                | _ChainFlagsEnum.CERT_REV_INCOMPLETE_INFO | _ChainFlagsEnum.CERT_REVOKED | _ChainFlagsEnum.CERT_TEMP_FAIL | _ChainFlagsEnum.CERT_PERM_FAIL);
            for (int i = 0; i < chain.Length; i++)
            {
                EnumFlags<CertificateInfo._CertificateRevocationStatus> certDescR = chain[i].certificateRevocationStatus;
                if (i == 0)
                {
                    foreach (CertificateInfo._CertificateRevocationStatus ee in certDescR)
                    {
                        switch (ee)
                        {
                            case CertificateInfo._CertificateRevocationStatus.REVOKED:
                                if (!(date_ref.ToUniversalTime() < chain[i].mainRevocationObject.revocationTime.ToUniversalTime()))
                                    flags.add(_ChainFlagsEnum.CERT_REVOKED);
                                break;
                            case CertificateInfo._CertificateRevocationStatus.INCOMPLETE_INFO:
                                flags.add(_ChainFlagsEnum.CERT_REV_INCOMPLETE_INFO);
                                break;
                            case CertificateInfo._CertificateRevocationStatus.NO_INFO:
                                flags.add(_ChainFlagsEnum.CERT_REV_NO_INFO);
                                break;
                            case CertificateInfo._CertificateRevocationStatus.PERM_FAIL:
                                flags.add(_ChainFlagsEnum.CERT_PERM_FAIL);
                                break;
                            case CertificateInfo._CertificateRevocationStatus.TEMP_FAIL:
                                flags.add(_ChainFlagsEnum.CERT_TEMP_FAIL);
                                break;
                            case CertificateInfo._CertificateRevocationStatus.EXPLICIT:
                                flags.add(_ChainFlagsEnum.CERT_EXPLICIT);
                                break;
                        }
                    }
                }
                else
                {
                    foreach (CertificateInfo._CertificateRevocationStatus ee in certDescR)
                    {
                        switch (ee)
                        {
                            case CertificateInfo._CertificateRevocationStatus.REVOKED:
                                if (!(date_ref.ToUniversalTime() < chain[i].mainRevocationObject.revocationTime.ToUniversalTime()))
                                    flags.add(_ChainFlagsEnum.OTHER_REVOKED);
                                break;
                            case CertificateInfo._CertificateRevocationStatus.INCOMPLETE_INFO:
                                flags.add(_ChainFlagsEnum.OTHER_INCOMPLETE_REV_INFO);
                                break;
                            case CertificateInfo._CertificateRevocationStatus.NO_INFO:
                                flags.add(_ChainFlagsEnum.OTHER_NO_REV_INFO);
                                break;
                            case CertificateInfo._CertificateRevocationStatus.PERM_FAIL:
                                flags.add(_ChainFlagsEnum.OTHER_PERM_FAIL);
                                break;
                            case CertificateInfo._CertificateRevocationStatus.TEMP_FAIL:
                                flags.add(_ChainFlagsEnum.OTHER_TEMP_FAIL);
                                break;
                        }
                    }
                }
            }
        }

        public int GetTotalRevocationSize()
        {
            int l = 0;
            for (int i = 0; i < chain.Length; i++)
            {
                if (chain[i] != null)
                {
                    if (chain[i].mainRevocationObject == null || chain[i].mainRevocationObject.data == null)
                    {
                        MelrotorRevValue x = new MelrotorRevValue(chain[i]);
                        if (x != null)
                            l = l + x.GetEncoded().Length;
                        continue;
                    }
                    Object o = chain[i].mainRevocationObject.data;
                    if (o is OcspResp)
                    {
                        OcspResp rr = (OcspResp)o;
                        l = l + rr.GetEncoded().Length;
                    }
                    else if (o is Org.BouncyCastle.X509.X509Crl)
                    {
                        Org.BouncyCastle.X509.X509Crl rr = (Org.BouncyCastle.X509.X509Crl)o;
                        l = l + rr.GetEncoded().Length;
                    }
                }
            }
            return l;
        }

        public int GetChainLength()
        {
            int l = 0;
            for (int i = 0; i < chain.Length; i++)
            {
                l = l + chain[i].certificate.GetEncoded().Length;
            }
            return l;
        }
        #region MELROTOR_SETTINGS
        public Org.BouncyCastle.Asn1.Cms.Attribute GetMelrotorRevInfoSigned()
        {
            if (chain == null)
            {
                throw new Exception("No existe cadena");
            }
            CertificateInfo[] rc = this.chain;
            Org.BouncyCastle.Asn1.Asn1EncodableVector v2 =
                new Org.BouncyCastle.Asn1.Asn1EncodableVector();
            foreach (CertificateInfo ci in rc)
            {
                Digest hash = Digest.FromData(DigestAlgorithm.FromName(hashAlgSHA1), ci.certificate.GetEncoded());
                Org.BouncyCastle.Asn1.Esf.OtherCertID aa = new Org.BouncyCastle.Asn1.Esf.OtherCertID(new OtherHash(
                    new OtherHashAlgAndValue(
                        new AlgorithmIdentifier(new DerObjectIdentifier(CryptoUtils.getDigestOid("SHA-1"))), new DerOctetString(hash.getHash())
                        )));
                MelrotorRevValue xa = new MelrotorRevValue(ci);
                xa.addAllServers();
                Asn1EncodableVector ff = new Asn1EncodableVector();
                ff.Add(aa, xa);
                v2.Add(new DerSequence(ff).ToAsn1Object());
            }
            return new Org.BouncyCastle.Asn1.Cms.Attribute(CryptoUtils.OID.getDOI("melrotorRevInfoSigned"), new DerSet(new DerSequence(v2)));
        }

        public static Org.BouncyCastle.Asn1.Cms.Attribute createAttrPDF(List<Org.BouncyCastle.X509.X509Crl> crlVals
            , List<OcspResp> ocspVals, List<OtherRevVals> otherVals)
        {
            try
            {
                DerTaggedObject crls = null;
                DerTaggedObject rest = null;
                DerTaggedObject other = null;

                if (ocspVals != null)
                {
                    Asn1Encodable[] x = new Asn1Encodable[ocspVals.Count];

                    for (int i = 0; i < ocspVals.Count; i++)
                    {

                        Asn1Object m = Asn1Object.FromByteArray(ocspVals[i].GetEncoded());
                        x[i] = m;

                    }
                    DerSequence s = new DerSequence(x);
                    rest = new DerTaggedObject(1, s);
                }
                if (crlVals != null)
                {
                    Asn1Encodable[] x = new Asn1Encodable[crlVals.Count];
                    for (int i = 0; i < crlVals.Count; i++)
                    {
                        Asn1Object m = Asn1Object.FromByteArray(crlVals[i].GetEncoded());
                        x[i] = m;
                    }
                    DerSequence s = new DerSequence(x);
                    crls = new DerTaggedObject(0, s);
                }
                if (otherVals != null)
                {
                    Asn1Encodable[] x = new Asn1Encodable[otherVals.Count];
                    for (int i = 0; i < otherVals.Count; i++)
                    {
                        Asn1Object m = Asn1Object.FromByteArray(otherVals[i].GetEncoded());
                        x[i] = m;
                    }
                    DerSequence s = new DerSequence(x);
                    other = new DerTaggedObject(2, s);
                }



                Asn1EncodableVector v = new Asn1EncodableVector();
                if (crls != null)
                {
                    v.Add(crls);
                }
                if (rest != null)
                {
                    v.Add(rest);
                }
                if (other != null)
                {
                    v.Add(other);
                }
                Asn1Sequence seq = new DerSequence(v);


                Org.BouncyCastle.Asn1.Cms.Attribute att = new Org.BouncyCastle.Asn1.Cms.Attribute(
                    CryptoUtils.OID.getDOI("revocationInfoArchival"),
                    new DerSet(seq.ToAsn1Object()));
                return att;
            }
            catch (Exception ex)
            {
                LogReg.Log("Fallo creando atributo PDF ASN1: " + ex.Message);
                return null;
            }
        }

        public Org.BouncyCastle.Asn1.Cms.Attribute GetPDFSignedAttribute()
        {
            try
            {
                List<Org.BouncyCastle.X509.X509Crl> crlValues = new List<Org.BouncyCastle.X509.X509Crl>();
                List<OcspResp> ocspValues = new List<OcspResp>();
                List<OtherRevVals> otherValues = new List<OtherRevVals>();
                for (int i = 0; i < chain.Length - 1; i++)
                {
                    CertificateInfo ci = chain[i];
                    RevocationInfo riv = ci.mainRevocationObject;
                    if (riv != null && riv.data != null)
                    {
                        switch (riv.type)
                        {
                            case RevocationInfo.RevocationType.CRL:
                                crlValues.Add((Org.BouncyCastle.X509.X509Crl)riv.data);
                                break;
                            case RevocationInfo.RevocationType.OCSP:
                                ocspValues.Add((OcspResp)riv.data);
                                break;
                        }
                    }
                    else
                    {
                        MelrotorRevValuePdf xoliRev = new MelrotorRevValuePdf(new MelrotorRevValue(ci), chain[i].certificate);
                        DerObjectIdentifier xoliId = CryptoUtils.OID.getDOI("melrotorRevInfoPDFSigned");
                        otherValues.Add(new OtherRevVals(xoliId, xoliRev.ToAsn1Object()));
                    }
                }
                if (crlValues.Count == 0)
                {
                    crlValues = null;
                }
                if (ocspValues.Count == 0)
                {
                    ocspValues = null;
                }
                if (otherValues.Count == 0)
                {
                    otherValues = null;
                }
                Org.BouncyCastle.Asn1.Cms.Attribute att = createAttrPDF(crlValues, ocspValues, otherValues);
                if (att == null)
                {
                    LogReg.Log("No se creó el atributo PDF revocationInfo");
                    return null;
                }
                return att;
            }
            catch (Exception ex)
            {
                LogReg.Log("Fallo al añadir la revocacion a la firma PDF: " + ex.Message);
                return null;
            }
        }

        public Org.BouncyCastle.Asn1.Cms.Attribute GetCertificateRefs()
        {
            try
            {
                OtherCertID[] certRefValues = new OtherCertID[chain.Length - 1];
                for (int i = 1; i < chain.Length; i++)
                {
                    Digest rr = Digest.FromData(DigestAlgorithm.FromName(refsHashAlg), chain[i].certificate.GetEncoded());
                    OtherHash refCheck = null;
                    refCheck = new OtherHash(new OtherHashAlgAndValue(new AlgorithmIdentifier(rr.digestAlg.id), rr.getHash()));
                    if (CryptoUtils.isSelfSigned(chain[i].certificate))
                    {
                        IssuerSerial s = new IssuerSerial(new GeneralNames(new GeneralName(chain[i].certificate.SubjectDN))
                                , new DerInteger(chain[i].certificate.SerialNumber));
                        certRefValues[i - 1] = new OtherCertID(refCheck, s);
                    }
                    else if (i + 1 >= this.chain.Length)
                    {
                        certRefValues[i - 1] = new OtherCertID(refCheck);
                    }
                    else
                    {
                        IssuerSerial s = new IssuerSerial(new GeneralNames(new GeneralName(chain[i + 1].certificate.SubjectDN))
                                , new DerInteger(chain[i].certificate.SerialNumber));
                        certRefValues[i - 1] = new OtherCertID(refCheck, s);
                    }
                }

                Org.BouncyCastle.Asn1.Esf.CompleteCertificateRefs v = new Org.BouncyCastle.Asn1.Esf.CompleteCertificateRefs(certRefValues);


                Org.BouncyCastle.Asn1.Cms.Attribute att = new Org.BouncyCastle.Asn1.Cms.Attribute(
                    CryptoUtils.OID.getDOI("certificateRefs"),
                    new DerSet(v.ToAsn1Object()));
                return att;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Org.BouncyCastle.Asn1.Cms.Attribute GetRevocationRefs(out Boolean onlyMelrotor)
        {
            try
            {
                List<CrlOcspRef> refValues = new List<CrlOcspRef>();
                onlyMelrotor = true;

                for (int i = 0; i < chain.Length; i++)
                {
                    Digest.FromData(DigestAlgorithm.FromName(hashAlgSHA1), chain[i].certificate.GetEncoded());
                    RevocationInfo riv = chain[i].mainRevocationObject;
                    OcspListID responses = null;
                    CrlListID crlIds = null;
                    OtherRevRefs otherRefs = null;
                    if (riv != null && riv.data != null)
                    {
                        Object o = riv.data;
                        switch (riv.type)
                        {
                            case RevocationInfo.RevocationType.CRL:
                                OcspIdentifier ocspId;
                                OtherHash othHash;
                                Org.BouncyCastle.X509.X509Crl crl = (Org.BouncyCastle.X509.X509Crl)o;
                                CrlIdentifier crlId = new CrlIdentifier(crl.IssuerDN, crl.ThisUpdate);
                                othHash = new OtherHash(Digest.FromData(DigestAlgorithm.FromName(hashAlgSHA1), crl.GetEncoded()).getHash());
                                CrlValidatedID crlValidated = new CrlValidatedID(othHash, crlId);
                                crlIds = new CrlListID(new Org.BouncyCastle.Asn1.Esf.CrlValidatedID[] { crlValidated });
                                onlyMelrotor = false;
                                break;
                            case RevocationInfo.RevocationType.OCSP:
                                OcspResp resp = (OcspResp)o;
                                BasicOcspResp basicResp = (BasicOcspResp)resp.GetResponseObject();
                                ocspId = new OcspIdentifier(basicResp.ResponderId.ToAsn1Object(), basicResp.ProducedAt);
                                othHash = new OtherHash(Digest.FromData(DigestAlgorithm.FromName(hashAlgSHA1), basicResp.GetEncoded()).getHash());
                                OcspResponsesID ocspRespId = new OcspResponsesID(ocspId, othHash);
                                responses = new OcspListID(new Org.BouncyCastle.Asn1.Esf.OcspResponsesID[] { ocspRespId });
                                onlyMelrotor = false;
                                break;
                        }
                    }
                    else
                    {
                        MelrotorRevValue aa = new MelrotorRevValue(chain[i]);
                        aa.addAllServers();
                        MelrotorRevRef oref = new MelrotorRevRef(aa);
                        otherRefs = new OtherRevRefs(CryptoUtils.OID.getDOI("melrotorRevocationRef"), oref.ToAsn1Object());
                    }
                    refValues.Add(new CrlOcspRef(crlIds, responses, otherRefs));
                }

                Org.BouncyCastle.Asn1.Esf.CompleteRevocationRefs v = new Org.BouncyCastle.Asn1.Esf.CompleteRevocationRefs(refValues);


                Org.BouncyCastle.Asn1.Cms.Attribute att = new Org.BouncyCastle.Asn1.Cms.Attribute(
                    CryptoUtils.OID.getDOI("revocationRefs"),
                    new DerSet(v.ToAsn1Object()));
                return att;
            }
            catch (Exception)
            {
                onlyMelrotor = true;
                return null;
            }
        }

        public Org.BouncyCastle.Asn1.Cms.Attribute GetCertificateValues()
        {
            try
            {
                X509CertificateStructure[] certValues = new X509CertificateStructure[chain.Length - 1];
                for (int i = 1; i < chain.Length; i++)
                {
                    certValues[i - 1] = chain[i].certificate.CertificateStructure;
                }

                Org.BouncyCastle.Asn1.Esf.CertificateValues v = new Org.BouncyCastle.Asn1.Esf.CertificateValues(certValues);


                Org.BouncyCastle.Asn1.Cms.Attribute att = new Org.BouncyCastle.Asn1.Cms.Attribute(
                    CryptoUtils.OID.getDOI("certificateValues"),
                    new DerSet(v.ToAsn1Object()));
                return att;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public Org.BouncyCastle.Asn1.Cms.Attribute GetRevocationValues(out Boolean onlyMelrotor)
        {
            try
            {
                List<CertificateList> crlValues = new List<CertificateList>();
                List<BasicOcspResponse> ocspValues = new List<BasicOcspResponse>();
                List<MelrotorRevValue> otherValues = new List<MelrotorRevValue>();
                OtherRevVals thexolidoVals = null;
                onlyMelrotor = true;
                for (int i = 0; i < chain.Length; i++)
                {
                    RevocationInfo riv = chain[i].mainRevocationObject;
                    if (riv != null && riv.data != null)
                    {
                        Object o = riv.data;
                        switch (riv.type)
                        {
                            case RevocationInfo.RevocationType.CRL:
                                crlValues.Add(((Org.BouncyCastle.X509.X509Crl)o).CertificateList);
                                onlyMelrotor = false;
                                break;
                            case RevocationInfo.RevocationType.OCSP:
                                OcspResp or = (OcspResp)o;
                                BasicOcspResp basicR = (BasicOcspResp)or.GetResponseObject();
                                ocspValues.Add(BasicOcspResponse.GetInstance(Asn1Object.FromByteArray(basicR.GetEncoded())));
                                onlyMelrotor = false;
                                break;
                        }
                    }
                    else
                    {
                        MelrotorRevValue aa = new MelrotorRevValue(chain[i]);
                        aa.addAllServers();
                        otherValues.Add(aa);
                    }
                }
                if (ocspValues.Count == 0)
                {
                    ocspValues = null;
                }
                if (crlValues.Count == 0)
                {
                    crlValues = null;
                }
                if (otherValues.Count != 0)
                {
                    thexolidoVals = new OtherRevVals(CryptoUtils.OID.getDOI("melrotorRevocationVals"), new MelrotorRevVals(otherValues));
                }


                Org.BouncyCastle.Asn1.Esf.RevocationValues v = new Org.BouncyCastle.Asn1.Esf.RevocationValues(crlValues, ocspValues, thexolidoVals);


                Org.BouncyCastle.Asn1.Cms.Attribute att = new Org.BouncyCastle.Asn1.Cms.Attribute(
                    CryptoUtils.OID.getDOI("revocationValues"),
                    new DerSet(v.ToAsn1Object()));
                return att;
            }
            catch (Exception)
            {
                onlyMelrotor = true;
                return null;
            }
        }
        #endregion
    }
}
#endif
