using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Web;
using System.Web.SessionState;
using System.Xml.Serialization;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.Logic;
using SelraNia.Server.Utilities;
using SelraNia.Server.WebApp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelraNia.Server.Tests
{
    /// <summary>
    /// A fresh database for each test class, set up as at application start.
    /// </summary>
    public class TestServer
    {
        public const long ADMIN_ID = 3;

        /// <summary>
        /// Under Mono, settings read while a faked HttpContext is current come from the web
        /// configuration, which has none outside a host: read them before any request is faked.
        /// </summary>
        static TestServer()
        {
            Log.GetLog();
            RuntimeHelpers.RunClassConstructor(typeof(DocMail).TypeHandle);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        }

        public TestServer()
        {
            HttpContext.Current = null;
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(Path.GetTempPath(), "selrania-tests", Guid.NewGuid().ToString("N")));
            ServerSetup.Setup();
        }

        /// <summary>
        /// Makes the current request one of the authenticated user, in the given ASP.NET session.
        /// </summary>
        public static HttpContext Request(string user, IHttpSessionState session = null, string url = "http://localhost/BaseAPI.asmx", string query = "")
        {
            HttpContext context = new HttpContext(new HttpRequest("", url + (query == "" ? "" : "?" + query), query), new HttpResponse(new StringWriter()));
            context.User = new GenericPrincipal(new ABWebIdentity(user), new string[0]);
            if (session != null)
            {
                SessionStateUtility.AddHttpSessionStateToContext(context, session);
            }
            HttpContext.Current = context;
            return context;
        }

        /// <summary>
        /// A new document (ID -1) as a client sends it, due in the days given.
        /// </summary>
        public static CDocDataSet NewDoc(string subject, StatusEnum status = StatusEnum.New, int dueInDays = 1)
        {
            CDocDataSet ds = new CDocDataSet();
            ds.Docs.AddDocsRow(-1, 0, subject, null, DateTime.Now, DateTime.Now.AddDays(dueInDays), 0, 0, null, 0, (int)status, false, false);
            return ds;
        }

        /// <summary>
        /// The ID of a new document of the current user, created through DocAPI.
        /// </summary>
        public static long CreateDoc(string subject, StatusEnum status = StatusEnum.New, int dueInDays = 1)
        {
            return new DocAPI().CreateDoc(0, NewDoc(subject, status, dueInDays))[0].PrimaryDoc.DocID;
        }

        public static IHttpSessionState NewSession()
        {
            return new HttpSessionStateContainer(Guid.NewGuid().ToString("N"), new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
        }

        /// <summary>
        /// A user who is no administrator, optionally delegated the account of another principal.
        /// </summary>
        public static long AddUser(string login, long delegatedAccountID = 0)
        {
            PrincipalDataSet ds = new PrincipalDataSet();
            long id = EntityStore.NewID(ds.ABPrincipals);
            ds.ABPrincipals.AddABPrincipalsRow(id, 0, login, (int)PrincipalTypeEnum.User, null, login, null, false, null, null, null);
            EntityStore.Save(ds);
            if (delegatedAccountID != 0)
            {
                PrincipalDataSet account = EntityStore.Load<PrincipalDataSet>(delegatedAccountID);
                account.ABAccessRights.AddABAccessRightsRow(account.ABPrincipals[0], id, (int)UserAccessRightsEnum.Delegate);
                EntityStore.Save(account);
                PrincipalCache.Cache.Remove(delegatedAccountID);
            }
            return id;
        }
    }
}
