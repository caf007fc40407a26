namespace SelraNia.Shared.Web.Common.Entities.Templates
{
    /// <summary>
    /// How a field relates to a template.
    /// </summary>
    public class FieldsRelation
    {
        public bool IsInfluencing { get; set; }
    }
}
