/*
 * Collects every setting for one signing operation: certificate, PDF, timestamp, output and policy
 * sections, plus CMS type, digest algorithm and a status callback. The parameterless constructor
 * leaves all sections null. The boolean constructor runs Initializate and then SetDefaultValues to
 * fill them, and Fix repairs a partly loaded instance. A static restrictions object shared by all
 * instances can force override values onto a config through SetupRestrictions, which
 * getDefaultInstance applies at the PROTECTED level.
 */
using System;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.API_Firma
{
	[CustomSerializable]
	public class SignConfig : ICloneable
	{
		public LogSign LogSign;

		[CustomSerializable]
		public CertConfig certConfig;

		[CustomSerializable]
		public PdfConfig pdfConfig;

		public bool attachSignature;

		[CustomSerializable]
		public TimeStampConfig timeStampConfig;

		[CustomSerializable]
		public GenericConfig genericConfig;

		[CustomSerializable]
		public PolicyConfig policyConfig;

		public bool usePDFIfAvailable;

		public bool try_XMLFacturaE;

		public OperationType type;

		internal SignatureType signatureType;

		/// <summary>
		/// Backing store for cmstype, kept as an int so it can be serialized.
		/// </summary>
		[CustomSerializable]
		private int _cmstype;

		public DelegateNotifyStatus notifyCallback;

		public LogReg LogReg = new LogReg(null);

		/// <summary>
		/// Shared by every instance. When it is null, SetupRestrictions changes nothing.
		/// </summary>
		public static SignConfigRestrictions restrictions;

		/// <summary>
		/// Serialized algorithm name. _signAlgorithm is resolved from it on the first read of
		/// signAlgorithm.
		/// </summary>
		[CustomSerializable]
		private string _signAlgName;

		private DigestAlgorithm _signAlgorithm;

		public CMSType cmstype
		{
			get
			{
				return (CMSType)_cmstype;
			}
			set
			{
				_cmstype = (int)value;
			}
		}

		public static SignConfig getDefaultInstance()
		{
			SignConfig signConfig = new SignConfig(doDefaultInitialization: true);
			SetupRestrictions(signConfig, RestrictionType.PROTECTED);
			return signConfig;
		}

		/// <summary>
		/// Each setting is overwritten from signConfigOverride when its restriction level is at or
		/// above levelRestriction. pdfConfig and timeStampConfig are replaced by clones. The folder
		/// path, output mode and certificate flags are written into the existing genericConfig and
		/// certConfig, so those must be non-null when their restrictions apply.
		/// </summary>
		public static void SetupRestrictions(SignConfig signConfig, RestrictionType levelRestriction)
		{
			if (restrictions == null)
			{
				return;
			}
			SignConfig signConfigOverride = restrictions.signConfigOverride;
			if (restrictions.modoDeSalida >= levelRestriction)
			{
				signConfig.genericConfig.modoDeSalida = signConfigOverride.genericConfig.modoDeSalida.Clone();
			}
			if (restrictions.pathCarpetaSalida >= levelRestriction)
			{
				signConfig.genericConfig.PathCarpetaSalida = string.Copy(signConfigOverride.genericConfig.PathCarpetaSalida);
			}
			if (restrictions.pdfConfig >= levelRestriction)
			{
				signConfig.pdfConfig = signConfigOverride.pdfConfig.Clone();
			}
			if (restrictions.timeStampConfig >= levelRestriction)
			{
				signConfig.timeStampConfig = signConfigOverride.timeStampConfig.Clone();
			}
			if (restrictions.cmsTypeConfig >= levelRestriction)
			{
				signConfig._cmstype = signConfigOverride._cmstype;
			}
			if (restrictions.certConfigFlags >= levelRestriction)
			{
				signConfig.certConfig.cancelIfBadPurpose = signConfigOverride.certConfig.cancelIfBadPurpose;
				signConfig.certConfig.cancelIfCertExpired = signConfigOverride.certConfig.cancelIfCertExpired;
				signConfig.certConfig.cancelIfCertRevoked = signConfigOverride.certConfig.cancelIfCertRevoked;
				signConfig.certConfig.cancelIfNoRevocation = signConfigOverride.certConfig.cancelIfNoRevocation;
			}
		}

		/// <summary>
		/// Forwards to notifyCallback with a null error detail and does nothing when no callback is
		/// set.
		/// </summary>
		public void change_status(string path, status st)
		{
			if (notifyCallback != null)
			{
				notifyCallback(path, st, null);
			}
		}

		public void change_status(string path, status st, string errorDetail)
		{
			if (notifyCallback != null)
			{
				notifyCallback(path, st, errorDetail);
			}
		}

		public string signAlgorithm
		{
			get
			{
				// If DigestAlgorithm cannot resolve the stored name, the error is swallowed and
				// the SHA256 fallback below applies.
				if (_signAlgName != null && _signAlgorithm == null)
				{
					try
					{
						_signAlgorithm = DigestAlgorithm.FromName(_signAlgName);
					}
					catch
					{
					}
				}
				if (_signAlgorithm != null)
				{
					return _signAlgorithm.GetName();
				}
				_signAlgorithm = DigestAlgorithm.FromName("SHA256");
				return _signAlgorithm.GetName();
			}
			set
			{
				// Assigning the current name again does nothing. An unknown name falls back to
				// SHA256 and stores "SHA256" as the name.
				if (_signAlgorithm == null || _signAlgorithm.GetName() != value)
				{
					try
					{
						_signAlgorithm = DigestAlgorithm.FromName(value);
						_signAlgName = value;
					}
					catch
					{
						_signAlgorithm = DigestAlgorithm.FromName("SHA256");
						_signAlgName = "SHA256";
					}
				}
			}
		}

		public void Initializate()
		{
			certConfig = new CertConfig();
			pdfConfig = new PdfConfig();
			timeStampConfig = new TimeStampConfig();
			genericConfig = new GenericConfig();
			policyConfig = new PolicyConfig();
			attachSignature = false;
		}

		public SignConfig()
		{
			certConfig = null;
			pdfConfig = null;
			timeStampConfig = null;
			genericConfig = null;
			policyConfig = null;
		}

		public SignConfig(bool doDefaultInitialization)
			: this()
		{
			if (doDefaultInitialization)
			{
				Initializate();
				// SetDefaultValues calls into the sections, so Initializate must run first.
				// timeStampConfig gets no default values.
				SetDefaultValues();
			}
		}

		private void SetDefaultValues()
		{
			cmstype = CMSType.CAdES_BES;
			certConfig.SetDefaultValues();
			signAlgorithm = "SHA256";
			genericConfig.SetDefaultValues();
			pdfConfig.SetDefaultValues();
			policyConfig.SetDefaultValues();
		}

		/// <summary>
		/// Each missing section is created with defaults, and each existing one runs its own Fix.
		/// timeStampConfig is left as it is.
		/// </summary>
		public void Fix()
		{
			if (certConfig == null)
			{
				certConfig = new CertConfig();
				certConfig.SetDefaultValues();
			}
			else
			{
				certConfig.Fix();
			}
			if (genericConfig == null)
			{
				genericConfig = new GenericConfig();
				genericConfig.SetDefaultValues();
			}
			else
			{
				genericConfig.Fix();
			}
			if (policyConfig == null)
			{
				policyConfig = new PolicyConfig();
				policyConfig.SetDefaultValues();
			}
			else
			{
				policyConfig.Fix();
			}
			if (pdfConfig == null)
			{
				pdfConfig = new PdfConfig();
				pdfConfig.SetDefaultValues();
			}
			else
			{
				pdfConfig.Fix();
			}
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public SignConfig Clone()
		{
			// Starts from the parameterless constructor, so a section that is null in the source
			// stays null in the copy.
			SignConfig signConfig = new SignConfig();
			if (certConfig != null)
			{
				signConfig.certConfig = certConfig.Clone();
			}
			signConfig.cmstype = cmstype;
			if (genericConfig != null)
			{
				signConfig.genericConfig = genericConfig.Clone();
			}
			if (policyConfig != null)
			{
				signConfig.policyConfig = policyConfig.Clone();
			}
			// The callback delegate is shared by reference, not copied.
			signConfig.notifyCallback = notifyCallback;
			if (pdfConfig != null)
			{
				signConfig.pdfConfig = pdfConfig.Clone();
			}
			if (timeStampConfig != null)
			{
				signConfig.timeStampConfig = timeStampConfig.Clone();
			}
			signConfig.signatureType = signatureType;
			signConfig.type = type;
			signConfig.usePDFIfAvailable = usePDFIfAvailable;
			signConfig.try_XMLFacturaE = try_XMLFacturaE;
			signConfig.attachSignature = attachSignature;
			signConfig.signAlgorithm = signAlgorithm;
			// LogReg is cloned without a null check, so it must stay set. LogSign is optional.
			signConfig.LogReg = LogReg.Clone();
			if (LogSign != null)
			{
				signConfig.LogSign = LogSign.Clone();
			}
			return signConfig;
		}
	}
}
