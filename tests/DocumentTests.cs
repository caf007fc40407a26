/*
 * Exercises the document web API end to end against the test server. Each test makes documents as
 * the administrator through the local Create helper, then reads, changes, links, recycles or
 * annotates them, switching the calling login with Request to check what other users may see.
 * Documents and ID sets travel as typed datasets, so small helpers build EntityIDDataSet and
 * EntityNameDataSet inputs and turn results back into ID arrays. Several tests depend on Stamp
 * returning -1 when the caller may not see a document, and on the timestamp growing with every
 * stored change.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.Hosting;
using System.Web.Services.Protocols;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class DocumentTests : TestServer
    {
        /// <summary>
        /// Subclass of DocAPI that reaches its AddUsers and RemoveUsers calls, so a test can grant
        /// or take away the CC right of one user in a single call.
        /// </summary>
        private class Api : DocAPI
        {
            public DocDataSet Viewers(long docID, long user, bool add)
            {
                // Both branches pass the same one-user array and right; only the add flag picks
                // which call runs, and its DocDataSet is returned unchanged.
                return add ? AddUsers(0, docID, new[] { user }, DocRightsEnum.CC) : RemoveUsers(0, docID, new[] { user }, DocRightsEnum.CC);
            }
        }

        private readonly Api api = new Api();
        private readonly long bob;

        public DocumentTests()
        {
            bob = AddUser("bob");
        }

        /// <summary>
        /// The ID of a new document of the administrator, bob its viewer.
        /// </summary>
        private long Create(string subject, StatusEnum status = StatusEnum.New)
        {
            Request("admin");
            CDocDataSet ds = NewDoc(subject, status, 0);
            ds.Rights.AddRightsRow(ds.Users.AddUsersRow(bob, 0, null, 0, null, null, null), (int)RightsEnum.Viewers, 0, 0);
            // CreateDoc returns an array of client datasets; the first one's primary row holds the
            // stored ID.
            return api.CreateDoc(0, ds)[0].PrimaryDoc.DocID;
        }

        private static EntityIDDataSet IDs(params long[] ids)
        {
            EntityIDDataSet ds = new EntityIDDataSet();
            Array.ForEach(ids, id => ds.IDS.AddIDSRow(id, 0));
            return ds;
        }

        private static long[] IDs(EntityIDDataSet ds)
        {
            return Array.ConvertAll(ds.IDS.Select(), row => (long)row["EntityID"]);
        }

        private static EntityNameDataSet Names(long id, string name)
        {
            EntityNameDataSet ds = new EntityNameDataSet();
            ds.List.AddListRow(id, name, 0);
            return ds;
        }

        private int Stamp(long docID)
        {
            // Current timestamp of one document as the present caller sees it; tests expect -1
            // when the caller lacks the view right or the document is in the recycle bin.
            return api.UpdateTimestamps(0, IDs(docID)).IDS[0].TStamp;
        }

        [Fact]
        public void CreateAndRead()
        {
            long id = Create("Plan");
            CDocDataSet doc = Assert.Single(api.GetClientDoc(0, id));
            Assert.Equal(1, doc.PrimaryDoc.TStamp);
            Assert.Equal(2, doc.Users.Count);
            Assert.Equal("Plan", api.GetDoc(0, id).ABDocs[0].Subject);
            Assert.Single(api.GetDocs(0, IDs(id)).ABDocs);
            // ID 99 matches no document and is dropped rather than returned empty.
            Assert.Single(api.GetClientDocs(0, new[] { id, 99 }));
            Assert.Equal(new[] { id }, api.DocIDsByReferences(new[] { doc.PrimaryDoc.Reference }));
            // The reference and the ID name the same document, yet two results come back, one per
            // lookup.
            Assert.Equal(2, api.GetClientDocsEx(0, new[] { doc.PrimaryDoc.Reference }, new[] { id }).Length);
        }

        /// <summary>
        /// A .svc call may leave an ambient transaction on a worker thread: a save answered as done
        /// must not be held in it.
        /// </summary>
        [Fact]
        public void CreatedUnderAnAmbientTransactionIsStoredWhenItIsDropped()
        {
            long id;
            using (CommittableTransaction ambient = new CommittableTransaction())
            {
                // Create runs while an uncommitted ambient transaction is current on this thread.
                Transaction.Current = ambient;
                id = Create("Ambient");
                // Cleared before disposal so later code on the thread sees no transaction;
                // disposing a CommittableTransaction that was never committed rolls it back.
                Transaction.Current = null;
            }
            // Loading straight from the store after the rollback shows the save was not enlisted
            // in the ambient transaction.
            Assert.Equal("Ambient", EntityStore.Load<DocDataSet>(id).ABDocs[0].Subject);
        }

        [Fact]
        public void WithoutTheViewRightNoDocumentAndMinusOneTimestamps()
        {
            // A draft stays hidden from everyone but its author, including bob, who holds the
            // viewer right.
            long id = Create("Draft", StatusEnum.Draft);
            AddUser("carol");
            foreach (string user in new[] { "carol", "bob" })
            {
                Request(user);
                Assert.Empty(api.GetClientDoc(0, id));
                Assert.Empty(api.GetDocs(0, IDs(id)).ABDocs);
                Assert.Equal(-1, Stamp(id));
                Assert.Equal(-1, api.UpdateTimestamps(0, Names(id, null), true).List[0].TStamp);
                // Unlike the list calls, which return empty, GetDoc on a single hidden ID throws.
                Assert.Throws<LogicException>(() => api.GetDoc(0, id));
            }
            Request("admin");
            api.PublishDoc(0, id);
            Request("bob");
            Assert.True(Assert.Single(api.GetClientDoc(0, id)).PrimaryDoc.Dirty);
        }

        [Fact]
        public void UpdateAndPublish()
        {
            long id = Create("Plan");
            CDocDataSet doc = api.GetClientDoc(0, id)[0];
            // Marks every row unchanged so the dataset sent next carries only the subject as a
            // change.
            doc.AcceptChanges();
            doc.PrimaryDoc.Subject = "Plan B";
            Assert.Equal(2, api.UpdateDocs(0, new[] { doc })[0].PrimaryDoc.TStamp);
            // The same dataset still holds the timestamp read before the first update, so sending
            // it again is refused.
            Assert.Throws<SoapException>(() => api.UpdateDocs(0, new[] { doc }));
            doc = api.GetClientDoc(0, id)[0];
            doc.PrimaryDoc.Status = (int)StatusEnum.Draft;
            Assert.Equal((int)StatusEnum.New, api.PublishDocs(0, new[] { doc })[0].PrimaryDoc.Status);

            api.SetCustomFieldValues(0, id, new[] { new CustomFieldStruct { FieldID = 7, StringValue = "x" } });
            Assert.Equal("x", api.GetClientDoc(0, id)[0].CustomFields.FindByDocIDFieldIDPrincipalID(id, 7, 0).StringValue);
            Assert.False(api.SetAccountDirtyState(0, new[] { id }, false)[0].PrimaryDoc.Dirty);
            Assert.True(api.GetIsUserAdmin(0, id));

            long carol = AddUser("carol");
            // Grants carol the CC right through the Api wrapper; she does not become the
            // document's administrator.
            api.Viewers(id, carol, true);
            Request("carol");
            Assert.False(api.GetIsUserAdmin(0, id));
            api.SetDocDirty(0, id);
            Request("admin");
            Assert.True(api.GetClientDoc(0, id)[0].PrimaryDoc.Dirty);
            api.Viewers(id, carol, false);
            Request("carol");
            // Once her right is removed carol gets no document, the same as a caller who never had
            // one.
            Assert.Empty(api.GetClientDoc(0, id));
        }

        [Fact]
        public void Links()
        {
            long parent = Create("Parent"), child = Create("Child"), other = Create("Other");
            api.AddToParent(0, parent, child, false);
            Assert.Equal(new[] { child }, IDs(api.GetSubDocs(0, parent)));
            Assert.Equal(new[] { parent }, IDs(api.GetParentDocs(0, child)));
            Assert.Equal(2, api.GetUpdatedDocs(0, IDs(parent)).Length);
            // Moves the child from parent to other in one call, so parent has no sub-documents
            // afterwards.
            api.ChangeParent(0, parent, other, child);
            Assert.Empty(api.GetSubDocs(0, parent).IDS);
            api.RemoveFromParent(0, other, child);
            Assert.Empty(api.GetParentDocs(0, child).IDS);
        }

        [Fact]
        public void CompressedAttachmentComesBackWhole()
        {
            long id = Create("Files");
            byte[] whole = Encoding.UTF8.GetBytes("attached text");
            MemoryStream compressed = new MemoryStream();
            // Disposing the GZipStream writes the gzip footer into the MemoryStream, so ToArray
            // after the using block returns complete compressed data.
            using (GZipStream zip = new GZipStream(compressed, CompressionMode.Compress))
            {
                zip.Write(whole, 0, whole.Length);
            }
            api.AddAttachment(0, id, "a.txt", "note", compressed.ToArray(), "A");
            long attachID = api.GetClientDoc(0, id)[0].Attachments[0].AttachID;
            Assert.Equal(whole, api.GetAttachmentData(0, attachID));

            // The handler type is looked up by name in the assembly of DocAPI, and the true
            // argument lets Activator use a non-public constructor.
            IHttpHandler handler = (IHttpHandler)Activator.CreateInstance(typeof(DocAPI).Assembly.GetType("SelraNia.Server.WebApp.HttpHandlers.WebAttachmentHandler"), true);
            StringWriter output = new StringWriter();
            // A SimpleWorkerRequest writing into the StringWriter carries the request, with the
            // query naming the document and attachment; User is copied from the current context so
            // the handler sees the same login.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("AttachmentHandler.axd", "documentID=" + id + "&attachmentID=" + attachID + "&attachmentName=a.txt", output)) { User = HttpContext.Current.User };
            handler.ProcessRequest(HttpContext.Current);
            HttpContext.Current.Response.Flush();
            Assert.Equal("attached text", output.ToString());
            Request("admin", null, "http://localhost/AttachmentHandler.axd", "documentID=x");
            // A documentID that is not a number makes the handler throw; Assert.Throws requires
            // exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => handler.ProcessRequest(HttpContext.Current));
        }

        [Fact]
        public void PropertiesAndTimestampsGrowOnEveryChange()
        {
            long id = Create("Props");
            int stamp = Stamp(id);
            Action[] changes =
            {
                () => api.SetDocProperty(0, id, "View", "Width", "10"),
                () => api.SetDocProperties(0, id, api.GetDocProperties(0, id)),
                () => api.SetUserProperty(0, id, "View", "Width", "20"),
                () => api.SetUserProperties(0, id, api.GetUserProperties(0, id)),
                () => api.SetDocDeletedState(0, new[] { id }, true),
                () => api.AddDocActivity(0, id, ActivityTypeEnum.Response, "ok", null),
            };
            foreach (Action change in changes)
            {
                change();
                // Stamp is read again after the check so the next change is compared with the
                // newest value.
                Assert.True(Stamp(id) > stamp);
                stamp = Stamp(id);
            }
            Assert.Equal("10", api.GetDocProperty(0, id, "View", "Width", "0"));
            Assert.Equal("20", api.GetUserProperty(0, id, "View", "Width", "0"));
            Assert.True(api.GetClientDoc(0, id)[0].PrimaryDoc.Deleted);
            // The name-keyed lookup with true still reports 1 after all these changes, unlike
            // Stamp.
            Assert.Equal(1, api.UpdateTimestamps(0, Names(id, null), true).List[0].TStamp);
        }

        [Fact]
        public void RecycleAndSync()
        {
            long id = Create("Old"), kept = Create("Kept");
            api.MoveToRecycle(0, new[] { id });
            Assert.Equal(-1, Stamp(id));
            EntityIDDataSet known = IDs(kept);
            // Giving the current timestamp of kept means the server has nothing newer to return.
            known.IDS[0].TStamp = Stamp(kept);
            Assert.Empty(api.GetNewestVersionsMTDs(0, known).IDS);
            Request("bob");
            Assert.Single(api.GetNewestVersionsMTDsThick(0, known));
            Request("admin");
            api.RestoreFromRecycle(0, new[] { id });
            Assert.Equal(new[] { id }, IDs(api.GetNewestVersionsMTDs(0, known)));
            // Looking up by reference, with ID -1 and false, gives the same timestamp as the ID
            // lookup.
            Assert.Equal(Stamp(id), api.UpdateTimestamps(0, Names(-1, api.GetClientDoc(0, id)[0].PrimaryDoc.Reference), false).List[0].TStamp);
        }

        [Fact]
        public void Activities()
        {
            long id = Create("Talk");
            long first = api.AddDocActivity(0, id, ActivityTypeEnum.Response, "yes", null, "p1").ABActivities[0].ActivityID;
            Assert.Equal("p1", api.GetActivity(0, first).ABActivities[0].SysText);
            Request("bob");
            api.ActivityBatchUpdate(0, new[] { new ActivityBatchItem { DocID = id, ActivityType = ActivityTypeEnum.Response, Description = "no" } });
            Assert.Throws<LogicException>(() => api.ActivityBatchUpdate(0, new[] { new ActivityBatchItem { ActivityID = first, Description = "changed" } }));
            Assert.Equal(2, api.GetDocActivities(0, id).ABActivities.Count);
            Assert.Equal(2, api.GetActivities(0, IDs(first, first + 1)).ABActivities.Count);
            CDocDataSet all = api.GetItemActivities(0, id);
            // Seen by bob, the administrator's activity is not editable and his own is.
            Assert.Equal(new[] { false, true }, new[] { all.Activities[0].CanEdit, all.Activities[1].CanEdit });
            Assert.Equal("no", ((CDocDataSet.ActivitiesRow)Assert.Single(api.GetUserActivities(bob, id).Activities)).Description);
            Assert.Equal(2, api.GetClientDoc(0, id)[0].Activities.Count);
        }
    }
}
