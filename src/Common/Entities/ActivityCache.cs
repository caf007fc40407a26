/*
 * Holds the shared EntityCache that builds Activity entities from ActivityDataSet data.
 */
using SelraNia.Common.Cache;
using SelraNia.Common.DataSets;

namespace SelraNia.Common.Entities
{
    public static class ActivityCache
    {
        public static class Wrapper
        {
            public static readonly EntityCache<ActivityDataSet, Activity> AccountCache = new EntityCache<ActivityDataSet, Activity>(ds => new Activity(ds));
        }
    }
}
