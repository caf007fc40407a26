using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Helpers;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Common.Utilities.Compressors;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    public class DocLogic
    {
        #region Reading, creating and saving: the path every kind of document goes

        /// <summary>
        /// The document, when the current user may view it; a LogicException otherwise.
        /// </summary>
        public Doc GetDoc(long docID)
        {
            Doc doc = DocCache.GetDoc(docID);
            if (doc == null || !doc.CanViewDoc)
            {
                throw new LogicException(string.Format("Document {0} does not exist or may not be viewed.", docID), ServerErrorCodes.GeneralError);
            }
            return doc;
        }

        /// <summary>
        /// The documents of the IDs that the current user may view.
        /// </summary>
        public List<Doc> GetDocs(EntityIDDataSet ids)
        {
            return DocCache.GetDocs(ids).FindAll(doc => doc.CanViewDoc);
        }

        public CDocDataSet[] CreateDoc(long accountID, CDocDataSet ds)
        {
            return new CDocDataSet[] { DataUtil.ConvertToClientDocDataSet(NewDoc(accountID, ds)) };
        }

        /// <summary>
        /// Creates the document of the client data set's rows: a new reference unless it has one,
        /// published (New) unless it is a draft, the account its administrator.
        /// </summary>
        public Doc NewDoc(long accountID, CDocDataSet ds)
        {
            DocDataSet data = new DocDataSet();
            DocDataSet.ABDocsRow row = data.ABDocs.NewABDocsRow();
            row.DocID = EntityStore.NewID(data.ABDocs);
            data.ABDocs.AddABDocsRow(row);
            ApplyChanges(ds, data, true);
            if (row.IsReferenceNull())
            {
                row.Reference = GuidHelper.CreateReference();
            }
            if (row.IsStatusNull())
            {
                row.Status = (int)StatusEnum.New;
            }
            row.CreatedOn = DateTime.Now;
            long creator = Doc.Account(accountID);
            if (data.ABRights.FindByDocIDPrincipalIDRight(row.DocID, creator, (int)DocRightsEnum.Administrator) == null)
            {
                data.ABRights.Rows.Add(row.DocID, creator, (int)DocRightsEnum.Administrator);
            }
            Save(data);
            return DocCache.GetDoc(row.DocID);
        }

        /// <summary>
        /// The document as a client data set to create a copy from (NewDoc): no reference, and
        /// its attachments, with their data, only when asked.
        /// </summary>
        public CDocDataSet CopyOf(long docID, bool copyAttachments)
        {
            Doc doc = GetDoc(docID);
            CDocDataSet ds = DataUtil.ConvertToClientDocDataSet(doc);
            ds.PrimaryDoc.SetReferenceNull();
            foreach (CDocDataSet.AttachmentsRow row in ds.Attachments.Select())
            {
                if (copyAttachments)
                {
                    row["BinaryData"] = doc.Data.ABAttachments.FindByAttachID(row.AttachID)["BinaryData"];
                }
                else
                {
                    row.Delete();
                }
            }
            return ds;
        }

        public CDocDataSet[] UpdateDocs(long accountID, CDocDataSet[] docs)
        {
            return Each(docs, ds =>
            {
                Doc doc = Update(ds.PrimaryDoc.DocID, ds);
                SaveDoc(doc);
                return doc;
            });
        }

        /// <summary>
        /// Saves the document's changes in the cached entity: its timestamp grows, and its details
        /// timestamp with it when its details (the document's row, rights or custom fields) changed.
        /// </summary>
        public void SaveDoc(Doc doc)
        {
            try
            {
                Save(doc.Data);
            }
            catch
            {
                DocCache.Cache.Remove(doc.EntityID);
                throw;
            }
        }

        /// <remarks>Each principal with a right keeps the document in a folder, the root folder at first.</remarks>
        private static void Save(DocDataSet ds)
        {
            DocDataSet.ABDocsRow row = ds.ABDocs[0];
            if (DetailsChanged(ds))
            {
                row.DetailsTimestamp = (row.IsTimestampNull() ? 0 : row.Timestamp) + 1;
            }
            foreach (DocDataSet.ABDocFoldersRow folder in ds.ABDocFolders.Select())
            {
                if (ds.ABRights.Select("PrincipalID = " + folder.PrincipalID).Length == 0)
                {
                    folder.Delete();
                }
            }
            foreach (DocDataSet.ABRightsRow right in ds.ABRights.Select())
            {
                if (ds.ABDocFolders.FindByDocIDPrincipalID(row.DocID, right.PrincipalID) == null)
                {
                    ds.ABDocFolders.AddABDocFoldersRow(row, right.PrincipalID, ServerSetup.ROOT_FOLDER_ID);
                }
            }
            EntityStore.Save(ds);
        }

        private static bool DetailsChanged(DocDataSet ds)
        {
            foreach (DataTable table in new DataTable[] { ds.ABDocs, ds.ABRights, ds.ABCustomFields })
            {
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Deleted)
                    {
                        return true;
                    }
                    foreach (DataColumn column in table.Columns)
                    {
                        if (row.RowState == DataRowState.Modified && column.ColumnName != EntityStore.TIMESTAMP && column != ds.ABDocs.DetailsTimestampColumn
                            && !Equals(row[column, DataRowVersion.Original], row[column]))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The document with the client's changes, refused when the client changed an older version.
        /// </summary>
        internal Doc Update(long docID, CDocDataSet ds)
        {
            Doc doc = GetDoc(docID);
            if (ds != null)
            {
                if (!ds.PrimaryDoc.IsTStampNull())
                {
                    StandAloneLogic.ValidateTimestampForUpdate(doc, ds.PrimaryDoc.TStamp);
                }
                ApplyChanges(ds, doc.Data, false);
            }
            return doc;
        }

        /// <summary>
        /// Copies the client's added, changed and deleted rows (all rows when all) of the document,
        /// its rights, attachments and custom fields into the server's tables, column by column by
        /// name: of a changed row the values changed; attachment data that the client left out stays.
        /// </summary>
        private static void ApplyChanges(CDocDataSet client, DocDataSet server, bool all)
        {
            long docID = server.ABDocs[0].DocID;
            foreach (DataTable source in new DataTable[] { client.Docs, client.Rights, client.Attachments, client.CustomFields })
            {
                DataTable target = server.Tables["AB" + source.TableName];
                foreach (DataRow row in source.Rows)
                {
                    DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                    DataRow found = target.Rows.Find(Array.ConvertAll(target.PrimaryKey, c => c.ColumnName == "DocID" ? docID : row[c.ColumnName, version]));
                    if (row.RowState == DataRowState.Deleted)
                    {
                        found?.Delete();
                        continue;
                    }
                    if (row.RowState == DataRowState.Unchanged && !all)
                    {
                        continue;
                    }
                    DataRow copy = found ?? target.NewRow();
                    foreach (DataColumn column in source.Columns)
                    {
                        if (target.Columns.Contains(column.ColumnName) && !(column.DataType == typeof(byte[]) && row.IsNull(column))
                            && (all || row.RowState != DataRowState.Modified || !Equals(row[column, DataRowVersion.Original], row[column])))
                        {
                            copy[column.ColumnName] = row[column];
                        }
                    }
                    if (target.Columns.Contains("DocID"))
                    {
                        copy["DocID"] = docID;
                    }
                    if (found == null)
                    {
                        if (target == server.ABAttachments)
                        {
                            copy["AttachID"] = NewAttachID(server);
                        }
                        target.Rows.Add(copy);
                    }
                }
            }
        }

        private static long NewAttachID(DocDataSet ds)
        {
            object max = ds.ABAttachments.Compute("MAX(AttachID)", null);
            return Math.Max(EntityStore.NewID(ds.ABAttachments), max is long ? (long)max + 1 : 0);
        }

        /// <summary>
        /// Runs the action in one transaction (the caller's when there is one); a failure rolls it back,
        /// which empties the caches (ConnectionContext.Rollback).
        /// </summary>
        internal static void Transaction(Action action)
        {
            ConnectionContext conn = ConnectionContext.Current;
            conn.Open();
            try
            {
                conn.BeginTransaction();
                action();
                conn.Commit();
            }
            finally
            {
                conn.Close();
            }
        }

        internal static CDocDataSet[] Each(CDocDataSet[] docs, Func<CDocDataSet, Doc> action)
        {
            List<Doc> done = new List<Doc>();
            Transaction(() => Array.ForEach(docs, ds => done.Add(action(ds))));
            return DataUtil.ConvertToClientDocDataSet(done);
        }

        private Doc Saved(Doc doc, bool save)
        {
            if (save)
            {
                SaveDoc(doc);
            }
            return doc;
        }

        /// <summary>
        /// Changes the document that the current user may view and saves it.
        /// </summary>
        private Doc Change(long docID, Action<Doc> change)
        {
            Doc doc = GetDoc(docID);
            change(doc);
            SaveDoc(doc);
            return doc;
        }

        private void Change(long[] docIDs, Action<Doc> change)
        {
            Transaction(() => Array.ForEach(docIDs, docID => Change(docID, change)));
        }

        /// <summary>
        /// Puts the document in the folder for the current account.
        /// </summary>
        public static void SetUserFolder(Doc doc, long folderID)
        {
            DocDataSet.ABDocFoldersRow row = doc.Data.ABDocFolders.FindByDocIDPrincipalID(doc.EntityID, Doc.Account(0));
            if (row == null)
            {
                doc.Data.ABDocFolders.AddABDocFoldersRow(doc.Data.ABDocs[0], Doc.Account(0), folderID);
            }
            else
            {
                row.FolderID = folderID;
            }
        }

        /// <summary>
        /// The document is dirty (changed) for every principal with a right on it but the current account.
        /// </summary>
        private static void MarkDirty(Doc doc)
        {
            foreach (DocDataSet.ABRightsRow right in doc.Data.ABRights.Select())
            {
                if (right.PrincipalID != Doc.Account(0))
                {
                    doc.GetUserRow(right.PrincipalID, true).Dirty = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Publishes the document, with the client's changes when given.
        /// </summary>
        /// <remarks>A draft (or a document the client left without a status) becomes New, and the document dirty for its other users.</remarks>
        public Doc PublishDoc(long docID, CDocDataSet ds)
        {
            Doc doc = Update(docID, ds);
            if (doc.Status == StatusEnum.Draft || doc.Data.ABDocs[0].IsStatusNull())
            {
                doc.Data.ABDocs[0].Status = (int)StatusEnum.New;
            }
            MarkDirty(doc);
            SaveDoc(doc);
            return doc;
        }

        public CDocDataSet[] PublishDocs(long accountID, CDocDataSet[] docs)
        {
            return Each(docs, ds => PublishDoc(ds.PrimaryDoc.DocID, ds));
        }

        /// <summary>
        /// Sets the document's values of the fields (for all its users); a template given becomes the document's.
        /// </summary>
        public Doc SetCustomFieldValues(long docID, CustomFieldStruct[] customFields, bool isNew, bool checkRights, bool save, long templateID)
        {
            Doc doc = checkRights ? GetDoc(docID) : DocCache.GetDoc(docID);
            DocDataSet ds = doc.Data;
            if (templateID != 0)
            {
                ds.ABDocs[0].CustomTemplateID = templateID;
            }
            foreach (CustomFieldStruct field in customFields)
            {
                DocDataSet.ABCustomFieldsRow row = ds.ABCustomFields.FindByDocIDFieldIDPrincipalID(docID, field.FieldID, 0);
                if (row == null)
                {
                    row = (DocDataSet.ABCustomFieldsRow)ds.ABCustomFields.Rows.Add(docID, field.FieldID, 0);
                }
                Field definition = FieldCache.GetField(field.FieldID);
                if (definition != null)
                {
                    row.FieldDataType = (int)definition.DataType;
                }
                row.IntValue = field.IntValue;
                row.FloatValue = field.FloatValue;
                row.StringValue = field.StringValue;
                row["DateValue"] = Entity.IsNullDate(field.DateValue) ? (object)DBNull.Value : field.DateValue;
            }
            return Saved(doc, save);
        }

        public Doc AddUsers(long docID, long[] users, DocRightsEnum role, bool save)
        {
            Doc doc = GetDoc(docID);
            foreach (long user in users)
            {
                if (!doc.HasRight(user, role))
                {
                    doc.Data.ABRights.Rows.Add(docID, user, (int)role);
                }
            }
            return Saved(doc, save);
        }

        public Doc RemoveUsers(long docID, long[] users, DocRightsEnum role, bool save)
        {
            Doc doc = GetDoc(docID);
            foreach (long user in users)
            {
                doc.Data.ABRights.FindByDocIDPrincipalIDRight(docID, user, (int)role)?.Delete();
            }
            return Saved(doc, save);
        }

        /// <summary>
        /// The holders of the role become the users given; null leaves them as they are.
        /// </summary>
        public Doc SetUsers(long docID, long[] users, DocRightsEnum role, bool save)
        {
            if (users == null)
            {
                return GetDoc(docID);
            }
            RemoveUsers(docID, Array.FindAll(GetDoc(docID).PrincipalsWith(role), user => Array.IndexOf(users, user) < 0), role, false);
            return AddUsers(docID, users, role, save);
        }

        public void SetDocDirty(long docID)
        {
            Change(docID, MarkDirty);
        }

        /// <summary>
        /// Sets whether the documents are dirty (changed, unread) for the current account.
        /// </summary>
        public void SetAccountDirtyState(long[] docIDs, bool dirty)
        {
            Change(docIDs, doc => doc.GetUserRow(Doc.Account(0), true).Dirty = dirty);
        }

        public EntityIDDataSet DocIDsByReferences(string[] references)
        {
            EntityIDDataSet ids = new EntityIDDataSet();
            foreach (string reference in references)
            {
                ids.Merge(EntityReader.GetIDs(new DocDataSet().ABDocs, "Reference = @p0", reference));
            }
            return ids;
        }

        #region Links

        /// <summary>
        /// Links the child to the parent at once, and with copyFromParent gives the child the parent's
        /// rights it lacks; with save the child is saved too (its timestamp grows).
        /// </summary>
        public Doc AddToParent(long parentID, long childID, bool save, bool copyFromParent)
        {
            Doc parent = GetDoc(parentID);
            Doc child = GetDoc(childID);
            DocDataSet added = new DocDataSet();
            added.EnforceConstraints = false;
            if (child.Data.ABDocLinks.FindByParentIDChildID(parentID, childID) == null)
            {
                added.ABDocLinks.Rows.Add(parentID, childID);
            }
            foreach (DocDataSet.ABRightsRow right in copyFromParent ? parent.Data.ABRights.Select() : new DataRow[0])
            {
                if (child.Data.ABRights.FindByDocIDPrincipalIDRight(childID, right.PrincipalID, right.Right) == null)
                {
                    object[] values = right.ItemArray;
                    values[0] = childID;
                    added.ABRights.Rows.Add(values);
                }
            }
            EntityStore.Save(added);
            child.Data.Merge(added);
            return SaveLink(parentID, child, save);
        }

        public Doc RemoveFromParent(long parentID, long childID)
        {
            Doc child = GetDoc(childID);
            child.Data.ABDocLinks.FindByParentIDChildID(parentID, childID)?.Delete();
            return SaveLink(parentID, child, true);
        }

        /// <summary>
        /// The link is saved with the child; the parent is read again for its changed children.
        /// </summary>
        private Doc SaveLink(long parentID, Doc child, bool save)
        {
            DocCache.Cache.Remove(parentID);
            return Saved(child, save);
        }

        public Doc ChangeParent(long oldParentID, long newParentID, long childID)
        {
            Doc child = null;
            Transaction(() =>
            {
                RemoveFromParent(oldParentID, childID);
                child = AddToParent(newParentID, childID, true, false);
            });
            return child;
        }

        public EntityIDDataSet GetSubDocs(long docID)
        {
            return ToIDs(GetDoc(docID).ChildDocs);
        }

        public EntityIDDataSet GetParentDocs(long docID)
        {
            return ToIDs(GetDoc(docID).ParentDocs);
        }

        /// <summary>
        /// The IDs and timestamps of the documents that the current user may view.
        /// </summary>
        private static EntityIDDataSet ToIDs(List<Doc> docs)
        {
            EntityIDDataSet ids = new EntityIDDataSet();
            docs.FindAll(doc => doc.CanViewDoc).ForEach(doc => ids.IDS.AddIDSRow(doc.EntityID, doc.Timestamp));
            return ids;
        }

        #endregion

        public void AddAttachment(long docID, string fileName, AttachmentTypeEnum type, string comment, byte[] data, string displayText, bool save, string link, int size)
        {
            Doc doc = GetDoc(docID);
            doc.Data.ABAttachments.AddABAttachmentsRow(NewAttachID(doc.Data), doc.Data.ABDocs[0], fileName, (int)type, data, comment);
            Saved(doc, save);
        }

        /// <summary>
        /// The stored data of the attachment, whole (decompressed when stored compressed).
        /// </summary>
        public byte[] GetAttachmentData(long attachID)
        {
            EntityIDDataSet owner = new EntityIDDataSet();
            EntityStore.Fill(owner.IDS, "SELECT DocID AS EntityID FROM ABAttachments WHERE AttachID = @p0", attachID);
            if (owner.IDS.Count == 0)
            {
                throw new LogicException(string.Format("Attachment {0} does not exist.", attachID), ServerErrorCodes.GeneralError);
            }
            DocDataSet.ABAttachmentsRow row = GetDoc(owner.IDS[0].EntityID).Data.ABAttachments.FindByAttachID(attachID);
            byte[] data = row.IsBinaryDataNull() ? null : row.BinaryData;
            return ABCompressor.Instance.IsCompressed(data) ? ABCompressor.Instance.Decompress(data) : data;
        }

        /// <summary>
        /// Moves the documents of the session's account from one folder to another.
        /// </summary>
        public void MoveToFolder(long currentFolderID, long targetFolderID, long[] docIDs)
        {
            GlobalSettings.Logic.FolderLogic.MoveToFolder(0, new List<long>(docIDs), targetFolderID, currentFolderID);
        }

        /// <summary>
        /// Moves the documents to the current account's recycle folder.
        /// </summary>
        public void MoveToRecycle(long[] docIDs)
        {
            Change(docIDs, doc => SetUserFolder(doc, ServerSetup.RECYCLE_FOLDER_ID));
        }

        /// <summary>
        /// Moves the documents of the current account's recycle folder to the root folder.
        /// </summary>
        public void RestoreFromRecycle(long[] docIDs)
        {
            Change(docIDs, doc =>
            {
                if (doc.IsInRecycleFolder)
                {
                    SetUserFolder(doc, ServerSetup.ROOT_FOLDER_ID);
                }
            });
        }

        /// <summary>
        /// Hides the documents from the account (deleted), or shows them again.
        /// </summary>
        public void SetDocDeletedState(long accountID, long[] docIDs, bool delete)
        {
            Change(docIDs, doc => doc.GetUserRow(Doc.Account(accountID), true).Deleted = delete);
        }

        #region Properties: the document's (principal 0) and each user's

        public Doc SetDocProperty(long docID, string section, string key, string value)
        {
            return SetProperty(docID, 0, section, key, value);
        }

        public string GetDocProperty(long docID, string section, string key, string defaultValue)
        {
            return GetDocProperties(docID).Get(section, key, defaultValue);
        }

        public Properties GetDocProperties(long docID)
        {
            return GetProperties(docID, 0);
        }

        public Doc SetDocProperties(long docID, string properties)
        {
            return SetProperties(docID, 0, new Properties(properties));
        }

        public Doc SetUserProperty(long docID, long userID, string section, string key, string value)
        {
            return SetProperty(docID, Doc.Account(userID), section, key, value);
        }

        public string GetUserProperty(long docID, long userID, string section, string key, string defaultValue)
        {
            return GetUserProperties(docID, userID).Get(section, key, defaultValue);
        }

        public Properties GetUserProperties(long docID, long userID)
        {
            return GetProperties(docID, Doc.Account(userID));
        }

        public Doc SetUserProperties(long docID, long userID, string properties)
        {
            return SetProperties(docID, Doc.Account(userID), new Properties(properties));
        }

        private Properties GetProperties(long docID, long principalID)
        {
            DocDataSet.ABDocUsersRow row = GetDoc(docID).GetUserRow(principalID, false);
            return new Properties(row == null || row.IsPropertiesNull() ? null : row.Properties);
        }

        private Doc SetProperty(long docID, long principalID, string section, string key, string value)
        {
            Properties properties = GetProperties(docID, principalID);
            properties.Set(section, key, value);
            return SetProperties(docID, principalID, properties);
        }

        private Doc SetProperties(long docID, long principalID, Properties properties)
        {
            return Change(docID, doc => doc.GetUserRow(principalID, true).Properties = properties.ToXml());
        }

        #endregion

        /// <summary>
        /// The IDs and timestamps of the user's documents that are new or changed against the client's.
        /// </summary>
        /// <remarks>The user's documents are those the user has a right on, out of the user's recycle folder.</remarks>
        public EntityIDDataSet DocumentsSendReceive(long userID, EntityIDDataSet existing)
        {
            EntityIDDataSet ids = EntityReader.GetIDs(new DocDataSet().ABDocs, "DocID IN (SELECT DocID FROM ABRights WHERE PrincipalID = @p0)" +
                " AND DocID NOT IN (SELECT DocID FROM ABDocFolders WHERE PrincipalID = @p0 AND FolderID = @p1)", Doc.Account(userID), ServerSetup.RECYCLE_FOLDER_ID);
            foreach (EntityIDDataSet.IDSRow row in ids.IDS.Select())
            {
                EntityIDDataSet.IDSRow known = existing == null ? null : existing.IDS.FindByEntityID(row.EntityID);
                if ((known != null && !known.IsTStampNull() && known.TStamp == row.TStamp) || !DocCache.GetDoc(row.EntityID).CanViewDoc)
                {
                    row.Delete();
                }
            }
            ids.AcceptChanges();
            return ids;
        }

        public CDocDataSet[] DocumentsSendReceiveThick(long userID, EntityIDDataSet existing)
        {
            return DataUtil.ConvertToClientDocDataSet(DocCache.GetDocs(DocumentsSendReceive(userID, existing)));
        }

        #region Folder paths, calendar, similar items, e-mail, start, reminders and processes

        /// <summary>
        /// The folder that the path names from the root folder down for the current account, its
        /// folder names apart by \ or /; with create the missing folders are made the account's,
        /// else 0 when one is missing.
        /// </summary>
        private static long FolderByPath(string path, bool create)
        {
            long folderID = ServerSetup.ROOT_FOLDER_ID;
            foreach (string name in (path ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Folder folder = GlobalSettings.Logic.FolderLogic.GetSubFolders(folderID).Find(f => string.Equals(f.FolderRow.Name, name, StringComparison.OrdinalIgnoreCase));
                if (folder == null && !create)
                {
                    return 0;
                }
                folderID = folder != null ? folder.EntityID : GlobalSettings.Logic.FolderLogic.CreateFolder(0, 0, folderID, name);
            }
            return folderID;
        }

        private static EntityIDDataSet InFolder(long accountID, long folderID)
        {
            return EntityReader.GetIDs(new DocDataSet().ABDocs, "DocID IN (SELECT DocID FROM ABDocFolders WHERE PrincipalID = @p0 AND FolderID = @p1)", Doc.Account(accountID), folderID);
        }

        public EntityIDDataSet GetDocsInFolder(long accountID, long folderID, bool showModifyOnly, RoleFlags role, StatusEnum status)
        {
            return GetDocsInFolder(accountID, folderID, showModifyOnly, role, new[] { status });
        }

        /// <summary>
        /// The account's documents in its folder that are in one of the statuses and where it has one
        /// of the roles (From: administrator; To: recipient, a decision's responder or a meeting's
        /// participant; CC: viewer or a decision's or meeting's CC recipient); with showModifyOnly only
        /// those changed for it (dirty).
        /// </summary>
        public EntityIDDataSet GetDocsInFolder(long accountID, long folderID, bool showModifyOnly, RoleFlags role, StatusEnum[] statuses)
        {
            long account = Doc.Account(accountID);
            EntityIDDataSet ids = InFolder(account, folderID);
            foreach (EntityIDDataSet.IDSRow row in ids.IDS.Select())
            {
                Doc doc = DocCache.GetDoc(row.EntityID);
                DocDataSet.ABDocUsersRow user = doc.GetUserRow(account, false);
                bool hasRole = ((role & RoleFlags.From) != 0 && doc.HasRight(account, DocRightsEnum.Administrator))
                    || ((role & RoleFlags.To) != 0 && (doc.HasRight(account, DocRightsEnum.To) || doc.HasRight(account, DocRightsEnum.Responder) || doc.HasRight(account, DocRightsEnum.Participant)))
                    || ((role & RoleFlags.CC) != 0 && (doc.HasRight(account, DocRightsEnum.CC) || doc.HasRight(account, DocRightsEnum.InformationCopy) || doc.HasRight(account, DocRightsEnum.CcRecipient)));
                if (!doc.CanViewDoc || !hasRole || Array.IndexOf(statuses, doc.Status) < 0 || (showModifyOnly && (user == null || user.IsDirtyNull() || !user.Dirty)))
                {
                    row.Delete();
                }
            }
            ids.AcceptChanges();
            return ids;
        }

        /// <summary>
        /// Puts each item in the current account's folder of the full path at the same index; the
        /// missing folders of a path are created.
        /// </summary>
        public void UpdateItemsFolder(long[] itemIDs, string[] fullPaths, UpdateFolderOptions options)
        {
            Transaction(() =>
            {
                for (int i = 0; i < itemIDs.Length; i++)
                {
                    long folderID = FolderByPath(fullPaths[i], true);
                    Change(itemIDs[i], doc => SetUserFolder(doc, folderID));
                }
            });
        }

        /// <summary>
        /// Moves the items of the source folder path to the target path; the IDs of the items moved.
        /// </summary>
        public long[] MoveFolderItems(string sourcePath, string targetPath, UpdateFolderOptions options)
        {
            long sourceID = FolderByPath(sourcePath, false);
            if (sourceID == 0)
            {
                throw new LogicException(string.Format("Folder {0} does not exist.", sourcePath), ServerErrorCodes.GeneralError);
            }
            List<long> docIDs = InFolder(0, sourceID).IDS.Cast<EntityIDDataSet.IDSRow>().Select(row => row.EntityID).ToList();
            Transaction(() => GlobalSettings.Logic.FolderLogic.MoveToFolder(0, docIDs, FolderByPath(targetPath, true), sourceID));
            return docIDs.ToArray();
        }

        /// <summary>
        /// The users' calendar references of the documents, where one is the given.
        /// </summary>
        public List<CalendarReferenceItem> GetDocsByCalendarReference(long accountID, string calendarReference)
        {
            return CalendarItems("CalendarReference = @p0", calendarReference);
        }

        /// <summary>
        /// The account's calendar references of the documents it scheduled.
        /// </summary>
        public List<CalendarReferenceItem> GetDocsCalendarReferenceByUserID(long accountID)
        {
            return CalendarItems("PrincipalID = @p0 AND CalendarReference IS NOT NULL", Doc.Account(accountID));
        }

        /// <summary>
        /// The calendar references that the condition on the users' rows selects, of the documents
        /// that the current user may view, with the documents' dates.
        /// </summary>
        private List<CalendarReferenceItem> CalendarItems(string where, object value)
        {
            DocDataSet users = new DocDataSet { EnforceConstraints = false };
            EntityStore.Fill(users.ABDocUsers, EntityStore.Select(users.ABDocUsers, where), value);
            List<CalendarReferenceItem> items = new List<CalendarReferenceItem>();
            foreach (DocDataSet.ABDocUsersRow user in users.ABDocUsers)
            {
                Doc doc = DocCache.GetDoc(user.DocID);
                if (doc != null && doc.CanViewDoc)
                {
                    DocDataSet.ABDocsRow row = doc.Data.ABDocs[0];
                    items.Add(new CalendarReferenceItem
                    {
                        DocID = user.DocID,
                        UserID = user.PrincipalID,
                        CalendarReference = user.CalendarReference,
                        StartDate = row.IsStartDateNull() ? Entity.NULL_DATE : row.StartDate,
                        DueDate = row.IsDueDateNull() ? Entity.NULL_DATE : row.DueDate
                    });
                }
            }
            return items;
        }

        /// <summary>
        /// Gives the documents the items' dates (those not null) and the account's calendar reference.
        /// </summary>
        public CDocDataSet[] UpdateDocsScheduling(long accountID, CalendarReferenceItem[] data)
        {
            List<Doc> docs = new List<Doc>();
            Transaction(() => Array.ForEach(data, item => docs.Add(Change(item.DocID, doc =>
            {
                DocDataSet.ABDocsRow row = doc.Data.ABDocs[0];
                if (!Entity.IsNullDate(item.StartDate))
                {
                    row.StartDate = item.StartDate;
                }
                if (!Entity.IsNullDate(item.DueDate))
                {
                    row.DueDate = item.DueDate;
                }
                doc.GetUserRow(Doc.Account(accountID), true)["CalendarReference"] = (object)item.CalendarReference ?? DBNull.Value;
            }))));
            return DataUtil.ConvertToClientDocDataSet(docs);
        }

        private static string Subject(Doc doc)
        {
            return doc.Data.ABDocs[0].IsSubjectNull() ? null : doc.Data.ABDocs[0].Subject;
        }

        /// <summary>
        /// The other documents of the template created in the last days whose value of the (key)
        /// field holds the value, the most similar first: the similarity is the share of the
        /// value in the document's.
        /// </summary>
        public List<LimitedDoc> GetDocsByKeyField(long accountID, long docID, long typeID, long fieldID, string value, long lastXDays)
        {
            EntityIDDataSet ids = EntityReader.GetIDs(new DocDataSet().ABDocs, "CustomTemplateID = @p0 AND DocID <> @p1 AND CreatedOn >= @p2" +
                " AND DocID IN (SELECT DocID FROM ABCustomFields WHERE FieldID = @p3 AND PrincipalID = 0 AND StringValue LIKE @p4)",
                typeID, docID, DateTime.Now.AddDays(-lastXDays), fieldID, "%" + value + "%");
            return GetDocs(ids).ConvertAll(doc => new LimitedDoc
            {
                DocID = doc.EntityID,
                Reference = doc.Data.ABDocs[0].IsReferenceNull() ? null : doc.Data.ABDocs[0].Reference,
                Subject = Subject(doc),
                Similarity = 100 * value.Length / Math.Max(1, doc.Data.ABCustomFields.FindByDocIDFieldIDPrincipalID(doc.EntityID, fieldID, 0).StringValue.Length)
            }).OrderByDescending(doc => doc.Similarity).ToList();
        }

        /// <summary>
        /// The folder path of the items that the current account sent by e-mail.
        /// </summary>
        public const string SENT_FOLDER_PATH = "Sent";

        /// <summary>
        /// Mails the item to the principals of its rights but the current account; with SetFolder
        /// the item goes into the account's folder of SENT_FOLDER_PATH.
        /// </summary>
        public void SendItemByEmail(CDocDataSet item, SendEmailOptions options)
        {
            Doc doc = GetDoc(item.PrimaryDoc.DocID);
            long[] principalIDs = item.Rights.Cast<CDocDataSet.RightsRow>().Select(right => right.PrincipalID).Where(id => id != Doc.Account(0)).Distinct().ToArray();
            if (!DocMail.Send(doc, principalIDs, null))
            {
                throw new LogicException(string.Format("No recipient of item {0} has an e-mail address.", doc.EntityID), ServerErrorCodes.GeneralError);
            }
            if ((options & SendEmailOptions.SetFolder) != 0)
            {
                Transaction(() => Change(doc.EntityID, changed => SetUserFolder(changed, FolderByPath(SENT_FOLDER_PATH, true))));
            }
        }

        /// <summary>
        /// Starts the item with the client's changes: it is in progress, and changed for its other users.
        /// </summary>
        public Doc StartItem(long accountID, CDocDataSet ds)
        {
            Doc doc = Update(ds.PrimaryDoc.DocID, ds);
            doc.Data.ABDocs[0].Status = (int)StatusEnum.InProgress;
            MarkDirty(doc);
            SaveDoc(doc);
            return doc;
        }

        /// <summary>
        /// Keeps each reminder in the account's properties of the document, where a task's reminder
        /// is kept (section Task, key Reminder, round-trip form); a null date leaves it empty.
        /// </summary>
        public void UpdateUserReminders(long accountID, UserReminderDetails[] reminders)
        {
            Transaction(() => Array.ForEach(reminders, reminder => SetUserProperty(reminder.DocID, accountID, "Task", "Reminder",
                Entity.IsNullDate(reminder.ReminderDate) ? string.Empty : reminder.ReminderDate.ToString("o"))));
        }

        /// <summary>
        /// The items of the item's process, the tree of linked items it stands in, from its top down,
        /// as far as the current user may view them; without an ID the item is the one whose
        /// reference is the source.
        /// </summary>
        public ProcessItem[] GetProcessItems(long itemID, string source)
        {
            EntityIDDataSet byReference = itemID > 0 ? null : DocIDsByReferences(new[] { source });
            Doc top = GetDoc(byReference == null ? itemID : byReference.IDS.Count == 0 ? 0 : byReference.IDS[0].EntityID);
            HashSet<long> seen = new HashSet<long>();
            for (Doc parent = top; parent != null && seen.Add(parent.EntityID); parent = parent.ParentDocs.Find(doc => doc.CanViewDoc))
            {
                top = parent;
            }
            List<ProcessItem> items = new List<ProcessItem>();
            seen.Clear();
            AddProcessItems(items, seen, top, 0);
            return items.ToArray();
        }

        private static void AddProcessItems(List<ProcessItem> items, HashSet<long> seen, Doc doc, long parentID)
        {
            if (seen.Add(doc.EntityID))
            {
                items.Add(new ProcessItem { ItemID = doc.EntityID, ParentID = parentID, Subject = Subject(doc), Status = doc.Status });
                doc.ChildDocs.FindAll(child => child.CanViewDoc).ForEach(child => AddProcessItems(items, seen, child, doc.EntityID));
            }
        }

        #endregion
    }
}
