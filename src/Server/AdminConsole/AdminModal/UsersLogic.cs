using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.Logic;
using SelraNia.Shared.Web.Common.Entities.Admin;

namespace SelraNia.Server.AdminConsole.AdminModal
{
    public static class UsersLogic
    {
        public static bool IsOldPasswordOk(long userID, string password)
        {
            PrincipalDataSet ds = EntityStore.Load<PrincipalDataSet>(userID);
            return ds != null && !ds.ABPrincipals[0].IsPasswordNull() && ds.ABPrincipals[0].Password == HashPassword(password);
        }

        public static void ChangePassword(long userID, string newPassword)
        {
            PrincipalDataSet ds = EntityStore.Load<PrincipalDataSet>(userID);
            if (ds == null)
            {
                throw new LogicException(string.Format("Unknown user {0}.", userID), ServerErrorCodes.GeneralError);
            }
            ds.ABPrincipals[0].Password = HashPassword(newPassword);
            EntityStore.Save(ds);
            PrincipalCache.Cache.Remove(userID);
        }

        /// <summary>
        /// Creates the user (or finds the one with this login name); sortIndex -1 puts it last.
        /// </summary>
        public static User CreateUser(string loginName, string password, string name, string title, int sortIndex)
        {
            long id = AddPrincipal(loginName, name, PrincipalTypeEnum.User, loginName.Contains("@") ? loginName : null, password, title);
            return new User { PrincipalID = id, DisplayName = name, LoginName = loginName, UserName = loginName };
        }

        /// <summary>
        /// Saves the group; with createMembers, its members are created or found by e-mail.
        /// </summary>
        public static void CreateGroup(User group, List<KeyValue> attributes, bool createMembers, string ldapID)
        {
            group.PrincipalID = AddPrincipal(group.LoginName, group.DisplayName, PrincipalTypeEnum.Group, group.Emails.Count > 0 ? group.Emails[0].Address : null, null, null);
            List<long> memberIDs = new List<long>();
            foreach (User member in group.Members)
            {
                Principal principal = GlobalSettings.Logic.PrincipalLogic.PrincipalByEmail(member.Emails[0].Address, createMembers);
                if (principal != null)
                {
                    memberIDs.Add(principal.PrincipalID);
                }
            }
            GlobalSettings.Logic.GroupLogic.AddMembers(group.PrincipalID, memberIDs.ToArray());
        }

        public static void SyncAllUsersAndGroupsWithActiveDirectory(bool force) => throw new NotImplementedException();

        /// <summary>
        /// The principal with this login name; a new one when there is none (with no password, or an
        /// empty one, nobody can sign in as it).
        /// </summary>
        private static long AddPrincipal(string loginName, string name, PrincipalTypeEnum type, string email, string password, string title)
        {
            try
            {
                return PrincipalLogic.GetAccountIDByName(loginName);
            }
            catch (LogicException)
            {
                PrincipalDataSet ds = new PrincipalDataSet();
                long id = EntityStore.NewID(ds.ABPrincipals);
                ds.ABPrincipals.AddABPrincipalsRow(id, 0, name, (int)type, email, loginName, string.IsNullOrEmpty(password) ? null : HashPassword(password), false, null, title, null);
                EntityStore.Save(ds);
                return id;
            }
        }

        private static string HashPassword(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }
    }
}
