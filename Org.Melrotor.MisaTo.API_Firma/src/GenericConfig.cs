/*
 * Holds the output settings of a signing run: output mode, output folder and log file paths, and
 * two flags. Each path is stored in a serialized string field in compressed form and expanded
 * through a cached CustomPath when read. Clone and Fix go through the properties, so every copy or
 * repair turns the absolute path back into compressed form. SetDefaultValues fills every setting,
 * while Fix only fills in the output mode and, when the folder path reads as null, both paths.
 */
using System;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.API_Firma
{
	[CustomSerializable]
	public class GenericConfig : ICloneable
	{
		[CustomSerializable]
		public ModoDeSalida modoDeSalida;

		/// <summary>
		/// Compressed form of the output folder. exprSalida is its parsed cache and is not
		/// serialized.
		/// </summary>
		[CustomSerializable]
		private string pathCarpetaSalida;

		private CustomPath exprSalida;

		[CustomSerializable]
		public bool useXsig_FacturaE;

		[CustomSerializable]
		public bool enableLogFirma;

		[CustomSerializable]
		private string pathRegistroSalida;

		private CustomPath exprRegistroSalida;

		[CustomSerializable]
		public string xsVersion;

		private const string defaultPathCarpetaSalida = "MD:MisaTo";

		private const string defaultPathRegistroSalida = "MD:MisaTo.csv";

		/// <summary>
		/// An empty stored value falls back to the default "MD:MisaTo" expression. The parsed
		/// CustomPath is cached and refreshed from the stored string on each read, so the getter
		/// always returns an absolute path.
		/// </summary>
		public string PathCarpetaSalida
		{
			get
			{
				if (NortaRio.Utils.isEmpty(pathCarpetaSalida))
				{
					// The default expression replaces the cache here, but the stored field stays
					// empty.
					exprSalida = CustomPath.FromCustomString(defaultPathCarpetaSalida);
				}
				else if (exprSalida == null)
				{
					exprSalida = CustomPath.FromCustomString(pathCarpetaSalida);
				}
				else
				{
					// Reuses the cached object and reparses the stored string, so a value set
					// since the last read takes effect.
					exprSalida.setFromCustomString(pathCarpetaSalida);
				}
				return exprSalida.GetAbsolutePath();
			}
			set
			{
				// An empty value becomes the default expression, cast to string, before
				// compression.
				string r = value;
				if (NortaRio.Utils.isEmpty(r))
				{
					r = (string)CustomPath.FromCustomString(defaultPathCarpetaSalida);
				}
				pathCarpetaSalida = CustomPath.CalculateCompressedPath(r);
			}
		}

		/// <summary>
		/// Same caching rules as PathCarpetaSalida, with "MD:MisaTo.csv" as the default.
		/// </summary>
		public string PathRegistroSalida
		{
			get
			{
				if (NortaRio.Utils.isEmpty(pathRegistroSalida))
				{
					exprRegistroSalida = CustomPath.FromCustomString(defaultPathRegistroSalida);
				}
				else if (exprRegistroSalida == null)
				{
					exprRegistroSalida = CustomPath.FromCustomString(pathRegistroSalida);
				}
				else
				{
					exprRegistroSalida.setFromCustomString(pathRegistroSalida);
				}
				return exprRegistroSalida.GetAbsolutePath();
			}
			set
			{
				if (NortaRio.Utils.isEmpty(value))
				{
					pathRegistroSalida = CustomPath.CalculateCompressedPath(defaultPathRegistroSalida);
				}
				else
				{
					pathRegistroSalida = CustomPath.CalculateCompressedPath(value);
				}
			}
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public GenericConfig Clone()
		{
			return Clone(false);
		}

		public GenericConfig Clone(bool recursive)
		{
			// Paths are copied through the properties: the getter gives the absolute path and the
			// setter compresses it again. modoDeSalida must be non-null here, as the constructor
			// and Fix ensure.
			return new GenericConfig
			{
				enableLogFirma = enableLogFirma,
				modoDeSalida = modoDeSalida.Clone(),
				PathCarpetaSalida = PathCarpetaSalida,
				PathRegistroSalida = PathRegistroSalida,
				useXsig_FacturaE = useXsig_FacturaE,
				xsVersion = xsVersion
			};
		}

		public GenericConfig()
		{
			// Leaves paths empty and logging off, unlike SetDefaultValues. The path getters still
			// fall back to the defaults.
			modoDeSalida = new ModoDeSalida();
			useXsig_FacturaE = true;
		}

		internal void SetDefaultValues()
		{
			modoDeSalida = new ModoDeSalida(doDefaultInitialization: true);
			useXsig_FacturaE = true;
			PathCarpetaSalida = (string)CustomPath.FromCustomString(defaultPathCarpetaSalida);
			PathRegistroSalida = (string)CustomPath.FromCustomString(defaultPathRegistroSalida);
			enableLogFirma = true;
		}

		/// <summary>
		/// Creates a default output mode if it is missing. It refills both paths only when the
		/// folder path reads as null.
		/// </summary>
		internal void Fix()
		{
			if (modoDeSalida == null)
			{
				modoDeSalida = new ModoDeSalida(doDefaultInitialization: true);
			}
			if (PathCarpetaSalida == null)
			{
				if (PathCarpetaSalida == null)
				{
					PathCarpetaSalida = (string)CustomPath.FromCustomString(defaultPathCarpetaSalida);
				}
				if (PathRegistroSalida == null)
				{
					PathRegistroSalida = (string)CustomPath.FromCustomString(defaultPathRegistroSalida);
				}
			}
		}
	}
}
