namespace SelraNia.Common.Types
{
    /// <summary>
    /// Values as the Open API's FieldType, which the code compares by value.
    /// </summary>
    public enum FieldDataTypeEnum
    {
        Bool = 1,
        Date = 2,
        Float = 3,
        Text = 4,
        Lookup = 5,
        MultiLookup = 6,
        User = 7
    }

    public enum FieldUsageEnum
    {
        Recipients = 1,
        Viewers = 2
    }

    public enum FieldAccessRightsEnum
    {
        None = 0,
        View = 1,
        Edit = 2
    }

    public enum LookupValueSearchEnum
    {
        Exact = 1,
        StartsWith = 2,
        Contains = 3
    }

    public struct CreateFieldStruct
    {
        public string Name;
        public FieldDataTypeEnum DataType;
    }
}
