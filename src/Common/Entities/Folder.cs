using SelraNia.Common.DataSets;

namespace SelraNia.Common.Entities
{
    public class Folder : Entity
    {
        public Folder(FolderDataSet data)
            : base(data)
        {
        }
    }

    /// <summary>
    /// A folder of a user's folder tree, as the web client gets it.
    /// </summary>
    public class FolderItem
    {
    }
}
