using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;

namespace Org.Melrotor.MisaTo.NortaRio
{
    /**
     * Clase que encapsula un Valor de resumen criptografico
     * Es basico para optimizar los procesos de VAlidacion de firmas
     * Se pueden usar las funciones updateBlock y updateStream.
     */
    public abstract class BaseDigest {
        /// <summary>
        /// Algoritmo Utilizado
        /// </summary>
        protected DigestAlgorithm algorithm;

        /// <summary>
        /// Valor del resumen
        /// </summary>
        protected byte[] result;

        /// <summary>
        /// Para poder actualizar en caso de que se pueda
        /// </summary>
        protected IDigest digestTool;

        /// <summary>
        /// Cierto si el valor puede extraerse directamente, falso en caso contrario.
        /// En caso de que no se pueda extraer , la comparacion solo puede hacerse entre Digests extraibles y no extraibles.
        /// </summary>
        public abstract bool isExtractable { get; }

        /// <summary>
        /// Obtiene el algoritmo.
        /// </summary>
        public abstract DigestAlgorithm digestAlg { get; }

        /// <summary>
        /// Compara si el Digest actual es igual al recibido por parametro
        /// </summary>
        /// <param name="digest"></param>
        /// <returns></returns>
        public abstract bool compare(BaseDigest digest);

        /// <summary>
        /// En caso de poderse extraer , el valor del resumen
        /// </summary>
        /// <returns></returns>
        public abstract byte[] getHash();


        /// <summary>
        /// Feeds the whole stream through the digest in 8192-byte chunks, then closes the stream,
        /// so the caller must not reuse it afterwards.
        /// </summary>
        public void updateStream(System.IO.Stream stream) {
            byte[] buffer = new byte[8192];
            while (true) {
                int i = stream.Read(buffer, 0, buffer.Length);
                // Read returns 0 at end of stream, which ends the loop.
                if (i <= 0) {
                    break;
                } else {
                    updateBlock(buffer, 0, i);
                }
            }
            Utils.tryClose(stream);
        }

        public virtual void updateBlock(byte[] data) {
            prepareDigestTool();
            digestTool.BlockUpdate(data, 0, data.Length);
        }

        public virtual void updateBlock(byte[] data, int pos, int len) {
            prepareDigestTool();
            digestTool.BlockUpdate(data, pos, len);
        }

        /// <summary>
        /// Discards the current calculation so the object can be reused with other data.
        /// </summary>
        public virtual void resetCalculation() {
            digestTool = null;
            result = null;
        }

        /// <summary>
        /// Creates the digest engine on first use only, so repeated updates add to one running
        /// calculation.
        /// </summary>
        protected virtual void prepareDigestTool() {
            if (digestTool == null) {
                // Clears any earlier result so that getHash finalises the new data rather than
                // returning a stale value.
                resetCalculation();
                digestTool = DigestUtilities.GetDigest(algorithm.getEncryptionOIDAsDigestOID());
            }
        }

        /// <summary>
        /// Takes a copy of the other object's hash, so later changes to the source do not reach
        /// this one. Throws if the source has no result yet.
        /// </summary>
        public void copyData(BaseDigest cachedDigest) {
            result = (byte[]) cachedDigest.result.Clone();
        }

        /// <summary>
        /// Realiza un DigestInfo del Digest y lo codifica en ASN1
        /// </summary>
        /// <returns></returns>
        public virtual DigestInfo getDigestInfo() {
            if (!isExtractable) return null;
            // getHash finalises a running calculation, so no further data may be added after this
            // call.
            return new DigestInfo(new AlgorithmIdentifier(algorithm.id), getHash());
        }
    }

    public class Digest : BaseDigest {

        /// <summary>
        /// Cierto si el valor puede extraerse directamente, falso en caso contrario.
        /// En caso de que no se pueda extraer , la comparacion solo puede hacerse entre Digests extraibles y no extraibles.
        /// </summary>
        public override bool isExtractable {
            get {
                return true;
            }
        }

        /// <summary>
        /// Obtiene el algoritmo.
        /// </summary>
        public override DigestAlgorithm digestAlg {
            get { return algorithm; }
        }

