/*
 * Handles an HTTP request by resetting shared static fields, then writing a JSON object whose
 * Result is "Done".
 */
using System.Web;
using SelraNia.Server.Common.StaticFields;
using SelraNia.Shared.Web.Common.Helpers;

namespace SelraNia.Server.WebApp.Reset
{
    public class ResetHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            StaticFields.Reset();
            string result = JSONHelper.ToJSONReadOnly(new { Result = "Done" }, true);
            context.Response.Write(result);
        }

        public bool IsReusable
        {
            get
            {
                // ASP.NET may reuse one instance across requests, since the handler holds no
                // instance state.
                return true;
            }
        }
    }
}
