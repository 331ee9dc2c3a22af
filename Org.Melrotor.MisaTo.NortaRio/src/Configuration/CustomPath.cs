/*
 * Stores a path as a kind plus a relative part and builds the full path on demand from the
 * executable folder, the current folder, an OS special folder, or a named root looked up in a
 * static key table shared by all instances. The table is built lazily on first use, and
 * ExtendMatrix can add keys to it but never replaces existing ones. setFromCustomString parses
 * text such as "AP:logs/a.txt" into these fields, while CalculateCompressedPath turns a full path
 * back into that "KEY:rest" form when it starts with a table root. EnsurePath creates the missing
 * parent folders of a resolved path and swallows any error.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.IO;

namespace Org.Melrotor.MisaTo.NortaRio.Configuration
{
	[CustomSerializable]
	public class CustomPath
	{
		/// <summary>
		/// Maps short keys ("RE", "DE", "AP", "MD", optionally "SYS", plus any added by
		/// ExtendMatrix) to root folders; stays null until first needed.
		/// </summary>
		private static Dictionary<string, string> matrix_path;

		public enum typePath
		{
			ABSOLUTE = 0,
			RELATIVE_EXE = 1,
			CURRENT_DIR = 2,
			SPECIAL_FOLDER = 3,
			CUSTOM_FOLDER = 4
		};

		[CustomSerializable]
		public String relativePath;

		[CustomSerializable]
		private int _typePath;

		public typePath Type
		{
			get { return (typePath)_typePath; }
			// Any kind other than SPECIAL_FOLDER resets the stored folder to -1, so switching the
			// kind away and back loses the chosen special folder.
			set { if (value != typePath.SPECIAL_FOLDER) _special = -1; _typePath = (int)value; }
		}

		[CustomSerializable]
		private string _keyRef;

		/// <summary>
		/// -1 means no special folder; the SpecialFolder getter casts the raw value without
		/// checking it.
		/// </summary>
		[CustomSerializable]
		private int _special = -1;

		/// <summary>
		/// Resolves _keyRef through the table, building the table first if needed; gives null when
		/// no key is set or the key is not in the table.
		/// </summary>
		public String CustomFolder
		{
			get {
				if (matrix_path == null)
					InitializeMatrix();

				if (_keyRef == null) return null;

				if (!matrix_path.ContainsKey(_keyRef)) return null;

				return matrix_path[_keyRef]; 
			}
			set { 
				if (matrix_path == null)
					InitializeMatrix();

				// The key is replaced only when the new key is in the table, or is null to clear
				// it.
				if (value == null || matrix_path.ContainsKey(value))
					_keyRef = value; 
			}
		}

		public System.Environment.SpecialFolder SpecialFolder
		{
			get { return (Environment.SpecialFolder)_special; }
			set { _special = (int)value; }
		}

		#region Constructores
		/// <summary>
		/// Also used by the implicit conversion from string, so a plain string becomes an absolute
		/// path.
		/// </summary>
		public CustomPath(String path)
		{
			this.relativePath = path;
			this.Type = typePath.ABSOLUTE;
		}
		public CustomPath(String path, typePath type)
		{
			this.relativePath = path;
			this.Type = type;
		}
		public CustomPath(String path, Environment.SpecialFolder st)
		{
			this.relativePath = path;
			this.Type = typePath.SPECIAL_FOLDER;
			this.SpecialFolder = st;
		}
		/// <summary>
		/// Only used by FromCustomString, which fills the fields by parsing right after
		/// construction.
		/// </summary>
		private CustomPath()
		{
			this.Type = typePath.ABSOLUTE;
		}
		#endregion

		/// <summary>
		/// Relative kinds join a base folder and relativePath with one separator, which is left out
		/// when relativePath is empty. For example, RELATIVE_EXE with executable folder C:\App and
		/// "cfg\a.xml" gives C:\App\cfg\a.xml. relativePath must not be null for these kinds
		/// because its Length is read.
		/// </summary>
		public String GetAbsolutePath()
		{
			switch (this.Type)
			{
				case typePath.ABSOLUTE:
					return relativePath;
				case typePath.RELATIVE_EXE:
					return Directory.GetParent(Assembly.GetExecutingAssembly ().Location).FullName
						+ (relativePath.Length==0?String.Empty:Path.DirectorySeparatorChar.ToString ()) 
						+ relativePath;
				case typePath.CURRENT_DIR:
					return Directory.GetCurrentDirectory()
						+ (relativePath.Length == 0 ? String.Empty : Path.DirectorySeparatorChar.ToString())
						+ relativePath;
				case typePath.SPECIAL_FOLDER:
					return Environment.GetFolderPath(SpecialFolder)
						+ (relativePath.Length == 0 ? String.Empty : Path.DirectorySeparatorChar.ToString())
						+ relativePath;
				case typePath.CUSTOM_FOLDER:
					// Reads the table directly when it is built and holds the key, otherwise falls
					// back to CustomFolder. That fallback builds the table but can return null,
					// and the result then begins with the separator.
					return ((this._keyRef != null && matrix_path != null && matrix_path.ContainsKey(_keyRef)) ? matrix_path[_keyRef] : CustomFolder)
						+ (relativePath.Length == 0 ? String.Empty : Path.DirectorySeparatorChar.ToString())
						+ relativePath;
				default:
					return relativePath;
			}
		}

		public static implicit operator CustomPath(String path)
		{
			return new CustomPath(path);
		}

		/// <summary>
		/// ToString relies on this, so printing a CustomPath shows the resolved path rather than
		/// the stored key form.
		/// </summary>
		public static implicit operator string (CustomPath path)
		{ 
			return path.GetAbsolutePath();
		}

		public override string ToString()
		{
			return (string)this;
		}

		public static CustomPath FromCustomString(String configfile)
		{
			CustomPath ret = new CustomPath ();
			ret.setFromCustomString(configfile);
			return ret;
		}

		public void setFromCustomString(String configfile)
		{
			// A limit of two parts keeps later colons in the rest, so "AP:a:b" splits into "AP"
			// and "a:b". Text without a recognised prefix stays relative to the current folder.
			String[] split_configfile = configfile.Split(new char[] { ':' }, 2);
			typePath tipoPath_local=typePath.CURRENT_DIR;
			String textoPath_local=null;
			Environment.SpecialFolder spFolder_local=Environment.SpecialFolder.ApplicationData;

			// A UNC path such as \\server\share, or one from the root such as /home, is taken as
			// absolute before any prefix check.
			if ((configfile.Length > 2 && configfile.Substring(0, 2) == "\\\\") || configfile.StartsWith("/"))
			{
				tipoPath_local = typePath.ABSOLUTE;
			}
			else if (split_configfile.Length == 2 && split_configfile[0].Length > 1)
			{
				switch (split_configfile[0])
				{
					case "ABS":
						tipoPath_local = typePath.ABSOLUTE;
						configfile = split_configfile[1];
						break;
					case "AP":
						tipoPath_local = typePath.SPECIAL_FOLDER;
						spFolder_local = Environment.SpecialFolder.ApplicationData;
						configfile = split_configfile[1];
						break;
					case "MD":
						tipoPath_local = typePath.SPECIAL_FOLDER;
						spFolder_local = Environment.SpecialFolder.Personal;
						configfile = split_configfile[1];
						break;
					case "DE":
						tipoPath_local = typePath.SPECIAL_FOLDER;
						spFolder_local = Environment.SpecialFolder.DesktopDirectory;
						configfile = split_configfile[1];
						break;
					case "SYS":
						tipoPath_local = typePath.CUSTOM_FOLDER;
						textoPath_local = split_configfile[0];
						configfile = split_configfile[1];
						break;
					case "RE":
						tipoPath_local = typePath.RELATIVE_EXE;
						configfile = split_configfile[1];
						break;
					default:
						// An unknown key, or any custom key while the table is still unbuilt,
						// leaves the whole text, prefix included, as a current-folder path.
						if (matrix_path != null && matrix_path.ContainsKey(split_configfile[0]))
						{
							tipoPath_local = typePath.CUSTOM_FOLDER;
							textoPath_local = split_configfile[0];
							configfile = split_configfile[1];
						}
						break;
				}

			} else if (split_configfile.Length == 2 && split_configfile[0].Length == 1)
			{
				tipoPath_local = typePath.ABSOLUTE;
			}

			if (tipoPath_local == typePath.SPECIAL_FOLDER)
			{
				this.relativePath = configfile;
				this.Type = typePath.SPECIAL_FOLDER;
				this.SpecialFolder = spFolder_local;
			}
			else
			{
				if (tipoPath_local == typePath.CUSTOM_FOLDER)
					this._keyRef = textoPath_local;

				// When a parsed object is reused, this assignment clears any special folder it
				// held before.
				this.Type = tipoPath_local;
				this.relativePath = configfile;
			}
		}

		/// <summary>
		/// Only the parent of the path is created, so a file path gets its folder but no folder
		/// named after the file; a path that cannot be resolved is ignored.
		/// </summary>
		public static void EnsurePath(CustomPath path)
		{
			String parent;
			try
			{
				String abpath = path;
				parent = Directory.GetParent(abpath).FullName;
			}
			catch {
				return;
			}

			try
			{
				EnsurePathRecursive(parent);
			}
			catch { }
		}

		/// <summary>
		/// Recurses up to the nearest existing ancestor and creates folders on the way back down.
		/// At a root GetParent returns null, and the caught exception ends the walk.
		/// </summary>
		public static void EnsurePathRecursive(string path)
		{
			try
			{
				String parent = Directory.GetParent(path).FullName;
				try
				{
					if (!Directory.Exists(parent))
						EnsurePathRecursive(parent);
				}
				catch { }

				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
			}
			catch {
				return;
			}
		}
	
		
		/// <summary>
		/// Spaces and dots become underscores and characters not allowed in Windows file names are
		/// dropped, so "a b.c?" gives "a_b_c".
		/// </summary>
		public static string GetAsValidName(string name)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				if (" .".Contains (name[i].ToString()))
					sb.Append('_');
				else if (!"\\/:*?\"<>|".Contains (name[i].ToString()))
					sb.Append(name[i]);
			}
			return sb.ToString();
		}
		/// <summary>
		/// The first table root that equals the value, or is followed in it by a separator, wins,
		/// and dictionary order decides between overlapping roots. With AP = /home/u/.config,
		/// "/home/u/.config/x/y" becomes "AP:x/y", while "/home/u/.configX" does not match.
		/// </summary>
		public static String CalculateCompressedPath(String value)
		{
			if (value == null) return null;
			if (matrix_path == null) InitializeMatrix();

			String sustituto = null;
			String resto = null;

			foreach(KeyValuePair< String,String> pair in matrix_path)
			{
				if (pair.Value.Length > value.Length) continue;

				if (value.IndexOf(pair.Value) == 0)
				{
					if (pair.Value.Length == value.Length)
					{
						sustituto = pair.Key;
						resto = String.Empty;
						break;
					} else if (value[pair.Value.Length] == Path.DirectorySeparatorChar)
					{
						sustituto = pair.Key;
						// A value that ends right after the root's separator gives an empty rest,
						// as in "AP:".
						if (pair.Value.Length == value.Length - 1)
							resto = String.Empty;
						else
							resto = value.Substring(pair.Value.Length+1);
						break;
					}
				}
			}

			if (sustituto != null)
				return sustituto + ":" + resto;
			else
				return value;
		}

		/// <summary>
		/// Assigns a fresh table and fills it from the executable folder and OS folders, replacing
		/// any table set earlier, including keys added by ExtendMatrix.
		/// </summary>
		private static void InitializeMatrix()
		{
			matrix_path = new Dictionary <String,String>();
			lock (matrix_path)
			{
				if (matrix_path.Count > 0) return;
				matrix_path.Add("RE", Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName);
				matrix_path.Add("DE", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
				matrix_path.Add("AP", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
				matrix_path.Add("MD", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
				// SYS is the parent of the system folder, not the system folder itself. Mono on Linux has
				// no system folder: SYS is then left out and SYS: paths start at the root.
				string sys = Environment.GetFolderPath(Environment.SpecialFolder.System);
				if (sys.Length > 0)
					matrix_path.Add("SYS", Path.GetDirectoryName(sys));
			}
		}

		/// <summary>
		/// Keys already present are kept, so the built-in roots cannot be redefined; a null
		/// argument does nothing.
		/// </summary>
		public static void ExtendMatrix(Dictionary<String, String> matrix_extension)
		{
			if (matrix_extension == null)
				return;
			if (matrix_path == null)
				InitializeMatrix();

			lock (matrix_path)
			{
				foreach (var item in matrix_extension)
				{
					if (!matrix_path.ContainsKey(item.Key))
					{
						matrix_path.Add(item.Key, item.Value);
					}
				}
			}
		}

	}
}
