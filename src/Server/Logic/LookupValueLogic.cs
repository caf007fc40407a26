using System;
using System.Collections.Generic;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Server.Logic
{
    public class LookupValueLogic
    {
        public List<LookupValue> GetLookupValuesByParent(long fieldID, long parentLookupID) => throw new NotImplementedException();

        public List<LookupValue> GetLookupValuesByString(long fieldID, long parentLookupID, string like, LookupValueSearchEnum searchType) => throw new NotImplementedException();

        public int CountLookupValues(long fieldID, long parentLookupID) => throw new NotImplementedException();

        public List<LookupValue> AddLookupValueMulti(long fieldID, long parentLookupID, string[] lookupValues) => throw new NotImplementedException();

        public List<LookupValue> SetEnabledStateMulti(long[] lookupIDs, bool on) => throw new NotImplementedException();

        public LookupValue GetLookupValue(long lookupID)
        {
            return LookupValueCache.GetLookupValue(lookupID);
        }

        public List<LookupValue> GetLookupValuesByIDs(long[] lookupIDs)
        {
            return LookupValueCache.Cache.GetEntities(lookupIDs);
        }

        public List<LookupValue> GetLookupValues(EntityIDDataSet idDS)
        {
            return LookupValueCache.Cache.GetEntities(idDS).ConvertAll(entity => (LookupValue)entity);
        }
    }
}
