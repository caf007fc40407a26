using System;
using System.Collections.Generic;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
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

        public Principal GetPrincipal(long principalID)
        {
            return PrincipalCache.GetPrincipal(principalID);
        }

        public List<Principal> GetPrincipals(long[] principalIDs)
        {
            return PrincipalCache.GetPrincipals(principalIDs);
        }

        /// <summary>
        /// The principal with the e-mail address; with create, a new user when there is none.
        /// </summary>
        public Principal PrincipalByEmail(string email, bool create) => throw new NotImplementedException();

        public CSettingsDataSet UpdateSettings(CSettingsDataSet settings) => throw new NotImplementedException();

        /// <summary>
        /// The display names of the e-mail addresses' principals, in their order.
        /// </summary>
        public string[] GetFormattedNames(string[] emails) => throw new NotImplementedException();

        public Principal SetProperty(long principalID, string section, string key, string value) => throw new NotImplementedException();

        public string GetProperty(long principalID, string section, string key, string defaultValue) => throw new NotImplementedException();

        public Properties GetProperties(long principalID) => throw new NotImplementedException();

        public Principal SetProperties(long principalID, string properties) => throw new NotImplementedException();

        public EntityIDDataSet GetFolders(long principalID) => throw new NotImplementedException();

        public EntityIDDataSet GetDirtyCountByFolder(long principalID) => throw new NotImplementedException();

        public long[] GetContainingGroups(long principalID, bool alsoNested, bool forceRequery) => throw new NotImplementedException();
    }
}
