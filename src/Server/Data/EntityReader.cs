using System.Collections.Generic;
using SelraNia.Common.DataSets;

namespace SelraNia.Server.Data
{
    public static class EntityReader
    {
        /// <summary>
        /// The stored timestamps of the given IDs, read from the entity table and its ID column.
        /// </summary>
        public static EntityIDDataSet GetTimestamps(EntityIDDataSet idDS, string tableName, string idColumn)
        {
            EntityIDDataSet result = new EntityIDDataSet();
            List<object> ids = new List<object>();
            List<string> names = new List<string>();
            foreach (EntityIDDataSet.IDSRow row in idDS.IDS)
            {
                names.Add("@p" + ids.Count);
                ids.Add(row.EntityID);
            }
            if (ids.Count > 0)
            {
                EntityStore.Fill(result.IDS, "SELECT " + idColumn + " AS EntityID, " + EntityStore.TIMESTAMP + " AS TStamp FROM " + tableName +
                    " WHERE " + idColumn + " IN (" + string.Join(", ", names) + ")", ids.ToArray());
            }
            return result;
        }
    }
}
