/*
 * Declares the server's service contracts and the data shapes they pass. Three WCF contracts, for
 * meetings, documents and tasks, each take a stream argument and return DocResult. Plain
 * interfaces describe grid queries, user lookup, item operations, system synchronization and saved
 * searches. The item structs nest: ItemDetailsEx wraps ItemDetails with parents, a type, fields
 * and attachments, and ItemDetailsEx2 wraps that with an ID, a sender, a status and an archive
 * flag.
 */
using System;
using System.ServiceModel;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.ReportService;
using SelraNia.Common.Types;

namespace SelraNia.Server.WebApp {
    /// <summary>
    /// Numbering starts at 1, so the default value of zero matches no member.
    /// </summary>
    public enum SendData {
        Embedded = 1,
        Link = 2
    }

    /// <summary>
    /// This namespace becomes the XML namespace of the contract's messages, so changing it breaks
    /// compatibility with existing clients.
    /// </summary>
    [ServiceContract(Namespace = "http://selrania.com/services/")]
    public interface IMeetingService {
        [OperationContract]
        DocResult Publish(MeetingPublishStream meeting);
    }

    [ServiceContract(Namespace = "http://selrania.com/services/")]
    public interface IDocService {
        [OperationContract]
        DocResult CreateDoc(DocStream doc);

        [OperationContract]
        DocResult UpdateDoc(DocStream doc);

        [OperationContract]
        DocResult StartItem(DocStream doc);

        [OperationContract]
        DocResult SendItemByEmail(DocEmailStream doc);
    }

    [ServiceContract(Namespace = "http://selrania.com/services/")]
    public interface ITaskService {
        [OperationContract]
        DocResult Reject(TaskRejectStream task);

        [OperationContract]
        DocResult Complete(TaskCompleteStream task);

        /// <summary>
        /// Freeze and Cancel take the same TaskCompleteStream as Complete, so one message type
        /// serves all three operations.
        /// </summary>
        [OperationContract]
        DocResult Freeze(TaskCompleteStream task);

        [OperationContract]
        DocResult Cancel(TaskCompleteStream task);

        [OperationContract]
        DocResult Reopen(TaskReopenStream task);
    }

    public interface IGridService {
        GridItemDetails[] GetUserItems(long accountID);
        GridItemDetails[] GetUserItems(long accountID, long searchID);
        GridItemDetails[] GetUserItems(long accountID, CSearchDataSet search);
        /// <summary>
        /// The GetGridCells overloads select items by explicit item IDs, by a saved search ID or by
        /// an ad hoc CSearchDataSet, and each returns a jagged ReportCell array.
        /// </summary>
        ReportCell[][] GetGridCells(long accountID, long[] itemIDs, ReportDataSet fields);
        ReportCell[][] GetGridCells(long accountID, long searchID, ReportDataSet fields);
        ReportCell[][] GetGridCells(long accountID, CSearchDataSet search, ReportDataSet fields);
    }



    public interface IOpenApiUser {
        long GetCurrentUserID();
        long[] ResolveUserIDs(string[] emails);
    }

    /// <summary>
    /// Most operations identify the caller by accountID. CreateItem and CreateItemEx also have
    /// ByName forms that take a user name, and GetAccountID maps a user name to an ID.
    /// </summary>
    public interface IOpenItemApi {
        long CreateItem(long accountID, ItemDetails details);
        long CreateItemByName(string userName, ItemDetails details);
        long CreateItemEx(long accountID, ItemDetailsEx details);
        long CreateItemExByName(string userName, ItemDetailsEx details);
        void AddResponse(long accountID, long itemID, string text);
        void UpdateItem(long accountID, long itemID, ItemDetails details);
        void UpdateItemEx(long accountID, long itemID, ItemDetailsEx details);
        void PublishDocument(string userName, string path, byte[] document, bool onlyValidate);
        void CompleteItem(long accountID, long itemID, bool archive);
        void CancelItem(long accountID, long itemID, bool archive);
        void FreezeItem(long accountID, long itemID);
        void ReopenItem(long accountID, long itemID, long[] userIDs);
        void RejectItem(long accountID, long itemID);
        void ForwardItem(long accountID, long itemID, long[] recipientIDs, bool keepUpdated);
        void ArchiveItem(long accountID, long itemID);
        ItemDetailsEx2[] GetItems(long accountID, long[] itemIDs);
        long GetAccountID(string userName);
    }

    public interface IOpenApiSystem {
        string SynchronizeWithActiveDirectory();
        string SynchronizeOrganizationalStructure();
    }

    public interface IOpenApiSearch {
        ItemDetailsEx2[] PerformExistingSearch(long accountID, long searchID);
    }

    /// <summary>
    /// As a value type, an unset instance has null To and CC arrays and DateTime.MinValue for both
    /// dates.
    /// </summary>
    public struct ItemDetails {
        public string Subject;
        public string Description;
        public long[] To;
        public long[] CC;
        public DateTime StartDate;
        public DateTime PlannedCompleteDate;
        public ItemPriority Priority;
    }

    public struct ItemDetailsEx {
        public ItemDetails Details;
        public long[] ParentIDs;

        public long TypeID;
        public FieldDetails[] Fields;
        public AttachmentDetails[] Attachments;
    }

    public struct ItemDetailsEx2 {
        public ItemDetailsEx DetailsEx;
        public long ItemID;
        public long From;
        public ItemStatus Status;
        public bool Archived;
    }

    public struct FieldDetails {
        public long FieldID;
        public FieldType DataType;
        public long IntValue;

        public double FloatValue;
        public string TextValue;
        public DateTime DateValue;

        public string[] UserValues;
        /// <summary>
        /// A struct can hold an array of its own type, because the array is a reference, so lookup
        /// values can nest FieldDetails to any depth.
        /// </summary>
        public FieldDetails[] LookupValues;
    }

    public struct AttachmentDetails {
        public string Name;
        public AttachmentType Type;
        public byte[] Data;
        public string Comments;
        public string DisplayText;
    }

    public struct EmailDetails {
        public string Address;
        public string DisplayName;
    }

    /// <summary>
    /// The values have gaps, for example none is 3 and Sent is 22, so casting an integer can yield
    /// a value with no named member.
    /// </summary>
    public enum ItemStatus {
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

    /// <summary>
    /// The values rise from Low to High, so priorities compare numerically.
    /// </summary>
    public enum ItemPriority {
        Low = 1,
        Normal = 2,
        High = 3
    }

    public enum FieldType {
        Bool = 1,
        Date = 2,
        Float = 3,
        Text = 4,
        Lookup = 5,
        MultiLookup = 6,
        User = 7
    }


    /// <summary>
    /// Uses the same numbers as SendData, so the two enums convert by integer cast.
    /// </summary>
    public enum AttachmentType {
        Embedded = 1,
        Link = 2
    }
}
