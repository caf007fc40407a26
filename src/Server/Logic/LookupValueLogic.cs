/*
 * Serves a field's lookup values. It lists the enabled ones under a parent value, filters them by
 * text, counts them, adds new ones, and enables or disables them. Listing queries return IDs that
 * LookupValueCache resolves into values, and every write saves one value's own data set.
 */
using System;
using System.Collections.Generic;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    public class LookupValueLogic
    {
        /// <summary>
        /// The field's enabled values under the parent lookup value, by value.
        /// </summary>
        public List<LookupValue> GetLookupValuesByParent(long fieldID, long parentLookupID)
        {
            // Enabled = true keeps disabled values out, so every method built on this one sees
            // enabled values only.
            return GetLookupValues(EntityReader.GetIDs(new LookupValueDataSet().ABLookupValues,
                "FieldID = @p0 AND ParentLookupID = @p1 AND Enabled = @p2 ORDER BY Value", fieldID, parentLookupID, true));
        }

        /// <summary>
        /// The field's enabled values under the parent that are, start with or contain the string, in any case.
        /// </summary>
        public List<LookupValue> GetLookupValuesByString(long fieldID, long parentLookupID, string like, LookupValueSearchEnum searchType)
        {
            // The filter runs in memory over the parent's enabled values. Exact compares whole
            // values, StartsWith matches the beginning, and any other search type matches
            // anywhere, all case-insensitive under the current culture. For example, 'par' with
            // StartsWith matches 'Paris' but not 'Comparison'; a contains search matches both. A
            // null string makes StartsWith and IndexOf throw.
            return GetLookupValuesByParent(fieldID, parentLookupID).FindAll(lookup =>
                searchType == LookupValueSearchEnum.Exact ? string.Equals(lookup.Value, like, StringComparison.CurrentCultureIgnoreCase) :
                searchType == LookupValueSearchEnum.StartsWith ? lookup.Value.StartsWith(like, StringComparison.CurrentCultureIgnoreCase) :
                lookup.Value.IndexOf(like, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }

        public int CountLookupValues(long fieldID, long parentLookupID)
        {
            // Counts by loading the enabled values, so disabled ones are not counted.
            return GetLookupValuesByParent(fieldID, parentLookupID).Count;
        }

        public List<LookupValue> AddLookupValueMulti(long fieldID, long parentLookupID, string[] lookupValues)
        {
            List<LookupValue> added = new List<LookupValue>();
            foreach (string value in lookupValues)
            {
                LookupValueDataSet ds = new LookupValueDataSet();
                // Each value gets a fresh ID and Enabled true and is saved alone, so a failure
                // part way keeps the values added before it. Nothing checks for an existing equal
                // value.
                ds.ABLookupValues.AddABLookupValuesRow(EntityStore.NewID(ds.ABLookupValues), 0, value, fieldID, parentLookupID, true);
                EntityStore.Save(ds);
                added.Add(new LookupValue(ds));
            }
            return added;
        }

        /// <summary>
        /// Enables or disables the values; a disabled value is no longer offered, but is still read by its ID.
        /// </summary>
        public List<LookupValue> SetEnabledStateMulti(long[] lookupIDs, bool on)
        {
            // The IDs are resolved through the cache, and the same objects are changed and
            // returned.
            List<LookupValue> values = GetLookupValuesByIDs(lookupIDs);
            foreach (LookupValue value in values)
            {
                ((LookupValueDataSet)value.Data).ABLookupValues[0].Enabled = on;
                // Each value is saved in its own call.
                EntityStore.Save(value.Data);
            }
            return values;
        }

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
