/*
 * Compares the version that the client sends with the request against a configured minimum,
 * through one shared instance. The caller chooses whether an incompatible client raises an error
 * or only yields false.
 */
using System;
using SelraNia.Common.Config;
using SelraNia.Common.Logging;
using SelraNia.Server.Utilities;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// Refuses clients older than the MinimumClientVersion setting; a request without a
    /// ClientVersion header (a browser) passes.
    /// </summary>
    public class ClientCompatibility
    {
        /// <summary>
        /// The class holds no fields, so every call reads the setting and the request anew.
        /// </summary>
        public static readonly ClientCompatibility Instance = new ClientCompatibility();

        public bool ValidateCurrent(bool throwIfIncompatible)
        {
            // A missing setting means minimum 0.0, which every parsed version meets. A setting
            // that is not a version string makes the Version constructor throw.
            Version minimum = new Version(ConfigReader.GetValue("MinimumClientVersion", "0.0"));
            Version client;
            // A value that does not parse passes too, not only a missing one. For example, 1.2.0
            // against minimum 1.3 fails the comparison and falls through.
            if (!Version.TryParse(HttpContextUtils.GetParameterFromContextParams("ClientVersion", null), out client) || client >= minimum)
            {
                return true;
            }
            if (throwIfIncompatible)
            {
                throw new LogicException(string.Format("Client version {0} is older than {1}, the oldest this server supports.", client, minimum), ServerErrorCodes.OldClientVersion);
            }
            return false;
        }
    }
}
