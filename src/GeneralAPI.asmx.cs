/*
 * General web methods for clients: the license text, the settings as XML, the default account ID
 * and the client settings for a hash. The first three pass 0 as the account to ValidateSession.
 * ReadSystemSettings and WriteSystemSettings have no WebMethod attribute. The write requires an
 * admin session and returns false for empty input or on error.
 */
using System;
using SelraNia.Common.Types;
using System.Web;
using SelraNia.Common.Config;
using SelraNia.Server.Data;
using SelraNia.Server.Logic;
using SelraNia.Server.Utilities;


namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// API class for general methods.
    /// </summary>
    [System.Web.Services.WebService(Namespace = "http://selrania.com/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class GeneralAPI : BaseAPI
    {
        #region Methods

        /// <summary>
        /// Gets the license.
        /// </summary>
        /// <returns></returns>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public string GetLicense()
        {
            ValidateSession(0);
            return GlobalSettings.Logic.GeneralLogic.License;
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <returns></returns>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public string GetSettings()
        {
            ValidateSession(0);
            // The settings object is serialized with ToXml, so the client receives a string, not a
            // typed object.
            return GlobalSettings.Logic.GeneralLogic.Settings.ToXml();
        }

        /// <summary>
        /// Get default account ID from the server
        /// </summary>
        /// <returns></returns>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public long GetDefaultAccountID()
        {
            ValidateSession(0);
            return GlobalSettings.Logic.GeneralLogic.DefaultAccountID;
        }

        /// <summary>
        /// Get account settings from the server
        /// </summary>
        /// <returns></returns>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public ClientSettingsDetails GetClientSettings(long accountID, string settingsHash)
        {
            ValidateSession(accountID);
            // The hash goes to ClientSettingsMonitor; the account ID is used only for the session
            // check.
            return ClientSettingsMonitor.Instance.GetSettings(settingsHash);
        }

        #endregion Methods

        /// <summary>
        /// No session check runs before the read; errors go to HandleAPIException and produce null.
        /// </summary>
        public SystemSettingsKey[] ReadSystemSettings()
        {
            try
            {
                var rs = GlobalSettings.Logic.GeneralLogic.ReadSystemSettings();

                // A null result from the logic stays null instead of becoming an empty array.
                return (rs == null) ? null : rs.ToArray();
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "GeneralAPI/ReadSystemSettings"); return null;
            }
        }

        public bool WriteSystemSettings(SystemSettingsKey[] settings)
        {
            // Null or empty input returns false before the admin check runs.
            if (settings == null || settings.Length == 0)
            {
                return false;
            }

            bool retVal = false;
            // Runs outside the try, so a failed admin check is not turned into false.
            ValidateAdminSession();

            try
            {
                // The array is copied into a List because the logic takes a List.
                retVal = GlobalSettings.Logic.GeneralLogic.WriteSystemSettings(new System.Collections.Generic.List<SystemSettingsKey>(settings));
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "GeneralAPI/WriteSystemSettings");
            }

            return retVal;
        }
    }
}
