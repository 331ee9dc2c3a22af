// Stand-in for GNU gettext's GettextResourceManager (GNU.Gettext.dll is served by no package
// registry). It hands on to NGettext: the catalog is the file
// locale/<culture>/LC_MESSAGES/<basename>.mo beside the assembly; with no catalog, GetString
// returns the text it was given.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using NGettext;

namespace GNU.Gettext
{
    public class GettextResourceManager
    {
        private readonly ICatalog catalog;

        public GettextResourceManager() : this(null, Assembly.GetCallingAssembly()) { }

        public GettextResourceManager(string basename) : this(basename, Assembly.GetCallingAssembly()) { }

        public GettextResourceManager(Assembly assembly) : this(null, assembly) { }

        public GettextResourceManager(string basename, Assembly assembly)
        {
            if (basename == null)
                basename = assembly.GetName().Name;
            string localeDir = Path.Combine(Path.GetDirectoryName(assembly.Location) ?? ".", "locale");
            catalog = new Catalog(basename, localeDir, CultureInfo.CurrentUICulture);
        }

        public string GetString(string msgid)
        {
            return catalog.GetString(msgid);
        }
    }
}
