using SelraNia.Common.Cache;
using SelraNia.Common.DataSets;

namespace SelraNia.Common.Entities
{
    public static class PrincipalCache
    {
        public static readonly EntityCache<PrincipalDataSet, Principal> Cache = new EntityCache<PrincipalDataSet, Principal>(ds => new Principal(ds));

        public static Principal GetPrincipal(long principalID)
        {
            return Cache.GetEntity(principalID);
        }
    }
}
