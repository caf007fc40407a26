using System;
using System.Security.Cryptography;
using System.Text;
using SelraNia.Common.Config;
using SelraNia.Common.Types;

namespace SelraNia.Server.Logic
{
    public class ClientSettingsMonitor
    {
        public static readonly ClientSettingsMonitor Instance = new ClientSettingsMonitor();

        /// <summary>
        /// The current settings, or null when they still have the hash that the client holds.
        /// </summary>
        public ClientSettingsDetails GetSettings(string settingsHash)
        {
            string settings = GlobalSettings.Logic.GeneralLogic.Settings.ToXml();
            string hash;
            using (SHA1 sha = SHA1.Create())
            {
                hash = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(settings)));
            }
            return hash == settingsHash ? null : new ClientSettingsDetails { SettingsHash = hash, Settings = settings };
        }
    }
}
