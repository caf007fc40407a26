using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelraNia.Common.Logging;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// Loads the assemblies in the application's plugins folder.
    /// </summary>
    public class ServerPluginLoader
    {
        private readonly List<Assembly> plugins = new List<Assembly>();

        public void LoadPlugins()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");
            if (!Directory.Exists(folder))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(folder, "*.dll"))
            {
                plugins.Add(Assembly.LoadFrom(file));
                Log.GetLog().Info("Plugin loaded: " + file);
            }
        }

        /// <summary>
        /// Lets go of the loaded plugins; the runtime keeps their assemblies until the application ends.
        /// </summary>
        public void UnloadPlugins()
        {
            plugins.Clear();
        }
    }
}
