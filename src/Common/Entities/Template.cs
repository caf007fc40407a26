using System;
using System.Collections.Generic;
using SelraNia.Common.Cache;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;

namespace SelraNia.Common.Entities
{
    public class Template : Entity
    {
        public Template(TemplateDataSet data)
            : base(data)
        {
        }

        public new TemplateDataSet Data
        {
            get { return (TemplateDataSet)base.Data; }
        }

        public string Name
        {
            get { return Get<string>("Name"); }
        }

        /// <summary>
        /// A template is active unless it was disabled.
        /// </summary>
        public bool IsActive
        {
            get { return Row.IsNull("IsActive") || (bool)Row["IsActive"]; }
        }

        /// <summary>
        /// Whether the principal has all the rights of the mask (TemplateAccessRightsEnum values or'ed).
        /// </summary>
        public bool HasRights(long principalID, int rights)
        {
            TemplateDataSet.ABTemplateRightsRow row = Data.ABTemplateRights.FindByTemplateIDPrincipalID(EntityID, principalID);
            return row != null && !row.IsRightsNull() && (row.Rights & rights) == rights;
        }

        public List<TemplateField> Fields
        {
            get
            {
                List<TemplateField> fields = new List<TemplateField>();
                foreach (TemplateDataSet.ABTemplateFieldsRow row in Data.ABTemplateFields)
                {
                    fields.Add(new TemplateField { FieldID = row.FieldID, Usage = (FieldUsageEnum)row.Usage, Enabled = row.Enabled });
                }
                return fields;
            }
        }

        /// <summary>
        /// The attachments that a new item of this template starts with: none, since the template's
        /// tables hold no attachments.
        /// </summary>
        public List<Attachment> Attachments => new List<Attachment>();
    }

    public class TemplateField
    {
        public long FieldID { get; set; }

        public FieldUsageEnum Usage { get; set; }

        public bool Enabled { get; set; }
    }

    public static class TemplateCache
    {
        public static readonly EntityCache<TemplateDataSet, Template> Cache = new EntityCache<TemplateDataSet, Template>(ds => new Template(ds));

        public static Template GetTemplate(long templateID)
        {
            return Cache.GetEntity(templateID);
        }
    }
}
