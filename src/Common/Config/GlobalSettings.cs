using System.Collections.Specialized;
using System.Configuration;
using SelraNia.Server.Logic;

namespace SelraNia.Common.Config
{
    public static class GlobalSettings
    {
        /// <summary>
        /// One instance of each logic class, created by ServerSetup.Setup() at application start.
        /// </summary>
        public static ServerLogic Logic { get; set; }

        /// <summary>
        /// The settings sections of Web.config, by section name.
        /// </summary>
        public static readonly ServerSettings ServerSettings = new ServerSettings();
    }

    public class ServerSettings
    {
        public NameValueCollection this[string section]
        {
            get { return ConfigurationManager.GetSection(section) as NameValueCollection ?? new NameValueCollection(); }
        }
    }
}
