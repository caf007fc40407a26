using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Server.Data;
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
        public static User CreateUser(string loginName, string password, string name, string title, int sortIndex) => throw new NotImplementedException();

        /// <summary>
        /// Saves the group; with createMembers, its members are created or found by e-mail.
        /// </summary>
        public static void CreateGroup(User group, List<KeyValue> attributes, bool createMembers, string ldapID) => throw new NotImplementedException();

        public static void SyncAllUsersAndGroupsWithActiveDirectory(bool force) => throw new NotImplementedException();

        private static string HashPassword(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }
    }
}
