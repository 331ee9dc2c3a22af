// Stand-in for pkcs11.net (Net.Sf.Pkcs11, .Objects, .Wrapper), which no package registry serves.
// Only the members the PKCS#11 proxy calls, each handing on to Pkcs11Interop 5.3.0; errors of the
// PKCS#11 library come out as TokenException with the library's CKR code.
using System;
using System.Collections.Generic;
using System.Reflection;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Sf.Pkcs11.Objects;

namespace Net.Sf.Pkcs11.Wrapper
{
    public enum CKO : uint
    {
        CKO_CERTIFICATE = (uint)Net.Pkcs11Interop.Common.CKO.CKO_CERTIFICATE,
        CKO_PRIVATE_KEY = (uint)Net.Pkcs11Interop.Common.CKO.CKO_PRIVATE_KEY,
    }

    public enum CKA : uint
    {
        CKA_LABEL = (uint)Net.Pkcs11Interop.Common.CKA.CKA_LABEL,
        CKA_ID = (uint)Net.Pkcs11Interop.Common.CKA.CKA_ID,
        CKA_MODULUS = (uint)Net.Pkcs11Interop.Common.CKA.CKA_MODULUS,
        CKA_VALUE = (uint)Net.Pkcs11Interop.Common.CKA.CKA_VALUE,
    }

    public enum CKK : uint
    {
        CKK_RSA = (uint)Net.Pkcs11Interop.Common.CKK.CKK_RSA,
    }

    public enum CKM : uint
    {
        CKM_RSA_PKCS = (uint)Net.Pkcs11Interop.Common.CKM.CKM_RSA_PKCS,
    }

    public enum CKR : uint
    {
        CKR_ATTRIBUTE_TYPE_INVALID = (uint)Net.Pkcs11Interop.Common.CKR.CKR_ATTRIBUTE_TYPE_INVALID,
        CKR_PIN_INCORRECT = (uint)Net.Pkcs11Interop.Common.CKR.CKR_PIN_INCORRECT,
        CKR_PIN_INVALID = (uint)Net.Pkcs11Interop.Common.CKR.CKR_PIN_INVALID,
        CKR_PIN_LEN_RANGE = (uint)Net.Pkcs11Interop.Common.CKR.CKR_PIN_LEN_RANGE,
        CKR_PIN_EXPIRED = (uint)Net.Pkcs11Interop.Common.CKR.CKR_PIN_EXPIRED,
        CKR_PIN_LOCKED = (uint)Net.Pkcs11Interop.Common.CKR.CKR_PIN_LOCKED,
        CKR_CRYPTOKI_ALREADY_INITIALIZED = (uint)Net.Pkcs11Interop.Common.CKR.CKR_CRYPTOKI_ALREADY_INITIALIZED,
    }
}

namespace Net.Sf.Pkcs11
{
    public enum UserType : uint
    {
        CKU_USER = (uint)CKU.CKU_USER,
    }

    public class TokenException : Exception
    {
        private readonly Wrapper.CKR errorCode;

        public TokenException(Wrapper.CKR errorCode) : base("PKCS#11 error 0x" + ((uint)errorCode).ToString("X8"))
        {
            this.errorCode = errorCode;
        }

        public Wrapper.CKR ErrorCode
        {
            get { return errorCode; }
        }