        /// <summary>
        /// Compara si el Digest actual es igual al recibido por parametro
        /// </summary>
        /// <param name="digest"></param>
        /// <returns></returns>
        public override bool compare(BaseDigest digest) {

            // A non-extractable digest can only be checked by itself, so the comparison is handed
            // over to it.
            if (!digest.isExtractable) {
                return digest.compare(this);    
            }

            // Equals maps signature OIDs to digest OIDs, so SHA256withRSA and SHA256 count as the
            // same algorithm here.
            if (!algorithm.Equals(digest.digestAlg)) {
                return false;
            }
            byte[] a = getHash();
            if (a == null) {
                return false;
            }
            byte[] b = digest.getHash();
            if (b == null) {
                return false;
            }
            return CryptoUtils.CompareArray(a, b);
        }

        /// <summary>
        /// Constructora para crear uno nuevo segun el identificador de algoritmo que hay que pasarle
        /// </summary>
        /// <param name="idAlgorithm"></param>
        public Digest(DerObjectIdentifier idAlgorithm) {
            algorithm = new DigestAlgorithm(idAlgorithm);
        }

        /// <summary>
        /// Constructora para crear uno nuevo segun el identificador de algoritmo que hay que pasarle
        /// </summary>
        /// <param name="idAlgorithm"></param>
        public Digest(DigestAlgorithm algorithm) {
            // Stores a copy of the given algorithm, so later changes to the caller's object do not
            // affect this digest.
            this.algorithm = new DigestAlgorithm(algorithm.id, algorithm.parameters);
        }

        /// <summary>
        /// Constructora para crear uno nuevo y asignarle un valor ya calculado.
        /// </summary>
        /// <param name="result"></param>
        private Digest(DerObjectIdentifier idAlgorithm, Byte[] result) {
            algorithm = new DigestAlgorithm(idAlgorithm);
            this.result = result;
        }

        /// <summary>
        /// Constructora para crear uno nuevo y asignarle un valor ya calculado.
        /// </summary>
        /// <param name="result"></param>
        private Digest(DigestAlgorithm algorithm, Byte[] result) {
            this.algorithm = new DigestAlgorithm(algorithm.id, algorithm.parameters);
            this.result = result;
        }

        /// <summary>
        /// Crea un Digest a partir de un valor ya calculado.
        /// </summary>
        /// <param name="result"></param>
        public static Digest FromPrecalculatedData(DerObjectIdentifier idAlgorithm, Byte[] result) {
            return new Digest(idAlgorithm, result);
        }

        public static Digest FromPrecalculatedData(DigestAlgorithm idAlgorithm, Byte[] result) {
            return new Digest(idAlgorithm, result);
        }

        /// <summary>
        /// Crea un digest a partir de un string determinado
        /// </summary>
        /// <param name="algorithm"></param>
        /// <returns>Digest, null si no</returns>
        public static Digest CreateDigest(String algorithm) {
            // Unknown algorithm names give null instead of an exception.
            DerObjectIdentifier oid = DigestUtilities.GetObjectIdentifier(algorithm);
            if (oid == null) return null;
            else return new Digest(oid);
        }

        public override void updateBlock(byte[] data, int pos, int len) {
            prepareDigestTool();
            // Calls with zero length still create the engine, so getHash then returns the digest
            // of empty input rather than null.
            if (len > 0) {
                digestTool.BlockUpdate(data, pos, len);
            }
        }

        /// <summary>
        /// En caso de poderse extraer , el valor del resumen
        /// </summary>
        /// <returns></returns>
        public override byte[] getHash() {
            // Finalises only once. DoFinal resets the engine, so the cached result must be reused
            // on later calls, and later updates go into a new computation that is never read.
            if (result == null && digestTool != null) {
                result = new byte[digestTool.GetDigestSize()];
                digestTool.DoFinal(result, 0);
            }
            return result;
        }

        /// <summary>
        /// Devuelve datos internos que podran ser utiles en otros procesos
        /// </summary>
        /// <returns></returns>
        public IDigest getInternalDigest() {
            // Returns the live engine, which can be shared with a signer as in the RSA-PSS check.
            return digestTool;
        }

