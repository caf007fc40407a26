using SelraNia.Common.Entities;
using SelraNia.Server.Common.AccessControl;

namespace SelraNia.Server.Logic.AccessControl
{
    public class AccessController
    {
        public static readonly AccessController Instance = new AccessController();

        /// <summary>
        /// The operations are those of server administration, which administrators may perform.
        /// </summary>
        public bool CanPerform(long accountID, OperationCode operation)
        {
            Principal principal = PrincipalCache.GetPrincipal(accountID);
            return principal != null && principal.IsAdministrator;
        }
    }
}