        // Runs a call into the library and turns its error into a TokenException.
        internal static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Pkcs11Exception e)
            {
                throw new TokenException((Wrapper.CKR)(uint)e.RV);
            }
        }

        internal static void Call(Action call)
        {
            Call<object>(delegate { call(); return null; });
        }
    }

    /// <summary>A PKCS#11 library: GetInstance names it, Initialize loads it and calls C_Initialize.</summary>
    public class Module
    {
        internal static readonly Pkcs11InteropFactories Factories = new Pkcs11InteropFactories();

        // Libraries this process has initialized and not finalized. Pkcs11Interop accepts a second
        // C_Initialize silently, pkcs11.net reported it as CKR_CRYPTOKI_ALREADY_INITIALIZED.
        private static readonly List<string> initialized = new List<string>();

        private readonly string path;
        private IPkcs11Library library;

        private Module(string path)
        {
            this.path = path;
        }

        public static Module GetInstance(string path)
        {
            return new Module(path);
        }

        /// <summary>
        /// When the library was already initialized in this process, this still leaves the module
        /// usable and then throws CKR_CRYPTOKI_ALREADY_INITIALIZED.
        /// </summary>
        public void Initialize()
        {
            library = TokenException.Call(() => Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, path, AppType.MultiThreaded));
            lock (initialized)
            {
                if (initialized.Contains(path))
                {
                    throw new TokenException(Wrapper.CKR.CKR_CRYPTOKI_ALREADY_INITIALIZED);
                }
                initialized.Add(path);
            }
        }

        public Slot[] GetSlotList(bool tokenPresent)
        {
            List<ISlot> slots = TokenException.Call(() => library.GetSlotList(tokenPresent ? SlotsType.WithTokenPresent : SlotsType.WithOrWithoutTokenPresent));
            Slot[] ret = new Slot[slots.Count];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = new Slot(path, slots[i]);
            }
            return ret;
        }

        /// <summary>C_Finalize and unload.</summary>
        public void Finalize_()
        {
            lock (initialized)
            {
                initialized.Remove(path);
            }
            library.Dispose();
        }
    }

    public class Slot
    {
        private readonly Token token;
        private readonly uint slotId;

        internal Slot(string path, ISlot slot)
        {
            slotId = (uint)slot.SlotId;
            token = new Token(path, slot);
        }

        public uint SlotId
        {
            get { return slotId; }
        }

        public Token Token
        {
            get { return token; }
        }
    }

    public class Token
    {
        private readonly string path;
        private readonly ISlot slot;

        internal Token(string path, ISlot slot)
        {
            this.path = path;
            this.slot = slot;
        }

        public TokenInfo TokenInfo
        {
            get { return new TokenInfo(TokenException.Call(() => slot.GetTokenInfo()), RawTokenInfo()); }
        }

        public Session OpenSession(bool readOnly)
        {
            return new Session(TokenException.Call(() => slot.OpenSession(readOnly ? SessionType.ReadOnly : SessionType.ReadWrite)));
        }

        // CK_TOKEN_INFO as the library fills it, with its blank-padded text fields untouched (the
        // high-level API trims them). It goes through the low-level API that matches this platform's
        // CK_ULONG size and structure packing, on the library the module already initialized.
        private object RawTokenInfo()
        {
            Assembly interop = typeof(Platform).Assembly;
            string api = "Net.Pkcs11Interop.LowLevelAPI" + Platform.NativeULongSize + Platform.StructPackingSize + ".";
            using (IDisposable lowLevel = (IDisposable)Activator.CreateInstance(interop.GetType(api + "Pkcs11Library"), path))
            {
                MethodInfo getTokenInfo = lowLevel.GetType().GetMethod("C_GetTokenInfo");
                object[] args = { Convert.ChangeType(slot.SlotId, getTokenInfo.GetParameters()[0].ParameterType), Activator.CreateInstance(interop.GetType(api + "CK_TOKEN_INFO")) };
                Net.Pkcs11Interop.Common.CKR rv = (Net.Pkcs11Interop.Common.CKR)getTokenInfo.Invoke(lowLevel, args);
                if (rv != Net.Pkcs11Interop.Common.CKR.CKR_OK)
                {
                    throw new TokenException((Wrapper.CKR)(uint)rv);
                }
                return args[1];
            }
        }
    }

    public class Version
    {
        private readonly byte major;
        private readonly byte minor;

        internal Version(string version)
        {
            string[] parts = version.Split('.');
            major = byte.Parse(parts[0]);
            minor = byte.Parse(parts[1]);
        }

        public byte Major
        {
            get { return major; }
        }

        public byte Minor
        {
            get { return minor; }
        }
    }

    public class TokenInfo
    {
        private readonly ITokenInfo info;
        private readonly object raw;

        internal TokenInfo(ITokenInfo info, object raw)
        {
            this.info = info;
            this.raw = raw;
        }

        private byte[] RawField(string name)
        {
            return (byte[])raw.GetType().GetField(name).GetValue(raw);
        }

        public byte[] LabelByte { get { return RawField("Label"); } }
        public byte[] ManufacturerIDByte { get { return RawField("ManufacturerId"); } }
        public byte[] SerialNumberByte { get { return RawField("SerialNumber"); } }
        public byte[] ModelByte { get { return RawField("Model"); } }

        public string Label { get { return info.Label; } }
        public string ManufacturerID { get { return info.ManufacturerId; } }
        public string Model { get { return info.Model; } }
        public string SerialNumber { get { return info.SerialNumber; } }
        public Version HardwareVersion { get { return new Version(info.HardwareVersion); } }
        public DateTime Time { get { return info.UtcTime ?? DateTime.MinValue; } }

        public long MaxSessionCount { get { return (long)info.MaxSessionCount; } }
        public long SessionCount { get { return (long)info.SessionCount; } }
        public long MaxRwSessionCount { get { return (long)info.MaxRwSessionCount; } }
        public long RwSessionCount { get { return (long)info.RwSessionCount; } }
        public long MaxPinLen { get { return (long)info.MaxPinLen; } }
        public long MinPinLen { get { return (long)info.MinPinLen; } }
        public long TotalPublicMemory { get { return (long)info.TotalPublicMemory; } }
        public long FreePublicMemory { get { return (long)info.FreePublicMemory; } }
        public long TotalPrivateMemory { get { return (long)info.TotalPrivateMemory; } }
        public long FreePrivateMemory { get { return (long)info.FreePrivateMemory; } }

        public bool Rng { get { return info.TokenFlags.Rng; } }
        public bool WriteProtected { get { return info.TokenFlags.WriteProtected; } }
        public bool LoginRequired { get { return info.TokenFlags.LoginRequired; } }
        public bool UserPinInitialized { get { return info.TokenFlags.UserPinInitialized; } }
        public bool RestoreKeyNotNeeded { get { return info.TokenFlags.RestoreKeyNotNeeded; } }
        public bool ClockOnToken { get { return info.TokenFlags.ClockOnToken; } }
        public bool ProtectedAuthenticationPath { get { return info.TokenFlags.ProtectedAuthenticationPath; } }
        public bool DualCryptoOperations { get { return info.TokenFlags.DualCryptoOperations; } }
        public bool TokenInitialized { get { return info.TokenFlags.TokenInitialized; } }
        public bool SecondaryAuthentication { get { return info.TokenFlags.SecondaryAuthentication; } }
        public bool UserPinCountLow { get { return info.TokenFlags.UserPinCountLow; } }
        public bool UserPinFinalTry { get { return info.TokenFlags.UserPinFinalTry; } }
        public bool UserPinLocked { get { return info.TokenFlags.UserPinLocked; } }
        public bool UserPinToBeChanged { get { return info.TokenFlags.UserPinToBeChanged; } }
        public bool SoPinCountLow { get { return info.TokenFlags.SoPinCountLow; } }
        public bool SoPinFinalTry { get { return info.TokenFlags.SoPinFinalTry; } }
        public bool SoPinLocked { get { return info.TokenFlags.SoPinLocked; } }
        public bool SoPinToBeChanged { get { return info.TokenFlags.SoPinToBeChanged; } }
    }

    public class Session
    {
        internal readonly ISession session;
        private Mechanism signMechanism;
        private PrivateKey signKey;

        internal Session(ISession session)
        {
            this.session = session;
        }

        public void Login(UserType userType, char[] pin)
        {
            TokenException.Call(() => session.Login((CKU)userType, new string(pin)));
        }

        public void FindObjectsInit(P11Attribute[] template)
        {
            List<IObjectAttribute> attributes = new List<IObjectAttribute>();
            foreach (P11Attribute attribute in template)
            {
                attributes.Add(attribute.ToInterop());
            }
            TokenException.Call(() => session.FindObjectsInit(attributes));
        }

        public P11Object[] FindObjects(int maxCount)
        {
            List<IObjectHandle> handles = TokenException.Call(() => session.FindObjects(maxCount));
            P11Object[] ret = new P11Object[handles.Count];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = P11Object.GetInstance(this, handles[i]);
            }
            return ret;
        }

        public void FindObjectsFinal()
        {
            TokenException.Call(() => session.FindObjectsFinal());
        }

        // Pkcs11Interop signs in one call (C_SignInit + C_Sign), so SignInit only keeps its arguments.
        public void SignInit(Mechanism mechanism, PrivateKey key)
        {
            signMechanism = mechanism;
            signKey = key;
        }

        /// <summary>
        /// Errors that C_SignInit would report, such as a key not allowed to sign, come from this
        /// call. Without an earlier SignInit the stored mechanism is null, so this throws a
        /// NullReferenceException rather than a TokenException.
        /// </summary>
        public byte[] Sign(byte[] data)
        {
            return TokenException.Call(() => session.Sign(Module.Factories.MechanismFactory.Create((Net.Pkcs11Interop.Common.CKM)signMechanism.Type), signKey.Handle, data));
        }

        public void CloseSession()
        {
            TokenException.Call(() => session.CloseSession());
        }
    }
}

