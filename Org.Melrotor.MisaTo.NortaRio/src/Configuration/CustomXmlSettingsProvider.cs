using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Configuration;
using System.Xml;
using System.IO;

using System.Security.Cryptography;
using System.Reflection;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.NortaRio.Configuration {

    #region proveedor de configuración XML

    /// <summary>
    /// Proveedor de configuración. La configuración es almacenada en un archivo XML.
    /// <para>
    /// Provider for Setting. This provider stores settings inside in a XML file.
    /// </para>
    /// </summary>
    public class CustomXmlSettingsProvider : SettingsProvider, CustomXmlSettingsProvider._direct_calls {

        /// <summary>
        /// Interfaz que han de implementar las clases que implementan la configuracion de usuario.
        /// </summary>
        public interface implementCustomXmlProvider {
            /// <summary>
            /// Lets GetProvider return this provider directly instead of searching Providers.
            /// </summary>
            CustomXmlSettingsProvider getXmlProvider();
            /// <summary>
            /// Used by InitializeDirect to copy loaded values into the caller's instance.
            /// </summary>
            void copyProperties(implementCustomXmlProvider dest);
        }

        /// <summary>
        /// One section of the file, holding settings keyed by property name. Sections are keyed by
        /// the settings class FullName.
        /// </summary>
        internal class NameSpaceConfiguration {
            internal Dictionary<string, ConfigurationElement> elements;

            public NameSpaceConfiguration() {
                elements = new Dictionary<string, ConfigurationElement>();
            }
        }

        internal class ConfigurationElement {
            /// <summary>
            /// Holds raw text from the file, a deserialized struct, or the live value set by the
            /// application.
            /// </summary>
            internal Object Value;

            public ConfigurationElement() {
            }
        }

        private XmlDocument xdoc;
        private string ConfigurationPath = null;
        /// <summary>
        /// The in-memory store. Loading a path fills it, SetPropertyValues updates it, and DoSave
        /// writes all of it.
        /// </summary>
        private Dictionary<string, NameSpaceConfiguration> ns;
        private bool readOnly = false;
        List<Assembly> listAssemblies = null;

        public CustomXmlSettingsProvider() {
            ClearStructure();
            xdoc = new XmlDocument();
        }

        #region implementaciones obligatorias de base
        public override string Name {
            get { return Application.ProductName; }
        }

        public override string ApplicationName {
            get { return Application.ProductName; }
            // Assignments are ignored. The name is always the product name.
            set { }
        }

        public override void Initialize(string name, NameValueCollection col) {
            // Passes the product name instead of name, so the provider's name matches Name.
            base.Initialize(this.ApplicationName, col);
        }
        #endregion

        #region GET, SET property
        /// <summary>
        /// The section key is the settings class FullName. Without SettingsClassType in the
        /// context, nothing is stored. Values stay in memory until Save.
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection propvals) {
            string nameSpace;
            if (context.ContainsKey("SettingsClassType") && (context["SettingsClassType"]) is Type) {
                nameSpace = ((Type)context["SettingsClassType"]).FullName;
            } else {
                return;
            }

            foreach (SettingsPropertyValue propval in propvals) {
                SetInternalProperty(nameSpace, propval.Name, propval.PropertyValue);
            }
        }

        private void SetInternalProperty(string NameSpace, string NameProperty, Object Value) {
            ConfigurationElement element = null;
            if (!ns.ContainsKey(NameSpace)) {
                ns.Add(NameSpace, new NameSpaceConfiguration());
            }
            if (!ns[NameSpace].elements.ContainsKey(NameProperty)) {
                element = new ConfigurationElement();
                ns[NameSpace].elements.Add(NameProperty, element);
            } else {
                element = ns[NameSpace].elements[NameProperty];
            }
            element.Value = Value;
        }

        private string ToHex(byte[] data) {
            return ("");
        }

        /// <summary>
        /// Every property is reported as not dirty. Stored strings are parsed into the property
        /// type, and a missing value falls back to DefaultValue parsed the same way. A property
        /// whose conversion throws, for example because DefaultValue is not a string, is left out
        /// instead of stopping the rest.
        /// </summary>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection props) {
            SettingsPropertyValueCollection svc = new SettingsPropertyValueCollection();

            foreach (SettingsProperty prop in props) {
                SettingsPropertyValue spv = new SettingsPropertyValue(prop);
                spv.IsDirty = false;

                Object internalValue = GetInternalProperty(((Type)context["SettingsClassType"]).FullName, prop.Name, prop.PropertyType);
                try {

                    if (internalValue != null) {
                        if (internalValue is string) {
                            spv.PropertyValue = CustomSerializable.UnserializeAs((string) internalValue, prop.PropertyType);
                        } else {
                            spv.PropertyValue = internalValue;
                        }
                        
                    } else {
                        spv.PropertyValue = CustomSerializable.UnserializeAs((string)prop.DefaultValue, prop.PropertyType);
                    }
                    svc.Add(spv);
                } catch {
                    // Hay que seguir con el resto.
                }
            }
            return svc;
        }

        /// <summary>
        /// Returns null both when nothing is stored and when null is stored. Either way the caller
        /// falls back to the default.
        /// </summary>
        private Object GetInternalProperty(string NameSpace, string NameProperty, Type elementType) {
            if (!ns.ContainsKey(NameSpace)) {
                return null;
            }
            if (!ns[NameSpace].elements.ContainsKey(NameProperty)) {
                return null;
            }
            return ns[NameSpace].elements[NameProperty].Value;
        }

        #endregion

       
        #region SAVE
        /// <summary>
        /// Guardar los cambios en la configuración de usuario.
        /// </summary>
        public static void Save(ApplicationSettingsBase settings) {
            // Each matching provider writes its whole store, including sections of other settings
            // classes.
            if (settings.Providers.Count > 0) {
                foreach (SettingsProvider provider in settings.Providers) {
                    if (provider is CustomXmlSettingsProvider) {
                        ((CustomXmlSettingsProvider) provider).DoSave(settings);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Fija la ruta absoluta del archivo de configuración. El archivo es el que aparece en 
        /// el <paramref name="settings"/>
        /// </summary>
        /// <param name="settings">clase de configuración</param>
        /// <param name="path">ruta absoluta del archivo de configuración</param>
        public static void SetConfigutarionPath(ApplicationSettingsBase settings, string path) {
            SetConfigutarionPath(GetProvider(settings), path, FolderType.ABSOLUTE, null);
        }

        /// <summary>
        /// Fija la ruta de la configuración tomando en como referencia una de las
        /// carpetas señaladas en le parámetro <paramref name="ft"/> del archivo de configuración. 
        /// El archivo es el que aparece en 
        /// el <paramref name="settings"/>
        /// </summary>
        public static void SetConfigutarionPath(ApplicationSettingsBase settings, string path, FolderType ft) {
            SetConfigutarionPath(GetProvider(settings), path, ft, null);
        }
        /// <summary>
        /// Fija la ruta del archivo de configuración tomando en como referencia la carpeta especial <paramref name="sf"/>
        /// El archivo es el que aparece en 
        /// el <paramref name="settings"/>
        /// </summary>
        public static void SetConfigutarionPath(ApplicationSettingsBase settings, string path, Environment.SpecialFolder sf) {
            SetConfigutarionPath(GetProvider(settings), path, FolderType.SPECIALFOLDER, sf);
        }

        /// <summary>
        /// Fija la ruta del archivo de configuración al CustomXmlSettingsProvider que
        /// se haya pasado.
        /// </summary>
        /// <param name="csp">provider</param>
        public static void SetConfigutarionPath(CustomXmlSettingsProvider csp, string path) {
            SetConfigutarionPath(csp, path, FolderType.ABSOLUTE, null);
        }

        public static void SetConfigutarionPath(CustomXmlSettingsProvider csp, string path, FolderType ft) {
            SetConfigutarionPath(csp, path, ft, null);
        }
        public static void SetConfigutarionPath(CustomXmlSettingsProvider csp, string path, Environment.SpecialFolder sf) {
            SetConfigutarionPath(csp, path, FolderType.SPECIALFOLDER, sf);
        }

        /// <summary>
        /// Fija el modo solo lectura en el provider que tiene la clase de configuración indicada en 
        /// el parámetro <paramref name="settings"/>
        /// </summary>
        public static void SetReadOnly(ApplicationSettingsBase settings, bool readOnly) {
            CustomXmlSettingsProvider p = GetProvider(settings);
            if (p == null) {
                throw new Exception("No hay proveedor CustomXmlSettingsProvider en esta configuración");
            }
            p.SetReadOnly(readOnly);
        }

        /// <summary>
        /// Fija el modo solo lectura del provider
        /// </summary>
        private void SetReadOnly(bool readOnly) {
            this.readOnly = readOnly;
        }

        /// <summary>
        /// APPLICATION joins path to the folder of the assembly containing this provider, which is
        /// not necessarily the executable's folder. SPECIALFOLDER needs sf: the cast throws when it
        /// is absent, and the public overloads always supply it.
        /// </summary>
        private static void SetConfigutarionPath(CustomXmlSettingsProvider p, string path, FolderType ft, Environment.SpecialFolder? sf) {
            if (p == null) {
                throw new Exception("No hay proveedor CustomXmlSettingsProvider en esta configuración");
            }
            string fPath = null;
            switch (ft) {
                case FolderType.ABSOLUTE:
                    fPath = path;
                    break;
                case FolderType.APPLICATION:
                    fPath = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName + "\\" + path;
                    break;
                case FolderType.SPECIALFOLDER:
                    fPath = Environment.GetFolderPath((Environment.SpecialFolder)sf) + "\\" + path;
                    break;
            }
            p.DoSetConfigutarionPath(fPath);
        }

        /// <summary>
        /// A provider supplied through implementCustomXmlProvider wins. Otherwise the first
        /// CustomXmlSettingsProvider in Providers is used. Returns null when there is none, and the
        /// callers then throw.
        /// </summary>
        public static CustomXmlSettingsProvider GetProvider(ApplicationSettingsBase settings) {
            if (settings is implementCustomXmlProvider) {
                return ((implementCustomXmlProvider)settings).getXmlProvider();
            }
            if (settings.Providers.Count > 0) {
                foreach (SettingsProvider provider in settings.Providers) {
                    if (provider is CustomXmlSettingsProvider) {
                        return (CustomXmlSettingsProvider)provider;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Interno. Cambia la estructura <br />
        /// Internal: modify structures and read file.
        /// </summary>
        /// <param name="path">ruta del archivo de configuración</param>
        private void DoSetConfigutarionPath(string path) {
            // Setting the same path again does nothing, keeping in-memory changes. A new path
            // discards all values first, so a missing file leaves the store empty.
            if (path != ConfigurationPath) {

                ConfigurationPath = path;
                ClearStructure();
                try {
                    if (!File.Exists(path)) {
                        return;
                    }
                    Stream s = new FileStream(path, FileMode.Open, FileAccess.Read);

                    XmlDocument doc = new XmlDocument();
                    XmlReader rdr = XmlReader.Create(s);

                    doc.Load(rdr);
                    // Only a root element named config is read. Any read error is swallowed,
                    // keeping whatever sections were already loaded.
                    XmlNode firstNode = GetFirstNodeType(doc.ChildNodes, XmlNodeType.Element);
                    if (firstNode.Name == "config") {
                        XmlNodeList nodeSections = firstNode.SelectNodes("./section");
                        if (nodeSections != null && nodeSections.Count > 0) {
                            foreach (XmlNode nodeSection in nodeSections) {
                                XmlNode sectionNameAttr = nodeSection.Attributes.GetNamedItem("name");
                                if (sectionNameAttr != null && sectionNameAttr is XmlAttribute) {
                                    string sectionName = sectionNameAttr.Value;
                                    XmlNodeList nodeChildSections = nodeSection.SelectNodes("./setting");
                                    foreach (XmlNode settingNode in nodeChildSections) {
                                        XmlNode settingNameAttr = settingNode.Attributes.GetNamedItem("name");
                                        if (settingNameAttr != null && settingNameAttr is XmlAttribute) {
                                            string settingName = settingNameAttr.Value;
                                            // Assemblies must be set before the path, because the
                                            // file is read here and struct types are resolved at
                                            // this point.
                                            Object settingValue = GetSetting(settingNode, listAssemblies);
                                            SetInternalProperty(sectionName, settingName, settingValue);
                                        }
                                    }
                                }
                            }
                        }

                    }
                    s.Close();
                } catch { }
            }
        }

        /// <summary>
        /// Plain text stays a string and is parsed later to the property type in GetPropertyValues.
        /// A single struct child is deserialized now. More than one struct child gives null.
        /// </summary>
        private object GetSetting(XmlNode settingNode, List<Assembly> listAssemblies) {
            XmlNodeList childNodes = settingNode.SelectNodes("struct");
            if (childNodes.Count == 0) {
                return settingNode.InnerText;
            } else if (childNodes.Count > 1) {
                return null;
            } else {
                return CustomSerializable.Unserialize(childNodes[0], listAssemblies);
            }
        }

        private XmlNode GetFirstNodeType(XmlNodeList list, XmlNodeType type) {
            foreach (XmlNode nl in list) {
                if (nl.NodeType == type) {
                    return nl;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps the same dictionary instance when one exists.
        /// </summary>
        private void ClearStructure() {
            if (ns != null) {
                ns.Clear();
            } else {
                ns = new Dictionary<string, NameSpaceConfiguration>();
            }

        }

        
        private void DoSave(ApplicationSettingsBase Settings) {
            DoSave();
        }

        #region WriteAsXmlFile
        /// <summary>
        /// The document is built even when no path is set, in which case nothing is written.
        /// FileMode.Create replaces any existing file, and write errors are swallowed, so the
        /// caller gets no signal.
        /// </summary>
        private void DoSave() {
            XmlDocument doc = MapAsXml();
            // Encoding.UTF8.GetBytes adds no byte-order mark, and the bytes match the utf-8
            // declaration.
            byte[] xml = Encoding.UTF8.GetBytes(doc.InnerXml);
            try {
                if (this.ConfigurationPath == null || this.readOnly) {
                    return;
                }

                Stream fs = new FileStream(ConfigurationPath, FileMode.Create, FileAccess.Write);
                fs.Write(xml, 0, xml.Length);
                fs.Close();
            } catch { }

        }

        /// <summary>
        /// Rebuilds xdoc on every save. A value that serializes to null still leaves an empty
        /// &lt;setting&gt;, which loads back as an empty string.
        /// </summary>
        private XmlDocument MapAsXml() {
            xdoc = new XmlDocument();
            xdoc.AppendChild(xdoc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
            XmlNode root = xdoc.CreateElement("config");
            foreach (var s in ns) {
                XmlNode nameSpaceNode = xdoc.CreateElement("section");
                XmlAttribute nameSpaceAttr = xdoc.CreateAttribute("name");
                nameSpaceAttr.Value = s.Key;
                nameSpaceNode.Attributes.Append(nameSpaceAttr);
                foreach (var s2 in s.Value.elements) {
                    XmlNode propertyNode = xdoc.CreateElement("setting");
                    XmlAttribute propertyAttr = xdoc.CreateAttribute("name");
                    propertyAttr.Value = s2.Key;
                    propertyNode.Attributes.Append(propertyAttr);
                    Object sValue = s2.Value.Value == null ? null : CustomSerializable.Serialize(s2.Value.Value, xdoc);
                    if (sValue is string) {
                        propertyNode.InnerText = (string)sValue;
                    } else if (sValue is XmlNode) {
                        propertyNode.AppendChild((XmlNode)sValue);
                    }
                    nameSpaceNode.AppendChild(propertyNode);
                }
                root.AppendChild(nameSpaceNode);
            }
            xdoc.AppendChild(root);
            return xdoc;
        }
        #endregion




        /// <summary>
        /// FolderType: indica el tipo de ruta de la carpeta de configuración.
        /// <para>
        /// FolderType: indicates which type of url has the folder of configuation
        /// </para>
        /// </summary>
        public enum FolderType {
            ABSOLUTE, // Ruta absoluta<br />The folder is absolute.<br />
            APPLICATION, // La ruta es relativa a carpeta de instalación de la aplicación <br />The folder is descended of aplicattion folder
            SPECIALFOLDER // La ruta es descendiente de un CARPETA ESPECIAL de Windows. <br />The folder is descendent of an especial folder of windows.
        }

        /// <summary>
        /// Se han de llamar a las asemblies desde las endtidades de configuración
        /// a través de este método.
        /// </summary>
        /// <param name="list">lista de Assemblies</param>
        public static void SetConfigutarionAssemblies(System.Configuration.ApplicationSettingsBase settings, List<Assembly> list) {
            CustomXmlSettingsProvider p = GetProvider(settings);
            if (p == null) {
                throw new Exception("No hay proveedor CustomXmlSettingsProvider en esta configuración");
            }
            // Must run before the configuration path is set for struct types to be found in other
            // loaded assemblies.
            p.DoConfigurationAssemblies(list);
        }

        /// <summary>
        /// Lista de Assemblies de donde leer
        /// </summary>
        public void DoConfigurationAssemblies(List<Assembly> list) {
            this.listAssemblies = list;
        }

        /// <summary>
        /// Para cargar los proveedores de user settings
        /// </summary>
        public static void loadProviderInAssembly(ApplicationSettingsBase settings) {
            int count = settings.Providers.Count;
        }

        #region SET DIRECT PROVIDER FUNCTIONS

        /// <summary>
        /// Stores the whole object under section FullName and key Name, then writes the file
        /// immediately. The class needs the attribute so that it serializes as a struct.
        /// </summary>
        void _direct_calls.Save(implementCustomXmlProvider item) {
            string clase = item.GetType().FullName;

            SetInternalProperty(clase, item.GetType().Name, item);
            this.DoSave();
        }

        /// <summary>
        /// If an object of this type was loaded, its values are copied into item. Then item
        /// replaces the stored object, so later saves write the caller's instance.
        /// </summary>
        void _direct_calls.InitializeDirect(ref implementCustomXmlProvider item) {
            string clase = item.GetType().FullName;

            Object p = GetInternalProperty(clase, item.GetType().Name, item.GetType());

            if (p!=null && p is implementCustomXmlProvider) {
                ((implementCustomXmlProvider) p).copyProperties(item);
                
            }

            SetInternalProperty(clase, item.GetType().Name, item);
            
            
        }

        public interface _direct_calls {
            void InitializeDirect(ref implementCustomXmlProvider item);
            void Save(implementCustomXmlProvider item);

        }

        #endregion
    }
    #endregion
}
