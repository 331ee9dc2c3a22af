/*
 * Describes one timestamp authority server: name, URL, credentials, policy id, digest algorithm
 * and request flags. Each instance gets an id from a static counter, and equality checks that id
 * first. Server lists are stored as base64-encoded XML through MySerialize and MyDeSerialize.
 * ObtainDictionaryTSA turns such a string into a dictionary keyed by name. The static
 * ListaServidores holds such a dictionary, and TsaActive picks the selected server from it and
 * caches it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;

namespace Org.Melrotor.MisaTo.API_Firma
{
	[Serializable]
	public class TSAServerData : ICloneable
	{
		[CustomSerializable]
		private string _signAlgName;

		private DigestAlgorithm _signAlgorithm;

		/// <summary>
		/// Next id to hand out. Generated ids start at 1, and the int constructor treats 0 as a
		/// request for a new one.
		/// </summary>
		private static int counter = 1;
		public int id_tsa;
		private string nombre_desc;
		private string url_tsa;
		private string user_tsa;
		private string pass_tsa;
		private string policyid_tsa;
		private bool preemptive;
		private bool includeNonce;
		private bool needs_auth;
		private bool is_system_tsa;
		private bool is_selected_tsa;

		/// <summary>
		/// Static, so one server dictionary is shared across the process.
		/// </summary>
		private static Dictionary<string, TSAServerData> _listaServidores = null;

		/// <summary>
		/// Cached selected server, filled on demand by TsaActive.
		/// </summary>
		private static TSAServerData _tsaActive = null;

		public TSAServerData()
		{
			id_tsa = counter++;
		}

		/// <summary>
		/// Zero draws a new id from the counter. Any other value is kept as it is, so two instances
		/// can share an id.
		/// </summary>
		public TSAServerData(int valor_id)
		{
			if (valor_id == 0)
			{
				id_tsa = counter++;
				return;
			}
			id_tsa = valor_id;
		}

		public string signAlgorithm
		{
			get
			{
				// Falls back to SHA1 when no name is stored or the stored name cannot be resolved.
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
				_signAlgorithm = DigestAlgorithm.FromName("SHA1");
				return _signAlgorithm.GetName();
			}
			set
			{
				// An unresolvable value falls back to SHA1. Only _signAlgorithm changes here, and
				// _signAlgName keeps its earlier value.
				if (_signAlgorithm == null || _signAlgorithm.GetName() != value)
				{
					try
					{
						_signAlgorithm = DigestAlgorithm.FromName(value);
					}
					catch
					{
						_signAlgorithm = DigestAlgorithm.FromName("SHA1");
					}
				}
			}
		}

		public TSAServerData(string nom, string uri, string user, string pass, bool isAuth, bool isSyst, bool setSelected, string policyid, string signAlg, bool preemptive, bool includeNonce)
		{
			nombre_desc = nom;
			url_tsa = uri;
			user_tsa = user;
			pass_tsa = pass;
			policyid_tsa = policyid;
			// Goes through the property, so an unknown algorithm name becomes SHA1.
			signAlgorithm = signAlg;
			is_system_tsa = isSyst;
			needs_auth = isAuth;
			is_selected_tsa = setSelected;
			id_tsa = counter++;
			this.preemptive = preemptive;
			this.includeNonce = includeNonce;
		}

		public string Nombre
		{
			get
			{
				return nombre_desc;
			}
			set
			{
				nombre_desc = value;
			}
		}

		public string Url
		{
			get
			{
				return url_tsa;
			}
			set
			{
				url_tsa = value;
			}
		}

		public string Usuario
		{
			get
			{
				return user_tsa;
			}
			set
			{
				user_tsa = value;
			}
		}

		public string Password
		{
			get
			{
				return pass_tsa;
			}
			set
			{
				pass_tsa = value;
			}
		}

		public string PolicyId
		{
			get
			{
				return policyid_tsa;
			}
			set
			{
				policyid_tsa = value;
			}
		}

		public bool Preemptive
		{
			get
			{
				return preemptive;
			}
			set
			{
				preemptive = value;
			}
		}

		public bool IncludeNonce
		{
			get
			{
				return includeNonce;
			}
			set
			{
				includeNonce = value;
			}
		}

		public bool Autenticado
		{
			get
			{
				return needs_auth;
			}
			set
			{
				needs_auth = value;
			}
		}

		public bool DeSistema
		{
			get
			{
				return is_system_tsa;
			}
			set
			{
				is_system_tsa = value;
			}
		}

		public bool ElElegido
		{
			get
			{
				return is_selected_tsa;
			}
			set
			{
				is_selected_tsa = value;
			}
		}

		public override int GetHashCode()
		{
			return id_tsa;
		}

		/// <summary>
		/// The same id means equal, whatever the other fields hold. Otherwise all ten compared
		/// properties must match, and signAlgorithm is not compared. A null or non-TSAServerData
		/// argument makes the cast or member access throw, which is caught and returned as false.
		/// </summary>
		public override bool Equals(object obj)
		{
			try
			{
				TSAServerData tSAServerData = (TSAServerData)obj;
				if (id_tsa == tSAServerData.id_tsa)
				{
					return true;
				}
				if (Autenticado != tSAServerData.Autenticado || DeSistema != tSAServerData.DeSistema || ElElegido != tSAServerData.ElElegido || Nombre != tSAServerData.Nombre || Password != tSAServerData.Password || PolicyId != tSAServerData.PolicyId || Url != tSAServerData.Url || Usuario != tSAServerData.Usuario || Preemptive != tSAServerData.Preemptive || IncludeNonce != tSAServerData.IncludeNonce)
				{
					return false;
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public TSAServerData Clone()
		{
			// The constructor draws a new id from the counter, then the initializer restores the
			// source id. The copy therefore equals the original, while the counter still advances
			// by one.
			return new TSAServerData(Nombre, Url, Usuario, Password, Autenticado, DeSistema, ElElegido, PolicyId, signAlgorithm, Preemptive, IncludeNonce)
			{
				id_tsa = id_tsa
			};
		}

		/// <summary>
		/// Any serialization failure returns an empty string instead of throwing.
		/// </summary>
		public static string MySerialize(List<TSAServerData> servers)
		{
			try
			{
				MemoryStream memoryStream = new MemoryStream();
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<TSAServerData>));
				xmlSerializer.Serialize(memoryStream, servers);
				return Convert.ToBase64String(memoryStream.ToArray());
			}
			catch (Exception)
			{
				return "";
			}
		}

		public static List<TSAServerData> MyDeSerialize(string valor)
		{
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<TSAServerData>));
				// DTD processing is prohibited and no resolver is set, so the reader resolves no
				// external entities.
				XmlReaderSettings settings = new XmlReaderSettings
				{
					DtdProcessing = DtdProcessing.Prohibit,
					XmlResolver = null
				};
				using (XmlReader reader = XmlReader.Create(new MemoryStream(Convert.FromBase64String(valor)), settings))
				{
					return (List<TSAServerData>)xmlSerializer.Deserialize(reader);
				}
			}
			catch (Exception)
			{
				// Invalid base64 or XML returns an empty list.
				return new List<TSAServerData>();
			}
		}

		public static Dictionary<string, TSAServerData> ListaServidores
		{
			get
			{
				if (_listaServidores == null)
				{
					return null;
				}
				return _listaServidores;
			}
			set
			{
				_listaServidores = value;
			}
		}

		public static Dictionary<string, TSAServerData> ObtainDictionaryTSA(string valorServidores)
		{
			Dictionary<string, TSAServerData> dictionary = new Dictionary<string, TSAServerData>();
			try
			{
				if (!NortaRio.Utils.isEmpty(valorServidores))
				{
					foreach (TSAServerData item in MyDeSerialize(valorServidores))
					{
						// Add throws on a repeated or null name, and the catch then returns the
						// entries added so far. For example, names A, B, A give a dictionary
						// holding A and B.
						dictionary.Add(item.Nombre, item);
					}
				}
			}
			catch (Exception)
			{
			}
			return dictionary;
		}

		public static TSAServerData TsaActive
		{
			get
			{
				// Only a non-null result is cached, so while no server is selected every read
				// scans ListaServidores again.
				if (_tsaActive != null)
				{
					return _tsaActive;
				}
				_tsaActive = getStablishedTSA();
				return _tsaActive;
			}
			set
			{
				_tsaActive = value;
			}
		}

		/// <summary>
		/// Returns the first entry, in dictionary enumeration order, that is marked selected and
		/// has a non-empty URL. Returns null when there is no list or no entry matches.
		/// </summary>
		public static TSAServerData getStablishedTSA()
		{
			TSAServerData tSAServerData = null;
			if (ListaServidores == null)
			{
				return tSAServerData;
			}
			foreach (KeyValuePair<string, TSAServerData> listaServidore in ListaServidores)
			{
				if (listaServidore.Value.ElElegido && !NortaRio.Utils.isEmpty(listaServidore.Value.Url))
				{
					tSAServerData = listaServidore.Value;
					break;
				}
			}
			return tSAServerData;
		}
	}
}