        /// <summary>
        /// Calcula el resumen a partir de un array de bytes
        /// </summary>
        /// <param name="data">Datos de los que se calculara el digest</param>
        /// <returns>Digest</returns>
        public static Digest FromData(DigestAlgorithm digestAlgorithm, Byte[] data) {
            Digest digest = new Digest(digestAlgorithm);
            digest.updateBlock(data);
            return digest;
        }

        /// <summary>
        /// Genera un Digest a partir de un Fichero DigestInfo
        /// </summary>
        /// <param name="resultData"></param>
        /// <returns></returns>
        public static Digest FromDigestInfo(byte[] resultData) {
            DigestInfo digestInfo = DigestInfo.GetInstance(Asn1Object.FromByteArray(resultData));
            return new Digest(digestInfo.AlgorithmID.ObjectID, digestInfo.GetDigest());
        }

    }

    /// <summary>
    /// Hash taken from a signature value. With RSA PKCS#1 v1.5 it is recovered by decryption; for
    /// DSA, ECDSA and RSA-PSS the signature is kept and can only be verified against a computed
    /// digest.
    /// </summary>
    public class EncryptedDigest : BaseDigest {
        private AsymmetricKeyParameter key;
        private bool extractState = true;
        private byte[] encryptedData;
        private DerObjectIdentifier encryptedAlgorithm;

        public EncryptedDigest(DerObjectIdentifier idAlgorithm) {
            algorithm = new DigestAlgorithm(idAlgorithm);
        }

        /// <summary>
        /// Hay que saber que algoritmo de encriptacion se ha usado
        /// </summary>
        /// <param name="digestAlgorithm"></param>
        /// <param name="key"></param>
        /// <param name="encryptedData"></param>
        /// <returns></returns>
        public static EncryptedDigest CreateFromEncrypted(DerObjectIdentifier digestAlgorithm, AsymmetricKeyParameter key, byte[] encryptedData) {
            // Builds the name "<digest>WITHRSA", so this overload only suits RSA signatures.
            DerObjectIdentifier encryptedAlgorithm = SignerUtilities.GetObjectIdentifier(DigestUtilities.GetAlgorithmName(digestAlgorithm) + "WITHRSA");
            if (encryptedAlgorithm == null) {
                throw new Exception("Unknown encryption algorithm for this hash");
            }
            return CreateFromEncrypted(encryptedAlgorithm, digestAlgorithm, key, encryptedData);
        }

        public static EncryptedDigest CreateFromEncrypted(DerObjectIdentifier encryptedAlgorithm, DerObjectIdentifier digestAlgorithm, AsymmetricKeyParameter key, byte[] encryptedData) {
            EncryptedDigest result = new EncryptedDigest(digestAlgorithm);
            result.encryptedAlgorithm = encryptedAlgorithm;
            // PSS signatures cannot be decrypted to a DigestInfo, so they take the verify-only
            // path.
            if (key is RsaKeyParameters && encryptedAlgorithm.Id!= PkcsObjectIdentifiers.IdRsassaPss.Id) {
                IBufferedCipher cipher = CipherUtilities.GetCipher("RSA//PKCS1Padding");
                cipher.Init(false, (ICipherParameters)key);
                byte[] digest = cipher.DoFinal(encryptedData);
                DigestInfo digestInfo = DigestInfo.GetInstance(Asn1Object.FromByteArray(digest));
                // Trailing bytes after the DigestInfo encoding make the signature malformed.
                if (digestInfo.GetEncoded().Length != digest.Length)
                    throw new Exception("malformed RSA signature");
                //Atencion: pudiera andar mal: Si el algoritmo no coincide se lanza excepcion.
                if (result.algorithm == null) {
                    result.algorithm.id = digestInfo.AlgorithmID.ObjectID;
                } else {
                    // The digest algorithm inside the signature must match the one declared;
                    // otherwise an exception is thrown.
                    if (!result.algorithm.Equals(DigestAlgorithm.FromAlgorithmIdentifier(digestInfo.AlgorithmID))) {
                        throw new Exception("malformed RSA signature");
                    }
                }
                result.result = digestInfo.GetDigest();
                return result;
            } else {
                /*
                Atencion: Si no es por RSA no se puede sacar el Hash desencriptando
                Por ello guardamos los datos que necesitaremos mas adelante y nos limitamos solo a comparaciones.
                */
                result.extractState = false;
                result.key = key;
                result.encryptedData = encryptedData;
                return result;
            }
        }

