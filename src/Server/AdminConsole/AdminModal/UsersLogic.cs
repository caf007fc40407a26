using System;
using System.Security.Cryptography;
using System.Text;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Server.Data;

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

        private static string HashPassword(string password)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password)));
            }
        }
    }
}
