/*
 * Reports the server's version by loading the assembly named in APIManager.AssemblyName and
 * formatting its name with that assembly's version.
 */
using System.Reflection;

namespace SelraNia.Server.Logic
{
    public static class APIManager
    {
        /// <summary>
        /// The assembly that holds the server's APIs.
        /// </summary>
        public static string AssemblyName { get; set; } = "SelraNia.Server";
    }

    public static class ConfigLogic
    {
        public static string GetVersion()
        {
            // Changing AssemblyName changes which assembly is loaded and named. The text reads
            // '<name> version <major.minor.build.revision>'.
            return string.Format("{0} version {1}", APIManager.AssemblyName, Assembly.Load(APIManager.AssemblyName).GetName().Version);
        }
    }
}
