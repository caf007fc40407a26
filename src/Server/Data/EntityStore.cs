using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;

namespace SelraNia.Server.Data
{
    /// <summary>
    /// The one path between the typed DataSets and the database: a DataAdapter per table, values
    /// as parameters. The first table of an entity's DataSet holds the entity, its first column is
    /// the ID, and the tables related to it hold the entity's other rows.
    /// </summary>
    public static class EntityStore
    {
        public const string TIMESTAMP = "Timestamp";

        public static void Fill(DataTable table, string sql, params object[] values)
        {
            Run(conn =>
            {
                using (SqliteDataAdapter adapter = new SqliteDataAdapter(conn.CreateCommand(sql, values)))
                {
                    adapter.Fill(table);
                }
            });
        }

        /// <summary>
        /// The entity with the given ID and its related rows, or null when there is none.
        /// </summary>
        public static TDataSet Load<TDataSet>(long id) where TDataSet : DataSet, new()
        {
            TDataSet ds = new TDataSet();
            DataTable main = ds.Tables[0];
            Fill(main, Select(main, main.Columns[0].ColumnName + " = @p0"), id);
            if (main.Rows.Count == 0)
            {
                return null;
            }
            foreach (DataRelation relation in main.ChildRelations)
            {
                Fill(relation.ChildTable, Select(relation.ChildTable, relation.ChildColumns[0].ColumnName + " = @p0"), id);
            }
            return ds;
        }

        public static string Select(DataTable table, string where)
        {
            return "SELECT * FROM " + table.TableName + " WHERE " + where;
        }

        /// <summary>
        /// Writes the changes of every table in one transaction; the timestamp of each entity row
        /// grows by one.
        /// </summary>
        public static void Save(DataSet ds)
        {
            DataTable main = ds.Tables[0];
            if (main.Columns.Contains(TIMESTAMP))
            {
                foreach (DataRow row in main.Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        row[TIMESTAMP] = (row.IsNull(TIMESTAMP) ? 0 : (int)row[TIMESTAMP]) + 1;
                    }
                }
            }
            Run(conn =>
            {
                conn.BeginTransaction();
                foreach (DataTable table in ds.Tables)
                {
                    using (SqliteDataAdapter adapter = new SqliteDataAdapter(conn.CreateCommand("SELECT * FROM " + table.TableName)))
                    using (SqliteCommandBuilder builder = new SqliteCommandBuilder(adapter))
                    {
                        builder.ConflictOption = ConflictOption.OverwriteChanges;
                        adapter.Update(table);
                    }
                }
                conn.Commit();
            });
        }

        public static long NewID(DataTable table)
        {
            long id = 0;
            Run(conn =>
            {
                id = Convert.ToInt64(conn.CreateCommand("SELECT COALESCE(MAX(" + table.Columns[0].ColumnName + "), 0) + 1 FROM " + table.TableName).ExecuteScalar());
            });
            return id;
        }

        /// <summary>
        /// Creates the stored (AB) tables of the DataSet that the database does not have yet.
        /// </summary>
        public static void CreateTables(DataSet ds)
        {
            foreach (DataTable table in ds.Tables)
            {
                if (!table.TableName.StartsWith("AB"))
                {
                    continue;
                }
                List<string> columns = new List<string>();
                foreach (DataColumn column in table.Columns)
                {
                    columns.Add(column.ColumnName + " " + SqlType(column.DataType));
                }
                if (table.PrimaryKey.Length > 0)
                {
                    columns.Add("PRIMARY KEY (" + string.Join(", ", Array.ConvertAll(table.PrimaryKey, c => c.ColumnName)) + ")");
                }
                string sql = "CREATE TABLE IF NOT EXISTS " + table.TableName + " (" + string.Join(", ", columns) + ")";
                Run(conn => conn.CreateCommand(sql).ExecuteNonQuery());
            }
        }

        private static string SqlType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int64: return "INTEGER";
                case TypeCode.Int32: return "INT";
                case TypeCode.Boolean: return "BOOLEAN";
                case TypeCode.DateTime: return "DATETIME";
                case TypeCode.Double: return "FLOAT";
                case TypeCode.Decimal: return "DECIMAL";
                default: return type == typeof(byte[]) ? "BLOB" : type == typeof(Guid) ? "GUID" : "TEXT";
            }
        }

        private static void Run(Action<ConnectionContext> action)
        {
            ConnectionContext conn = ConnectionContext.Current;
            conn.Open();
            try
            {
                action(conn);
            }
            finally
            {
                conn.Close();
            }
        }
    }
}
