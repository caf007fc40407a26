/*
 * Principal endpoints built on StandAloneAPI, the base that GroupAPI extends. The Obsolete members
 * cover principal properties, folders and containing groups, and forward to PrincipalLogic after a
 * session check. The web methods fetch principals through the account cache, grant or clear access
 * rights through GroupLogic.SetAccessRights, list delegates through UserLogic, and read or update
 * settings. The settings methods catch exceptions into HandleAPIException and yield null, while
 * the session check stays outside the try.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using SelraNia.Common.Config;
using SelraNia.Common.Entities;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Common.ClientDataSets;
using SelraNia.Server.Data;
using SelraNia.Server.License;

namespace SelraNia.Server.WebApp
{
	/// <summary>
	/// Summary description for PrincipalAPI
	/// </summary>
	[WebService(Namespace = "http://vendor.example/webservices/")]
	[ToolboxItem(false)]
	public class PrincipalAPI : StandAloneAPI
	{
		[Obsolete("Deprecated method.", true)]
		public PrincipalDataSet SetProperty(long accountID, long principalID, string propertiesSection, string propertiesKey, string propertiesValue)
		{
			ValidateSession(accountID);
			return (PrincipalDataSet) GlobalSettings.Logic.PrincipalLogic.SetProperty(principalID, propertiesSection, propertiesKey, propertiesValue).Data;
		}

		[Obsolete("Deprecated method.", true)]
		public string GetProperty(long accountID, long principalID, string propertiesSection, string propertiesKey, string defaultValue)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.PrincipalLogic.GetProperty(principalID, propertiesSection, propertiesKey, defaultValue);
		}

		[Obsolete("Deprecated method.", true)]
		public string GetProperties(long accountID, long principalID)
		{
			ValidateSession(accountID);
			// The properties come back as XML text produced by ToXml.
			return GlobalSettings.Logic.PrincipalLogic.GetProperties(principalID).ToXml();
		}

		[Obsolete("Deprecated method.", true)]
		public PrincipalDataSet SetProperties(long accountID, long principalID, string properties)
		{
			ValidateSession(accountID);
			return (PrincipalDataSet) GlobalSettings.Logic.PrincipalLogic.SetProperties(principalID, properties).Data;
		}

		[Obsolete("Deprecated method.", true)]
		public EntityIDDataSet GetFolders(long accountID, long principalID)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.PrincipalLogic.GetFolders(principalID);
		}

		[Obsolete("Deprecated method.", true)]
		public EntityIDDataSet GetDirtyCountByFolder(long accountID, long principalID)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.PrincipalLogic.GetDirtyCountByFolder(principalID);
		}

		[Obsolete("Deprecated method.", true)]
		public long[] GetContainingGroups(long accountID, long principalID, bool alsoNested, bool forceRequery)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.PrincipalLogic.GetContainingGroups(principalID, alsoNested, forceRequery);
		}

		[WebMethod(EnableSession = true)]
		public PrincipalDataSet GetPrincipals(long accountID, EntityIDDataSet idDS)
		{
			ValidateSession(accountID);
			// GetEntities resolves the ids in idDS through PrincipalCache.Wrapper.AccountCache and
			// returns them as one PrincipalDataSet.
			return GetEntities<PrincipalDataSet, Principal>(idDS, SelraNia.Common.Entities.PrincipalCache.Wrapper.AccountCache);
		}

		[WebMethod(EnableSession = true)]
		public PrincipalDataSet AddAccessRight(long accountID, long principalID, long principalIDWithRights, UserAccessRightsEnum accessRights)
		{
			ValidateSession(accountID);
			// Granting calls SetAccessRights with the requested rights and false for its last
			// flag; RemoveAccessRight uses the same call.
			return (PrincipalDataSet) GlobalSettings.Logic.GroupLogic.SetAccessRights(principalID, principalIDWithRights, accessRights, false).Data;
		}

		[WebMethod(EnableSession = true)]
		public PrincipalDataSet RemoveAccessRight(long accountID, long principalID, long principalIDWithRights, bool removeFromRelatedObjects)
		{
			ValidateSession(accountID);
			// Removal is SetAccessRights with UserAccessRightsEnum.None, and the caller's
			// removeFromRelatedObjects is passed through as the last flag.
			return (PrincipalDataSet) GlobalSettings.Logic.GroupLogic.SetAccessRights(principalID, principalIDWithRights, UserAccessRightsEnum.None, removeFromRelatedObjects).Data;
		}  

		[WebMethod(EnableSession = true)]
		public EntityIDDataSet GetDelegates(long accountID, long principalID)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.UserLogic.GetDelegates(principalID);
		}

		[WebMethod(EnableSession = true)]
		public EntityNameDataSet GetDelegatedUsers(long accountID, long principalID)
		{                          
			ValidateSession(accountID);
			return GlobalSettings.Logic.UserLogic.GetDelegatedUsers(principalID);
		} // public EntityNameDataSet GetDelegatedUsers(long accountID, long principalID)


		[WebMethod(EnableSession = true)]
		public CSettingsDataSet GetDefaultAccountSettings()
		{
			// Two checks run in order, first with 0 and then with the default account id from
			// GeneralLogic. If either throws, no settings are read.
			ValidateSession(0);
			ValidateSession(GlobalSettings.Logic.GeneralLogic.DefaultAccountID);

			try
			{
				// The license domain check runs before the settings are read, so a failure there
				// goes to HandleAPIException and null is returned.
				ServerLicense.CheckLicenseDomain(false);
				return DataUtil.GetSettingsDataSet();
			}
			catch (Exception exc)
			{
				HandleAPIException(exc, "PrincipalAPI.asmx/GetDefaultAccountSettings", null);
				return null;
			}
		}

		[WebMethod(EnableSession = true)]
		public CSettingsDataSet GetAccountSettings(long accountID)
		{
			ValidateSession(accountID);
			// result starts as null, so a handled exception leaves the method returning null.
			CSettingsDataSet result = null;
			try
			{
				result = DataUtil.GetSettingsDataSet(accountID);
			}
			catch (Exception exc)
			{
				HandleAPIException(exc, "PrincipalAPI.asmx/GetAccountSettings", null);
			}
			return result;
		}

		[WebMethod(EnableSession = true)]
		public CSettingsDataSet UpdateSettings(long accountID, CSettingsDataSet settings)
		{
			ValidateSession(accountID);
			CSettingsDataSet result = null;
			try
			{
				// settings goes to the logic as a whole, and accountID is used only for the
				// session check.
				result = GlobalSettings.Logic.PrincipalLogic.UpdateSettings(settings);
			}
			catch (Exception exc)
			{
				HandleAPIException(exc, "PrincipalAPI.asmx/UpdateSettings", null);
			}
			return result;
		}
		
		[WebMethod(EnableSession = true)]
		public string GetFormattedName(long accountID, string email)
		{
			string result = null;
			// Wraps the single email in an array, so the session check and lookup happen in
			// GetFormattedNames. A null or empty result gives null, otherwise the first name is
			// returned. For example, one email that yields one name returns that name.
			var names = GetFormattedNames(accountID, new string[] { email });
			if (names != null && names.Length > 0)
			{
				result = names[0];
			}	
			return result;
		}

		[WebMethod(EnableSession = true)]
		public string[] GetFormattedNames(long accountID, string[] emails)
		{
			ValidateSession(accountID);
			// The logic's array is returned unchanged.
			return GlobalSettings.Logic.PrincipalLogic.GetFormattedNames(emails);
		}
	}
}
