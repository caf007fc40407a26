/*
 * Exposes user and group operations to client components over SOAP with session state enabled.
 * Nearly every operation first calls the inherited ValidateSession with the caller's account ID.
 * It then delegates to UsersLogic or to the user and principal logic reached through
 * GlobalSettings, and returns principal data as a PrincipalDataSet. The password change verifies
 * the old password in place of a session check. Group creation turns every failure into a false
 * result instead of an exception.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Security;
using System.Web.Services;
using SelraNia.Common;
using SelraNia.Common.API;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Shared.Web.Common.Entities.Admin;

namespace SelraNia.Server.WebApp
{
	/// <summary>
	/// Provides a Web user API for core client components 
	/// </summary>
	[WebService(Namespace = "http://selrania.com/webservices/")]
	[ToolboxItem(false)]
	public class UserAPI : PrincipalAPI
	{
		/// <summary>
		/// Create a new ActiveDirectory user
		/// </summary>
		/// <param name="accountID">accout id</param>
		/// <param name="email">email</param>
		/// <returns>PrincipalID</returns>
		[WebMethod(EnableSession = true, MessageName = "CreateUserByEmail")]
		public long CreateUser(long accountID, string email)
		{
			ValidateSession(accountID);
			// The email fills both the login name and the name, while password and title are empty
			// strings. The final argument is -1, as in the other CreateUser overload.
			var user = UsersLogic.CreateUser(email, string.Empty, email, string.Empty, -1);
			return user.PrincipalID;
		}

		/// <summary>
		/// Create a new DB user
		/// </summary>
		/// <param name="accountID">account id </param>
		/// <param name="loginName">login name </param>
		/// <param name="password">password </param>
		/// <param name="name">name</param>
		/// <param name="title">title </param>
		/// <returns>PrincipalID</returns>
		[WebMethod(EnableSession = true, MessageName = "CreateUserWithPassword")]
		public long CreateUser(long accountID, string loginName, string password, string name, string title)
		{
			ValidateSession(accountID);

			// All five values are passed as given, and only the new user's PrincipalID goes back
			// to the caller.
			Shared.Web.Common.Entities.Admin.User user = UsersLogic.CreateUser(loginName, password, name, title, -1);

			return user.PrincipalID;
		}

		/// <summary>
		/// Gets a PrincipalDataSet with the specified user details.
		/// </summary>
		/// <param name="accountID">The ID of the user requesting this information.</param>
		/// <param name="userID">ID of the requested user</param>
		/// <returns>PrincipalDataSet</returns>
		[WebMethod(EnableSession = true)]
		public PrincipalDataSet GetUser(long accountID, long userID)
		{
			ValidateSession(accountID, true);

			// This uses the two-argument ValidateSession with true, as GetCurrentUserID does. Data
			// is cast with as, so a value of another type comes back as null instead of throwing.
			return GlobalSettings.Logic.UserLogic.GetPrincipal(userID).Data as PrincipalDataSet;
		}

		/// <summary>
		/// Gets the current user's ID
		/// </summary>
		/// <returns>current user ID</returns>
		[WebMethod(EnableSession = true)]
		public long GetCurrentUserID()
		{
			// Passes 0 as the account ID and reads the ID from the Principal that ValidateSession
			// returns, so the caller sends no ID of its own.
			Principal requestingUser = ValidateSession(0, true);

			return requestingUser.UserID;
		}

		/// <summary>
		/// Gets a PrincipalDataSet with the specified users details.
		/// </summary>
		/// <param name="accountID">The ID of the user requesting this information.</param>
		/// <param name="userIDs">List of the requested user IDs</param>
		/// <returns></returns>
		[WebMethod(EnableSession = true)]
		public PrincipalDataSet GetUsers(long accountID, long[] userIDs)
		{
			ValidateSession(accountID);

			// Every principal found for userIDs is merged by Entity.MergeList into one
			// PrincipalDataSet.
			return
				Entity.MergeList<PrincipalDataSet, Principal>(GlobalSettings.Logic.UserLogic.GetPrincipals(userIDs));
		}

		/// <summary>
		/// Gets UserInfo array for a specified users range
		/// </summary>
		/// <param name="accountID">The ID of the user requesting this information</param>
		/// <param name="startIndex">start sort index</param>
		/// <param name="endIndex">end sort index</param>
		/// <param name="totalCount">total number of users</param>
		/// <returns>UserInfo</returns>
		[WebMethod(EnableSession = true)]
		public UserResolver.UserInfo[] GetResolverUsers(long accountID, int startIndex, int endIndex, out int totalCount)
		{
			ValidateSession(accountID);

			// The logic layer fills totalCount; startIndex and endIndex pass through with no range
			// check here.
			return GlobalSettings.Logic.UserLogic.GetResolverUsers(startIndex, endIndex, out totalCount);
		}

		/// <summary>
		/// Gets a PrincipalDataSet with the user specified by his email
		/// </summary>
		/// <param name="accountID">The ID of the user requesting this information.</param>
		/// <param name="email">Email address of the requested user</param>
		/// <returns>PrincipalDataSet</returns>
		[WebMethod(EnableSession = true)]
		public PrincipalDataSet UsersByEmail(long accountID, string email)
		{
			ValidateSession(accountID);

			var user = GlobalSettings.Logic.PrincipalLogic.PrincipalByEmail(email, false);
			// An unknown email yields an empty PrincipalDataSet rather than null, so callers can
			// read its tables without a null check.
			if (user == null)
			{
				return new PrincipalDataSet();
			}
			// Only PrincipalID is set on the new FullPrincipal, so that ID is all the converter is
			// given to build the returned data from.
			return Shared.Web.Common.Converters.FullPrincipalToUser.Convert(new FullPrincipal { PrincipalID = user.PrincipalID }).Data as PrincipalDataSet;
		}

		/// <summary>
		/// Gets a PrincipalDataSet with the users specified by emails
		/// </summary>
		/// <param name="accountID">The ID of the user requesting this information.</param>
		/// <param name="emails">The string[] of emails</param>
		/// <returns>PrincipalDataSet</returns>
		[WebMethod(EnableSession = true)]
		public PrincipalDataSet UsersByEmails(long accountID, string[] emails)
		{
			ValidateSession(accountID);

			return
				Entity.MergeList<PrincipalDataSet, Principal>(GlobalSettings.Logic.UserLogic.PrincipalsByEmail(emails, false));
		}

		/// <summary>
		/// Change user's password
		/// </summary>
		/// <param name="accountID">id of the user which need to be changed his password</param>
		/// <param name="oldPasssword">user's current password</param>
		/// <param name="newPassword">user's new password</param>
		/// <returns>true/false for success/failed</returns>
		[WebMethod(EnableSession = true)]
		public bool UserChangePassword(long accountID, string oldPasssword, string newPassword)
		{
			// ChangePassword runs only when AuthenticateUser accepts the old password. The same
			// flag is returned, so a wrong old password gives false and changes nothing.
			bool res = GlobalSettings.Logic.UserLogic.AuthenticateUser(accountID, oldPasssword);

			if (res)
			{
				UsersLogic.ChangePassword(accountID, newPassword);
			}

			return res;
		}

		/// <summary>
		/// Create new group
		/// </summary>
		/// <param name="accountID">ID of the requesting user.</param>
		/// <param name="groupName">Group's name.</param>
		/// <param name="groupMail">Group's email.</param>
		/// <param name="MembersMails">Group's members mail.</param>
		/// <returns>true/false for success/failed</returns>
		[WebMethod(EnableSession = true)]
		public bool CreateGroupWithMembers(long accountID, string groupName, string groupMail, string[] MembersMails)
		{
			bool Result = false;
			// ValidateSession sits inside this try. A rejected session, like any other exception,
			// is therefore logged and reported as false instead of reaching the caller.
			try
			{
				//Validate session.
				ValidateSession(accountID);

				//Create Group
				User group = new User()
				{
					DisplayName = groupName,
					UserName = groupMail,
					LoginName = groupMail,
					Emails = new List<EmailItem>() { new EmailItem(groupMail) },
					IsDisabled = false,
					IsNT = true,
					IsGroup = true
				};

				//Create Members list
				MembersMails.ToList().ForEach(i =>
				{
					// Each member email becomes a non-group user whose display name, user name,
					// login name and only email are all that address. A null MembersMails makes
					// ToList throw, which also ends in false.
					group.Members.Add(new User()
					{
						DisplayName = i,
						UserName = i,
						LoginName = i,
						Emails = new List<EmailItem>() { new EmailItem(i) },
						IsDisabled = false,
						IsNT = true,
						IsGroup = false
					});
				});

				//Save the group
				UsersLogic.CreateGroup(group, new List<KeyValue>(), true, null);

				//Success
				Result = true;
			}
			catch (System.Exception ex)
			{
				//Failure
				Log.GetLog().Error("Failed to create the group " + groupName + ".", ex);
				Result = false;
			}

			return Result;
		}
	}
}
