using System;
using System.Collections.Generic;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Server.Logic
{
    public class TaskLogic
    {
        public Doc CreateTask(TaskDetails details) => throw new NotImplementedException();

        public Doc CreateTask(TaskDetails details, CustomFieldStruct[] customFields, bool isRecurring, out HashSet<long> failedUsers,
            bool skipNotifications, Principal creator, bool checkRights, bool isImported) => throw new NotImplementedException();

        public Doc DuplicateTask(long taskID, bool copyAttachment, bool saveAsDraft) => throw new NotImplementedException();

        public Doc UpdateUsers(long taskID, ref long[] toRecipients, ref long[] ccRecipients, bool notifyUsers) => throw new NotImplementedException();

        public string SetPropertiesForNewTask(string sectionName, string propertyKey, object propertyValue) => throw new NotImplementedException();

        public Doc RejectTask(long taskID, string comment, string richComment, SendMailEnum sendMail) => throw new NotImplementedException();

        public Doc ReopenTask(long taskID, string comment, string richComment, SendMailEnum sendMail, long[] reopenForUsers, bool fromClientData) => throw new NotImplementedException();

        public Doc ForwardTask(long taskID, string comment, string richComment, long[] newRecipients, SendMailEnum sendMail, bool addCurrentOwnerToCC) => throw new NotImplementedException();

        public Doc ChangeTaskCreator(long taskID, long from, long parentID) => throw new NotImplementedException();

        public List<Doc> CompleteTask(long[] taskIDs, TaskComplete[] taskComplete, bool fromClientData) => throw new NotImplementedException();

        public Doc SetTaskDetails(long taskID, TaskDetails taskDetails, CustomFieldStruct[] customFields) => throw new NotImplementedException();

        public Doc SetReminderForMe(long taskID, DateTime date) => throw new NotImplementedException();

        public Doc SetReminderForRecipients(long taskID, DateTime date) => throw new NotImplementedException();

        public Doc SetTaskOptions(long taskID, TaskOptionsData options) => throw new NotImplementedException();

        public CDocDataSet[] CompleteTasks(long accountID, CDocDataSet[] tasks, TaskComplete[] completeParams) => throw new NotImplementedException();

        public CDocDataSet[] ForwardTasks(long accountID, CDocDataSet[] tasks, TaskForward[] forwardParams) => throw new NotImplementedException();

        public CDocDataSet[] RejectTasks(long accountID, CDocDataSet[] tasks, TaskReject[] rejectParams) => throw new NotImplementedException();

        /// <param name="tasks">The tasks as the client has them, or null to reopen them as stored.</param>
        public CDocDataSet[] ReopenTasks(long accountID, CDocDataSet[] tasks, TaskReopen[] reopenParams) => throw new NotImplementedException();
    }
}
