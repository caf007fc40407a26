/*
 * Prepares the server at start-up. Setup first empties all registered caches and sets the logic
 * object, then creates the data directory when one is configured. Inside one transaction it
 * creates the tables of every server DataSet, adds the fixed principals and folders, adds the user
 * items search and, when the configured admin login does not resolve, creates that administrator.
 * Each add first checks the store and inserts only when the row is missing, so running Setup again
 * does not duplicate rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.Common.StaticFields;
using SelraNia.Server.Logic;

namespace SelraNia.Server.Data
{
    /// <summary>
    /// Readies the server at application start: the logic classes, the database's tables and the
    /// rows the code assumes exist.
    /// </summary>
    public static class ServerSetup
    {
        /// <summary>
        /// The fixed ID of the System principal that Setup adds.
        /// </summary>
        public const long SYSTEM_PRINCIPAL_ID = 1;

        /// <summary>
        /// The folder that folders are created under unless another is named.
        /// </summary>
        public const long ROOT_FOLDER_ID = 100;

        /// <summary>
        /// The folder of the documents that a user moved to the recycle bin.
        /// </summary>
        public const long RECYCLE_FOLDER_ID = 101;

        /// <summary>
        /// The DataSets whose tables the database holds: those of SelraNia.Common.DataSets, with
        /// their AB tables.
        /// </summary>
        private static IEnumerable<DataSet> ServerDataSets()
        {
            // Scans this assembly with reflection. Each matching type needs a public parameterless
            // constructor for Activator.CreateInstance to build it.
            foreach (Type type in typeof(ServerSetup).Assembly.GetTypes())
            {
                if (type.Namespace == typeof(PrincipalDataSet).Namespace && type.IsSubclassOf(typeof(DataSet)))
                {
                    yield return (DataSet)Activator.CreateInstance(type);
                }
            }
        }

        public static void Setup()
        {
            // Runs first, so caches filled before a repeated setup do not survive it.
            StaticFields.Reset();
            GlobalSettings.Logic = new ServerLogic();
            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
            if (dataDirectory != null)
            {
                Directory.CreateDirectory(dataDirectory);
            }

            ConnectionContext conn = ConnectionContext.Current;
            conn.Open();
            try
            {
                conn.BeginTransaction();
                foreach (DataSet ds in ServerDataSets())
                {
                    EntityStore.CreateTables(ds);
                }
                // Both principals are added only when their IDs load nothing.
                AddPrincipal(SYSTEM_PRINCIPAL_ID, "System", PrincipalTypeEnum.System, null, false);
                AddPrincipal(GeneralLogic.DEFAULT_ACCOUNT_ID, "Default account", PrincipalTypeEnum.User, null, false);
                AddFolder(ROOT_FOLDER_ID, "Root");
                AddFolder(RECYCLE_FOLDER_ID, "Recycle");
                SearchLogic.AddUserItemsSearch();

                string login = ConfigReader.GetValue("AdminLoginName", "admin");
                try
                {
                    // A LogicException from this lookup is taken to mean the login has no account
                    // yet.
                    PrincipalLogic.GetAccountIDByName(login);
                }
                catch (LogicException)
                {
                    // The administrator gets a new ID from the principals table instead of a fixed
                    // one.
                    long adminID = EntityStore.NewID(new PrincipalDataSet().ABPrincipals);
                    AddPrincipal(adminID, login, PrincipalTypeEnum.User, login, true);
                    // With no AdminPassword setting, the password is set to the empty string.
                    UsersLogic.ChangePassword(adminID, ConfigReader.GetValue("AdminPassword", string.Empty));
                    // The administrator may act for the default account, whose settings are everyone's defaults.
                    PrincipalDataSet account = EntityStore.Load<PrincipalDataSet>(GeneralLogic.DEFAULT_ACCOUNT_ID);
                    account.ABAccessRights.AddABAccessRightsRow(account.ABPrincipals[0], adminID, (int)UserAccessRightsEnum.Delegate);
                    EntityStore.Save(account);
                }
                conn.Commit();
            }
            finally
            {
                conn.Close();
            }
        }

        private static void AddFolder(long id, string name)
        {
            // Inserts the folder only when its ID loads nothing, so an existing folder keeps its
            // stored values.
            if (EntityStore.Load<FolderDataSet>(id) == null)
            {
                FolderDataSet folders = new FolderDataSet();
                folders.ABFolders.AddABFoldersRow(id, 0, name, 0, 0);
                EntityStore.Save(folders);
            }
        }

        private static void AddPrincipal(long id, string name, PrincipalTypeEnum type, string loginName, bool isAdministrator)
        {
            if (EntityStore.Load<PrincipalDataSet>(id) == null)
            {
                PrincipalDataSet ds = new PrincipalDataSet();
                ds.ABPrincipals.AddABPrincipalsRow(id, 0, name, (int)type, null, loginName, null, isAdministrator, null, null, null);
                EntityStore.Save(ds);
            }
        }
    }
}
