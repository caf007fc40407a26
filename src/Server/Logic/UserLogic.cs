using System;
using System.Collections.Generic;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    public class UserLogic : PrincipalLogic
    {
        /// <summary>
        /// The principals the user has delegated rights on itself to.
        /// </summary>
        public EntityIDDataSet GetDelegates(long principalID)
        {
            EntityIDDataSet ids = new EntityIDDataSet();
            foreach (PrincipalDataSet.ABAccessRightsRow right in ((PrincipalDataSet)GetPrincipal(principalID).Data).ABAccessRights)
            {
                if (!right.IsRightsNull() && right.Rights != 0)
                {
                    ids.IDS.AddIDSRow(right.PrincipalIDWithRights, 0);
                }
            }
            return ids;
        }

        /// <summary>
        /// The users who have delegated rights on themselves to the principal.
        /// </summary>
        public EntityNameDataSet GetDelegatedUsers(long principalID)
        {
            PrincipalDataSet ds = new PrincipalDataSet();
            EntityStore.Fill(ds.ABPrincipals, EntityStore.Select(ds.ABPrincipals,
                "PrincipalID IN (SELECT PrincipalID FROM ABAccessRights WHERE PrincipalIDWithRights = @p0 AND Rights <> 0) ORDER BY PrincipalID"), principalID);
            EntityNameDataSet names = new EntityNameDataSet();
            foreach (PrincipalDataSet.ABPrincipalsRow row in ds.ABPrincipals)
            {
                names.List.AddListRow(row.PrincipalID, row["PrincipalName"] as string, row.IsTimestampNull() ? 0 : row.Timestamp);
            }
            return names;
        }

        /// <summary>
        /// The users between two sort indexes (both included), and the count of all users. A user's
        /// sort index is its place, from 0, among the users who can sign in, oldest first.
        /// </summary>
        public UserResolver.UserInfo[] GetResolverUsers(int startIndex, int endIndex, out int totalCount)
        {
            PrincipalDataSet ds = new PrincipalDataSet();
            EntityStore.Fill(ds.ABPrincipals, EntityStore.Select(ds.ABPrincipals, "PrincipalType = @p0 AND LoginName IS NOT NULL ORDER BY PrincipalID"), (int)PrincipalTypeEnum.User);
            totalCount = ds.ABPrincipals.Count;
            List<UserResolver.UserInfo> users = new List<UserResolver.UserInfo>();
            for (int i = Math.Max(startIndex, 0); i <= endIndex && i < totalCount; i++)
            {
                PrincipalDataSet.ABPrincipalsRow row = ds.ABPrincipals[i];
                users.Add(new UserResolver.UserInfo { UserID = row.PrincipalID, Name = row["PrincipalName"] as string, Email = row["Email"] as string, SortIndex = i });
            }
            return users.ToArray();
        }

        /// <summary>
        /// The principals of the e-mail addresses that are known (with create, all of them).
        /// </summary>
        public List<Principal> PrincipalsByEmail(string[] emails, bool create)
        {
            List<Principal> principals = new List<Principal>();
            foreach (string email in emails)
            {
                Principal principal = PrincipalByEmail(email, create);
                if (principal != null)
                {
                    principals.Add(principal);
                }
            }
            return principals;
        }

        public bool AuthenticateUser(long userID, string password)
        {
            return UsersLogic.IsOldPasswordOk(userID, password);
        }
    }
}
