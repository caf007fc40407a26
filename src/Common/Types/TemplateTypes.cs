namespace SelraNia.Common.Types
{
    public enum TemplateAccessRightsEnum
    {
    }

    public enum TemplateState
    {
        Active = 1
    }

    public struct FieldDetailsForTemplate
    {
    }
}
