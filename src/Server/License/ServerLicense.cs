using System;

namespace SelraNia.Server.License
{
    public static class ServerLicense
    {
        /// <summary>
        /// Asks the licence server whether this domain is licensed; throws when it is not.
        /// </summary>
        public static void CheckLicenseDomain(bool silent) => throw new NotImplementedException();
    }
}
