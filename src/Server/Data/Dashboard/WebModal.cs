using System.Web;
using SelraNia.Common.Logging;

namespace SelraNia.Server.Data.Dashboard
{
    public class WebModal
    {
        public static readonly WebModal Modal = new WebModal();

        /// <summary>
        /// A client that sends a ClientToken header must send the ID of its own session.
        /// </summary>
        public void ValidateClientToken(HttpContext context)
        {
            string token = context == null ? null : context.Request.Headers["ClientToken"];
            if (token != null && (context.Session == null || token != context.Session.SessionID))
            {
                throw new InvalidSessionException("The client token does not belong to this session.");
            }
        }
    }
}
