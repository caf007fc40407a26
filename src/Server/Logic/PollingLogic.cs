using System;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// What changed for a principal since it last asked.
    /// </summary>
    /// <remarks>ABPolling keeps, for each principal and document, the document's timestamp that the
    /// principal was last given.</remarks>
    public class PollingLogic
    {
        /// <summary>
        /// The documents the principal has a right on whose timestamp it was not given yet.
        /// </summary>
        private static EntityIDDataSet Changed(long principalID)
        {
            return EntityReader.GetIDs(new DocDataSet().ABDocs, "DocID IN (SELECT DocID FROM ABRights WHERE PrincipalID = @p0) AND NOT EXISTS (SELECT 1 FROM ABPolling" +
                " WHERE ABPolling.PrincipalID = @p0 AND ABPolling.DocID = ABDocs.DocID AND ABPolling.DocTimestamp = ABDocs.Timestamp)", principalID);
        }

        public bool HasUpdates(long principalID)
        {
            return Changed(principalID).IDS.Count > 0;
        }

        /// <summary>
        /// The documents changed for the principal (their IDs and timestamps), each change given once:
        /// null when nothing changed that it may view.
        /// </summary>
        public PollingDataSet GetUpdates(long principalID)
        {
            long principal = Doc.Account(principalID);
            PollingDataSet ds = new PollingDataSet();
            EntityStore.Fill(ds.ABPolling, EntityStore.Select(ds.ABPolling, "PrincipalID = @p0"), principal);
            foreach (EntityIDDataSet.IDSRow row in Changed(principal).IDS)
            {
                PollingDataSet.ABPollingRow given = ds.ABPolling.FindByPrincipalIDDocID(principal, row.EntityID) ?? ds.ABPolling.AddABPollingRow(principal, 0, row.EntityID, 0);
                given.DocTimestamp = row.TStamp;
            }
            PollingDataSet changes = (PollingDataSet)ds.GetChanges();
            if (changes == null)
            {
                return null;
            }
            EntityStore.Save(changes);
            foreach (PollingDataSet.ABPollingRow row in changes.ABPolling.Select())
            {
                if (!DocCache.GetDoc(row.DocID).CanViewDoc)
                {
                    changes.ABPolling.RemoveABPollingRow(row);
                }
            }
            return changes.ABPolling.Count == 0 ? null : changes;
        }
    }
}
