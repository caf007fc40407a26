using System;
using System.Collections.Generic;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;

namespace SelraNia.Server.Logic
{
    public class FolderLogic
    {
        public Folder CreateFolder(long parentFolderID, string name) => throw new NotImplementedException();

        /// <summary>
        /// Creates the user's folder under the parent (100 is the root); returns its ID.
        /// </summary>
        public long CreateFolder(long folderID, long userID, long parentFolderID, string folderName) => throw new NotImplementedException();

        public void DeleteFolder(long folderID) => throw new NotImplementedException();

        public bool DeleteFolder(long userID, long folderID) => throw new NotImplementedException();

        public Folder RenameFolder(long folderID, string newName) => throw new NotImplementedException();

        public Folder MoveFolder(long folderID, long newParentID) => throw new NotImplementedException();

        public List<Folder> GetSubFolders(long folderID) => throw new NotImplementedException();

        public List<Folder> GetFolders(EntityIDDataSet idDS) => throw new NotImplementedException();

        /// <summary>
        /// The user's folder tree; with filterEmpty, without the folders that hold nothing.
        /// </summary>
        public List<FolderItem> GetUserFolders(long userID, bool filterEmpty) => throw new NotImplementedException();

        /// <summary>
        /// Moves the user's documents from one folder to another.
        /// </summary>
        public bool MoveToFolder(long userID, List<long> docIDs, long folderID, long oldFolderID) => throw new NotImplementedException();
    }
}
