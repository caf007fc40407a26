/*
 * Covers what the server does at startup, how sessions are matched to the requesting user and
 * account, general and system settings, and the reset endpoint. Api only exposes the protected
 * ValidateSession so tests can call it directly. Run calls a method by name through reflection,
 * which is how Application_Start is raised here. Request with a shared session object lets one
 * cached session be reused across users.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web.Services.Protocols;
using System.Web.SessionState;
using SelraNia.Common.DataSets;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.Data;
using SelraNia.Server.Logic;
using SelraNia.Server.WebApp;
using SelraNia.Server.WebApp.Reset;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class ServerStartAndSessionTests : TestServer
    {
        private class Api : BaseAPI
        {
            public SessionInfo Validate(long accountID)
            {
                return ValidateSession(accountID);
            }
        }

        /// <summary>
        /// Finds an instance method by name whether public or not and invokes it with the given
        /// arguments; GetMethod returns null if no method has that name.
        /// </summary>
        private static object Run(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        [Fact]
        public void ApplicationStartSeedsTheDatabaseOnce()
        {
            // The asserts show the admin exists with ADMIN_ID and its initial password, the root
            // folder exists, and the next user gets ADMIN_ID + 1, so no extra principal was
            // created.
            Run(new Global(), "Application_Start", null, EventArgs.Empty);
            Assert.Equal(ADMIN_ID, PrincipalLogic.GetAccountIDByName("ADMIN"));
            Assert.True(UsersLogic.IsOldPasswordOk(ADMIN_ID, "Admin123"));
            Assert.NotNull(EntityStore.Load<FolderDataSet>(ServerSetup.ROOT_FOLDER_ID));
            Assert.Equal(ADMIN_ID + 1, AddUser("second"));
        }

        [Fact]
        public void HandshakeAndAuthenticate()
        {
            Request("admin", NewSession());
            Assert.StartsWith("SelraNia.Server version", new BaseAPI().Handshake().ServerVersion);
            // The password argument does not matter here; the session's user afterwards is the
            // admin.
            new BaseAPI().Authenticate("admin", "ignored");
            Assert.Equal(ADMIN_ID, CommonSessionInfo.GetThreadSession().UserID);
        }

        [Fact]
        public void CachedSessionOfAnotherUserIsRefused()
        {
            AddUser("mallory");
            IHttpSessionState session = NewSession();
            Request("admin", session);
            // The cached session is kept when the same user returns, even with different letter
            // case. It is refused for a different user.
            new Api().Validate(0);
            Request("Admin", session);
            new Api().Validate(0);
            Request("mallory", session);
            Assert.Throws<InvalidSessionException>(() => new Api().Validate(0));
        }

        [Fact]
        public void AccountMustBeOwnOrDelegated()
        {
            // The second argument to AddUser lets this user act for the admin's account.
            long delegateID = AddUser("delegate", ADMIN_ID);
            long otherID = AddUser("other");
            Request("delegate");
            // Account 0 resolves to the caller's own account, and a delegated account is allowed.
            // Any other account fails with a SOAP fault whose code is InvalidSession.
            Assert.Equal(delegateID, new Api().Validate(0).AccountID);
            Assert.Equal(ADMIN_ID, new Api().Validate(ADMIN_ID).AccountID);
            SoapException fault = Assert.Throws<SoapException>(() => new Api().Validate(otherID));
            Assert.Equal("InvalidSession", fault.Code.Name);
        }

        [Fact]
        public void GeneralSettings()
        {
            Request("admin");
            GeneralAPI api = new GeneralAPI();
            Assert.Equal(string.Empty, api.GetLicense());
            Assert.Equal(2, api.GetDefaultAccountID());
            ClientSettingsDetails first = api.GetClientSettings(0, null);
            // Passing the current settings hash returns null when nothing changed. After the
            // system settings change, a new hash is returned.
            Assert.Null(api.GetClientSettings(0, first.SettingsHash));

            // Writing no keys returns false.
            Assert.False(api.WriteSystemSettings(new SystemSettingsKey[0]));
            Assert.True(api.WriteSystemSettings(new[] { new SystemSettingsKey { Key = "Theme", Value = "Dark" } }));
            Assert.True(api.WriteSystemSettings(new[] { new SystemSettingsKey { Key = "Theme", Value = "Light" } }));
            // Writing the same key again replaces its value, so a single entry remains.
            Assert.Equal("Light", Assert.Single(api.ReadSystemSettings()).Value);
            Assert.Contains("Light", api.GetSettings());
            Assert.NotEqual(first.SettingsHash, api.GetClientSettings(0, first.SettingsHash).SettingsHash);

            AddUser("user");
            Request("user");
            // A plain user may not read another account's client settings or write system
            // settings.
            Assert.Throws<SoapException>(() => api.GetClientSettings(ADMIN_ID, null));
            Assert.Throws<InvalidSessionException>(() => api.WriteSystemSettings(new[] { new SystemSettingsKey { Key = "Theme", Value = "Dark" } }));
        }

        [Fact]
        public void ResetAnswersDone()
        {
            var context = Request("admin");
            new ResetHandler().ProcessRequest(context);
            // The reset handler answers with a JSON object whose Result is "Done".
            Assert.Equal("{\"Result\":\"Done\"}", context.Response.Output.ToString());
        }
    }
}
