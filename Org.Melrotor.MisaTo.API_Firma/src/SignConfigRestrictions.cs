/*
 * Pairs an override SignConfig with one RestrictionType per restrictable setting.
 * SignConfig.SetupRestrictions copies an override setting when its level reaches the requested
 * one. Clone copies the levels and clones the override, which therefore must be non-null.
 */
using System;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.API_Firma
{
	[CustomSerializable]
	public class SignConfigRestrictions : ICloneable
	{
		[CustomSerializable]
		public SignConfig signConfigOverride;

		[CustomSerializable]
		public RestrictionType modoDeSalida;

		[CustomSerializable]
		public RestrictionType pathCarpetaSalida;

		[CustomSerializable]
		public RestrictionType pdfConfig;

		[CustomSerializable]
		public RestrictionType timeStampConfig;

		[CustomSerializable]
		public RestrictionType cmsTypeConfig;

		[CustomSerializable]
		public RestrictionType certConfigFlags;

		object ICloneable.Clone()
		{
			return Clone();
		}

		public SignConfigRestrictions Clone()
		{
			return new SignConfigRestrictions
			{
				modoDeSalida = modoDeSalida,
				pathCarpetaSalida = pathCarpetaSalida,
				pdfConfig = pdfConfig,
				timeStampConfig = timeStampConfig,
				cmsTypeConfig = cmsTypeConfig,
				certConfigFlags = certConfigFlags,
				signConfigOverride = signConfigOverride.Clone()
			};
		}
	}
}
