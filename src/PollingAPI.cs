/*
 * Polling endpoint that returns pending updates for a principal and checks the session only when
 * updates exist.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using SelraNia.Common.Config;
using SelraNia.Common.Entities;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Server.Logic;

namespace SelraNia.Server.WebApp
{
	/// <summary>
	/// Summary description for PollingAPI
	/// </summary>
	[WebService(Namespace = "http://vendor.example/webservices/")]
	[ToolboxItem(false)]
	public class PollingAPI : BaseAPI
	{
		[WebMethod(EnableSession = true)]
		public PollingDataSet GetUpdates(long principalID)
		{
			try
			{
				// Speed-up polling
				if (GlobalSettings.Logic.PollingLogic.HasUpdates(principalID))
				{
					// The session check runs only on this branch. With no updates, the call checks
					// client compatibility and returns null.
					ValidateSession(principalID); 
					return GlobalSettings.Logic.PollingLogic.GetUpdates(principalID);
				}
				ClientCompatibility.Instance.ValidateCurrent(true);
				return null;
			}
			catch (SoapException)
			{
				// A SoapException is rethrown unchanged, while other exceptions go to
				// HandleAPIException.
				throw;
			}
			catch (Exception exc)
			{
				HandleAPIException(exc, "PollingAPI.asmx/GetUpdates", null);
				return null;
			}
		}
	}
}
