using System;
using System.Collections.Generic;
using SelraNia.Common.Entities;
using SelraNia.Common.Meeting;
using SelraNia.Common.Types;

namespace SelraNia.Server.Logic
{
    public class MeetingLogic : BaseMeetingLogic
    {
        public Doc CreateMeeting(MeetingDetails details, CustomFieldStruct[] customFields, out HashSet<long> failedUsers,
            bool sendMail, Principal creator, bool checkRights) => throw new NotImplementedException();

        public Doc SetMeetingDetails(long meetingID, MeetingDetails meetingDetails, CustomFieldStruct[] customFields) => throw new NotImplementedException();

        public Doc UpdateUsers(long meetingID, long[] participants, long[] absents, long[] ccRecipients) => throw new NotImplementedException();

        public Doc DuplicateMeeting(long meetingID, bool copyAttachment, bool copyOpenTasks, bool copyDraftTasks, bool copyPublishDecision,
            bool copyDraftDecision) => throw new NotImplementedException();

        public List<Doc> DeleteMeeting(long[] meetingIDs) => throw new NotImplementedException();

        /// <summary>
        /// Unlinks the items and attachments with the given GUIDs from the meeting document.
        /// </summary>
        public void DetachFromDocument(string documentGuid, List<string> guids) => throw new NotImplementedException();

        public void AddDocumentAttachment(string documentGuid, string fullFileName, bool isDocumentEmbeddedAttachment, byte[] bytes) => throw new NotImplementedException();

        public PublushPermissionsReturnData HasPermissionsToPublish(long accountID, string docGuid, long docTemplate) => throw new NotImplementedException();
    }
}
