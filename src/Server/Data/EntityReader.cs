using System.Collections.Generic;
using System.Data;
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

        /// <summary>
        /// The IDs and timestamps of the entity table's rows that the condition selects.
        /// </summary>
        public static EntityIDDataSet GetIDs(DataTable table, string where, params object[] values)
        {
            EntityIDDataSet result = new EntityIDDataSet();
            EntityStore.Fill(result.IDS, "SELECT " + table.Columns[0].ColumnName + " AS EntityID, " + EntityStore.TIMESTAMP + " AS TStamp FROM " + table.TableName +
                " WHERE " + where, values);
            return result;
        }
    }
}
