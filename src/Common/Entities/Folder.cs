using SelraNia.Common.Cache;
using SelraNia.Common.DataSets;

namespace SelraNia.Common.Entities
{
    /// <summary>
    /// A folder of a user (PrincipalID), or one shared by all users (PrincipalID 0, as the root).
    /// </summary>
    public class Folder : Entity
    {
        public Folder(FolderDataSet data)
            : base(data)
        {
        }

        public FolderDataSet.ABFoldersRow FolderRow
        {
            get { return (FolderDataSet.ABFoldersRow)Row; }
        }
    }

    public static class FolderCache
    {
        public static readonly EntityCache<FolderDataSet, Folder> Cache = new EntityCache<FolderDataSet, Folder>(ds => new Folder(ds));
    }

    /// <summary>
    /// A folder of a user's folder tree, as the web client gets it.
    /// </summary>
    public class FolderItem
    {
        public long FolderID { get; set; }

        public long ParentFolderID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The number of the user's documents in the folder.
        /// </summary>
        public int ItemCount { get; set; }
    }
}
