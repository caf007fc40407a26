/*
 * Web methods for folders; each validates the session for the passed ID before delegating to the
 * folder logic on GlobalSettings. The older methods are marked obsolete as errors and carry no
 * WebMethod attribute, so they are not exposed and cannot be called from compiled code.
 * GetSubFolders and GetFolders return a FolderDataSet merged from entity lists by
 * Entity.MergeList. The methods in the web enable region pass the user ID both to ValidateSession
 * and to the logic. After HandleAPIException they turn any exception into a fallback value: an
 * empty list, -1 or false.
 */
using System;
using System.Web.Services;
using System.Xml.Serialization;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Server.Data;

namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// Summary description for FolderAPI
    /// </summary>
    [WebService(Namespace = "http://selrania.com/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class FolderAPI : StandAloneAPI
    {
        [Obsolete("Deprecated method.", true)]
        public FolderDataSet CreateFolderOld(long accountID, long parentFolderID, string name)
        {
            ValidateSession(accountID);

            Folder folder = GlobalSettings.Logic.FolderLogic.CreateFolder(parentFolderID, name);

            return (FolderDataSet)folder.Data;
        }

        [Obsolete("Deprecated method.", true)]
        public FolderDataSet CreateFolderUnderRoot(long accountID, string name)
        {
            ValidateSession(accountID);

            // ServerSetup.ROOT_FOLDER_ID supplies the parent, so the folder is created directly
            // under the root.
            Folder folder = GlobalSettings.Logic.FolderLogic.CreateFolder(ServerSetup.ROOT_FOLDER_ID, name);

            return (FolderDataSet)folder.Data;
        }

        /// <summary>
        /// Obsolete Delete Folder
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="folderID"></param>
        [Obsolete("Deprecated method.", true)]
        public void DeleteFolderOld(long accountID, long folderID)
        {
            ValidateSession(accountID);

            GlobalSettings.Logic.FolderLogic.DeleteFolder(folderID);
        }

        [Obsolete("Deprecated method.", true)]
        public FolderDataSet RenameFolder(long accountID, long folderID, string newName)
        {
            ValidateSession(accountID);

            Folder folder = GlobalSettings.Logic.FolderLogic.RenameFolder(folderID, newName);

            return (FolderDataSet)folder.Data;
        }

        [Obsolete("Deprecated method.", true)]
        public FolderDataSet MoveFolder(long accountID, long folderID, long newParentID)
        {
            ValidateSession(accountID);

            Folder folder = GlobalSettings.Logic.FolderLogic.MoveFolder(folderID, newParentID);

            return (FolderDataSet)folder.Data;
        }

        [WebMethod()]
        public FolderDataSet GetSubFolders(long accountID, long folderID)
        {
            ValidateSession(accountID);

            // The subfolders returned by the logic are merged into one FolderDataSet.
            return Entity.MergeList<FolderDataSet, Folder>(GlobalSettings.Logic.FolderLogic.GetSubFolders(folderID));
        }

        [WebMethod(EnableSession = true)]
        public FolderDataSet GetFolders(long accountID, EntityIDDataSet idDS)
        {
            ValidateSession(accountID);

            return Entity.MergeList<FolderDataSet, Folder>(GlobalSettings.Logic.FolderLogic.GetFolders(idDS));
        }

        #region web enable

        [WebMethod(EnableSession = true)]
        public System.Collections.Generic.List<FolderItem> GetUserFolders(long userID, bool filterEmpty)
        {
            // Called outside the try, so a failed session check reaches the caller instead of
            // becoming an empty list.
            ValidateSession(userID);
            try
            {
                return GlobalSettings.Logic.FolderLogic.GetUserFolders(userID, filterEmpty);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "FolderAPI.asmx/GetUserFolders");
            }
            // Reached only when the logic threw and HandleAPIException returned, so an error looks
            // the same as having no folders.
            return new System.Collections.Generic.List<FolderItem>();
        }

        [WebMethod(EnableSession = true)]
        public long CreateFolder(long folderID, long userID, long parentFolderID, string folderName)
        {
            ValidateSession(userID);
            try
            {
                // The logic's long result is returned as it is; -1 below marks an exception that
                // HandleAPIException did not rethrow.
                return GlobalSettings.Logic.FolderLogic.CreateFolder(folderID, userID, parentFolderID, folderName);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "FolderAPI.asmx/CreateFolder");
            }
            return -1;
        }

        [WebMethod(EnableSession = true)]
        public bool DeleteFolder(long userID, long folderID)
        {
            ValidateSession(userID);
            try
            {
                return GlobalSettings.Logic.FolderLogic.DeleteFolder(userID, folderID);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "FolderAPI.asmx/DeleteFolder");
            }
            // false covers both a false result from the logic and an exception.
            return false;
        }

        [WebMethod(EnableSession = true)]
        public bool MoveToFolder(long userID, System.Collections.Generic.List<long> docIDs, long folderID, long oldFolderID)
        {
            ValidateSession(userID);
            try
            {
                // The whole docIDs list goes to the logic in one call, together with both folder
                // IDs, and its result is returned directly.
                return GlobalSettings.Logic.FolderLogic.MoveToFolder(userID, docIDs, folderID, oldFolderID);
            }
            catch (Exception ex)
            {
                HandleAPIException(ex, "FolderAPI.asmx/MoveToFolder");
            }
            return false;
        }

        #endregion web enable


    }
}
