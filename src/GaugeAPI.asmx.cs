/*
 * Gauge web methods: each validates the session for the account outside its try block, then asks
 * the gauge commands for data. Exceptions from the commands go to HandleAPIException and are
 * turned into a fallback result. IsLicensed does no lookup at all.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using SelraNia.Server.Utilities;
using SelraNia.Common.Logging;

namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// Summary description for GaugeAPI
    /// </summary>
    [WebService(Namespace = "http://selrania.com/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class GaugeAPI : StandAloneAPI
    {
        /// <summary>
        /// Gets the gauge data.
        /// </summary>
        /// <param name="gaugeID">The gauge ID.</param>
        /// <param name="accountID">The account ID.</param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public SelraNia.Common.Types.GaugeDetails GetGaugeData(int gaugeID, long accountID)
        {
            ValidateSession(accountID);
            try
            {
                // Both gaugeID and accountID go to ExecuteGauge.
                return Data.GaugeCommands.ExecuteGauge(gaugeID, accountID);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "GaugeAPI.asmx/GetGaugeData");
                // default(GaugeDetails) is null for a class and a zeroed value for a struct;
                // either way the caller gets no gauge data.
                return default(SelraNia.Common.Types.GaugeDetails);
            }
        }

        /// <summary>
        /// Gets the available gauges.
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public SelraNia.Common.Types.GaugeDetails[] GetAvailableGauges(long accountID)
        {
            ValidateSession(accountID);
            try
            {
                // The account ID is used only for the session check; the available gauges are not
                // filtered by it here.
                return Data.GaugeCommands.GetAvailableGauges();
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "GaugeAPI.asmx/GetAvailableGauges");
                return null;
            }
        }

        /// <summary>
        /// Checks if a particular gauge is licensed.
        /// </summary>
        /// <param name="accountID">account ID</param>
        /// <param name="gaugeID">gauge ID</param>
        /// <returns>true if licensed</returns>
        [WebMethod(EnableSession = true)]
        public bool IsLicensed(long accountID, int gaugeID)
        {
            // A failed session check is not caught, because it runs before the try.
            ValidateSession(accountID);
            try
            {
                // Returns true whenever the session check passes; nothing in the try can throw, so
                // the catch is never reached.
                return true;
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "GaugeAPI.asmx/IsLicensed");
                return false;
            }
        }
    }
}
