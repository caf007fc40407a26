using System.Collections.Generic;

namespace SelraNia.Shared.Web.Common.Entities.Templates
{
    /// <summary>
    /// A template with its fields, their relations and default values.
    /// </summary>
    public class FullTemplate
    {
        public long TemplateID { get; set; }

        public List<FieldsRelation> FieldRelations { get; set; }

        public List<FieldDefault> FieldDefaults { get; set; }
    }

    public class FieldsRelation
    {
        public bool IsInfluencing { get; set; }
    }

    public class FieldDefault
    {
        /// <summary>
        /// -1 unless the default is a custom field's.
        /// </summary>
        public long LookupID { get; set; }
    }
}
