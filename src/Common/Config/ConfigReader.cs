using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;

namespace SelraNia.Common.Config
{
    /// <summary>
    /// Reads typed values from the appSettings of Web.config.
    /// </summary>
    public static class ConfigReader
    {
        /// <summary>
        /// Read once: a change to Web.config restarts the application.
        /// </summary>
        private static readonly NameValueCollection appSettings = new NameValueCollection(ConfigurationManager.AppSettings);

        public static T GetValue<T>(string key, T defaultValue)
        {
            string value = appSettings[key];
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }
}
