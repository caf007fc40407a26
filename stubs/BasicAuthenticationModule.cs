// Stand-in for the host's Windows authentication (IIS), which can't be had here: HTTP Basic
// authentication against the users in the database. Every request needs valid credentials.
using System;
using System.Security.Principal;
using System.Text;
using System.Web;
using SelraNia.Common.Logging;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.Logic;
using SelraNia.Server.Utilities;

namespace SelraNia.Stubs
{
    public class BasicAuthenticationModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) => Authenticate(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Unlike IIS Windows authentication, which negotiates NTLM or Kerberos, this accepts only
        /// a Basic header, checks the password against the database and otherwise answers 401.
        /// </summary>
        public static void Authenticate(HttpContext context)
        {
            string header = context.Request.Headers["Authorization"];
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
                try
                {
                    if (credentials.Length == 2 && UsersLogic.IsOldPasswordOk(PrincipalLogic.GetAccountIDByName(credentials[0]), credentials[1]))
                    {
                        context.User = new GenericPrincipal(new ABWebIdentity(credentials[0]), new string[0]);
                        return;
                    }
                }
                catch (LogicException)
                {
                }
            }
            context.Response.StatusCode = 401;
            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"SelraNia\"");
            context.ApplicationInstance?.CompleteRequest();
        }
    }
}
