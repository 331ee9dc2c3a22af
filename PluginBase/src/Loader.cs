using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.PluginBase
{
    /// <summary>
    /// Finds the plug-ins, builds each one through its static getInstance() and keeps them keyed
    /// by getPluginName(). The first plug-in loaded under a name wins.
    /// </summary>
    public static class Loader
    {
        private static Dictionary<string, PluginConnect.PluginInfo> plugins = new Dictionary<string, PluginConnect.PluginInfo>();
        private static List<string> searchDirs = new List<string>();

        /// <summary>
        /// Each entry is a folder whose *.dll files are tried; a missing folder is skipped.
        /// </summary>
        public static void LoadPlugins(List<string> dirs, Control host)
        {
            LoadPlugins(dirs, host, false);
        }

        /// <summary>
        /// With fromRegistry each entry may also name the plug-in's assembly file itself, as the
        /// Path values of the registry do.
        /// </summary>
        public static void LoadPlugins(List<string> dirs, Control host, bool fromRegistry)
        {
            foreach (string dir in dirs)
            {
                try
                {
                    if (Directory.Exists(dir))
                    {
                        AddSearchDir(dir);
                        foreach (string file in Directory.GetFiles(dir, "*.dll"))
                        {
                            LoadAssembly(file, host);
                        }
                    }
                    else if (fromRegistry && File.Exists(dir))
                    {
                        AddSearchDir(Path.GetDirectoryName(Path.GetFullPath(dir)));
                        LoadAssembly(dir, host);
                    }
                }
                catch (Exception e)
                {
                    PluginConnect.Log(DateTime.Now.ToString() + " : " + dir + " : " + e.Message);
                }
            }
        }

        public static Dictionary<string, PluginConnect.PluginInfo> getPluginsInfo()
        {
            return plugins;
        }

        /// <summary>
        /// The libraries a plug-in uses sit beside it; they are found there when the runtime asks.
        /// </summary>
        private static void AddSearchDir(string dir)
        {
            if (searchDirs.Count == 0)
            {
                AppDomain.CurrentDomain.AssemblyResolve += ResolveFromPluginDirs;
            }
            if (!searchDirs.Contains(dir))
            {
                searchDirs.Add(dir);
            }
        }

        private static Assembly ResolveFromPluginDirs(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            foreach (string dir in searchDirs)
            {
                foreach (string ext in new string[] { ".dll", ".exe" })
                {
                    string file = Path.Combine(dir, name + ext);
                    if (File.Exists(file))
                    {
                        return Assembly.LoadFrom(file);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Only assemblies that reference this one can hold plug-ins. A library the host also has
        /// (already loaded, or beside the exe) is not loaded a second time from the plug-in folder.
        /// </summary>
        private static void LoadAssembly(string file, Control host)
        {
            try
            {
                AssemblyName an = AssemblyName.GetAssemblyName(file);
                foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (loaded.GetName().Name == an.Name)
                    {
                        return;
                    }
                }
                string hostCopy = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(file));
                if (File.Exists(hostCopy) && Path.GetFullPath(hostCopy) != Path.GetFullPath(file))
                {
                    return;
                }
                Assembly asm = Assembly.LoadFrom(file);
                string baseName = typeof(PluginConnect).Assembly.GetName().Name;
                bool refersBase = false;
                foreach (AssemblyName r in asm.GetReferencedAssemblies())
                {
                    if (r.Name == baseName) { refersBase = true; }
                }
                if (!refersBase)
                {
                    return;
                }
                foreach (Type t in asm.GetExportedTypes())
                {
                    if (t.IsAbstract || !typeof(PluginConnect).IsAssignableFrom(t))
                    {
                        continue;
                    }
                    MethodInfo getInstance = t.GetMethod("getInstance", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                    if (getInstance == null)
                    {
                        continue;
                    }
                    PluginConnect plugin = getInstance.Invoke(null, null) as PluginConnect;
                    if (plugin == null)
                    {
                        continue;
                    }
                    plugin.initializePlugin(host);
                    string name = plugin.getPluginName();
                    if (name == null || plugins.ContainsKey(name))
                    {
                        continue;
                    }
                    PluginConnect.PluginInfo info = new PluginConnect.PluginInfo();
                    info.plugin = plugin;
                    info.version = asm.GetName().Version.ToString();
                    plugins.Add(name, info);
                }
            }
            catch (Exception e)
            {
                PluginConnect.Log(DateTime.Now.ToString() + " : " + file + " : " + e.Message);
            }
        }
    }
}
