using Codes = SelraNia.Common.Logging.ServerErrorCodes;

namespace SelraNia.Server.Common.Logging
{
    /// <summary>
    /// The error codes of SelraNia.Common.Logging, under the name that code in SelraNia.Server
    /// reaches them by.
    /// </summary>
    public static class ServerErrorCodes
    {
        public const Codes OldClientVersion = Codes.OldClientVersion;
    }
}
