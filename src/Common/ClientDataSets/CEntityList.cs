using SelraNia.Common.DataSets;

namespace SelraNia.Common.ClientDataSets
{
    /// <summary>
    /// The entities (templates, searches, reports) available to a user, as the client lists them.
    /// </summary>
    public class CEntityList
    {
        /// <summary>
        /// Each entity's ID, name and timestamp.
        /// </summary>
        public EntityNameDataSet Entities = new EntityNameDataSet();
    }
}
