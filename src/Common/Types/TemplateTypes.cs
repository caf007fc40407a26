namespace SelraNia.Common.Types
{
    public enum TemplateAccessRightsEnum
    {
        View = 1,
        Edit = 2
    }

    public enum TemplateState
    {
        Active = 1
    }

    /// <summary>
    /// A field as a template holds it (see TemplateField).
    /// </summary>
    public struct FieldDetailsForTemplate
    {
        public long FieldID;
        public FieldUsageEnum Usage;
        public bool Enabled;
    }
}
