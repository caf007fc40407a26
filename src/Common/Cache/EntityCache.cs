/*
 * Keeps one entity object per ID for each entity type, building it from the DataSet that
 * EntityStore.Load returns when the ID is not yet cached. Each cache registers its Clear with
 * StaticFields, so StaticFields.Reset empties every cache at once. The list lookups call GetEntity
 * once per ID and drop IDs that load nothing. The EntityIDDataSet overloads also compare each
 * cached entity's Timestamp with the row's TStamp and reload entities whose stamps differ.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Server.Common.StaticFields;
using SelraNia.Server.Data;

namespace SelraNia.Common.Cache
{
    /// <summary>
    /// Entities by ID, read through to the database; emptied by StaticFields.Reset().
    /// </summary>
    public class EntityCache<TDataSet, TEntity> : IEntityCache
        where TDataSet : DataSet, new()
        where TEntity : Entity
    {
        /// <summary>
        /// Guarded by locking on itself. Only entities that were found are stored, so a missing ID
        /// goes back to the store on every call.
        /// </summary>
        private readonly Dictionary<long, TEntity> entities = new Dictionary<long, TEntity>();
        private readonly Func<TDataSet, TEntity> create;

        public EntityCache(Func<TDataSet, TEntity> create)
        {
            this.create = create;
            StaticFields.Register(Clear);
        }

        public TEntity GetEntity(long id)
        {
            TEntity entity;
            lock (entities)
            {
                if (entities.TryGetValue(id, out entity))
                {
                    return entity;
                }
            }
            // The load and the create run outside the lock, so a slow read does not hold up
            // lookups of other IDs.
            TDataSet ds = EntityStore.Load<TDataSet>(id);
            if (ds == null)
            {
                return null;
            }
            entity = create(ds);
            lock (entities)
            {
                // Stores through the indexer rather than Add, so an entry that another call stored
                // meanwhile is replaced instead of causing an exception.
                entities[id] = entity;
            }
            return entity;
        }

        /// <summary>
        /// The entities of the IDs that exist, in their order.
        /// </summary>
        public List<TEntity> GetEntities(IEnumerable<long> ids)
        {
            List<TEntity> result = new List<TEntity>();
            foreach (long id in ids)
            {
                TEntity entity = GetEntity(id);
                if (entity != null)
                {
                    result.Add(entity);
                }
            }
            return result;
        }

        public void Remove(long id)
        {
            lock (entities)
            {
                entities.Remove(id);
            }
        }

        public void Clear()
        {
            lock (entities)
            {
                entities.Clear();
            }
        }

        public List<Entity> GetEntities(EntityIDDataSet idDS)
        {
            List<Entity> result = new List<Entity>();
            foreach (EntityIDDataSet.IDSRow row in idDS.IDS)
            {
                TEntity entity = GetEntity(row.EntityID);
                // A row without a TStamp trusts the cached entity. Otherwise a differing stamp,
                // say cached 7 against row 9, evicts the ID and loads it afresh.
                if (entity != null && !row.IsTStampNull() && entity.Timestamp != row.TStamp)
                {
                    Remove(row.EntityID);
                    entity = GetEntity(row.EntityID);
                }
                if (entity != null)
                {
                    result.Add(entity);
                }
            }
            return result;
        }

        public List<Entity> GetEntities(EntityIDDataSet idDS, bool readTimestamps)
        {
            if (readTimestamps)
            {
                // A fresh TDataSet gives GetTimestamps the name of its first table and of that
                // table's first column, and the returned ID set replaces the one passed in.
                DataTable table = new TDataSet().Tables[0];
                idDS = EntityReader.GetTimestamps(idDS, table.TableName, table.Columns[0].ColumnName);
            }
            return GetEntities(idDS);
        }
    }
}
