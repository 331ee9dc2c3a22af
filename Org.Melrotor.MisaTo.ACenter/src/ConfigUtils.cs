/*
 * Finds where configuration is stored and caches that path. The configPath getter works the path
 * out on first read through setupConfig. A portable location is used when both its marker file and
 * its folder exist, and in that case inPortableMode is set. Otherwise the path is a per-company
 * folder named from the assembly's company attribute, with a fixed name as default. Any exception
 * in the portable check is swallowed, and the per-company path is used instead.
 */
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using System.IO;
using System.Reflection;

namespace Org.Melrotor.MisaTo.ACenter
{
    public class ConfigUtils
    {
        /// <summary>
        /// Only setupConfig sets this to true, so it means something only after configPath has been
        /// read at least once.
        /// </summary>
        public static bool inPortableMode = false;
        
        static string _configPath = null;
        public static string configPath
        {
            get {
                if (Utils.isEmpty(_configPath))
                {
                    _configPath = ConfigUtils.setupConfig();
                }
                return _configPath;
            }
        }

        private static string setupConfig()
        {
            try
            {
                string path = (string)CustomPath.FromCustomString("RE:Config");
                string pathFile = (string)CustomPath.FromCustomString("RE:PORTABLE");
                if (File.Exists(pathFile) && Directory.Exists(path))
                {
                    inPortableMode = true;
                    return path;
                }
            }
            catch { }
            AssemblyCompanyAttribute attr = AssemblyHelper.GetCustomAttribute<AssemblyCompanyAttribute>(Assembly.GetExecutingAssembly());
            string name = null;
            if (attr == null || Utils.isEmpty(attr.Company))
            {
                name = "Melrotor Systems";
            }
            else
            {
                name = CustomPath.GetAsValidName(attr.Company);
            }
            return (string)CustomPath.FromCustomString("AP:" + name + "\\MisaTo");
        }
    }
}
