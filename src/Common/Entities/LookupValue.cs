/*
 * Wraps lookup values loaded as LookupValueDataSet and caches them by lookup ID. GetLookupValue
 * returns null when the store has no such value.
 */
using SelraNia.Common.Cache;
using SelraNia.Common.DataSets;

namespace SelraNia.Common.Entities
{
    public class LookupValue : Entity
    {
        public LookupValue(LookupValueDataSet data)
            : base(data)
        {
        }

        public string Value
        {
            // Reads the first ABLookupValues row of the loaded data.
            get { return ((LookupValueDataSet)Data).ABLookupValues[0].Value; }
        }
    }

    public static class LookupValueCache
    {
        public static readonly EntityCache<LookupValueDataSet, LookupValue> Cache = new EntityCache<LookupValueDataSet, LookupValue>(ds => new LookupValue(ds));

        public static LookupValue GetLookupValue(long lookupID)
        {
            return Cache.GetEntity(lookupID);
        }
    }
}
