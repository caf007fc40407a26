/*
 * Runs the template web API end to end as different users. A helper builds a one-template dataset
 * with a text field, two defaults, an optional field relation and view rights, then sends it to
 * CreateTemplateAndFields and returns the created copy. The tests then read, update, enable,
 * favorite and sync that copy. A second helper packs ID and timestamp pairs for the calls that
 * compare client copies with the server's. Each test picks the acting account through Request
 * before calling the API, and switching accounts midway is how per-user rights and favorites are
 * checked.
 */
using System.Collections.Specialized;
using System.Reflection;
using System.Web.Services.Protocols;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class TemplateTests : TestServer
    {
        private readonly TemplateAPI api = new TemplateAPI();

        /// <summary>
        /// With a new field, its default and one of the item's own.
        /// </summary>
        private CTemplateDataset Create(string name, bool influencing, params long[] viewers)
        {
            CTemplateDataset ds = new CTemplateDataset();
            // The rows refer to one another by -1. The returned copy carries the server's IDs, and
            // its link row points at the created field.
            ds.Templates.AddTemplatesRow(-1, name, 0, true);
            ds.Fields.AddFieldsRow(-1, 0, "Customer", (int)FieldDataTypeEnum.Text);
            ds.TemplateFields.AddTemplateFieldsRow(-1, -1, 0, true);
            // Two defaults are added. Reading the template back without the influencing relation
            // keeps only one of them; with the relation both come back, and "ACME" is also listed
            // in IdNameFieldsDefaults.
            ds.TemplateDefaults.AddTemplateDefaultsRow(-1, -1, 0, "ACME");
            ds.TemplateDefaults.AddTemplateDefaultsRow(-1, 1, -1, "Subject");
            if (influencing)
            {
                ds.TemplateFieldRelations.AddTemplateFieldRelationsRow(-1, -1, -1, true);
            }
            foreach (long viewer in viewers)
            {
                // Each listed user gets View rights only. The favorites and sync tests rely on
                // this to let a second user see the template.
                ds.TemplateRights.AddTemplateRightsRow(-1, viewer, (int)TemplateAccessRightsEnum.View);
            }
            // Only one template is sent, so only the first returned dataset is used.
            return api.CreateTemplateAndFields(0, ds)[0];
        }

        /// <summary>
        /// Arguments come in pairs of entity ID then timestamp, so IDs(5, 1) means entity 5 at
        /// timestamp 1. No arguments give an empty set, and an odd count makes the last i + 1 run
        /// past the end of the array and throw.
        /// </summary>
        private static EntityIDDataSet IDs(params long[] idsAndTimestamps)
        {
            EntityIDDataSet ds = new EntityIDDataSet();
            for (int i = 0; i < idsAndTimestamps.Length; i += 2)
            {
                ds.IDS.AddIDSRow(idsAndTimestamps[i], (int)idsAndTimestamps[i + 1]);
            }
            return ds;
        }

        [Fact]
        public void CreateReadUpdateAddFieldAndEnable()
        {
            Request("admin");
            CTemplateDataset created = Create("Order", false);
            long id = created.Templates[0].TemplateID, fieldID = created.Fields[0].FieldID;
            Assert.Equal("Customer", created.Fields[0].Name);
            Assert.Equal(fieldID, created.TemplateFields[0].FieldID);
            Assert.Equal("Order", api.GetTemplate(0, id).ABTemplates[0].Name);
            // IDs(id, 1) asks for the template at its first timestamp, and exactly one row must
            // come back.
            Assert.Single(api.GetTemplates(0, IDs(id, 1)).ABTemplates);

            created.Templates[0].Name = "Orders";
            CTemplateDataset updated = api.UpdateTemplatesAndFields(0, new[] { created })[0];
            // One update moves the timestamp to 2, the value the sync test treats as newer than 1.
            Assert.Equal(2, updated.Templates[0].Timestamp);
            TemplateDataSet withField = api.AddField(0, id, new FieldDetailsForTemplate { FieldID = fieldID, Usage = FieldUsageEnum.Viewers, Enabled = true });
            Assert.Equal((int)FieldUsageEnum.Viewers, withField.ABTemplateFields[0].Usage);

            // Disabling hides the template from the active list even for the admin. Enabling
            // brings it back, now under the updated name.
            api.EnableTemplates(0, new[] { id }, false);
            Assert.Empty(api.GetAllAvailableTemplates(0, new[] { TemplateAccessRightsEnum.Edit }, TemplateState.Active).Entities.List);
            api.EnableTemplates(0, new[] { id }, true);
            Assert.Equal("Orders", api.GetAllAvailableTemplates(0, new[] { TemplateAccessRightsEnum.Edit }, TemplateState.Active).Entities.List[0].Name);

            // A freshly added user with no rights sees no templates and gets a SOAP fault when
            // trying to save the admin's template.
            AddUser("viewer");
            Request("viewer");
            Assert.Empty(api.GetAllAvailableTemplates(0, new[] { TemplateAccessRightsEnum.View }, TemplateState.Active).Entities.List);
            Assert.Throws<SoapException>(() => api.UpdateTemplatesAndFields(0, new[] { updated }));
        }

        [Fact]
        public void FavoritesArePerUser()
        {
            // The other user is created first so that its ID can be given View rights on the
            // template.
            long other = AddUser("other");
            Request("admin");
            long id = Create("Order", false, other).Templates[0].TemplateID;
            api.AddToFavorites(0, id);
            Assert.Single(api.GetFavoriteTemplates(0).List);
            // Favorites are kept per account. The admin's entry does not show for the other user,
            // and removing it for the admin leaves the other user's entry in place.
            Request("other");
            Assert.Empty(api.GetFavoriteTemplates(0).List);
            api.AddToFavorites(0, id);
            Request("admin");
            api.RemoveFromFavorites(0, id);
            Assert.Empty(api.GetFavoriteTemplates(0).List);
            Request("other");
            Assert.Single(api.GetFavoriteTemplates(0).List);
        }

        [Fact]
        public void ClientsOlderThan883MayNotSaveTemplates()
        {
            NameValueCollection headers = Request("admin").Request.Headers;
            // The request headers are read-only, so the non-public IsReadOnly flag is cleared by
            // reflection before ClientVersion can be set. The same collection then serves both
            // Create calls below.
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(headers, false);
            headers["ClientVersion"] = "8.8.2.9";
            SoapException fault = Assert.Throws<SoapException>(() => Create("Order", false));
            Assert.Equal("OldClientVersion", fault.Code.Name);
            headers["ClientVersion"] = "8.8.3.0";
            Assert.NotNull(Create("Order", false));
        }

        [Fact]
        public void InfluencingRelationKeepsCustomFieldDefaults()
        {
            Request("admin");
            // Without the relation, one default is read back (the one whose LookupID is -1), and
            // IdNameFieldsDefaults stays null.
            CTemplateDataset plain = api.GetClientTemplate(0, Create("Plain", false).Templates[0].TemplateID)[0];
            Assert.Single(plain.TemplateDefaults);
            Assert.Equal(-1, plain.TemplateDefaults[0].LookupID);
            Assert.Null(plain.IdNameFieldsDefaults);

            // With the relation, both defaults stay, and the new field's "ACME" default shows up
            // in IdNameFieldsDefaults.
            CTemplateDataset influencing = api.GetClientTemplate(0, Create("Influencing", true).Templates[0].TemplateID)[0];
            Assert.Equal(2, influencing.TemplateDefaults.Count);
            Assert.Contains("ACME", influencing.IdNameFieldsDefaults);
        }

        [Fact]
        public void SendReceiveGivesOnlyWhatIsNewer()
        {
            // The other user can view First and Second but not Hidden. First is saved once more,
            // so its timestamp goes from 1 to 2.
            long other = AddUser("other");
            Request("admin");
            CTemplateDataset first = Create("First", false, other);
            long firstID = first.Templates[0].TemplateID, secondID = Create("Second", false, other).Templates[0].TemplateID;
            Create("Hidden", false);
            api.UpdateTemplatesAndFields(0, new[] { first });

            Request("other");
            // Both templates are sent at timestamp 1, and only First comes back as newer. An empty
            // list returns every template the user may view: two, because Hidden grants them
            // nothing.
            EntityIDDataSet newer = api.GetNewestVersionsTemplates(0, IDs(firstID, 1, secondID, 1));
            Assert.Single(newer.IDS);
            Assert.Equal(firstID, newer.IDS[0].EntityID);
            Assert.Equal(2, api.GetNewestVersionsTemplates(0, IDs()).IDS.Count);
            // In the thick call, First is already at 2, so full data comes back only for Second,
            // which is absent from the list and therefore counts as new.
            Assert.Equal(secondID, Assert.Single(api.GetNewestVersionsTemplatesThick(0, IDs(firstID, 2))).Templates[0].TemplateID);
        }
    }
}
