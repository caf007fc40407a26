using System;
using System.Collections.Generic;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.WebApp;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// Tasks: documents of DocTypeEnum.Task whose To rights are their recipients and CC rights
    /// their viewers. Each action with a comment sets the task's status and leaves its activity.
    /// </summary>
    public class TaskLogic
    {
        private const string REMINDER_SECTION = "Task";

        private static DocLogic Docs
        {
            get { return GlobalSettings.Logic.DocLogic; }
        }

        public Doc CreateTask(TaskDetails details)
        {
            HashSet<long> failedUsers;
            return CreateTask(details, null, false, out failedUsers, false, null, true, false);
        }

        /// <summary>
        /// Creates the task from the creator (else details.From; 0 is the session's account), a
        /// draft when asked, and mails its recipients when its flags say so.
        /// </summary>
        /// <param name="failedUsers">The recipients that are no principals: they are left out.</param>
        public Doc CreateTask(TaskDetails details, CustomFieldStruct[] customFields, bool isRecurring, out HashSet<long> failedUsers,
            bool skipNotifications, Principal creator, bool checkRights, bool isImported)
        {
            HashSet<long> failed = new HashSet<long>();
            Doc task = null;
            List<long> added = null;
            DocLogic.Transaction(() =>
            {
                CDocDataSet ds = new CDocDataSet();
                CDocDataSet.DocsRow row = ds.Docs.NewDocsRow();
                row.DocID = -1;
                row.DocType = (int)DocTypeEnum.Task;
                if (details.SaveAsDraft)
                {
                    row.Status = (int)StatusEnum.Draft;
                }
                if (!string.IsNullOrEmpty(details.Reference))
                {
                    row.Reference = details.Reference;
                }
                ds.Docs.AddDocsRow(row);
                task = Docs.NewDoc(creator == null ? details.From : creator.EntityID, ds);
                added = SetDetails(task, details, customFields, true, checkRights, failed);
                Docs.SaveDoc(task);
            });
            failedUsers = failed;
            Mail(task, (details.Flags & OptionsFlags.SendMail) != 0 && !skipNotifications, added, null);
            return task;
        }

        /// <summary>
        /// Sets the task's details, folder, parents (added to those it has), recipients and CC
        /// (null: as they are) and custom fields, unsaved; a draft is published unless it stays one.
        /// </summary>
        /// <returns>The principals who got a right.</returns>
        private static List<long> SetDetails(Doc task, TaskDetails details, CustomFieldStruct[] customFields, bool isNew, bool checkRights, HashSet<long> failed)
        {
            DocDataSet.ABDocsRow row = task.Data.ABDocs[0];
            row.Subject = details.Subject;
            row.DescriptionHTML = details.DescriptionHtml;
            row["StartDate"] = Entity.IsNullDate(details.DateStart) ? (object)DBNull.Value : details.DateStart;
            row["DueDate"] = Entity.IsNullDate(details.DatePlannedComplete) ? (object)DBNull.Value : details.DatePlannedComplete;
            row.Priority = (int)details.Priority;
            if (details.TemplateID != 0)
            {
                row.CustomTemplateID = details.TemplateID;
            }
            if (!details.SaveAsDraft && task.Status == StatusEnum.Draft)
            {
                row.Status = (int)StatusEnum.New;
            }
            if (details.FolderID != 0)
            {
                DocLogic.SetUserFolder(task, details.FolderID);
            }
            List<long> parents = new List<long>(details.DocParentIDs ?? new long[0]);
            if (details.ParentReferences != null)
            {
                foreach (EntityIDDataSet.IDSRow parent in Docs.DocIDsByReferences(details.ParentReferences).IDS)
                {
                    parents.Add(parent.EntityID);
                }
            }
            parents.ForEach(parent => Docs.AddToParent(parent, task.EntityID, false, false));
            if (customFields != null)
            {
                Docs.SetCustomFieldValues(task.EntityID, customFields, isNew, checkRights, false, 0);
            }
            List<long> added = SetUsers(task, DocRightsEnum.To, Known(details.ToRecipients, failed));
            added.AddRange(SetUsers(task, DocRightsEnum.CC, Known(details.CcRecipients, failed)));
            return added;
        }

        /// <summary>
        /// The users that are principals; the others go to failed.
        /// </summary>
        private static long[] Known(long[] users, HashSet<long> failed)
        {
            if (users == null)
            {
                return null;
            }
            List<long> known = new List<long>();
            foreach (long user in users)
            {
                if (PrincipalCache.GetPrincipal(user) != null)
                {
                    known.Add(user);
                }
                else
                {
                    failed.Add(user);
                }
            }
            return known.ToArray();
        }

        /// <summary>
        /// Gives the users the right and takes it from the others; null leaves the right as it is.
        /// </summary>
        /// <returns>The users who got it.</returns>
        private static List<long> SetUsers(Doc task, DocRightsEnum right, long[] users)
        {
            List<long> added = new List<long>();
            if (users == null)
            {
                return added;
            }
            foreach (DocDataSet.ABRightsRow row in task.Data.ABRights.Select("[Right] = " + (int)right))
            {
                if (Array.IndexOf(users, row.PrincipalID) < 0)
                {
                    row.Delete();
                }
            }
            foreach (long user in users)
            {
                if (Grant(task, user, right))
                {
                    added.Add(user);
                }
            }
            return added;
        }

        /// <summary>
        /// Gives the user the right, a recipient awake and a CC recipient a viewer.
        /// </summary>
        /// <returns>Whether the user did not have it.</returns>
        private static bool Grant(Doc task, long user, DocRightsEnum right)
        {
            DocDataSet.ABRightsRow row = task.Data.ABRights.FindByDocIDPrincipalIDRight(task.EntityID, user, (int)right);
            bool isNew = row == null;
            if (isNew)
            {
                row = (DocDataSet.ABRightsRow)task.Data.ABRights.Rows.Add(task.EntityID, user, (int)right);
            }
            if (right == DocRightsEnum.To || right == DocRightsEnum.CC)
            {
                row.UserStatus = (int)(right == DocRightsEnum.To ? UserStatusEnum.Awake : UserStatusEnum.IamViewer);
            }
            return isNew;
        }

        /// <summary>
        /// Mails the task with the comment to the users, when asked and the task is no draft.
        /// </summary>
        private static void Mail(Doc task, bool send, IEnumerable<long> users, string comment)
        {
            if (send && task.Status != StatusEnum.Draft)
            {
                DocMail.Send(task, new List<long>(users).ToArray(), comment);
            }
        }

        private static bool Sends(SendMailEnum sendMail)
        {
            return sendMail != SendMailEnum.DontSend;
        }

        /// <summary>
        /// Sets the task's status and makes the change, in one transaction with the activity of
        /// the comment, whose system text is the status and the parameters.
        /// </summary>
        /// <remarks>The activity comes first: after the change the user may no longer see the task.</remarks>
        private static Doc Act(long taskID, ItemStatus status, string comment, string richComment, Action<Task> change, params object[] parameters)
        {
            Task task = (Task)Docs.GetDoc(taskID);
            List<object> sysText = new List<object> { status };
            sysText.AddRange(parameters);
            DocLogic.Transaction(() =>
            {
                GlobalSettings.Logic.StandAloneLogic.AddDocActivity(taskID, ActivityTypeEnum.Response, comment, richComment, sysText.ToArray());
                task.Data.ABDocs[0].Status = (int)status;
                change?.Invoke(task);
                Docs.SaveDoc(task);
            });
            return task;
        }

        public Doc DuplicateTask(long taskID, bool copyAttachment, bool saveAsDraft)
        {
            CDocDataSet ds = Docs.CopyOf(taskID, copyAttachment);
            ds.PrimaryDoc.Status = (int)(saveAsDraft ? StatusEnum.Draft : StatusEnum.New);
            return Docs.NewDoc(0, ds);
        }

        /// <summary>
        /// Gives the task these recipients and CC recipients (null: as they are), those that are
        /// principals, and mails the users added when asked.
        /// </summary>
        public Doc UpdateUsers(long taskID, ref long[] toRecipients, ref long[] ccRecipients, bool notifyUsers)
        {
            Doc task = Docs.GetDoc(taskID);
            HashSet<long> failed = new HashSet<long>();
            toRecipients = Known(toRecipients, failed);
            ccRecipients = Known(ccRecipients, failed);
            List<long> added = SetUsers(task, DocRightsEnum.To, toRecipients);
            added.AddRange(SetUsers(task, DocRightsEnum.CC, ccRecipients));
            Docs.SaveDoc(task);
            Mail(task, notifyUsers, added, null);
            return task;
        }

        /// <summary>
        /// The properties XML of a new task with the one property set.
        /// </summary>
        public string SetPropertiesForNewTask(string sectionName, string propertyKey, object propertyValue)
        {
            Properties properties = new Properties(null);
            properties.Set(sectionName, propertyKey, Convert.ToString(propertyValue));
            return properties.ToXml();
        }

        /// <summary>
        /// Rejects the task; the mail goes to its creator.
        /// </summary>
        public Doc RejectTask(long taskID, string comment, string richComment, SendMailEnum sendMail)
        {
            Task task = (Task)Act(taskID, ItemStatus.Rejected, comment, richComment, null);
            Mail(task, Sends(sendMail), new[] { task.From }, comment);
            return task;
        }

        /// <summary>
        /// Reopens the task (in progress) for the users, who become its recipients again; none
        /// given reopens it for its recipients. The mail goes to them.
        /// </summary>
        public Doc ReopenTask(long taskID, string comment, string richComment, SendMailEnum sendMail, long[] reopenForUsers, bool fromClientData)
        {
            long[] users = null;
            Doc task = Act(taskID, ItemStatus.InProgress, comment, richComment, t =>
            {
                users = reopenForUsers == null || reopenForUsers.Length == 0 ? t.Recipients : reopenForUsers;
                Array.ForEach(users, user => Grant(t, user, DocRightsEnum.To));
            });
            Mail(task, Sends(sendMail), users, comment);
            return task;
        }

        /// <summary>
        /// The current owner (the session's account) hands the task on to the new recipients
        /// (in progress), and stays informed as a CC recipient when asked. The mail goes to the new recipients.
        /// </summary>
        public Doc ForwardTask(long taskID, string comment, string richComment, long[] newRecipients, SendMailEnum sendMail, bool addCurrentOwnerToCC)
        {
            Doc task = Act(taskID, ItemStatus.InProgress, comment, richComment, t =>
            {
                long owner = Doc.Account(0);
                t.Data.ABRights.FindByDocIDPrincipalIDRight(taskID, owner, (int)DocRightsEnum.To)?.Delete();
                if (addCurrentOwnerToCC)
                {
                    Grant(t, owner, DocRightsEnum.CC);
                }
                Array.ForEach(newRecipients, user => Grant(t, user, DocRightsEnum.To));
            });
            Mail(task, Sends(sendMail), newRecipients, comment);
            return task;
        }

        public Doc ChangeTaskCreator(long taskID, long from, long parentID)
        {
            if (parentID != 0)
            {
                Docs.AddToParent(parentID, taskID, false, false);
            }
            return Docs.SetUsers(taskID, new[] { from }, DocRightsEnum.Administrator, true);
        }

        /// <summary>
        /// Completes, cancels or freezes each task by the completion at its index; the completion
        /// date is kept in the activity, and the task goes to the user's recycle folder when asked.
        /// </summary>
        public List<Doc> CompleteTask(long[] taskIDs, TaskComplete[] taskComplete, bool fromClientData)
        {
            List<Doc> done = new List<Doc>();
            DocLogic.Transaction(() =>
            {
                for (int i = 0; i < taskIDs.Length; i++)
                {
                    TaskComplete complete = taskComplete[i];
                    ItemStatus status = complete.CompleteAction == CompleteActionEnum.Cancel ? ItemStatus.Cancelled
                        : complete.CompleteAction == CompleteActionEnum.Freeze ? ItemStatus.Frozen : ItemStatus.Completed;
                    done.Add(Act(taskIDs[i], status, complete.Comment, complete.RichComment, task =>
                    {
                        if (complete.MoveToRecycle)
                        {
                            DocLogic.SetUserFolder(task, ServerSetup.RECYCLE_FOLDER_ID);
                        }
                    }, complete.DateComplete));
                }
            });
            return done;
        }

        /// <summary>
        /// Sets the task's details and custom fields; the users added are mailed when its flags say so.
        /// </summary>
        public Doc SetTaskDetails(long taskID, TaskDetails taskDetails, CustomFieldStruct[] customFields)
        {
            Doc task = Docs.GetDoc(taskID);
            List<long> added = null;
            DocLogic.Transaction(() =>
            {
                added = SetDetails(task, taskDetails, customFields, false, true, new HashSet<long>());
                Docs.SaveDoc(task);
            });
            Mail(task, (taskDetails.Flags & OptionsFlags.SendMail) != 0, added, null);
            return task;
        }

        /// <summary>
        /// The reminder date is a property of the user's own state of the task.
        /// </summary>
        public Doc SetReminderForMe(long taskID, DateTime date)
        {
            return Docs.SetUserProperty(taskID, 0, REMINDER_SECTION, "Reminder", date.ToString("o"));
        }

        public Doc SetReminderForRecipients(long taskID, DateTime date)
        {
            Doc task = Docs.GetDoc(taskID);
            foreach (long recipient in ((Task)task).Recipients)
            {
                task = Docs.SetUserProperty(taskID, recipient, REMINDER_SECTION, "Reminder", date.ToString("o"));
            }
            return task;
        }

        /// <summary>
        /// TaskOptionsData holds no options: the task stays as it is.
        /// </summary>
        public Doc SetTaskOptions(long taskID, TaskOptionsData options)
        {
            return Docs.GetDoc(taskID);
        }

        #region The batch forms: the client's changes of the tasks first, then the action of each, in one transaction

        public CDocDataSet[] CompleteTasks(long accountID, CDocDataSet[] tasks, TaskComplete[] completeParams)
        {
            return Batch(accountID, tasks, tasks.Length, i => CompleteTask(new[] { tasks[i].PrimaryDoc.DocID }, new[] { completeParams[i] }, true)[0]);
        }

        public CDocDataSet[] ForwardTasks(long accountID, CDocDataSet[] tasks, TaskForward[] forwardParams)
        {
            return Batch(accountID, tasks, tasks.Length, i => ForwardTask(tasks[i].PrimaryDoc.DocID, forwardParams[i].Comment, forwardParams[i].RichComment,
                forwardParams[i].NewRecipients, SendMailEnum.DontSend, forwardParams[i].AddCurrentOwnerToCC));
        }

        public CDocDataSet[] RejectTasks(long accountID, CDocDataSet[] tasks, TaskReject[] rejectParams)
        {
            return Batch(accountID, tasks, tasks.Length, i => RejectTask(tasks[i].PrimaryDoc.DocID, rejectParams[i].Comment, rejectParams[i].RichComment, SendMailEnum.DontSend));
        }

        /// <param name="tasks">The tasks as the client has them, or null to reopen them as stored.</param>
        public CDocDataSet[] ReopenTasks(long accountID, CDocDataSet[] tasks, TaskReopen[] reopenParams)
        {
            return Batch(accountID, tasks, reopenParams.Length, i => ReopenTask(reopenParams[i].TaskID, reopenParams[i].Comment, reopenParams[i].RichComment,
                SendMailEnum.DontSend, reopenParams[i].ReopenForUsers, tasks != null));
        }

        private static CDocDataSet[] Batch(long accountID, CDocDataSet[] tasks, int count, Func<int, Doc> action)
        {
            List<Doc> done = new List<Doc>();
            DocLogic.Transaction(() =>
            {
                if (tasks != null)
                {
                    Docs.UpdateDocs(accountID, tasks);
                }
                for (int i = 0; i < count; i++)
                {
                    done.Add(action(i));
                }
            });
            return DataUtil.ConvertToClientDocDataSet(done);
        }

        #endregion
    }
}
