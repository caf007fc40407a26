/*
 * Tests MeetingAPI publishing, where one meeting document and its task items are matched by
 * reference strings. Meeting builds a client dataset of the meeting row with reference M, bob as
 * participant and one task row per item reference, each with a negative ID; PublishDocument
 * creates or updates the meeting, and later calls find it again by M. Items reads the published
 * children back from DocCache, and template synchronisation works on files in the watcher folder
 * of BaseMeetingLogic.
 */
using System.Collections.Generic;
using System.IO;
using System.Web.Services.Protocols;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Meeting;
using SelraNia.Common.Types;
using SelraNia.Server.Logic;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class MeetingTests : TestServer
    {
        private readonly MeetingAPI api = new MeetingAPI();
        private readonly long bob;

        public MeetingTests()
        {
            bob = AddUser("bob");
            // xUnit makes a new instance for every test, so each test starts as the administrator.
            Request("admin");
        }

        /// <summary>
        /// The meeting document "M" with bob a participant, and its items of the references.
        /// </summary>
        private CDocDataSet Meeting(string subject, params string[] items)
        {
            CDocDataSet ds = new CDocDataSet();
            Row(ds, DocTypeEnum.Meeting, subject, "M");
            ds.Rights.AddRightsRow(ds.Users.AddUsersRow(bob, 0, null, 0, null, null, null), (int)DocRightsEnum.Participant, 0, 0);
            foreach (string item in items)
            {
                Row(ds, DocTypeEnum.Task, "item " + item, item);
            }
            return ds;
        }

        private static void Row(CDocDataSet ds, DocTypeEnum type, string subject, string reference)
        {
            CDocDataSet.DocsRow row = ds.Docs.NewDocsRow();
            // IDs count down from -1, so the meeting is -1 and the items -2, -3 and so on.
            row.DocID = -1 - ds.Docs.Count;
            row.DocType = (int)type;
            row.Subject = subject;
            row.Reference = reference;
            ds.Docs.AddDocsRow(row);
        }

        private static List<Doc> Items(long meetingID)
        {
            return DocCache.GetDoc(meetingID, true).ChildDocs;
        }

        [Fact]
        public void PublishingTwiceUpdates()
        {
            CDocDataSet first = api.PublishDocument(0, Meeting("Plan", "A", "B"), new List<string> { "A", "B" }, "/docs/plan.docx", true, new byte[] { 1 }, DocSubTypeEnum.Meeting);
            long id = first.PrimaryDoc.DocID;
            Assert.Equal(2, Items(id).Count);
            // The participant right given on the meeting reaches its items.
            Assert.True(Items(id)[0].HasRight(bob, DocRightsEnum.Participant));

            CDocDataSet again = api.PublishDocument(Meeting("Plan 2", "A"), new DocumentPublishData
            {
                DocSubType = DocSubTypeEnum.Meeting, DocSendAction = DocSendActionEnum.Publish, CurrentItemsOnDocument = new List<string> { "A" },
                Link = "/docs/plan.docx", DocumentFile = new byte[] { 2 }
            });
            // Publishing under reference M again updates the same meeting rather than making a new
            // one.
            Assert.Equal(id, again.PrimaryDoc.DocID);
            Assert.Equal("Plan 2", again.PrimaryDoc.Subject);
            Assert.Equal((int)StatusEnum.New, again.PrimaryDoc.Status);
            // Item B, no longer on the document, is taken off the meeting.
            Assert.Equal("A", Assert.Single(Items(id)).Data.ABDocs[0].Reference);
            // All three references still resolve, so B is detached, not deleted.
            Assert.Equal(3, GlobalSettings.Logic.DocLogic.DocIDsByReferences(new[] { "M", "A", "B" }).IDS.Count);
            Assert.Single(again.Attachments);
            // The attachment now holds the new file content.
            Assert.Equal(new byte[] { 2 }, GlobalSettings.Logic.DocLogic.GetAttachmentData(again.Attachments[0].AttachID));
        }

        [Fact]
        public void OnlyTheAdministratorPublishesAndChanges()
        {
            long id = api.PublishDocument(0, Meeting("Plan"), null, null, false, null, DocSubTypeEnum.Meeting).PrimaryDoc.DocID;
            PublushPermissionsReturnData admin = api.HasPermissionsToPublish(0, "M", 0);
            Assert.True(admin.HasPermissions);
            Assert.Equal(id, admin.DocID);
            // An unknown reference with 0 may be published; with 99 it may not.
            Assert.True(api.HasPermissionsToPublish(0, "new", 0).HasPermissions);
            Assert.False(api.HasPermissionsToPublish(0, "new", 99).HasPermissions);

            Request("bob");
            Assert.False(api.HasPermissionsToPublish(0, "M", 0).HasPermissions);
            // bob can neither publish, attach nor delete meetings.
            Assert.Throws<SoapException>(() => api.PublishDocument(0, Meeting("Mine"), null, null, false, null, DocSubTypeEnum.Meeting));
            Assert.Throws<SoapException>(() => api.AddDocumentAttachment(0, "M", "a.txt", true, new byte[] { 1 }));
            Assert.Throws<LogicException>(() => api.DeleteMeeting(0, new[] { id }));
            Request("admin");
            // The refused calls left the meeting unchanged.
            Assert.Equal("Plan", DocCache.GetDoc(id, true).Data.ABDocs[0].Subject);
        }

        [Fact]
        public void SynchronizeTemplatesByHash()
        {
            // With no client list the call returns null.
            Assert.Null(api.SynchronizeTemplates(0, null, DocumentTemplateInfoLevel.Default));
            Directory.CreateDirectory(BaseMeetingLogic.TemplateWatcher.Folder);
            File.WriteAllText(Path.Combine(BaseMeetingLogic.TemplateWatcher.Folder, "a.dotx"), "a");
            File.WriteAllText(Path.Combine(BaseMeetingLogic.TemplateWatcher.Folder, "b.dotx"), "b");
            DocumentTemplateInfo[] server = api.SynchronizeTemplates(0, new DocumentTemplateInfo[0], DocumentTemplateInfoLevel.Default);
            Assert.Equal(2, server.Length);

            File.WriteAllText(Path.Combine(BaseMeetingLogic.TemplateWatcher.Folder, "b.dotx"), "changed");
            DocumentTemplateInfo changed = Assert.Single(api.SynchronizeTemplates(0, server, DocumentTemplateInfoLevel.Default));
            Assert.Equal("b.dotx", changed.Name);
            // Only the changed file comes back, with a hash other than the one the client holds;
            // server[1] is taken to be b.dotx.
            Assert.NotEqual(server[1].Hash, changed.Hash);
        }

        [Fact]
        public void AttachDetachAndDelete()
        {
            long id = api.PublishDocument(0, Meeting("Plan", "A", "B"), null, null, false, null, DocSubTypeEnum.Meeting).PrimaryDoc.DocID;
            api.AddDocumentAttachment(0, "M", "/docs/notes.txt", true, new byte[] { 7 });
            // Adding the same path twice keeps one attachment, named by the file name without its
            // folders.
            api.AddDocumentAttachment(0, "M", "/docs/notes.txt", true, new byte[] { 8 });
            Assert.Equal("notes.txt", Assert.Single(DocCache.GetDoc(id).Attachments).Name);

            api.DetachFromDocument(0, "M", new List<string> { "B" });
            Assert.Equal("A", Assert.Single(Items(id)).Data.ABDocs[0].Reference);

            // Deleting the meeting marks bob's user row as deleted in the returned dataset.
            Assert.True((bool)Assert.Single(api.DeleteMeeting(0, new[] { id }).ABDocUsers.Select("PrincipalID = " + bob))["Deleted"]);
        }
    }
}
