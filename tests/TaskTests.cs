/*
 * Tests the task workflow through TaskAPI. It covers creating a task with recipients and viewers,
 * changing users and details, status actions and their activity records, and batch forms that
 * first apply a client-edited dataset. Create always acts as the admin; tests then switch users
 * with Request by login name. Get reads the task from the document cache. Mails counts the files
 * in the mail subfolder of the app domain's DataDirectory, with a missing folder counting as zero,
 * so asserts can tell how many mails were written so far.
 */
using System;
using System.IO;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class TaskTests : TestServer
    {
        private readonly TaskAPI api = new TaskAPI();
        private readonly long bob;
        private readonly long carol;

        public TaskTests()
        {
            bob = UsersLogic.CreateUser("bob@example.com", "Bob12345", "Bob", null, -1).PrincipalID;
            carol = UsersLogic.CreateUser("carol@example.com", "Carol123", "Carol", null, -1).PrincipalID;
        }

        /// <summary>
        /// A new task of the administrator to bob, carol in CC, mailed to them.
        /// </summary>
        private long Create()
        {
            Request("admin");
            // Recipients is asserted below to hold only bob, so the ID 99 in the To list is not
            // kept.
            TaskDetails details = new TaskDetails { Subject = "Report", ToRecipients = new[] { bob, 99 }, CcRecipients = new[] { carol }, Flags = OptionsFlags.SendMail };
            return api.CreateTask(0, details).ABDocs[0].DocID;
        }

        private static Task Get(long taskID)
        {
            return (Task)DocCache.GetDoc(taskID, true);
        }

        private static int Mails()
        {
            string folder = Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "mail");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
        }

        [Fact]
        public void CreateUpdateUsersAndSetDetails()
        {
            long id = Create();
            Task task = Get(id);
            Assert.Equal(ItemStatus.New, task.Status);
            // To recipients become Recipients and CC becomes Viewers. The SendMail flag has
            // written one mail.
            Assert.Equal(new[] { bob }, task.Recipients);
            Assert.Equal(new[] { carol }, task.Viewers);
            Assert.Equal(ADMIN_ID, task.From);
            Assert.Equal(1, Mails());

            // The second argument sets the viewers. Changing users writes one more mail, two in
            // all.
            api.UpdateUsers(0, id, new[] { carol }, new[] { bob });
            Assert.Equal(new[] { carol }, Get(id).Recipients);
            Assert.Equal(new[] { bob }, Get(id).Viewers);
            Assert.Equal(2, Mails());

            // Recipients are left null and keep their value, while an empty CC list clears the
            // viewers. The custom field value is stored with the task.
            TaskDetails details = new TaskDetails { Subject = "Report 2", Priority = ItemPriority.High, CcRecipients = new long[0] };
            api.SetTaskDetails(0, id, details, new[] { new CustomFieldStruct { FieldID = 5, StringValue = "x" } });
            task = Get(id);
            Assert.Equal("Report 2", task.Subject);
            Assert.Equal(new[] { carol }, task.Recipients);
            Assert.Empty(task.Viewers);
            Assert.Equal("x", Assert.Single(task.DocCustomFields).StringValue);
        }

        [Fact]
        public void StatusAfterEachActionWithItsActivity()
        {
            long id = Create();
            Request("bob@example.com");
            // The reject comment becomes the description of the task's first activity.
            Assert.Equal((int)ItemStatus.Rejected, api.RejectTask(0, id, "too big", null, SendMailEnum.DontSend).ABDocs[0].Status);
            Assert.Equal("too big", GlobalSettings.Logic.StandAloneLogic.GetDocActivities(id)[0].Description);

            Request("admin");
            // Reopening with SendMail writes one more mail, two in all. The added user is placed
            // after the current recipients.
            api.ReopenTask(0, id, "again", null, SendMailEnum.SendMail, new[] { carol });
            Assert.Equal(ItemStatus.InProgress, Get(id).Status);
            Assert.Equal(2, Mails());
            Assert.Equal(new[] { bob, carol }, Get(id).Recipients);

            Request("bob@example.com");
            // Forwarding removes bob from the recipients and adds the new recipient ahead of
            // carol. bob becomes a viewer.
            api.ForwardTask(0, id, "yours", null, new[] { ADMIN_ID }, SendMailEnum.DontSend, true);
            Assert.Equal(new[] { ADMIN_ID, carol }, Get(id).Recipients);
            Assert.Contains(bob, Get(id).Viewers);

            Request("carol@example.com");
            foreach (CompleteActionEnum action in new[] { CompleteActionEnum.Completed, CompleteActionEnum.Cancel, CompleteActionEnum.Freeze })
            {
                api.CompleteTask(0, new[] { id }, new[] { new TaskComplete { Comment = action.ToString(), CompleteAction = action, MoveToRecycle = true } });
                // Each action sets its own status; MoveToRecycle leaves the task in the recycle
                // folder. Six activities match the six actions since creation: reject, reopen,
                // forward and three completions.
                Assert.Equal(action == CompleteActionEnum.Cancel ? ItemStatus.Cancelled : action == CompleteActionEnum.Freeze ? ItemStatus.Frozen : ItemStatus.Completed, Get(id).Status);
            }
            Assert.True(Get(id).IsInRecycleFolder);
            Assert.Equal(6, GlobalSettings.Logic.StandAloneLogic.GetDocActivities(id).Count);
        }

        [Fact]
        public void BatchFormsApplyTheClientsChangesFirst()
        {
            long id = Create();
            Request("bob@example.com");
            CDocDataSet ds = api.GetClientDoc(0, id)[0];
            // Accepting changes first makes the subject edit the only client change. The batch
            // form applies it before rejecting, as the returned subject shows.
            ds.AcceptChanges();
            ds.PrimaryDoc.Subject = "Mine";
            CDocDataSet done = api.RejectTasks(0, new[] { ds }, new[] { new TaskReject { Comment = "no" } })[0];
            Assert.Equal("Mine", done.PrimaryDoc.Subject);
            Assert.Equal((int)ItemStatus.Rejected, done.PrimaryDoc.Status);

            Request("admin");
            // ReopenTasks also has a form without datasets that works from the task ID alone.
            Assert.Equal((int)ItemStatus.InProgress, api.ReopenTasks(0, new[] { new TaskReopen { TaskID = id } })[0].PrimaryDoc.Status);
            ds = api.GetClientDoc(0, id)[0];
            Assert.Equal((int)ItemStatus.InProgress, api.ReopenTasks(0, new[] { ds }, new[] { new TaskReopen { TaskID = id } })[0].PrimaryDoc.Status);
            // A forward by the admin adds carol while keeping bob.
            api.ForwardTasks(0, new[] { api.GetClientDoc(0, id)[0] }, new[] { new TaskForward { NewRecipients = new[] { carol } } });
            Assert.Equal(new[] { bob, carol }, Get(id).Recipients);
            done = api.CompleteTasks(0, new[] { api.GetClientDoc(0, id)[0] }, new[] { new TaskComplete { CompleteAction = CompleteActionEnum.Completed } })[0];
            Assert.Equal((int)ItemStatus.Completed, done.PrimaryDoc.Status);
        }
    }
}
