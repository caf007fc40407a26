using System;
using System.Collections.Generic;
using SelraNia.Common.Cache;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;

namespace SelraNia.Common.Entities
{
    public static class DocCache
    {
        public static readonly EntityCache<DocDataSet, Doc> Cache = new EntityCache<DocDataSet, Doc>(Create);

        /// <summary>
        /// The entity of the document's type: a task, a meeting or a plain document.
        /// </summary>
        private static Doc Create(DocDataSet ds)
        {
            switch (ds.ABDocs[0].IsDocTypeNull() ? 0 : ds.ABDocs[0].DocType)
            {
                case (int)DocTypeEnum.Task:
                    return new Task(ds);
                case (int)DocTypeEnum.Meeting:
                    return new Meeting(ds);
                default:
                    return new Doc(ds);
            }
        }

        public static Doc GetDoc(long docID)
        {
            return Cache.GetEntity(docID);
        }

        /// <summary>
        /// With reload, the document is read again from the database.
        /// </summary>
        public static Doc GetDoc(long docID, bool reload)
        {
            if (reload)
            {
                Cache.Remove(docID);
            }
            return Cache.GetEntity(docID);
        }

        /// <summary>
        /// The documents that exist of the IDs, in their order.
        /// </summary>
        public static List<Doc> GetDocs(long[] docIDs)
        {
            return GetDocs(docIDs, false);
        }

        public static List<Doc> GetDocs(long[] docIDs, bool reload)
        {
            if (reload)
            {
                Array.ForEach(docIDs, Cache.Remove);
            }
            return Cache.GetEntities(docIDs);
        }

        public static List<Doc> GetDocs(EntityIDDataSet idDS)
        {
            return Cache.GetEntities(idDS).ConvertAll(e => (Doc)e);
        }
    }
}
