namespace SelraNia.Common.ClientDataSets
{
    /// <summary>
    /// The entities (templates, searches, reports) available to a user, as the client lists them.
    /// </summary>
    public class CEntityList
    {
    }
}
