/*
 * Covers user creation and sign-in, lookup by email, groups, delegation and account settings
 * layered over the default account, through UserAPI and PrincipalAPI. Column and IDs convert
 * between typed datasets and plain ID arrays. Request switches the calling account between steps,
 * and that account decides whether a call succeeds or faults.
 */
using System.Data;
using System.Linq;
using System.Web.Services.Protocols;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.Logic;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class PrincipalTests : TestServer
    {
        private static long[] Column(DataTable table, string column)
        {
            // Keeps row order, so a table can be compared with an expected ID array.
            return table.Rows.Cast<DataRow>().Select(row => (long)row[column]).ToArray();
        }

        private static EntityIDDataSet IDs(params long[] ids)
        {
            EntityIDDataSet ds = new EntityIDDataSet();
            foreach (long id in ids)
            {
                // Each ID becomes one row, with the second column set to 0.
                ds.IDS.AddIDSRow(id, 0);
            }
            return ds;
        }

        [Fact]
        public void UserCreatedWithPasswordSignsInAsOwnAccount()
        {
            Request("admin");
            long bob = new UserAPI().CreateUser(0, "bob", "Bob12345", "Bob", "Engineer");
            // Account names match regardless of case.
            Assert.True(UsersLogic.IsOldPasswordOk(PrincipalLogic.GetAccountIDByName("BOB"), "Bob12345"));
            Request("bob");
            UserAPI api = new UserAPI();
            Assert.Equal(bob, api.GetCurrentUserID());
            Assert.Equal("Engineer", api.GetUser(0, bob).ABPrincipals[0].Title);

            // A wrong old password returns false and keeps the old one; the right one changes it.
            Assert.False(api.UserChangePassword(bob, "wrong", "New12345"));
            Assert.True(UsersLogic.IsOldPasswordOk(bob, "Bob12345"));
            Assert.True(api.UserChangePassword(bob, "Bob12345", "New12345"));
            Assert.True(UsersLogic.IsOldPasswordOk(bob, "New12345"));
        }

        [Fact]
        public void UsersByEmailAndGroups()
        {
            Request("admin");
            UserAPI api = new UserAPI();
            long carol = api.CreateUser(0, "carol@example.com");
            // Email lookup ignores case; an unknown address yields no rows rather than a fault.
            Assert.Equal(carol, api.UsersByEmail(0, "CAROL@example.com").ABPrincipals[0].PrincipalID);
            Assert.Empty(api.UsersByEmail(0, "nobody@example.com").ABPrincipals);
            // Created without a password, the account does not accept an empty one.
            Assert.False(UsersLogic.IsOldPasswordOk(carol, ""));
            // Unknown ID 99 is skipped; the rest come back in request order.
            Assert.Equal(new long[] { ADMIN_ID, carol }, Column(api.GetUsers(0, new[] { ADMIN_ID, carol, 99 }).ABPrincipals, "PrincipalID"));

            Assert.True(api.CreateGroupWithMembers(0, "Team", "team@example.com", new[] { "carol@example.com", "dave@example.com" }));
            // A null member list makes group creation return false.
            Assert.False(api.CreateGroupWithMembers(0, "Bad", "bad@example.com", null));
            Assert.Equal(2, api.UsersByEmails(0, new[] { "dave@example.com", "nobody@example.com", "team@example.com" }).ABPrincipals.Count);
            // The group and its new member are expected to take the next two IDs after carol's.
            PrincipalDataSet team = api.GetPrincipals(0, IDs(carol + 1));
            Assert.Equal("Team", team.ABPrincipals[0].PrincipalName);
            Assert.Equal(new long[] { carol, carol + 2 }, Column(team.ABGroupMembers, "PrincipalID"));
            // A known address shows its principal's name; an unknown one comes back as given.
            Assert.Equal(new[] { "Team", "x@example.com" }, api.GetFormattedNames(0, new[] { "team@example.com", "x@example.com" }));

            int total;
            // These paging arguments return one user while total counts all three matches.
            UserResolver.UserInfo info = Assert.Single(api.GetResolverUsers(0, 1, 1, out total));
            Assert.Equal(carol, info.UserID);
            Assert.Equal(3, total);
        }

        [Fact]
        public void OnlyDelegatesActForAnAccount()
        {
            long bob = AddUser("bob");
            long frank = AddUser("frank");
            long team = AddUser("team");
            Request("admin");
            UserAPI api = new UserAPI();
            api.AddAccessRight(0, ADMIN_ID, bob, UserAccessRightsEnum.Delegate);
            GlobalSettings.Logic.GroupLogic.AddMembers(team, new[] { frank });
            api.AddAccessRight(0, team, bob, UserAccessRightsEnum.Delegate);
            // frank also belongs to team, so bob is now a delegate of three accounts.
            api.AddAccessRight(0, frank, bob, UserAccessRightsEnum.Delegate);
            Assert.Equal(bob, Assert.Single(Column(api.GetDelegates(0, ADMIN_ID).IDS, "EntityID")));
            Assert.Equal(new[] { ADMIN_ID, frank, team }, Column(api.GetDelegatedUsers(0, bob).List, "EntityID"));

            Request("bob");
            Assert.NotNull(new UserAPI().GetAccountSettings(ADMIN_ID));
            Request("frank");
            // A non-delegate gets an InvalidSession SOAP fault, while AddAccessRight throws
            // InvalidSessionException itself.
            Assert.Equal("InvalidSession", Assert.Throws<SoapException>(() => new UserAPI().GetAccountSettings(ADMIN_ID)).Code.Name);
            Assert.Throws<InvalidSessionException>(() => new UserAPI().AddAccessRight(0, ADMIN_ID, frank, UserAccessRightsEnum.Delegate));

            Request("admin");
            // Removing the team grant with true also drops frank's grant, leaving only the admin.
            api.RemoveAccessRight(0, team, bob, true);
            Assert.Equal(ADMIN_ID, Assert.Single(Column(api.GetDelegatedUsers(0, bob).List, "EntityID")));
        }

        [Fact]
        public void AccountSettingsOverTheDefaultsAndTheLicenceFault()
        {
            AddUser("bob");
            Request("admin");
            PrincipalAPI api = new PrincipalAPI();
            CSettingsDataSet settings = new CSettingsDataSet();
            settings.Settings.AddSettingsRow("Theme", "Light");
            settings.Settings.AddSettingsRow("PageSize", "20");
            api.UpdateSettings(GlobalSettings.Logic.GeneralLogic.DefaultAccountID, settings);
            // The admin has no own Theme, so the default account's value shows through.
            Assert.Equal("Light", api.GetAccountSettings(0).Settings.FindBySettingKey("Theme").SettingValue);
            // Reading the defaults directly faults with LicenseError for the admin and with
            // InvalidSession for bob.
            SoapException fault = Assert.Throws<SoapException>(() => api.GetDefaultAccountSettings());
            Assert.Equal("LicenseError", fault.Code.Name);

            Request("bob");
            settings = new CSettingsDataSet();
            settings.Settings.AddSettingsRow("Theme", "Dark");
            Assert.Equal("Dark", api.UpdateSettings(0, settings).Settings.FindBySettingKey("Theme").SettingValue);
            CSettingsDataSet own = api.GetAccountSettings(0);
            // bob's own Theme overrides the default, while PageSize still comes from it.
            Assert.Equal("20", own.Settings.FindBySettingKey("PageSize").SettingValue);
            Assert.Equal("Dark", own.Settings.FindBySettingKey("Theme").SettingValue);
            Assert.Equal("InvalidSession", Assert.Throws<SoapException>(() => api.GetDefaultAccountSettings()).Code.Name);
        }
    }
}
