/*
 * Looks up principals by login name or e-mail address, keeps an account's settings and properties,
 * and lists folders, dirty counts per folder and group memberships. Reads of a whole principal go
 * through PrincipalCache, while writes load a PrincipalDataSet through EntityStore, save it and
 * then remove that principal from PrincipalCache.Cache, so the next GetPrincipal returns the
 * stored values. Properties are kept as one XML string that GetProperties parses and SetProperties
 * writes whole.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.AdminConsole.AdminModal;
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
            // COLLATE NOCASE makes "Admin" match "admin"; when several rows match, the first one
            // filled is taken.
            EntityStore.Fill(ds.ABPrincipals, EntityStore.Select(ds.ABPrincipals, "LoginName = @p0 COLLATE NOCASE"), userName);
            if (ds.ABPrincipals.Count == 0)
            {
                // An unknown name throws rather than returning an ID, so callers get no 0 or -1 to
                // test for.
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
        /// The principal with the e-mail address; with create, a new user when there is none and the
        /// string is an e-mail address.
        /// </summary>
        public Principal PrincipalByEmail(string email, bool create)
        {
            PrincipalDataSet ds = new PrincipalDataSet();
            EntityStore.Fill(ds.ABPrincipals, EntityStore.Select(ds.ABPrincipals, "Email = @p0 COLLATE NOCASE"), email);
            // A user is created only when nothing matched, create is true and the string has
            // exactly one @ with no whitespace and text on both sides: "a@b" passes, while "a@b@c"
            // and "a b@c" do not.
            if (ds.ABPrincipals.Count == 0 && create && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+$"))
            {
                // The new user is read back through the cache, so the returned Principal has the
                // same form as the one a lookup returns.
                return GetPrincipal(UsersLogic.CreateUser(email, string.Empty, email, string.Empty, -1).PrincipalID);
            }
            return ds.ABPrincipals.Count == 0 ? null : GetPrincipal(ds.ABPrincipals[0].PrincipalID);
        }

        /// <summary>
        /// Adds or replaces the settings of the session's account; gives back all its settings.
        /// </summary>
        public CSettingsDataSet UpdateSettings(CSettingsDataSet settings)
        {
            long accountID = CommonSessionInfo.GetThreadSession().AccountID;
            PrincipalDataSet ds = EntityStore.Load<PrincipalDataSet>(accountID);
            foreach (CSettingsDataSet.SettingsRow setting in settings.Settings)
            {
                // A key the account lacks gets a new row with a null value, which the next line
                // overwrites.
                PrincipalDataSet.ABSettingsRow row = ds.ABSettings.FindByPrincipalIDSettingKey(accountID, setting.SettingKey);
                if (row == null)
                {
                    // The new row needs the account's principal row as its parent, so this relies
                    // on Load having filled ABPrincipals[0].
                    row = ds.ABSettings.AddABSettingsRow(ds.ABPrincipals[0], setting.SettingKey, null);
                }
                // Copying through the indexer carries a DBNull value across as it is, where the
                // typed property would throw on it.
                row["SettingValue"] = setting["SettingValue"];
            }
            EntityStore.Save(ds);
            // Dropped after the save, so a cached Principal holding the old settings is not served
            // again.
            PrincipalCache.Cache.Remove(accountID);
            return DataUtil.GetSettingsDataSet(accountID);
        }

        /// <summary>
        /// The display names of the e-mail addresses' principals, in their order.
        /// </summary>
        public string[] GetFormattedNames(string[] emails)
        {
            return Array.ConvertAll(emails, email =>
            {
                Principal principal = PrincipalByEmail(email, false);
                // An address without a principal, or whose principal has an empty name, stands for
                // itself.
                return principal == null || principal.PrincipalName == string.Empty ? email : principal.PrincipalName;
            });
        }

        public Principal SetProperty(long principalID, string section, string key, string value)
        {
            // One key is changed by reading all properties, setting the key and writing the whole
            // XML back.
            Properties properties = GetProperties(principalID);
            properties.Set(section, key, value);
            return SetProperties(principalID, properties.ToXml());
        }

        public string GetProperty(long principalID, string section, string key, string defaultValue)
        {
            return GetProperties(principalID).Get(section, key, defaultValue);
        }

        public Properties GetProperties(long principalID)
        {
            PrincipalDataSet.ABPrincipalsRow row = GetPrincipal(principalID).PrincipalRow;
            // A null Properties column is passed on as null.
            return new Properties(row.IsPropertiesNull() ? null : row.Properties);
        }

        public Principal SetProperties(long principalID, string properties)
        {
            PrincipalDataSet ds = EntityStore.Load<PrincipalDataSet>(principalID);
            // The given string is parsed into Properties and stored as the XML that ToXml writes,
            // not as given.
            ds.ABPrincipals[0].Properties = new Properties(properties).ToXml();
            EntityStore.Save(ds);
            PrincipalCache.Cache.Remove(principalID);
            return GetPrincipal(principalID);
        }

        /// <summary>
        /// The IDs and timestamps of the principal's folders and of those shared by all.
        /// </summary>
        public EntityIDDataSet GetFolders(long principalID)
        {
            // PrincipalID 0 marks the folders shared by all principals.
            return EntityReader.GetIDs(new FolderDataSet().ABFolders, "PrincipalID IN (0, @p0)", principalID);
        }

        /// <summary>
        /// For each folder holding documents that are dirty for the principal, the folder's ID and
        /// (in TStamp) their count.
        /// </summary>
        public EntityIDDataSet GetDirtyCountByFolder(long principalID)
        {
            EntityIDDataSet result = new EntityIDDataSet();
            // The join on both DocID and PrincipalID counts only this principal's dirty entries,
            // and TStamp carries the count; folders without any are left out.
            EntityStore.Fill(result.IDS, "SELECT f.FolderID AS EntityID, COUNT(*) AS TStamp FROM ABDocFolders f JOIN ABDocUsers u" +
                " ON u.DocID = f.DocID AND u.PrincipalID = f.PrincipalID WHERE f.PrincipalID = @p0 AND u.Dirty = 1 GROUP BY f.FolderID", principalID);
            return result;
        }

        /// <summary>
        /// The groups the principal is a member of; alsoNested adds the groups that contain those.
        /// </summary>
        public long[] GetContainingGroups(long principalID, bool alsoNested, bool forceRequery)
        {
            List<long> groups = new List<long>();
            List<long> members = new List<long> { principalID };
            // members grows inside the loop, so this is a breadth-first walk, and because groups
            // skips repeats, a cycle ends it. Example: 5 in group 10, 10 in 20 and 20 in 10 gives
            // members [5, 10, 20] and groups [10, 20]. Without alsoNested only the principal
            // itself is queried.
            for (int i = 0; i < members.Count; i++)
            {
                PrincipalDataSet ds = new PrincipalDataSet();
                EntityStore.Fill(ds.ABGroupMembers, EntityStore.Select(ds.ABGroupMembers, "PrincipalID = @p0"), members[i]);
                foreach (PrincipalDataSet.ABGroupMembersRow row in ds.ABGroupMembers)
                {
                    if (!groups.Contains(row.GroupID))
                    {
                        groups.Add(row.GroupID);
                        if (alsoNested)
                        {
                            members.Add(row.GroupID);
                        }
                    }
                }
            }
            return groups.ToArray();
        }
    }
}
