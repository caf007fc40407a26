/*
 * Declares the enums and plain data structs that carry task operations between client and server,
 * such as creating, completing, rejecting, reopening and forwarding a task. The structs hold only
 * public fields and contain no logic.
 */
using System;
using SelraNia.Server.WebApp;

namespace SelraNia.Common.Types
{
    /// <summary>
    /// What completing a task does. Completed is another name for CompletionComplete.
    /// </summary>
    public enum CompleteActionEnum
    {
        CompletionComplete = 1,
        Completed = CompletionComplete,
        Cancel = 2,
        Freeze = 3
    }

    /// <summary>
    /// Whether an action on a task sends mail (to the users it concerns). DoNotSendMail is another name for DontSend.
    /// </summary>
    public enum SendMailEnum
    {
        DontSend = 1,
        DoNotSendMail = DontSend,
        SendMail = 2
    }

    /// <summary>
    /// The bits combine, so a value of 3 asks both to send mail and to set recipients as viewers.
    /// </summary>
    [Flags]
    public enum OptionsFlags
    {
        SendMail = 1,
        SetRecipientsAsViewers = 2
    }

    public struct TaskDetails
    {
        public string Subject;
        public string DescriptionHtml;
        public long From;
        public long[] ToRecipients;
        public long[] CcRecipients;
        public DateTime DateStart;
        public DateTime DatePlannedComplete;
        public ItemPriority Priority;
        public bool SaveAsDraft;
        public string Reference;
        public long FolderID;
        public long[] DocParentIDs;
        public string[] ParentReferences;
        public OptionsFlags Flags;
        public long TemplateID;
    }

    public struct TaskComplete
    {
        public string Comment;
        public string RichComment;
        public DateTime DateComplete;
        public bool MoveToRecycle;
        public CompleteActionEnum CompleteAction;
    }

    public struct TaskReject
    {
        public string Comment;
        public string RichComment;
    }

    public struct TaskReopen
    {
        /// <summary>
        /// This is the only one of these structs that names its task.
        /// </summary>
        public long TaskID;
        public string Comment;
        public string RichComment;
        public long[] ReopenForUsers;
    }

    public struct TaskForward
    {
        public string Comment;
        public string RichComment;
        public long[] NewRecipients;
        public bool AddCurrentOwnerToCC;
    }

    public struct TaskOptionsData
    {
    }
}
