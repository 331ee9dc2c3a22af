using System;
using Net.Sf.Pkcs11;
using System.Collections.Generic;
using Net.Sf.Pkcs11.Objects;
using Net.Sf.Pkcs11.Wrapper;

using Org.Melrotor.MisaTo.NortaRio;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Encodings;
using System.Text;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{


    //clase que representa a un modulo PKCS11.
    /// <summary>
	/// Proporciona acceso a los <see>Token</see> que pueblan un modulo PKCS11.
	/// </summary>
    [Serializable]
	public class PKCS11Module
    {
	    //titulo que aconpañara a este módulo (recomendable system.msi.title)
		private string title;
	    
		//prioridad del módulo. El módulo con la prioridad más alta será consultado en primer lugar
		//en cuanto encuentre algún token disponible se dejará de analizar el resto de módulos
		public int priority;
		
		//posicion de carga de este modulo, cada vez que se carga un nuevo modulo se añade la carga.
		//central = 1, el siguiente = 2, el siguiente = 3...
		public int nModule;
		
		//referencia al modulo
		private Module m;

        private Dictionary<X509Certificate, certPkcs11> tempCertificates;

        private static int globalModulePosition = 1;

        public static bool allowAlreadyInitializatedUse = false;

        public class PKCS11Exception : Exception {
		    public ErrorCode code;
		    public PKCS11Exception(String Message) : base(Message) {
		    }
      
		    public PKCS11Exception(String Message, ErrorCode code) : base(Message) {
                this.code = code;
            }
		    public enum ErrorCode {
		        NORMAL = 0,			/** Excepción normal, sin ninguna información adicional*/
		        LIBRARY_ALLREADY_EXISTS = 1
			}
		}
        
		#region clases auxiliares
		[Serializable]
		public class RefToken {
			public int idModule;								//posicion del modulo que lo contiene
			public uint idSlot;                                 //id slot del modulo que lo contiene
            public IDCard idCard;                               //tarjeta que se esperaba encontrar
            public bool Compare(RefToken other) {
				if (idModule != other.idModule) { return false; }
				if (idSlot != other.idSlot) { return false; }
                // Throws if idCard is null on this side; a null idCard on the other side compares
                // as different.
                if (!idCard.Compare(other.idCard)) { return false; }

				return true;

			}
			public override bool Equals(System.Object obj) {
				if (obj == null) { return false; }
				if (Object.ReferenceEquals(this,obj)) { return true;  }

				return obj is RefToken ? this.Compare((RefToken)obj) : false;
			}
			public override int GetHashCode()
			{
				// Must agree with Compare: equal tokens share idModule and idSlot, so this hash is
				// consistent even though idCard is not hashed.
				return idModule*256 + (int)idSlot;
			}
            public RefToken()
            {
            }
            public RefToken(int idModule, uint idSlot) {
                this.idModule = idModule;
                this.idSlot = idSlot;
            }
		}

        public class certPkcs11 {
            public X509Certificate cert;
            public ByteArrayAttribute label;
            public ByteArrayAttribute id;
            public RSAPrivateKey rsa;
        }

        [Serializable]
        public class IDCard
        {
            public byte[] label;        
            public byte[] manufacturer;
            public byte[] serial;
            public byte[] model;
        
            public byte[] id; //identificador. Generado a partir del resto de parámetros

            private IDCard() { }
            
            /// <summary>
            /// Método que devuelve la instancia adecuada a la informacion del token
            /// Actualmente sólo se soportan tokenes detectados por manufacturer y serial
            /// </summary>
            /// <returns></returns>
            public static IDCard GetInstance(TokenInfo tInfo) {
                IDCard ret = new IDCard();
                ret.label = tInfo.LabelByte;                        
                ret.manufacturer = tInfo.ManufacturerIDByte;
                ret.serial = tInfo.SerialNumberByte;                
                ret.model = tInfo.ModelByte;
                
                int nLen = 0;
                if (ret.manufacturer != null) {
                    nLen += ret.manufacturer.Length + 4;
                }
                if (ret.serial != null) {
                    nLen += ret.serial.Length + 4;
                }
                
                // A token reporting neither manufacturer nor serial gets no IDCard, and callers
                // that use the result without a null check will throw.
                if (nLen == 0) { return null; } //Podria ser ret; encriptando la label o el model
                
                // Each field is written as a 4-byte little-endian length then its bytes, so a
                // 3-byte manufacturer and 5-byte serial give 4+3+4+5 = 16 bytes.
                byte[] baSummary = new byte[nLen];
                nLen = 0;
                if (ret.manufacturer != null) {
                    GetAsBytes(ret.manufacturer.Length).CopyTo(baSummary, nLen);
                    nLen += 4;
                    ret.manufacturer.CopyTo(baSummary, nLen);
                    nLen += ret.manufacturer.Length;
                }
                if (ret.serial != null) {
                    GetAsBytes(ret.serial.Length).CopyTo(baSummary, nLen);
                    nLen += 4;
                    ret.serial.CopyTo(baSummary, nLen);                    
                    nLen += ret.serial.Length;
                }

                // The id is the SHA-1 of that summary, 20 bytes, and is the only thing Compare
                // looks at; label and model do not affect identity.
                IDigest digest = DigestUtilities.GetDigest("SHA1");
                digest.BlockUpdate(baSummary, 0, baSummary.Length);
                ret.id=new Byte[digest.GetDigestSize()];
                digest.DoFinal(ret.id, 0);
                return ret;
            }

            /// <summary>
            /// Convierte un parametro en los cuatro bytes que definen un int (nextra del serial)
            /// </summary>
            /// <returns></returns>
            private static byte[] GetAsBytes(int param) {
                uint iValor = 0;
                byte[] baValor = new byte[4];

                iValor = (uint)param;
                baValor[0] = (byte)(iValor & 0x000000FF);
                baValor[1] = (byte)((iValor >> 8) & 0x000000FF);
                baValor[2] = (byte)((iValor >> 16) & 0x000000FF);
                baValor[3] = (byte)((iValor >> 24) & 0x000000FF);
                return baValor;
            }

            public bool Compare(IDCard another) {
                if (another == null) { return false; }
                if (!CryptoUtils.CompareArray(id, another.id)) { return false; }
                return true;
            }
		}

        #endregion

        //referencia al título asignado a este módulo en el provider.config.xml
        public string Title {
            get { return title == null ? "" : title; }
            set { title = value; }
        }

        /// <summary>
        /// Crea el modulo y se inicializa el modulo PKCS11 indicado en el path
        /// </summary>
        /// <param name="title">
        /// A <see cref="String"/>
        /// </param>
        /// <param name="path2lib">
        /// A <see cref="String"/>
        /// </param>
        public PKCS11Module(String title, String path2lib, int priority) {
		    this.title = title;
		    this.priority = priority;
			nModule = -1;
			m= null;
			// Load failures are swallowed; isLoaded reports only whether the library instance was
			// obtained.
			try {
				m = Module.GetInstance(path2lib);                
                // When allowed, a library that another user in the process already initialized is
                // reused; any other initialization error still propagates.
                if (allowAlreadyInitializatedUse)
                {
                    try
                    {
                        m.Initialize();
                    }
                    catch (Net.Sf.Pkcs11.TokenException e) {
                        if (e.ErrorCode != Net.Sf.Pkcs11.Wrapper.CKR.CKR_CRYPTOKI_ALREADY_INITIALIZED) { throw e; }
                    }
                }
                else
                {
                    m.Initialize();
                }

				try {
					// Positions are handed out only after a successful Initialize; a failed load
					// keeps nModule at -1 and m may stay set even though the module is unusable.
					nModule = globalModulePosition++;
				} catch {}
			} catch (Exception) {
			}
        }
        
        //regsitro de entidades PIN de aquellos móduos que lo han solicitado
        private Dictionary<RefToken, String> PinCache = new Dictionary<RefToken,string>();

		/// Indica si ha sido pasado el PIN del token seleccionado.
		public bool isPinActive(RefToken token) {
			if (token == null) { return false; }
			if (!PinCache.ContainsKey(token)) { return false; }
			// Refreshes the slot list so a card swapped in the same slot is noticed; a null result
			// from getActualToken also makes Compare fail.
			RefToken actualtoken = getActualToken(token);
			if (!token.Compare(actualtoken)) { 
				//posiblemente sea un token distinto
				//entonces, como no hay entrada del token en el registro de PINes
				//se considera incorrecta la cache de PINes.
				PinCache.Remove(token);
				return false; 
			}
				
			// SetPin never stores null, so this only guards against entries added elsewhere.
			if (PinCache[token] == null) { return false; }

            return true;
		}

		public void SetPin(RefToken token, String PIN) {
			//minimo deberia limpiar
			if (PIN == null) { if (PinCache.ContainsKey(token)) { PinCache.Remove(token); } return; }						
			if (!PinCache.ContainsKey(token)) { PinCache.Add(token, PIN); return; }  
			PinCache[token] = PIN;
		}

        /// <summary>
        /// Obtiene la lista de certificados con sus respectivas clave publica y privada del token seleccionado
        /// </summary>
        /// <param name="token">token seleccionado</param>
        /// <param name="withPrivateKeys">True si queremos obtener las claves privadas para firmar, false solo los certificados</param>
        /// <returns>Diccionario de certificados con su clave publica y privada en caso de estar solicitada</returns>
        public signingOperationResult getCertificates(RefToken token, bool withPrivateKeys)
        {
            signingOperationResult res = new signingOperationResult();
            res.result = signingOperationResult.enumResult.Error;
			if (!isPinActive(token))
            {
				res.result = signingOperationResult.enumResult.Pin_Not_set;
				return res; 
			}
            
            Session s = null;
			try {
                Dictionary<X509Certificate, certPkcs11> ret = new Dictionary<X509Certificate, certPkcs11>();
                // Throws KeyNotFoundException if the slot vanished since the last updateSlots; it
                // lands in the generic catch and returns Error.
                s = slots[token.idSlot].Token.OpenSession(true);				
                s.Login(Net.Sf.Pkcs11.UserType.CKU_USER, PinCache[token].ToCharArray());				
                
                s.FindObjectsInit(new P11Attribute[] { new ObjectClassAttribute(CKO.CKO_CERTIFICATE) });
                // The limit is high enough to return every certificate in a single call.
                P11Object[] objs = s.FindObjects(1000000); //minimo un certificado
                if (objs.Length == 0)
                {
                    TryCloseSession(s);
					return res;
				}

                // Every FindObjectsInit must be closed with FindObjectsFinal before another search
                // on the same session.
                s.FindObjectsFinal();
                foreach (P11Object ii in objs)
                {
                    try
                    {
                        certPkcs11 objc = new certPkcs11();
                        X509PublicKeyCertificate certCard = ii as X509PublicKeyCertificate;
                        X509CertificateParser certParser = new X509CertificateParser();
                        // Objects that are not X.509 certificates, or fail to parse, throw here
                        // and are skipped by the empty catch.
                        objc.cert = certParser.ReadCertificate(certCard.Value.Encode());
                        ByteArrayAttribute label = P11Object.ReadAttribute(s, ii.HObj, new ByteArrayAttribute(CKA.CKA_LABEL));
                        objc.label = label;
                        ByteArrayAttribute id = P11Object.ReadAttribute(s, ii.HObj, new ByteArrayAttribute(CKA.CKA_ID));                        
						objc.id = id;
						
						// Add throws on a certificate already seen, so duplicates on the card keep
						// only their first entry.
						ret.Add(objc.cert, objc);
                    }
                    catch { }
                }

                if (withPrivateKeys)
                {
                    Dictionary<X509Certificate, certPkcs11> temp = new Dictionary<X509Certificate, PKCS11Module.certPkcs11>();
                    try
                    {
                        s.FindObjectsInit(new P11Attribute[] { new ObjectClassAttribute(CKO.CKO_PRIVATE_KEY), new KeyTypeAttribute(CKK.CKK_RSA) });
                        P11Object[] objs2 = s.FindObjects(1000000);
                        s.FindObjectsFinal();
                        foreach (P11Object ii in objs2)
                        {
                            ByteArrayAttribute keyId = P11Object.ReadAttribute(s, ii.HObj, new ByteArrayAttribute(CKA.CKA_ID));
                            foreach (KeyValuePair<X509Certificate, certPkcs11> cert in ret)
                            {
                                // Each certificate is paired with at most one private key; the
                                // first certificate whose CKA_ID equals the key's CKA_ID wins, and
                                // later keys with the same id are ignored.
                                if (!temp.ContainsKey(cert.Key) && CryptoUtils.CompareArray(keyId.Value, cert.Value.id.Value))
                                {
                                    temp.Add(cert.Key, cert.Value);
									break;
                                }
                            }
                        }
                        // After this only certificates with a matching RSA private key remain; if
                        // the key search throws, the full certificate list is kept.
                        ret.Clear();
                        ret = temp;
                    }
                    catch
                    { }
                }

                s.CloseSession();
                res.result = signingOperationResult.enumResult.OK;
                res.data=ret;                
                return res;
            }
            catch (TokenException ex)
            {
                // PIN errors are mapped to distinct results so the caller can ask again or report
                // a locked card; other token errors stay as Error.
                TryCloseSession(s);
                switch (ex.ErrorCode)
                {
                    case (CKR.CKR_PIN_INCORRECT):
                    case (CKR.CKR_PIN_INVALID):
                    case (CKR.CKR_PIN_LEN_RANGE):
                    case (CKR.CKR_PIN_EXPIRED):
                        res.result = signingOperationResult.enumResult.Bad_Pin;
                        break;
                    case (CKR.CKR_PIN_LOCKED):
                        res.result = signingOperationResult.enumResult.Pin_Locked;
                        break;
                }
                res.data = null;
                return res;
            }
            catch (Exception)
            {
                 
            }

            TryCloseSession(s);            
            return res;
        }

        private void TryCloseSession(Session s) {
            try
            {
                if (s == null) { return; }
                s.CloseSession();
            }
            catch { }
        }

        /// <summary>
        /// firma de datos con el certificado(token) seleccionado.
        /// </summary>
        /// <param name="token">token seleccionado</param>
        /// <param name="data">datos a firmar</param>
        /// <param name="cert">Certificado X.509 en DER con el que pretendemos firmar</param>
        internal signingOperationResult DoPKCS1(RefToken token, byte[] cert, byte[] data)
        {
            signingOperationResult res = new signingOperationResult();
            res.result = signingOperationResult.enumResult.Error;

            if (!isPinActive(token)) {
                res.result = signingOperationResult.enumResult.Error;
                return res; 
            }

            Session s=null;
            try
            {

                Dictionary<X509Certificate, certPkcs11> certs = new Dictionary<X509Certificate, PKCS11Module.certPkcs11>();
                // Opening a session is retried up to three times, 100 ms apart, before a last
                // attempt whose exception propagates.
                for (int intentos = 0; intentos < 3; intentos++) {
                    try {
                        s = slots[token.idSlot].Token.OpenSession(true);
                        break;
                    } catch(Exception) { System.Threading.Thread.Sleep(100); }
                }
                if (s == null) { s = slots[token.idSlot].Token.OpenSession(true); }	//si no hay exito, se intenta clasico la ultima vez que exceptionará normal

                try {
                    // Login failures are ignored so a session that is already logged in can still
                    // be used; a wrong PIN then shows up as a failed sign.
                    s.Login(Net.Sf.Pkcs11.UserType.CKU_USER, PinCache[token].ToCharArray());				
                } catch { }
                P11Object[] objs;
                s.FindObjectsInit(new P11Attribute[] { new ObjectClassAttribute(CKO.CKO_CERTIFICATE) });
                objs = s.FindObjects(1000000); //minimo un certificado
                s.FindObjectsFinal();

                if (objs.Length == 0)
                {                    
                    TryCloseSession(s);
                    return res;
                }

                ByteArrayAttribute certid = null;

                X509CertificateParser certParserx = new X509CertificateParser();
                // The public key is taken from the caller's certificate, not the card's, and only
                // RSA is accepted.
                AsymmetricKeyParameter pubKey = certParserx.ReadCertificate(cert).GetPublicKey();
                RsaKeyParameters rsa;

                if (pubKey is RsaKeyParameters)
                {
                    rsa = (RsaKeyParameters)pubKey;
                }
                else
                {
                    throw new Exception("Clave no RSA en PKCS11 no soportada");
                }


                foreach (P11Object ii in objs)
                {
                    try {

                        X509PublicKeyCertificate certCard = ii as X509PublicKeyCertificate;
                        // The card certificate must match the given DER byte for byte.
                        if (CryptoUtils.CompareArray(certCard.Value.Encode(), cert)) {
                            P11Object.ReadAttribute(s, ii.HObj, new ByteArrayAttribute(CKA.CKA_LABEL));
                            certid = (ByteArrayAttribute)P11Object.ReadAttribute(s, ii.HObj, new ByteArrayAttribute(CKA.CKA_ID));
                            break;
                        }
                    } catch { }
                }
                if (certid == null) {
                    res.result = signingOperationResult.enumResult.Error;                    
                    TryCloseSession(s);
                    return res;
                }

                s.FindObjectsInit(new P11Attribute[] { new ObjectClassAttribute(CKO.CKO_PRIVATE_KEY), new KeyTypeAttribute(CKK.CKK_RSA) });
                RSAPrivateKey MyPrivKey = null;
                P11Object[] objs2 = s.FindObjects(1000000);
                s.FindObjectsFinal();
                foreach (P11Object ii in objs2)
                {
                    try {
                        ByteArrayAttribute modulus = P11Object.ReadAttribute(s, ii.HObj, new ByteArrayAttribute(CKA.CKA_MODULUS));
                        // BigInteger(1, ...) reads the attribute as unsigned big-endian, so a modulus
                        // with its top bit set compares equal to the certificate's positive modulus.
                        if (new BigInteger(1, modulus.Value).CompareTo(rsa.Modulus) == 0)
                        {
                            MyPrivKey = (RSAPrivateKey)ii;
                            break;
                        }
                    } catch { }
                } 

                //hay a pelo ( y clavos ), no todos los drivers informan del módulo
                //Y no todos los drivers informan de la clave publica, aunque sí que estén. (E incluso no entre en el bucle anterior)
                if (MyPrivKey == null)
                {
					foreach (P11Object ii in objs2) {
                        ByteArrayAttribute certidPrivate = (ByteArrayAttribute)P11Object.ReadAttribute(s, ii.HObj, new ByteArrayAttribute(CKA.CKA_ID));
                        if (CryptoUtils.CompareArray(certidPrivate.Value, certid.Value)) {
                            MyPrivKey = (RSAPrivateKey)ii;
                            break;
						}
					}					
				}

                if (MyPrivKey == null)
                {
                    res.result = signingOperationResult.enumResult.Error;                    
                    TryCloseSession(s);
                    return res;
                }

                // CKM_RSA_PKCS applies PKCS#1 v1.5 padding only; data must already be the
                // DigestInfo to sign, no hashing happens here.
                s.SignInit(new Mechanism(CKM.CKM_RSA_PKCS), MyPrivKey);
                byte[] outt1 = s.Sign(data);
                s.CloseSession();

                // (BitLength + 7) >> 3 rounds up, so a 2047-bit modulus gives 256 bytes; a longer
                // driver result is cut to that many leading bytes.
                int modulusLen = (rsa.Modulus.BitLength + 7) >> 3;  //divide por ocho
                if (outt1.Length > modulusLen)
                {
                    byte[] truncated = new byte[modulusLen];
                    Array.Copy(outt1, 0, truncated, 0, modulusLen);
                    outt1 = truncated;
                }


                res.data = outt1;
                res.result = signingOperationResult.enumResult.OK;

                return res;
            }
            catch (Exception)
            {                
            }
            TryCloseSession(s);                       
            return res;
        }

        private String byteArraytoString(Byte[] arr)
        {
            char[] chars = System.Text.Encoding.ASCII.GetChars(arr);
            StringBuilder ret = new StringBuilder();
            ret.Append(chars);
            return ret.ToString();
        }

        public bool isLoaded()
        {
            return m != null;
        }
        
        /// <summary>
        /// Devuelve la referencia actual del token que ocupa el slot indicado, actualizando antes los slots.
        /// </summary>
        /// <param name="oldRef">referencia previa del token</param>
        /// <returns></returns>
        public RefToken getActualToken(RefToken oldRef) {
            return getActualToken(oldRef, true);
        }

        /// <summary>
        /// Da los datos del token insertado en el slot de la referencia indicada, completando el idModule indicado.
        /// El token indicado DEBE estar insertado.
        /// </summary>
        /// <returns></returns>
        public RefToken getActualToken(RefToken oldRef, bool update) {
            try {
                if (update) { updateSlots(); }
                // Throws if the slot is empty or GetInstance returned null; the catch turns that
                // into a null result.
                IDCard cTemp = IDCard.GetInstance(slots[oldRef.idSlot].Token.TokenInfo);

                if (cTemp.Compare(oldRef.idCard))
                {
                    // Same card as before: the caller's reference is returned unchanged, so
                    // PinCache lookups with it still hit.
                    return oldRef;
                }
                else
                {
                    // Different card in the slot: a new reference is built with the same module
                    // and slot but the new card's identity.
                    RefToken ret = new RefToken();
                    ret.idModule = oldRef.idModule;
                    ret.idSlot = oldRef.idSlot;
                    ret.idCard = cTemp;
                    return ret;
                }
            } catch (Exception) { }
            return null;
        }
        
        /// <summary>
        /// Obtiene todos los tokens insertados en este modulo
        /// Actualmente sólo se detectan tarjetas que hayan sido detectadas al menos una vez. (funcionamiento del modulo)
        /// </summary>
        /// <returns>Lista de tokens</returns>
        public List<RefToken> getAllTokens(){
			List<RefToken> ret = new List<RefToken>();

            updateSlots();

			foreach(KeyValuePair<uint, Slot> ii in slots) {
				
				RefToken temp = null;
				try {
					// update is false because the slots were refreshed just above; tokens with no
					// manufacturer and serial are left out.
					temp = getActualToken(new RefToken(nModule,ii.Key),false);
				} catch {
				}
				if (temp != null) { ret.Add(temp);  }
			}
			return ret;
        }

        /// <summary>
        /// Guarda los slots con tokens insertados en el diccionario slots (Modulo)
        /// </summary>
        private Dictionary<uint, Slot> slots = new Dictionary<uint, Slot>();//slot de las tarjetas, la llave indica el IndexSlot [Manejado dentro del modulo]
        private void updateSlots() {
            // Slots are rebuilt from the driver's present-token list each time; if the driver call
            // fails the dictionary stays empty.
            slots.Clear();
            try
            {
                foreach (Slot s in m.GetSlotList(true))
                {
                    slots.Add(s.SlotId, s);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Destruye el módulo de interfaz PKCS11
        /// </summary>
        internal void Finalize()
        {
            // Releases the library; any session or token still held from this module must not be
            // used afterwards.
            m.Finalize_();
        }
	}
}
