namespace SelraNia.Common.ClientDataSets
{
    /// <summary>
    /// What a conversion to client data sets includes.
    /// </summary>
    public enum ClientDataSetOptions
    {
        Default = 0
    }
}
