using System;
using System.Collections.Generic;
using System.Data;
using SelraNia.Server.Data;

namespace SelraNia.Common.Entities
{
    /// <summary>
    /// An entity wraps its rows in a typed DataSet: the first row of the first table is the entity
    /// itself, with its ID in the first column and its Timestamp, which grows on every save.
    /// </summary>
    public abstract class Entity
    {
        public static readonly DateTime NULL_DATE = DateTime.MinValue;

        protected Entity(DataSet data)
        {
            Data = data;
        }

        public DataSet Data { get; private set; }

        protected DataRow Row
        {
            get { return Data.Tables[0].Rows[0]; }
        }

        /// <summary>
        /// The value of a column of the entity's row; the type's default when the column is null.
        /// </summary>
        protected T Get<T>(string column)
        {
            return Row.IsNull(column) ? default(T) : (T)Convert.ChangeType(Row[column], typeof(T));
        }

        public long EntityID
        {
            get { return (long)Row[0]; }
        }

        public int Timestamp
        {
            get { return Row.IsNull(EntityStore.TIMESTAMP) ? 0 : (int)Row[EntityStore.TIMESTAMP]; }
        }

        public static bool IsNullDate(DateTime date)
        {
            return date == NULL_DATE;
        }

        public static TDataSet MergeList<TDataSet, TEntity>(IEnumerable<TEntity> entities)
            where TDataSet : DataSet, new()
            where TEntity : Entity
        {
            TDataSet ds = new TDataSet();
            foreach (TEntity entity in entities)
            {
                ds.Merge(entity.Data);
            }
            return ds;
        }

        public static List<TEntity> CreateList<TEntity>(TEntity entity) where TEntity : Entity
        {
            return new List<TEntity> { entity };
        }
    }
}