        /// <summary>
        /// Cierto si el valor puede extraerse directamente, falso en caso contrario.
        /// En caso de que no se pueda extraer , la comparacion solo puede hacerse entre Digests extraibles y no extraibles.
        /// </summary>
        public override bool isExtractable {
            get { return extractState; }
        }

        /// <summary>
        /// Obtiene el algoritmo.
        /// </summary>
        public override DigestAlgorithm digestAlg {
            get { return algorithm; }
        }

        /// <summary>
        /// Compara si el Digest actual es igual al recibido por parametro
        /// </summary>
        /// <param name="digest"></param>
        /// <returns></returns>
        public override bool compare(BaseDigest digest) {
            // Two verify-only digests have no hash value to compare, so the pair is rejected.
            if (!digest.isExtractable) {
                if (!isExtractable) {
                   throw new Exception("No se pueden comparar dos hash inextraibles");
                }
                return digest.compare(this);
            }
            //En principio se pude garantizar un poco la integridad del hash que se guarda en el RSA desencriptando
            //El algoritmo igual no se garantiza.
            if (algorithm.id.Id != digest.digestAlg.id.Id) {
                return false;
            }
            if (isExtractable) {
                byte[] a = this.getHash();
                if (a == null) {
                    return false;
                }
                byte[] b = digest.getHash();
                if (b == null) {
                    return false;
                }
                return CryptoUtils.CompareArray(a, b);
            } else {
                // NONEwithDSA signs the supplied bytes as they are, so the already computed hash
                // is passed in as the message.
                if (key is DsaKeyParameters) {
                    ISigner signer = SignerUtilities.GetSigner("NONEwithDSA");
                    byte[] _out = digest.getHash();
                    signer.Init(false, (ICipherParameters)key);
                    signer.BlockUpdate(_out, 0, _out.Length);
                    return signer.VerifySignature(encryptedData);
                } else if (key is RsaKeyParameters && encryptedAlgorithm.Id == PkcsObjectIdentifiers.IdRsassaPss.Id && digest is Digest) {//RSAPSS
                    // PSS verification needs the live engine, and the salt length is assumed to
                    // equal the hash size, e.g. 32 for SHA-256.
                    IDigest digestInternal = ((Digest)digest).getInternalDigest();
                    if (digestInternal == null) {
                        return false;
                    }
                    // The salt length is assumed to equal the digest size; signatures made with a
                    // different salt length will fail to verify.
                    int nSalt = digestInternal.GetDigestSize();
                    PssSigner signer = new PssSigner(new RsaBlindedEngine(), digestInternal, digestInternal, nSalt, PssSigner.TrailerImplicit);
                    signer.Init(false, (ICipherParameters)key);
                    return signer.VerifySignature(encryptedData);
                } else if (key is ECPublicKeyParameters && digest is Digest) {
                    byte[] _out = digest.getHash();
                    ECDsaSigner signer = new ECDsaSigner();
                    signer.Init(false, (ICipherParameters)key);
                    // The r and s values are decoded from the signature bytes; a null result
                    // counts as a failed verification.
                    BigInteger[] rs = CryptoUtils.getEC_R_S((ECPublicKeyParameters)key, encryptedData);
                    return rs != null && signer.VerifySignature(_out, rs[0], rs[1]);
                } else {
                    throw new Exception("Unknown Key type");
                }
            }
        }

        /// <summary>
        /// The object goes back to extractable, while key and signature data are left as they were.
        /// </summary>
        public override void resetCalculation() {
            base.resetCalculation();
            extractState = true;
        }

        public override byte[] getHash() {
            if (result == null && digestTool != null) {
                result = new byte[digestTool.GetDigestSize()];
                digestTool.DoFinal(result, 0);
            }
            return result;
        }

    }
}
