/*
 * Group management members layered on PrincipalAPI. Every member is marked Obsolete with the error
 * flag set, so any code compiled against it fails to build. None carries WebMethod, so ASMX does
 * not publish them as operations. The working members check the session for accountID first, then
 * forward to GlobalSettings.Logic.GroupLogic and unwrap the returned entity's Data as a dataset.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using SelraNia.Common.Config;
using SelraNia.Common.Entities;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;

namespace SelraNia.Server.WebApp
{
	/// <summary>
	/// Summary description for GroupAPI
	/// </summary>
	[WebService(Namespace = "http://vendor.example/webservices/")]
	[ToolboxItem(false)]
	public class GroupAPI : PrincipalAPI
	{
		[Obsolete("Deprecated method.", true)]
		public PrincipalDataSet CreateGroup(long accountID, string name, GroupDetails details)
		{
			ValidateSession(accountID);
			// The result of GroupLogic.CreateGroup is passed to PrincipalCache.GetPrincipal, and
			// the cached entity's Data is cast to PrincipalDataSet. details and its
			// GroupPrincipalsDetails are dereferenced here, so neither can be null.
			return (PrincipalDataSet) PrincipalCache.GetPrincipal(GlobalSettings.Logic.GroupLogic.CreateGroup(name, details.GroupPrincipalsDetails.Emails, details.CanCreateDoc, details.CanReceiveDoc, details.GroupPrincipalsDetails.LdapID)).Data;
		}

		[Obsolete("Deprecated method.", true)]
		public int GetMemberCount(long accountID, long groupID)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.GroupLogic.GetMemberCount(groupID);
		}

		[Obsolete("Deprecated method.", true)]
		public EntityIDDataSet GetMembers(long accountID, long groupID)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.GroupLogic.GetMembers(groupID);
		}

		[Obsolete("Deprecated method.", true)]
		public PrincipalDataSet AddMember(long accountID, long groupID, long principalID)
		{
			return null;
		}

		[Obsolete("Deprecated method.", true)]
		public PrincipalDataSet AddMembers(long accountID, long groupID, long[] principalIDs)
		{
			ValidateSession(accountID);
			return (PrincipalDataSet) GlobalSettings.Logic.GroupLogic.AddMembers(groupID, principalIDs).Data;
		}

		[Obsolete("Deprecated method.", true)]
		public PrincipalDataSet RemoveMember(long accountID, long groupID, long principalID)
		{
			// Wraps the single id in a one-element array, so the session check and the removal
			// both happen in RemoveMembers.
			return RemoveMembers(accountID, groupID, new long[] {principalID});
		}

		[Obsolete("Deprecated method.", true)]
		public PrincipalDataSet RemoveMembers(long accountID, long groupID, long[] principalIDs)
		{
			ValidateSession(accountID);
			return (PrincipalDataSet) GlobalSettings.Logic.GroupLogic.RemoveMembers(groupID, principalIDs).Data;
		}

		[Obsolete("Deprecated method.", true)]
		public PrincipalDataSet GetGroup(long accountID, long groupID)
		{
			ValidateSession(accountID);
			return (PrincipalDataSet) GlobalSettings.Logic.GroupLogic.GetPrincipal(groupID).Data;
		}

		[Obsolete("Deprecated method.", true)]
		public PrincipalDataSet GetGroups(long accountID, long[] groupIDs)
		{
			ValidateSession(accountID);
			// Entity.MergeList combines the list of group entities from the logic into one
			// PrincipalDataSet.
			return Entity.MergeList<PrincipalDataSet, Principal>(GlobalSettings.Logic.GroupLogic.GetPrincipals(groupIDs));
		}
	}
}
