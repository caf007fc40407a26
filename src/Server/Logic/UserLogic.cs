using System;
using System.Collections.Generic;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Server.AdminConsole.AdminModal;

namespace SelraNia.Server.Logic
{
    public class UserLogic : PrincipalLogic
    {
        /// <summary>
        /// The principals the user has delegated rights on itself to.
        /// </summary>
        public EntityIDDataSet GetDelegates(long principalID) => throw new NotImplementedException();

        /// <summary>
        /// The users who have delegated rights on themselves to the principal.
        /// </summary>
        public EntityNameDataSet GetDelegatedUsers(long principalID) => throw new NotImplementedException();

        /// <summary>
        /// The users between two sort indexes, and the count of all users.
        /// </summary>
        public UserResolver.UserInfo[] GetResolverUsers(int startIndex, int endIndex, out int totalCount) => throw new NotImplementedException();

        public List<Principal> PrincipalsByEmail(string[] emails, bool create) => throw new NotImplementedException();

        public bool AuthenticateUser(long userID, string password)
        {
            return UsersLogic.IsOldPasswordOk(userID, password);
        }
    }
}
