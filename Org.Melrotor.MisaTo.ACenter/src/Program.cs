/*
 * Starts the desktop application and wires its plugins before running the main form. Main parses
 * the arguments and opens the global XML settings, or rebuilds them with an optional settings
 * upgrade and older-format import. It then loads plugins from the basedll and extensiondll folders
 * and from registry-listed paths, and hands each plugin helpers through setProperty. Static fields
 * carry state between these steps, so settings.gconfig exists only after setupConfigXML or
 * migrateConfigXML, and plugins must be filled before code indexes it. RequestUpdate is a
 * two-button dialog that reports which button closed it.
 */
namespace Org.Melrotor.MisaTo.ACenter {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Text.RegularExpressions;
	using System.Xml;
	using System.Configuration;
	using Org.Melrotor.MisaTo.NortaRio.Configuration;
	using Org.Melrotor.MisaTo.PKCS11_proxy;
	using Org.Melrotor.MisaTo.PluginBase;
	using Org.Melrotor.MisaTo.PluginBase.Delegates;
	using Org.Melrotor.MisaTo.NortaRio;
	using System.Globalization;
	using Org.BouncyCastle.Cms;
	using Org.BouncyCastle.X509;
	using Org.BouncyCastle.X509.Store;
  
  	/// <summary>
  	/// Holds all startup state in static fields shared by Main and its helpers; nothing here is
  	/// per-instance.
  	/// </summary>
  	static class Program {

	  // GLOBAL CONFIG PATH
	  public static CustomPath GlobalConfigPath = null;
	  
	  /// <summary>
	  /// Returns the two fixed folders beside the entry assembly, basedll first and then
	  /// extensiondll; Main loads plugins from these before the registry paths.
	  /// </summary>
	  private static List<string> getProgramDirs(){
	  	List<string> retorno = new List<string>();
	  	
	  	Assembly target = Assembly.GetEntryAssembly();			
		retorno.Add(System.IO.Path.GetDirectoryName(target.Location)+"\\basedll");
		retorno.Add(System.IO.Path.GetDirectoryName(target.Location)+"\\extensiondll");
		
		return retorno;
	  }
	  
