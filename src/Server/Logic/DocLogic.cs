using System;
using System.Collections.Generic;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Server.Logic
{
    public class DocLogic
    {
        public Doc GetDoc(long docID) => throw new NotImplementedException();

        public List<Doc> GetDocs(EntityIDDataSet ids) => throw new NotImplementedException();

        public CDocDataSet[] CreateDoc(long accountID, CDocDataSet ds) => throw new NotImplementedException();

        public CDocDataSet[] UpdateDocs(long accountID, CDocDataSet[] docs) => throw new NotImplementedException();

        /// <summary>
        /// Publishes the document, with the client's changes when given.
        /// </summary>
        public Doc PublishDoc(long docID, CDocDataSet ds) => throw new NotImplementedException();

        public CDocDataSet[] PublishDocs(long accountID, CDocDataSet[] docs) => throw new NotImplementedException();

        public Doc SetCustomFieldValues(long docID, CustomFieldStruct[] customFields, bool isNew, bool checkRights, bool save, long templateID) => throw new NotImplementedException();

        public Doc AddUsers(long docID, long[] users, DocRightsEnum role, bool save) => throw new NotImplementedException();

        public Doc RemoveUsers(long docID, long[] users, DocRightsEnum role, bool save) => throw new NotImplementedException();

        public void SetDocDirty(long docID) => throw new NotImplementedException();

        public void SetAccountDirtyState(long[] docIDs, bool dirty) => throw new NotImplementedException();

        public EntityIDDataSet DocIDsByReferences(string[] references) => throw new NotImplementedException();

        public Doc AddToParent(long parentID, long childID, bool save, bool copyFromParent) => throw new NotImplementedException();

        public Doc RemoveFromParent(long parentID, long childID) => throw new NotImplementedException();

        public Doc ChangeParent(long oldParentID, long newParentID, long childID) => throw new NotImplementedException();

        public EntityIDDataSet GetSubDocs(long docID) => throw new NotImplementedException();

        public EntityIDDataSet GetParentDocs(long docID) => throw new NotImplementedException();

        public void AddAttachment(long docID, string fileName, AttachmentTypeEnum type, string comment, byte[] data, string displayText, bool save, string link, int size) => throw new NotImplementedException();

        /// <summary>
        /// The stored data of the attachment, whole (decompressed when stored compressed).
        /// </summary>
        public byte[] GetAttachmentData(long attachID) => throw new NotImplementedException();

        /// <summary>
        /// Moves the documents of the session's account from one folder to another.
        /// </summary>
        public void MoveToFolder(long currentFolderID, long targetFolderID, long[] docIDs)
        {
            GlobalSettings.Logic.FolderLogic.MoveToFolder(0, new List<long>(docIDs), targetFolderID, currentFolderID);
        }

        public void MoveToRecycle(long[] docIDs) => throw new NotImplementedException();

        public void RestoreFromRecycle(long[] docIDs) => throw new NotImplementedException();

        public void SetDocDeletedState(long accountID, long[] docIDs, bool delete) => throw new NotImplementedException();

        public Doc SetDocProperty(long docID, string section, string key, string value) => throw new NotImplementedException();

        public string GetDocProperty(long docID, string section, string key, string defaultValue) => throw new NotImplementedException();

        public Properties GetDocProperties(long docID) => throw new NotImplementedException();

        public Doc SetDocProperties(long docID, string properties) => throw new NotImplementedException();

        public Doc SetUserProperty(long docID, long userID, string section, string key, string value) => throw new NotImplementedException();

        public string GetUserProperty(long docID, long userID, string section, string key, string defaultValue) => throw new NotImplementedException();

        public Properties GetUserProperties(long docID, long userID) => throw new NotImplementedException();

        public Doc SetUserProperties(long docID, long userID, string properties) => throw new NotImplementedException();

        /// <summary>
        /// The IDs and timestamps of the user's documents that are new or changed against the client's.
        /// </summary>
        public EntityIDDataSet DocumentsSendReceive(long userID, EntityIDDataSet existing) => throw new NotImplementedException();

        public CDocDataSet[] DocumentsSendReceiveThick(long userID, EntityIDDataSet existing) => throw new NotImplementedException();

        public EntityIDDataSet GetDocsInFolder(long accountID, long folderID, bool showModifyOnly, RoleFlags role, StatusEnum status) => throw new NotImplementedException();

        public EntityIDDataSet GetDocsInFolder(long accountID, long folderID, bool showModifyOnly, RoleFlags role, StatusEnum[] statuses) => throw new NotImplementedException();

        public void UpdateItemsFolder(long[] itemIDs, string[] fullPaths, UpdateFolderOptions options) => throw new NotImplementedException();

        /// <summary>
        /// Moves the items of the source folder path to the target path; the IDs of the items moved.
        /// </summary>
        public long[] MoveFolderItems(string sourcePath, string targetPath, UpdateFolderOptions options) => throw new NotImplementedException();

        public List<CalendarReferenceItem> GetDocsByCalendarReference(long accountID, string calendarReference) => throw new NotImplementedException();

        public List<CalendarReferenceItem> GetDocsCalendarReferenceByUserID(long accountID) => throw new NotImplementedException();

        public CDocDataSet[] UpdateDocsScheduling(long accountID, CalendarReferenceItem[] data) => throw new NotImplementedException();

        public List<LimitedDoc> GetDocsByKeyField(long accountID, long docID, long typeID, long fieldID, string value, long lastXDays) => throw new NotImplementedException();

        public void SendItemByEmail(CDocDataSet item, SendEmailOptions options) => throw new NotImplementedException();

        public Doc StartItem(long accountID, CDocDataSet ds) => throw new NotImplementedException();

        public void UpdateUserReminders(long accountID, UserReminderDetails[] reminders) => throw new NotImplementedException();

        public ProcessItem[] GetProcessItems(long itemID, string source) => throw new NotImplementedException();
    }
}
