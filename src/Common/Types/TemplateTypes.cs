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

    public struct FieldDetailsForTemplate
    {
    }
}
