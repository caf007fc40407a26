/*
 * Tests drive the OpenApi item service end to end on the test server: resolving users, creating
 * and updating items with custom fields, attachments and parents, the item lifecycle, document
 * publishing, directory synchronisation and the ConnectivityAPI hub. Each test starts with two
 * fresh users and an admin request, and Request switches the calling account between steps. Reads
 * go through Item, which empties the document cache first. Template saves a template whose fields
 * tests read back sorted by data type, so field positions follow the enum order.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services.Protocols;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.Data;
using SelraNia.Server.Logic;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class OpenApiTests : TestServer
    {
        private readonly OpenApi api = new OpenApi();
        private readonly long bob, carol;

        /// <summary>
        /// Runs before every test, so each test starts with both users and the admin as the caller;
        /// the shared api instance acts for whichever account Request last set.
        /// </summary>
        public OpenApiTests()
        {
            bob = UsersLogic.CreateUser("bob@example.com", "Bob12345", "Bob", null, -1).PrincipalID;
            carol = UsersLogic.CreateUser("carol@example.com", "Carol123", "Carol", null, -1).PrincipalID;
            Request("admin");
        }

        private static ItemDetails Details(long[] to, long[] cc = null)
        {
            return new ItemDetails { Subject = "Item", To = to, CC = cc };
        }

        private static AttachmentDetails[] Embedded(params int[] sizes)
        {
            // Gives one embedded attachment per size, named after the size and holding that many
            // zero bytes, so Embedded(3, 5) yields "3.txt" with 3 bytes and "5.txt" with 5.
            return Array.ConvertAll(sizes, size => new AttachmentDetails { Name = size + ".txt", Type = AttachmentType.Embedded, Data = new byte[size] });
        }

        /// <summary>
        /// With a field of each type, and defaults of the item's fields 2 and 8 (description, priority).
        /// </summary>
        private static CTemplateDataset Template(params FieldDataTypeEnum[] types)
        {
            CTemplateDataset ds = new CTemplateDataset();
            ds.Templates.AddTemplatesRow(-1, "Order", 0, true);
            foreach (FieldDataTypeEnum type in types)
            {
                // Each field uses its negated type value as a temporary ID, which the
                // template-field row refers to; IDs stay distinct only while no type is passed
                // twice.
                ds.Fields.AddFieldsRow(-(int)type, 0, type.ToString(), (int)type);
                ds.TemplateFields.AddTemplateFieldsRow(-1, -(int)type, (int)FieldUsageEnum.Recipients, true);
            }
            // Items that leave description and priority unset read these defaults back as "From
            // template" and High.
            ds.TemplateDefaults.AddTemplateDefaultsRow(-1, 2, -1, "From template");
            ds.TemplateDefaults.AddTemplateDefaultsRow(-1, 8, -1, "High");
            return new TemplateAPI().CreateTemplateAndFields(0, ds)[0];
        }

        private ItemDetailsEx2 Item(long id)
        {
            // Clearing the cache makes GetItems load the stored item, so a change made just before
            // is what the assertions see.
            DocCache.Cache.Clear();
            return api.GetItems(0, new[] { id })[0];
        }

        [Fact]
        public void UsersResolvedByEmailAndName()
        {
            // Null, empty and unmatched entries are dropped rather than faulting, so four inputs
            // resolve to the single ID.
            Assert.Equal(bob, Assert.Single(api.ResolveUserIDs(new[] { null, "", "bad address", "bob@example.com" })));
            Assert.Equal("bob@example.com", Assert.Single(api.ResolveUserEmails(new[] { bob, 99 })).Address);
            Request("bob@example.com");
            // As bob, the current user, an account lookup whose address differs only in case and a
            // by-name resolution of carol must give bob, bob, carol in that order.
            Assert.Equal(new[] { bob, bob, carol }, new[] { api.GetCurrentUserID(), api.GetAccountID("BOB@example.com") }.Concat(api.ResolveUserIDsByName("bob@example.com", new[] { "carol@example.com" })));
            Assert.Equal(bob, ((Task)DocCache.GetDoc(api.CreateItemByName("bob@example.com", Details(new[] { carol })))).From);
            // With no user on the context, each lookup below must fail with a SOAP fault.
            HttpContext.Current.User = null;
            Assert.Throws<SoapException>(() => api.ResolveUserIDs(new[] { "bob@example.com" }));
            Assert.Throws<SoapException>(() => api.ResolveUserEmails(new[] { bob }));
            Assert.Throws<SoapException>(() => api.GetAccountID("bob@example.com"));
        }

        [Fact]
        public void CreateItemExStoresEachFieldKindWithDefaultsAttachmentsAndParents()
        {
            CTemplateDataset template = Template((FieldDataTypeEnum[])Enum.GetValues(typeof(FieldDataTypeEnum)));
            // Sorting the field rows by DataType puts f[i] and got[i] in enum order, so the lookup
            // values below land on the field at index 4.
            long[] f = Array.ConvertAll(template.Fields.Select("", "DataType"), row => (long)row["FieldID"]);
            long[] lookups = GlobalSettings.Logic.LookupValueLogic.AddLookupValueMulti(f[4], 0, new[] { "Red", "Green" }).ConvertAll(l => l.EntityID).ToArray();
            string list = lookups[0] + "," + lookups[1];
            // Every field gets the same bundle with all value kinds filled; its data type decides
            // which value is kept, which is why the assertion reads a different property for each
            // field.
            FieldDetails[] fields = Array.ConvertAll(f, id => new FieldDetails { FieldID = id, DataType = (FieldType)FieldCache.GetField(id).DataType, IntValue = lookups[0],
                DateValue = new DateTime(2030, 1, 2), FloatValue = 2.5, TextValue = list, UserValues = new[] { "carol@example.com" } });
            long parent = api.CreateItem(0, Details(new[] { bob }));
            ItemDetailsEx2 item = Item(api.CreateItemEx(0, new ItemDetailsEx { Details = Details(new[] { bob }), TypeID = template.Templates[0].TemplateID,
                Fields = fields, Attachments = Embedded(3), ParentIDs = new[] { parent } }));
            FieldDetails[] got = item.DetailsEx.Fields;
            // Expected order: description and priority from the template defaults, the parent, the
            // 3-byte attachment, then the bool as text, the date's year, the float, the text
            // holding the ID list, the lookup ID, the multi-lookup names and the user's display
            // name.
            Assert.Equal(new object[] { "From template", ItemPriority.High, parent, 3, "True", 2030, 2.5, list, lookups[0], "Red,Green", "Carol" },
                new object[] { item.DetailsEx.Details.Description, item.DetailsEx.Details.Priority, item.DetailsEx.ParentIDs.Single(), item.DetailsEx.Attachments.Single().Data.Length,
                got[0].TextValue, got[1].DateValue.Year, got[2].FloatValue, got[3].TextValue, got[4].IntValue, string.Join(",", got[5].LookupValues.Select(l => l.TextValue)), got[6].UserValues[0] });
        }

        [Fact]
        public void UpdateItemExChangesRecipientsCcFieldsAndAttachments()
        {
            CTemplateDataset template = Template(FieldDataTypeEnum.Text);
            ItemDetailsEx ex = new ItemDetailsEx { Details = Details(new[] { bob }, new[] { carol }), TypeID = template.Templates[0].TemplateID, Attachments = Embedded(3),
                Fields = new[] { new FieldDetails { FieldID = template.Fields[0].FieldID, DataType = FieldType.Text, TextValue = "a" } } };
            long id = api.CreateItemEx(0, ex);
            // The same ItemDetailsEx is changed and sent again: To and CC swap, the text goes from
            // "a" to "b", and one attachment becomes two.
            ex.Details = Details(new[] { carol }, new[] { bob });
            ex.Fields[0].TextValue = "b";
            ex.Attachments = Embedded(3, 5);
            api.UpdateItemEx(ADMIN_ID, id, ex);
            ItemDetailsEx item = Item(id).DetailsEx;
            Assert.Equal(new object[] { carol, bob, "b", 2 }, new object[] { item.Details.To.Single(), item.Details.CC.Single(), item.Fields.Single().TextValue, item.Attachments.Length });
            // Sending one attachment after two shows the list is replaced, not merged.
            ex.Attachments = Embedded(5);
            api.UpdateItemEx(ADMIN_ID, id, ex);
            Assert.Equal("5.txt", Item(id).DetailsEx.Attachments.Single().Name);
        }

        [Fact]
        public void UpdateItemExWritesWholeListsAndTheAccountsOwnValue()
        {
            CTemplateDataset template = Template(FieldDataTypeEnum.Float, FieldDataTypeEnum.MultiLookup, FieldDataTypeEnum.User);
            // Sorted by DataType, f[0] is the float, f[1] the multi-lookup and f[2] the user
            // field.
            long[] f = Array.ConvertAll(template.Fields.Select("", "DataType"), row => (long)row["FieldID"]);
            long[] lookups = GlobalSettings.Logic.LookupValueLogic.AddLookupValueMulti(f[1], 0, new[] { "Red", "Green" }).ConvertAll(l => l.EntityID).ToArray();
            ItemDetailsEx ex = new ItemDetailsEx { Details = Details(new[] { bob }), TypeID = template.Templates[0].TemplateID, Fields = new[] {
                new FieldDetails { FieldID = f[1], DataType = FieldType.MultiLookup, TextValue = lookups[0].ToString() },
                new FieldDetails { FieldID = f[2], DataType = FieldType.User, UserValues = new[] { "carol@example.com" } } } };
            long id = api.CreateItemEx(0, ex);
            DocAPI docs = new DocAPI();
            CDocDataSet client = docs.GetClientDoc(0, id)[0];
            // Adds a float row belonging to ADMIN_ID with 1.5, so the account has its own value
            // before the update.
            client.CustomFields.Rows.Add(id, f[0], ADMIN_ID, (int)FieldDataTypeEnum.Float, null, null, 1.5);
            docs.UpdateDocs(0, new[] { client });
            // The multi-lookup is now sent as a list whose entries carry lookup IDs in FieldID,
            // and the users as ID strings rather than addresses.
            ex.Fields = new[] { new FieldDetails { FieldID = f[0], DataType = FieldType.Float, FloatValue = 2.5 },
                new FieldDetails { FieldID = f[1], DataType = FieldType.MultiLookup, LookupValues = Array.ConvertAll(lookups, l => new FieldDetails { FieldID = l }) },
                new FieldDetails { FieldID = f[2], DataType = FieldType.User, UserValues = new[] { bob.ToString(), carol.ToString() } } };
            api.UpdateItemEx(ADMIN_ID, id, ex);
            FieldDetails[] got = Item(id).DetailsEx.Fields;
            // Both lists are written whole, and the float is stored in the admin's own row rather
            // than as a shared value.
            Assert.Equal(new[] { "Red", "Green", "Bob", "Carol" }, got[0].LookupValues.Select(l => l.TextValue).Concat(got[1].UserValues));
            Assert.Equal(2.5, docs.GetClientDoc(0, id)[0].CustomFields.FindByDocIDFieldIDPrincipalID(id, f[0], ADMIN_ID).FloatValue);
        }

        [Fact]
        public void CreateItemRolledBackWhenItsMailFails()
        {
            long broken = UsersLogic.CreateUser("broken@", "Broken12", "Broken", null, -1).PrincipalID;
            // A malformed recipient address makes the item's mail throw FormatException inside
            // CreateItem.
            Assert.ThrowsAny<FormatException>(() => api.CreateItem(0, Details(new[] { broken })));
            // The empty search shows the failed item was not kept, and the next create still
            // stores its recipients.
            Assert.Empty(api.PerformExistingSearch(0, SearchLogic.USER_ITEMS_SEARCH_ID));
            Assert.NotNull(Item(api.CreateItem(0, Details(new[] { bob }))).DetailsEx.Details.To);
        }

        [Fact]
        public void ItemActionsAndSearch()
        {
            long id = api.CreateItem(0, Details(new[] { bob }, new[] { carol }));
            api.AddResponse(0, id, "noted");
            api.UpdateItem(0, id, Details(new[] { bob }));
            // The recipient rejects and forwards; forwarding with true leaves only the forwarder
            // in CC.
            Request("bob@example.com");
            api.RejectItem(0, id);
            api.ForwardItem(0, id, new[] { carol }, true);
            Assert.Equal(new[] { bob }, Item(id).DetailsEx.Details.CC);
            Request("admin");
            api.ReopenItem(0, id, new[] { bob });
            api.FreezeItem(0, id);
            api.CompleteItem(0, id, false);
            Assert.Equal(ItemStatus.Completed, api.PerformExistingSearch(0, SearchLogic.USER_ITEMS_SEARCH_ID).Single().Status);
            // After cancelling and archiving, the search is empty, and the first item's log holds
            // 7 activities for the whole sequence.
            api.CancelItem(0, id, true);
            api.ArchiveItem(0, api.CreateItem(0, Details(new[] { bob })));
            Assert.Empty(api.PerformExistingSearch(0, SearchLogic.USER_ITEMS_SEARCH_ID));
            Assert.Equal(7, GlobalSettings.Logic.StandAloneLogic.GetDocActivities(id).Count);
        }

        [Fact]
        public void PublishDocumentValidatesOrPublishesForItsOwner()
        {
            string[] path = { "/docs/plan.docx" };
            // With true the call only validates, so no document is stored for the path.
            api.PublishDocument("admin", path[0], new byte[1], true);
            Assert.Empty(GlobalSettings.Logic.DocLogic.DocIDsByReferences(path).IDS);
            api.PublishDocument("admin", path[0], new byte[1], false);
            // A second publish to the same path keeps one attachment, whose data is replaced by
            // the 2-byte payload.
            api.PublishDocument("admin", path[0], new byte[2], false);
            Doc meeting = DocCache.GetDoc(GlobalSettings.Logic.DocLogic.DocIDsByReferences(path).IDS[0].EntityID, true);
            Assert.Equal(2, GlobalSettings.Logic.DocLogic.GetAttachmentData(meeting.Attachments.Single().EntityID).Length);
            Request("bob@example.com");
            Assert.ThrowsAny<Exception>(() => api.PublishDocument("bob@example.com", path[0], new byte[1], true));
        }

        [Fact]
        public void DirectorySynchronisationCreatesAndUpdatesPrincipals()
        {
            string file = Path.Combine((string)AppDomain.CurrentDomain.GetData("DataDirectory"), "directory.txt");
            // One semicolon-separated record per line: a user gives kind, account name, display
            // name and address; a group gives kind, name, display name, an empty field and
            // comma-joined member addresses.
            File.WriteAllLines(file, new[] { "user;jdoe;John Doe;jdoe@example.com", "group;sales;Sales;;jdoe@example.com,new@example.com" });
            Assert.Equal("ok", api.SynchronizeWithActiveDirectory());
            long jdoe = PrincipalLogic.GetAccountIDByName("jdoe"), sales = PrincipalLogic.GetAccountIDByName("sales");
            Assert.Equal("jdoe@example.com", PrincipalCache.GetPrincipal(jdoe).EmailPrimary);
            Assert.Equal(2, GlobalSettings.Logic.GroupLogic.GetMemberCount(sales));
            Assert.Equal(jdoe, new UserAPI().UsersByEmail(0, "jdoe@example.com").ABPrincipals[0].PrincipalID);
            // Rewriting the file and syncing again updates the existing user and replaces the
            // group's members, rather than adding principals.
            File.WriteAllLines(file, new[] { "user;jdoe;Jane Doe;jane@example.com", "group;sales;Sales;;bob@example.com" });
            api.SynchronizeOrganizationalStructure();
            Assert.Equal("Jane Doe", PrincipalCache.GetPrincipal(jdoe).PrincipalName);
            Assert.Equal(bob, (long)Assert.Single(GlobalSettings.Logic.GroupLogic.GetMembers(sales).IDS.Select())["EntityID"]);
            Request("bob@example.com");
            Assert.ThrowsAny<Exception>(() => api.SynchronizeWithActiveDirectory());
        }

        [Fact]
        public void ConnectivityApiHandsOnToTheOtherApis()
        {
            ConnectivityAPI hub = new ConnectivityAPI();
            Assert.Equal("Bob", hub.GetUser(0, bob).ABPrincipals[0].PrincipalName);
            Assert.True(hub.CreateTask(0, new TaskDetails { Subject = "Via", ToRecipients = new[] { bob } }));
            // The decision created later is expected to receive the next ID after the task.
            long id = hub.PerformExistingSearch(0, SearchLogic.USER_ITEMS_SEARCH_ID, out CDocDataSet found).IDS[0].EntityID, decision = id + 1;
            Assert.Equal("Via", found.PrimaryDoc.Subject);
            Assert.True(hub.MoveToRecycle(0, new[] { id }) && hub.RestoreFromRecycle(0, new[] { id }));
            Request("bob@example.com");
            Assert.True(hub.RejectTask(0, id, "no", null) && hub.ForwardTask(0, id, "yours", null, new[] { carol }, false));
            Request("admin");
            Assert.True(hub.ReopenTask(0, id, "again", null, null) && hub.CompleteTask(0, new[] { id }, new[] { new TaskComplete { CompleteAction = CompleteActionEnum.Completed } }));
            // Deleting the decision after freeze and unfreeze leaves it Cancelled, while the task
            // ends Completed.
            Assert.True(hub.CreateDecision(0, new DecisionDetails { ToRecipients = new[] { bob } }) && hub.FreezeDecision(0, decision, new DecisionFreeze())
                && hub.UnfreezeDecision(0, decision, new DecisionReopen()) && hub.DeleteDecision(0, decision, new DecisionDelete()));
            Assert.Equal(new[] { (int)StatusEnum.Completed, (int)StatusEnum.Cancelled }, new[] { hub.GetDoc(0, id).PrimaryDoc.Status, hub.GetDoc(0, decision).PrimaryDoc.Status });
            long template = Template().Templates[0].TemplateID;
            Assert.Equal(new[] { "Order", "Order", "User items" }, new[] { hub.GetTemplate(0, template).Templates[0].Name,
                hub.GetAllAvailableTemplates(0, new[] { TemplateAccessRightsEnum.View }).Entities.List[0].Name, hub.GetAllAvailableSearches(0).Entities.List[0].Name });
            Assert.True(hub.GetFavoriteTemplates(0).List.Count + hub.GetFavoriteSearches(0).List.Count == 0 && hub.GetSearch(0, SearchLogic.USER_ITEMS_SEARCH_ID).Search[0].Name == "User items");

            ReportDataSet report = new ReportDataSet();
            // CreateReport's true argument also makes the report a favorite, so it appears in both
            // lists below.
            report.Report.AddReportRow(-1, "Subjects", SearchLogic.USER_ITEMS_SEARCH_ID, 0, 0, false, false);
            ReportAPI reports = new ReportAPI();
            long reportID = reports.CreateReport(0, report, true).Report[0].ReportID;
            Assert.Equal(new[] { "Subjects", "Subjects" }, new[] { hub.GetAllAvailableReports(0).Entities.List[0].Name, hub.GetFavoriteReports(0).List[0].Name });
            // The hub must return the same result as ReportAPI.
            Assert.Equal(reports.PerformExistingReport(0, reportID), hub.PerformExistingReport(0, reportID));
            Assert.Equal("Subjects", hub.GetReport(0, reportID).Report[0].Name);
        }
    }
}
