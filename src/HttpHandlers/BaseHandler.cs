/*
 * Abstract base for session-aware HTTP handlers: ProcessRequest forwards every request to the
 * subclass's HandleRequest and ignores its boolean result, and reuse defaults to true.
 */
using System.Web;
using System.Web.SessionState;

namespace SelraNia.Server.WebApp.HttpHandlers {
	abstract class BaseHandler : IHttpHandler, IRequiresSessionState {
		protected readonly bool isReusable;
		protected long accountID;

		protected abstract bool HandleRequest(HttpContext context);

		public BaseHandler(bool isReusable) {
			this.isReusable = isReusable;
			// Starts at zero, and no code here assigns it again.
			this.accountID = 0;
		}
		
		public BaseHandler() : this(true) {
		}

		public bool IsReusable {
			get { return isReusable; }
		}

		public void ProcessRequest(HttpContext context) {
            HandleRequest(context);
		}
	}
}