namespace Net.Sf.Pkcs11.Objects
{
    using Net.Sf.Pkcs11.Wrapper;

    public class Mechanism
    {
        private readonly CKM type;

        public Mechanism(CKM type)
        {
            this.type = type;
        }

        internal CKM Type
        {
            get { return type; }
        }
    }

    public abstract class P11Attribute
    {
        internal abstract IObjectAttribute ToInterop();
    }

    public class ObjectClassAttribute : P11Attribute
    {
        private readonly CKO value;

        public ObjectClassAttribute(CKO value)
        {
            this.value = value;
        }

        internal override IObjectAttribute ToInterop()
        {
            return Module.Factories.ObjectAttributeFactory.Create(Net.Pkcs11Interop.Common.CKA.CKA_CLASS, (ulong)value);
        }
    }

    public class KeyTypeAttribute : P11Attribute
    {
        private readonly CKK value;

        public KeyTypeAttribute(CKK value)
        {
            this.value = value;
        }

        internal override IObjectAttribute ToInterop()
        {
            return Module.Factories.ObjectAttributeFactory.Create(Net.Pkcs11Interop.Common.CKA.CKA_KEY_TYPE, (ulong)value);
        }
    }

    public class ByteArrayAttribute : P11Attribute
    {
        private readonly CKA type;
        private byte[] value;

