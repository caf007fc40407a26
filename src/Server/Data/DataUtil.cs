using System;
using System.Collections.Generic;
using System.Data;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.Logic;

namespace SelraNia.Server.Data
{
    /// <summary>
    /// Conversions between the server's entities and DataSets and the client DataSets.
    /// </summary>
    public static class DataUtil
    {
        /// <summary>
        /// The document's rows, its users, and its dirty and deleted state for the current account.
        /// </summary>
        public static CDocDataSet ConvertToClientDocDataSet(Doc doc)
        {
            CDocDataSet ds = new CDocDataSet();
            CopyToClient(doc.Data, ds);
            DocDataSet.ABDocUsersRow user = doc.GetUserRow(Doc.Account(0), false);
            ds.Docs[0].Dirty = user != null && !user.IsDirtyNull() && user.Dirty;
            ds.Docs[0].Deleted = user != null && !user.IsDeletedNull() && user.Deleted;
            foreach (CDocDataSet.RightsRow right in ds.Rights)
            {
                AddUser(ds, right.PrincipalID);
            }
            return ds;
        }

        public static CDocDataSet[] ConvertToClientDocDataSet(List<Doc> docs)
        {
            return docs.ConvertAll(ConvertToClientDocDataSet).ToArray();
        }

        /// <summary>
        /// With the activities after lastActivityID, at most activityCount of them.
        /// </summary>
        /// <remarks>Only the documents that the current user may view; a negative count means all.</remarks>
        public static CDocDataSet[] ConvertToClientDocDataSet(List<Doc> docs, ClientDataSetOptions options, long lastActivityID, int activityCount)
        {
            List<CDocDataSet> result = new List<CDocDataSet>();
            foreach (Doc doc in docs.FindAll(d => d.CanViewDoc))
            {
                CDocDataSet ds = ConvertToClientDocDataSet(doc);
                foreach (Activity activity in doc.GetLatestActivities(lastActivityID, activityCount, false, false))
                {
                    CopyRows(activity.Data.Tables[0], ds.Activities);
                    CDocDataSet.ActivitiesRow row = ds.Activities[ds.Activities.Count - 1];
                    row.CanEdit = activity.CanEdit;
                    row.CanDelete = activity.CanDelete;
                    AddUser(ds, activity.CreatedBy);
                }
                result.Add(ds);
            }
            return result.ToArray();
        }

        private static void AddUser(CDocDataSet ds, long principalID)
        {
            Principal principal = PrincipalCache.GetPrincipal(principalID);
            if (principal != null && ds.Users.FindByPrincipalID(principalID) == null)
            {
                CopyRows(principal.Data.Tables[0], ds.Users);
            }
        }

        /// <summary>
        /// The default account's settings.
        /// </summary>
        public static CSettingsDataSet GetSettingsDataSet()
        {
            return GetSettingsDataSet(GeneralLogic.DEFAULT_ACCOUNT_ID);
        }

        /// <summary>
        /// The account's settings (0: the session's account) over the default account's.
        /// </summary>
        public static CSettingsDataSet GetSettingsDataSet(long accountID)
        {
            accountID = Doc.Account(accountID);
            CSettingsDataSet ds = new CSettingsDataSet();
            CopyToClient(PrincipalCache.GetPrincipal(GeneralLogic.DEFAULT_ACCOUNT_ID).Data, ds);
            CSettingsDataSet own = new CSettingsDataSet();
            CopyToClient(PrincipalCache.GetPrincipal(accountID).Data, own);
            ds.Merge(own);
            ds.AcceptChanges();
            return ds;
        }

        /// <summary>
        /// Copies the rows of each server table ABX into the client table X, column by column by name.
        /// </summary>
        internal static void CopyToClient(DataSet server, DataSet client)
        {
            client.EnforceConstraints = false;
            foreach (DataTable target in client.Tables)
            {
                DataTable source = server.Tables["AB" + target.TableName];
                if (source != null)
                {
                    CopyRows(source, target);
                }
            }
        }

        /// <summary>
        /// The server's Timestamp is the client's TStamp where the client has no Timestamp; binary data (attachments') is read apart.
        /// </summary>
        internal static void CopyRows(DataTable source, DataTable target)
        {
            foreach (DataRow row in source.Rows)
            {
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                DataRow copy = target.NewRow();
                foreach (DataColumn column in source.Columns)
                {
                    string name = column.ColumnName == EntityStore.TIMESTAMP && !target.Columns.Contains(column.ColumnName) ? "TStamp" : column.ColumnName;
                    if (target.Columns.Contains(name) && column.DataType != typeof(byte[]))
                    {
                        copy[name] = row[column];
                    }
                }
                target.Rows.Add(copy);
            }
        }
    }
}