	  /// <summary>
	  /// Indexing [0] throws when the assembly has no GuidAttribute, and because misato_code is
	  /// initialized from this, that would fail the type initializer.
	  /// </summary>
	  private static string getAssemblyGuid() {
	  	return ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false)[0]).Value;
	  }
	  
	  public static string misato_code = getAssemblyGuid();
	  public static MainSuite suite = null;
	  /// <summary>
	  /// Set true only when a type-8 plugin returns at least one news entry; once true, later
	  /// plugins are not checked for a theme, and if it is still false after loading, a stored
	  /// themeCode is cleared.
	  /// </summary>
	  public static bool themeActive = false;
	  public static Image themeImage = null;
	  public static string themeUrl = null;
	  /// <summary>
	  /// Keyed by product code and filled only by type-16 plugins with a non-empty code; a second
	  /// plugin with the same code makes Add throw, and the loop's catch skips that plugin's
	  /// remaining steps.
	  /// </summary>
	  public static Dictionary<string, PluginConnect.PluginInfo> upgrade_plugins = new Dictionary<string, PluginConnect.PluginInfo>();
	  public static DatosNoticias pluginThemeDefNews = null;

	  /// <summary>
	  /// True only when the global config was missing and callUpgrade was set; the plugin loop then
	  /// calls each plugin's upgradeConfig callback.
	  /// </summary>
	  private static bool onUpgrade = false;
		  
	  /// <summary>
	  /// Loads the theme's global settings read-only from the given path and installs them on
	  /// GlobalConfig. Theme restrictions are applied and the theme code saved only on a freshly
	  /// created config or when the stored code differs from the plugin's; otherwise archive
	  /// restrictions apply. Any exception returns false, and Main then discards the theme config
	  /// path.
	  /// </summary>
	  private static bool trySetupConfigGlobalTheme(string configGlobalThemePath, string idThemeProduct) {
		  	try {
		  		
		  		ThemeSettings t = new ThemeSettings();
				CustomXmlSettingsProvider.SetConfigutarionAssemblies(t, new List<Assembly>(){Assembly.GetExecutingAssembly()});
				CustomXmlSettingsProvider.SetConfigutarionPath(t, configGlobalThemePath);
				CustomXmlSettingsProvider.SetReadOnly(t, true);
				
				GlobalConfig.themeSettings = t;
				
				if(Program.initiateConfig || Program.settings.gconfig.themeCode != idThemeProduct) {
					GlobalConfig.SetupRestrictions(settings.gconfig, RestrictionType.THEME_RESTRICTION);
					settings.gconfig.themeCode=idThemeProduct;
					settings.Save();
				}else{
					GlobalConfig.SetupRestrictions(settings.gconfig, RestrictionType.ARCHIVE_RESTRICTION);	
				}

				return true;
				
		  	}catch{}
		  	return false;
		  }
	  
	  // Funcion para crear o cargar la configuracion XML
	  public static Settings settings =  Settings.Default;
	  
	  /// <summary>
	  /// True when this run created the global config, either because gconfig was null or through
	  /// migrateConfigXML; trySetupConfigGlobalTheme then reapplies theme restrictions.
	  /// </summary>
	  internal static bool initiateConfig = false;
	  
	  /// <summary>
	  /// Returns false only when global.xml is absent or the check throws, which sends Main to
	  /// migrateConfigXML. When the file exists but holds no gconfig, a default instance is stored
	  /// and saved at once.
	  /// </summary>
	  public static bool setupConfigXML() {
		  
		  // Assigned before the existence check, so migrateConfigXML uses the same path when this
		  // method returns false.
		  GlobalConfigPath = CustomPath.FromCustomString(ConfigUtils.configPath + "\\global.xml");		  
		  
		  bool openFailed = false;
		  try {
		  	if(!File.Exists(GlobalConfigPath)){
		  		openFailed = true;
		   	}
		  }catch{
		  	openFailed = true;
		  }
		  
		  if(openFailed)
			  return false;
		
		  // Binds the settings object to global.xml before gconfig is read below.
		  CustomXmlSettingsProvider.SetConfigutarionAssemblies(settings, new List<Assembly>(){Assembly.GetExecutingAssembly()});
		  CustomXmlSettingsProvider.SetConfigutarionPath(settings, GlobalConfigPath);
		
		  if(settings.gconfig == null) {
			  settings.gconfig = GlobalConfig.getDefaultInstance();
			  initiateConfig = true;
		  }
		  if(initiateConfig) {
			  settings.Save();
		  }
		  
		  return true;
	  }
	  
	  /// <summary>
	  /// Builds the global config from defaults plus whatever MigrateConfig.migrate carries over,
	  /// saves it and marks it as freshly created.
	  /// </summary>
	  public static void migrateConfigXML() {
		  CustomPath.EnsurePath(GlobalConfigPath);
		  CustomXmlSettingsProvider.SetConfigutarionAssemblies(settings, new List<Assembly>(){Assembly.GetExecutingAssembly()});
		  CustomXmlSettingsProvider.SetConfigutarionPath(settings, GlobalConfigPath);
		  settings.gconfig = GlobalConfig.getDefaultInstance();
		  
		  MigrateConfig.migrate(settings.gconfig);
		  
		  settings.Save();
		  
		  initiateConfig = true;
	  }
	  
	  /// <summary>
	  /// Filled by LoadExtraStores; the same instance is passed to both the sign and verify
	  /// plugins.
	  /// </summary>
	  private static GlobalCertStores globalStores = new GlobalCertStores();
	  
	  // Funcion para cargar los almacenes extras
	  private static void LoadExtraStores() {
	  	// Each file in Certs\Extra beside the executable is read twice: first as a single
	  	// certificate, then as CMS signed data whose embedded certificates are all added. A
	  	// failure in one read skips only that read for that file, and a missing folder ends in the
	  	// outer catch.
	  	Assembly target = Assembly.GetEntryAssembly();
		DirectoryInfo dircerts = null;
		try {
			dircerts = new DirectoryInfo(System.IO.Path.GetDirectoryName(target.Location)+"\\Certs\\Extra");
			if(dircerts != null) {
				X509CertificateParser cp = new X509CertificateParser();
				// Vamos certificado a certificado
				foreach(FileInfo current in dircerts.GetFiles()){
					string filePath = current.FullName;
					FileStream fs = null;
					try {
						fs = new FileStream(filePath,FileMode.Open, FileAccess.Read);
						X509Certificate cert = cp.ReadCertificate(fs);
						globalStores.extra.Add(cert);
						fs.Close();
					}catch{NortaRio.Utils.tryClose(fs);}
					
					// Intentamos añadirlo de la siguiente manera por si es una cadena
					try {
						fs = new FileStream(filePath,FileMode.Open, FileAccess.Read);
						CmsSignedData data = new CmsSignedData(fs);
						// GetMatches(null) returns every certificate held in the signed data's
						// collection store.
						foreach(X509Certificate cert in data.GetCertificates("COLLECTION").GetMatches(null)) {
							globalStores.extra.Add(cert);
						}
						
						fs = new FileStream(filePath,FileMode.Open, FileAccess.Read);
						X509Certificate toAdd = cp.ReadCertificate(fs);
						globalStores.extra.Add(toAdd);
						
						fs.Close();
					}catch{NortaRio.Utils.tryClose(fs);}
				}
			}
		}catch{
		}
		
	  	CustomPath.FromCustomString("RE:.").ToString();
		
		// Only the sign and verify plugins receive the stores, and only when they were loaded.
		if(Program.plugins.ContainsKey("sign"))
			Program.plugins["sign"].plugin.setProperty("setGlobalStores", globalStores);
			
		if(Program.plugins.ContainsKey("verify"))
			Program.plugins["verify"].plugin.setProperty("setGlobalStores", globalStores);
	  }
	  
	  // PKCS[11] Control de los modulos
	  public static PKCS11Control pkcs11Control = new PKCS11Control();
	  // Plugins
	  public static Dictionary<string, PluginConnect.PluginInfo> plugins = null;
	  
	  // Indica donde esta la configuracion del plugin de firma si existe un tema personalizado
	  public static string configSignThemePath = null;
	  /// <summary>
	  /// Product code reported by the theme plugin, or null; it is stored as themeCode and later
	  /// passed to the sign plugin.
	  /// </summary>
	  public static string idThemeProduct = null;
	  
	  // Funcion para propagar la informacion global con los plugins
	  public static void SetupGlobalInfo() {
		  
		  // Resolves the RE:. custom path once and passes it, with the current language, to the
		  // sign and verify plugins; Main calls this after plugins are loaded and suite.setup has
		  // run.
		  string mainPath = CustomPath.FromCustomString("RE:.").ToString();
		  
		  if(Program.plugins.ContainsKey("sign")){
			Program.plugins["sign"].plugin.setProperty("setLang", Lang.getLang());
			Program.plugins["sign"].plugin.setProperty("setMainPath", mainPath);
		  }
		  if(Program.plugins.ContainsKey("verify")){
			Program.plugins["verify"].plugin.setProperty("setLang", Lang.getLang());
		    Program.plugins["verify"].plugin.setProperty("setMainPath", mainPath);
		  }
	  }
	  /// <summary>
	  /// Collects the Path value of every subkey under the plugins key in both the native and
	  /// Wow6432Node registry views. Empty values are skipped and duplicates kept, and on any
	  /// registry error the paths gathered so far are returned.
	  /// </summary>
	  private static List<string> getPluginPaths() {
	  	List<string> devolver = new List<string>();
	  	
		try {
			List<Microsoft.Win32.RegistryKey> locats = new List<Microsoft.Win32.RegistryKey>();
			Microsoft.Win32.RegistryKey ploc = Registry.getRegistryPath("HKLM\\SOFTWARE\\Melrotor Systems\\MisaTo\\Plugins");
			if(ploc != null)
				locats.Add(ploc);
			ploc = Registry.getRegistryPath("HKLM\\SOFTWARE\\Wow6432Node\\Melrotor Systems\\MisaTo\\Plugins");
			if(ploc != null)
				locats.Add(ploc);
			
			foreach(Microsoft.Win32.RegistryKey plocats in locats) {
				foreach(string subitem in plocats.GetSubKeyNames()) {
					string filePath = (string)plocats.OpenSubKey(subitem).GetValue("Path", null);
					if(!Utils.isEmpty(filePath))
						devolver.Add(filePath);
				}
			}
		}catch{}
		
	  	return devolver;
	  }
	  
	  /// <summary>
	  /// Startup order matters here: settings come first, plugins are loaded before the theme,
	  /// old-settings and PKCS#11 wiring, and suite.initialize precedes suite.setup and
	  /// Application.Run. A silent argument stops the run after settings are saved, with exit code
	  /// 1.
	  /// </summary>
	  [STAThread]
	  static void Main(string[] argv) {
	  	/* @readme
	  	 * Parámetros de la aplicación:
	  	 * lang: XX (Donde XX es un código de idioma estandard ej.: es, en, de, bg, zh, etc.)
	  	 * 
	  	 * */
	  	 
	  	bool silent = false;
	  	string lang = null;
		
		for(int i=0; i < argv.Length; i++){
			// Any two-letter argument is taken as a language code as-is, and longer arguments
			// starting with en, es or auto map to those values, so "english" gives "en". When
			// several arguments match, the last one wins.
			if(Regex.Match(argv[i], "^[a-z][a-z]$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.ECMAScript).Success){
				lang = argv[i];
			}else if(argv[i].ToLower().StartsWith("en")) {
				lang = "en";
			}else if(argv[i].ToLower().StartsWith("es")) {
				lang = "es";
			}else if(argv[i].ToLower().StartsWith("auto")) {
				lang = "auto";
			}else if(argv[i].ToLower().Equals("silent", StringComparison.InvariantCultureIgnoreCase)) {
				silent = true;
			}
		}
		
		try {
			// When global.xml is missing, the old per-user settings may be upgraded once, guarded
			// by callUpgrade, which is then cleared. An empty RunVersion after Upgrade triggers
			// the older-format import into oldValues. A new global config is built in either case.
			if(!setupConfigXML()) {
			  if(Properties.Settings.Default.callUpgrade) {
				onUpgrade = true;
				try {
					Properties.Settings.Default.Upgrade();
					if(NortaRio.Utils.isEmpty(Properties.Settings.Default.RunVersion)) {
						Properties.Settings.Default.RunVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
						// Seguimos intentando con una version anterior usando .SIGN :-(
						tryMigrageV1();
					} else {
						Properties.Settings.Default.RunVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
					}
				}catch{}
				Properties.Settings.Default.callUpgrade = false;
			  }
			
			  migrateConfigXML();
			}
		} catch{}
		
		// Seteamos la version del programa y por ende de progaram
		string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
		settings.gconfig.lastAppVersionRunning = version;
		
		
		// Gathers every change below so that one final Save covers them.
		bool save_settings = false;
		
		// En caso de un cambio de lenguaje lo seteamos
		if(lang != null) {
			settings.gconfig.language = lang;
			save_settings = true;
		}

		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);

		PluginConnect.setupLog(new PluginConnect.LogGateway(LogReg.Log));
		suite = new MainSuite();

		// Cargamos los plugins a continuación.
		Loader.LoadPlugins(getProgramDirs(), (Control)suite);
		Loader.LoadPlugins(getPluginPaths(), (Control)suite, true);
	
		
		plugins = null;
		
		try {
		
		plugins = Loader.getPluginsInfo();
		
		// Each plugin is configured inside its own try, so a failure skips only that plugin's
		// remaining steps.
		foreach(KeyValuePair<string,PluginConnect.PluginInfo> current in plugins){
			try {
				Org.Melrotor.MisaTo.PluginBase.PluginConnect plugin = current.Value.plugin;
				
				// Seteamos los helpers en los plugins
				plugin.setProperty("updateLabel", new Proc<string, string>(suite.refreshLabel));
				plugin.setProperty("setVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
				plugin.setProperty("setGlobalConfigPath", ConfigUtils.configPath.ToString());
				
				if(onUpgrade) {
					Proc do_upgrade = (Proc)plugin.getProperty("upgradeConfig");
					if(do_upgrade != null) {
						do_upgrade();
					}
				}
				
				// Comprobamos si es un PST para mirar los temas
				if(!themeActive && (plugin.type & 8) == 8) {
					try {
					PluginBase.Delegates.Func<Image> getImage = (PluginBase.Delegates.Func<Image>)plugin.getProperty("getImage");
					PluginBase.Delegates.Func<string> getUrl = (PluginBase.Delegates.Func<string>)plugin.getProperty("getUrl");
					
					PluginBase.Delegates.Func<string> getNewsTitle = (PluginBase.Delegates.Func<string>)plugin.getProperty("getNewsTitle");
					PluginBase.Delegates.Func<List<Dictionary<string,string>>> getNews = (PluginBase.Delegates.Func<List<Dictionary<string,string>>>)plugin.getProperty("getNews");
					
					configSignThemePath = (string)plugin.getProperty("getConfigSign");
					// Maps the key PT to the sign config's folder, e.g. a config at C:\T\sign.xml
					// gives PT = C:\T; with no sign config the map passed is empty.
					var varmaps = new Dictionary<string,string>();
					if(configSignThemePath != null)
						varmaps.Add("PT", Path.GetDirectoryName(configSignThemePath));
					CustomPath.ExtendMatrix(varmaps);
					
					string configGlobalThemePath = (string)plugin.getProperty("getConfigGlobal");
					
					var getThemeCode = (PluginBase.Delegates.Func<string>)plugin.getProperty("getProductCode");
					idThemeProduct = getThemeCode != null ? getThemeCode() : null;
					
					// A missing or failing global theme config leaves configGlobalThemePath null,
					// but the theme can still become active through its news.
					if(configGlobalThemePath == null  || !trySetupConfigGlobalTheme(configGlobalThemePath, idThemeProduct))
						configGlobalThemePath = null;
					
					if (getImage != null) themeImage = getImage(); 
					if (getUrl   != null) themeUrl   = getUrl();
					// Noticias
					string tituloNoticias=null;
					if(getNewsTitle!=null) tituloNoticias=getNewsTitle();
					List<Dictionary<string,string>> noticias=null;
					
					noticias=getNews();
					
					// The theme counts as active only with at least one news entry; its title may
					// still be null.
					if(noticias.Count>0){
						pluginThemeDefNews = new DatosNoticias();
						pluginThemeDefNews.Datos=noticias;
						pluginThemeDefNews.Titulo=tituloNoticias;
						themeActive = true;
					}
					}catch{}
				}
				
				// Comprobamos si es un componente de actualizacion
				if((plugin.type & 16) == 16) {
					// The uninstall code falls back to the product code, e.g. a plugin with
					// product code P and no getUninstallCode stores P under uninstallCode in its
					// data.
					PluginBase.Delegates.Func<string> funcProductCode = (PluginBase.Delegates.Func<string>)plugin.getProperty("getProductCode");
					string productCode = null, uninstallCode = null;
					
					if(funcProductCode!=null)
						productCode = funcProductCode();
					
					PluginBase.Delegates.Func<string> funcUninstallCode = (PluginBase.Delegates.Func<string>)plugin.getProperty("getUninstallCode");
					if(funcUninstallCode != null) {
						uninstallCode = funcUninstallCode();
					}
					
					if(uninstallCode != null)
						current.Value.data.Add("uninstallCode", uninstallCode);
					else
						current.Value.data.Add("uninstallCode", productCode);
					
					PluginBase.Delegates.Func<string> getVersion = (PluginBase.Delegates.Func<string>)plugin.getProperty("getVersion");
					if(getVersion != null)
						current.Value.version = getVersion();
					
					if(!Utils.isEmpty(productCode))
						upgrade_plugins.Add(productCode, current.Value);
				}
				
				// Set last, so an exception earlier in this plugin's block leaves it without the
				// config folder.
				plugin.setProperty("setDirConfig", ConfigUtils.configPath);
			}catch{}
		}
		
		// A stored themeCode with no active theme is cleared and saved, so the next theme plugin
		// is treated as new by trySetupConfigGlobalTheme.
		if(!themeActive && !NortaRio.Utils.isEmpty(settings.gconfig.themeCode)) {
			settings.gconfig.themeCode = null;
			settings.Save();
		}
		
		}catch{
		}

		
		// Intentamos hacer migración de una configuración antigua
		if(oldValues.Count > 0) {
			try {
				if(plugins.ContainsKey("sign")) {
					Delegate migrateV1 = (Delegate)plugins["sign"].plugin.getProperty("migrateV1");
					foreach(KeyValuePair<string, object> kv in oldValues) {
						migrateV1.DynamicInvoke(kv.Key, kv.Value);
					}
					migrateV1.DynamicInvoke(null, null);
					Properties.Settings.Default.Save();
				}
				
				// An old uniqueID takes priority, so a GUID is generated below only when neither
				// the config nor the old values supplied one.
				if(oldValues.ContainsKey("uniqueID")) {
					settings.gconfig.uniqueID = (string)oldValues["uniqueID"];
					save_settings = true;
				}
			}catch{}
		}
		
		if(Utils.isEmpty(settings.gconfig.uniqueID)) {
			settings.gconfig.uniqueID = Guid.NewGuid().ToString();
			save_settings = true;
		}
		
		if(save_settings) {
			settings.Save();
		}
		
		// Silent runs end here, after settings are saved and before any window is shown.
		if(silent){
			silent = false;
			Environment.Exit(1);
		}
		
		// Aplicamos la cultura
		try {
			Utils.setupCulture(settings.gconfig.language, silent);
		}catch(Exception){}
		
		// Setup configuración de conexiones
		try {
		Utils.setupConnectionConfig();
		}catch{}
		
		suite.initialize();
				
		// Cargado de modulos
		pkcs11Control.resetModules();
		// resetModules runs first; when enabledP11 is off, null is passed instead of the
		// configured library list.
		pkcs11Control.LoadConfigModules(settings.gconfig.enabledP11?settings.gconfig.libreriasP11:null);

		
		// The sign plug-in gets the PKCS#11 control and the theme's paths.
		if(Program.plugins.ContainsKey("sign")) {
			Program.plugins["sign"].plugin.setProperty("setPKCS11", pkcs11Control);
			
			Program.plugins["sign"].plugin.setProperty("setConfigSignThemePath", configSignThemePath);
			Program.plugins["sign"].plugin.setProperty("setIdThemeProduct", idThemeProduct);
		}
		
		// The report manager is passed only when both the verify and pdfreports plugins are
		// loaded.
		if(Program.plugins.ContainsKey("verify") && Program.plugins.ContainsKey("pdfreports")) {
			object informeManager = Program.plugins["pdfreports"].plugin.getProperty("informeManager");
			Program.plugins["verify"].plugin.setProperty("setInformeManager", informeManager);
		}
		
		
		// Cargamos almacenes extra
		LoadExtraStores();

		// Runs after the PKCS#11 control, theme paths and certificate stores have reached the
		// plugins.
		suite.setup();
		
		SetupGlobalInfo();
		
		suite.startNews();
		
		// Cargamos la configuración de LOG
		try {
			LogReg.path = settings.gconfig.PathLOG;
			LogReg.active = settings.gconfig.enabledLOG;
		}catch(Exception) {}
		
		// Portable mode takes priority; the silent update is tried only outside it and only when
		// updates are enabled.
		if(ConfigUtils.inPortableMode) {
			suite.activePortableMode();
		}else if(settings.gconfig.enabledUpdates) {
			suite.trySlientUpdate();
		}
		
		suite.startDefaultPlugin();
			
		Application.Run(suite);
		
	  }
	  
	  /// <summary>
	  /// Old setting names mapped to converted values, with null where conversion failed; Main
	  /// reads it after the plugin loop.
	  /// </summary>
	  private static Dictionary<string, object> oldValues = new Dictionary<string, object>();
	  /// <summary>
	  /// Fixed culture for number parsing, so a stored value like 1.5 parses the same whatever the
	  /// user's regional settings.
	  /// </summary>
	  private static CultureInfo enUs = new CultureInfo("en-US", false);
	  
	  /// <summary>
	  /// This copies settings from the newest old per-user user.config, read with MisaToV1.config
	  /// as the exe config. Values of old-settings properties go into oldValues for the sign
	  /// plugin. Values whose names match properties of the new settings are set on them directly.
	  /// </summary>
	  private static void tryMigrageV1() {
	  	// Both property maps are keyed by name; Add inside a try drops any second property with
	  	// the same name.
	  	Type oldConfig = global::MisaTo.Properties.Settings.Default.GetType();
		
		Dictionary<string, PropertyInfo> oldPropertys = new Dictionary<string, PropertyInfo>();
		foreach (var property in oldConfig.GetProperties())
		{
		  if (property.Name != null && !property.Name.Equals(""))
		  {
			try {
				oldPropertys.Add(property.Name, property);
			}catch{}
		  }
		}
		
		Type newConfig = global::Org.Melrotor.MisaTo.ACenter.Properties.Settings.Default.GetType();
		
		Dictionary<string, PropertyInfo> newPropertys = new Dictionary<string, PropertyInfo>();
		foreach (var property in newConfig.GetProperties())
		{
		  if (property.Name != null && !property.Name.Equals(""))
		  {
			try {
				newPropertys.Add(property.Name, property);
			}catch{}
		  }
		}
		
		// Both per-user files point at the newest old user.config. GetExeConfigFile returns an
		// empty string rather than null when its file is absent, so only a missing user.config
		// ends the import here.
		ExeConfigurationFileMap config = new ExeConfigurationFileMap();
		config.ExeConfigFilename = GetExeConfigFile();
		string oldUserConfigFile = GetOldConfigFile();
		config.LocalUserConfigFilename = oldUserConfigFile;
		config.RoamingUserConfigFilename = oldUserConfigFile;
		
		if(config.ExeConfigFilename == null || config.LocalUserConfigFilename == null || config.RoamingUserConfigFilename == null)
				return;
		
		Configuration appConfigDefaultSources =   ConfigurationManager.OpenMappedExeConfiguration(config, ConfigurationUserLevel.PerUserRoamingAndLocal);

		// Mono's collection enumerates the group names and leaves the group's Name null, so the
		// groups are taken by their key.
		foreach (string groupName in appConfigDefaultSources.SectionGroups.Keys)
		{
		  ConfigurationSectionGroup sectionGroup = appConfigDefaultSources.SectionGroups[groupName];
		  #region  userSettings
		  if (groupName.Equals("userSettings"))
		  {
			foreach (ConfigurationSection section in sectionGroup.Sections)
			{
			  if (section.SectionInformation.Name.Equals("MisaTo.Properties.Settings"))
			  {
				ClientSettingsSection appconfigSettings = (ClientSettingsSection)section;
				Dictionary<string, SettingValueElement> setting = new Dictionary<string, SettingValueElement>();
				foreach (SettingElement item in appconfigSettings.Settings)
				{
				  if (item.Name != null && !item.Name.Equals("") && !setting.ContainsKey(item.Name))
				  {
					setting.Add(item.Name, item.Value);
				  }
				}
				
				foreach (var item in oldPropertys)
				{
				  if (setting.ContainsKey(item.Key))
				  {
					  // Conversion uses the runtime type of the old setting's current value; a
					  // failed conversion still records the key, with a null value.
					  Type propertyType = item.Value.GetValue(global::MisaTo.Properties.Settings.Default, null).GetType();
					  string value = setting[item.Key].ValueXml.InnerXml;
					 
					  // Conversión de tipos
					  object cvalue = null;
					  try {
						cvalue = UnserializeBaseType(value, propertyType);
					  }catch{}
										  
					  oldValues.Add(item.Key, cvalue);
				  }
				}
				
				// Names shared with the new settings class are written straight onto it; a failed
				// parse or set leaves that property as it was.
				foreach (var item in newPropertys)
				{
				  if (setting.ContainsKey(item.Key))
				  {
					  Type propertyType = item.Value.GetValue(Org.Melrotor.MisaTo.ACenter.Properties.Settings.Default, null).GetType();
					  string value = setting[item.Key].ValueXml.InnerXml;
					  
					  object cvalue = null;
					  try {
						cvalue = UnserializeBaseType(value, propertyType);
						
						item.Value.SetValue(Org.Melrotor.MisaTo.ACenter.Properties.Settings.Default, cvalue, null);
					  }catch{}
										   
				  }
				}
				
				// Only the first section with the matching name is processed.
				break;
			  }
			}
		  }
		  #endregion
		}
	  }
	  
	  private static string GetOldConfigFile() {
		  DirectoryInfo userDir = Directory.GetParent(Path.GetDirectoryName(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath)).Parent;
		  Dictionary<string, DirectoryInfo> dDirs = new Dictionary<string, DirectoryInfo>();
		  List<string> dirs = new List<string>();
		  foreach(DirectoryInfo iuserDir in userDir.GetDirectories()) {
			  foreach(DirectoryInfo dir in iuserDir.GetDirectories("1.*", SearchOption.TopDirectoryOnly)) {
				  if(dir.GetFiles("user.config", SearchOption.TopDirectoryOnly).Length > 0 && !dirs.Contains(dir.Name)) {
					  dDirs.Add(dir.Name, dir);
					  dirs.Add(dir.Name);
				  }
			  }
		  }
		  
		  dirs.Sort(delegate(string x, string y) {
			return y.CompareTo(x);  
		  });
		  
		  if(dirs.Count == 0)
			  return null;
		  return dDirs[dirs[0]].GetFiles("user.config")[0].FullName;
	  }
	  
	  /// <summary>
	  /// Looks in basedll beside the entry assembly and returns the first match, or an empty string
	  /// when none exists or the search throws.
	  /// </summary>
	  private static string GetExeConfigFile() {
		Assembly target = Assembly.GetEntryAssembly();
		try {
		  string[] resultado = Directory.GetFiles(System.IO.Path.GetDirectoryName(target.Location) + "\\basedll", "MisaToV1.config");
		  if(resultado.Length > 0)
			return resultado[0];
		}catch{}
		return "";
	  }
	  
	  /// <summary>
	  /// Converts setting XML text by the type's short name. Booleans accept true or false in any
	  /// letter case and give null otherwise; numbers parse with en-US; any other type gives null.
	  /// Parse failures throw to the caller.
	  /// </summary>
	  private static object UnserializeBaseType(string cadena, Type t) {
		  switch(t.Name) {
			  case "Boolean":
			  case "bool":
			  	{
				  	switch(cadena.ToLower()) {
					  	case "false":
							return false;
						case "true":
							return true;
						default:
							return null;
				  	}
			  	}
			  case "Int32":
				  	return int.Parse(cadena, enUs);
			  case "int":
			  		return int.Parse(cadena, enUs);
			  case "Int64":
			  		return long.Parse(cadena, enUs);
			  case "Double":
			  		return double.Parse(cadena, enUs);
			  case "double":
			  		return double.Parse(cadena, enUs);
			  case "string":
			  case "String":
			  		// The text is wrapped in a string element and read back, so XML escapes are
			  		// decoded, e.g. a &amp; b becomes a & b.
			  		MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<string>"+cadena+"</string>"));
					XmlTextReader reader = new XmlTextReader(ms);
					// Advances the reader to the string element; ReadString then returns its text
					// content.
					do { } while(reader.Read() && !reader.Name.ToLower().Equals("string"));
					string cadenaf = reader.ReadString();
					ms.Dispose();
					
					return cadenaf;					  		
			  default:
			  	return null;
		  }
	  }
  }
  
  /// <summary>
  /// Dialog whose readyForClose is true only when button1 closed it; button2, or closing it any
  /// other way, leaves it false.
  /// </summary>
  public class RequestUpdate : Form {
    private System.ComponentModel.Container components = null;
    public bool readyForClose;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Button button2;

    public RequestUpdate () {
      InitializeComponent ();
      readyForClose = false;
		  // Localizes the texts after InitializeComponent has created the controls.
		  Lang.changeFormLang (this);
    }
    private void button2_Click (object sender, System.EventArgs e) {
      readyForClose = false;
      Close ();
    }

    private void button1_Click (object sender, System.EventArgs e) {
      readyForClose = true;
      Close ();
    }
	
	 protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose (disposing );
    }
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof (Org.Melrotor.MisaTo.ACenter.RequestUpdate));
      this.label1 = new System.Windows.Forms.Label ();
      this.button1 = new System.Windows.Forms.Button ();
      this.button2 = new System.Windows.Forms.Button ();
      this.SuspendLayout ();
      // 
      // label1
      // 
      this.label1.AccessibleDescription = null;
      this.label1.AccessibleName = null;
      resources.ApplyResources (this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // button1
      // 
      this.button1.AccessibleDescription = null;
      this.button1.AccessibleName = null;
      resources.ApplyResources (this.button1, "button1");
      this.button1.BackgroundImage = null;
      this.button1.Font = null;
      this.button1.Name = "button1";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler (this.button1_Click);
      // 
      // button2
      // 
      this.button2.AccessibleDescription = null;
      this.button2.AccessibleName = null;
      resources.ApplyResources (this.button2, "button2");
      this.button2.BackgroundImage = null;
      this.button2.Font = null;
      this.button2.Name = "button2";
      this.button2.UseVisualStyleBackColor = true;
      this.button2.Click += new System.EventHandler (this.button2_Click);
      // 
      // RequestUpdate
      // 
      this.AccessibleDescription = null;
      this.AccessibleName = null;
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      resources.ApplyResources (this, "$this");
      this.BackgroundImage = null;
      this.Controls.Add (this.button2);
      this.Controls.Add (this.button1);
      this.Controls.Add (this.label1);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Name = "RequestUpdate";
      this.ResumeLayout (false);
    }
  }
}
