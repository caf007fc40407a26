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

    /// <summary>
    /// An influencing field's value sets the related field's.
    /// </summary>
    public class FieldsRelation
    {
        public long FieldID { get; set; }

        public long RelatedFieldID { get; set; }

        public bool IsInfluencing { get; set; }
    }

    public class FieldDefault
    {
        /// <summary>
        /// The custom field, or the item's own field as the client numbers them.
        /// </summary>
        public long FieldID { get; set; }

        /// <summary>
        /// -1 unless the default is a custom field's: then the lookup value it starts with, 0 when it is no lookup.
        /// </summary>
        public long LookupID { get; set; }

        public string Value { get; set; }
    }
}