        public ByteArrayAttribute(CKA type)
        {
            this.type = type;
        }

        internal CKA Type
        {
            get { return type; }
        }

        public byte[] Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public byte[] Encode()
        {
            return value;
        }

        internal override IObjectAttribute ToInterop()
        {
            return Module.Factories.ObjectAttributeFactory.Create((Net.Pkcs11Interop.Common.CKA)type, value);
        }
    }

    /// <summary>An object on the token, made as the class its CKA_CLASS (and key or certificate type) names.</summary>
    public class P11Object
    {
        private IObjectHandle handle;

        public uint HObj
        {
            get { return (uint)handle.ObjectId; }
        }

        internal IObjectHandle Handle
        {
            get { return handle; }
        }

        internal static P11Object GetInstance(Session s, IObjectHandle handle)
        {
            List<IObjectAttribute> a = TokenException.Call(() => s.session.GetAttributeValue(handle, new List<Net.Pkcs11Interop.Common.CKA> {
                Net.Pkcs11Interop.Common.CKA.CKA_CLASS, Net.Pkcs11Interop.Common.CKA.CKA_CERTIFICATE_TYPE, Net.Pkcs11Interop.Common.CKA.CKA_KEY_TYPE }));
            ulong objectClass = a[0].GetValueAsUlong();
            P11Object ret;
            if (objectClass == (ulong)CKO.CKO_CERTIFICATE && !a[1].CannotBeRead && a[1].GetValueAsUlong() == (ulong)Net.Pkcs11Interop.Common.CKC.CKC_X_509)
            {
                X509PublicKeyCertificate cert = new X509PublicKeyCertificate();
                cert.handle = handle;
                cert.Value = ReadAttribute(s, cert.HObj, new ByteArrayAttribute(CKA.CKA_VALUE));
                ret = cert;
            }
            else if (objectClass == (ulong)CKO.CKO_PRIVATE_KEY && !a[2].CannotBeRead && a[2].GetValueAsUlong() == (ulong)CKK.CKK_RSA)
            {
                ret = new RSAPrivateKey();
            }
            else
            {
                // Every other object falls through to a bare P11Object: public keys, secret keys,
                // non-RSA private keys, data objects and certificates other than X.509. pkcs11.net
                // builds its own subclass for each of these.
                ret = new P11Object();
            }
            ret.handle = handle;
            return ret;
        }

        public static ByteArrayAttribute ReadAttribute(Session s, uint hObj, ByteArrayAttribute attribute)
        {
            IObjectHandle h = Module.Factories.ObjectHandleFactory.Create(hObj);
            IObjectAttribute read = TokenException.Call(() => s.session.GetAttributeValue(h, new List<Net.Pkcs11Interop.Common.CKA> { (Net.Pkcs11Interop.Common.CKA)attribute.Type }))[0];
            // Pkcs11Interop marks an unreadable attribute with CannotBeRead instead of raising an
            // error. So an attribute the library reports as CKR_ATTRIBUTE_SENSITIVE also comes out
            // here as CKR_ATTRIBUTE_TYPE_INVALID.
            if (read.CannotBeRead)
            {
                throw new TokenException(CKR.CKR_ATTRIBUTE_TYPE_INVALID);
            }
            attribute.Value = read.GetValueAsByteArray();
            return attribute;
        }
    }

    public class X509PublicKeyCertificate : P11Object
    {
        private ByteArrayAttribute value;

        public ByteArrayAttribute Value
        {
            get { return value; }
            internal set { this.value = value; }
        }
    }

    public class PrivateKey : P11Object
    {
    }

    public class RSAPrivateKey : PrivateKey
    {
    }
}
