using System.Collections.Generic;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;

namespace SelraNia.Common.Cache
{
    public interface IEntityCache
    {
        /// <summary>
        /// The entities of the IDs; a cached entity whose timestamp differs from the row's is read again.
        /// </summary>
        List<Entity> GetEntities(EntityIDDataSet idDS);

        /// <summary>
        /// As above; with readTimestamps the stored timestamps are read first.
        /// </summary>
        List<Entity> GetEntities(EntityIDDataSet idDS, bool readTimestamps);
    }
}
