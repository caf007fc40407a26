/*
 * Manages folders through FolderCache and EntityStore. It creates, renames, moves and deletes
 * them, lists the subfolders and the whole tree a user sees, and moves documents between a user's
 * folders. Each folder row carries a PrincipalID, and a user sees folders with their own account
 * or principal 0; Doc.Account turns the user ID passed in into that account. Deleting walks the
 * subtree first, then moves each folder's documents to the deleted folder's parent through
 * MoveToFolder, and finally drops each folder from the cache and the store.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    public class FolderLogic
    {
        public Folder CreateFolder(long parentFolderID, string name)
        {
            // Passes folder ID 0 and user 0, so a new ID is drawn and Doc.Account(0) sets the
            // owner. The created folder is then read back through the cache.
            return FolderCache.Cache.GetEntity(CreateFolder(0, 0, parentFolderID, name));
        }

        /// <summary>
        /// Creates the user's folder under the parent (100 is the root); returns its ID.
        /// </summary>
        public long CreateFolder(long folderID, long userID, long parentFolderID, string folderName)
        {
            FolderDataSet ds = new FolderDataSet();
            // A folderID above 0 is used as given; otherwise EntityStore.NewID supplies one.
            ds.ABFolders.AddABFoldersRow(folderID > 0 ? folderID : EntityStore.NewID(ds.ABFolders), 0, folderName, parentFolderID, Doc.Account(userID));
            EntityStore.Save(ds);
            return ds.ABFolders[0].FolderID;
        }

        public void DeleteFolder(long folderID)
        {
            // User 0 goes through Doc.Account like any other user ID, so the folder must belong to
            // the resulting account.
            DeleteFolder(0, folderID);
        }

        /// <summary>
        /// Deletes the user's folder and its subfolders; the user's documents in them go to the
        /// folder's parent. A folder that is not the user's is left as it is (false).
        /// </summary>
        public bool DeleteFolder(long userID, long folderID)
        {
            userID = Doc.Account(userID);
            Folder folder = FolderCache.Cache.GetEntity(folderID);
            // An unknown folder, or one whose PrincipalID is not the resolved account, is left
            // untouched.
            if (folder == null || folder.FolderRow.PrincipalID != userID)
            {
                return false;
            }
            // The parent is read before anything is deleted. Documents from every folder in the
            // subtree go to this one parent, not to their own parents.
            long parentFolderID = folder.FolderRow.ParentFolderID;
            List<Folder> folders = new List<Folder> { folder };
            // This is a breadth-first walk: the list grows while it is read, so the subfolders of
            // each added folder are added in turn. For example, A with child B, which has child C,
            // yields A, B, C.
            for (int i = 0; i < folders.Count; i++)
            {
                folders.AddRange(SubFolders(folders[i].EntityID, userID));
            }
            foreach (Folder deleted in folders)
            {
                DataTable docs = new DataTable();
                // Only this user's placements in the folder are moved; other principals'
                // ABDocFolders rows stay.
                EntityStore.Fill(docs, "SELECT DocID FROM ABDocFolders WHERE PrincipalID = @p0 AND FolderID = @p1", userID, deleted.EntityID);
                List<long> docIDs = new List<long>();
                foreach (DataRow row in docs.Rows)
                {
                    docIDs.Add(Convert.ToInt64(row[0]));
                }
                // The deleted folder's ID is passed as the old folder, so only documents still in
                // it move.
                MoveToFolder(userID, docIDs, parentFolderID, deleted.EntityID);
                // The folder is dropped from the cache before its row is deleted and saved.
                FolderCache.Cache.Remove(deleted.EntityID);
                deleted.FolderRow.Delete();
                EntityStore.Save(deleted.Data);
            }
            return true;
        }

        public Folder RenameFolder(long folderID, string newName)
        {
            Folder folder = FolderCache.Cache.GetEntity(folderID);
            folder.FolderRow.Name = newName;
            EntityStore.Save(folder.Data);
            return folder;
        }

        public Folder MoveFolder(long folderID, long newParentID)
        {
            Folder folder = FolderCache.Cache.GetEntity(folderID);
            // Only this folder's parent link changes. Its subfolders point to its ID, so they move
            // with it.
            folder.FolderRow.ParentFolderID = newParentID;
            EntityStore.Save(folder.Data);
            return folder;
        }

        /// <summary>
        /// The subfolders that the session's user sees: their own and the shared ones.
        /// </summary>
        public List<Folder> GetSubFolders(long folderID)
        {
            return SubFolders(folderID, Doc.Account(0));
        }

        private List<Folder> SubFolders(long folderID, long userID)
        {
            // Principal 0 rows are listed alongside the user's own, and the query sorts them by
            // name.
            return GetFolders(EntityReader.GetIDs(new FolderDataSet().ABFolders, "ParentFolderID = @p0 AND PrincipalID IN (0, @p1) ORDER BY Name", folderID, userID));
        }

        public List<Folder> GetFolders(EntityIDDataSet idDS)
        {
            return FolderCache.Cache.GetEntities(idDS).ConvertAll(entity => (Folder)entity);
        }

        /// <summary>
        /// The user's folder tree; with filterEmpty, without the folders that hold nothing.
        /// </summary>
        public List<FolderItem> GetUserFolders(long userID, bool filterEmpty)
        {
            userID = Doc.Account(userID);
            DataTable counts = new DataTable();
            // One query counts the user's documents per folder. A folder missing from the result
            // holds no documents.
            EntityStore.Fill(counts, "SELECT FolderID, COUNT(*) FROM ABDocFolders WHERE PrincipalID = @p0 GROUP BY FolderID", userID);
            List<FolderItem> tree = new List<FolderItem>();
            Dictionary<long, FolderItem> items = new Dictionary<long, FolderItem>();
            foreach (Folder folder in GetFolders(EntityReader.GetIDs(new FolderDataSet().ABFolders, "PrincipalID IN (0, @p0) ORDER BY Name", userID)))
            {
                // Filters the counts already loaded in memory; it does not query the database
                // again.
                DataRow[] count = counts.Select("FolderID = " + folder.EntityID);
                FolderItem item = new FolderItem
                {
                    FolderID = folder.EntityID,
                    ParentFolderID = folder.FolderRow.ParentFolderID,
                    Name = folder.FolderRow.Name,
                    ItemCount = count.Length == 0 ? 0 : Convert.ToInt32(count[0][1])
                };
                tree.Add(item);
                // The map by ID lets the filter below walk up through parent IDs.
                items.Add(item.FolderID, item);
            }
            if (filterEmpty)
            {
                // A folder stays while it or one of its subfolders holds documents.
                HashSet<long> kept = new HashSet<long>();
                foreach (FolderItem item in tree)
                {
                    if (item.ItemCount == 0)
                    {
                        continue;
                    }
                    // Walks up from each folder that holds documents, marking it and its parents
                    // as kept. It stops at a parent that is not in the tree, or at one already
                    // kept, whose ancestors are then already kept. For example, in root 100 > A >
                    // B, B holding 2 documents keeps both B and A.
                    for (long id = item.FolderID; items.ContainsKey(id) && kept.Add(id); id = items[id].ParentFolderID)
                    {
                    }
                }
                // Folders never marked, with no documents in them or below them, are removed.
                tree.RemoveAll(item => !kept.Contains(item.FolderID));
            }
            return tree;
        }

        /// <summary>
        /// Moves the user's documents from one folder to another; false when one of them was not
        /// in the old folder for the user (it stays where it is).
        /// </summary>
        public bool MoveToFolder(long userID, List<long> docIDs, long folderID, long oldFolderID)
        {
            // Each document is loaded, changed and saved on its own, so moves done before a
            // skipped document stay done.
            userID = Doc.Account(userID);
            bool moved = true;
            foreach (long docID in docIDs)
            {
                DocDataSet ds = EntityStore.Load<DocDataSet>(docID);
                // A document that cannot be loaded counts as not moved.
                DocDataSet.ABDocFoldersRow row = ds == null ? null : ds.ABDocFolders.FindByDocIDPrincipalID(docID, userID);
                if (row == null || row.FolderID != oldFolderID)
                {
                    moved = false;
                    continue;
                }
                row.FolderID = folderID;
                EntityStore.Save(ds);
                // The cached document is dropped so the next read sees its new folder.
                DocCache.Cache.Remove(docID);
            }
            // Returns true only when every document was moved; an empty list also gives true.
            return moved;
        }
    }
}
