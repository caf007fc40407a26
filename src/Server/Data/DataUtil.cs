using System;
using System.Collections.Generic;
using System.Data;
using SelraNia.Common.ClientDataSets;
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
        public static CDocDataSet ConvertToClientDocDataSet(Doc doc)
        {
            CDocDataSet ds = new CDocDataSet();
            CopyToClient(doc.Data, ds);
            return ds;
        }

        public static CDocDataSet[] ConvertToClientDocDataSet(List<Doc> docs)
        {
            return docs.ConvertAll(ConvertToClientDocDataSet).ToArray();
        }

        /// <summary>
        /// With the activities after lastActivityID, at most activityCount of them.
        /// </summary>
        public static CDocDataSet[] ConvertToClientDocDataSet(List<Doc> docs, ClientDataSetOptions options, long lastActivityID, int activityCount) => throw new NotImplementedException();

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
            if (accountID == 0)
            {
                accountID = CommonSessionInfo.GetThreadSession().AccountID;
            }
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
                if (source == null)
                {
                    continue;
                }
                foreach (DataRow row in source.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    DataRow copy = target.NewRow();
                    foreach (DataColumn column in source.Columns)
                    {
                        if (target.Columns.Contains(column.ColumnName))
                        {
                            copy[column.ColumnName] = row[column];
                        }
                    }
                    target.Rows.Add(copy);
                }
            }
        }
    }
}
