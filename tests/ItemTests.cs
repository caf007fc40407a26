/*
 * Tests item-level calls of DocAPI: filing items into folders named by path, calendar references,
 * starting items, reminders and process trees, similarity search on a key field, values derived
 * from template field relations, previews, e-mail sending and polling. Create makes each item as
 * the administrator with bob as recipient and can set field 50, and Folder finds a folder of the
 * current caller by name, so the order of Request calls decides whose folders and which items a
 * call sees.
 */
using System;
using System.IO;
using System.Linq;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class ItemTests : TestServer
    {
        private readonly DocAPI api = new DocAPI();
        private readonly long bob;

        public ItemTests()
        {
            bob = AddUser("bob");
        }

        /// <summary>
        /// The administrator's, bob its recipient; with a key, its value of field 50.
        /// </summary>
        private long Create(string subject, long templateID = 0, string key = null)
        {
            Request("admin");
            CDocDataSet ds = NewDoc(subject, StatusEnum.New, 0);
            ds.PrimaryDoc.DescriptionHTML = "<b>Body</b>";
            ds.PrimaryDoc.CustomTemplateID = templateID;
            ds.Rights.AddRightsRow(ds.Users.AddUsersRow(bob, 0, null, 0, null, null, null), (int)RightsEnum.Recipients, 0, 0);
            long id = api.CreateDoc(0, ds)[0].PrimaryDoc.DocID;
            if (key != null)
            {
                api.SetCustomFieldValues(0, id, new[] { new CustomFieldStruct { FieldID = 50, StringValue = key } });
            }
            return id;
        }

        private static long[] IDs(EntityIDDataSet ds)
        {
            return ds.IDS.Cast<EntityIDDataSet.IDSRow>().Select(row => row.EntityID).ToArray();
        }

        private static long Folder(string name)
        {
            // Takes the first folder of that name from the flat list; a missing name makes Find
            // return null and reading FolderID throw.
            return new FolderAPI().GetUserFolders(0, false).Find(folder => folder.Name == name).FolderID;
        }

        [Fact]
        public void ItemsLandInTheFolderTheirPathNames()
        {
            long id = Create("Plan");
            // SuppressResult makes the call return null; the backslash path creates Projects with
            // Alpha beneath it.
            Assert.Null(api.UpdateItemsFolder(0, new[] { id }, new[] { @"Projects\Alpha" }, UpdateFolderOptions.SuppressResult));
            long alpha = Folder("Alpha");
            // The administrator is the item's From; CC alone, or a Completed status, matches
            // nothing.
            Assert.Equal(new[] { id }, IDs(api.GetDocsInFolder(0, alpha, false, RoleFlags.From | RoleFlags.CC, new[] { StatusEnum.Draft, StatusEnum.New })));
            Assert.Empty(api.GetDocsInFolder(0, alpha, false, RoleFlags.CC, StatusEnum.New).IDS);
            Assert.Empty(api.GetDocsInFolder(0, alpha, false, RoleFlags.From, StatusEnum.Completed).IDS);
            Request("bob");
            // bob's To items under the root, searched with true, include nothing until he marks
            // the item dirty for his account.
            Assert.Empty(api.GetDocsInFolder(0, ServerSetup.ROOT_FOLDER_ID, true, RoleFlags.To, StatusEnum.New).IDS);
            api.SetAccountDirtyState(0, new[] { id }, true);
            Assert.Equal(new[] { id }, IDs(api.GetDocsInFolder(0, ServerSetup.ROOT_FOLDER_ID, true, RoleFlags.To, StatusEnum.New)));

            Request("admin");
            // The source path matches Projects and Alpha although case and separators differ, and
            // the target Archive is created.
            Assert.Equal(id, Assert.Single(api.MoveFolderItems(0, "projects/alpha", "/Archive", 0)).PrimaryDoc.DocID);
            Assert.Equal(new[] { id }, IDs(api.GetDocsInFolder(0, Folder("Archive"), false, RoleFlags.From, StatusEnum.New)));
            Assert.Throws<ArgumentException>(() => api.UpdateItemsFolder(0, new[] { id }, new string[0], 0));
        }

        [Fact]
        public void CalendarStartRemindersAndProcess()
        {
            long parent = Create("Project"), child = Create("Step");
            DateTime due = new DateTime(2030, 1, 2, 10, 0, 0);
            CalendarReferenceItem scheduled = new CalendarReferenceItem { DocID = child, CalendarReference = "cal-1", DueDate = due };
            Assert.Equal(due, api.UpdateDocsScheduling(0, new[] { scheduled })[0].PrimaryDoc.DueDate);
            Assert.Equal(ADMIN_ID, Assert.Single(api.GetDocsByCalendarReference(0, "cal-1")).UserID);
            Assert.Equal(child, Assert.Single(api.GetDocsCalendarReferenceByUserID(0)).DocID);

            Assert.Equal((int)StatusEnum.InProgress, api.StartItem(0, api.GetClientDoc(0, child)[0])[0].PrimaryDoc.Status);
            api.UpdateReminders(0, new[] { new UserReminderDetails { DocID = child, ReminderDate = due } });
            // The reminder is stored as the user property Reminder in section Task and parses back
            // to the same date.
            Assert.Equal(due, DateTime.Parse(api.GetUserProperty(0, child, "Task", "Reminder", null)));

            api.AddToParent(0, parent, child, false);
            ProcessItem[] items = api.GetProcessItems(0, child, null);
            // The process tree lists the parent first, then the child, which carries the parent's
            // ID.
            Assert.Equal(new[] { parent, child }, items.Select(item => item.ItemID));
            Assert.Equal(parent, items[1].ParentID);
        }

        [Fact]
        public void SimilarItemsComeMostSimilarFirst()
        {
            long own = Create("Own", 7, "ACME"), far = Create("Far", 7, "ACME Holding Ltd"), near = Create("Near", 7, "acme ltd");
            Create("Other template", 8, "ACME");
            Create("Other value", 7, "Globex");
            // Searches template 7 and field 50 for the value of own; own itself is not in the
            // result, nor are items of another template or another value.
            var found = api.GetDocsByKeyField(0, own, 7, 50, "ACME", 30);
            Assert.Equal(new[] { near, far }, found.Select(doc => doc.DocID));
            // The test expects near ahead of far, with near at similarity 50.
            Assert.Equal(50, found[0].Similarity);
        }

        [Fact]
        public void InfluencingFieldSetsRelatedField()
        {
            Request("admin");
            CTemplateDataset ds = new CTemplateDataset();
            ds.Templates.AddTemplatesRow(-1, "Trip", 0, true);
            ds.Fields.AddFieldsRow(-1, 0, "Country", (int)FieldDataTypeEnum.Lookup);
            ds.Fields.AddFieldsRow(-2, 0, "City", (int)FieldDataTypeEnum.Lookup);
            ds.TemplateFields.AddTemplateFieldsRow(-1, -1, 0, true);
            ds.TemplateFields.AddTemplateFieldsRow(-1, -2, 0, true);
            // Relates Country (-1) to City (-2) in template -1; the negative IDs tie the new rows
            // together before the server assigns real ones.
            ds.TemplateFieldRelations.AddTemplateFieldRelationsRow(-1, -1, -2, true);
            CTemplateDataset template = new TemplateAPI().CreateTemplateAndFields(0, ds)[0];
            long country = template.Fields[0].FieldID, city = template.Fields[1].FieldID;
            LookupValueAPI lookups = new LookupValueAPI();
            long france = lookups.AddLookupValue(0, country, 0, "France").ABLookupValues[0].LookupID;
            lookups.AddLookupValue(0, city, france, "Paris");

            InfluencingField values = new InfluencingField();
            // DocID 1 and one Country value are all the request holds; the reply must name City
            // and set it to Paris, the value added under France.
            values.ItemsFields.Add(new ItemFields { DocID = 1, TemplateID = template.Templates[0].TemplateID, Fields = { new FieldValue { FieldID = country, Value = "France" } } });
            FieldValue set = Assert.Single(Assert.Single(api.GetInfluencingValues(0, values).ItemsFields).Fields);
            Assert.Equal(city, set.FieldID);
            Assert.Equal("Paris", set.Value);
        }

        [Fact]
        public void PreviewAndSentMailHoldTheItem()
        {
            long carol = GlobalSettings.Logic.PrincipalLogic.PrincipalByEmail("carol@example.com", true).PrincipalID;
            long id = Create("Budget <2030>");
            CDocDataSet item = api.GetClientDoc(0, id)[0];
            PrincipalDataSet admin = EntityStore.Load<PrincipalDataSet>(ADMIN_ID);
            admin.ABPrincipals[0].Interface = "en-US";
            EntityStore.Save(admin);
            // The cached principal is dropped so the preview reads the new interface language.
            PrincipalCache.Cache.Remove(ADMIN_ID);
            string preview = api.GetDocPreview(ADMIN_ID, item, "en");
            // The subject is HTML-encoded in the preview heading.
            Assert.Contains("<h1>Budget &lt;2030&gt;</h1>", preview);

            // Before carol is added as a viewer, sending throws.
            Assert.Throws<LogicException>(() => api.SendItemByEmail(0, new[] { item }, new[] { (SendEmailOptions)0 }));
            item.Rights.AddRightsRow(item.Users.AddUsersRow(carol, 0, null, 0, null, null, null), (int)RightsEnum.Viewers, 0, 0);
            Assert.Empty(api.SendItemByEmail(0, new[] { item }, new[] { (SendEmailOptions)0 }));
            // SetFolder makes the call return the sent item and file it in Sent.
            Assert.Single(api.SendItemByEmail(0, new[] { item }, new[] { SendEmailOptions.SetFolder }));
            // Each sent mail is written as a file in the mail folder under the DataDirectory set
            // on the AppDomain.
            string[] mails = Directory.GetFiles(Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "mail"));
            Assert.Equal(2, mails.Length);
            Assert.All(mails, mail => Assert.Matches("To: carol@example.com(.|\\s)*Subject: Budget <2030>(.|\\s)*<b>Body</b>", File.ReadAllText(mail)));
            Assert.Equal(new[] { id }, IDs(api.GetDocsInFolder(0, Folder("Sent"), false, RoleFlags.From, StatusEnum.New)));
            Assert.Throws<ArgumentException>(() => api.SendItemByEmail(0, new[] { item }, new SendEmailOptions[0]));
        }

        [Fact]
        public void PollingGivesEachChangeOnce()
        {
            PollingAPI polling = new PollingAPI();
            long id = Create("Plan");
            Request("bob");
            // The first poll reports the new item; the next returns null because nothing changed
            // since.
            Assert.Equal(new[] { id }, polling.GetUpdates(bob).ABPolling.Cast<PollingDataSet.ABPollingRow>().Select(row => row.DocID));
            Assert.Null(polling.GetUpdates(bob));
            Request("admin");
            api.SetDocProperty(0, id, "S", "K", "V");
            Request("bob");
            Assert.Single(polling.GetUpdates(bob).ABPolling);
            Assert.Null(polling.GetUpdates(bob));
        }
    }
}
