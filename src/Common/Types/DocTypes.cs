using System;
using System.Collections.Generic;

namespace SelraNia.Common.Types
{
    public enum DocTypeEnum
    {
        Task = 1,
        Meeting = 2
    }

    /// <summary>
    /// The document types as the client data sets hold them (an int column).
    /// </summary>
    public static class DocType
    {
        public const int atiMeeting = (int)DocTypeEnum.Meeting;
    }

    public enum DocRightsEnum
    {
        Administrator = 1,
        View = 2,
        To = 3,
        CC = 4,
        Responder = 5,
        InformationCopy = 6,
        Participant = 7,
        Absent = 8,
        CcRecipient = 9
    }

    /// <summary>
    /// The right of a user in the client data set's Rights table.
    /// </summary>
    public enum RightsEnum
    {
        Recipients = 1,
        Viewers = 2
    }

    /// <summary>
    /// Embedded has the value of the Open API's AttachmentType.Embedded: both go into the same column.
    /// </summary>
    public enum AttachmentTypeEnum
    {
        Embedded = 1,
        Normal = 2,
        File = 3
    }

    public enum ActivityTypeEnum
    {
        Response = 1
    }

    /// <summary>
    /// A document's status; the Open API's ItemStatus has the same values.
    /// </summary>
    public enum StatusEnum
    {
        Draft = 1,
        New = 2,
        InProgress = 4,
        PendingApproval = 5,
        Rejected = 6,
        Completed = 8,
        Cancelled = 9,
        Frozen = 10,
        Sent = 22
    }

    [Flags]
    public enum RoleFlags
    {
        From = 1,
        To = 2,
        CC = 4
    }

    [Flags]
    public enum SendEmailOptions
    {
        SetFolder = 1
    }

    [Flags]
    public enum UpdateFolderOptions
    {
        SuppressResult = 1
    }

    public struct CustomFieldStruct
    {
        public long FieldID;
        public long IntValue;
        public double FloatValue;
        public DateTime DateValue;
        public string StringValue;
        public string DisplayStringValue;
    }

    public class DocAssociatedData
    {
    }

    public class ActivityBatchItem
    {
    }

    public class CalendarReferenceItem
    {
    }

    public class LimitedDoc
    {
    }

    public class ProcessItem
    {
    }

    public class UserReminderDetails
    {
    }

    /// <summary>
    /// Property values by section and key, of a document, a user or a principal.
    /// </summary>
    public class Properties
    {
        public string ToXml() => throw new NotImplementedException();
    }

    /// <summary>
    /// Items with their field values: the input and the result of GetInfluencingValues.
    /// </summary>
    public class InfluencingField
    {
        public List<ItemFields> ItemsFields = new List<ItemFields>();
    }

    public class ItemFields
    {
        public long DocID;
        public long TemplateID;
        public List<FieldValue> Fields = new List<FieldValue>();
    }

    public class FieldValue
    {
        public long FieldID;
        public string Key;
        public string Value;
    }

    public class IDValue
    {
        public long ID;
        public string Value;
    }
}
