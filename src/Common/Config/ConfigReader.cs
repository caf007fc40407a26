using System;
using System.ComponentModel;
using System.Configuration;

namespace SelraNia.Common.Config
{
    /// <summary>
    /// Reads typed values from the appSettings of Web.config.
    /// </summary>
    public static class ConfigReader
    {
        public static T GetValue<T>(string key, T defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }
}
