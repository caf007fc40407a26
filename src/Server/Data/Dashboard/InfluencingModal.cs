using System;
using System.Collections.Generic;
using System.Linq;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Shared.Web.Common.Entities.Templates;

namespace SelraNia.Server.Data.Dashboard
{
    public class InfluencingModal
    {
        public static readonly InfluencingModal Modal = new InfluencingModal();

        /// <summary>
        /// The values that the value of an influencing field of the template sets in other fields:
        /// for each field it influences, the first enabled lookup value of that field under the
        /// field's lookup value that the value names (its ID or its text).
        /// </summary>
        public List<IDValue> GetInfluencingValuesByStr(long accountID, long templateID, long fieldID, string value)
        {
            List<IDValue> values = new List<IDValue>();
            FullTemplate template = TemplateModal.Modal.GetTemplate(accountID, templateID, false);
            LookupValueDataSet chosen = Lookups("FieldID = @p0 AND (CAST(LookupID AS TEXT) = @p1 OR Value = @p1)", fieldID, value);
            if (template == null || chosen.ABLookupValues.Count == 0)
            {
                return values;
            }
            foreach (FieldsRelation relation in template.FieldRelations.Where(relation => relation.FieldID == fieldID && relation.IsInfluencing))
            {
                foreach (LookupValueDataSet.ABLookupValuesRow row in Lookups("FieldID = @p0 AND ParentLookupID = @p1 AND Enabled ORDER BY LookupID LIMIT 1",
                    relation.RelatedFieldID, chosen.ABLookupValues[0].LookupID).ABLookupValues)
                {
                    values.Add(new IDValue { ID = relation.RelatedFieldID, Value = row.Value });
                }
            }
            return values;
        }

        private static LookupValueDataSet Lookups(string where, params object[] values)
        {
            LookupValueDataSet ds = new LookupValueDataSet();
            EntityStore.Fill(ds.ABLookupValues, EntityStore.Select(ds.ABLookupValues, where), values);
            return ds;
        }
    }
}
