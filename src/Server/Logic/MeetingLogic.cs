/*
 * Handles meetings on top of BaseMeetingLogic and the shared DocLogic. It creates a meeting
 * document with its custom fields, replaces its participant lists, duplicates it with chosen child
 * items, and marks it deleted for all its users. It also detaches or attaches items through the
 * GUID reference of the meeting document. Multi-step changes run inside one DocLogic.Transaction
 * call, and operations by GUID first resolve the meeting through FindByReference and then pass it
 * through CheckPublisher.
 */
using System;
using System.Collections.Generic;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Meeting;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    public class MeetingLogic : BaseMeetingLogic
    {
        /// <summary>
        /// A new meeting of the creator (the session's account when null) with the custom fields' values.
        /// </summary>
        public Doc CreateMeeting(MeetingDetails details, CustomFieldStruct[] customFields, out HashSet<long> failedUsers,
            bool sendMail, Principal creator, bool checkRights)
        {
            failedUsers = new HashSet<long>();
            CDocDataSet ds = new CDocDataSet();
            // The client-side data set holds a single Docs row of type Meeting, from which NewDoc
            // creates the document.
            CDocDataSet.DocsRow row = ds.Docs.NewDocsRow();
            row.DocID = -1;
            row.DocType = (int)DocTypeEnum.Meeting;
            ds.Docs.AddDocsRow(row);
            // A null creator passes 0 as the owner.
            Doc meeting = GlobalSettings.Logic.DocLogic.NewDoc(creator == null ? 0 : creator.EntityID, ds);
            // A null custom field array becomes an empty one, and the document
            // SetCustomFieldValues returns is the meeting returned.
            return GlobalSettings.Logic.DocLogic.SetCustomFieldValues(meeting.EntityID, customFields ?? new CustomFieldStruct[0], true, checkRights, true, 0);
        }

        public Doc SetMeetingDetails(long meetingID, MeetingDetails meetingDetails, CustomFieldStruct[] customFields)
        {
            // Here the flags differ from creation in the first two booleans; the meeting returned
            // is the one SetCustomFieldValues gives back.
            return GlobalSettings.Logic.DocLogic.SetCustomFieldValues(meetingID, customFields ?? new CustomFieldStruct[0], false, true, true, 0);
        }

        /// <summary>
        /// The meeting's participants, absents and CC recipients become those given (a null list stays as it is).
        /// </summary>
        public Doc UpdateUsers(long meetingID, long[] participants, long[] absents, long[] ccRecipients)
        {
            DocLogic logic = GlobalSettings.Logic.DocLogic;
            Doc meeting = null;
            // Three SetUsers calls run in one Transaction call. Only the last call's document is
            // kept, since it is read after all three changes.
            DocLogic.Transaction(() =>
            {
                logic.SetUsers(meetingID, participants, DocRightsEnum.Participant, true);
                logic.SetUsers(meetingID, absents, DocRightsEnum.Absent, true);
                meeting = logic.SetUsers(meetingID, ccRecipients, DocRightsEnum.CcRecipient, true);
            });
            return meeting;
        }

        /// <summary>
        /// A new meeting with the meeting's details, rights and custom fields, its attachments when asked;
        /// the items asked for (open or draft tasks, published or draft decisions) linked to it.
        /// </summary>
        public Doc DuplicateMeeting(long meetingID, bool copyAttachment, bool copyOpenTasks, bool copyDraftTasks, bool copyPublishDecision,
            bool copyDraftDecision)
        {
            // The source meeting is read before the transaction, and its child items are later
            // narrowed to those with CanViewDoc.
            DocLogic logic = GlobalSettings.Logic.DocLogic;
            Doc meeting = logic.GetDoc(meetingID);
            Doc copy = null;
            DocLogic.Transaction(() =>
            {
                // CopyOf builds the copied data set, with attachments when copyAttachment is set;
                // NewDoc with 0 creates the copy from it.
                copy = logic.NewDoc(0, logic.CopyOf(meetingID, copyAttachment));
                foreach (Doc item in meeting.ChildDocs.FindAll(item => item.CanViewDoc))
                {
                    bool draft = item.Status == StatusEnum.Draft;
                    // A draft task follows copyDraftTasks, and any other task needs copyOpenTasks
                    // and a status other than Completed or Cancelled. Every other type follows
                    // copyDraftDecision when draft and copyPublishDecision otherwise. For example,
                    // a Completed task is never linked, and a draft decision is linked only with
                    // copyDraftDecision.
                    if (item.DocType == DocTypeEnum.Task ? (draft ? copyDraftTasks : copyOpenTasks && item.Status != StatusEnum.Completed && item.Status != StatusEnum.Cancelled)
                        : (draft ? copyDraftDecision : copyPublishDecision))
                    {
                        // The existing item is linked under the copy; it is not duplicated.
                        logic.AddToParent(copy.EntityID, item.EntityID, true, false);
                    }
                }
            });
            // The copy is read again through DocCache after the transaction, so the links just
            // added are included.
            return DocCache.GetDoc(copy.EntityID);
        }

        /// <summary>
        /// The meetings, which their administrator deletes, deleted (hidden) for all their users.
        /// </summary>
        public List<Doc> DeleteMeeting(long[] meetingIDs)
        {
            DocLogic logic = GlobalSettings.Logic.DocLogic;
            List<Doc> meetings = new List<Doc>();
            DocLogic.Transaction(() =>
            {
                foreach (long meetingID in meetingIDs)
                {
                    // Each meeting passes through CheckPublisher with its ID. A failure stops the
                    // loop inside the transaction.
                    Doc meeting = CheckPublisher(logic.GetDoc(meetingID), meetingID);
                    // Select() returns an array of the rights rows, so the table may change while
                    // the loop runs.
                    foreach (DocDataSet.ABRightsRow right in meeting.Data.ABRights.Select())
                    {
                        // Every principal holding a right gets its user row flagged Deleted; no
                        // row is removed.
                        meeting.GetUserRow(right.PrincipalID, true).Deleted = true;
                    }
                    logic.SaveDoc(meeting);
                    meetings.Add(meeting);
                }
            });
            return meetings;
        }

        /// <summary>
        /// Unlinks the items with the given GUIDs from the meeting document.
        /// </summary>
        public void DetachFromDocument(string documentGuid, List<string> guids)
        {
            // Items whose ABDocs Reference is in the GUID list are detached, and the whole call
            // runs in one transaction.
            DocLogic.Transaction(() => Detach(CheckPublisher(FindByReference(documentGuid), documentGuid), item => guids.Contains(item.Data.ABDocs[0].Reference)));
        }

        public void AddDocumentAttachment(string documentGuid, string fullFileName, bool isDocumentEmbeddedAttachment, byte[] bytes)
        {
            Doc meeting = CheckPublisher(FindByReference(documentGuid), documentGuid);
            // The file is stored on the meeting, which is then saved through DocLogic outside any
            // transaction.
            StoreFile(meeting, fullFileName, isDocumentEmbeddedAttachment, bytes);
            GlobalSettings.Logic.DocLogic.SaveDoc(meeting);
        }

        public PublushPermissionsReturnData HasPermissionsToPublish(long accountID, string docGuid, long docTemplate)
        {
            return HasPermissions(accountID, FindByReference(docGuid), docTemplate);
        }
    }
}
