/*
 * Caches principals by ID and also exposes the same cache instance, as an IEntityCache, through
 * Wrapper.AccountCache.
 */
using System.Collections.Generic;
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

        /// <summary>
        /// IDs that load nothing are left out, so the list can be shorter than the array.
        /// </summary>
        public static List<Principal> GetPrincipals(long[] principalIDs)
        {
            return Cache.GetEntities(principalIDs);
        }

        public static class Wrapper
        {
            /// <summary>
            /// The cache that web methods read the principals of an account through.
            /// </summary>
            public static IEntityCache AccountCache
            {
                get { return Cache; }
            }
        }
    }
}
