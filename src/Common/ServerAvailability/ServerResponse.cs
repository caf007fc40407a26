using System;

namespace SelraNia.Common.ServerAvailability
{
    /// <summary>
    /// The server's answer to a handshake.
    /// </summary>
    public class ServerResponse
    {
        public string ServerVersion { get; set; }

        public DateTime ServerTime { get; set; }
    }
}
