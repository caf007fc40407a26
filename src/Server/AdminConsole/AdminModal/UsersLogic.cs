using System;
using System.Collections.Generic;
using System.Linq;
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
using SelraNia.Stubs;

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
        /// Creates the user (or finds the one with this e-mail address or login name); sortIndex -1 puts it last.
        /// </summary>
        public static User CreateUser(string loginName, string password, string name, string title, int sortIndex)
        {
            string email = loginName.Contains("@") ? loginName : null;
            Principal known = email == null ? null : GlobalSettings.Logic.PrincipalLogic.PrincipalByEmail(email, false);
            long id = known != null ? known.PrincipalID : AddPrincipal(loginName, name, PrincipalTypeEnum.User, email, password, title);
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

        /// <summary>
        /// Creates the directory's users and groups that are missing (with no password) and updates the
        /// names and e-mail addresses of the others; a group's members become those of the directory.
        /// The users come first, so that the members are found by their e-mail addresses.
        /// </summary>
        /// <param name="force">Each synchronisation reads the whole directory (the stand-in in stubs/).</param>
        public static void SyncAllUsersAndGroupsWithActiveDirectory(bool force)
        {
            List<User> principals = ActiveDirectory.ReadAll();
            DocLogic.Transaction(() =>
            {
                foreach (User principal in principals.OrderBy(p => p.IsGroup))
                {
                    if (principal.IsGroup)
                    {
                        CreateGroup(principal, new List<KeyValue>(), true, principal.LoginName);
                        List<string> emails = principal.Members.ConvertAll(member => member.Emails[0].Address.ToLowerInvariant());
                        long[] members = Array.ConvertAll(GlobalSettings.Logic.GroupLogic.GetMembers(principal.PrincipalID).IDS.Select(), row => (long)row["EntityID"]);
                        GlobalSettings.Logic.GroupLogic.RemoveMembers(principal.PrincipalID,
                            Array.FindAll(members, id => !emails.Contains(PrincipalCache.GetPrincipal(id).EmailPrimary.ToLowerInvariant())));
                    }
                    else
                    {
                        principal.PrincipalID = CreateUser(principal.LoginName, null, principal.DisplayName, null, -1).PrincipalID;
                    }
                    PrincipalDataSet ds = EntityStore.Load<PrincipalDataSet>(principal.PrincipalID);
                    ds.ABPrincipals[0].PrincipalName = principal.DisplayName;
                    ds.ABPrincipals[0]["Email"] = principal.Emails.Count > 0 ? principal.Emails[0].Address : (object)DBNull.Value;
                    EntityStore.Save(ds);
                    PrincipalCache.Cache.Remove(principal.PrincipalID);
                }
            });
        }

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
