using SelraNia.Common.Config;
using SelraNia.Common.Logging;
using SelraNia.Stubs;

namespace SelraNia.Server.License
{
    public static class ServerLicense
    {
        /// <summary>
        /// Asks the licence server whether this domain is licensed; throws when it is not. Silent
        /// leaves the refusal out of the log.
        /// </summary>
        public static void CheckLicenseDomain(bool silent)
        {
            string domain = System.Environment.UserDomainName;
            if (!LicenseServer.IsDomainLicensed(domain, GlobalSettings.Logic.GeneralLogic.License))
            {
                string message = string.Format("The domain '{0}' is not licensed.", domain);
                if (!silent)
                {
                    Log.GetLog().Error(message);
                }
                throw new LogicException(message, ServerErrorCodes.LicenseError);
            }
        }
    }
}
