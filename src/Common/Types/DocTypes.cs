using System;
using System.Collections.Generic;
using System.Xml;

namespace SelraNia.Common.Types
{
    public enum DocTypeEnum
    {
        Task = 1,
        Meeting = 2,
        Decision = 3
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
    /// The right of a user in the client data set's Rights table: the server's rights, as they are copied.
    /// </summary>
    public enum RightsEnum
    {
        Recipients = DocRightsEnum.To,
        Viewers = DocRightsEnum.CC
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

    /// <summary>
    /// An activity to change, or with an ActivityID of 0 or less a new one on DocID.
    /// </summary>
    public class ActivityBatchItem
    {
        public long ActivityID;
        public long DocID;
        public ActivityTypeEnum ActivityType;
        public string Description;
        public string RichDescription;
    }

    /// <summary>
    /// A document scheduled in a user's calendar: the calendar's reference of it, and its dates.
    /// </summary>
    public class CalendarReferenceItem
    {
        public long DocID;
        public long UserID;
        public string CalendarReference;
        public DateTime StartDate;
        public DateTime DueDate;
    }

    /// <summary>
    /// A document found by its key field, and how similar its value is (a percentage).
    /// </summary>
    public class LimitedDoc
    {
        public long DocID;
        public string Reference;
        public string Subject;
        public int Similarity;
    }

    /// <summary>
    /// An item of a process: the tree of linked items; ParentID is 0 for the top.
    /// </summary>
    public class ProcessItem
    {
        public long ItemID;
        public long ParentID;
        public string Subject;
        public StatusEnum Status;
    }

    /// <summary>
    /// The user's reminder of a document; a null date (DateTime.MinValue) clears it.
    /// </summary>
    public class UserReminderDetails
    {
        public long DocID;
        public DateTime ReminderDate;
    }

    /// <summary>
    /// Property values by section and key, of a document, a user or a principal.
    /// </summary>
    public class Properties
    {
        private readonly XmlDocument xml = new XmlDocument();

        public Properties(string xmlText)
        {
            xml.LoadXml(string.IsNullOrEmpty(xmlText) ? "<Properties />" : xmlText);
        }

        public string Get(string section, string key, string defaultValue)
        {
            XmlElement property = Find(section, key, false);
            return property == null ? defaultValue : property.GetAttribute("Value");
        }

        public void Set(string section, string key, string value)
        {
            Find(section, key, true).SetAttribute("Value", value);
        }

        private XmlElement Find(string section, string key, bool create)
        {
            foreach (XmlElement property in xml.DocumentElement.GetElementsByTagName("Property"))
            {
                if (property.GetAttribute("Section") == section && property.GetAttribute("Key") == key)
                {
                    return property;
                }
            }
            if (!create)
            {
                return null;
            }
            XmlElement added = (XmlElement)xml.DocumentElement.AppendChild(xml.CreateElement("Property"));
            added.SetAttribute("Section", section);
            added.SetAttribute("Key", key);
            return added;
        }

        public string ToXml()
        {
            return xml.OuterXml;
        }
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
