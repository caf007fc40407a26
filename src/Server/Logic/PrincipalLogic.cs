using SelraNia.Common.DataSets;
using SelraNia.Common.Logging;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    public class PrincipalLogic
    {
        /// <summary>
        /// The ID of the user with this login name (case ignored).
        /// </summary>
        public static long GetAccountIDByName(string userName)
        {
            PrincipalDataSet ds = new PrincipalDataSet();
            EntityStore.Fill(ds.ABPrincipals, EntityStore.Select(ds.ABPrincipals, "LoginName = @p0 COLLATE NOCASE"), userName);
            if (ds.ABPrincipals.Count == 0)
            {
                throw new LogicException(string.Format("Unknown user '{0}'.", userName), ServerErrorCodes.GeneralError);
            }
            return ds.ABPrincipals[0].PrincipalID;
        }
    }
}
