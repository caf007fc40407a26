using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Meeting;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// Publishes meeting documents of one sub-type (ServerLogic.GetMeetingLogic).
    /// </summary>
    /// <remarks>A meeting document and its items are found by their GUIDs, their references; the items are its child documents.</remarks>
    public abstract class BaseMeetingLogic
    {
        /// <summary>
        /// The items of the meeting document created or updated from the client data set, the
        /// document file stored, the send action followed.
        /// </summary>
        /// <remarks>The first row of Docs is the meeting document, the others its items; items no longer
        /// among currentDocumentItems are detached. Validate only checks that the user may publish.</remarks>
        /// <param name="link">The document's file name or link.</param>
        public CDocDataSet PublishDocument(long accountID, CDocDataSet doc, List<string> currentDocumentItems, string link,
            bool isDocumentEmbeddedAttachment, byte[] documentFile, DocSendActionEnum sendAction)
        {
            if (doc == null || doc.PrimaryDoc == null)
            {
                throw new LogicException("The meeting document is missing.", ServerErrorCodes.GeneralError);
            }
            CDocDataSet.DocsRow row = doc.PrimaryDoc;
            Doc meeting = FindByReference(row.IsReferenceNull() ? null : row.Reference);
            if (!HasPermissions(accountID, meeting, row.IsCustomTemplateIDNull() ? 0 : row.CustomTemplateID).HasPermissions)
            {
                throw new LogicException("The user may not publish this meeting document.", ServerErrorCodes.GeneralError);
            }
            if (sendAction == DocSendActionEnum.Validate)
            {
                return doc;
            }
            DocLogic logic = GlobalSettings.Logic.DocLogic;
            DocLogic.Transaction(() =>
            {
                meeting = Publish(accountID, meeting, Part(doc, 0));
                if (!string.IsNullOrEmpty(link))
                {
                    StoreFile(meeting, link, isDocumentEmbeddedAttachment, documentFile);
                    logic.SaveDoc(meeting);
                }
                List<string> items = new List<string>(currentDocumentItems ?? new List<string>());
                for (int i = 1; i < doc.Docs.Count; i++)
                {
                    Doc item = Publish(accountID, FindByReference(doc.Docs[i].IsReferenceNull() ? null : doc.Docs[i].Reference), Part(doc, i));
                    logic.AddToParent(meeting.EntityID, item.EntityID, true, true);
                    items.Add(item.Data.ABDocs[0].Reference);
                }
                if (currentDocumentItems != null)
                {
                    Detach(DocCache.GetDoc(meeting.EntityID), item => !items.Contains(item.Data.ABDocs[0].Reference));
                }
            });
            return DataUtil.ConvertToClientDocDataSet(DocCache.GetDoc(meeting.EntityID));
        }

        private static Doc Publish(long accountID, Doc doc, CDocDataSet ds)
        {
            DocLogic logic = GlobalSettings.Logic.DocLogic;
            return doc == null ? logic.NewDoc(accountID, ds) : logic.PublishDoc(doc.EntityID, ds);
        }

        /// <summary>
        /// The client data set of one of its documents: its row and custom fields; the rights and
        /// attachments are the meeting document's.
        /// </summary>
        private static CDocDataSet Part(CDocDataSet doc, int index)
        {
            CDocDataSet part = (CDocDataSet)doc.Copy();
            long docID = part.Docs[index].DocID;
            for (int i = part.Docs.Count - 1; i >= 0; i--)
            {
                if (i != index)
                {
                    part.Docs.Rows.RemoveAt(i);
                }
            }
            foreach (DataRow row in part.CustomFields.Select("DocID <> " + docID))
            {
                part.CustomFields.Rows.Remove(row);
            }
            if (index > 0)
            {
                part.Rights.Clear();
                part.Attachments.Clear();
            }
            return part;
        }

        /// <summary>
        /// The document of the GUID; null when there is none.
        /// </summary>
        protected static Doc FindByReference(string reference)
        {
            EntityIDDataSet ids = reference == null ? new EntityIDDataSet() : EntityReader.GetIDs(new DocDataSet().ABDocs, "Reference = @p0", reference);
            return ids.IDS.Count == 0 ? null : DocCache.GetDoc(ids.IDS[0].EntityID);
        }

        /// <summary>
        /// A published meeting document may be published again by its administrators; a new one by a
        /// user who may view its template (when it has one).
        /// </summary>
        protected static PublushPermissionsReturnData HasPermissions(long accountID, Doc meeting, long templateID)
        {
            Template template = templateID == 0 ? null : TemplateCache.GetTemplate(templateID);
            return new PublushPermissionsReturnData
            {
                DocID = meeting == null ? 0 : meeting.EntityID,
                HasPermissions = (meeting == null || meeting.HasRight(accountID, DocRightsEnum.Administrator))
                    && (templateID == 0 || (template != null && template.HasRights(Doc.Account(accountID), (int)TemplateAccessRightsEnum.View)))
            };
        }

        /// <summary>
        /// The meeting document (of the key, an ID or a GUID), refused unless it exists and the current user may publish it.
        /// </summary>
        protected static Doc CheckPublisher(Doc meeting, object key)
        {
            if (meeting == null || !HasPermissions(0, meeting, 0).HasPermissions)
            {
                throw new LogicException(string.Format("Meeting document {0} does not exist or may not be changed.", key), ServerErrorCodes.GeneralError);
            }
            return meeting;
        }

        /// <summary>
        /// Unlinks the meeting document's items that match.
        /// </summary>
        protected static void Detach(Doc meeting, Predicate<Doc> match)
        {
            foreach (Doc item in meeting.ChildDocs.FindAll(match))
            {
                GlobalSettings.Logic.DocLogic.RemoveFromParent(meeting.EntityID, item.EntityID);
            }
        }

        /// <summary>
        /// Stores the file as the meeting document's attachment of its name (replacing the one there):
        /// embedded, or as a file of the link (its full name).
        /// </summary>
        protected static void StoreFile(Doc meeting, string fullFileName, bool isDocumentEmbeddedAttachment, byte[] bytes)
        {
            string name = Path.GetFileName(fullFileName);
            AttachmentTypeEnum type = isDocumentEmbeddedAttachment ? AttachmentTypeEnum.Embedded : AttachmentTypeEnum.File;
            DataRow[] found = meeting.Data.ABAttachments.Select("Name = '" + name.Replace("'", "''") + "'");
            if (found.Length == 0)
            {
                GlobalSettings.Logic.DocLogic.AddAttachment(meeting.EntityID, name, type, fullFileName, bytes, null, false, fullFileName, bytes == null ? 0 : bytes.Length);
                return;
            }
            DocDataSet.ABAttachmentsRow row = (DocDataSet.ABAttachmentsRow)found[0];
            row.AttachType = (int)type;
            row.Notes = fullFileName;
            row["BinaryData"] = (object)bytes ?? DBNull.Value;
        }

        /// <summary>
        /// The server's document templates.
        /// </summary>
        public static class TemplateWatcher
        {
            /// <summary>
            /// Web.config's DocumentTemplatesFolder, under the data directory (App_Data) when relative.
            /// </summary>
            public static string Folder
            {
                get
                {
                    return Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? string.Empty,
                        ConfigReader.GetValue("DocumentTemplatesFolder", "DocumentTemplates"));
                }
            }

            /// <summary>
            /// Each file of the folder by its name, with the MD5 hash of its content (base64).
            /// </summary>
            public static IEnumerable<DocumentTemplateInfo> List
            {
                get
                {
                    List<DocumentTemplateInfo> list = new List<DocumentTemplateInfo>();
                    using (MD5 md5 = MD5.Create())
                    {
                        foreach (string file in Directory.Exists(Folder) ? Directory.GetFiles(Folder) : new string[0])
                        {
                            list.Add(new DocumentTemplateInfo { Name = Path.GetFileName(file), Hash = Convert.ToBase64String(md5.ComputeHash(File.ReadAllBytes(file))) });
                        }
                    }
                    return list;
                }
            }
        }
    }
}
